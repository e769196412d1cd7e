/*
 * A window that lets a known user change their password. UpdatePassword_Click first checks that
 * the new and confirm entries match. UpdatePassword then calls ValidateLogin to check the current
 * password and, if it passes, writes the new password's hash to the Users table. ValidateLogin and
 * UpdatePassword each open their own SQLite connection to MainWindow.DatabaseFile. The username
 * comes from the constructor and is not typed in the window.
 */
using System;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace RestaurantPOS
{
    public partial class ChangePassword : Window
    {
        public string userName { get; set; }
        public ChangePassword(string _userName)
        {
            InitializeComponent();

            userName = _userName;
        }
        private void UpdatePassword_Click(object sender, RoutedEventArgs e)
        {
            // This is compared before any database access. Two empty entries also count as a match
            // and go on to the update.
            if (newPasswordBox.Password != confirmPasswordBox.Password)
            {
                POSMessageBoxOK.Show("New passwords don't match!");
                return;
            }

            UpdatePassword();            

            // This runs whether or not the update succeeded, so a wrong current password also
            // empties all three boxes.
            currentPasswordBox.Clear();
            newPasswordBox.Clear();
            confirmPasswordBox.Clear();
            btnCancel.Content = "Close";
        }

        private void UpdatePassword()
        {
            string username = userName;
            string currentPassword = currentPasswordBox.Password;

            if (ValidateLogin(username, currentPassword))
            {
                string DbFile = MainWindow.DatabaseFile;

                using (var conn = new SQLiteConnection($"Data Source={DbFile};Version=3;"))
                {
                    conn.Open();

                    var cmd = new SQLiteCommand("UPDATE Users SET Password = @password WHERE Username = @username", conn);
                    // The new password is hashed by the shared DatabaseService, not by the local
                    // HashPassword below.
                    cmd.Parameters.AddWithValue("@password", RestaurantPOS.Services.DatabaseService.HashPassword(newPasswordBox.Password));
                    cmd.Parameters.AddWithValue("@username", username);

                    cmd.ExecuteNonQuery();

                    POSMessageBoxOK.Show("Password has been updated successfully.");
                    this.Close();
                }
            }
            else
            {
                POSMessageBoxOK.Show("Invalid username or password");
                currentPasswordBox.Focus();
            }
        }
        /// <summary>
        /// Returns true if a Users row for this username has a stored value that VerifyPassword
        /// accepts. The check gets both the typed password and its unsalted hash. Username is
        /// UNIQUE in the schema, so at most one row is read.
        /// </summary>
        private bool ValidateLogin(string username, string password)
        {
            string DbFile = MainWindow.DatabaseFile;

            using (var conn = new SQLiteConnection($"Data Source={DbFile};Version=3;"))
            {
                conn.Open();

                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT IsActive, Password FROM Users WHERE Username = @username";
                cmd.Parameters.AddWithValue("@username", username);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        if (RestaurantPOS.Services.DatabaseService.VerifyPassword(password, reader["Password"].ToString(), HashPassword(password)))
                            return true;
                }
            }
            return false;
        }
        // The unsalted form passwords were stored in before, to recognise a password saved that way
        private string HashPassword(string password)
        {
            // A SHA-256 digest is 32 bytes, which Base64 turns into a 44-character string.
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(bytes);
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab also moves forward here, because modifiers are not checked.
            if (e.Key == Key.Tab)
            {
                if (sender == currentPasswordBox)
                    newPasswordBox.Focus();
                else if (sender == newPasswordBox)
                    confirmPasswordBox.Focus();
                else
                    btnUpdatePassword.Focus();

                // Marking the key handled stops WPF's own Tab navigation, which would otherwise
                // move focus a second time.
                e.Handled = true;
            }
        }
    }
}
