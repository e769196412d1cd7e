/*
 * Shows a receipt window for one order, fills its header text and invoice grid from the
 * constructor arguments, then prints the invoice grid to the second configured printer and closes
 * itself as soon as it has loaded.
 */
using System.Collections.Generic;
using System.Windows;

namespace RestaurantPOS
{
    public partial class RestaurantReceipt : Window
    {
        private List<Invoice> currentOrderItems = new List<Invoice>();
        private string[] headers = new string[6];

        public RestaurantReceipt(List<Invoice> currentOrderItems, string[] headers)
        {
            InitializeComponent();
            this.currentOrderItems = currentOrderItems;
            this.headers = headers;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // set the order details on the top of invoice
            txtRestName.Text = headers[0];
            // headers is read only at indices 0, 3 and 4, so it must hold at least five entries.
            txtCurrDate.Text = headers[3];
            txtOrderNumber.Text = headers[4];

            InvoiceDataGrid.ItemsSource = currentOrderItems;
            // Printing happens from Loaded so the grid has been given its items before it is sent
            // to the printer.
            PrintAndClose();
        }

        public void PrintAndClose()
        {
            string printerName = Properties.Settings.Default.ThermalPrinter2;
            // With no second printer configured, the window shows a message and closes without
            // printing.
            if (string.IsNullOrEmpty(printerName))
            {
                MessageBox.Show("Couldn't find the printer!");
                Close();
                return;
            }

            PrinterHelper.PrintGridDirectly(GridInvoice, printerName);

            Close();
        }
    }
}
