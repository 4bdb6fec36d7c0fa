/*
 * Shows the rows of the herbarium view in a read-only grid, lets the user move through them, add a
 * blank row, save all pending changes through the herbarium package procedures, and pick one row
 * whose id the window then exposes. RefreshData builds a new connection, adapter and DataSet on
 * each call, and these fields are shared state: btnNew adds to the DataSet, and the save handler
 * attaches insert, update and delete commands to the same adapter before pushing the DataSet back.
 * After each load or save, the grid is searched again so that the wanted row is selected and
 * scrolled into view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.OracleClient;
using System.Data;

namespace CytaLin
{
    /// <summary>
    /// Interaction logic for Herbarium.xaml
    /// </summary>
    public partial class Herbarium : Window
    {
        /// <summary>
        /// Replaced with a new instance for every generated column, so no state in it carries over
        /// from one column to the next.
        /// </summary>
        CommonCode objCommonCode;
        string strCon;
        OracleConnection con;
        OracleCommand com;
        /// <summary>
        /// Filled by RefreshData under the table name "HERBARIUM", which every other handler uses
        /// to reach the rows; each reload replaces the whole set, so any row edits that were not
        /// saved are lost.
        /// </summary>
        DataSet ds;
        OracleDataAdapter da;
        /// <summary>
        /// Holds the id given to the constructor until chose() overwrites it with the selected
        /// row's id just before closing; if the window is closed another way, the constructor's
        /// value stays.
        /// </summary>
        private int herbariumid;
        public int HerbariumId
        {
            get
            {
                return herbariumid;
            }
        }
        /// <summary>
        /// The id passed in is stored before RefreshData runs, because RefreshData uses it to
        /// preselect the matching row.
        /// </summary>
        public Herbarium(string iConnectionString, int i_herbariumId)
        {
            InitializeComponent();
            strCon = iConnectionString;
            herbariumid = i_herbariumId;
            RefreshData();
        }
        /// <summary>
        /// Runs the same reload as the constructor, replacing the connection, adapter and DataSet
        /// built there.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void RefreshData()
        {
            // A new connection, command and adapter are created on every call; the save handler
            // later works with whichever ones the last call left in these fields.
            con = new OracleConnection(strCon);
            com = new OracleCommand("Select * from RALLEREX_BOTANIKK_LOAN.V_HERBARIUM order by HERB", con);
            da = new OracleDataAdapter(com);

            try
            {
                con.Open();
                ds = new DataSet();
                da.Fill(ds, "HERBARIUM");

                dgHerbarium.ItemsSource = ds.Tables["HERBARIUM"].DefaultView;
                int rindex = 0;
                // Walks the grid's items in display order and counts the position by hand, because
                // SelectedIndex needs an index and not a row; if no id matches, the loop ends and
                // the selection is left unchanged.
                foreach (DataRowView row in this.dgHerbarium.Items)
                {
                    // Compares the two values as text, so a stored id of 42 matches herbariumid 42
                    // through "42" == "42"; an id of 0 only matches a row whose id column reads
                    // "0".
                    if (row["HERBARIUM_ID"].ToString().Equals(herbariumid.ToString()))
                    {
                        this.dgHerbarium.SelectedIndex = rindex;
                        dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
                        this.dgHerbarium.SelectedIndex = rindex;
                        break;
                    }
                    rindex++;
                }
            }
            catch (Exception error)
            {
                // Shows the full exception text, including the stack trace; the finally block
                // still closes the connection.
                MessageBox.Show(error.ToString());
            }
            finally
            {
                con.Close();
            }
        }

        /// <summary>
        /// Runs once per column when the grid builds its columns from the DataTable, before that
        /// column is shown.
        /// </summary>
        private void dgHerbarium_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            objCommonCode = new CommonCode();

            // Visibility has to be taken from the raw field name before the next line replaces the
            // header with its display name.
            e.Column.Visibility = objCommonCode.ColumnVisibilityFieldName(e.Column.Header.ToString(), "");
            e.Column.Header = objCommonCode.DisplayNameFromFieldName(e.Column.Header.ToString(), "");
            // Every column is read-only, so cells cannot be edited in the grid itself.
            e.Column.IsReadOnly = true;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            int count = this.dgHerbarium.Items.Count;
            // With 5 rows, index 4 stays put because 4 < 4 is false; with no selection, -1 < 4
            // moves to row 0; an empty grid gives -1 < -1, so nothing happens.
            if ((this.dgHerbarium.SelectedIndex < count - 1))
            {
                this.dgHerbarium.SelectedIndex = this.dgHerbarium.SelectedIndex + 1;
                dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 and the unselected -1 both fail this test, so the selection never moves
            // below the first row.
            if (this.dgHerbarium.SelectedIndex > 0)
            {
                this.dgHerbarium.SelectedIndex = this.dgHerbarium.SelectedIndex - 1;
                dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The row gets the table's schema and is added in the Added state, so the next save
            // sends it to the insert procedure.
            DataRow newRow = ds.Tables["HERBARIUM"].NewRow();
            ds.Tables["HERBARIUM"].Rows.Add(newRow);

            int rindex = 0;
            foreach (DataRowView row in this.dgHerbarium.Items)
            {
                // Chooses the first row whose id and HERB are both empty; DBNull turns into ""
                // through ToString. An earlier blank row that was not saved would be chosen
                // instead of the new one.
                if (row["HERBARIUM_ID"].ToString() == "" && row["HERB"].ToString() == "")
                {
                    this.dgHerbarium.SelectedIndex = rindex;
                    dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
                    this.dgHerbarium.SelectedIndex = rindex;
                    break;
                }
                rindex++;
            }
            this.dgHerbarium.ScrollIntoView(this.dgHerbarium.SelectedItem);
            tbHERB.Focus();
        }
        
        private void bttnCommit_Click(object sender, RoutedEventArgs e)
        {
            // The save needs a selected row, because its field values are read after the update to
            // find that row again once the data is reloaded.
            if(dgHerbarium.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row to chose.");
                return;
            }
            // Reuses the connection left by the last RefreshData. The finally block closes it
            // again, or the save closes it before the reload replaces it.
            try
            {
                con.Open();
                // The id argument is the block's own local variable and is not bound to any
                // parameter, so the value the function returns stays inside the block. The
                // inserted row keeps an empty HERBARIUM_ID until the data is reloaded.
                OracleCommand cmi = new OracleCommand(" declare result number; "
                                                       + "begin  result := RALLEREX_BOTANIKK_LOAN.pkg_herbarium.ins_herbarium( "
                                                       + "              i_herbarium_id => result,"
                                                       + "              i_herb => :herb,"
                                                       + "            i_curator_last_name => :curator_last_name,"
                                                       + "           i_curator_first_name => :curator_first_name,"
                                                       + "          i_name_of_institution => :name_of_institution,"
                                                       + "         i_address => :address,"
                                                       + "        i_email => :email,"
                                                       + "      i_phone => :phone,"
                                                       + "     i_fax => :fax);"
                                                       + "end;", con);

                // Used for rows in the Modified state; it passes the row's existing id along with
                // every editable field.
                OracleCommand cmu = new OracleCommand("begin "
                                            + "RALLEREX_BOTANIKK_LOAN.pkg_herbarium.upd_herbarium("
                                            + "i_herbarium_id => :herbarium_id,"
                                            + "   i_herb => :herb,"
                                            + "   i_curator_last_name => :curator_last_name,"
                                            + "   i_curator_first_name => :curator_first_name,"
                                            + "   i_name_of_institution => :name_of_institution,"
                                            + "   i_address => :address,"
                                            + "   i_email => :email,"
                                            + "   i_phone => :phone,"
                                            + "   i_fax => :fax);"
                                            + "end;", con);

                // Used for rows in the Deleted state; it needs only the id.
                OracleCommand cmd = new OracleCommand("begin  RALLEREX_BOTANIKK_LOAN.pkg_herbarium.del_herbarium(i_herbarium_id => :herbarium_id); end;", con);

                //Add parms
                 OracleParameterCollection cmip = cmi.Parameters;
                // The last argument names the source column, so during Update each parameter takes
                // its value from that column of the row being sent; sizes limit the text, for
                // example 25 characters for herb.
                cmip.Add(":herb", OracleType.VarChar, 25, "herb");
                cmip.Add(":curator_last_name", OracleType.VarChar, 64, "curator_last_name");
                cmip.Add(":curator_first_name", OracleType.VarChar, 64, "curator_first_name");
                cmip.Add(":name_of_institution", OracleType.VarChar, 512, "name_of_institution");
                cmip.Add(":address", OracleType.VarChar, 512, "address");
                cmip.Add(":email", OracleType.VarChar, 512, "email");
                cmip.Add(":phone", OracleType.VarChar, 25, "phone");
                cmip.Add(":fax", OracleType.VarChar, 25, "fax");

                OracleParameterCollection cmup = cmu.Parameters;
                // The update binds the id as a Number parameter, while the insert binds no id
                // parameter.
                cmup.Add(":herbarium_id", OracleType.Number, 20, "herbarium_id");
                cmup.Add(":herb", OracleType.VarChar, 25, "herb");
                cmup.Add(":curator_last_name", OracleType.VarChar, 64, "curator_last_name");
                cmup.Add(":curator_first_name", OracleType.VarChar, 64, "curator_first_name");
                cmup.Add(":name_of_institution", OracleType.VarChar, 512, "name_of_institution");
                cmup.Add(":address", OracleType.VarChar, 512, "address");
                cmup.Add(":email", OracleType.VarChar, 512, "email");
                cmup.Add(":phone", OracleType.VarChar, 25, "phone");
                cmup.Add(":fax", OracleType.VarChar, 25, "fax");

                cmd.Parameters.Add(":herbarium_id", OracleType.Number, 20, "herbarium_id");


                da.InsertCommand = cmi;
                da.UpdateCommand = cmu;
                da.DeleteCommand = cmd;

                // Goes through every changed row in the table and runs the insert, update or
                // delete command that matches the row's state, all on the same connection opened
                // above.
                da.Update(ds, "HERBARIUM");
                MessageBox.Show("Successfully Saved");
                // These values are read before the reload, because RefreshData builds a new
                // DataSet and SelectedItem would then point to a different row.
                string herb = ((DataRowView)this.dgHerbarium.SelectedItem).Row["HERB"].ToString();
                string curator_last_name = ((DataRowView)this.dgHerbarium.SelectedItem).Row["CURATOR_LAST_NAME"].ToString();
                string curator_first_name = ((DataRowView)this.dgHerbarium.SelectedItem).Row["CURATOR_FIRST_NAME"].ToString();
                string name_of_institution = ((DataRowView)this.dgHerbarium.SelectedItem).Row["NAME_OF_INSTITUTION"].ToString();
                string address = ((DataRowView)this.dgHerbarium.SelectedItem).Row["ADDRESS"].ToString();
                string email = ((DataRowView)this.dgHerbarium.SelectedItem).Row["EMAIL"].ToString();
                string phone = ((DataRowView)this.dgHerbarium.SelectedItem).Row["PHONE"].ToString();
                string fax = ((DataRowView)this.dgHerbarium.SelectedItem).Row["FAX"].ToString();
                // The connection is closed here because RefreshData overwrites the con field with
                // a new connection.
                con.Close();
                RefreshData();
                int rindex = 0;
                // Because the new row's id is not known on the client, it is found again by
                // matching all eight text fields. If two rows match, the first one wins; if none
                // match, the selection made by RefreshData from herbariumid stays.
                foreach (DataRowView row in this.dgHerbarium.Items)
                {
                    if (row["HERB"].ToString() == herb && row["CURATOR_LAST_NAME"].ToString() == curator_last_name&& row["CURATOR_FIRST_NAME"].ToString() == curator_first_name
                        && row["NAME_OF_INSTITUTION"].ToString() == name_of_institution
                        && row["ADDRESS"].ToString() == address
                        && row["EMAIL"].ToString() == email
                        && row["PHONE"].ToString() == phone
                        && row["FAX"].ToString() == fax)
                    {
                        this.dgHerbarium.SelectedIndex = rindex;
                        dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
                        this.dgHerbarium.SelectedIndex = rindex;
                        break;
                    }
                    rindex++;
                }
                this.dgHerbarium.ScrollIntoView(this.dgHerbarium.SelectedItem);
                tbHERB.Focus();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
            finally
            {
                con.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Accepts a row only if it is selected and already has an id, since unsaved rows have an
        /// empty HERBARIUM_ID.
        /// </summary>
        private void chose()
        {
            if (dgHerbarium.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row to chose.");
                return;
            }
            if (((DataRowView)this.dgHerbarium.SelectedItem).Row["HERBARIUM_ID"].ToString() == "")
            {
                MessageBox.Show("Please Save the record before Chose it. Please click 'Save' button to save the changes.");
                return;
            }
            // int.Parse is used on the id's text form, so the value must fit an int and contain
            // only an integer.
            this.herbariumid = int.Parse(((DataRowView)this.dgHerbarium.SelectedItem).Row["HERBARIUM_ID"].ToString());
            this.Close();
           
        }
        private void dgHerbarium_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chose();
        }

        private void btnChose_Click(object sender, RoutedEventArgs e)
        {
            chose();
        }

        private void btLast_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid this sets -1, which clears the selection.
            this.dgHerbarium.SelectedIndex = this.dgHerbarium.Items.Count - 1;
            dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
        }

        private void btFirst_Click(object sender, RoutedEventArgs e)
        {
            this.dgHerbarium.SelectedIndex = 0;
            dgHerbarium.ScrollIntoView(dgHerbarium.SelectedItem);
        }

    }
}
