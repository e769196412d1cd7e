/*
 * Shows the active users in a grid and lets the operator add, edit, deactivate and reset passwords
 * for them, with each action opening its own SQLite connection to MainWindow.DatabaseFile. Add and
 * edit show a StaffDialog modally, and its properties carry the values in and out. A
 * case-insensitive username check runs before each insert or update. Delete and reset share one
 * DialogHost confirmation: txtMessage is set first, and the Yes and No buttons close it with true
 * or false. After an add, edit or delete the grid is reloaded through LoadStaffData, which the
 * search box also calls with its text.
 */
using System;
using MaterialDesignThemes.Wpf;
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace RestaurantPOS
{
    public partial class StaffManagement : UserControl
	{
		public StaffManagement()
		{
			InitializeComponent();
			// ==> ENGLISH/URDU SUPPORT
			if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
			{
				this.FlowDirection = FlowDirection.RightToLeft;
			}
			// ===> DATA GRID STAFF
			LoadStaffData(); // Load all the users from database
		}

		#region DATABASE PATH
		/// <summary>
		/// Field initializers run before the constructor body, so dbPath is already set when the
		/// constructor calls LoadStaffData.
		/// </summary>
		string dbPath = MainWindow.DatabaseFile;
		#endregion

		#region DATA GRID STAFF
		/// <summary>
		/// ROW_NUMBER is computed after the WHERE filter, so serials always run from 1 over the
		/// rows shown. For example, a search matching only Ids 4 and 9 shows serials 1 and 2.
		/// </summary>
		private void LoadStaffData(string searchTerm = "")
        {
            try
            {
                using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    connection.Open();
					// ===> SERIAL NUMBERS IN DATA GRID
					string query = "SELECT ROW_NUMBER() OVER (ORDER BY Id) AS serial_number, Id, StaffName, Username, Role, Email FROM Users WHERE IsActive = 1";


					if (!string.IsNullOrEmpty(searchTerm))
                    {
                        // One @search value is used for all three columns, while StaffName is not
                        // searched. The surrounding % signs make it a substring match, so "man"
                        // matches the Role "Manager" because SQLite LIKE ignores ASCII case.
                        query += " AND (Username LIKE @search OR Role LIKE @search OR Email LIKE @search)";
                    }

                    var adapter = new SQLiteDataAdapter(query, connection);

                    // The parameter is added under the same condition that appended the clause, so
                    // the query and its parameters always agree.
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("@search", "%" + searchTerm + "%");
                    }

                    var dataTable = new DataTable();
                    // Each call fills a new DataTable, so the grid's rows are DataRowView objects,
                    // which edit, delete and reset cast SelectedItem to.
                    adapter.Fill(dataTable);

                    dgStaff.ItemsSource = dataTable.DefaultView;
                }
            }
            catch (Exception ex)
            {
                // Any failure to open or query is only reported, and the grid keeps whatever it
                // showed before.
                POSMessageBoxOK.Show(ex.Message + "\n" + "Please update the database structure.");
            }
        }

		#endregion

		// ===> TEXT BOX SEARCH
		private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadStaffData(txtSearch.Text);
        }

		// ===> ADD USER 
		private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear previous values and open dialog for new user
                StaffDialog dialog = new StaffDialog();

                // ShowDialog returns true only after the dialog's Save set DialogResult, so
                // cancelling or closing the dialog writes nothing.
                if (dialog.ShowDialog() == true)
                {
                    using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        connection.Open();

						// ===> ADDING NEW USER COMMAND
						// Check for duplicates and add new user
						var checkCommand = connection.CreateCommand();
                        // LOWER on both sides makes "Admin" and "admin" collide. Inactive rows are
                        // not excluded, so a deactivated user's name stays taken.
                        checkCommand.CommandText = "SELECT CASE WHEN EXISTS (SELECT 1 FROM Users WHERE LOWER(Username) = LOWER(@username)) THEN 1 ELSE 0 END";
                        checkCommand.Parameters.AddWithValue("@username", dialog.Username);
                        var exists = Convert.ToInt32(checkCommand.ExecuteScalar());

                        if (exists == 1)
                        {
                            // The "_" in the resource string is a placeholder for the username.
                            POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrUsernameAlreadyExists.Replace("_", dialog.Username));
							return;
                        }

                        // The plain password exists only in memory. The insert stores its hash,
                        // and the message below shows it once.
                        string password = NewPassword();
                        var command = new SQLiteCommand(
                       "INSERT INTO Users (StaffName, Username, Password, Role, Email, IsActive) VALUES (@staffName, @username, @password, @role, @email, 1)", connection);
                        command.Parameters.AddWithValue("@staffName", dialog.StaffName);
                        command.Parameters.AddWithValue("@username", dialog.Username);
                        command.Parameters.AddWithValue("@password", HashPassword(password));
                        command.Parameters.AddWithValue("@role", dialog.Role); // The possible values are Admin, Manager, Staff
                        command.Parameters.AddWithValue("@email", dialog.Email);
                        command.ExecuteNonQuery();

						POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgNewUsernameAdded.Replace("_", dialog.Username) + ". " + RestaurantPOS.Resources.Strings.StrPassword + ": " + password);
					}
                    // Refresh Data Grid
                    LoadStaffData();
                }
            }
            catch (SQLiteException ex) when (ex.ResultCode == SQLiteErrorCode.Constraint)
            {
				// A constraint failure is reported as missing required fields, while any other
				// error, including one from the duplicate check, shows its raw message.
				POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrAllFieldsAreRequired);
            }
            catch (Exception ex)
            {
				POSMessageBoxOK.Show(ex.Message);
            }
        }

		// ===> REFRESH LIST
		private void RefreshList_Click(object sender, RoutedEventArgs e)
        {
            LoadStaffData();
        }

		// ===> BUTTON EDIT SELECT
		// Edit User
		private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when nothing is selected, and the click then does nothing.
            var selectedRow = dgStaff.SelectedItem as DataRowView;
            if (selectedRow != null)
            {
                // Open dialog with pre-filled values
                StaffDialog dialog = new StaffDialog
                {
                    StaffName = selectedRow["StaffName"].ToString(),
                    Username = selectedRow["Username"].ToString(),
                    Role = selectedRow["Role"].ToString(),
                    Email = selectedRow["Email"].ToString()
                };

                if (dialog.ShowDialog() == true)
                {
                    // Update user details in database
                    using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        connection.Open();
                        // Another user may not have the new username, as when adding one
                        var checkCommand = connection.CreateCommand();
                        // Id != @id leaves out the row being edited, so keeping the same username
                        // or changing only its case passes the check.
                        checkCommand.CommandText = "SELECT CASE WHEN EXISTS (SELECT 1 FROM Users WHERE LOWER(Username) = LOWER(@username) AND Id != @id) THEN 1 ELSE 0 END";
                        checkCommand.Parameters.AddWithValue("@username", dialog.Username);
                        checkCommand.Parameters.AddWithValue("@id", selectedRow["Id"]);
                        if (Convert.ToInt32(checkCommand.ExecuteScalar()) == 1)
                        {
                            POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrUsernameAlreadyExists.Replace("_", dialog.Username));
                            // Leaving here discards the edits from the dialog and does not reload
                            // the grid.
                            return;
                        }
                        // ===> EDIT/UPDATE USER COMMAND
                        var command = new SQLiteCommand(
                          "UPDATE Users SET StaffName = @staffName, Username = @username, Role = @role, Email = @email WHERE Id = @id", connection);

                        command.Parameters.AddWithValue("@staffName", dialog.StaffName);
                        command.Parameters.AddWithValue("@username", dialog.Username);
                        command.Parameters.AddWithValue("@role", dialog.Role);
                        command.Parameters.AddWithValue("@email", dialog.Email);
                        command.Parameters.AddWithValue("@id", selectedRow["Id"]);
                        // Only the four profile fields change; Password and IsActive are left as
                        // they were.
                        command.ExecuteNonQuery();
                    }

                    // Refresh Data Grid
                    LoadStaffData(); // Refresh user list
                    MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgDataSavedSuccessfully);
                }
            }
        }

		// ===> BUTTON DELETE SELECT
		// Delete User
		private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedRow = dgStaff.SelectedItem;
            if (selectedRow is DataRowView row)
            {
                // This case-insensitive match protects the same account whose username and role
                // StaffDialog locks.
                if (row["Username"].ToString().ToLower() == "admin")
                {
                    POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgCannotDeleteAdminUser);
                    return;
                }

                // txtMessage holds the question for the shared confirmation, so it must be set
                // before ShowDialog is awaited.
                txtMessage.Text = RestaurantPOS.Resources.Strings.MsgDeleteFromDatabase.Replace("_", row["Username"].ToString());
                // ===> ENGLISH/URDU SUPPORT
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
                {
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                }

                // Show the dialog and await user input
                var result = await MainDialogHost.ShowDialog(null) as bool?;
                // The result is the parameter passed to CloseDialogCommand. Both false and null,
                // when the dialog closes any other way, skip the update.
                if (result == true)
                {
                    // Make it as in active sa user can not log in
                    using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        connection.Open();
                        // This is a soft delete. The row stays, so LoadStaffData hides it through
                        // IsActive = 0, and the duplicate check still counts its username.
                        var command = new SQLiteCommand(
                        "UPDATE Users SET IsActive = 0 WHERE Id = @id",connection);
                        command.Parameters.AddWithValue("@id", row["Id"]);
                        command.ExecuteNonQuery();
                    }

                    // Refresh Data Grid
                    LoadStaffData();
                    // row still refers to the old DataTable after the reload, so its Username can
                    // still be read for the message.
                    MainSnackbar.MessageQueue.Enqueue($"{RestaurantPOS.Resources.Strings.StrUsername}: {row["Username"]} {RestaurantPOS.Resources.Strings.MsgItemHasBeenDeletedSuccessfully}!");
                }
            }
        }

		// ===> BUTTON RESET PASSWORD
		private async void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            var selectedRow = dgStaff.SelectedItem;
            if (selectedRow is DataRowView row)
            {
                string username = row["Username"].ToString();
                // The password is generated before confirmation so the question can show it.
                // Answering No simply discards it.
                string newPassword = NewPassword(); // A new random password, not one that the username gives away
                txtMessage.Text = RestaurantPOS.Resources.Strings.MsgResetPasswordTo + " '" + newPassword + "'?";

                // Show confirmation dialog and await user input
                var result = await MainDialogHost.ShowDialog(null) as bool?;
                if (result == true)
                {
                    using (var connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        connection.Open();
                        var command = new SQLiteCommand(
                        "UPDATE Users SET Password = @password WHERE Id = @id",connection);
                        // Only the hash is stored, and the snackbar below is the one place the
                        // plain password is shown.
                        command.Parameters.AddWithValue("@password", HashPassword(newPassword));
                        command.Parameters.AddWithValue("@id", row["Id"]);
                        command.ExecuteNonQuery();

						// Display success message using Snackbar
						MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgPasswordUpdatedTo + ": " + newPassword);
                    }
                }
            }
        }

		// ===> DIALOG YES CLICK
		private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            // The value true becomes the awaited result of ShowDialog; passing the button as the
            // target lets the command find the DialogHost that contains it.
            DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }

		// ===> DIALOG NO CLICK
		private void DialogNo_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(false, sender as Button);
        }

		// ===> FUNCTION ==> ENCRYPT PASSWORD
		private string HashPassword(string password)
        {
            // Both the insert and the reset store only what this returns, never the plain
            // password.
            return RestaurantPOS.Services.DatabaseService.HashPassword(password);
        }

		// A password for a new user or a reset, given to the user once
		private static string NewPassword()
        {
            // Each of the 10 characters is drawn at random from 55 symbols. The letters i, l, o,
            // I, O and the digits 0 and 1 are left out of the alphabet.
            return RandomNumberGenerator.GetString("abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 10);
        }
    }
}
