/*
 * Lets the user choose a licence file and passes its path to LicenseService.TryInstallLicense. The
 * returned message is shown as information on success, after which the hosting window closes. On
 * failure it is shown as a warning and the page stays open for another try.
 */
using Microsoft.Win32;
using RestaurantPOS.Licensing;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS.Activation
{
    /// <summary>
    /// Installs a licence file through LicenseService, as LicenseWindow does.
    /// </summary>
    public partial class ActivatePage : Page
    {
        public ActivatePage()
        {
            InitializeComponent();
            txtEquipmentId.Text = LicenseService.EquipmentId;
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = "License (*.license)|*.license|All files (*.*)|*.*"
            };
            // ShowDialog returns a nullable bool, so both false and null mean the dialog was
            // cancelled and nothing is installed.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            if (LicenseService.TryInstallLicense(dlg.FileName, out string message))
            {
                MessageBox.Show(message, "Restaurant POS", MessageBoxButton.OK, MessageBoxImage.Information);
                // GetWindow gives null when the page has no window, and the null-conditional then
                // skips the close.
                Window.GetWindow(this)?.Close();
            }
            else
            {
                MessageBox.Show(message, "Restaurant POS", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
