/*
 * Edits the user settings that the settings view returns, shown in a read-only grid with the first
 * row selected, and saves changes through the user settings package procedures. RefreshData builds
 * a new connection, adapter and DataSet on each call; the save handler adds insert, update and
 * delete commands to that adapter, pushes the DataSet back, and then reloads. If the view returns
 * no rows, a blank row is added so there is always a row to edit, and saving that row runs the
 * insert procedure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.OracleClient;

namespace CytaLin
{
    /// <summary>
    /// Interaction logic for UserSettings.xaml
    /// </summary>
    public partial class UserSettings : Window
    {
        CommonCode objCommonCode;
        string strCon;
        OracleConnection con;
        OracleCommand com;
        DataSet ds;
        OracleDataAdapter da;
        

        /// <summary>
        /// The connection string is stored before RefreshData, which opens a connection with it;
        /// the herbarium id argument is not stored.
        /// </summary>
        public UserSettings(string iConnectionString, int i_herbariumId)
        {
            InitializeComponent();
            strCon = iConnectionString;
            RefreshData();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Each call replaces the connection, adapter and DataSet that the save handler uses, and
        /// drops any changes that were not saved.
        /// </summary>
        private void RefreshData()
        {
            con = new OracleConnection(strCon);
            com = new OracleCommand("Select * from RALLEREX_BOTANIKK_LOAN.V_USER_SETTINGS", con);
            da = new OracleDataAdapter(com);

            try
            {
                con.Open();
                ds = new DataSet();
                da.Fill(ds, "USER_SETTINGS");
                dgUserSettings.ItemsSource = ds.Tables["USER_SETTINGS"].DefaultView;
                // An empty result gets a single blank row in the Added state; it shows in the grid
                // through DefaultView and is inserted on the next save.
                if (dgUserSettings.Items.Count == 0)
                {
                    DataRow newRow = ds.Tables["USER_SETTINGS"].NewRow();
                    ds.Tables["USER_SETTINGS"].Rows.Add(newRow);
                }
                // Row 0 always exists at this point, either as a loaded row or as the blank row
                // added just above.
                dgUserSettings.SelectedIndex = 0;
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

        private void dgUserSettings_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            objCommonCode = new CommonCode();

            // Visibility must be worked out from the raw field name before the header is replaced
            // with its display name.
            e.Column.Visibility = objCommonCode.ColumnVisibilityFieldName(e.Column.Header.ToString(), "");
            e.Column.Header = objCommonCode.DisplayNameFromFieldName(e.Column.Header.ToString(), "");
            e.Column.IsReadOnly = true;
        }

        private void bttnCommit_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the connection from the last RefreshData; the finally block closes it, or the
            // save closes it before the reload replaces it.
            try
            {
                con.Open();
                // The settings id is the block's local variable and the function's return value is
                // not sent back, so the row's id column stays empty until the data is reloaded.
                OracleCommand cmi = new OracleCommand("declare result number; "
                                                       + "begin  result := RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings.ins_user_settings( "
                                                        + "i_user_settings_id => result, "
                                                        + "i_address => :address, "
                                                        + "i_responsible_curator => :responsible_curator, "
                                                        + "i_no_of_packages => :no_of_packages, "
                                                        + "i_return_in => :return_in, "
                                                        + "i_footer_1 => :footer_1, "
                                                        + "i_footer_2 => :footer_2, "
                                                        + "i_footer_3 => :footer_3, "
                                                        + "i_footer_4 => :footer_4);"
                                                       + "end;", con);

                // Used for Modified rows; it binds the existing user_settings_id and the row's
                // other fields by source column name.
                OracleCommand cmu = new OracleCommand("begin "
                                            + "RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings.upd_user_settings("
                                                        + "i_user_settings_id => :user_settings_id,"
                                                        + "i_address => :address,"
                                                        + "i_responsible_curator => :responsible_curator,"
                                                        + "i_no_of_packages => :no_of_packages,"
                                                        + "i_return_in => :return_in,"
                                                        + "i_user_name => :user_name,"
                                                        + "i_footer_1 => :footer_1,"
                                                        + "i_footer_2 => :footer_2,"
                                                        + "i_footer_3 => :footer_3,"
                                                        + "i_footer_4 => :footer_4);"
                                            + "end;", con);

                OracleCommand cmd = new OracleCommand("begin RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings.del_user_settings(i_user_settings_id => :user_settings_id); end;", con);

                // Add parms
                OracleParameterCollection cmip = cmi.Parameters;
                // Each parameter's last argument names the DataRow column it is filled from during
                // Update; no_of_packages is sent as a Number and the text fields are limited to
                // the sizes given.
                cmip.Add(":address", OracleType.VarChar, 1024, "address");
                cmip.Add(":responsible_curator", OracleType.VarChar, 64, "responsible_curator");
                cmip.Add(":no_of_packages", OracleType.Number, 20, "no_of_packages");
                cmip.Add(":return_in", OracleType.VarChar, 64, "return_in");
                cmip.Add(":footer_1", OracleType.VarChar, 200, "footer_1");
                cmip.Add(":footer_2", OracleType.VarChar, 200, "footer_2");
                cmip.Add(":footer_3", OracleType.VarChar, 200, "footer_3");
                cmip.Add(":footer_4", OracleType.VarChar, 200, "footer_4");

                OracleParameterCollection cmup = cmu.Parameters;
                cmup.Add(":user_settings_id", OracleType.Number, 20, "user_settings_id");
                cmup.Add(":address", OracleType.VarChar, 1024, "address");
                cmup.Add(":responsible_curator", OracleType.VarChar, 64, "responsible_curator");
                cmup.Add(":no_of_packages", OracleType.Number, 20, "no_of_packages");
                cmup.Add(":return_in", OracleType.VarChar, 64, "return_in");
                cmup.Add(":user_name", OracleType.VarChar, 32, "user_name");
                cmup.Add(":footer_1", OracleType.VarChar, 200, "footer_1");
                cmup.Add(":footer_2", OracleType.VarChar, 200, "footer_2");
                cmup.Add(":footer_3", OracleType.VarChar, 200, "footer_3");
                cmup.Add(":footer_4", OracleType.VarChar, 200, "footer_4");

                cmd.Parameters.Add(":user_settings_id", OracleType.Number, 20, "user_settings_id");


                da.InsertCommand = cmi;
                da.UpdateCommand = cmu;
                da.DeleteCommand = cmd;

                // Sends each Added, Modified or Deleted row in the table to the matching insert,
                // update or delete command in one pass.
                da.Update(ds, "USER_SETTINGS");
                MessageBox.Show("Successfully Saved");
                // Closed before the reload because RefreshData replaces con with a new connection;
                // after the reload, row 0 is selected again.
                con.Close();
                RefreshData();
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

        /// <summary>
        /// Throws away changes that were not saved by reloading from the view; if the view is
        /// empty, a new blank row is added again.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }
    }
}
