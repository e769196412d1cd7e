/*
 * Shows the signed-in user's profile and lets them change their email and password. On load it
 * reads the Users row for the given username into the text boxes. An email change needs a valid
 * format and then a passed check in the verify dialog before the row is updated. A password change
 * needs the new password typed twice the same and the current password accepted by ValidateLogin;
 * the new value is stored through DatabaseService.HashPassword. Results and errors go to the
 * snackbar or a message box.
 */
using System;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for EmployeeProfile.xaml
    /// </summary>
    public partial class EmployeeProfile : Window
    {
        /// <summary>
        /// Key for every Users query and update made by this window.
        /// </summary>
        public string UserName { get; set; }
        public EmployeeProfile(string userName)
        {
            InitializeComponent();
            this.UserName = userName;
            System.Globalization.CultureInfo curLang = System.Globalization.CultureInfo.CurrentUICulture;
            this.FlowDirection = curLang.TextInfo.IsRightToLeft == true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeData();
        }

        /// <summary>
        /// Fills the four text boxes from the Users row that matches UserName. With no matching row
        /// the boxes keep their contents, and if several rows matched, the last one read wins. A
        /// column missing from the table, such as Email, makes the reader's indexer throw, which is
        /// why the error text asks for a database structure update.
        /// </summary>
        private void InitializeData()
        {
            try
            {
                String dbPath = MainWindow.DatabaseFile;
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    conn.Open();

                    SQLiteCommand command = conn.CreateCommand();
                    string query = "SELECT * FROM Users Where Username = @username;";
                    command.CommandText = query;
                    command.Parameters.AddWithValue("@username", UserName);


                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            this.txtStaffName.Text = reader["StaffName"].ToString();
                            this.txtUserName.Text = reader["Username"].ToString();
                            this.txtRole.Text = reader["Role"].ToString();
                            this.txtEmail.Text = reader["Email"].ToString(); 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message + "\nPlease update the database structure.");
            }
        }

        private void UpdateEmail_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrAllFieldsAreRequired);
                return;
            }

            if (!IsValidEmail(this.txtEmail.Text))
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrInvalidEmailAddress);
                return;
            }

            // Owner ties the verify dialog to this window, so it opens over it.
            VerifyPassword.VerifyWindow verifyDialog = new VerifyPassword.VerifyWindow(this.UserName)
            {
                Owner = this
            };

            // ShowDialog returns a nullable bool and only true counts. A cancelled or closed
            // dialog leaves the email unchanged and shows no message.
            bool matched = verifyDialog.ShowDialog() == true;

            if (matched)
            {
                try
                {
                    string dbPath = MainWindow.DatabaseFile;
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                    {
                        conn.Open();
                        string updateQuery = @"UPDATE Users SET Email = @email WHERE Username = @username";
                        SQLiteCommand updateCommand = new SQLiteCommand(updateQuery, conn);
                        updateCommand.Parameters.AddWithValue("@email", this.txtEmail.Text);
                        updateCommand.Parameters.AddWithValue("@username", UserName);
                        updateCommand.ExecuteNonQuery();

                        MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgDataSavedSuccessfully);
                    }
                }
                catch (Exception ex)
                {
                    MainSnackbar.MessageQueue.Enqueue(ex.Message); ;
                }
            }
        }

        bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            string pattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            return Regex.IsMatch(email, pattern);
        }

        private void UpdatePassword_Click(object sender, RoutedEventArgs e)
        {
            // Only the two new-password boxes are compared here; the current password is checked
            // in UpdatePassword.
            if (this.newPasswordBox.Password != this.confirmPasswordBox.Password)
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrNewPasswordsDontMatch + "!");
                return;
            }

            UpdatePassword();
        }

        /// <summary>
        /// Checks the current password against the stored one before writing anything. On success
        /// the new password is hashed and saved, the snackbar confirms it and all three boxes are
        /// cleared. On failure nothing is written and focus returns to the current-password box.
        /// Database errors are not caught in this method.
        /// </summary>
        private void UpdatePassword()
        {
            string username = this.UserName;
            string password = this.currentPasswordBox.Password;

            if (ValidateLogin(username, password))
            {
                string dbPath = MainWindow.DatabaseFile;
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    conn.Open();
                    string updateQuery = @"UPDATE Users SET Password = @password WHERE Username = @username";
                    SQLiteCommand updateCommand = new SQLiteCommand(updateQuery, conn);
                    // Stored through DatabaseService's hasher; the local HashPassword serves
                    // ValidateLogin's comparison in this file.
                    updateCommand.Parameters.AddWithValue("@password", RestaurantPOS.Services.DatabaseService.HashPassword(this.newPasswordBox.Password));
                    updateCommand.Parameters.AddWithValue("@username", username);
                    updateCommand.ExecuteNonQuery();

                    MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrPasswordUpdatedSuccessfully);
                }

                this.currentPasswordBox.Clear();
                this.newPasswordBox.Clear();
                this.confirmPasswordBox.Clear();
            }
            else
            {
                this.MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrInvalidUsernameOrPassword);
                this.currentPasswordBox.Focus();
            }
        }

        /// <summary>
        /// Returns true as soon as one row for the username passes DatabaseService.VerifyPassword.
        /// That call receives the typed password, the stored value and the unsalted hash from
        /// HashPassword. No matching row, or no row that passes, gives false.
        /// </summary>
        internal static bool ValidateLogin(string username, string password)
        {
            string dbPath = MainWindow.DatabaseFile;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                conn.Open();

                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = "SELECT IsActive, Password FROM Users WHERE Username = @username";
                command.Parameters.AddWithValue("@username", username);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (RestaurantPOS.Services.DatabaseService.VerifyPassword(password, reader["Password"].ToString(), HashPassword(password)))
                            return true;
                    }
                }
            }
            return false;
        }

        // The unsalted form passwords were stored in before, to recognise a password saved that way
        internal static string HashPassword(string password)
        {
            // SHA-256 of the UTF-8 bytes, Base64-encoded, so the 32-byte digest always yields a
            // 44-character string.
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Sets a fixed Tab order among the password boxes: current to new, new to confirm, and any
        /// other sender to the update button.
        /// </summary>
        private void PasswordBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Check if the key pressed is the Tab key
            if (e.Key == Key.Tab)
            {
                // Move the focus to the next element
                if (sender == this.currentPasswordBox)
                {
                    this.newPasswordBox.Focus();
                }
                else if (sender == this.newPasswordBox)
                {
                    this.confirmPasswordBox.Focus();
                }
                else
                {
                    // If the current element is the last one, move the focus to the button
                    this.btnUpdatePassword.Focus();
                }

                // Marking the key handled keeps WPF from moving focus a second time after the move
                // above.
                e.Handled = true;
            }
        }

    }
}
