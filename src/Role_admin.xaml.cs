/*
 * Role administration window for an Oracle schema: Connect stores the connection string and schema
 * name, then fills the all-roles and all-users grids, and selecting a row fills the users-for-role
 * or roles-for-user grid. Except for the roles list, each read runs a pkg_role_admin populate
 * procedure and then selects from a view in the same schema, and every caller in this window keeps
 * that order. Grant and revoke handlers act on the selected rows, then rerun those
 * populate-and-select pairs for the affected role and user. Each database call opens its own
 * connection, held in fields that every method overwrites.
 */
using System;
using System.Windows.Controls;
using System.Data;
using System.Windows;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Linq;

namespace Roleadmin
{
    public partial class Role_Admin : Window
    {
        # region Class Fields /Declerations

        /// <summary>
        /// Set by Connect; every query opens a new connection from it, so no query here works
        /// before Connect has run.
        /// </summary>
        private string strCon;
        /// <summary>
        /// Prefix joined into every package and view name, e.g. "S" gives "S.v_roles".
        /// </summary>
        private string strSchemaName;
        /// <summary>
        /// Reassigned by each query method, which disposes the new connection when its using block
        /// ends.
        /// </summary>
        private OracleConnection con;
        private OracleCommand com;
        private DataSet ds;
        private OracleDataAdapter da;
       
        #endregion

        public Role_Admin()
        {
            InitializeComponent();

            //Show the Current version Number in the Footer Menu
            try
            {
                System.Reflection.Assembly assemblyInfo = System.Reflection.Assembly.GetExecutingAssembly();
                Version currentVersion = assemblyInfo.GetName().Version;
                lblVersion.Content = currentVersion.ToString();
            }
            catch
            {
                // A failure to read the version blanks the label but still lets the window open.
                lblVersion.Content = "";
                MessageBox.Show("Could not read application version number");
            }

        
        }

        /// <summary>
        /// Called by the login window before the window is shown: stores both strings, puts
        /// iStatusBarMessage in the status bar, then loads the two main grids. Any database error
        /// goes back to the caller.
        /// </summary>
        public void Connect(string iConnectionString, string iSchemaName, string iStatusBarMessage)
        {
            strCon = iConnectionString;
            strSchemaName = iSchemaName;

            stbiLogin.Content = iStatusBarMessage;
            RefreshAll();
        }


        /// <summary>
        /// Same two loads as the refresh button: roles first, then users.
        /// </summary>
        private void RefreshAll()
        {
            RefreshRoles();
            RefreshUsers();
        }

        private void RefreshRoles()
        {
            // Fills a DataSet table named ROLES_DETAILS from the roles view and binds the grid to
            // its default view. Unlike the user lists, no populate procedure runs first.
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("select * from " + strSchemaName + ".v_roles", con))
            using (da = new OracleDataAdapter(com))
            {
                con.Open();
                using (ds = new DataSet())
                {
                    da.Fill(ds, "ROLES_DETAILS");
                    dgRoles.ItemsSource = ds.Tables["ROLES_DETAILS"].DefaultView;
                }
            }
        }


