using System;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace RestaurantPOS.VerifyPassword
{
    /// <summary>
    /// Asks the user's password again; DialogResult is true only when it is right.
    /// </summary>
    public partial class VerifyWindow : Window
    {
        private readonly string username;

        public VerifyWindow(string username)
        {
            InitializeComponent();
            this.username = username;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox.Focus();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ValidatePassword(username, passwordBox.Password))
                {
                    DialogResult = true;
                    return;
                }
                txtError.Visibility = Visibility.Visible;
                passwordBox.Clear();
                passwordBox.Focus();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private bool ValidatePassword(string username, string password)
        {
            using (SQLiteConnection conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
            {
                conn.Open();

                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = "SELECT Role FROM Users WHERE Username = @username AND Password = @password";
                command.Parameters.AddWithValue("@username", username);
                command.Parameters.AddWithValue("@password", HashPassword(password));

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(bytes);
            }
        }
    }
}
