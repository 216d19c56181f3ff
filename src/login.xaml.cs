/*
 * Login window that starts with the saved user name and database, checks that all three fields are
 * filled, and test-opens an Oracle connection with them. On success it builds the admin window and
 * calls its Connect with the same connection string. Only if that also succeeds does it close
 * itself, show the admin window and save the user name and database as user settings. Errors at
 * either stage appear in a message box and leave the login window open. Enter in any field or on
 * the login button starts the same attempt.
 */
using System;
using System.Windows;
using System.Data.OracleClient;
using System.Windows.Input;
using System.Data;

namespace Roleadmin
{

    public partial class Login : Window
    {

        //constructor
        public Login()
        {
            InitializeComponent();
            // Focus is set before the saved values are filled in.
            tbUserName.Focus();
            tbUserName.Text = RoleAdmin.MySetttingsFile.Default.LoginUserName;
            cbDatabase.Text = RoleAdmin.MySetttingsFile.Default.LoginDatabase;
        }

        /// <summary>
        /// Runs body and passes any exception to exceptionhandler instead of rethrowing it.
        /// </summary>
        public static void TryCatchException(Action body, Action<Exception> exceptionhandler)
        {
            try
            {
                body();
            }
            catch (Exception ex)
            {
                exceptionhandler(ex);
            }
        }

        /// <summary>
        /// Shows the exception's message and stack trace in a message box, then lets the caller
        /// carry on.
        /// </summary>
        public static void TryCatchException_ShowMessage(Action body)
        {
            TryCatchException(body, e => { MessageBox.Show(e.Message + "\n" + e.StackTrace); });
        }



        private void Login_main()
        {
            OracleConnectionStringBuilder l_builder = new OracleConnectionStringBuilder();
            l_builder.DataSource = cbDatabase.Text.Trim();
            l_builder.Unicode = true;
            l_builder.UserID = tbUserName.Text.Trim();
            l_builder.Password = pbPassword.Password;
            // With PersistSecurityInfo false, the password is dropped from the ConnectionString of
            // an open connection, but connectionString still holds it.
            l_builder.PersistSecurityInfo = false;
            string connectionString = l_builder.ConnectionString;

            // Exceptions are caught inside the lambdas, so this flag is the only sign that a stage
            // succeeded.
            bool l_connected = false;

            // The password is not trimmed, so spaces alone pass this check, while user name and
            // database need text other than spaces.
            if (cbDatabase.Text.Trim() != "" && tbUserName.Text.Trim() != "" && pbPassword.Password != "")
            {
                OracleConnection connection;

                TryCatchException_ShowMessage(() =>
                {
                    // Opens and disposes a connection only to test the credentials. Role_Admin
                    // later opens its own connection for every query.
                    using (connection = new OracleConnection(connectionString))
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

                if (l_connected)
                {
                    Role_Admin l_roleadmin = new Role_Admin();
                    // Reset so that the flag now reports whether Connect succeeded.
                    l_connected = false;

                    // If Connect throws, the message is shown, the unshown admin window is closed
                    // and the login window stays open for another try.
                    TryCatchException_ShowMessage(() =>
                    {
                        l_roleadmin.Connect(connectionString,
                                            "RALLEREX_ROLE_ADMIN",
                                            tbUserName.Text + '@' + cbDatabase.Text);
                        l_connected = true;
                    });
                    if (!l_connected)
                    {
                        l_roleadmin.Close();
                        return;
                    }
                    // Settings are saved only after both stages succeed, so a failed login keeps
                    // the previously saved values.
                    this.Close();
                    l_roleadmin.Show();
                    RoleAdmin.MySetttingsFile.Default.LoginUserName = tbUserName.Text;
                    RoleAdmin.MySetttingsFile.Default.LoginDatabase = cbDatabase.Text;
                    RoleAdmin.MySetttingsFile.Default.Save();
                }

            }
            else
            {
                // Each missing field gets its own message, in the order user name, password,
                // database, and focus ends on the last missing one. With user name and database
                // empty, two messages appear and the database box keeps focus.
                if (tbUserName.Text.Trim() == "")
                {
                    MessageBox.Show("User name is required field. Please enter user name to login.", "User name missing", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    tbUserName.Focus();
                }
                if (pbPassword.Password == "")
                {
                    MessageBox.Show("Password is required field. Please enter password to login.", "Password missing", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    pbPassword.Focus();
                }
                if (cbDatabase.Text.Trim() == "")
                {
                    MessageBox.Show("Database is required field. Please select database to login.", "Database name missing", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    cbDatabase.Focus();
                }
            }
        }

        #region Button & KeyDown Events

        private void btLogin_Click(object sender, RoutedEventArgs e)
        {
            Login_main();
        }

        private void pbPassword_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            
        }

       

        private void pbPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown sees Enter before the password box handles it and starts the same
            // login as the button.
            if (e.Key == Key.Return)
            {
                Login_main();
            }
        }

        private void tbUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login_main();
            }
        }

        private void cbDatabase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login_main();
            }
        }

        private void btLogin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login_main();
            }
        }
        #endregion       
    }
}
