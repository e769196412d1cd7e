/*
 * Lists unpaid "Pay Later" orders from a SQLite database in two grids, one for delivery and one
 * for dine-in, and shows the selected order's items and totals. From there the user can pay an
 * order, cancel it with optional restocking, or move a dine-in order back to the POS screen.
 * Selecting an order calls AddMenuItems, which fills a per-type item list; the cancel, restock and
 * print paths read that list later. The cancel and transfer buttons only set _action and open a
 * shared dialog, and Yes_Click does the work based on _action, so a button must run before the
 * dialog is confirmed. Order state shared with the POS screen lives in static fields of
 * POSControl: the transfer path sets them and ResetProperties clears them. The events tell the
 * hosting window about changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Resources;
using RestaurantPOS.Converters;

namespace RestaurantPOS
{
    public partial class PayLaterControl : UserControl
    {
        /// <summary>
        /// Holds the pending dialog command: "TransferToPOS", "CancelDineInOrder" or
        /// "CancelDeliveryOrder". Yes_Click runs the matching case and then empties it.
        /// RestockControl_SelectionChanged also reads it to choose which order's item list to
        /// compare against.
        /// </summary>
        private string _action { get; set; }
        private int orderNumber;
        private int dineInOrderNumber;
        private int deliveryOrderNumber;
        /// <summary>
        /// Database Id of the order selected in each grid. Pay, cancel, restock and invoice lookups
        /// use these values, and a grid reload does not reset them, so they keep the last
        /// selection.
        /// </summary>
        private int DeliveryId;
        private int DineInID;
        /// <summary>
        /// Discount of the order being shown. Each table load overwrites it row by row, so after a
        /// load it holds the last row's TotalDiscount. The selection handlers set it to the chosen
        /// order's discount before calling AddMenuItems, which subtracts it from the subtotal.
        /// </summary>
        private decimal discount = 0.00m;
        /// <summary>
        /// Rebuilt on every restock selection change. It starts at zero and is lowered by the line
        /// total of each item left unchecked, so it is zero or negative. For example, an unchecked
        /// line of 2 × 3.50 gives -7.00.
        /// </summary>
        private decimal netValue;
        /// <summary>
        /// Static, so every instance shares the same value. CompleteOrder prints the delivery
        /// receipt only while it is true.
        /// </summary>
        public static bool PrintInv = true;   // 👈 default preference (in-memory)

        public event EventHandler ItemChanged;
        public event EventHandler DineInChanged;
        public event EventHandler GoToPOSRequested;

        /// <summary>
        /// After a dine-in selection, holds exactly that one order. The transfer path checks that
        /// it is not empty before handing the order to the POS.
        /// </summary>
        public List<PayLaterOrders> dineIn_selectedOrder = new List<PayLaterOrders>();
        List<OrderItem> dineInItems = new List<OrderItem>();
        /// <summary>
        /// Copy of the dine-in item rows taken right after a selection. It is rebuilt from the
        /// grid's ItemsSource every time.
        /// </summary>
        public List<OrderItem> dineInTransferItems = new List<OrderItem>();
        /// <summary>
        /// Items checked in the restock control. ProcessRestockingSelectedItems adds their
        /// quantities back to stock and then empties the list.
        /// </summary>
        private List<CheckBoxItem> restockMenuItem = new List<CheckBoxItem>();
        /// <summary>
        /// Rows read by the latest AddMenuItems call. The delivery and dine-in lists are built as
        /// new objects from these rows, so the next load does not change them.
        /// </summary>
        private List<OrderItem> payLaterItems = new List<OrderItem>();
        private List<OrderItem> dineInSelectedItems = new List<OrderItem>();
        private List<OrderItem> deliverySelectedItems = new List<OrderItem>();
        public event Action UpdateTablesControl;
        /// <summary>
        /// Checklist built by RestockComboBox for the cancel dialog. It is null until the first
        /// cancel with items, and each later cancel replaces it with a new control.
        /// </summary>
        private RestockControl restockControl = null;

        public PayLaterControl()
        {
            // InitializeComponent must run first so the grids and search boxes read by
            // InitializeTables exist.
            InitializeComponent();
            InitializeTables();
        }

        private void InitializeTables()
        {
            InitializeDeliveryTable();
            InitializeDineInTable();
            // Runs after both grids are filled, so the rebound price columns pick up the currency
            // converter right away.
            ApplyCurrency();
        }

        /// <summary>
        /// Public so the price columns can be rebound again. Each call builds a new converter from
        /// the Currency setting as it is at that moment.
        /// </summary>
        public void ApplyCurrency()
        {
            var converter = new CurrencyCodeConverter
            {
                CurrencyCode = Properties.Settings.Default.Currency
            };

            // Apply to all grids
            ApplyCurrencyConverterToGrid(DeliveryGrid, converter);
            ApplyCurrencyConverterToGrid(DeliveryItemsGrid, converter);
            ApplyCurrencyConverterToGrid(DineInGrid, converter);
            ApplyCurrencyConverterToGrid(DineInItemsGrid, converter);
        }

        private void ApplyCurrencyConverterToGrid(DataGrid grid, System.Windows.Data.IValueConverter converter)
        {
            // Only text columns are considered, so template or other column types keep their
            // bindings. A column qualifies when its header contains any of the three localized
            // price labels, compared case-insensitively.
            foreach (var column in grid.Columns.OfType<DataGridTextColumn>())
            {
                // Apply only to price columns
                if (column.Header is string header &&
                    (header.IndexOf(Strings.StrPrice, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     header.IndexOf(Strings.StrUnitPrice, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     header.IndexOf(Strings.StrTotalAmount, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // WPF does not allow changing a Binding once it is in use, so a new Binding is
                    // built that copies the old settings and swaps in the converter.
                    if (column.Binding is System.Windows.Data.Binding b)
                    {
                        var newBinding = new System.Windows.Data.Binding
                        {
                            Path = b.Path,
                            Converter = converter,
                            ConverterParameter = b.ConverterParameter,
                            ConverterCulture = b.ConverterCulture,
                            StringFormat = b.StringFormat,
                            Mode = b.Mode,
                            UpdateSourceTrigger = b.UpdateSourceTrigger,
                            ValidatesOnDataErrors = b.ValidatesOnDataErrors,
                            ValidatesOnExceptions = b.ValidatesOnExceptions,
                            NotifyOnValidationError = b.NotifyOnValidationError
                        };
                        column.Binding = newBinding;
                    }
                }
            }

            // Refresh so new bindings apply
            grid.Items.Refresh();
        }

        /// <summary>
        /// Public entry point used, for example, by the receipt window handler to reload the
        /// dine-in list. The optional argument is a complete SQL query, not a table name.
        /// </summary>
        public void TriggerInitializeDineInTable(string table = "")
        {
            InitializeDineInTable(table);
        }

        /// <summary>
        /// Loads dine-in Pay Later orders into DineInGrid, empties the items grid and zeroes the
        /// totals. When table is not empty it replaces the whole query, including the search
        /// filter. Any error shows the same search-input message.
        /// </summary>
        private void InitializeDineInTable(string table = "")
        {
            try
            {
                string connectionString = MainWindow.DatabaseFile;
                List<PayLaterOrders> orders = new List<PayLaterOrders>();
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + connectionString + ";Version=3;"))
                {
                    connection.Open();

                    SQLiteCommand command = connection.CreateCommand();
                    // The _En columns are compared with fixed English values, while Status is
                    // compared with the localized cancelled string. Cancelled orders therefore
                    // never appear here.
                    string query = $"SELECT * FROM Orders WHERE Status != '{Strings.StrCancelled}' AND OrderType_En = 'Dine-in' AND PaymentMethod_En = 'Pay Later' ORDER BY OrderNumber;";
                    command.CommandText = query;

                    // The search text matches either an exact order number or an invoice number
                    // containing it. For example, "12" finds order 12 and any invoice whose number
                    // contains "12".
                    if (!string.IsNullOrEmpty(txtSearchDineIn.Text))
                    {
                        // The filter is spliced in just before the only "ORDER BY" in the base
                        // query, so the sort stays at the end.
                        query = query.Replace("ORDER BY", "AND (OrderNumber = @orderNumber OR InvoiceNumber LIKE @invoiceSearch) ORDER BY");
                        command.Parameters.AddWithValue("@orderNumber", txtSearchDineIn.Text);
                        command.Parameters.AddWithValue("@invoiceSearch", "%" + txtSearchDineIn.Text + "%");
                    }
                    if (table != "")
                    {
                        query = table;
                    }

                    // Set again because the query string may have been rebuilt after the first
                    // assignment.
                    command.CommandText = query;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Overwritten on every row, so after the loop the field holds the last
                            // order's discount until a selection sets it.
                            discount = Convert.ToDecimal(reader["TotalDiscount"]);
                            // The total shown in the grid is NetValue plus TotalTax; for example,
                            // 40.00 and 4.00 give 44.00. A null TableNumber or CustomerCount
                            // becomes 0, while the other numeric columns are converted directly.
                            orders.Add(new PayLaterOrders
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                InvoiceNumber = reader["InvoiceNumber"].ToString(),
                                OrderNumber = Convert.ToInt32(reader["OrderNumber"]),
                                OrderType = reader["OrderType"].ToString(),
                                TableNumber = reader["TableNumber"] == DBNull.Value ? 0 : Convert.ToInt32(reader["TableNumber"]),
                                TotalCustomers = reader["CustomerCount"] == DBNull.Value ? 0 : Convert.ToInt32(reader["CustomerCount"]),
                                Status = reader["Status"].ToString(),
                                TotalAmount = Convert.ToDecimal(reader["NetValue"]) + Convert.ToDecimal(reader["TotalTax"]),
                                Tax = Convert.ToDecimal(reader["TotalTax"]),
                                DiscountRate = Convert.ToDecimal(reader["DiscountRate"]),
                                TotalDiscount = Convert.ToDecimal(reader["TotalDiscount"]),
                                Tip = Convert.ToDecimal(reader["Tip"]),
                                PaymentMethod = reader["PaymentMethod"].ToString(),
                                PaymentStatus = reader["PaymentStatus"].ToString(),
                                CustomerDetails = reader["CustomerDetails"].ToString(),
                                CreatedAt = reader["CreatedAt"].ToString(),
                            });
                        }
                    }
                }
                // The items grid is cleared because the old selection no longer matches the
                // reloaded rows. ResetOrder then zeroes the dine-in total boxes.
                DineInItemsGrid.ItemsSource = null;
                DineInGrid.ItemsSource = null;
                DineInGrid.ItemsSource = orders;
                ResetOrder("Dine-in");

            }
            catch (Exception)
            {
                POSMessageBoxOK.Show("Please check search inputs.");
            }
        }

        /// <summary>
        /// Enter in the table box with empty text reloads the normal list. Text that does not parse
        /// as an integer is rejected. Otherwise a full query for that table is built; for example,
        /// 7 adds "TableNumber = 7", and the dine-in search filter is not applied.
        /// </summary>
        private void txtSearchTable_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(txtSearchTable.Text))
                {
                    InitializeDineInTable();
                    return;
                }
                else
                {
                    if (!int.TryParse(txtSearchTable.Text, out int tableNumber))
                    {
                        POSMessageBoxOK.Show("Please check search inputs.");
                        return;
                    }
                    string tableQuery = $"SELECT * FROM Orders WHERE Status != '{Strings.StrCancelled}' AND OrderType_En = 'Dine-in' AND PaymentMethod_En = 'Pay Later' AND TableNumber = " + tableNumber + " ORDER BY OrderNumber;";
                    InitializeDineInTable(tableQuery);
                }
            }
        }

        /// <summary>
        /// Fills the detail and total boxes from the chosen row, then loads its items. When the
        /// grid is reloaded and the selection becomes null, nothing here runs, so the previous ids
        /// and numbers remain.
        /// </summary>
        private void DataGridDineIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DineInGrid.SelectedItem is PayLaterOrders item)
            {
                txtDineInDetails.Text = string.IsNullOrEmpty(item.CustomerDetails) ? Strings.StrNotRecorded : item.CustomerDetails;
                orderNumber = item.OrderNumber;
                DineInID = item.Id;
                txtDineInSubtotal.Text = "";
                txtDineInDiscount.Text = $"{MainWindow.currency} {item.TotalDiscount:0.00}";
                txtDineInTax.Text = $"{MainWindow.currency} {item.Tax:0.00}";
                txtDineInTip.Text = $"{MainWindow.currency} {item.Tip:0.00}";
                txtDineInTotal.Text = $"{MainWindow.currency} {item.TotalAmount:0.00}";
                dineInOrderNumber = item.OrderNumber;
                // Must be set before AddMenuItems, because that method subtracts this field to get
                // the discounted subtotal.
                discount = item.TotalDiscount;
                AddMenuItems(item.Id, "DineIn");
                dineInTransferItems.Clear();
                // Reads the ItemsSource that AddMenuItems has just bound, which is the dine-in
                // item list. This is why the copy must come after that call.
                dineInTransferItems = DineInItemsGrid.ItemsSource.Cast<OrderItem>().ToList();
                dineIn_selectedOrder.Clear();
                dineIn_selectedOrder.Add(item);
            }
        }

        /// <summary>
        /// Public reload that keeps whatever text is in the dine-in search box.
        /// </summary>
        public void RefreshDineInTable()
        {
            InitializeDineInTable();
        }

        /// <summary>
        /// Only prepares the dialog: the message, the restock checklist for the selected order's
        /// items, and the action name. The cancel itself runs in Yes_Click. It does nothing when
        /// the order has no items.
        /// </summary>
        private void CancelDineInOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!DineInItemsGrid.HasItems) return;

                // Underscores in the localized warning become line breaks. The order number is
                // padded to four digits, so 7 shows as "0007".
                txtMessage.Text = Strings.MsgWarningCancelOrder.Replace('_', '\n') + " " + dineInOrderNumber.ToString("D4") + Strings.StrQuestionMark;
                if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                RestockComboBox(dineInSelectedItems);
                _action = "CancelDineInOrder";
                MainDialogHost.IsOpen = true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refuses while the POS already holds a moved dine-in order, putting that order's padded
        /// number in place of the "_" placeholder. Clearing contentGrid removes any restock
        /// checklist left in the shared dialog.
        /// </summary>
        private void btnTransferToPOS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!DineInItemsGrid.HasItems) return;

                if (POSControl.isDineInOrderActive)
                {
                    POSMessageBoxOK.Show($"{Strings.StrPleaseFinalizeFirst.Replace("_", POSControl.dineIn_OrderNo.ToString("D4"))}");
                    return;
                }
                txtMessage.Text = Strings.MsgTransferOrderToPOS.Replace("_", dineInOrderNumber.ToString("D4"));
                if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                contentGrid.Children.Clear();
                _action = "TransferToPOS";
                MainDialogHost.IsOpen = true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns every item of the selected dine-in order to stock and reopens the order for the
        /// POS. Changing OrderType_En to 'Temp Dine-in' takes the order out of this control's
        /// dine-in query. Stock and order updates are committed together, and on failure they are
        /// rolled back and the list is not reloaded.
        /// </summary>
        private void RestockDineIn()
        {
            dineInItems.Clear();
            // Convert Collection to list
            foreach(var item in DineInItemsGrid.Items)
            {
                if(item is OrderItem selItem)
                {
                    dineInItems.Add(selItem);
                }
            }
            string connectionString = MainWindow.DatabaseFile;

            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {   // Return Stocks one by one
                        // Each line adds its own quantity back. For example, 2 of MenuItemId 5
                        // raises Stock on row 5 by 2, and two lines of the same item add twice.
                        foreach (var item in dineInItems)
                        {
                            using (SQLiteCommand updateStockCmd = new SQLiteCommand(
                                "UPDATE MenuItems SET Stock = Stock + @AddStock WHERE Id = @Id",connection))
                            {
                                updateStockCmd.Parameters.AddWithValue("@AddStock", item.Quantity);
                                updateStockCmd.Parameters.AddWithValue("@Id", item.MenuItemId);
                                updateStockCmd.ExecuteNonQuery();
                            }
                        }
                        // Marks the table free and sets the localized incomplete status for the
                        // order with DineInID.
                        using (SQLiteCommand updateCmd = new SQLiteCommand("UPDATE Orders SET TableAvailability = 'Yes', Status = @status, OrderType_En = 'Temp Dine-in' WHERE Id = @Id", connection))
                        {
                            updateCmd.Parameters.AddWithValue("@Id", DineInID);
                            updateCmd.Parameters.AddWithValue("@status", Strings.StrIncomplete);
                            updateCmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        // Refresh DineInTables
                        InitializeDineInTable();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback(); // Optional: rollback changes to avoid partial updates
                        POSMessageBoxOK.Show($"{Strings.MsgTransactionRolledBackDueError}: {ex.Message}");
                    }
                }

                connection.Close();
            }
        }
        

        
        /// <summary>
        /// Payment for a dine-in order happens in ReceiptWindow, which is opened without blocking.
        /// The list is refreshed through its ItemChanged event, and finalising the order raises
        /// UpdateTablesControl through UpdateTables.
        /// </summary>
        private void PayNowDinIn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!DineInItemsGrid.HasItems)
                    return;

                ReceiptWindow receiptwindow = new ReceiptWindow(DineInID, null);
                receiptwindow.ItemChanged += (s, r) =>
                {
                    TriggerInitializeDineInTable();
                };
                receiptwindow.OrderFinalized += UpdateTables;
                receiptwindow.Show();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Raises UpdateTablesControl only when something has subscribed.
        /// </summary>
        public void UpdateTables()
        {
            UpdateTablesControl?.Invoke();
        }

        /// <summary>
        /// Loads delivery Pay Later orders, sorted by invoice number. Search text is matched as a
        /// substring of either the invoice number or the customer details, using the same parameter
        /// twice. TableNumber, CustomerCount and DiscountRate are not read for delivery rows.
        /// </summary>
        private void InitializeDeliveryTable()
        {
            try
            {
                List<PayLaterOrders> orders = new List<PayLaterOrders>();
                string connectionString = MainWindow.DatabaseFile;

                using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
                {
                    connection.Open();

                    SQLiteCommand command = connection.CreateCommand();
                    string query = $"SELECT * FROM Orders WHERE Status != '{Strings.StrCancelled}' AND OrderType_En = 'Delivery' AND PaymentMethod_En = 'Pay Later' ORDER BY InvoiceNumber;";
                    command.CommandText = query;
                    if (!string.IsNullOrEmpty(txtSearchDelivery.Text))
                    {
                        query = query.Replace("ORDER BY", "AND (InvoiceNumber LIKE @search OR CustomerDetails LIKE @search) ORDER BY");
                        command.Parameters.AddWithValue("@search", "%" + txtSearchDelivery.Text + "%");
                    }
                    command.CommandText = query;
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // As in the dine-in load, the field ends up holding the last row's
                            // discount.
                            discount = Convert.ToDecimal(reader["TotalDiscount"]);
                            orders.Add(new PayLaterOrders
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                InvoiceNumber = reader["InvoiceNumber"].ToString(),
                                OrderNumber = Convert.ToInt32(reader["OrderNumber"]),
                                OrderType = reader["OrderType"].ToString(),
                                Status = reader["Status"].ToString(),
                                TotalAmount = Convert.ToDecimal(reader["NetValue"]) + Convert.ToDecimal(reader["TotalTax"]),
                                Tax = Convert.ToDecimal(reader["TotalTax"]),
                                TotalDiscount = Convert.ToDecimal(reader["TotalDiscount"]),
                                Tip = Convert.ToDecimal(reader["Tip"]),
                                PaymentMethod = reader["PaymentMethod"].ToString(),
                                PaymentStatus = reader["PaymentStatus"].ToString(),
                                CustomerDetails = reader["CustomerDetails"].ToString(),
                                CreatedAt = reader["CreatedAt"].ToString(),
                            });
                        }
                    }
                }
                // Clears the items grid and zeroes the delivery totals, since the old selection no
                // longer matches the reloaded rows.
                DeliveryItemsGrid.ItemsSource = null;
                DeliveryGrid.ItemsSource = null;
                DeliveryGrid.ItemsSource = orders;
                ResetOrder("Delivery");

            }
            catch (Exception ex) { POSMessageBoxOK.Show(ex.Message); }
        }

        /// <summary>
        /// Same steps as the dine-in selection, but no transfer copy is taken. The discount is set
        /// before AddMenuItems so the discounted subtotal uses this order's value.
        /// </summary>
        private void DataGridDeliverty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeliveryGrid.SelectedItem is PayLaterOrders item)
            {
                txtDetails.Text = string.IsNullOrEmpty(item.CustomerDetails) ? Strings.StrNotRecorded : item.CustomerDetails;
                orderNumber = item.OrderNumber;
                DeliveryId = item.Id;
                txtSubtotal.Text = "";
                txtDiscount.Text = $"{MainWindow.currency} {item.TotalDiscount:0.00}";
                txtTax.Text =      $"{MainWindow.currency} {item.Tax:0.00}";
                txtTip.Text =      $"{MainWindow.currency} {item.Tip:0.00}";
                txtTotal.Text =    $"{MainWindow.currency} {item.TotalAmount:0.00}";
                discount = item.TotalDiscount;
                AddMenuItems(item.Id, "Delivery");
                deliveryOrderNumber = item.OrderNumber;
            }
        }

        /// <summary>
        /// Opens the invoice preview as a modal dialog. Only when it returns true does the code
        /// print, mark the order completed and paid, clear the shared POS state, and reload.
        /// Printing comes first because it reads DeliveryItemsGrid and POSControl.OrderNo, which
        /// the reload and ResetProperties later clear.
        /// </summary>
        private void PayNowDelivery_Click(object sender, RoutedEventArgs e)
        {
            if (!DeliveryItemsGrid.HasItems)
                return;
            try
            {
                // The text passed on is the total box as shown, currency prefix included, which
                // the selection handler set.
                string total = string.Format("{0:0.00}", txtTotal.Text);

                // Load the preview of the invoice
                PreviewInvoice previewInvoiceWindow = new PreviewInvoice("Pay Now", total, deliveryOrderNumber);
                var dialogResult = previewInvoiceWindow.ShowDialog();
                // Proceed with the payment once the preview invoice is closed
                if (dialogResult == true)
                {
                    CompleteOrder(POSControl.PaymentMethod, POSControl.PaymentMethod_En);
                    // Payment method values are read from POSControl's static fields at this
                    // point. IsCounted is set to 1 for the paid order.
                    UpdateOrdersDB(Strings.StrCompleted, POSControl.PaymentMethod, POSControl.PaymentMethod_En, Strings.StrPaid, 1, DeliveryId);
                    ResetProperties();
                    InitializeDeliveryTable();
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the dine-in cancel, using the delivery item list. Each period in the
        /// localized warning is followed by a line break before the padded order number.
        /// </summary>
        private void CancelDeliveryOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!DeliveryItemsGrid.HasItems) return;

                txtMessage.Text = $"{Strings.StrWarningReturnItems.Replace(".", ".\n")} {deliveryOrderNumber.ToString("D4")}{Strings.StrQuestionMark}";
                if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                RestockComboBox(deliverySelectedItems);
                _action = "CancelDeliveryOrder";
                MainDialogHost.IsOpen = true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each text change reloads only the grid that belongs to the box that changed. The
        /// table-number box is handled on Enter instead.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == txtSearchDineIn)
            {
                InitializeDineInTable();
            }
            else if (sender == txtSearchDelivery)
            {
                InitializeDeliveryTable();
            }
        }

        /// <summary>
        /// All three search boxes are cleared before the reload, so the clicked grid is rebuilt
        /// without any filter.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Clear the search box first
            txtSearchTable.Text = "";
            txtSearchDineIn.Text = "";
            txtSearchDelivery.Text = "";
            // Refresh tables
            if (sender == btnRefreshDineIn)
            {
                // Clear DineIn details
                txtDineInDetails.Text = "";
                InitializeDineInTable();
            }
            else if (sender == btnRefreshDelivery)
            {
                // Clear delivery details
                txtDetails.Text = "";
                InitializeDeliveryTable();
            }
        }


        /// <summary>
        /// Zeroes the six total boxes of one tab without a currency prefix. Any value other than
        /// "Delivery" resets the dine-in tab.
        /// </summary>
        private void ResetOrder(string OrderType)
        {   // txt values for Delivery tabItem
            if (OrderType == "Delivery")
            {
                txtSubtotal.Text = "0.00";
                txtDiscount.Text = "0.00";
                txtDiscountedSubtotal.Text = "0.00";
                txtTax.Text = "0.00";
                txtTotal.Text = "0.00";
                txtTip.Text = "0.00";
            }
            else
            {   // txt values for DineIn tabItem
                txtDineInSubtotal.Text = "0.00";
                txtDineInDiscount.Text = "0.00";
                txtDineInDiscountedSubtotal.Text = "0.00";
                txtDineInTax.Text = "0.00";
                txtDineInTotal.Text = "0.00";
                txtDineInTip.Text = "0.00";
            }
        }

        /// <summary>
        /// Builds invoice header data for the order with DeliveryId. If no row matches, an empty
        /// InvoiceDetails is returned.
        /// </summary>
        private InvoiceDetails selectedInvoice()
        {
            string connectionString = MainWindow.DatabaseFile;

            InvoiceDetails invoice = new InvoiceDetails();

            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                string query = string.Format("SELECT * from Orders WHERE Id = {0}", DeliveryId);

                command.CommandText = query;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        invoice = new InvoiceDetails
                        {
                            InvoiceNumber = reader["InvoiceNumber"].ToString(),
                            CreatedAt = reader["CreatedAt"].ToString(),
                            OrderNumber = Convert.ToInt32(reader["OrderNumber"]),
                            OrderType = reader["OrderType"].ToString(),
                            TableNumber = Convert.ToInt32(reader["TableNumber"]),
                            CustomerDetails = reader["CustomerDetails"].ToString(),
                            PaymentMethod = reader["PaymentMethod"].ToString(),
                            // To get the SubTotal, we add back the discount to the NetValue
                            SubTotal = Convert.ToDecimal(reader["NetValue"]) + Convert.ToDecimal(reader["TotalDiscount"]),
                            DiscountRate = Convert.ToDecimal(reader["DiscountRate"]),
                            TotalTax = Convert.ToDecimal(reader["TotalTax"]),
                            Tip = Convert.ToDecimal(reader["Tip"])
                        };
                    }
                }
            }
            return invoice;
        }

        /// <summary>
        /// Printing is the only step here, and it is skipped when PrintInv is false. The database
        /// update happens afterwards in UpdateOrdersDB.
        /// </summary>
        private void CompleteOrder(string paymentMethod, string paymentMethod_En)
        {
            // Print Invoice
            if (PrintInv == true)
            {
                PrintReceipt(POSControl.OrderNo.ToString());
            }
        }

        /// <summary>
        /// Item lines come from whatever DeliveryItemsGrid currently shows, and the header comes
        /// from selectedInvoice. The print window has TriggerWindowLoaded called on it instead of
        /// being shown.
        /// </summary>
        private void PrintReceipt(string invoiceNumber)
        {
            List<InvoiceItems> items = new List<InvoiceItems>();
            if(DeliveryItemsGrid.Items.Count>0)
            {
                foreach(var item in DeliveryItemsGrid.Items)
                {
                    if (item is OrderItem selItem)
                    {
                        items.Add(new InvoiceItems
                        {
                            ItemName = selItem.Name,
                            Quantity = selItem.Quantity,
                            UnitPrice = selItem.UnitPrice,
                            UnitTax = selItem.UnitTax,
                            ItemNotes = selItem.Note
                        });
                    }
                }
            }
            PrintInvoice printWindow = new PrintInvoice(selectedInvoice(), items);
            printWindow.TriggerWindowLoaded();
        }

        /// <summary>
        /// Builds a new checklist for each cancel. An empty or null list leaves the dialog with no
        /// checklist and restockMenuItem empty, so nothing is restocked.
        /// </summary>
        private void RestockComboBox(List<OrderItem> orderItems)
        {
            // A dialog answered No leaves its list and choice behind: start from this order's items only
            contentGrid.Children.Clear();
            restockMenuItem.Clear();
            if (orderItems == null || !orderItems.Any())
            {
                return;
            }

            // Initialize and configure the RestockControl
            restockControl = new RestockControl
            {
                ItemsSource = orderItems,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top
            };

            // Subscribe to the SelectionChanged event
            restockControl.SelectionChanged += RestockControl_SelectionChanged;

            // Add the control to the UI
            contentGrid.Children.Add(restockControl);
        }

        /// <summary>
        /// Rebuilds the restock list from the full current selection every time. Items count as
        /// selected by MenuItemId, so lines sharing an id count together. For example, with lines A
        /// (2 × 3.50) and B (1 × 10.00) and only B checked, netValue becomes -7.00.
        /// </summary>
        private void RestockControl_SelectionChanged(object sender, List<OrderItem> selectedItems)
        {
            restockMenuItem.Clear();
            netValue = 0;
            foreach(var item in selectedItems)
            {
                restockMenuItem.Add(new CheckBoxItem { MenuItemId = item.MenuItemId, Quantity = item.Quantity, UnitPrice = item.UnitPrice });
            }

            List<OrderItem> itemsNotSelected = new List<OrderItem>();
            if(_action == "CancelDeliveryOrder")
            {
                itemsNotSelected = deliverySelectedItems
                .Where(item => !selectedItems.Any(sel => sel.MenuItemId == item.MenuItemId))
                .ToList();
            }
            if(_action == "CancelDineInOrder")
            {
                itemsNotSelected = dineInSelectedItems
                .Where(item => !selectedItems.Any(sel => sel.MenuItemId == item.MenuItemId))
                .ToList();
            }

            foreach (var item in itemsNotSelected)
            {
                netValue -= (item.Quantity * item.UnitPrice);
            }
        }

        /// <summary>
        /// Adds each checked item's quantity back to stock in one transaction. The list is emptied
        /// afterwards whether the commit succeeded or failed. An error is shown here and does not
        /// stop the caller from going on to cancel the order.
        /// </summary>
        private void ProcessRestockingSelectedItems()
        { 
            
            if (restockMenuItem != null && restockMenuItem.Count > 0)
            {
                string connectionString = MainWindow.DatabaseFile;

                using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (var item in restockMenuItem)
                            {
                                using (SQLiteCommand updateStockCmd = new SQLiteCommand(
                                    "UPDATE MenuItems SET Stock = Stock + @AddStock WHERE Id = @Id", connection))
                                {
                                    updateStockCmd.Parameters.AddWithValue("@AddStock", item.Quantity);
                                    updateStockCmd.Parameters.AddWithValue("@Id", item.MenuItemId);
                                    updateStockCmd.ExecuteNonQuery();
                                }
                            }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback(); // Optional: rollback changes to avoid partial updates
                            POSMessageBoxOK.Show("Transaction rolled back due to error: " + ex.Message);
                        }
                    }
                    connection.Close();
                }
            }
            restockMenuItem.Clear();
        }

        /// <summary>
        /// Marks the order cancelled, frees its table and sets IsCounted to 0 on the order and on
        /// its items, all in one transaction. A cancelled status keeps the order out of both lists.
        /// The snackbar appears only when no exception was thrown.
        /// </summary>
        private void CancelOrder(int id)
        {
            try
            {
                string connectionString = MainWindow.DatabaseFile;

                using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        SQLiteCommand command = connection.CreateCommand();
                        command.Transaction = transaction;

                        // Update Orders table
                        command.CommandText = "UPDATE Orders SET TableAvailability = 'Yes', Status = @status, IsCounted = 0 WHERE Id = @id";
                        command.Parameters.AddWithValue("@status", Strings.StrCancelled);
                        command.Parameters.AddWithValue("@id", id);
                        command.ExecuteNonQuery();

                        // Clear parameters before next command
                        command.Parameters.Clear();

                        // Update OrderItems table
                        command.CommandText = "UPDATE OrderItems SET IsCounted = 0 WHERE OrderId = @orderId";
                        command.Parameters.AddWithValue("@orderId", id);
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    connection.Close();
                }
                MainSnackbar.MessageQueue.Enqueue(Strings.MsgOrderHasBeenCancelled);
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        // Update Orders table (status, payment status, and payment method fields)
        private void UpdateOrdersDB(string status, string paymentMethod, string paymentMethod_En, string paymentStatus, int isCounted, int id)
        {
            // Sets the final status and payment fields on one order and frees its table.
            string connectionString = MainWindow.DatabaseFile;

            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // NetValue is recomputed from the stored columns; for example, a TotalAmount of
                // 50.00 and a TotalDiscount of 5.00 give 45.00.
                command.CommandText = "UPDATE Orders SET TableAvailability = 'Yes', NetValue = TotalAmount - TotalDiscount, Status = @status, PaymentMethod = @paymentMethod, PaymentMethod_En = @paymentMethod_En, PaymentStatus = @paymentStatus, IsCounted = @isCounted WHERE Id = @id";
                command.Parameters.AddWithValue("@status", status);
                command.Parameters.AddWithValue("@paymentMethod", paymentMethod);
                command.Parameters.AddWithValue("@paymentMethod_En", paymentMethod_En);
                command.Parameters.AddWithValue("@paymentStatus", paymentStatus);
                command.Parameters.AddWithValue("@isCounted", isCounted);
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
            // Runs after the connection is closed. ItemChanged then lets the host refresh.
            HelperClass.RecordPayment(id);
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        // Dialog Box
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no pending action, for example on a second click, nothing happens and the
                // dialog stays as it is.
                if (string.IsNullOrEmpty(_action))
                {
                    return;
                }
                switch (_action)
                {
                    case "TransferToPOS": // Re-stock first, and clear stackpanel children to display the POSControl only
                        // Re-stock the DineIn items gridview
                        RestockDineIn();
                        // Marks the POS as holding this order, which blocks another transfer and
                        // stops ResetProperties from clearing it. DineInChanged and
                        // GoToPOSRequested are then raised in that order.
                        POSControl.isDineInOrderActive = true;
                        POSControl.dineIn_OrderNo = dineInOrderNumber;
                        // Give POSControl the Table Number
                        DineInChanged?.Invoke(this, EventArgs.Empty);
                        GoToPOSRequested?.Invoke(this, EventArgs.Empty);
                        // After transfering, set the selected PayLater Order to invoice ID. This will eventually update the same order after transfering it.
                        if (dineIn_selectedOrder == null || dineIn_selectedOrder.Count() < 1)
                        {
                            POSMessageBoxOK.Show("Order items is null or empty. Line 262 - PayLaterControl Class.");
                        }
                        // Gives the POS this order's database Id, so it updates the same order
                        // row.
                        POSControl.invoiceId = DineInID;
                        break;
                    case "CancelDineInOrder":
                        // Restock first
                        ProcessRestockingSelectedItems();// Restock the selected items
                                                         // Update the db Orders and OrderItems
                        CancelOrder(DineInID);
                        InitializeDineInTable();
                        dineInOrderNumber = 0;
                        ResetProperties();
                        ItemChanged?.Invoke(this, EventArgs.Empty);
                        break;
                    case "CancelDeliveryOrder":
                        ProcessRestockingSelectedItems();// Restock the selected items
                                                         // Update the db Orders and OrderItems
                        CancelOrder(DeliveryId);
                        InitializeDeliveryTable();
                        deliveryOrderNumber = 0;
                        ResetProperties();
                        ItemChanged?.Invoke(this, EventArgs.Empty);
                        break;
                    default:
                        break;
                }
                // Cleared so a repeated Yes cannot run the same action twice.
                _action = string.Empty;
                MainDialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts the prompt back in the delivery details box. The POS order fields are cleared only
        /// when no dine-in order is held by the POS.
        /// </summary>
        private void ResetProperties()
        {
            txtDetails.Text = Strings.MsgPleaseSelectItem;
            if (POSControl.isDineInOrderActive)
                return; // The POS still holds the order moved back to it: its state stays until it is finalised
            POSControl.isDineInOrderActive = false;
            // Clears the order number, invoice, customer and invoice id shared with the POS
            // screen.
            POSControl.dineIn_OrderNo = 0;
            POSControl.InvoiceNo = "0";
            POSControl.OrderNo = 0;
            POSControl.CustomerDetails = "";
            POSControl.invoiceId = 0;
        }

        /// <summary>
        /// Blocks typed input that contains anything other than a digit. For example, "7" is
        /// accepted and "-" or "a" is rejected.
        /// </summary>
        private void IntegersValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+");  // regex that matches anything other than digits
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Reads the order's item rows, computing each line total as UnitPrice × Quantity in SQL,
        /// with nulls read as 0. It sums the subtotal and binds the copy for the given tab. For
        /// example, 2 × 3.50 plus 1 × 10.00 gives 17.00, and with discount 2.00 the discounted
        /// subtotal is 15.00.
        /// </summary>
        private void AddMenuItems(int ordersId, string OrderType)
        {            
            payLaterItems.Clear();
            string connectionString = MainWindow.DatabaseFile;
            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={connectionString};Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // The order Id is an int taken from the selected grid row.
                string query = string.Format("SELECT *, UnitPrice * Quantity As Total FROM OrderItems WHERE OrderId = {0};", ordersId);
                command.CommandText = query;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int Qty = reader.IsDBNull(reader.GetOrdinal("Quantity")) ? 0 : reader.GetInt32(reader.GetOrdinal("Quantity"));
                        decimal UnitPrice = reader.IsDBNull(reader.GetOrdinal("UnitPrice")) ? 0.00m : reader.GetDecimal(reader.GetOrdinal("UnitPrice"));
                        decimal UnitTax = reader.IsDBNull(reader.GetOrdinal("UnitTax")) ? 0.00m : reader.GetDecimal(reader.GetOrdinal("UnitTax"));
                        decimal Total = reader.IsDBNull(reader.GetOrdinal("Total")) ? 0.00m : reader.GetDecimal(reader.GetOrdinal("Total"));

                        payLaterItems.Add(new OrderItem
                        {
                            MenuItemId = Convert.ToInt32(reader["MenuItemId"]),
                            Name = reader["MenuItemName"].ToString(),
                            Category = reader["MenuItemCategory"].ToString(),
                            UnitPrice = UnitPrice,
                            UnitTax = UnitTax,
                            Price = Total,
                            Quantity = Qty,
                            Note = reader["Note"].ToString(),
                        });
                    }
                }
            }
            decimal subTotal = 0.00m;
            foreach (var item in payLaterItems)
            {
                subTotal += item.Price;
            }
            decimal discountedSubtotal = subTotal - discount;
            // This method uses "DineIn", unlike the "Dine-in" used elsewhere. Any other value
            // still fills payLaterItems but binds nothing.
            if (OrderType == "Delivery")
            {
                deliverySelectedItems.Clear();
                // Built as new objects so that the next AddMenuItems call, which clears
                // payLaterItems, leaves this list unchanged.
                deliverySelectedItems = payLaterItems.Select(item => new OrderItem
                {
                    MenuItemId = item.MenuItemId,
                    Name = item.Name,
                    Category = item.Category,
                    UnitPrice = item.UnitPrice,
                    Price = item.Price,
                    UnitTax = item.UnitTax,
                    Quantity = item.Quantity,
                    Note = item.Note
                }).ToList();


                DeliveryItemsGrid.ItemsSource = null;
                DeliveryItemsGrid.ItemsSource = deliverySelectedItems;
                txtSubtotal.Text = MainWindow.currency + " " + subTotal.ToString("0.00");
                // The total box keeps the value set by the selection handler from the order row.
                txtDiscountedSubtotal.Text = MainWindow.currency + " " + discountedSubtotal.ToString("0.00");
                // Total is from the selectedItem (ordergrid)
            }
            else if (OrderType == "DineIn")
            {
                dineInSelectedItems.Clear();
                dineInSelectedItems = payLaterItems.Select(item => new OrderItem
                {
                    MenuItemId = item.MenuItemId,
                    Name = item.Name,
                    Category = item.Category,
                    UnitPrice = item.UnitPrice,
                    Price = item.Price,
                    UnitTax = item.UnitTax,
                    Quantity = item.Quantity,
                    Note = item.Note
                }).ToList();

                DineInItemsGrid.ItemsSource = null;
                DineInItemsGrid.ItemsSource = dineInSelectedItems;
                txtDineInSubtotal.Text = MainWindow.currency + " " + subTotal.ToString("0.00");
                txtDineInDiscountedSubtotal.Text = MainWindow.currency + " " + discountedSubtotal.ToString("0.00");
            }
        }
    }
}
