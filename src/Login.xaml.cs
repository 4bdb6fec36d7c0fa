/*
 * A login window that builds an Oracle connection string from the database, user name and password
 * fields. It tests the string by opening a connection that the using block then closes. On success
 * it hands the same string to MainLoan, closes itself, and stores the user name and database in
 * the application settings. Pressing Enter in any input, or clicking the button, runs the same
 * login path. The constructor also deals with other running processes of the same name before
 * anything else.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.OracleClient;
using System.Data;
using System.Windows.Controls.Primitives;
using ElmeNo;

namespace CytaLin
{
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
            // The instance check runs before the saved values are restored. If the user declines
            // to close the other instance, the application is shut down.
            check_instance();
            tbUserName.Focus();
            // Restores the user name and database saved after the last successful login; the
            // password field is never filled.
            tbUserName.Text = MySetttingsFile.Default.LoginUserName;
            cbDatabase.Text = MySetttingsFile.Default.LoginDatabase;
        }

        private void check_instance()
        {
            System.Diagnostics.Process CurrentProcess = System.Diagnostics.Process.GetCurrentProcess();
            int currentprocessID = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The count includes this process, so a value above 1 means at least one other process
            // of the same name is running.
            int processes = System.Diagnostics.Process.GetProcessesByName(CurrentProcess.ProcessName).Length;
            if (processes > 1)
            {
                MessageBoxResult dialogResult = MessageBox.Show("Application is already running. Do you want to close the already running application?", "Confirmation", MessageBoxButton.YesNo);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(CurrentProcess.ProcessName))
                    {
                        // Every same-named process except this one is killed.
                        if (process.Id != currentprocessID) { process.Kill(); }
                    }
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Any exception is handed to the handler and not rethrown.
        /// </summary>
        public static void TryCatchException(Action body, Action<Exception> exceptionhandler)
        { 
            try
            {
                body();
            }
            catch (Exception e)
            {
                exceptionhandler(e); 
            }
        }
        
        public static void TryCatchException_ShowMessage(Action body)
        {
            // Shows the exception message followed by its stack trace; execution continues after
            // the box is closed.
            TryCatchException(body, e => { MessageBox.Show(e.Message + "\n" + e.StackTrace); });
        }

        private void Login_main()
        {
            // Built before the fields are checked, from the trimmed database and user name and the
            // password exactly as typed.
            string connectionPath = "Data Source=" + cbDatabase.Text.Trim() + ";Persist Security Info=True;Unicode=True;User Id=" + tbUserName.Text.Trim() + ";Password=" + pbPassword.Password + ";Persist Security Info=False";
            
            bool l_connected = false;
            // Check if the application is able to connect to DB
            if (cbDatabase.Text.Trim() != "" && tbUserName.Text.Trim() != "" && pbPassword.Password != "")
            {
                // l_connected is captured by the lambda and set only when Open succeeds, so any
                // error leaves it false after its message is shown.
                TryCatchException_ShowMessage(() =>
                {
                    // The using block closes the test connection straight away; it only proves the
                    // credentials work before MainLoan is given the same string.
                    using (var connection = new OracleConnection(connectionPath))
                    {
                        if (connection.State == ConnectionState.Closed)
                        {
                            connection.Open();
                        }
                        if (connection.State == ConnectionState.Open)
                        {
                            l_connected = true;
                        }
                    }
                });

                if (l_connected == true)
                {
                    MainLoan mainWindow = new MainLoan(connectionPath);
                    TryCatchException_ShowMessage(() =>
                    {
                        // Connect gets the label user@database from the untrimmed text. An error
                        // here is shown, but the login still continues.
                        mainWindow.Connect(tbUserName.Text + "@" + cbDatabase.Text);
                    });
                    // This window closes before the main window is shown, and the user name and
                    // database are saved only after that.
                    this.Close();
                    mainWindow.Show();
                    MySetttingsFile.Default.LoginUserName = tbUserName.Text;
                    MySetttingsFile.Default.LoginDatabase = cbDatabase.Text;
                    MySetttingsFile.Default.Save();
                }
            }
            else
            {
                // Each empty field gets its own message. The checks run in this order, so focus
                // ends on the last field that is missing; for example, with both user name and
                // database missing, focus ends on the database box.
                if (tbUserName.Text.Trim() == "")
                {
                    MessageBox.Show("User name is required field. Please enter user name to login.", "User name missing", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    tbUserName.Focus();
                }
                if (pbPassword.Password == "")
                {
                    MessageBox.Show("Password is required field. Please enter password to login.", "Password missing", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    pbPassword.Focus();
                }
                if (cbDatabase.Text.Trim() == "")
                {
                    MessageBox.Show("Database is required field. Please select database to login.", "Database name missing", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cbDatabase.Focus();
                }
            }
        }

        private void btLogin_Click(System.Object sender, System.EventArgs e)
        {
            Login_main();
        }

        private void pbPassword_PreviewKeyUp(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void pbPassword_PreviewKeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in any of the three inputs runs the same login as the button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Login_main();
            }
        }

        private void tbUserName_PreviewKeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Login_main();
            }
        }

        private void cbDatabase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Login_main();
            }
        }

        private void btLogin_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Handled, so that the button does not also click itself on Enter and log in twice.
                e.Handled = true;
                Login_main();
            }
        }
    }
}
