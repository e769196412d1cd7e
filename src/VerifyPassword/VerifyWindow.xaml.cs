using System;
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
                if (EmployeeProfile.ValidateLogin(username, passwordBox.Password))
                {
                    // Setting DialogResult closes the window, so the caller's ShowDialog returns
                    // true.
                    DialogResult = true;
                    return;
                }
                // On a wrong password DialogResult stays unset and the window stays open; the box
                // is cleared for the next try.
                txtError.Visibility = Visibility.Visible;
                passwordBox.Clear();
                passwordBox.Focus();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
    }
}
