/*
 * Lets a user connect to a SQL Server, pick a database, and then set the default home workspace
 * and dashboard for one user or for the members of a group. Each handler rebuilds its own
 * connection string from the server box, the database box and whichever credential radio button is
 * checked, opens a new connection, and shows any SqlException message in a message box. The
 * intended order is: choose credentials and server, open the database list, choose an update type,
 * find or pick a target, open the dashboard list, then submit. Nothing is kept in fields, so the
 * controls' Text values are the only state carried from one step to the next.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using UpdateLandingPage.Properties;

namespace UpdateLandingPage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
            // Hides every step after the connection section, so those controls appear only once
            // UpdateMethod_SelectionChanged has opened a connection. Hidden keeps the control's
            // layout space, while Collapsed removes it.
            TaskDrivenGrid.Visibility = Visibility.Collapsed;

            SetValuesTextBlock.Visibility = Visibility.Hidden;
            UserSearchGrid.Visibility = Visibility.Collapsed;
            SelectUserGrid.Visibility = Visibility.Collapsed;
            SelectGroupGrid.Visibility = Visibility.Collapsed;
            SelectRoleGrid.Visibility = Visibility.Collapsed;
            SelectWorkspaceGrid.Visibility = Visibility.Hidden;
            SelectDashboardGrid.Visibility = Visibility.Hidden;
            SubmitButton.Visibility = Visibility.Hidden;
        }

        private void CredWindows_Click(object sender, RoutedEventArgs e)
        {
            // Once Windows login is chosen, the SQL boxes are no longer read, because the
            // CredWindows branch in each handler replaces any string built from them. Clearing
            // them keeps stale credentials from lingering on screen.
            SqlUserNameInput.Clear();
            SqlPasswordInput.Clear();
        }

        //populate Select Database dropdown box
        private void SelectDatabase_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on preview mouse down, so the list is queried again each time the dropdown is
            // clicked, before it opens. No Initial Catalog is set here, so the login connects to
            // its default database.
            string server = SqlServerInput.Text;
            string ConnectionString = "";

            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                // The builder quotes values that contain separators, so a password with a ';'
                // stays a single value and does not split the string.
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                // This check runs after the SQL branch. When this box is checked, its string
                // replaces anything built above.
                ConnectionString = $"Data Source={server};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    Connection.Open();

                    // HAS_DBACCESS(name) = 1 keeps only the databases that the current login can
                    // open.
                    using (SqlDataAdapter DataAdapter = new SqlDataAdapter("SELECT name FROM sys.sysdatabases WHERE HAS_DBACCESS(name) = 1", Connection))
                    {
                        DataTable DataTable = new DataTable();
                        DataAdapter.Fill(DataTable);
                        SelectDatabase.ItemsSource = DataTable.DefaultView;
                        // Columns[0].ToString() yields the column's name (here "name"), not a row
                        // value. Display and value paths therefore bind to that column. The same
                        // pattern is used for every list below.
                        SelectDatabase.DisplayMemberPath = DataTable.Columns[0].ToString();
                        SelectDatabase.SelectedValuePath = DataTable.Columns[0].ToString();
                        SelectDatabase.Text = DataTable.Columns[0].ToString();
                    }

                }catch(SqlException ex)
                {
                    // Only SqlException is caught. On failure the message is shown and the
                    // dropdown keeps its previous items.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        //test the connection to the database with the given parameters
        private void TestConnection_Click(object sender, RoutedEventArgs e)
        {
            // The database from SelectDatabase.Text is included, so success proves both the login
            // and access to that catalog. SuccessBlock turns green or red to show the outcome.
            string server = SqlServerInput.Text;
            string database = SelectDatabase.Text;
            string ConnectionString = "";

            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    Connection.Open();
                    SuccessBlock.Foreground = new SolidColorBrush(Colors.Green);
                    SuccessBlock.Text = "Success";
                }
                catch (SqlException ex)
                {
                    SuccessBlock.Foreground = new SolidColorBrush(Colors.Red);
                    SuccessBlock.Text = "Connection Unsuccessful.";
                    MessageBox.Show(ex.Message);
                }
            }
        }

        //show the relevant fields depending on the update type
        private void UpdateMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both selections are cleared before anything is reloaded, so a workspace or dashboard
            // picked for an earlier update type cannot carry over into a submit for the new one.
            SelectWorkspace.SelectedIndex = -1;
            SelectDashboard.SelectedIndex = -1;
            SubmitBlock.Text = "";
            string server = SqlServerInput.Text;
            string database = SelectDatabase.Text;
            string ConnectionString = "";
            // Expects the selected item to be a ComboBoxItem whose Content is "User", "Group" or
            // "Role". Those strings are compared below and again in SubmitButton_Click through
            // UpdateMethod.Text.
            var selectedItem = e.AddedItems[0] as ComboBoxItem;
            string updateType = selectedItem.Content.ToString();

            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    // All visibility changes come after Open, so a failed connection leaves the
                    // later fields hidden.
                    Connection.Open();

                    //enable workspace and dashboard SelectItems if update type is chosen
                    SetValuesTextBlock.Visibility = Visibility.Visible;
                    SelectWorkspaceGrid.Visibility = Visibility.Visible;
                    SelectDashboardGrid.Visibility = Visibility.Visible;
                    SubmitButton.Visibility = Visibility.Visible;

                    // These are three independent checks. Content matching none of them reveals
                    // only the workspace, dashboard and submit controls.
                    if (updateType == "User")
                    {
                        TaskDrivenGrid.Visibility = Visibility.Collapsed;
                        UserSearchGrid.Visibility = Visibility.Visible;
                        SelectUserGrid.Visibility = Visibility.Visible;
                        SelectGroupGrid.Visibility = Visibility.Collapsed;
                        SelectRoleGrid.Visibility = Visibility.Collapsed;
                    }
                    if (updateType == "Group")
                    {
                        // Group and Role show TaskDrivenGrid, whose checkbox decides which update
                        // query SubmitButton_Click builds. User hides it.
                        TaskDrivenGrid.Visibility = Visibility.Visible;
                        UserSearchGrid.Visibility = Visibility.Collapsed;
                        //fill with groups
                        string GroupQuery = "SELECT group_name FROM tblGroup order by group_name";
                        SelectUserGrid.Visibility = Visibility.Collapsed;
                        SelectGroupGrid.Visibility = Visibility.Visible;
                        SelectRoleGrid.Visibility = Visibility.Collapsed;
                        // Group names are bound into SelectGroup with the same column-name pattern
                        // used for databases.
                        using (SqlDataAdapter DataAdapter = new SqlDataAdapter(GroupQuery, Connection))
                        {
                            DataTable DataTable = new DataTable();
                            DataAdapter.Fill(DataTable);
                            SelectGroup.ItemsSource = DataTable.DefaultView;
                            SelectGroup.DisplayMemberPath = DataTable.Columns[0].ToString();
                            SelectGroup.SelectedValuePath = DataTable.Columns[0].ToString();
                            SelectGroup.Text = DataTable.Columns[0].ToString();
                        }
                    }
                    if (updateType == "Role")
                    {
                        TaskDrivenGrid.Visibility = Visibility.Visible;
                        UserSearchGrid.Visibility = Visibility.Collapsed;
                        SelectUserGrid.Visibility = Visibility.Collapsed;
                        SelectGroupGrid.Visibility = Visibility.Collapsed;
                        SelectRoleGrid.Visibility = Visibility.Visible;
                    }



                    //fill workspaces
                    string WorkspacesQuery = "SELECT wt.workspace_name FROM tblWorkspace w LEFT JOIN tblWorkspaceTranslation wt on w.workspace_id = wt.workspace_id where w.active=1 order by wt.workspace_name";
                    // Workspace names come from the translation table and are limited to
                    // workspaces with active = 1. The LEFT JOIN can produce a null name for a
                    // workspace that has no translation row.
                    using (SqlDataAdapter DataAdapter = new SqlDataAdapter(WorkspacesQuery, Connection))
                    {
                        DataTable DataTable = new DataTable();
                        DataAdapter.Fill(DataTable);
                        // Appends a "Task Driven" row after the queried names; Rows.Add with one
                        // value fills the single column. Choosing it makes the dashboard list
                        // offer only "Task Driven" and makes submit write -1 for both ids.
                        DataTable.Rows.Add("Task Driven");
                        SelectWorkspace.ItemsSource = DataTable.DefaultView;
                        SelectWorkspace.DisplayMemberPath = DataTable.Columns[0].ToString();
                        SelectWorkspace.SelectedValuePath = DataTable.Columns[0].ToString();
                        SelectWorkspace.Text = DataTable.Columns[0].ToString();
                    }

                    
                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void ExecuteSearch_Click(object sender, RoutedEventArgs e)
        {
            // Searches users whose display name contains the typed text, then opens the user
            // dropdown.
            string server = SqlServerInput.Text;
            string database = SelectDatabase.Text;
            string ConnectionString = "";
            string searchString = SearchString.Text;


            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    Connection.Open();

                    //fill with users
                    string UserQuery = "SELECT user_display_name FROM tblUser WHERE user_type_id = 1 and user_display_name LIKE '%' + @searchString + '%' order by user_display_name";
                    using (SqlDataAdapter DataAdapter = new SqlDataAdapter(UserQuery, Connection))
                    {
                        // The text is bound as a parameter, and only the surrounding '%' signs are
                        // joined in SQL. An empty box becomes '%%', which lists every user with
                        // user_type_id 1, while a '%' or '_' typed in the box still acts as a LIKE
                        // wildcard.
                        DataAdapter.SelectCommand.Parameters.AddWithValue("@searchString", searchString ?? "");
                        DataTable DataTable = new DataTable();
                        DataAdapter.Fill(DataTable);
                        SelectUser.ItemsSource = DataTable.DefaultView;
                        SelectUser.DisplayMemberPath = DataTable.Columns[0].ToString();
                        SelectUser.SelectedValuePath = DataTable.Columns[0].ToString();
                        SelectUser.Text = DataTable.Columns[0].ToString();
                    }


                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // This sits after the using block, so the dropdown opens even when the query failed,
            // in which case it shows the previous results.
            SelectUser.IsDropDownOpen = true;
        }

        private void SelectUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection handler empties SubmitBlock, so the count from the last submit does
            // not stay next to a new choice.
            SubmitBlock.Text = "";
        }

        private void SelectGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubmitBlock.Text = "";
        }

        private void SelectRole_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubmitBlock.Text = "";
        }

        private void SelectWorkspace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Dashboards are loaded per workspace, so a new workspace clears the dashboard choice
            // before it can be submitted with the wrong workspace.
            SelectDashboard.SelectedIndex = -1;
            SubmitBlock.Text = "";
        }

        private void SelectDashboard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubmitBlock.Text = "";
        }

        //fill selectDashboard based on the chosen Workspace
        private void SelectDashboard_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reloads on preview mouse down, so the list matches whatever workspace is selected at
            // the moment of the click.
            string server = SqlServerInput.Text;
            string database = SelectDatabase.Text;
            string workspaceName = SelectWorkspace.Text;
            string ConnectionString = "";
         
            int workspaceId = -1;

            // The "Task Driven" pseudo-workspace gets a one-row table built in memory, with a
            // column named "name", and returns without touching the database.
            if(SelectWorkspace.Text == "Task Driven")
            {
                DataTable TaskDrivenTable = new DataTable();
                TaskDrivenTable.Columns.Add("name");
                TaskDrivenTable.Rows.Add("Task Driven");
                SelectDashboard.ItemsSource = TaskDrivenTable.DefaultView;
                SelectDashboard.DisplayMemberPath = TaskDrivenTable.Columns[0].ToString();
                SelectDashboard.SelectedValuePath = TaskDrivenTable.Columns[0].ToString();
                SelectDashboard.Text = TaskDrivenTable.Columns[0].ToString();
                return;
            }

            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    Connection.Open();

                    
                    SqlCommand getWorkspaceId = new SqlCommand("SELECT workspace_id FROM tblWorkspaceTranslation where workspace_name = @workspaceName", Connection);
                    getWorkspaceId.Parameters.AddWithValue("@workspaceName", workspaceName ?? "");
                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // matches. "as Int32?" turns null into null, and ?? then gives -1. A name with
                    // no match is therefore looked up as workspace_id=-1. When several
                    // translations share a name, the first row returned is used.
                    workspaceId = getWorkspaceId.ExecuteScalar() as Int32? ?? -1;

                    // workspaceId is an int, so interpolation inserts only its digits; for
                    // example, 12 becomes "xWD.workspace_id=12". Only active dashboards linked to
                    // that workspace are listed.
                    string DashboardQuery = $"SELECT dt.dashboard_name FROM tblDashboard d LEFT JOIN tblDashboardTranslation dt on d.dashboard_id = dt.dashboard_id LEFT JOIN tblXWorkspaceDashboard xWD on d.dashboard_id = xWD.dashboard_id where d.active=1 and xWD.workspace_id={workspaceId} order by dt.dashboard_name";
                    using (SqlDataAdapter DataAdapter = new SqlDataAdapter(DashboardQuery, Connection))
                    {
                        DataTable DataTable = new DataTable();
                        DataAdapter.Fill(DataTable);
                        SelectDashboard.ItemsSource = DataTable.DefaultView;
                        SelectDashboard.DisplayMemberPath = DataTable.Columns[0].ToString();
                        SelectDashboard.SelectedValuePath = DataTable.Columns[0].ToString();
                        SelectDashboard.Text = DataTable.Columns[0].ToString();
                    }
                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            // Every choice is read from the controls' Text at click time, so what is on screen is
            // what gets written.
            string server = SqlServerInput.Text;
            string database = SelectDatabase.Text;
            string workspaceName = SelectWorkspace.Text;
            string dashboardName = SelectDashboard.Text;
            string updateType = UpdateMethod.Text;

            int workspaceId = -1;
            int dashboardId = -1;
            int results = 0;

            string query = "";
            string targetName = "";
            string ConnectionString = "";

            //if SQL Server login credentials are chosen
            if (CredSql.IsChecked == true)
            {
                string sqlUserName = SqlUserNameInput.Text;
                string sqlPassword = SqlPasswordInput.Password;
                ConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = sqlUserName, Password = sqlPassword }.ConnectionString;
            }
            //elif Windows login credentials are chosen
            if (CredWindows.IsChecked == true)
            {
                ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;";
            }

            using (SqlConnection Connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    Connection.Open();

                    // "Task Driven" in either list sets both ids to -1 and skips the name lookups.
                    // For example, workspace "Sales" with dashboard "Task Driven" still writes -1
                    // for both ids.
                    if(SelectWorkspace.Text == "Task Driven" || SelectDashboard.Text == "Task Driven")
                    {
                        workspaceId = -1;
                        dashboardId = -1;
                    }
                    else
                    {
  
                        SqlCommand getWorkspaceId = new SqlCommand("SELECT workspace_id FROM tblWorkspaceTranslation where workspace_name = @workspaceName", Connection);
                        getWorkspaceId.Parameters.AddWithValue("@workspaceName", workspaceName ?? "");
                        SqlCommand getDashboardId = new SqlCommand("SELECT dashboard_id FROM tblDashboardTranslation where dashboard_name = @dashboardName", Connection);
                        getDashboardId.Parameters.AddWithValue("@dashboardName", dashboardName ?? "");

                        // Ids are looked up by translated name, as in
                        // SelectDashboard_PreviewMouseLeftButtonDown. If either lookup finds
                        // nothing, the method returns here before any update runs, and the using
                        // block still disposes the connection.
                        workspaceId = getWorkspaceId.ExecuteScalar() as Int32? ?? -1;

                        dashboardId = getDashboardId.ExecuteScalar() as Int32? ?? -1;

                        if (workspaceId == -1 || dashboardId == -1)
                        {
                            MessageBox.Show("Select a workspace and a dashboard.");
                            return;
                        }
                    }
                    
                    if (updateType == "User")
                    {
                        string userDisplayName = SelectUser.Text;
                        targetName = userDisplayName;
                        // Matches users by display name, so every user who shares the selected
                        // display name receives the new ids.
                        query = $"Update tblUser SET default_home_dashboard_id={dashboardId}, default_home_workspace_id={workspaceId} where user_display_name = @targetName";
                    }
                    else
                    {
                        //write a different query depending on what group option or role option is checked
                        if(TaskDrivenCheckBox.IsChecked == true)
                        {
                            //only update users if they're in the chosen group and have a default home dashboard of '-1' and workspace of '-1'
                            if (updateType == "Group")
                            {
                                string groupName = SelectGroup.Text;
                                targetName = groupName;
                                // Updates only group members whose dashboard and workspace ids
                                // both currently hold -1, the value written by a "Task Driven"
                                // submit. For example, in a group of 10 with 3 members at -1, the
                                // count reads 3.
                                query = $"Update u SET u.default_home_dashboard_id ={dashboardId}, u.default_home_workspace_id ={workspaceId} FROM tblUser u LEFT JOIN tblXGroupsUsers gX on u.user_id = gX.user_id LEFT JOIN tblGroup g on gX.group_id = g.group_id WHERE g.group_name = @targetName and (u.default_home_dashboard_id = '-1' and u.default_home_workspace_id = '-1')";
                            }
                            else if (updateType == "Role")
                            {
                                string roleName = SelectRole.Text;
                            }
                        }
                        else
                        {
                            //update users even if they're not pending yet
                            if (updateType == "Group")
                            {
                                string groupName = SelectGroup.Text;
                                targetName = groupName;
                                // With the checkbox cleared, every member of the group is updated,
                                // whatever their current defaults are.
                                query = $"Update u SET u.default_home_dashboard_id ={dashboardId}, u.default_home_workspace_id ={workspaceId} FROM tblUser u LEFT JOIN tblXGroupsUsers gX on u.user_id = gX.user_id LEFT JOIN tblGroup g on gX.group_id = g.group_id WHERE g.group_name = @targetName";
                            }
                            else if (updateType == "Role")
                            {
                                string roleName = SelectRole.Text;
                            }
                        }
                    }

                    SqlCommand command = new SqlCommand(query, Connection);
                    // Each query above refers to @targetName, so the user or group name is bound
                    // as a value rather than joined into the SQL.
                    command.Parameters.AddWithValue("@targetName", targetName ?? "");

                    // ExecuteNonQuery returns the number of rows changed, which becomes the count
                    // shown in SubmitBlock, for example "3 user(s) were updated."
                    results = command.ExecuteNonQuery();

                    SubmitBlock.Text = $"{results} user(s) were updated.";
                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /* These attach to SQL server login radio button
         * if either SQL username or password is clicked, the corresponding SQL login credentials should be clicked as well */

        private void SqlUserNameInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event fires before the box takes focus, so later handlers take the SQL
            // branch with whatever is typed here.
            CredSql.IsChecked = true;
        }

        private void SqlPasswordInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CredSql.IsChecked = true;
        }

    }
}
