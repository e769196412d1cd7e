using RestaurantPOS.Licensing;
using RestaurantPOS.Resources;
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RestaurantPOS.Activation
{
    /// <summary>
    /// The POS's licence check after each login: without an installed licence it shows the trial notice,
    /// and once the trial's orders are used up the program does not go on without a licence.
    /// </summary>
    public static class CheckLicense
    {
        // The number of orders (distinct invoice numbers) the trial allows.
        private const int TrialOrders = 100;

        public static void Main()
        {
            if (LicenseService.Check().Licensed)
            {
                return;
            }

            Frame frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
            frame.Navigate(new TrialPage(TrialOrders));
            Window window = new Window
            {
                Title = Strings.StrRestaurantPosSystem,
                Width = 520,
                Height = 320,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = frame
            };
            window.ShowDialog();

            if (CountOrders() >= TrialOrders && !LicenseService.Check().Licensed)
            {
                Application.Current.Shutdown();
            }
        }

        // A count that cannot be read counts as the limit reached.
        private static long CountOrders()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(DISTINCT InvoiceNumber) FROM Orders;", conn))
                    {
                        return Convert.ToInt64(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return TrialOrders;
            }
        }
    }
}
