/*
 * Shows and edits the collection settings row read from an Oracle view, keeping one connection
 * open for the whole life of the window. RefreshData opens that connection, fills a DataSet table
 * through an adapter, binds the grid to it and adds a blank row when the view returns nothing.
 * Edits are tracked in the DataSet. CommitChanges reuses the adapter with an update command that
 * calls a PL/SQL package procedure once for each changed row, inside a transaction on the same
 * connection. Closing goes through CheckChangesAndSave, which lets the user save, discard or keep
 * working, and the connection is closed only when the window actually closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.OracleClient;
using System.Windows.Input;
using System.Data;
using System.ComponentModel;

namespace CytaLin
{
    public partial class CollectionSettings : Window
    {
        CommonCode objCommonCode;
        /// <summary>
        /// Connection string from the constructor; each call to RefreshData builds a new connection
        /// from it.
        /// </summary>
        private string strCon;
        /// <summary>
        /// Opened by RefreshData and left open. CommitChanges and the send-email handler both run
        /// on it, and the Closing handler closes it.
        /// </summary>
        private OracleConnection con;
        private OracleCommand com;
        /// <summary>
        /// Kept from RefreshData so CommitChanges can attach an update command to the same adapter
        /// that filled ds.
        /// </summary>
        private OracleDataAdapter da;
        // Empty until RefreshData fills it, so that a window whose load failed still closes.
        private DataSet ds = new DataSet();
        /// <summary>
        /// Reassigned by RefreshData and by each CommitChanges call; each of those methods disposes
        /// it in its own finally block.
        /// </summary>
        private OracleTransaction transaction;

        /// <summary>
        /// The data is loaded here, so the grid is filled and its first row selected before the
        /// window is first shown.
        /// </summary>
        public CollectionSettings(string iConnectionString, int i_herbariumId)
        {
            InitializeComponent();
            strCon = iConnectionString;
            RefreshData();
        }

        private void frmMain_Load(System.Object sender, System.EventArgs e)
        {            
            RefreshData();
        }

        private void dgCollectionSettings_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            objCommonCode = new CommonCode();
            // Visibility is looked up before the header is replaced, because both lookups key on
            // the raw column name. The empty table name selects the general mapping, so
            // NUMBER_OF_SPECIMENS_LOANED, for example, would read "Number of Specimens Loaned".
            e.Column.Visibility = objCommonCode.ColumnVisibilityFieldName(e.Column.Header.ToString(), "");
            e.Column.Header = objCommonCode.DisplayNameFromFieldName(e.Column.Header.ToString(), "");
            // Every generated column is read-only, so values are not edited in the grid's own
            // cells.
            e.Column.IsReadOnly = true;
        }

        public void Rollback()
        {
            // The user is asked only when ds holds unsaved changes, and answering No keeps them.
            // RejectChanges returns each row to its last accepted values and removes any row that
            // was added but never saved.
            if (ds.HasChanges() == true)
            {
                if (MessageBox.Show("Do you really want to discard all changes?", "Discard changes?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ds.RejectChanges();
                }
            }
        }

        public bool CheckChangesAndSave()
        {
            // Returns false only when the user picks Cancel, which is what keeps the window open
            // in the Closing handler. Yes and No both return true; No goes through Rollback, which
            // asks for confirmation a second time.
            bool IsSavings = true;
            if (ds.HasChanges() == true)
            {
                MessageBoxResult dialogResult = MessageBox.Show("Do you want to save changes (Yes), Undo all changes (No), Continue working (Cancel)", "Save changes", MessageBoxButton.YesNoCancel);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    // CommitChanges reports success or an error in its own message box, and the
                    // result here stays true either way.
                    CommitChanges();
                }
                else if (dialogResult == MessageBoxResult.No)
                {
                    Rollback();
                }
                else
                {
                    IsSavings = false;
                }
            }
            return IsSavings;
        }

        /// <summary>
        /// Setting Cancel keeps the window open after the user chose Cancel in CheckChangesAndSave.
        /// The connection is closed only when the window really closes.
        /// </summary>
        void CollectionSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CheckChangesAndSave() == false)
            {
                e.Cancel = true;
            }
            else
            {
                con.Close();
            }
        }

        // THIS MAKES SURE ONLY NUMBERS ARE TYPED INTO OUR TEXTBOXES. WE DON'T WANT LETTERS IN HERE
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Typing "7" gives no match and
            // passes, while "a" or "-" matches, and setting Handled stops that character from
            // being entered.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void tEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty field is accepted without any check.
            if (tEmail.Text != "")
            {
                try
                {
                    System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(tEmail.Text.ToLower());
                    if (m.Address != tEmail.Text.ToLower())
                    {
                        // Focus is queued through BeginInvoke, so it is returned to the field
                        // after the current focus change has completed.
                        Dispatcher.BeginInvoke((Action)(() => { tEmail.Focus(); }));
                    }
                }
                catch (FormatException)
                {
                    // Text that MailAddress cannot parse at all also sends focus back to the
                    // field.
                    Dispatcher.BeginInvoke((Action)(() => { tEmail.Focus(); }));
                }
            }
        }

        private void RefreshData()
        {
            // Each call creates a new connection and replaces con.
            con = new OracleConnection(strCon);

            try
            {
                com = new OracleCommand("Select * from MUSIT_BOTANIKK_LOAN.V_COLLECTION_SETTINGS", con);
                con.Open();
                // The select command joins a transaction begun on the new connection, and the
                // finally block disposes that transaction once the fill is done.
                transaction = con.BeginTransaction();
                com.Transaction = transaction;
                da = new OracleDataAdapter(com);
                // A fresh DataSet replaces the old one, so any unsaved edits are dropped and the
                // grid is rebound to the new table.
                ds = new DataSet();
                da.Fill(ds, "COLLECTION_SETTINGS");

                dgCollectionSettings.ItemsSource = ds.Tables["COLLECTION_SETTINGS"].DefaultView;
                // When the view returns no row, a blank row is added in the Added state.
                // ds.HasChanges is then true at once, so closing the window asks whether to save.
                if (dgCollectionSettings.Items.Count == 0)
                {
                    DataRow dr_new_row = ds.Tables["COLLECTION_SETTINGS"].NewRow();
                    ds.Tables["COLLECTION_SETTINGS"].Rows.Add(dr_new_row);
                }
                // Selects the first row: the loaded one, or the blank row added above.
                dgCollectionSettings.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Every error, including a failed Open, is shown with its full detail. ds keeps
                // whatever set it held when the error occurred.
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // No transaction was begun when the connection failed to open.
                transaction?.Dispose();
            }
        }

        private void CommitChanges()
        {
            // Nothing is sent to the database when ds holds no change; the user gets a message
            // instead.
            if (ds.HasChanges() == true)
            {
                // The update runs in a new transaction on the connection that RefreshData opened.
                transaction = con.BeginTransaction();
                da.AcceptChangesDuringUpdate = true;
                try
                {
                    String sqlString = @"begin
  -- Call the procedure
  MUSIT_BOTANIKK_LOAN.pkg_g_collection_settings.upd_collection_settings(i_collection_settings_id => :collection_settings_id,
                                                    i_seq_prefix_incoming => :seq_prefix_incoming,
                                                    i_seq_number_incoming => :seq_number_incoming,
                                                    i_seq_prefix_outgoing => :seq_prefix_outgoing,
                                                    i_seq_number_outgoing => :seq_number_outgoing,
                                                    i_default_reminder_offset_days => :default_reminder_offset_days,
                                                    i_email => :email,
                                                    i_email_enable => :email_enable,
                                                    i_email_frequency_in_days => :email_frequency_in_days,
                                                    i_email_last_sent_date => :email_last_sent_date);
end;";
                    OracleCommand cmu = new OracleCommand(sqlString, con);
                    OracleParameterCollection p = cmu.Parameters;
                    // Each parameter is bound by name to a DataTable column. For every changed
                    // row, the adapter copies that row's values into the parameters and runs the
                    // PL/SQL block once, so two edited rows give two procedure calls.
                    p.Add(":collection_settings_id", OracleType.Number, 20, "collection_settings_id");
                    p.Add(":seq_prefix_incoming", OracleType.VarChar, 64, "seq_prefix_incoming");
                    p.Add(":seq_number_incoming", OracleType.Number, 20, "seq_number_incoming");
                    p.Add(":seq_prefix_outgoing", OracleType.VarChar, 64, "seq_prefix_outgoing");
                    p.Add(":seq_number_outgoing", OracleType.Number, 20, "seq_number_outgoing");
                    p.Add(":default_reminder_offset_days", OracleType.Number, 20, "default_reminder_offset_days");
                    p.Add(":email", OracleType.VarChar, 512, "email");
                    p.Add(":email_enable", OracleType.VarChar, 5, "email_enable");
                    p.Add(":email_frequency_in_days", OracleType.Number, 20, "email_frequency_in_days");
                    p.Add(":email_last_sent_date", OracleType.DateTime, 20, "email_last_sent_date");
                    cmu.Transaction = transaction;
                    da.UpdateCommand = cmu;

                    // Update writes the rows and AcceptChanges marks them unchanged in ds; only
                    // after both is the transaction committed. An exception at any of these steps
                    // skips the commit.
                    da.Update(ds, "COLLECTION_SETTINGS");
                    ds.AcceptChanges();
                    transaction.Commit();

                    MessageBox.Show("Successfully Saved");

                }
                catch (Exception ex)
                {
                    // After an error, the commit is skipped and the message shows the full
                    // exception.
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    transaction.Dispose();
                }
            }
            else
            {
                MessageBox.Show("There are no any changes to save. Please update the data on form and click the save button again.");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Rollback();
        }

        private void bttnCommit_Click(object sender, RoutedEventArgs e)
        {
            CommitChanges();
        }

        private void btnSend_emailnow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the package procedure on the connection kept open by RefreshData, with no
                // transaction attached; no values in ds are changed by it.
                OracleCommand command = new OracleCommand("begin MUSIT_BOTANIKK_LOAN.pkg_public_collection_settings.send_reminder_curr_collection; end;", con);
                command.ExecuteNonQuery();
                MessageBox.Show("Successfully email sent");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }


}
