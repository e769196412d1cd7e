/*
 * Shows one saved order as a bill, lets staff adjust the discount rate and tip, and settles the
 * order in the SQLite database. The constructor loads the order header and item rows into the text
 * fields and grid. Discount and tip edits only rewrite the displayed text. On finalize, those
 * texts are parsed back, saved to the Orders and OrderItems rows, and the payment is recorded.
 * After that the receipt is optionally printed from the saved row, the table is released, and
 * listeners are notified. An order already marked paid opens in print-only mode, with its inputs
 * hidden.
 */
using RestaurantPOS.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Data.SQLite;
using RestaurantPOS.Resources;
using System.Globalization;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for ReceiptWindow.xaml
    /// </summary>
    public partial class ReceiptWindow : Window
    {
        #region Properties
        public int InvoiceId { get; set; }
        public string OrderNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public string TableNumber { get; set; }
        public TableItem tableItem { get; set; }
        /// <summary>
        /// Pre-discount amount taken from the order's TotalAmount column; every discount
        /// recalculation starts from this value rather than from the displayed subtotal.
        /// </summary>
        private decimal GrandTotal;
        /// <summary>
        /// Set by LoadData when the order is already paid; the finalize button then only prints and
        /// closes, with no database writes.
        /// </summary>
        private bool justPrint = false;

        // Event to notify when an item is changed
        public event EventHandler ItemChanged;
        /// <summary>
        /// Raised after the order is saved and the table released, just before the window closes.
        /// </summary>
        public event Action OrderFinalized;

        /// <summary>
        /// Backing list for the items grid, filled once by LoadData; PrintReceipt reads the grid's
        /// items rather than this list.
        /// </summary>
        private List<OrderItems> orderItems = new List<OrderItems>();
        #endregion

        #region Constructors
        public ReceiptWindow(int invoiceId, TableItem tableItem)
        {
            InitializeComponent();
            InvoiceId = invoiceId;

            // Runs before DataContext is set, so bindings to OrderNumber, InvoiceNumber and
            // TableNumber see values that are already loaded.
            LoadData();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            var screenheight = SystemParameters.PrimaryScreenHeight;
            // Sizes the window to three quarters of the primary screen height, e.g. 1080 pixels
            // gives 810.
            Height = screenheight * 0.75;
            DataContext = this; // Set DataContext for binding
            this.tableItem = tableItem;
        }

        #endregion

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Fill Data
        private void LoadData()
        {
            //Connection for C#
            string loadDatabaseFile = MainWindow.DatabaseFile;
            // Each method opens its own connection on the shared database file path and disposes
            // it at the end of the block.
            using (var connection = new SQLiteConnection($"Data Source={loadDatabaseFile};Version=3;"))
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();

                //Fetch Invoice
                command.CommandText = "SELECT * from orders where Id = @id;";
                // This @id parameter stays bound on the reused command, so the OrderItems query
                // below needs no new parameter.
                command.Parameters.AddWithValue("@id", InvoiceId);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Id identifies one order, so this loop normally runs once; if no row matches,
                    // the fields keep their defaults.
                    while (reader.Read())
                    {
                        // Zero-padded for display, e.g. order 42 becomes "00042" and table 7
                        // becomes "07".
                        OrderNumber = Convert.ToInt32(reader["OrderNumber"]).ToString("00000");
                        InvoiceNumber = reader["InvoiceNumber"].ToString();
                        TableNumber = (Convert.ToInt32(reader["TableNumber"]).ToString("00")) ?? "";
                        GrandTotal = Convert.ToDecimal(reader["TotalAmount"]);

                        Subtotal.Text = GrandTotal.ToString("N2");
                        Discount.Text = String.Format("{0:N2}", reader["TotalDiscount"]);
                        DiscountedSubtotal.Text = String.Format("{0:N2}", reader["NetValue"]);
                        Tax.Text = String.Format("{0:N2}", reader["TotalTax"]);
                        // The displayed total is net value plus tax; the tip is shown separately
                        // and is not part of it.
                        Total.Text = MainWindow.currency + " " + (Convert.ToDecimal(reader["NetValue"]) + Convert.ToDecimal(reader["TotalTax"])).ToString("N2");

                        Tip.Text = String.Format("{0:N2}", reader["Tip"]);
                        txtDiscount.Text = String.Format("{0:0.00}", Convert.ToDecimal(reader["DiscountRate"]));
                        txtTip.Text = String.Format("{0:0.00}", Convert.ToDecimal(reader["Tip"]));

                        // A paid order hides the editable inputs and turns the finalize button
                        // into a print button.
                        if (reader["PaymentStatus"].ToString() == Strings.StrPaid)
                        {
                            ApplyPaid();
                            btnFinalize.Content = Strings.BtnPrint;
                            justPrint = true;
                        }
                    }
                }

                // Reuses the command and its @id parameter after the first reader is disposed,
                // since the command can't run two open readers at once.
                command.CommandText = "SELECT OrderId, MenuItemName, Quantity, UnitPrice, UnitTax, Note from OrderItems WHERE OrderId = @id;";

                using (SQLiteDataReader itemReader = command.ExecuteReader())
                {

                    while (itemReader.Read())
                    {
                        orderItems.Add(new OrderItems
                        {

                            OrderId = Convert.ToInt32(itemReader["OrderId"]),
                            Item = itemReader["MenuItemName"].ToString(),
                            Quantity = Convert.ToInt32(itemReader["Quantity"]),
                            UnitPrice = Convert.ToDecimal(itemReader["UnitPrice"]),
                            UnitTax = Convert.ToDecimal(itemReader["UnitTax"]),
                            Note = itemReader["Note"].ToString()
                        });
                    }

                    // Bound only after all rows are read, so the grid receives the complete list
                    // in one assignment.
                    ItemsGrid.ItemsSource = orderItems;
                }
            }
        }
        #endregion

        #region OnPayClick
        private void btnFinalize_Click(object sender, RoutedEventArgs e)
        {
            // Print-only mode for already-paid orders: reprints from the stored row and closes
            // without asking or saving.
            if (justPrint)
            {
                PrintReceipt();
                Close();
                return;
            }

            POSMessageBox pOSMessageBox = new POSMessageBox(Strings.MsgPayInvoiceAndReleaseTable);
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                pOSMessageBox.FlowDirection = FlowDirection.RightToLeft;
            }
            // A result of false or null (cancelled or closed) leaves the order, table and window
            // untouched.
            bool? result = pOSMessageBox.ShowDialog();

            if (result == true)
            {
                // Saving comes before printing because selectedInvoice reads the receipt figures
                // from the database, so the printout shows the values just written.
                UpdateOrdersDB();


                //Print if Yes
                if (rdPrintYes.IsChecked == true)
                {
                    PrintReceipt();
                }

                //Release Table
                if (tableItem != null)
                {
                    // Table release runs only when the window was opened for a table; a null
                    // tableItem skips it.
                    tableItem.ReleaseNow();
                }

                //Update Main Window
                ItemChanged?.Invoke(this, EventArgs.Empty); //Send Event to Main Window

                // Both events fire before Close, so handlers run while this window's data is still
                // available.
                OrderFinalized?.Invoke();
                //Close This Window
                Close();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads every amount back from the displayed text, so whatever CalculateDiscounts and
        /// AddTip last wrote there is what gets saved.
        /// </summary>
        public void UpdateOrdersDB()
        {
            //Update Orders Table
            string paymentmethod = (rdCash.IsChecked == true) ? Strings.StrCash : Strings.StrCard;
            // The same choice is stored twice: once as localized text and once as a fixed English
            // value.
            string paymentmethodeng = (rdCash.IsChecked == true) ? "Cash" : "Card";


            //Connection for C#
            string loadDatabaseFile = MainWindow.DatabaseFile;
            using (var connection = new SQLiteConnection($"Data Source={loadDatabaseFile};Version=3;"))
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();

                // Marks the order completed and paid, frees its table flag, sets IsCounted to 1,
                // and overwrites the totals with the current on-screen figures.
                command.CommandText = @"UPDATE Orders SET TableAvailability = 'Yes', Status = @status, 
                                            TotalAmount = @totalAmount, TotalTax = @tax, DiscountRate = @discountRate, TotalDiscount = @totalDiscount, Tip = @tip,
                                            NetValue = @netValue, PaymentMethod = @paymentMethod, PaymentMethod_En = @paymentMethod_En, 
                                            PaymentStatus = @paymentStatus, IsCounted = 1 WHERE Id = @id";
                command.Parameters.AddWithValue("@status", Strings.StrCompleted);
                // Convert.ToDecimal parses with the current culture, matching the culture used
                // when these fields were formatted.
                command.Parameters.AddWithValue("@totalAmount", Convert.ToDecimal(Subtotal.Text));
                command.Parameters.AddWithValue("@tax", Convert.ToDecimal(Tax.Text));
                command.Parameters.AddWithValue("@discountRate", Convert.ToDecimal(txtDiscount.Text));
                command.Parameters.AddWithValue("@totalDiscount", Convert.ToDecimal(Discount.Text));
                command.Parameters.AddWithValue("@tip", Convert.ToDecimal(Tip.Text));
                command.Parameters.AddWithValue("@netValue", Convert.ToDecimal(DiscountedSubtotal.Text));
                command.Parameters.AddWithValue("@paymentMethod", paymentmethod);
                command.Parameters.AddWithValue("@paymentMethod_En", paymentmethodeng);
                command.Parameters.AddWithValue("@paymentStatus", Strings.StrPaid);
                command.Parameters.AddWithValue("@id", InvoiceId);
                command.ExecuteNonQuery();
            }

            //Connection for C#
            using (var connection = new SQLiteConnection($"Data Source={loadDatabaseFile};Version=3;"))
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();

                // Writes the order-level discount rate (the percentage, not an amount) into every
                // item row of this order.
                command.CommandText = "UPDATE OrderItems SET UnitDiscount = @unitDiscount WHERE OrderId = @id";
                command.Parameters.AddWithValue("@unitDiscount", String.IsNullOrEmpty(txtDiscount.Text) ? 0 : Convert.ToDecimal(txtDiscount.Text));
                command.Parameters.AddWithValue("@id", InvoiceId);
                command.ExecuteNonQuery();
            }
            // Called only after both updates have completed.
            HelperClass.RecordPayment(InvoiceId);
        }
        #endregion

        #region Print
        private void PrintReceipt()
        {
            List<InvoiceItems> invoiceItems = new List<InvoiceItems>();
            if (ItemsGrid.Items.Count > 0)
            {
                // Entries that aren't OrderItems rows are skipped by the cast-and-check below.
                foreach (var item in ItemsGrid.Items)
                {

                    var orderItem = item as OrderItems;
                    if (orderItem != null)
                    {
                        invoiceItems.Add(new InvoiceItems
                        {
                            ItemName = orderItem.Item,
                            Quantity = orderItem.Quantity,
                            UnitPrice = orderItem.UnitPrice,
                            UnitTax = orderItem.UnitTax,
                            ItemNotes = orderItem.Note
                        });
                    }
                }
            }

            // Header figures come from the database through selectedInvoice, while item lines come
            // from the grid.
            var printReceipt = new PrintInvoice(selectedInvoice(), invoiceItems);
            printReceipt.TriggerWindowLoaded();
            invoiceItems.Clear();
        }

        /// <summary>
        /// Builds the print header from the stored Orders row; if no row matches, an empty
        /// InvoiceDetails is returned.
        /// </summary>
        private InvoiceDetails selectedInvoice()
        {
            //Connection for C#
            string databaseFile = MainWindow.DatabaseFile;
            InvoiceDetails invoiceDetails = new InvoiceDetails();
            using (var conn = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
            {

                conn.Open();
                SQLiteCommand cmdr = conn.CreateCommand();
                string cmdrString = "SELECT * from Orders WHERE Id = @id";
                cmdr.CommandText = cmdrString;
                cmdr.Parameters.AddWithValue("@id", InvoiceId);

                using (SQLiteDataReader rdr = cmdr.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        invoiceDetails = new InvoiceDetails
                        {
                            InvoiceNumber = rdr["InvoiceNumber"].ToString(),
                            CreatedAt = rdr["CreatedAt"].ToString(),
                            OrderNumber = Convert.ToInt32(rdr["OrderNumber"]),
                            OrderType = rdr["OrderType"].ToString(),
                            TableNumber = Convert.ToInt32(rdr["TableNumber"]),
                            CustomerDetails = rdr["CustomerDetails"].ToString(),
                            PaymentMethod = rdr["PaymentMethod"].ToString(),
                            SubTotal = Convert.ToDecimal(rdr["NetValue"]) + Convert.ToDecimal(rdr["TotalDiscount"]),
                            DiscountRate = Convert.ToDecimal(rdr["DiscountRate"]),
                            TotalTax = Convert.ToDecimal(rdr["TotalTax"]),
                            Tip = Convert.ToDecimal(rdr["Tip"])
                        };

                    }
                }
            }
            return invoiceDetails;
        }

        /// <summary>
        /// Adds the paid marker and collapses the discount and tip inputs, so a paid order can't be
        /// edited.
        /// </summary>
        private void ApplyPaid()
        {
            Paid paid = new Paid();
            StackPaid.Children.Add(paid);

            txtDiscount.Width = 0;
            txtTip.Width = 0;
            txtDiscount.Height = 0;
            txtDiscount.Width = 0;

            txtDiscount.Visibility = Visibility.Collapsed;
            txtTip.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Discounts
        private void txtDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus to the tip box raises txtDiscount_LostFocus, which also recalculates;
            // Handled stops Enter from reaching other handlers.
            if (e.Key == Key.Return)
            {
                txtTip.Focus();
                CalculateDiscounts();
                e.Handled = true;
            }
        }

        private void txtDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is reset to "0.00" so the later Convert.ToDecimal in UpdateOrdersDB
            // has a number to parse.
            if (String.IsNullOrEmpty(txtDiscount.Text))
                txtDiscount.Text = "0.00";

            CalculateDiscounts();
        }

        private void CalculateDiscounts()
        {
            try
            {
                // Unparsable text or rates outside 0 to 100 leave every displayed figure
                // unchanged.
                if (decimal.TryParse(txtDiscount.Text, out decimal discountRate) && discountRate >= 0 && discountRate <= 100)
                {
                    // Example: GrandTotal 200 and rate 10 give a discount of 20 and a pre-tax
                    // total of 180; tax then comes from HelperClass for this invoice and rate.
                    decimal discountAmount = GrandTotal * (discountRate / 100);
                    decimal totalExcludeTax = GrandTotal - discountAmount;
                    decimal tax = HelperClass.CalculateTotalTax(InvoiceId, discountRate);
                    decimal totalIncludeTax = totalExcludeTax + tax;


                    Discount.Text = String.Format("{0:0.00}", discountAmount);
                    DiscountedSubtotal.Text = String.Format("{0:0.00}", totalExcludeTax);
                    Tax.Text = String.Format("{0:0.00}", tax);
                    // The tip is not added to this total.
                    Total.Text = String.Format("{0} {1:0.00}", MainWindow.currency, totalIncludeTax);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Tip
        private void txtTip_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddTip(txtTip.Text);
                e.Handled = true;
            }
        }

        private void txtTip_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtTip.Text))
                txtTip.Text = "0.00";
            AddTip(txtTip.Text);
        }

        private void AddTip(string tip)
        {
            try
            {
                // Reads the text box directly; unparsable or negative input leaves the shown tip
                // unchanged.
                if (decimal.TryParse(txtTip.Text, out decimal orderTip) && orderTip >= 0)
                {
                    Tip.Text = String.Format("{0:0.00}", orderTip);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Numerical Validation
        /// <summary>
        /// Checks the text as it would be after the keystroke: the selected text is removed and the
        /// typed text inserted at the caret.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Requires at least one leading digit and at most two decimals: "12.5" and "12." pass,
            // while ".5" and "12.345" are rejected.
            Regex regex = new Regex(@"^\d+(\.\d{0,2})?$");
            var textBox = (TextBox)sender;
            var newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                      .Insert(textBox.SelectionStart, e.Text);
            e.Handled = !regex.IsMatch(newText);
        }
        #endregion

        #region Header Actions
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The pattern check runs only on typed text, so blocking the paste and cut shortcuts keeps
        /// clipboard text from skipping it.
        /// </summary>
        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Block Ctrl+C, Ctrl+V, Ctrl+X, Spaces and the Insert/Delete clipboard shortcuts
            if ((Keyboard.Modifiers == ModifierKeys.Control &&
                (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X)) || // Block Ctrl+C, Ctrl+V, Ctrl+X
                (e.Key == Key.Space) ||
                (e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Shift) || // Block Shift+Insert (Paste)
                (e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Control) || // Block Ctrl+Insert (Copy)
                (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)) // Block Shift+Delete (Cut)
            {
                e.Handled = true; // Prevent the action
            }
        }
        #endregion

        /// <summary>
        /// Selecting everything on focus lets the next keystroke replace the old value, and the
        /// validator checks the text with that selection removed.
        /// </summary>
        private void txtTip_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        // Row shown in the items grid
        private class OrderItems
        {
            public int OrderId { get; set; }
            public string Item { get; set; }
            public int Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal UnitTax { get; set; }
            public string Note { get; set; }
            /// <summary>
            /// Line total is computed on each read and never stored, e.g. 3 × 4.50 = 13.50; tax is
            /// not included.
            /// </summary>
            public decimal Total
            {
                get { return UnitPrice * Quantity; }
            }

        }
    }


}
