using RestaurantPOS.ResetPassword;
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Security.Cryptography; // For hashing passwords
using System.Text; // For encoding
using System.Windows;
using System.Windows.Controls;


namespace RestaurantPOS
{
    public partial class LoginView : UserControl
    {
        private MainWindow mainWindow;

        public LoginView(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Empty settings fall back to built-in defaults for the name and slogan.
            lblRestaurantName.Content = string.IsNullOrEmpty(Properties.Settings.Default.RestaurantName) ? "Restaurant POS" : Properties.Settings.Default.RestaurantName;
            lblSlogan.Content = string.IsNullOrEmpty(Properties.Settings.Default.Slogan) ? "Your favorite local spot for unforgettable meals..." : Properties.Settings.Default.Slogan;
            txtVersion.Text = "Restaurant POS System v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            txtUsername.Focus();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text;
            string password = txtPassword.Password;

            string userRole; // Variable to store the user role retrieved from the database

            if (ValidateLogin(username, password, out userRole))
            {
                // BuyNow runs only after OnLoginSuccess has returned.
                mainWindow.OnLoginSuccess(username, userRole);

                // This method is used to check whether the application has a valid license or not...
                BuyNow();
            }
            else
            {
                // A failed login, including one caused by a database error, only opens the error
                // dialog; the typed credentials are kept.
                MainDialogHost.IsOpen = true;
            }
        }
        private bool ValidateLogin(string username, string password, out string userRole)
        {
            try
            {
                userRole = null; // Initialize userRole to ensure it has a value if login fails
                // Get the database file path
                string databaseFile = MainWindow.DatabaseFile;

                // Start a connection to the database.
                using (var connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
                {
                    connection.Open();

                    var command = connection.CreateCommand();
                    // Inactive accounts never match, because the filter requires IsActive = 1.
                    command.CommandText = "SELECT Role, Password FROM Users WHERE Username = @username AND IsActive = 1";
                    command.Parameters.AddWithValue("@username", username);

                    using (var reader = command.ExecuteReader())
                    {
                        // If a record is found whose stored hash matches the password, the username and password are valid
                        while (reader.Read())
                        {
                            // Every active row with this username is tried in turn. A row that
                            // fails the check is skipped, and the first row that passes supplies
                            // the role. The typed password is handed over both as entered and in
                            // the unsalted form produced by HashPassword.
                            if (!RestaurantPOS.Services.DatabaseService.VerifyPassword(password, reader["Password"].ToString(), HashPassword(password)))
                                continue;
                            // Retrieve the user's role if credentials are valid
                            userRole = reader["Role"].ToString();
                            return true;
                        }
                    }
                }
                // Reached when no row exists or none passes the check; userRole stays null.
                return false; // Return false if login is not successful
            }
            catch (Exception ex)
            {
                // For debugging purposes, you can show a message box or log the exception details
                MessageBox.Show(ex.Message);
                userRole = null; // Ensure userRole is null in case of an exception
                return false;
            }
        }

        // The unsalted form passwords were stored in before, to recognise a password saved that way
        private string HashPassword(string password)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Convert the password string to a byte array and compute the hash
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));
                // Base64 of the 32-byte SHA-256 digest: 32 bytes round up to 11 groups of 3,
                // giving 44 characters every time.
                return Convert.ToBase64String(bytes); // Convert byte array to a string
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown(); // To completely exit the application
        }
        private void CloseDialog_Click(object sender, RoutedEventArgs e)
        {
            MainDialogHost.IsOpen = false;
        }

        private void txtPassword_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab from the password box goes straight to the login button instead of following the
            // normal tab order.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                btnLogin.Focus(); // Set focus to the btnLogin button
                e.Handled = true; // Prevent further handling of the Tab key
            }
        }
        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            MainResetWin resetWindow = new MainResetWin();
            resetWindow.Show();
        }
        private void UpdateDBStructure_Click(object sender, RoutedEventArgs e)
        {
            UpdateDBStructure upd = new UpdateDBStructure();
            upd.UpdateDB();
        }

        private void BuyNow()
        {
            Activation.CheckLicense.Main();
        }
    }
}
