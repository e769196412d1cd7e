/*
 * Shows a trial notice with the caller's order count and lets the user go to activation, open a
 * purchase link, or close the hosting window.
 */
using RestaurantPOS;
using System;
using System.Windows;
using System.Windows.Controls;


namespace RestaurantPOS.Activation
{
    public partial class TrialPage : Page
    {
        private int orders;
        public TrialPage(int orders)
        {
            InitializeComponent();
            this.orders = orders;

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            int returnedInvoices = DoSQLite.ExecuteScalar<int>("SELECT COUNT(DISTINCT InvoiceNumber) as distinct_count FROM Orders;");
            // Each uppercase X in the message text becomes the order count given to the
            // constructor.
            txtMessage.Text = txtMessage.Text.Replace("X",orders.ToString());

        }



        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {


            NavigationService.Navigate(new ActivatePage());
        }


        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://store.example/checkout/buy/PRODUCT_ID";

            // UseShellExecute lets the operating system open the web address with the default
            // browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow yields null when the page is not hosted in a window, hence the check.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Close();
            }

        }

    }

}
