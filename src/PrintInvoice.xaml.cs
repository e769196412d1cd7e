/*
 * Fills a receipt layout from an InvoiceDetails, its item list and the saved settings, then prints
 * it. Sections that are switched off or zero are collapsed by setting their height to 0, so they
 * take no space on paper. The Loaded handler, or TriggerWindowLoaded, runs InitializeGrid.
 * InitializeGrid fills the fields, builds the item table and the optional QR code, and only then
 * prints, because printing captures the grid as it stands at that moment. The customer copy prints
 * GridInvoice to Printer1, and the optional restaurant copy prints only GridInvoiceContent to
 * Printer2, either directly or through PrintPreview.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RestaurantPOS
{
    public partial class PrintInvoice : Window
    {
        /// <summary>
        /// Placeholder values; the constructor replaces both with the caller's invoice and items
        /// before anything reads them.
        /// </summary>
        InvoiceDetails invoice = new InvoiceDetails();
        List<InvoiceItems> invoiceItems = new List<InvoiceItems>();
        /// <summary>
        /// Captured once at construction and used only to decide whether the date line flows right
        /// to left.
        /// </summary>
        CultureInfo culture = CultureInfo.CurrentUICulture;

        public PrintInvoice(InvoiceDetails invoice, List<InvoiceItems> items)
        {
            InitializeComponent();
            this.invoice = invoice;
            this.invoiceItems = items;
            // The whole window is forced left to right; only the date line is switched back for
            // right-to-left cultures further down.
            FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeGrid();
        }

        private void InitializeGrid()
        {
            //Values of the Controls
            if (Properties.Settings.Default.ShowLogo)
                imageLogo.Source = ImageHelper.GetLogoFromDatabase(1);
            else
            {
                // Zero height plus zero margin collapses the logo row entirely, so the header
                // starts at the top of the printout.
                this.imageLogo.Height = 0;
                this.imageLogo.Margin = new Thickness(0);
            }

            if (Properties.Settings.Default.ShowHeader)
                txtHeader.Text = Properties.Settings.Default.InvoiceHeader;
            else
            {
                // The header, VAT and footer blocks are hidden the same way, by zero height, when
                // their setting is off.
                this.txtHeader.Height = 0;
            }

            if (Properties.Settings.Default.ShowVAT)
                txtVATNo.Text = Properties.Settings.Default.VATNo;
            else
            {
                this.txtVATNo.Height = 0;
            }

            string restName = Properties.Settings.Default.RestaurantName;
            txtRestName.Text = restName;

            txtInvNo.Text = invoice.InvoiceNumber;
            txtCurrDate.Text = RestaurantPOS.Resources.Strings.StrDate + ": " + invoice.CreatedAt;
            // "D4" pads the order number to four digits, so 7 prints as 0007.
            txtOrderNumber.Text = invoice.OrderNumber.ToString("D4");
            txtOrderType.Text = invoice.OrderType;
            if (Properties.Settings.Default.ShowFooter)
                txtFooter.Text = Properties.Settings.Default.InvoiceFooter;
            else
            {
                this.txtFooter.Height = 0;
            }
            txtUser.Text = RestaurantPOS.Resources.Strings.StrUser + ": " + HeaderBarControl.CurrentUser;
            txtCustomer.Text = RestaurantPOS.Resources.Strings.StrName + ": " + invoice.CustomerDetails;
            // The rate is only written when it is positive; otherwise the label keeps its markup
            // text, and the row is hidden below anyway when the discount is 0.
            if (invoice.DiscountRate > 0)
                lblInvDiscount.Text = string.Format("{0} : {1}%", RestaurantPOS.Resources.Strings.StrDiscount, invoice.DiscountRate);
            // Each amount is the currency value, a space, then the figure with two decimals, such
            // as 45.00.
            txtInvSubTotal.Text = MainWindow.currency + " " + invoice.SubTotal.ToString("F2");
            txtInvDiscount.Text = MainWindow.currency + " " + invoice.Discount.ToString("F2");
            txtAfterDiscount.Text = MainWindow.currency + " " + invoice.AfterDiscount.ToString("F2");
            txtInvTax.Text = MainWindow.currency + " " + invoice.TotalTax.ToString("F2");
            txtInvTip.Text = MainWindow.currency + " " + invoice.Tip.ToString("F2");
            txtInvTotal.Text = MainWindow.currency + " " + invoice.Total.ToString("F2");
            lblInvTotal.Text = RestaurantPOS.Resources.Strings.StrTotal + " - " + POSControl.PaymentMethod;

            if (culture.TextInfo.IsRightToLeft)
                txtCurrDate.FlowDirection = System.Windows.FlowDirection.RightToLeft;

            // A zero discount, tax or tip hides both its label and its value so the totals block
            // shows only the lines that apply.
            if (invoice.Discount == 0)
            {
                this.lblInvDiscount.Height = 0;
                this.txtInvDiscount.Height = 0;
            }

            if (invoice.TotalTax == 0)
            {
                this.lblInvTax.Height = 0;
                this.txtInvTax.Height = 0;
            }

            if (invoice.Tip == 0)
            {
                this.lblInvTip.Height = 0;
                this.txtInvTip.Height = 0;
            }

            // The item table must exist before printing, since the printers capture the grid in
            // its current state.
            CreateInvoiceTable();

            if (MainWindow.PrintQRCode)
            {
                // The "xxxxxx" marker right after the restaurant name is a slot that the next
                // lines fill with a newline and the VAT number, or remove. Unlike the printed
                // label, the order number here is not padded to four digits.
                string data = string.Format("{0}xxxxxx\n{1}\nOrder No.: {2}\nTotal: {3}", restName, txtCurrDate.Text,
                                            invoice.OrderNumber, txtInvTotal.Text);
                if (Properties.Settings.Default.ShowVAT)
                    data = data.Replace("xxxxxx", "\n" + Properties.Settings.Default.VATNo);
                else
                    data = data.Replace("xxxxxx", "");
                // The QR text reuses the already formatted date and total lines, so it matches
                // what is printed.
                QrImage.Source = GenerateQR.Generate(data, 20);
            }
            else
            {
                this.QrImage.Height = 0;
            }

            // The customer copy is printed first and uses the whole GridInvoice.
            PrintCustomerInvoice();

            // The restaurant copy is printed only when both flags are set.
            if (MainWindow.PrintRestaurantReceipt && MainWindow.RePrintRestaurantReceipt)
                PrintRestaurantInvoice();
        }

        /// <summary>
        /// Builds one header row and one row per item, then places the stack in row index 2 of
        /// GridInvoiceContent, which is the part that both printouts include.
        /// </summary>
        private void CreateInvoiceTable()
        {
            // Create a StackPanel for vertical layout
            var tableStackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var headerPanel = CreateTableRow(RestaurantPOS.Resources.Strings.StrQtyShort, RestaurantPOS.Resources.Strings.StrItem + " @ " + RestaurantPOS.Resources.Strings.StrUnitPrice, RestaurantPOS.Resources.Strings.StrTotal, true);
            tableStackPanel.Children.Add(headerPanel);

            // Data rows
            foreach (var item in invoiceItems)
            {
                // The row total is quantity times unit price without UnitTax. For example, 2 ×
                // 3.50 gives 7.00, while InvoiceItems.Total would add the item tax.
                var unitTotal = item.Quantity * item.UnitPrice;

                // Notes, when present, go on a second line inside the item cell, which wraps and
                // makes that row taller.
                var itemText = string.IsNullOrEmpty(item.ItemNotes) ? $"{item.ItemName} @ {item.UnitPrice:0.00}" : $"{item.ItemName} @ {item.UnitPrice:0.00}\n{item.ItemNotes}";
                var rowPanel = CreateTableRow(item.Quantity.ToString(), itemText, $"{unitTotal:0.00}");

                tableStackPanel.Children.Add(rowPanel);
            }

            // Add the StackPanel to the Grid
            Grid.SetRow(tableStackPanel, 2);
            GridInvoiceContent.Children.Add(tableStackPanel);
        }

        /// <summary>
        /// The three fixed widths, 30 + 175 + 50, give every row the same 255-unit layout, so the
        /// columns line up down the table.
        /// </summary>
        private StackPanel CreateTableRow(string col1, string col2, string col3, bool isHeader = false)
        {
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
            {
                CreateTableCell(col1, 30, false, isHeader),
                CreateTableCell(col2, 175, false, isHeader),
                CreateTableCell(col3, 50, true, isHeader)
            }
            };
        }

        /// <summary>
        /// Runs the same fill-and-print path as the Loaded event without waiting for that event to
        /// be raised.
        /// </summary>
        public void TriggerWindowLoaded()
        {
            Window_Loaded(this, new RoutedEventArgs(Window.LoadedEvent));
        }

        /// <summary>
        /// Each cell has only a bottom border, so the rows read as ruled lines. Only the total
        /// column is right aligned.
        /// </summary>
        private Border CreateTableCell(string content, int width, bool rightAlign = false, bool isHeader = false)
        {
            return new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = System.Windows.Media.Brushes.Black,
                Width = width,
                Child = new TextBlock
                {
                    Text = content,
                    FontSize = 10,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Top,
                    TextAlignment = rightAlign ? TextAlignment.Right : TextAlignment.Left,
                    Margin = new Thickness(2, 4, 2, 4),
                    FontWeight = isHeader ? FontWeights.Bold : FontWeights.Normal
                }
            };
        }

        private void PrintCustomerInvoice()
        {

            // With no printer name, a message is shown and the window closes without printing.
            if (string.IsNullOrEmpty(MainWindow.Printer1))
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrCouldntFindThePrinter);
                Close();
                return;
            }

            // The literal setting value "Show Print Preview Dialog" selects the modal preview; any
            // other value prints straight to Printer1.
            if (Properties.Settings.Default.ThermalPrinter1 != "Show Print Preview Dialog")
                PrinterHelper.PrintGridDirectly(GridInvoice, MainWindow.Printer1);
            else
            {
                PrintPreview preview = new PrintPreview(GridInvoice);
                preview.ShowDialog();
            }

            Close();
        }

        /// <summary>
        /// Prints the kitchen-side copy: the VAT number, invoice number and logo are collapsed
        /// first, then only GridInvoiceContent is sent to Printer2.
        /// </summary>
        private void PrintRestaurantInvoice()
        {
            txtVATNo.Height = 0;
            txtInvNo.Height = 0;

            if (string.IsNullOrEmpty(MainWindow.Printer2))
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.StrCouldntFindThePrinter);
                Close();
                return;
            }

            this.imageLogo.Height = 0;
            this.imageLogo.Margin = new Thickness(0);

            if (Properties.Settings.Default.ThermalPrinter2 != "Show Print Preview Dialog")
                PrinterHelper.PrintGridDirectly(GridInvoiceContent, MainWindow.Printer2);
            else
            {
                PrintPreview preview = new PrintPreview(GridInvoiceContent);
                preview.ShowDialog();
            }

            Close();
        }
    }

    /// <summary>
    /// Holds the invoice totals. Discount, AfterDiscount and Total are computed on each read from
    /// SubTotal, DiscountRate, TotalTax and Tip, so they always reflect the current inputs.
    /// </summary>
    public class InvoiceDetails
    {
        public string InvoiceNumber { get; set; }
        public string CreatedAt { get; set; }
        public int OrderNumber { get; set; }
        public string OrderType { get; set; }
        public int TableNumber { get; set; }
        public string CustomerDetails { get; set; }
        public string PaymentMethod { get; set; }
        public decimal SubTotal { get; set; }
        public decimal DiscountRate { get; set; }
        /// <summary>
        /// DiscountRate is a percentage: a SubTotal of 50 and a rate of 10 give a Discount of 5 and
        /// an AfterDiscount of 45.
        /// </summary>
        public decimal Discount => SubTotal * DiscountRate / 100;
        public decimal AfterDiscount => SubTotal - Discount;
        public decimal TotalTax { get; set; }
        public decimal Tip { get; set; }
        /// <summary>
        /// Continuing the example, a TotalTax of 4.5 and a Tip of 2 give a Total of 50 − 5 + 4.5 +
        /// 2 = 51.5.
        /// </summary>
        public decimal Total => SubTotal - Discount + TotalTax + Tip;
    }

    /// <summary>
    /// One invoice line. The tax and total are computed from the quantity, unit price and UnitTax
    /// percentage.
    /// </summary>
    public class InvoiceItems
    {
        public int Quantity { get; set; }
        public string ItemName { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitTax { get; set; }
        public string ItemNotes { get; set; }
        /// <summary>
        /// UnitTax is a percentage: a Quantity of 2, a UnitPrice of 3.50 and a UnitTax of 10 give a
        /// TotalTax of 0.70 and a Total of 7.70.
        /// </summary>
        public decimal TotalTax => Quantity*UnitPrice*(UnitTax/100);
        public decimal Total => (Quantity*UnitPrice)+TotalTax;
    }
}
