/*
 * Reads and writes loan, species, specimen and exchange records in an Oracle database for a WPF
 * front end, keeping one shared DataSet, one main connection and one transaction. RefreshTable
 * fills each named dataset table through its own adapter; the caller edits those rows, and
 * PostAllToDatabase later sends the changes back through the same adapters, using package
 * procedures built by the Get...Command factories. New headings, specimens and species, and direct
 * specimen and species deletes, skip the dataset and call stored procedures at once, but inside
 * the same transaction, so Save commits them together with the dataset edits and Rollback undoes
 * both. Calls must run in this order: ConnectionString, then Init or any Refresh (which opens the
 * connection), and only then any method that begins a transaction. The Fetch, test and
 * museum-collection methods use connections of their own and stay outside that transaction.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.OracleClient;
using System.Text.RegularExpressions;


namespace CytaLin
{

    /// <summary>
    /// One instance holds the connection, the transaction and the dataset together, so all edits
    /// meant to land in one commit must go through the same instance.
    /// </summary>
    public class DBConnection
    {
        /// <summary>
        /// Shared store for every table the Refresh methods load, each keyed by the name passed to
        /// RefreshTable; PostAllToDatabase and CheckChangesAndSave read these same tables to find
        /// pending row changes.
        /// </summary>
        public DataSet ds = new DataSet();
        /// <summary>
        /// One adapter per dataset table. RefreshTable picks the adapter by table name, and
        /// MaybeSaveTable later updates through that same adapter, so the table names used in both
        /// places must match exactly.
        /// </summary>
        OracleDataAdapter daLoan = new OracleDataAdapter();
        OracleDataAdapter daLoanOutHeading = new OracleDataAdapter();
        OracleDataAdapter daLoanInHeading = new OracleDataAdapter();
        OracleDataAdapter daExchangeGift = new OracleDataAdapter();
        OracleDataAdapter daExchangeGiftSpecies = new OracleDataAdapter();
        OracleDataAdapter daLoanOutSpecimens = new OracleDataAdapter();
        OracleDataAdapter daLoanOutSpecies = new OracleDataAdapter();
        OracleDataAdapter daLoanInSpecies = new OracleDataAdapter();
        OracleDataAdapter daHerbarium = new OracleDataAdapter();
        OracleDataAdapter daHerbariumSummary = new OracleDataAdapter();
        OracleDataAdapter daHerbariumMailAddress = new OracleDataAdapter();
        OracleDataAdapter daMuseum = new OracleDataAdapter();
        OracleDataAdapter daCollection = new OracleDataAdapter();
        OracleDataAdapter daUserSettings = new OracleDataAdapter();
        OracleDataAdapter daTypeOfExchange = new OracleDataAdapter();
        OracleDataAdapter daInAndOut = new OracleDataAdapter();
        /// <summary>
        /// Holds the SQL text built by InsertMuseumCollection and the Fetch methods; each of them
        /// overwrites it before use, so it carries nothing from one call to the next.
        /// </summary>
        string commandStr = "";

        /// <summary>
        /// Set by ConnectionString. Every connection this class creates, including the short-lived
        /// ones in the Fetch and test methods, is built from it, so it must be set before Init or
        /// any query.
        /// </summary>
        string connectionPath;
        /// <summary>
        /// The one transaction shared by all edits on the main connection. It stays null until
        /// MaybeStartTransaction runs. After a commit the object can remain here, and
        /// MaybeStartTransaction replaces it once its Connection reads null.
        /// </summary>
        OracleTransaction transaction;

        /// <summary>
        /// Main session. Init creates it, or RefreshTable creates it when it is still missing;
        /// RefreshTable opens it. It then serves every read, insert, delete and save that belongs
        /// to the shared transaction.
        /// </summary>
        OracleConnection connection;

        /// <summary>
        /// Second session used only by InsertMuseumCollection, so that call runs apart from the
        /// shared transaction and Save and Rollback do not touch it.
        /// </summary>
        OracleConnection connection2;
        /// <summary>
        /// Select command built by the latest RefreshTable call. It becomes the chosen adapter's
        /// SelectCommand, so each refresh replaces that adapter's previous query.
        /// </summary>
        OracleCommand command;

        /// <summary>
        /// Only stores the text; no connection is created or opened until Init or the first query.
        /// </summary>
        public void ConnectionString(string iConnectionString)
        {
            this.connectionPath = iConnectionString;
        }

        /// <summary>
        /// Makes sure a transaction exists before editing starts. The main connection must already
        /// be open, which the first Refresh call does.
        /// </summary>
        public void Edit()
        {
            MaybeStartTransaction();
        }

        /// <summary>
        /// Asks for confirmation first. Answering No does not cancel: it saves all pending work
        /// through Save instead. The call therefore ends by either committing or discarding, unless
        /// one of those steps throws.
        /// </summary>
        public void Rollback()
        {
            MessageBoxResult result = MessageBox.Show("Do you really want to discard all changes?",
            "Discard changes?", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.No)
            {
                Save();
                return;
            }

            // The Connection check skips a transaction that has already ended, such as one
            // committed by an earlier Save. Rolling back undoes the rows the New and Delete
            // methods wrote straight to the database in this transaction.
            if (this.transaction != null && this.transaction.Connection != null)
            {
                this.transaction.Rollback();
                // Clearing the field lets the next MaybeStartTransaction begin a fresh
                // transaction.
                this.transaction = null;
            }

            // RejectChanges returns every dataset row to its last accepted values and removes rows
            // added since then, so the loaded tables match the rolled-back database. It runs even
            // when no transaction was open.
            this.ds.RejectChanges();
        }

        /// <summary>
        /// Begins a transaction only when none is active, so the repeated calls from each edit
        /// method share one transaction until Save or Rollback ends it. BeginTransaction needs an
        /// open connection, and only RefreshTable opens it, so at least one Refresh must come
        /// first.
        /// </summary>
        public void MaybeStartTransaction()
        {
            if (this.transaction == null || this.transaction.Connection == null)
            {
                this.transaction = this.connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Maps a null string to DBNull so a missing value is bound as SQL NULL; any other string
        /// passes through unchanged.
        /// </summary>
        private static object DbValue(string i_value)
        {
            return (object)i_value ?? DBNull.Value;
        }

        /// <summary>
        /// Pushes the pending changes of one dataset table through its adapter, and skips tables
        /// that were never loaded. Commands are built fresh on every call, so they pick up the
        /// current connection and transaction. The update factory is always invoked. Insert and
        /// delete may be null; in that case a table holding added or deleted rows makes Update
        /// throw, because the adapter has no command for them.
        /// </summary>
        private void MaybeSaveTable(Func<OracleCommand> insertCommand, Func<OracleCommand> updateCommand, Func<OracleCommand> deleteCommand,
                                          OracleDataAdapter da, String i_tablename)
        {
            if (this.ds.Tables.IndexOf(i_tablename) >= 0)
            {
                // With this set, each row written successfully is marked unchanged. A later save
                // then does not send it again, and HasChanges reports only what is still pending.
                da.AcceptChangesDuringUpdate = true;
                da.InsertCommand = insertCommand != null ? insertCommand() : null;
                da.UpdateCommand = updateCommand();
                da.DeleteCommand = deleteCommand != null ? deleteCommand() : null;
                // Update walks the rows and picks a command by row state: Added rows go to
                // InsertCommand, Modified to UpdateCommand and Deleted to DeleteCommand. Parameter
                // values come from the columns named as each parameter's source column.
                da.Update(this.ds.Tables[i_tablename]);
            }
        }

        /// <summary>
        /// Writes all pending dataset edits inside the shared transaction without committing. The
        /// fixed order is loan-out, loan-in, exchange-and-gift, with each heading before its child
        /// tables. Heading tables get only an update command, so heading rows may only be modified
        /// in the dataset. Loan-out specimen rows may be modified or deleted, but not added.
        /// </summary>
        public void PostAllToDatabase()
        {
            MaybeStartTransaction();

            // Heading changes go first within each group, so child rows are written after the
            // heading values they belong to.
            this.MaybeSaveTable(null, this.GetUpdateLoanOutCommand, null,
                                this.daLoanOutHeading, "loan_out_heading");
            this.MaybeSaveTable(null, this.GetUpdateLoanOutSpecimenCommand, this.GetDeleteLoanOutSpecimensCommand,
                                this.daLoanOutSpecimens, "loan_out_specimens");
            this.MaybeSaveTable(this.GetInsertLoanOutSpeciesCommand, this.GetUpdateLoanOutSpeciesCommand, this.GetDeleteLoanOutSpeciesCommand,
                                this.daLoanOutSpecies, "loan_out_species");

            this.MaybeSaveTable(null, this.GetUpdateLoanInCommand, null,
                                this.daLoanInHeading, "loan_in_heading");
            this.MaybeSaveTable(this.GetInsertLoanInSpeciesCommand, this.GetUpdateLoanInSpeciesCommand, this.GetDeleteLoanInSpeciesCommand,
                                this.daLoanInSpecies, "loan_in_species");

            this.MaybeSaveTable(null, this.GetUpdateExchangeGiftCommand, null,
                                this.daExchangeGift, "exchange_and_gift");
            this.MaybeSaveTable(this.GetInsertExchangeGiftSpeciesCommand, this.GetUpdateExchangeGiftSpeciesCommand, this.GetDeleteExchangeGiftSpeciesCommand,
                                this.daExchangeGiftSpecies, "exchange_and_gift_species");
        }

        /// <summary>
        /// Posts, then commits. If posting throws, Commit is not reached and the transaction stays
        /// open, so the edits remain pending and can still be rolled back. The success box appears
        /// only after the commit returns.
        /// </summary>
        public void Save()
        {
            PostAllToDatabase();
            // Commit makes both the dataset edits and the rows inserted or deleted by the New and
            // Delete methods permanent in one step.
            this.transaction.Commit();
            this.transaction.Dispose();
            System.Windows.MessageBox.Show("Successfully Saved");
        }

        /// <summary>
        /// Returns false only when there are changes and the user picks Cancel. It returns true
        /// otherwise, including when nothing changed. The No choice goes through Rollback, which
        /// asks again and saves if that second answer is also No.
        /// </summary>
        public bool CheckChangesAndSave()
        {
            bool result = true;
            if (this.ds.HasChanges())
            {
                // Makes sure a transaction exists before the prompt, so the Save and Rollback
                // branches both find one to end.
                MaybeStartTransaction();
                MessageBoxResult yesNoCancelResult = MessageBox.Show("Do you want to save " +
                    "changes (Yes), Undo all changes (No), Continue working (Cancel)", "Save changes", MessageBoxButton.YesNoCancel);

                // Yes commits every pending dataset edit and every direct insert or delete made in
                // this transaction.
                if (yesNoCancelResult == MessageBoxResult.Yes)
                {
                    this.Save();
                }
                else if (yesNoCancelResult == MessageBoxResult.No)
                {
                    // No discards both the dataset edits and the direct database changes, after
                    // Rollback's own confirmation.
                    this.Rollback();
                }
                else
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates the main connection but does not open it; RefreshTable opens it on first use.
        /// </summary>
        public void Init()
        {
            this.connection = new OracleConnection(this.connectionPath);
        }

        /// <summary>
        /// Loads or reloads one dataset table from a query. The table name selects both the adapter
        /// and the dataset table. A name missing from the switch leaves the adapter null, and the
        /// SelectCommand assignment then throws before the try block, so the caller gets an
        /// exception rather than a message box. Database errors inside the try are shown to the
        /// user and null is returned, so callers that index the result fail after a failed query.
        /// </summary>
        private DataTable RefreshTable(String i_query, String i_tablename, params OracleParameter[] i_parameters)
        {
            // Covers callers that skip Init; the connection is built from the stored string.
            if (this.connection == null)
                this.connection = new OracleConnection(this.connectionPath);

            OracleDataAdapter da = null;
            this.command = new OracleCommand(i_query, this.connection);
            // The parameters are bound by name, so one parameter can feed several placeholders of
            // the same name, as the search queries do.
            this.command.Parameters.AddRange(i_parameters);

            switch (i_tablename)
            {
                case "loan":
                    da = this.daLoan;
                    break;
                case "loan_out_heading":
                    da = this.daLoanOutHeading;
                    break;
                case "loan_in_heading":
                    da = this.daLoanInHeading;
                    break;
                case "exchange_and_gift":
                    da = this.daExchangeGift;
                    break;
                case "loan_out_species":
                    da = this.daLoanOutSpecies;
                    break;
                case "loan_out_specimens":
                    da = this.daLoanOutSpecimens;
                    break;
                case "loan_in_species":
                    da = this.daLoanInSpecies;
                    break;
                case "exchange_and_gift_species":
                    da = this.daExchangeGiftSpecies;
                    break;
                case "herbarium":
                    da = this.daHerbarium;
                    break;
                case "herbarium_summary":
                    da = this.daHerbariumSummary;
                    break;
                case "herbarium_mail_address":
                    da = this.daHerbariumMailAddress;
                    break;
                case "museum":
                    da = this.daMuseum;
                    break;
                case "collection":
                    da = this.daCollection;
                    break;
                case "UserSettings":
                    da = this.daUserSettings;
                    break;
                case "type_of_exchange":
                    da = this.daTypeOfExchange;
                    break;
                case "in_and_out":
                    da = this.daInAndOut;
                    break;
            }

            // Attaching the shared transaction (null before any edit) lets the read see this
            // session's uncommitted inserts and deletes. For example, a heading created by
            // NewLoanOut shows up in the next refresh before Save.
            this.command.Transaction = this.transaction;
            da.SelectCommand = this.command;

            try
            {
                // Opens only when not already open, so repeated refreshes reuse one session and
                // the transaction that lives on it.
                if (connection.State != System.Data.ConnectionState.Open)
                    connection.Open();

                // Clearing both rows and columns makes Fill rebuild the table from the latest
                // query alone. Any unsaved edits in this table are dropped without being posted.
                if (this.ds.Tables.IndexOf(i_tablename) >= 0)
                {
                    this.ds.Tables[i_tablename].Clear();
                    this.ds.Tables[i_tablename].Columns.Clear();
                }
                // Fill creates the table on first use and adds one row per result row.
                da.Fill(ds, i_tablename);
                // Returns the dataset's own table, not a copy, so changes the caller makes through
                // it are tracked and later sent by PostAllToDatabase.
                return this.ds.Tables[i_tablename];
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Calls a package function through a select from DUAL, which yields exactly one row, and
        /// returns its single value as text. The result also replaces the herbarium_summary table
        /// in the dataset. If the query fails, RefreshTable returns null and the indexing here
        /// throws.
        /// </summary>
        public String HerbariumSummary(String i_herbariumId)
        {
            return this.RefreshTable("Select RALLEREX_BOTANIKK_LOAN.HERBARIUM_SUMMARY(:i_herbarium_id) herbarium_summary From DUAL", "herbarium_summary",
                new OracleParameter(":i_herbarium_id", DbValue(i_herbariumId))).Rows[0][0].ToString();
        }

        /// <summary>
        /// Same pattern as HerbariumSummary, for the mail address function, stored under its own
        /// dataset table.
        /// </summary>
        public String HerbariumMailAddress(String i_herbariumId)
        {
            return this.RefreshTable("Select RALLEREX_BOTANIKK_LOAN.HERBARIUM_MAIL_ADDRESS(:i_herbarium_id) herbarium_mail_address From DUAL", "herbarium_mail_address",
                new OracleParameter(":i_herbarium_id", DbValue(i_herbariumId))).Rows[0][0].ToString();
        }

        /// <summary>
        /// Only the exact empty string loads the whole heading view. Any other text runs the search
        /// view and uses the text unchanged as a LIKE pattern. No wildcards are added: 'abc'
        /// matches only fields equal to it ignoring case, while '%abc%' matches 'XABCY'. A null
        /// text takes the search branch with a NULL pattern, which matches no rows. Both branches
        /// fill loan_out_heading.
        /// </summary>
        public DataTable RefreshLoanOut(String iSearchText)
        {

            if (iSearchText == "")
            {
                return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan_out_heading", "loan_out_heading");
            }
            else
            {
                // Text columns are upper-cased on both sides. The two date columns are compared as
                // they are, so whether they match depends on how the database turns a date into
                // text.
                return this.RefreshTable("select * from RALLEREX_BOTANIKK_loan.V_LOAN_OUT_HEADING_SEARCH where "
+
              "  UPPER(TAXON_NAME_SPECIMENS) like (UPPER(:i_search))" +
              "  or UPPER(TAXON_NAME_SPECIES) like (UPPER(:i_search))" +
              "  or UPPER(HERB) like (UPPER(:i_search))" +
              "  or UPPER(LOAN_OUT_HEAD) like (UPPER(:i_search))" +
              "  or UPPER(ATTENTION) like (UPPER(:i_search))" +
              "  or UPPER(RECEIVING_CURATOR_LAST_NAME) like (UPPER(:i_search))" +
              "  or UPPER(RECEIVING_CURATOR_FIRST_NAME) like (UPPER(:i_search))" +
              "  or DATE_OF_LOAN like (:i_search)" +
              "  or DATE_OF_COMPLETE_RETURN like (:i_search)" +
              "  or UPPER(COMMENT_LOAN_FORM) like (UPPER(:i_search))" +
              "  or UPPER(COMMENT_HERBARIUM_STAFF) like (UPPER(:i_search)) " 
              ,"loan_out_heading", new OracleParameter(":i_search", DbValue(iSearchText)));
            }
        }
        /// <summary>
        /// Same empty-versus-search rule as RefreshLoanOut, over the loan-in views and columns,
        /// including the other museum's loan number. Results go to loan_in_heading either way.
        /// </summary>
        public DataTable RefreshLoanIn(String iSearchText)
        {
            if (iSearchText == "")
            {
                return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan_in_heading", "loan_in_heading");
            }
            else
            {
                return this.RefreshTable("select * from RALLEREX_BOTANIKK_loan.V_LOAN_IN_HEADING_SEARCH where "
+
              "  UPPER(TAXON_NAME_SPECIES) like (UPPER(:i_search))" +
              "  or UPPER(HERB) like (UPPER(:i_search))" +
              "  or UPPER(LOAN_IN_HEAD) like (UPPER(:i_search))" +
              "  or UPPER(ATTENTION) like (UPPER(:i_search))" +
              "  or UPPER(SENDING_CURATOR_LAST_NAME) like (UPPER(:i_search))" +             
              "  or UPPER(SENDING_CURATOR_FIRST_NAME) like (UPPER(:i_search))" +
              "  or DATE_OF_LOAN like (:i_search)" +
              "  or DATE_OF_COMPLETE_RETURN like (:i_search)" +
              "  or UPPER(COMMENT_LOAN_FORM) like (UPPER(:i_search))" +
              "  or UPPER(COMMENT_HERBARIUM_STAFF) like (UPPER(:i_search))" +
              "  or UPPER(LOAN_NUMBER_OTHER_MUSEUM) like (UPPER(:i_search)) " 
              ,"loan_in_heading", new OracleParameter(":i_search", DbValue(iSearchText)));
            }

        }
        /// <summary>
        /// Same rule again for exchange and gift records. Here the one date compared by LIKE is the
        /// execution date.
        /// </summary>
        public DataTable RefreshExchangeGift(String iSearchText)
        {
            if (iSearchText == "")
            {
                return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift", "exchange_and_gift");
            }
            else
            {
                return this.RefreshTable("select * from RALLEREX_BOTANIKK_loan.V_EXCHANGE_AND_GIFT_SEARCH where "
+
              "  UPPER(TAXON_NAME_SPECIES) like (UPPER(:i_search))" +
              "  or UPPER(HERB) like (UPPER(:i_search))" +
              "  or UPPER(CURATOR_LAST_NAME) like (UPPER(:i_search))" +
              "  or UPPER(CURATOR_FIRST_NAME) like (UPPER(:i_search))" +            
              "  or DATE_OF_EXECUTION like (:i_search)" +
              "  or UPPER(LINE_TEXT) like (UPPER(:i_search))" +
              "  or UPPER(TEXT_OF_EXCH_PAPER) like (UPPER(:i_search))" +
              "  or UPPER(COMMENT_HERBARIUM_STAFF) like (UPPER(:i_search)) "

              , "exchange_and_gift", new OracleParameter(":i_search", DbValue(iSearchText)));
            }
        }
        /// <summary>
        /// Loads the combined loan view into the loan table. PostAllToDatabase has no step for this
        /// table, so edits made to it are not written back.
        /// </summary>
        public DataTable RefreshAll()
        {
            return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan", "loan");
        }

        /// <summary>
        /// Loads the species rows of one loan-out heading, with the id bound as given and a null id
        /// matching nothing. Each call replaces the previous heading's rows in loan_out_species,
        /// dropping any unsaved edits there.
        /// </summary>
        public DataTable RefreshLoanOutSpecies(String i_LoanId)
        {
            return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan_out_species where loan_out_heading_id = :i_loan_id", "loan_out_species",
                new OracleParameter(":i_loan_id", DbValue(i_LoanId)));
        }

        /// <summary>
        /// Same as RefreshLoanOutSpecies, for the specimen rows of one loan-out heading, held in
        /// loan_out_specimens.
        /// </summary>
        public DataTable RefreshLoanOutSpecimens(String i_LoanId)
        {
            return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan_out_specimens where loan_out_heading_id = :i_loan_id", "loan_out_specimens",
                new OracleParameter(":i_loan_id", DbValue(i_LoanId)));
        }

        /// <summary>
        /// Species rows of one loan-in heading, filtered on loan_in_heading_id and held in
        /// loan_in_species.
        /// </summary>
        public DataTable RefreshLoanInSpecies(String i_LoanId)
        {
            return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_loan_in_species where loan_in_heading_id = :i_loan_id", "loan_in_species",
                new OracleParameter(":i_loan_id", DbValue(i_LoanId)));
        }

        /// <summary>
        /// Species rows of one exchange or gift record, filtered on exchange_and_gift_id even
        /// though the parameter keeps the loan id name.
        /// </summary>
        public DataTable RefreshGiftAndExchangeSpecies(String i_LoanId)
        {
            return this.RefreshTable("Select * From RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift_species where exchange_and_gift_id = :i_loan_id", "exchange_and_gift_species",
                new OracleParameter(":i_loan_id", DbValue(i_LoanId)));
        }

        /// <summary>
        /// DISTINCT drops duplicate rows from the view, and the rows are sorted by herb.
        /// </summary>
        public DataTable RefreshHerbarium() 
        {
             return this.RefreshTable("select distinct * from RALLEREX_BOTANIKK_LOAN.v_herbarium order by herb", "herbarium");
        }

        /// <summary>
        /// Builds its two fixed codes from DUAL without reading a table. UNION also removes
        /// duplicates, and with no ORDER BY the order of the two rows is left to the database.
        /// </summary>
        public DataTable RefreshTypeOfExchange()
        {
            return this.RefreshTable("select 'E' type_of_exchange from dual union select 'G' type_of_exchange from dual", "type_of_exchange");
        }

        /// <summary>
        /// Same construction for the two in-and-out codes.
        /// </summary>
        public DataTable RefreshInAndOut()
        {
            return this.RefreshTable("select 'I' in_and_out from dual union select 'O' in_and_out from dual", "in_and_out");
        }

        /// <summary>
        /// Loads the museum view into the museum table.
        /// </summary>
        public DataTable RefreshMuseum()
        {
            return this.RefreshTable("select * from RALLEREX_BOTANIKK_LOAN.v_museum", "museum");
        }

        /// <summary>
        /// Collections of one museum, filtered on museum_id. Each call replaces the previous
        /// museum's list.
        /// </summary>
        public DataTable RefreshCollection(String i_museum)
        {
            return this.RefreshTable("select  * from RALLEREX_BOTANIKK_LOAN.v_collection where museum_id = :i_museum_id", "collection",
                new OracleParameter(":i_museum_id", DbValue(i_museum)));
        }

        /// <summary>
        /// Stored under UserSettings, the one table name not in lower case; it must match the
        /// switch in RefreshTable exactly.
        /// </summary>
        public DataTable RefershUserSettings()
        {
            return this.RefreshTable("Select * from RALLEREX_BOTANIKK_LOAN.V_USER_SETTINGS", "UserSettings");
        }

        /// <summary>
        /// Runs the login insert procedure on the second connection, which is opened here and
        /// closed in finally on every path. The call is not part of the shared transaction, so Save
        /// and Rollback neither commit nor undo it.
        /// </summary>
        public void InsertMuseumCollection(String i_museum, String i_collection)
        {
            if (this.connection2 == null)
                this.connection2 = new OracleConnection(this.connectionPath);

            try
            {
                // The connection is always closed in finally, so each call opens it anew.
                this.connection2.Open();
                commandStr = "begin   RALLEREX_BOTANIKK_LOAN.pkg_role_admin.ins_login(i_museum_id => :i_museum_id,i_collection_id => :i_collection_id);end;";
                OracleCommand command = new OracleCommand(commandStr, this.connection2);
                command.Parameters.Add(new OracleParameter(":i_museum_id", DbValue(i_museum)));
                command.Parameters.Add(new OracleParameter(":i_collection_id", DbValue(i_collection)));
                command.ExecuteNonQuery();
            }
            catch (OracleException exc)
            {
                // Only Oracle errors are caught and shown. Any other exception propagates after
                // finally has closed the connection.
                MessageBox.Show(exc.Message);
            }

            finally
            {
                this.connection2.Close();
            }
        }

        /// <summary>
        /// Uses a new connection that is outside the shared transaction, so uncommitted loan-out
        /// edits are not visible in the result. The connection is closed after the fill.
        /// </summary>
        public DataTable FetchLoanOut()
        {
            OracleDataAdapter DA = new OracleDataAdapter();
            OracleConnection connection = new OracleConnection(this.connectionPath);
            commandStr = "Select * From RALLEREX_BOTANIKK_LOAN.v_loan_out_heading";
            // Open runs before the try, so a failed open throws straight to the caller with
            // nothing to close.
            connection.Open();
            try
            {
                OracleCommand COM = new OracleCommand(commandStr, connection);
                DA.SelectCommand = COM;
                DataTable table = new DataTable();
                // The table is new and not part of ds, so edits made to it are not sent by
                // PostAllToDatabase.
                DA.Fill(table);
                return table;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Reads the loan-out species rows of one heading. Like FetchLoanOut it runs outside the
        /// shared transaction.
        /// </summary>
        public DataTable FetchLoanOutSpecies(string i_id)
        {
            OracleDataAdapter DA = new OracleDataAdapter();
            OracleConnection connection = new OracleConnection(this.connectionPath);
            commandStr = "Select * From RALLEREX_BOTANIKK_LOAN.v_LOAN_OUT_SPECIES where LOAN_OUT_HEADING_ID = :i_id";
            connection.Open();
            try
            {
                OracleCommand COM = new OracleCommand(commandStr, connection);
                // The filter value is bound rather than joined into the SQL text; a null id
                // becomes NULL and returns an empty table.
                COM.Parameters.Add(new OracleParameter(":i_id", DbValue(i_id)));
                DA.SelectCommand = COM;
                DataTable table = new DataTable();
                DA.Fill(table);
                return table;
            }
            finally
            {
                connection.Close();
            }
        }


        /// <summary>
        /// Creates a heading row directly in the database inside the shared transaction and returns
        /// its new id. Only the loan date is filled, with the current date and time; every other
        /// field starts NULL and is filled in later through the dataset and
        /// GetUpdateLoanOutCommand. The new row is not added to the dataset here. It appears after
        /// a refresh, which reads through the same transaction.
        /// </summary>
        public int NewLoanOut()
        {
            MaybeStartTransaction();
            //Create command calling the procedure
            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading.ins_loan_out_heading";

            //Specificvalues
            cmd.Parameters.Add("result", OracleType.Number).Direction = ParameterDirection.ReturnValue;


            // The id goes in as NULL and comes back through this InputOutput parameter, filled by
            // the procedure. The method returns this value, not the function result captured in
            // the result parameter.
            cmd.Parameters.Add("i_loan_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_loan_id"].Direction = ParameterDirection.InputOutput;

            cmd.Parameters.Add("i_loan_out_head", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_loan_out_head"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_herbarium_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_herbarium_id"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_receiving_curator_last_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_receiving_curator_last_name"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_receiving_curator_first_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_receiving_curator_first_name"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_attention", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_attention"].Direction = ParameterDirection.Input;

            // The loan date carries the current time of day, not just the date.
            cmd.Parameters.Add("i_date_of_loan", OracleType.DateTime).Value = DateTime.Now;
            cmd.Parameters["i_date_of_loan"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_date_of_complete_return", OracleType.DateTime).Value = DBNull.Value;
            cmd.Parameters["i_date_of_complete_return"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comment_loan_form", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comment_loan_form"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comment_herbarium_staff", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comment_herbarium_staff"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_reminder_date", OracleType.DateTime).Value = DBNull.Value;
            cmd.Parameters["i_reminder_date"].Direction = ParameterDirection.Input;

            // Needs the main connection already open. With the transaction set above, the insert
            // stays uncommitted until Save.
            cmd.Connection = this.connection;

            cmd.ExecuteNonQuery();

            // Converts the returned id through its text form into an int for the caller.
            return int.Parse(cmd.Parameters["i_loan_id"].Value.ToString());
        }

        /// <summary>
        /// Same pattern as NewLoanOut for a loan-in heading. Its field list includes the other
        /// museum's loan number and the sending curator's names, and only the loan date is set.
        /// </summary>
        public int NewLoanIn()
        {
            MaybeStartTransaction();
            //Create command calling the procedure
            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_loan_in_heading.ins_loan_in_heading";

            //Specificvalues
            cmd.Parameters.Add("result", OracleType.Number).Direction = ParameterDirection.ReturnValue;


            cmd.Parameters.Add("i_loan_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_loan_id"].Direction = ParameterDirection.InputOutput;

            cmd.Parameters.Add("i_loan_in_head", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_loan_in_head"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_herbarium_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_herbarium_id"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_loan_number_other_museum", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_loan_number_other_museum"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_attention", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_attention"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_date_of_loan", OracleType.DateTime).Value = DateTime.Now;
            cmd.Parameters["i_date_of_loan"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_date_of_complete_return", OracleType.DateTime).Value = DBNull.Value;
            cmd.Parameters["i_date_of_complete_return"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comment_loan_form", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comment_loan_form"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comment_herbarium_staff", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comment_herbarium_staff"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_sending_curator_last_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_sending_curator_last_name"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_sending_curator_first_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_sending_curator_first_name"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_reminder_date", OracleType.DateTime).Value = DBNull.Value;
            cmd.Parameters["i_reminder_date"].Direction = ParameterDirection.Input;

            cmd.Connection = this.connection;


            cmd.ExecuteNonQuery();

            return int.Parse(cmd.Parameters["i_loan_id"].Value.ToString());
        }

        /// <summary>
        /// Same pattern for an exchange or gift record. The execution date is set to now, and the
        /// new id travels back in a parameter still named i_loan_id.
        /// </summary>
        public int NewExchangeGift()
        {
            MaybeStartTransaction();
            //Create command calling the procedure
            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_exchange_and_gift.ins_exchange_and_gift";

            //Specificvalues
            cmd.Parameters.Add("result", OracleType.Number).Direction = ParameterDirection.ReturnValue;


            cmd.Parameters.Add("i_loan_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_loan_id"].Direction = ParameterDirection.InputOutput;

            cmd.Parameters.Add("i_herbarium_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_herbarium_id"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_date_of_execution", OracleType.DateTime).Value = DateTime.Now;
            cmd.Parameters["i_date_of_execution"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_number_of_specimens", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_number_of_specimens"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_type_of_exchange", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_type_of_exchange"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_in_and_out", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_in_and_out"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_line_text", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_line_text"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_text_of_exch_paper", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_text_of_exch_paper"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comment_herbarium_staff", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comment_herbarium_staff"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_curator_last_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_curator_last_name"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_curator_first_name", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_curator_first_name"].Direction = ParameterDirection.Input;

            cmd.Connection = this.connection;


            cmd.ExecuteNonQuery();

            return int.Parse(cmd.Parameters["i_loan_id"].Value.ToString());

        }

        /// <summary>
        /// Builds the adapter's update command for heading rows. Each parameter names a dataset
        /// column as its source, so the adapter fills it from the row being saved; :i_loan_id takes
        /// its value from loan_out_heading_id. The command is tied to the current connection and
        /// transaction, so it must be built after MaybeStartTransaction, as PostAllToDatabase does.
        /// </summary>
        public OracleCommand GetUpdateLoanOutCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading.upd_loan_out_heading(i_loan_id => :i_loan_id,                                              i_loan_out_head => :i_loan_out_head,                                              i_herbarium_id => :i_herbarium_id,                                              i_receiving_curator_last_name => :i_receiving_curator_last_name,                                              i_receiving_curator_first_name => :i_receiving_curator_first_name,                                              i_attention => :i_attention,                                              i_date_of_loan => :i_date_of_loan,                                              i_date_of_complete_return => :i_date_of_complete_return,                                              i_comment_loan_form => :i_comment_loan_form,                                              i_comment_herbarium_staff => :i_comment_herbarium_staff,                                              i_reminder_date => :i_reminder_date);end;"
                , connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_id", OracleType.Number, 20, "loan_out_heading_id");
            p.Add(":i_loan_out_head", OracleType.VarChar, 10, "loan_out_head");
            p.Add(":i_herbarium_id", OracleType.Number, 20, "herbarium_id");
            p.Add(":i_receiving_curator_last_name", OracleType.VarChar, 64, "receiving_curator_last_name");
            p.Add(":i_receiving_curator_first_name", OracleType.VarChar, 64, "receiving_curator_first_name");
            p.Add(":i_attention", OracleType.VarChar, 64, "attention");
            p.Add(":i_date_of_loan", OracleType.DateTime, 20, "date_of_loan");
            p.Add(":i_date_of_complete_return", OracleType.DateTime, 20, "date_of_complete_return");
            p.Add(":i_comment_loan_form", OracleType.VarChar, 512, "comment_loan_form");
            p.Add(":i_comment_herbarium_staff", OracleType.VarChar, 512, "comment_herbarium_staff");
            p.Add(":i_reminder_date", OracleType.DateTime, 20, "reminder_date");
            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for specimen rows, keyed by loan_out_specimens_id. The label id is sized
        /// up to 1000 characters and the taxon name up to 512.
        /// </summary>
        public OracleCommand GetUpdateLoanOutSpecimenCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens.upd_loan_out_specimens(      i_loan_out_specimens_id => :i_loan_out_specimens_id,       i_label_id => :i_label_id,       i_loan_out_heading_id => :i_loan_out_heading_id,       i_taxon_name_loan_time => :i_taxon_name_loan_time,       i_part_of_herbarium_loan_time => :i_part_of_herbarium_loan_time,       i_date_of_loan => :i_date_of_loan,       i_date_of_return => :i_date_of_return,       i_comments => :i_comments);end;"
                , connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_out_specimens_id", OracleType.Number, 20, "loan_out_specimens_id");
            p.Add(":i_label_id", OracleType.VarChar, 1000, "label_id");
            p.Add(":i_loan_out_heading_id", OracleType.Number, 8, "loan_out_heading_id");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_part_of_herbarium_loan_time", OracleType.VarChar, 56, "part_of_herbarium_loan_time");
            p.Add(":i_date_of_loan", OracleType.DateTime, 20, "date_of_loan");
            p.Add(":i_date_of_return", OracleType.DateTime, 20, "date_of_return");
            p.Add(":i_comments", OracleType.VarChar, 512, "comments");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Delete command the adapter uses for rows removed from loan_out_specimens; only the row's
        /// id is sent to the procedure.
        /// </summary>
        public OracleCommand GetDeleteLoanOutSpecimensCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens.del_loan_out_specimens(      i_loan_out_specimens_id => :i_loan_out_specimens_id);end;"
                , this.connection);

            cmd.Parameters.Add(":i_loan_out_specimens_id", OracleType.Number, 8, "loan_out_specimens_id");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Insert command for species rows added in the dataset. It runs an anonymous block whose
        /// local variable result receives the function's return value. No output parameter is
        /// bound, so the id the database creates is not written back to the dataset row; that row
        /// keeps its local id until the table is refreshed.
        /// </summary>
        public OracleCommand GetInsertLoanOutSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@" declare result number; begin  result := RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species.ins_loan_out_species(       i_loan_out_species_id => result,       i_loan_out_heading_id => :i_loan_out_heading_id,       i_number_of_objects_initially => :i_number_of_objects_initially,       i_taxon_name_loan_time => :i_taxon_name_loan_time,       i_comments_for_loan_form => :i_comments_for_loan_form,       i_part_of_herbarium => :i_part_of_herbarium,       i_number_of_objects_still_out => :i_number_of_objects_still_out);end;"
                , this.connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_out_heading_id", OracleType.Number, 8, "loan_out_heading_id");
            p.Add(":i_number_of_objects_initially", OracleType.Number, 8, "number_of_objects_initially");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments_for_loan_form", OracleType.VarChar, 512, "comments_for_loan_form");
            p.Add(":i_part_of_herbarium", OracleType.VarChar, 10, "part_of_herbarium");
            p.Add(":i_number_of_objects_still_out", OracleType.Number, 8, "number_of_objects_still_out");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for loan-out species rows, keyed by loan_out_species_id, with the same
        /// column mapping as the insert plus the id.
        /// </summary>
        public OracleCommand GetUpdateLoanOutSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species.upd_loan_out_species(      i_loan_out_species_id => :i_loan_out_species_id,       i_loan_out_heading_id => :i_loan_out_heading_id,       i_number_of_objects_initially => :i_number_of_objects_initially,       i_taxon_name_loan_time => :i_taxon_name_loan_time,       i_comments_for_loan_form => :i_comments_for_loan_form,       i_part_of_herbarium => :i_part_of_herbarium,       i_number_of_objects_still_out => :i_number_of_objects_still_out);end;"
                , this.connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_out_species_id", OracleType.Number, 8, "loan_out_species_id");
            p.Add(":i_loan_out_heading_id", OracleType.Number, 8, "loan_out_heading_id");
            p.Add(":i_number_of_objects_initially", OracleType.Number, 8, "number_of_objects_initially");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments_for_loan_form", OracleType.VarChar, 512, "comments_for_loan_form");
            p.Add(":i_part_of_herbarium", OracleType.VarChar, 10, "part_of_herbarium");
            p.Add(":i_number_of_objects_still_out", OracleType.Number, 8, "number_of_objects_still_out");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Delete command for rows removed from loan_out_species; only the species id is sent.
        /// </summary>
        public OracleCommand GetDeleteLoanOutSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species.del_loan_out_species(      i_loan_out_species_id => :i_loan_out_species_id);end;"
                , this.connection);

            cmd.Parameters.Add(":i_loan_out_species_id", OracleType.Number, 8, "loan_out_species_id");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for loan-in heading rows. :i_loan_id takes its value from
        /// loan_in_heading_id. The other museum's loan number is sized up to 25 characters, and the
        /// sending curator's names replace the receiving ones used on loan-out.
        /// </summary>
        public OracleCommand GetUpdateLoanInCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_loan_in_heading.upd_loan_in_heading(i_loan_id => :i_loan_id, i_loan_in_head => :i_loan_in_head, i_herbarium_id => :i_herbarium_id, i_loan_number_other_museum => :i_loan_number_other_museum, i_attention => :i_attention, i_date_of_loan => :i_date_of_loan, i_date_of_complete_return => :i_date_of_complete_return, i_comment_loan_form => :i_comment_loan_form, i_comment_herbarium_staff => :i_comment_herbarium_staff, i_sending_curator_last_name => :i_sending_curator_last_name, i_sending_curator_first_name => :i_sending_curator_first_name, i_reminder_date => :i_reminder_date); end;"
                , connection);
            OracleParameterCollection p = cmd.Parameters;
            p.Add(":i_loan_id", OracleType.Number, 20, "loan_in_heading_id");
            p.Add(":i_loan_in_head", OracleType.VarChar, 10, "loan_in_head");
            p.Add(":i_herbarium_id", OracleType.Number, 20, "herbarium_id");
            p.Add(":i_loan_number_other_museum", OracleType.VarChar, 25, "loan_number_other_museum");
            p.Add(":i_attention", OracleType.VarChar, 64, "attention");
            p.Add(":i_date_of_loan", OracleType.DateTime, 20, "date_of_loan");
            p.Add(":i_date_of_complete_return", OracleType.DateTime, 20, "date_of_complete_return");
            p.Add(":i_comment_loan_form", OracleType.VarChar, 512, "comment_loan_form");
            p.Add(":i_comment_herbarium_staff", OracleType.VarChar, 512, "comment_herbarium_staff");
            p.Add(":i_sending_curator_last_name", OracleType.VarChar, 64, "sending_curator_last_name");
            p.Add(":i_sending_curator_first_name", OracleType.VarChar, 64, "sending_curator_first_name");
            p.Add(":i_reminder_date", OracleType.DateTime, 20, "reminder_date");
            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Insert command for loan-in species rows, built like the loan-out species insert: the id
        /// generated by the function stays in the block's local variable and is not returned to the
        /// dataset row.
        /// </summary>
        public OracleCommand GetInsertLoanInSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@" declare result number; begin  result := RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species.ins_loan_in_species( i_loan_in_species_id => result, i_loan_in_heading_id => :i_loan_in_heading_id, i_number_of_specimens_loaned => :i_number_of_specimens_loaned, i_taxon_name_loan_time => :i_taxon_name_loan_time, i_comments => :i_comments, i_no_of_specimens_remaining => :i_no_of_specimens_remaining);end;"
                , connection);
            OracleParameterCollection p = cmd.Parameters;
            p.Add(":i_loan_in_heading_id", OracleType.Number, 8, "loan_in_heading_id");
            p.Add(":i_number_of_specimens_loaned", OracleType.Number, 8, "number_of_specimens_loaned");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments", OracleType.VarChar, 512, "comments");
            p.Add(":i_no_of_specimens_remaining", OracleType.Number, 8, "no_of_specimens_remaining");
            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for loan-in species rows, keyed by loan_in_species_id and mapped to the
        /// same columns as the insert.
        /// </summary>
        public OracleCommand GetUpdateLoanInSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species.upd_loan_in_species(i_loan_in_species_id => :i_loan_in_species_id, i_loan_in_heading_id => :i_loan_in_heading_id, i_number_of_specimens_loaned => :i_number_of_specimens_loaned, i_taxon_name_loan_time => :i_taxon_name_loan_time, i_comments => :i_comments, i_no_of_specimens_remaining => :i_no_of_specimens_remaining); end;"
                , connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_in_species_id", OracleType.Number, 8, "loan_in_species_id");
            p.Add(":i_loan_in_heading_id", OracleType.Number, 8, "loan_in_heading_id");
            p.Add(":i_number_of_specimens_loaned", OracleType.Number, 8, "number_of_specimens_loaned");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments", OracleType.VarChar, 512, "comments");
            p.Add(":i_no_of_specimens_remaining", OracleType.Number, 8, "no_of_specimens_remaining");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Delete command for rows removed from loan_in_species; only the species id is sent.
        /// </summary>
        public OracleCommand GetDeleteLoanInSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species.del_loan_in_species(      i_loan_in_species_id => :i_loan_in_species_id);end;"
                , this.connection);

            cmd.Parameters.Add(":i_loan_in_species_id", OracleType.Number, 8, "loan_in_species_id");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for exchange and gift rows, keyed by exchange_and_gift_id through
        /// :i_loan_id. The two code fields are sized 5 and 3, room for the single-letter values
        /// offered by RefreshTypeOfExchange and RefreshInAndOut.
        /// </summary>
        public OracleCommand GetUpdateExchangeGiftCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_exchange_and_gift.upd_exchange_and_gift(i_loan_id => :i_loan_id, i_herbarium_id => :i_herbarium_id, i_date_of_execution => :i_date_of_execution, i_number_of_specimens => :i_number_of_specimens, i_type_of_exchange => :i_type_of_exchange, i_in_and_out => :i_in_and_out, i_line_text => :i_line_text, i_text_of_exch_paper => :i_text_of_exch_paper, i_comment_herbarium_staff => :i_comment_herbarium_staff, i_curator_last_name => :i_curator_last_name, i_curator_first_name => :i_curator_first_name);end;"
                , connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_loan_id", OracleType.Number, 8, "exchange_and_gift_id");
            p.Add(":i_herbarium_id", OracleType.Number, 8, "herbarium_id");
            p.Add(":i_date_of_execution", OracleType.DateTime, 20, "date_of_execution");
            p.Add(":i_number_of_specimens", OracleType.Number, 8, "number_of_specimens");
            p.Add(":i_type_of_exchange", OracleType.VarChar, 5, "type_of_exchange");
            p.Add(":i_in_and_out", OracleType.VarChar, 3, "in_and_out");
            p.Add(":i_line_text", OracleType.VarChar, 512, "line_text");
            p.Add(":i_text_of_exch_paper", OracleType.VarChar, 512, "text_of_exch_paper");
            p.Add(":i_comment_herbarium_staff", OracleType.VarChar, 512, "comment_herbarium_staff");
            p.Add(":i_curator_last_name", OracleType.VarChar, 64, "curator_last_name");
            p.Add(":i_curator_first_name", OracleType.VarChar, 64, "curator_first_name");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Insert command for exchange and gift species rows. The parent id comes from the
        /// exchange_and_gift_id column, and as with the other species inserts the new id is not
        /// sent back.
        /// </summary>
        public OracleCommand GetInsertExchangeGiftSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
            @" declare result number; begin  result := RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species.ins_exchange_and_gift_species( i_exchange_and_gift_species_id => result, i_exc_and_gift_id => :i_exc_and_gift_id, i_number_of_specimens_loaned => :i_number_of_specimens_loaned, i_taxon_name_loan_time => :i_taxon_name_loan_time, i_comments => :i_comments, i_no_of_specimens_remaining => :i_no_of_specimens_remaining);end;"
                , this.connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_exc_and_gift_id", OracleType.Number, 8, "exchange_and_gift_id");
            p.Add(":i_number_of_specimens_loaned", OracleType.Number, 8, "number_of_specimens_loaned");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments", OracleType.VarChar, 512, "comments");
            p.Add(":i_no_of_specimens_remaining", OracleType.Number, 8, "no_of_specimens_remaining");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Update command for exchange and gift species rows, keyed by
        /// exchange_and_gift_species_id.
        /// </summary>
        public OracleCommand GetUpdateExchangeGiftSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species.upd_exchange_and_gift_species (i_exchange_and_gift_species_id => :i_exchange_and_gift_species_id, i_exc_and_gift_id => :i_exc_and_gift_id, i_number_of_specimens_loaned => :i_number_of_specimens_loaned, i_taxon_name_loan_time => :i_taxon_name_loan_time, i_comments => :i_comments, i_no_of_specimens_remaining => :i_no_of_specimens_remaining);end;"
                , this.connection);

            OracleParameterCollection p = cmd.Parameters;

            p.Add(":i_exchange_and_gift_species_id", OracleType.Number, 8, "exchange_and_gift_species_id");
            p.Add(":i_exc_and_gift_id", OracleType.Number, 8, "exchange_and_gift_id");
            p.Add(":i_number_of_specimens_loaned", OracleType.Number, 8, "number_of_specimens_loaned");
            p.Add(":i_taxon_name_loan_time", OracleType.VarChar, 512, "taxon_name_loan_time");
            p.Add(":i_comments", OracleType.VarChar, 512, "comments");
            p.Add(":i_no_of_specimens_remaining", OracleType.Number, 8, "no_of_specimens_remaining");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        /// <summary>
        /// Delete command for rows removed from exchange_and_gift_species; only the species id is
        /// sent.
        /// </summary>
        public OracleCommand GetDeleteExchangeGiftSpeciesCommand()
        {
            OracleCommand cmd = new OracleCommand(
@"begin  RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species.del_exchange_and_gift_species (      i_exchange_and_gift_species_id => :i_exchange_and_gift_species_id);end;"
                , this.connection);

            cmd.Parameters.Add(":i_exchange_and_gift_species_id", OracleType.Number, 8, "exchange_and_gift_species_id");

            cmd.Transaction = this.transaction;
            return cmd;
        }

        //Henter del av schema name for å bruke til TaxonName i loan-out prosess.
        private string GetSchemaName(string i_collection)
        {
            // Maps a collection code to the schema name passed to the taxon and label functions. V
            // and S share one schema. Any code not listed, including null, falls to the default
            // and returns an empty string.
            switch (i_collection)
            {
                case "V":
                    return "RALLEREX_BOTANIKK_FELLES";
                case "S":
                    return "RALLEREX_BOTANIKK_FELLES";
                case "F":
                    return "RALLEREX_BOTANIKK_SOPP";
                case "A":
                    return "RALLEREX_BOTANIKK_ALGE";
                case "B":
                    return "RALLEREX_BOTANIKK_MOSE";
                case "L":
                    return "RALLEREX_BOTANIKK_LAV";
                case "ENT":
                    return "RALLEREX_ZOOLOGI_ENTOMOLOGI";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Looks up the taxon name for a label through a package function, reading on the main
        /// connection inside the shared transaction. The schema from GetSchemaName is sent along
        /// with the collection code. On any error the message is shown and the empty initial value
        /// is returned, so NewLoanOutSpecimen still inserts, using that value.
        /// </summary>
        private string GetTaxonName(string i_labelid, string i_museum, string i_collection)
        {
            string taxonname = "";
            //Trenger schemaname for å sende med til funksjonen som finner TaxonName
            string schemaname = GetSchemaName(i_collection);
            OracleDataAdapter DA = new OracleDataAdapter(
                new OracleCommand(
                    "select RALLEREX_botanikk_loan.pkg_input.GetTaxonName(:i_labelid,:i_collection,:i_museum,:i_schemaname) taxon_name from dual", connection)
                    {
                        Transaction = this.transaction,
                        Parameters =
                        {
                            new OracleParameter(":i_labelid", DbValue(i_labelid)),
                            new OracleParameter(":i_collection", DbValue(i_collection)),
                            new OracleParameter(":i_museum", DbValue(i_museum)),
                            new OracleParameter(":i_schemaname", DbValue(schemaname))
                        }
                    });

            try
            {
                DataSet tempDS = new DataSet();
                // Filling a throwaway dataset keeps this lookup out of the shared ds and its
                // change tracking.
                DA.Fill(tempDS, "TAXON");

                taxonname = tempDS.Tables["TAXON"].Rows[0]["taxon_name"].ToString();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }

            return taxonname;
        }

        /// <summary>
        /// Same lookup pattern for the reg_number value, keyed only by label id. Errors are shown,
        /// and the empty initial value is returned.
        /// </summary>
        private string get_reg_number(string i_labelid)
        {
            string reg_number = "";
            OracleDataAdapter DA = new OracleDataAdapter(
                new OracleCommand(
                    "select RALLEREX_botanikk_loan.pkg_input.get_reg_number(:i_labelid) reg_number from dual", connection)
                {
                    Transaction = this.transaction,
                    Parameters = { new OracleParameter(":i_labelid", DbValue(i_labelid)) }
                });

            try
            {
                DataSet tempDS = new DataSet();
                DA.Fill(tempDS, "REGNO");

                reg_number = tempDS.Tables["REGNO"].Rows[0]["reg_number"].ToString();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }

            return reg_number;
        }

        /// <summary>
        /// Adds one specimen to a loan-out heading directly in the database, within the shared
        /// transaction, and returns its new id. The taxon name is looked up first on the same
        /// transaction and stored as it is at loan time. The ids arrive as text and are bound to
        /// number parameters as given.
        /// </summary>
        public int NewLoanOutSpecimen(string i_loanid, string i_labelid, string i_museum, string i_collection)
        {
            MaybeStartTransaction();

            string taxonname = GetTaxonName(i_labelid, i_museum, i_collection);

            //Create command calling the procedure
            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens.ins_loan_out_Specimens";

            //Specificvalues
            cmd.Parameters.Add("result", OracleType.Number).Direction = ParameterDirection.ReturnValue;


            cmd.Parameters.Add("i_loan_out_specimens_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_loan_out_specimens_id"].Direction = ParameterDirection.InputOutput;

            cmd.Parameters.Add("i_label_id", OracleType.VarChar).Value = i_labelid;
            cmd.Parameters["i_label_id"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_loan_out_heading_id", OracleType.Number).Value = i_loanid;
            cmd.Parameters["i_loan_out_heading_id"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_taxon_name_loan_time", OracleType.VarChar).Value = taxonname;
            cmd.Parameters["i_taxon_name_loan_time"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_part_of_herbarium_loan_time", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_part_of_herbarium_loan_time"].Direction = ParameterDirection.Input;

            // Today gives the date with its time set to midnight, unlike the heading methods,
            // which store the current time.
            cmd.Parameters.Add("i_date_of_loan", OracleType.DateTime).Value = DateTime.Today;
            cmd.Parameters["i_date_of_loan"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_date_of_return", OracleType.DateTime).Value = DBNull.Value;
            cmd.Parameters["i_date_of_return"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comments", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comments"].Direction = ParameterDirection.Input;

            cmd.Connection = this.connection;


            cmd.ExecuteNonQuery();

            // The new specimen id comes back through the InputOutput parameter and is converted to
            // int for the caller.
            return int.Parse(cmd.Parameters["i_loan_out_specimens_id"].Value.ToString());

        }

        /// <summary>
        /// Deletes one specimen directly in the database inside the shared transaction. The
        /// matching dataset row is left as it is, so loan_out_specimens needs a refresh to drop it
        /// there. Rollback restores the database row.
        /// </summary>
        public void DeleteLoanOutSpecimen(string i_loan_out_specimens_id)
        {
            MaybeStartTransaction();

            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens.del_loan_out_specimens";

            cmd.Parameters.Add("i_loan_out_specimens_id", OracleType.Number).Value = i_loan_out_specimens_id;
            cmd.Parameters["i_loan_out_specimens_id"].Direction = ParameterDirection.InputOutput;

            // The parse throws for text that is not a whole number within int range, so such input
            // stops before the procedure call.
            int.Parse(i_loan_out_specimens_id);

            cmd.Connection = this.connection;

            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Same as DeleteLoanOutSpecimen, for a species row of a loan-out heading, through the
        /// species package's delete procedure.
        /// </summary>
        public void DeleteLoanOutSpecie(string i_loan_out_species_id)
        {
            MaybeStartTransaction();

            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species.del_loan_out_species";

            cmd.Parameters.Add("i_loan_out_species_id", OracleType.Number).Value = i_loan_out_species_id;
            cmd.Parameters["i_loan_out_species_id"].Direction = ParameterDirection.InputOutput;

            // As in DeleteLoanOutSpecimen, non-numeric or out-of-range text throws here before the
            // procedure runs.
            int.Parse(i_loan_out_species_id);

            cmd.Connection = this.connection;

            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns the label data text for one object from the package function. On error the
        /// message is shown and an empty string is returned.
        /// </summary>
        public string LoanOutSpecimenReport(string i_labelid, string i_museum, string i_collection)
        {
            // Makes sure a transaction exists so the lookup command below has one to attach to.
            MaybeStartTransaction();
            string labelData = "";
            //Trenger schemaname for å sende med til funksjonen som finner TaxonName
            string schemaname = GetSchemaName(i_collection);
            OracleDataAdapter DA = new OracleDataAdapter(
                new OracleCommand(
                    "select RALLEREX_BOTANIKK_LOAN.PKG_INPUT.getLableDateFromObject(:i_labelid,:i_collection,:i_museum,:i_schemaname) TAB_VALUE from dual", connection)
                    {
                        Transaction = this.transaction,
                        Parameters =
                        {
                            new OracleParameter(":i_labelid", DbValue(i_labelid)),
                            new OracleParameter(":i_collection", DbValue(i_collection)),
                            new OracleParameter(":i_museum", DbValue(i_museum)),
                            new OracleParameter(":i_schemaname", DbValue(schemaname))
                        }
                    });

            try
            {
                DataSet tempDS = new DataSet();
                DA.Fill(tempDS, "TAB_VALUE");

                // The function's single result row supplies the text; its column is aliased
                // TAB_VALUE in the query.
                labelData = tempDS.Tables["TAB_VALUE"].Rows[0]["TAB_VALUE"].ToString();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }

            return labelData;
        }

        /// <summary>
        /// Adds an empty species row under a loan-out heading through the stored procedure, inside
        /// the shared transaction, and returns its id. Only the heading id is set; all counts and
        /// texts start NULL. Unlike GetInsertLoanOutSpeciesCommand, which inserts rows added in the
        /// dataset, this path returns the new id.
        /// </summary>
        public int NewLoanOutSpecie(string i_loanid)
        {

            MaybeStartTransaction();
            //Create command calling the procedure
            OracleCommand cmd = new OracleCommand();

            cmd.Transaction = this.transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species.ins_loan_out_Species";

            cmd.Parameters.Add("result", OracleType.Number).Direction = ParameterDirection.ReturnValue;


            cmd.Parameters.Add("i_loan_out_species_id", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_loan_out_species_id"].Direction = ParameterDirection.InputOutput;



            cmd.Parameters.Add("i_loan_out_heading_id", OracleType.Number).Value = i_loanid;
            cmd.Parameters["i_loan_out_heading_id"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_number_of_objects_initially", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_number_of_objects_initially"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_taxon_name_loan_time", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_taxon_name_loan_time"].Direction = ParameterDirection.Input;

            cmd.Parameters.Add("i_comments_for_loan_form", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_comments_for_loan_form"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_part_of_herbarium", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_part_of_herbarium"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_number_of_objects_still_out", OracleType.Number).Value = DBNull.Value;
            cmd.Parameters["i_number_of_objects_still_out"].Direction = ParameterDirection.Input;

            cmd.Connection = this.connection;


            cmd.ExecuteNonQuery();

            // The procedure fills the InputOutput id parameter, and that value is returned as an
            // int.
            return int.Parse(cmd.Parameters["i_loan_out_species_id"].Value.ToString());
        }

        public int UpdateLoanOut()
        {
            OracleCommand cmd = GetUpdateLoanOutCommand();
            cmd.ExecuteNonQuery();
            return int.Parse(cmd.Parameters["i_loan_id"].Value.ToString());
        }

        /// <summary>
        /// Calls the heading package's test procedure with fixed arguments on a connection of its
        /// own, opened and closed here, so it runs outside the shared transaction. It returns 1
        /// whenever the call completes. A failure reaches the caller as the exception from
        /// ExecuteNonQuery, after finally has closed the connection.
        /// </summary>
        public int TestLoanOut()
        {
            OracleConnection connection = new OracleConnection(this.connectionPath);

            OracleCommand cmd = new OracleCommand();

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading.test";

            cmd.Parameters.Add("i_loan_id", OracleType.Number).Value = 1101;
            cmd.Parameters["i_loan_id"].Direction = ParameterDirection.Input;


            cmd.Parameters.Add("i_teststr", OracleType.VarChar).Value = DBNull.Value;
            cmd.Parameters["i_teststr"].Direction = ParameterDirection.Input;

            cmd.Connection = connection;


            // Open runs before the try, so a failed open leaves nothing for finally to close.
            connection.Open();

            try
            {
                cmd.ExecuteNonQuery();
                return 1;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Reads a whole view by name on a separate short-lived connection. A view name cannot be a
        /// bind variable, so it is joined into the SQL text after a check that it holds only
        /// letters, digits, _, $ and #. For example, v_museum passes, while 'v_museum where 1=1'
        /// fails on its spaces and raises ArgumentException, as does null.
        /// </summary>
        public DataTable FetchRecord(string view_name)
        {
            if (view_name == null || !Regex.IsMatch(view_name, "^[A-Za-z0-9_$#]+$"))
                throw new ArgumentException("Invalid view name", "view_name");

            OracleDataAdapter DA = new OracleDataAdapter();
            OracleConnection connection = new OracleConnection(this.connectionPath);
            commandStr = "select * from RALLEREX_BOTANIKK_LOAN." + view_name;
            connection.Open();
            try
            {
                OracleCommand COM = new OracleCommand(commandStr, connection);
                DA.SelectCommand = COM;
                DataTable table = new DataTable();
                // The filled table is detached from ds, so PostAllToDatabase does not send changes
                // made to it.
                DA.Fill(table);
                return table;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