        /// <summary>
        /// Only executes populate_all_users and reads no rows. SelectAllUsers reads the grid's rows
        /// afterwards, and RefreshUsers calls the two in that order.
        /// </summary>
        private void GetAllUsers()
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.populate_all_users; end;", con))
            {
                con.Open();
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads V_ALL_USERS_VIEW into a new DataSet kept in ds and binds dgUsers to its default
        /// view.
        /// </summary>
        private void SelectAllUsers()
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("select * from  " + strSchemaName + ".V_ALL_USERS_VIEW", con))
            using (da = new OracleDataAdapter(com))
            {
                con.Open();
                ds = new DataSet();
                da.Fill(ds, "USERS_DETAILS");
                dgUsers.ItemsSource = ds.Tables["USERS_DETAILS"].DefaultView;
            }
        }


        private void RefreshUsers()
        {
            GetAllUsers();
            SelectAllUsers();
        }

        /// <summary>
        /// The role goes in as the bind variable :p_role, so its text is never spliced into the
        /// PL/SQL. Only the schema name is.
        /// </summary>
        private void RefreshRoleUsers(string role)
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.populate_role_user(i_role => :p_role); end;", con))
            {
                com.Parameters.AddWithValue("p_role", role);
                con.Open();
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads v_all_users, a different view from the one behind the all-users grid, filtered on
        /// ROLE = role, and binds the users-for-role grid.
        /// </summary>
        private void RefreshRoleUsersSelect(string role)
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("select au.* from " + strSchemaName + ".v_all_users au WHERE au.ROLE = :p_role", con))
            using (da = new OracleDataAdapter(com))
            {
                com.Parameters.AddWithValue("p_role", role);
                con.Open();
                ds = new DataSet();
                da.Fill(ds, "ROLE_USER");
                dgUsersForRole.ItemsSource = ds.Tables["ROLE_USER"].DefaultView;
            }
        }



        /// <summary>
        /// Same pattern as RefreshRoleUsers, for one user. RefreshRolesForUserSelect then reads
        /// V_ROLES_FOR_USER filtered on user_id.
        /// </summary>
        private void RefreshRolesForUser(string user)
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.populate_roles_for_user(i_user => :p_user); end;", con))
            {
                com.Parameters.AddWithValue("p_user", user);
                con.Open();
                com.ExecuteNonQuery();
            }
        }

        private void RefreshRolesForUserSelect(string user)
        {
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("select * from " + strSchemaName + ".V_ROLES_FOR_USER t  where t.user_id = :p_user  ", con))
            using (da = new OracleDataAdapter(com))
            {
                com.Parameters.AddWithValue("p_user", user);
                con.Open();
                ds = new DataSet();
                da.Fill(ds, "ROLES_FOR_USER");
                dgRolesForUser.ItemsSource = ds.Tables["ROLES_FOR_USER"].DefaultView;
            }
        }

        /// <summary>
        /// Wraps name in double quotes and doubles any quote inside it, e.g. ab"c becomes "ab""c".
        /// The GRANT statement then takes each name as a single identifier matched exactly, case
        /// included.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        #region Buttons & Selection

        /// <summary>
        /// Repeats RefreshAll: roles, then users.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshRoles();
            RefreshUsers();
        }

        /// <summary>
        /// Both the populate and select steps run for the first selected user only; a change that
        /// leaves nothing selected, as a reload of the grid does, changes nothing.
        /// </summary>
        private void dgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgUsers.SelectedIndex < 0)
            {
                return;
            }
            RefreshRolesForUser(((DataRowView)dgUsers.SelectedItem).Row["ORACLE_USER"].ToString());
            RefreshRolesForUserSelect(((DataRowView)dgUsers.SelectedItem).Row["ORACLE_USER"].ToString());
        }


        private void btnRevoke_Click(object sender, RoutedEventArgs e)
        {
            if (dgUsersForRole.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row from 'Users for selected role' grid to revoke.");
                return;
            }

            // These are overwritten for each selected row, so after the loop they hold only the
            // last row's role and user.
            string l_role = "";
            string l_oracle_user = "";

            // Each selected row gets its own connection and revoke_role call. With rows (R1, U1)
            // and (R2, U2) selected, two calls run, and the refreshes below cover only R2 and U2.
            foreach (DataRowView l_row in dgUsersForRole.SelectedItems)
            {
                l_role = l_row["ROLE"].ToString();
                l_oracle_user = l_row["ORACLE_USER"].ToString();
                using (con = new OracleConnection(strCon))
                using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.revoke_role(i_user => :p_user, i_role => :p_role ); end;", con))
                {
                    com.Parameters.AddWithValue("p_user", l_oracle_user);
                    com.Parameters.AddWithValue("p_role", l_role);
                    con.Open();
                    com.ExecuteNonQuery();
                }

            }

            RefreshRoleUsers(l_role);
            RefreshRoleUsersSelect(l_role);
            RefreshRolesForUser(l_oracle_user);
            RefreshRolesForUserSelect(l_oracle_user);
        }

        private void btnGrant_Click(object sender, RoutedEventArgs e)
        {
            if (dgUsers.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row from 'All users' grid to grant role.");
                return;
            }
            if (dgRoles.SelectedItem == null)
            {
                MessageBox.Show("Please select a row from All roles grid to grant role.");
                return;
            }

            // Only the first selected role and the first selected user are used here, unlike the
            // multi-row grant handler.
            string l_role = ((DataRowView)dgRoles.SelectedItem).Row["ROLE"].ToString();
            string l_oracle_user = ((DataRowView)dgUsers.SelectedItem).Row["ORACLE_USER"].ToString();
           
            // Unlike the other write handlers, this one runs a GRANT statement directly instead of
            // a package procedure.
            using (con = new OracleConnection(strCon))
            using (com = new OracleCommand("GRANT " + QuoteIdentifier(l_role) + " TO " + QuoteIdentifier(l_oracle_user), con))
            {
                con.Open();
                com.ExecuteNonQuery();

                // These refreshes run inside the using block and overwrite the con and com fields.
                // The using statement keeps its own reference, so the connection opened above is
                // still the one disposed.
                RefreshRoleUsers(l_role);
                RefreshRoleUsersSelect(l_role);

                RefreshRolesForUser(l_oracle_user);
                RefreshRolesForUserSelect(l_oracle_user);
            }
        }

      

        private void btnRevokeAllRolesRole_Click(object sender, RoutedEventArgs e)
        {

            if (dgRolesForUser.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row from 'Roles for selected user' grid to revoke.");
                return;
            }

            string l_role = "";
            string l_oracle_user = "";

            foreach (DataRowView l_row in dgRolesForUser.SelectedItems)
            {
                l_role = l_row["ROLE"].ToString();
                // This grid names the user column USER_ID, not ORACLE_USER.
                l_oracle_user = l_row["USER_ID"].ToString();
                using (con = new OracleConnection(strCon))
                using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.revoke_role(i_user => :p_user, i_role => :p_role ); end;", con))
                {
                    com.Parameters.AddWithValue("p_user", l_oracle_user);
                    com.Parameters.AddWithValue("p_role", l_role);
                    con.Open();
                    com.ExecuteNonQuery();
                }
              
            }

            // As in btnRevoke_Click, only the last selected row's user and role are refreshed,
            // user first here.
            RefreshRolesForUser(l_oracle_user);
            RefreshRolesForUserSelect(l_oracle_user);

            RefreshRoleUsers(l_role);
            RefreshRoleUsersSelect(l_role);
        }

        /// <summary>
        /// Grants every selected role to every selected user through the grant_role procedure.
        /// </summary>
        private void btnGrantAllRolesRole_Click(object sender, RoutedEventArgs e)
        {
            if (dgUsers.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row from 'All users' grid to grant role.");
                return;
            }
            if (dgRoles.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a row from 'All roles' grid to grant role.");
                return;
            }
             string l_role = "";
             string l_oracle_user = ""; 

            // The nested loops form the full cross product: 2 roles and 3 users give 6 grant_role
            // calls, each followed by four refresh calls, so 24 more database round trips.
            foreach(DataRowView row in dgRoles.SelectedItems)
            {
                foreach (DataRowView row2 in dgUsers.SelectedItems)
                {
                    l_role = row["ROLE"].ToString();
                    l_oracle_user = row2["ORACLE_USER"].ToString();

                    using (con = new OracleConnection(strCon))
                        using (com = new OracleCommand("begin " + strSchemaName + ".pkg_role_admin.grant_role(i_user => :p_user, i_role => :p_role ); end;", con))
                        {
                            com.Parameters.AddWithValue("p_user", l_oracle_user);
                            com.Parameters.AddWithValue("p_role", l_role);
                            con.Open();
                            com.ExecuteNonQuery();

                            // Refreshing after each pair leaves the detail grids showing the last
                            // role and user processed.
                            RefreshRolesForUser(l_oracle_user);
                            RefreshRolesForUserSelect(l_oracle_user);

                            RefreshRoleUsers(l_role);
                            RefreshRoleUsersSelect(l_role);
                        }
                    }
            }
        }

        #endregion

        private void gridSplitter2_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {

        }

        /// <summary>
        /// Mirrors a pick in the users-for-role grid into the all-users grid.
        /// </summary>
        private void dgUsersForRole_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgUsersForRole.SelectedIndex >= 0)
            {
                int l_index = 0;

                // Scans linearly for the first row whose ORACLE_USER matches. Setting
                // SelectedIndex raises dgUsers_SelectionChanged, which reloads the roles-for-user
                // grid.
                foreach (DataRowView row in dgUsers.Items)
                {
                    if (row["ORACLE_USER"].ToString() == ((DataRowView)dgUsersForRole.SelectedItem).Row["ORACLE_USER"].ToString())
                    {
                        dgUsers.SelectedIndex = l_index;
                        dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                        dgUsers.SelectedIndex = l_index;
                        break;
                    }
                    l_index = l_index + 1;

                }

                // A user missing from 'All users' leaves its selection as it was, maybe empty.
                if (dgUsers.SelectedItem != null)
                {
                    dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                }
                // Gives focus back to the users-for-role grid after the selection made in dgUsers
                // from code.
                dgUsersForRole.Focus();
            }
        }

        /// <summary>
        /// A change that leaves nothing selected, as a reload of the grid does, changes nothing.
        /// </summary>
        private void dgRoles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgRoles.SelectedIndex < 0)
            {
                return;
            }
            RefreshRoleUsers(((DataRowView)dgRoles.SelectedItem).Row["ROLE"].ToString());
            RefreshRoleUsersSelect(((DataRowView)dgRoles.SelectedItem).Row["ROLE"].ToString());
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page through the shell's default handler.
            Process.Start("http://www.help.example/guides/roleadmin/");
        }

        private void SearchBoxOracleName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches the text against ORACLE_USER, then against NAME, ignoring case by
            // upper-casing both sides.
            int l_index = 0;
            foreach (DataRowView row in dgUsers.Items)
            {
                if (row["ORACLE_USER"].ToString().ToUpper().Contains(SearchBoxOracleName.Text.ToUpper()))
                {
                    // Each selection change fires dgUsers_SelectionChanged and its two database
                    // calls, so one keystroke can run them twice.
                    dgUsers.SelectedIndex = l_index;
                    dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                    dgUsers.SelectedIndex = l_index;
                    dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                    break;
                }
                l_index = l_index + 1;
            }

            // The NAME pass runs even after an ORACLE_USER match, and its hit wins. For text "AN",
            // an ORACLE_USER hit at index 0 and a NAME hit at index 5 leave index 5 selected.
            // Empty text matches the first row in both passes.
            l_index = 0;
            foreach (DataRowView row in dgUsers.Items)
            {
                if (row["NAME"].ToString().ToUpper().Contains(SearchBoxOracleName.Text.ToUpper()))
                {
                    dgUsers.SelectedIndex = l_index;
                    dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                    dgUsers.SelectedIndex = l_index;
                    dgUsers.ScrollIntoView(dgUsers.SelectedItem);
                    break;
                }
                l_index = l_index + 1;
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



    }

}
