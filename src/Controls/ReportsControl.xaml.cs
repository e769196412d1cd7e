/*
 * Drives a reports screen that reads a SQLite database and fills several grids: recent invoices
 * with per-order detail, daily sales, best sellers, inventory value and monthly sales. The
 * constructor runs every report load once, and the Loaded handler then rebinds money columns
 * through a currency converter. Selecting an invoice stores its id, number and status in fields
 * that the edit, print and cancel handlers read later. Cancelling shows a dialog that includes a
 * restock checklist. On confirmation, the order and its items are marked as not counted, and stock
 * for the items ticked in the checklist is added back in a second transaction.
 */
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for ReportsControl.xaml
    /// </summary>
    public partial class ReportsControl : UserControl
    {
        /// <summary>
        /// Invoices most recently read by LoadInvoices. The in-memory search filter works on this
        /// list, and the list is cleared and refilled in place on every reload.
        /// </summary>
        private List<PayLaterOrders> invoices = new List<PayLaterOrders>();
        /// <summary>
        /// Orders.Id of the selected invoice. The cancel, print and edit handlers use it as the
        /// database key.
        /// </summary>
        private int orderId;
        /// <summary>
        /// Status of the selected invoice. It is reset to empty on every selection change and after
        /// a cancel, and is compared against the localized Cancelled and Incomplete strings.
        /// </summary>
        private string orderStatus = string.Empty;
        private string status = string.Empty;
        /// <summary>
        /// Set by RestockControl_SelectionChanged to minus the value of the unticked items and
        /// reset to 0 after a cancel; nothing else in this class reads it.
        /// </summary>
        private decimal netValue = 0;
        /// <summary>
        /// Static, so other classes can read the order number of the selected invoice; it is set on
        /// selection and reset to 0 after a receipt is printed.
        /// </summary>
        public static int currentOrderNo;
        /// <summary>
        /// Order number of the selected invoice. It appears zero-padded in the cancel prompt.
        /// </summary>
        private int orderNo;
        /// <summary>
        /// Items of the selected invoice as loaded by AddMenuItems. The edit window, the restock
        /// control and the restock selection handler all share this same list.
        /// </summary>
        private List<OrderItem> invoiceDetails;

        /// <summary>
        /// Items ticked in the restock control, rebuilt on each selection change and emptied at the
        /// end of ProcessRestockingSelectedItems.
        /// </summary>
        private List<CheckBoxItem> restockMenuItem = new List<CheckBoxItem>();
        /// <summary>
        /// Restock checklist shown inside the cancel dialog. A new instance replaces the old one
        /// each time the dialog is prepared.
        /// </summary>
        private RestockControl restockControl;
        /// <summary>
        /// Raised only after a restock transaction commits, so listeners can react to changed stock
        /// levels.
        /// </summary>
        public event EventHandler ItemChanged;

        public ReportsControl()
        {
            // The XAML must be built first because InitializeUI writes straight into the named
            // grids and text blocks.
            InitializeComponent();
            // Queries the database five times while the control is being constructed, so every tab
            // already has data before it is first shown.
            InitializeUI();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Create a currency formatter based on the current currency setting
            var currencyConverter = new CurrencyCodeConverter
            {
                CurrencyCode = RestaurantPOS.Properties.Settings.Default.Currency
            };

            // Apply it to all data grids
            ApplyCurrencyConverterToGrid(salesDataGrid, currencyConverter);
            // The same converter instance is shared by all five grids, so they all use the
            // currency setting read when Loaded fired.
            ApplyCurrencyConverterToGrid(bestSellersGrid, currencyConverter);
            ApplyCurrencyConverterToGrid(inventoryDataGrid, currencyConverter);
            ApplyCurrencyConverterToGrid(InvoicesDataGrid, currencyConverter);
            ApplyCurrencyConverterToGrid(MonthlySalesReportDataGrid, currencyConverter);
        }

        /// <summary>
        /// Wraps the bindings of money columns so their values pass through the given converter. A
        /// column qualifies when its header text contains any of the localized money labels,
        /// compared case-insensitively; because this is a substring test, a header such as "Unit
        /// Price" matches the Price label too. Only DataGridTextColumns with a plain Binding are
        /// changed. The new binding copies the path, mode, format, trigger, fallback and null
        /// value, and drops any other settings of the old binding.
        /// </summary>
        private void ApplyCurrencyConverterToGrid(DataGrid grid, IValueConverter converter)
        {
            foreach (var column in grid.Columns.OfType<DataGridTextColumn>())
            {
                if (column.Header is string header &&
                (header.IndexOf(RestaurantPOS.Resources.Strings.StrTotalValue, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrTotalSales, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrRevenue, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrNetSales, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrPrice, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrUnitPrice, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrTotalAmount, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrTax, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrDiscount, StringComparison.OrdinalIgnoreCase) >= 0 ||
                header.IndexOf(RestaurantPOS.Resources.Strings.StrTip, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // Get the existing binding
                    if (column.Binding is System.Windows.Data.Binding existingBinding)
                    {
                        // Create a new binding with the currency converter
                        var newBinding = new System.Windows.Data.Binding(existingBinding.Path.Path)
                        {
                            Mode = existingBinding.Mode,
                            Converter = converter,
                            StringFormat = existingBinding.StringFormat,
                            UpdateSourceTrigger = existingBinding.UpdateSourceTrigger,
                            FallbackValue = existingBinding.FallbackValue,
                            TargetNullValue = existingBinding.TargetNullValue,
                        };

                        // Replace the column binding
                        column.Binding = newBinding;
                    }
                }
            }

            // Refresh the data grid to apply changes
            grid.Items.Refresh();
        }

        private void InitializeUI()
        {
            // Each loader opens and closes its own connection and catches its own errors, so a
            // failure in one report does not stop the rest from loading.
            LoadInvoices();
            LoadDailySalesReport();
            LoadBestSellersReport();
            LoadInventoryReport();
            LoadMonthlySalesReport();
        }

        /// <summary>
        /// Reads up to 15 orders whose invoice number contains the search text, newest Id first,
        /// skipping rows without CreatedAt. An empty search becomes the pattern "%%" and matches
        /// any non-null invoice number. TotalAmount is NetValue plus TotalTax; for example, a net
        /// of 40.00 and tax of 4.00 shows as 44.00.
        /// </summary>
        private void LoadInvoices(string search = "")
        {
            try
            {
                invoices.Clear();
                var dbFile = MainWindow.DatabaseFile;

                using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    string sql = @"SELECT * from Orders WHERE InvoiceNumber Like @search AND CreatedAt NOT NULL ORDER BY Id DESC Limit 15";
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@search", "%" + search + "%");

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            invoices.Add(new PayLaterOrders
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
                                CreatedAt = reader["CreatedAt"].ToString()
                            });
                        }
                    }
                }

                // The item grid is emptied on every reload, so the item list of the previously
                // selected invoice does not remain visible.
                orderItemsGrid.ItemsSource = null;
                // Setting the source to null first makes the grid pick up the list again, even
                // though it is the same reused instance.
                InvoicesDataGrid.ItemsSource = null;
                if (invoices != null) { InvoicesDataGrid.ItemsSource = invoices; }
            }
            catch (Exception)
            {
                // Any read or conversion error, such as a missing column, ends up here with a
                // generic message about the database structure.
                POSMessageBoxOK.Show("Reports Control: Please update the database structure from the login screen.");
            }
        }

        #region Sales Report

        // Load daily sales report
        private void LoadDailySalesReport()
        {
            // Default range covers the last seven days plus today; both ends are inclusive in the
            // SQL BETWEEN.
            DateTime startDate = DateTime.Today.AddDays(-7);
            DateTime endDate = DateTime.Today;
            LoadDailySales(startDate, endDate);
        }

        // Load best selling items report
        private void LoadBestSellersReport()
        {
            // Default best-seller window covers the last 30 days plus today.
            DateTime startDate = DateTime.Today.AddDays(-30);
            DateTime endDate = DateTime.Today;
            LoadBestSellers(startDate, endDate);
        }

        // Load current inventory report
        private void LoadInventoryReport()
        {
            // Inventory value per item is Price times Stock; for example, 4.50 with 10 in stock
            // gives 45.00, and the grand total is the sum over all items.
            try
            {
                var inventoryItems = new List<InventoryItem>();
                decimal totalValue = 0;
                string dbFile = MainWindow.DatabaseFile;

                using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = @"SELECT Name, Category, Price, Stock FROM MenuItems ORDER BY Category, Name";

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            decimal price = Convert.ToDecimal(reader["Price"]);
                            int stock = Convert.ToInt32(reader["Stock"]);
                            decimal itemValue = price * stock;

                            inventoryItems.Add(new InventoryItem
                            {
                                Name = reader["Name"].ToString(),
                                Category = reader["Category"].ToString(),
                                Price = price,
                                Stock = stock,
                                TotalValue = itemValue
                            });
                            totalValue += itemValue;
                        }
                    }
                }

                // If the query returns no items, the grid source stays null instead of being set
                // to an empty list.
                inventoryDataGrid.ItemsSource = null;

                if (inventoryItems.Any())
                {
                    inventoryDataGrid.ItemsSource = inventoryItems;
                }

                // The total is written even when there are no items, in which case it shows 0.00.
                txtTotalInventoryValue.Text = MainWindow.currency + " " + totalValue.ToString("N2");
            }
            catch (Exception)
            {

                POSMessageBoxOK.Show("Reports: Please update the database structure from the login screen.");
            }
        }

        private void RefreshInventory_Click(object sender, RoutedEventArgs e)
        {
            LoadInventoryReport();
        }

        // Daily Sales Report
        private void LoadDailySales(DateTime? startDate = null, DateTime? endDate = null)
        {
            // Runs two queries on one connection and command. The first gives one row per calendar
            // day and the second gives the totals over the whole range. Revenue is gross minus
            // percentage discount per line; for example, 2 × 10.00 with UnitDiscount 10 gives
            // 20.00 − 2.00 = 18.00. Only OrderItems with IsCounted = 1 are included, so items of
            // cancelled orders drop out.
            try
            {
                var dailySales = new List<DailySales>();
                string dbFile = MainWindow.DatabaseFile;

                using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = @"SELECT DATE(CreatedAt) AS OrderDate,
                                                   COUNT(DISTINCT OrderId) AS OrderCount,
	                                               sum(Quantity) as SoldItems,
	                                               sum(Quantity * UnitPrice) - sum(Quantity * UnitPrice * UnitDiscount / 100) as TotalValue
                                            FROM OrderItems
                                            WHERE date(CreatedAt) BETWEEN @startDate AND @endDate AND IsCounted = 1
                                            GROUP BY DATE(CreatedAt)
                                            ORDER BY OrderDate DESC;";

                    // Dates are sent as invariant yyyy-MM-dd strings so they compare correctly
                    // against SQLite date(CreatedAt) text; the time part is discarded.
                    cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                    cmd.Parameters.AddWithValue("@endDate", endDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dailySales.Add(new DailySales
                            {
                                Date = reader["OrderDate"].ToString(),
                                OrderCount = Convert.ToInt32(reader["OrderCount"]),
                                SoldItems = Convert.ToInt32(reader["SoldItems"]),
                                TotalRevenue = Convert.ToDecimal(reader["TotalValue"]),
                            });
                        }
                    }

                    // The command is reused, so the @startDate and @endDate parameters added above
                    // still apply to this totals query.
                    cmd.CommandText = @"SELECT COUNT(DISTINCT OrderId) as TotalOrders, SUM(Quantity) as TotalSoldItems, SUM(Quantity * UnitPrice) - sum(Quantity * UnitPrice * UnitDiscount / 100) as TotalRevenue
                                  FROM OrderItems 
                                  WHERE date(CreatedAt) BETWEEN @startDate AND @endDate AND IsCounted = 1;";

                    using var totalsReader = cmd.ExecuteReader();
                    if (totalsReader.Read())
                    {
                        // SUM and COUNT over no rows can return NULL, and each total falls back to
                        // 0 in that case.
                        int orderCount = (totalsReader["TotalOrders"] != DBNull.Value) ? Convert.ToInt32(totalsReader["TotalOrders"]) : 0;
                        int totalSoldItems = (totalsReader["TotalSoldItems"] != DBNull.Value) ? Convert.ToInt32(totalsReader["TotalSoldItems"]) : 0;
                        decimal totalRevenue = (totalsReader["TotalRevenue"] != DBNull.Value) ? Convert.ToDecimal(totalsReader["TotalRevenue"]) : 0;

                        // Display totals
                        txtTotalSales.Text = MainWindow.currency + " " + totalRevenue.ToString("N2");
                        // Totals are updated only when the totals query returns a row.
                        txtTotalSoldItems.Text = totalSoldItems.ToString("0");
                        txtTotalOrders.Text = orderCount.ToString("0");
                    }
                }

                // Replaces the grid source with the new list on each call.
                salesDataGrid.ItemsSource = dailySales;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void LoadSales_Click(object sender, RoutedEventArgs e)
        {
            // Empty pickers are filled with the default range and written back into the controls,
            // so the range used is also the range shown.
            if (string.IsNullOrEmpty(dpStartDate.Text)) { dpStartDate.SelectedDate = DateTime.Today.AddDays(-7); }
            // DateTime.Now carries a time, but only its date reaches the query.
            if (string.IsNullOrEmpty(dpEndDate.Text)) { dpEndDate.SelectedDate = DateTime.Now; }
            LoadDailySales(dpStartDate.SelectedDate, dpEndDate.SelectedDate);
        }

        // Best Selling Items Report
        private void LoadBestSellers(DateTime? startDate = null, DateTime? endDate = null)
        {
            // Groups counted order items by MenuItemName and keeps the 25 with the highest total
            // quantity. Revenue uses the same discount formula as the daily report.
            try
            {
                var bestSellers = new List<BestSeller>();
                string dbFile = MainWindow.DatabaseFile;

                using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = @"SELECT MenuItemName as Name, MenuItemCategory as Category, 
                                            SUM(Quantity) as QuantitySold, SUM(Quantity * UnitPrice) - SUM(Quantity * UnitPrice * UnitDiscount / 100) as TotalRevenue 
                                            FROM OrderItems 
                                            WHERE date(CreatedAt) BETWEEN @startDate AND @endDate AND IsCounted = 1 
                                            GROUP by MenuItemName ORDER by QuantitySold DESC LIMIT 25;";
                    // Parameters use invariant yyyy-MM-dd text for the same reason as in
                    // LoadDailySales.
                    cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                    cmd.Parameters.AddWithValue("@endDate", endDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bestSellers.Add(new BestSeller
                            {
                                Name = reader["Name"].ToString(),
                                Category = reader["Category"].ToString(),
                                QuantitySold = Convert.ToInt32(reader["QuantitySold"]),
                                TotalRevenue = Convert.ToDecimal(reader["TotalRevenue"])
                            });
                        }
                    }
                }

                bestSellersGrid.ItemsSource = bestSellers;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void LoadBestSellers_Click(object sender, RoutedEventArgs e)
        {
            // Empty pickers are filled with the 30-day default and written back, mirroring the
            // daily sales handler.
            if (string.IsNullOrEmpty(dpBestStartDate.Text)) { dpBestStartDate.SelectedDate = DateTime.Today.AddDays(-30); }
            if (string.IsNullOrEmpty(dpBestEndDate.Text)) { dpBestEndDate.SelectedDate = DateTime.Now; }
            LoadBestSellers(dpBestStartDate.SelectedDate, dpBestEndDate.SelectedDate);
        }

        // Export to Excel
        private void ExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            // The file name adds a yyyyMMddHHmmss timestamp to the localized report title, so
            // repeated exports get distinct names.
            DataGridExporter.ExportDataGridToExcel(salesDataGrid, RestaurantPOS.Resources.Strings.StrDailySalesReport + " - " + DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The success message is queued once the export call returns without throwing.
            MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgExportCompletedSuccessfully);
        }

        // Export to Excel
        private void ExportBestSellersToExcel_Click(object sender, RoutedEventArgs e)
        {
            DataGridExporter.ExportDataGridToExcel(bestSellersGrid, RestaurantPOS.Resources.Strings.StrBestSellersReport + " - " + DateTime.Now.ToString("yyyyMMddHHmmss"));
            MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgExportCompletedSuccessfully);
        }

        /// <summary>
        /// Needs an invoice with loaded items that is not already cancelled. It prepares the
        /// restock checklist and then waits for the dialog result. Only a result of true continues;
        /// any other close counts as No. The Orders row and its OrderItems rows are updated in one
        /// transaction, so the order never stays half cancelled. Restocking runs afterwards in its
        /// own transaction.
        /// </summary>
        private async void CancelOrder_Click(object sender, RoutedEventArgs e)
        {
            if (!orderItemsGrid.HasItems)
            {
                MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrPleaseSelectOrderFromList);
                return;
            }

            if (orderStatus == RestaurantPOS.Resources.Strings.StrCancelled)
            {
                MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrOrderIsAlreadyCancelled);
                return;
            }
            // Underscores in the localized warning become line breaks, and the order number is
            // padded to four digits; for example, 7 appears as 0007.
            txtMessage.Text = RestaurantPOS.Resources.Strings.MsgWarningCancelOrder.Replace('_', '\n') + " " + orderNo.ToString("D4") + RestaurantPOS.Resources.Strings.StrQuestionMark;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            { txtMessage.FlowDirection = FlowDirection.RightToLeft; }
            // Must run before the dialog opens so the checklist for the current invoice is already
            // inside the dialog content.
            RestockComboBox();
            var result = await DialogHostEx.ShowDialog(MainDialogHost, null);

            if (result is bool b && b == true)
            {
                // User chose Yes.
                try
                {
                    var dbFile = MainWindow.DatabaseFile;

                    using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                    {
                        conn.Open();

                        using (var tx = conn.BeginTransaction())
                        {
                            var cmd = conn.CreateCommand();
                            cmd.Transaction = tx;

                            // Marking the order with IsCounted = 0 frees its table and removes it
                            // from the monthly report, which counts only IsCounted = 1.
                            cmd.CommandText = @"UPDATE Orders SET TableAvailability = 'Yes', Status = @status, IsCounted = 0 WHERE Id = @id";
                            cmd.Parameters.AddWithValue("@status", RestaurantPOS.Resources.Strings.StrCancelled);
                            cmd.Parameters.AddWithValue("@id", orderId);
                            cmd.ExecuteNonQuery();
                            // Parameters are cleared because the same command object is reused for
                            // the second statement.
                            cmd.Parameters.Clear();

                            // Clearing IsCounted on the items removes them from the daily sales
                            // and best-seller reports.
                            cmd.CommandText = @"UPDATE OrderItems SET IsCounted = 0 WHERE OrderId = @orderId";
                            cmd.Parameters.AddWithValue("@orderId", orderId);
                            cmd.ExecuteNonQuery();
                            tx.Commit();
                        }
                        conn.Close();
                    }

                    // Runs only after the cancel has committed; if it throws, the cancel stays in
                    // place and the catch below reports the error.
                    ProcessRestockingSelectedItems();
                    LoadInvoices();
                    MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgOrderHasBeenCancelled);
                    orderStatus = string.Empty;
                    netValue = 0;
                }
                catch (Exception ex)
                {
                    MainSnackbar.MessageQueue.Enqueue(ex.Message);
                }
            }
        }

        /// <summary>
        /// Closes the dialog with true, which is the only result that makes CancelOrder_Click go
        /// ahead.
        /// </summary>
        private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }

        private void DialogNo_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, so the cancel is skipped.
            DialogHost.CloseDialogCommand.Execute(false, sender as Button);
        }

        private void txtSearchInvoice_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs a new database query over invoice numbers, which can find orders outside
            // the 15 currently loaded.
            if (e.Key == Key.Return) { LoadInvoices(txtSearchInvoice.Text); }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing filters only the invoices already in memory and does not query the database.
            FilterDataGrid(((TextBox)sender).Text);
        }

        private void FilterDataGrid(string filterText)
        {
            // Case-insensitive substring match on the invoice number; an empty filter keeps every
            // loaded invoice.
            var filteredData = invoices
                .Where(item => item.InvoiceNumber.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();

            if (InvoicesDataGrid != null)
            {
                InvoicesDataGrid.ItemsSource = filteredData;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshInvoices();
        }

        /// <summary>
        /// Public so code outside this control can reset the invoice view. It clears the search
        /// text and detail panel, sets the money fields to zero in the current currency, and then
        /// reloads the newest invoices.
        /// </summary>
        public void RefreshInvoices()
        {
            txtSearchInvoice.Text = string.Empty;
            txtDetails.Text = string.Empty;
            txtSubtotal.Text = MainWindow.currency + " 0.00";
            txtDiscount.Text = MainWindow.currency + " 0.00";
            txtDiscountedSubtotal.Text = MainWindow.currency + " 0.00";
            txtTax.Text = MainWindow.currency + " 0.00";
            txtTotal.Text = MainWindow.currency + " 0.00";
            txtTip.Text = MainWindow.currency + " 0.00";
            LoadInvoices();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first, so that when the selection becomes empty the cancel check no longer
            // sees the last order's status.
            orderStatus = string.Empty;
            if (InvoicesDataGrid.SelectedItem is PayLaterOrders selectedItem)
            {
                // Shows a fixed placeholder when no customer details were stored.
                txtDetails.Text = string.IsNullOrEmpty(selectedItem.CustomerDetails) ? "Not recorded!" : selectedItem.CustomerDetails;
                orderId = selectedItem.Id;
                orderNo = selectedItem.OrderNumber;
                decimal discount = selectedItem.TotalDiscount;
                currentOrderNo = selectedItem.OrderNumber;
                orderStatus = selectedItem.Status;
                // Passes the payment method of the selected order into static state on POSControl.
                POSControl.PaymentMethod = selectedItem.PaymentMethod;
                // The subtotal is left blank here and filled by AddMenuItems from the item rows.
                txtSubtotal.Text = "";
                txtDiscount.Text = MainWindow.currency + " " + selectedItem.TotalDiscount.ToString("N2");
                txtTax.Text = MainWindow.currency + " " + selectedItem.Tax.ToString("N2");
                txtTip.Text = MainWindow.currency + " " + selectedItem.Tip.ToString("N2");
                txtTotal.Text = MainWindow.currency + " " + selectedItem.TotalAmount.ToString("N2");
                status = selectedItem.Status;
                // Loads the item rows and computes both subtotals from them together with the
                // order's discount.
                AddMenuItems(selectedItem.Id, discount);
            }
        }

        /// <summary>
        /// Reads every OrderItems row of the order. Each line total is UnitPrice times Quantity,
        /// computed in SQL, and NULL values become zero. The subtotal sums these line totals, and
        /// the discounted subtotal subtracts the order's discount amount. For example, 3 × 5.00
        /// plus 1 × 8.00 gives 23.00, and a discount of 3.00 gives 20.00. Line totals do not apply
        /// the per-item UnitDiscount.
        /// </summary>
        private void AddMenuItems(int ordersId, decimal discount = 0.00m)
        {
            // Add Menu Items
            invoiceDetails = new List<OrderItem>();
            string dbFile = MainWindow.DatabaseFile;
            using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                string sql = "SELECT *, UnitPrice * Quantity As Total FROM OrderItems WHERE OrderId = @orderId;";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@orderId", ordersId);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are looked up by name each time and checked for NULL before the
                        // typed getters are called.
                        int quantity = reader.IsDBNull(reader.GetOrdinal("Quantity")) ? 0 : reader.GetInt32(reader.GetOrdinal("Quantity"));
                        decimal unitPrice = reader.IsDBNull(reader.GetOrdinal("UnitPrice")) ? 0.00m : reader.GetDecimal(reader.GetOrdinal("UnitPrice"));
                        decimal totalPrice = reader.IsDBNull(reader.GetOrdinal("Total")) ? 0.00m : reader.GetDecimal(reader.GetOrdinal("Total"));

                        invoiceDetails.Add(new OrderItem
                        {
                            MenuItemId = Convert.ToInt32(reader["MenuItemId"]),
                            Name = reader["MenuItemName"].ToString(),
                            Category = reader["MenuItemCategory"].ToString(),
                            UnitPrice = unitPrice,
                            Price = totalPrice,
                            Quantity = quantity,
                            Note = reader["Note"].ToString()
                        });
                    }
                }
            }

            decimal subtotal = 0.00m;
            foreach (var item in invoiceDetails)
            {
                subtotal += item.Price;
            }

            decimal discountedSubtotal = subtotal - discount;

            // The source is set to null and then to a fresh list so the grid rebuilds its rows.
            orderItemsGrid.ItemsSource = null;
            orderItemsGrid.ItemsSource = invoiceDetails;

            txtSubtotal.Text = MainWindow.currency + " " + subtotal.ToString("N2");
            txtDiscountedSubtotal.Text = MainWindow.currency + " " + discountedSubtotal.ToString("N2");
        }

        /// <summary>
        /// Opens the edit window only when an invoice with items is selected and no dine-in order
        /// is active in the POS screen. It passes this control, the order id, the shared item list
        /// and the status.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!orderItemsGrid.HasItems)
            {
                MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrPleaseSelectOrderFromList);
                return;
            }

            if (POSControl.isDineInOrderActive)
            {
                MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrActiveOrderExists);
                return;
            }

            EditInvoice editInvoice = new EditInvoice(this, orderId, invoiceDetails, status);
            editInvoice.Show();
        }

        private void PrintOrder_Click(object sender, RoutedEventArgs e)
        {
            // Receipts are printed only when the selected invoice has items loaded.
            if (orderItemsGrid.Items.Count == 0)
            {
                MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgSelectValidOrder);
                return;
            }
            PrintReceipt();
        }

        /// <summary>
        /// Converts the rows currently shown in the item grid into receipt lines and reads the
        /// order header from the database. The printed lines therefore match what is on screen.
        /// After printing, the shared order number is reset to 0.
        /// </summary>
        private void PrintReceipt()
        {
            var invoiceItems = new List<InvoiceItems>();

            if (orderItemsGrid.Items.Count > 0)
            {
                foreach (var item in orderItemsGrid.Items)
                {
                    if (item is OrderItem cartItem)
                    {
                        invoiceItems.Add(new InvoiceItems
                        {
                            ItemName = cartItem.Name,
                            Quantity = cartItem.Quantity,
                            UnitPrice = cartItem.UnitPrice,
                            UnitTax = cartItem.UnitTax,
                            ItemNotes = cartItem.Note,
                        });
                    }
                }
            }

            PrintInvoice invoice = new PrintInvoice(selectedInvoice(), invoiceItems);
            // Printing starts through this call, without showing the window in the usual way.
            invoice.TriggerWindowLoaded();
            invoiceItems.Clear();
            currentOrderNo = 0;
        }

        /// <summary>
        /// Reads the Orders row for the selected id. If no row matches, an empty InvoiceDetails is
        /// returned. SubTotal is rebuilt as NetValue plus TotalDiscount; for example, a net of
        /// 45.00 and a discount of 5.00 gives 50.00.
        /// </summary>
        private InvoiceDetails selectedInvoice()
        {
            string dbFile = MainWindow.DatabaseFile;
            InvoiceDetails invoice = new InvoiceDetails();

            using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                string sql = "SELECT * from Orders WHERE Id = @id";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id", orderId);
                using (var reader = cmd.ExecuteReader())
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

        // Load monthly sales report data for the selected date range
        private void LoadMonthlySalesReport()
        {
            // An empty start picker defaults to January 1 of the current year, and the chosen
            // value is written back into the control.
            dpMonthlyStartDate.SelectedDate = string.IsNullOrEmpty(dpMonthlyStartDate.Text) ? new DateTime(DateTime.Now.Year, 1, 1) : dpMonthlyStartDate.SelectedDate;
            // An empty end picker defaults to tomorrow, so rows dated today fall inside the
            // inclusive range.
            dpMonthlyEndDate.SelectedDate = string.IsNullOrEmpty(dpMonthlyEndDate.Text) ? DateTime.Now.AddDays(1) : dpMonthlyEndDate.SelectedDate;

            // Fills the shared reports list in place, and the grid and totals below then read from
            // that list.
            GetMonthlySalesReport(dpMonthlyStartDate.SelectedDate.Value, dpMonthlyEndDate.SelectedDate.Value);
            MonthlySalesReportDataGrid.ItemsSource = null;
            MonthlySalesReportDataGrid.ItemsSource = reports;
            CalculateTotals();
        }

        /// <summary>
        /// Monthly rows shared by GetMonthlySalesReport, the grid and CalculateTotals; it is
        /// cleared and refilled in place on each load.
        /// </summary>
        List<MonthlySalesReport> reports = new List<MonthlySalesReport>();
        /// <summary>
        /// Groups counted orders by year and month. Because only rows with IsCounted = 1 pass the
        /// filter, SUM(IsCounted) equals the number of orders in the month. TotalSales is NetValue
        /// plus TotalTax. Month names come from a fixed English CASE and do not follow the UI
        /// culture. Year and month are zero-padded strings, so sorting on them gives chronological
        /// order.
        /// </summary>
        public void GetMonthlySalesReport(DateTime? startDate = null, DateTime? endDate = null)
        {
            try
            {
                reports.Clear();
                using (var conn = new SQLiteConnection("Data Source=" + MainWindow.DatabaseFile + ";Version=3;"))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                    SELECT 
                        strftime('%Y-%m', o.CreatedAt) AS MonthYear,
                        strftime('%Y', o.CreatedAt) AS Year,
                        strftime('%m', o.CreatedAt) AS MonthNumber,
                        CASE strftime('%m', o.CreatedAt)
                            WHEN '01' THEN 'January'
                            WHEN '02' THEN 'February'
                            WHEN '03' THEN 'March'
                            WHEN '04' THEN 'April'
                            WHEN '05' THEN 'May'
                            WHEN '06' THEN 'June'
                            WHEN '07' THEN 'July'
                            WHEN '08' THEN 'August'
                            WHEN '09' THEN 'September'
                            WHEN '10' THEN 'October'
                            WHEN '11' THEN 'November'
                            WHEN '12' THEN 'December'
                        END AS MonthName,
                        SUM(o.IsCounted) AS TotalOrders,
                        SUM(o.NetValue + o.TotalTax) AS TotalSales,
                        SUM(o.TotalTax) AS TotalTax,
                        SUM(o.TotalDiscount) AS TotalDiscount,
                        SUM(o.Tip) AS TotalTip,
                        SUM(o.NetValue) AS NetSales
                    FROM Orders o
                    WHERE o.IsCounted = 1 AND date(o.CreatedAt) BETWEEN @StartDate AND @EndDate
                    GROUP BY strftime('%Y-%m', o.CreatedAt)
                    ORDER BY Year, MonthNumber;", conn))
                    {
                        // Dates are sent as invariant yyyy-MM-dd strings to match the text that
                        // date(CreatedAt) produces.
                        cmd.Parameters.AddWithValue("@StartDate", startDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        cmd.Parameters.AddWithValue("@EndDate", endDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var item = new MonthlySalesReport
                                {
                                    Month = reader["MonthYear"].ToString(),
                                    Year = Convert.ToInt32(reader["Year"]),
                                    MonthNumber = Convert.ToInt32(reader["MonthNumber"]),
                                    MonthName = reader["MonthName"].ToString(),
                                    TotalOrders = Convert.ToInt32(reader["TotalOrders"]),
                                    TotalSales = Convert.ToDecimal(reader["TotalSales"]),
                                    TotalTax = Convert.ToDecimal(reader["TotalTax"]),
                                    TotalDiscount = Convert.ToDecimal(reader["TotalDiscount"]),
                                    TotalTip = Convert.ToDecimal(reader["TotalTip"]),
                                    NetSales = Convert.ToDecimal(reader["NetSales"]),
                                };

                                reports.Add(item);
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgErrorLoadingSalesReport + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Sums each money column over the loaded months; an empty list shows 0.00 for each.
        /// </summary>
        private void CalculateTotals()
        {
            txtGrandTotalSales.Text = MainWindow.currency + " " + reports?.Sum(r => r.TotalSales).ToString("N2");
            txtGrandTotalNetSales.Text = MainWindow.currency + " " + reports?.Sum(r => r.NetSales).ToString("N2");
            txtGrandTotalTaxes.Text = MainWindow.currency + " " + reports?.Sum(r => r.TotalTax).ToString("N2");
            txtGrandTotalDiscounts.Text = MainWindow.currency + " " + reports?.Sum(r => r.TotalDiscount).ToString("N2");
            txtGrandTotalTips.Text = MainWindow.currency + " " + reports?.Sum(r => r.TotalTip).ToString("N2");
        }

        private void BtnLoadReport_Click(object sender, RoutedEventArgs e)
        {
            LoadMonthlySalesReport();
        }

        private void ExportMonthlySalesToExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports the monthly grid under the localized title plus a timestamp, the same way as
            // the other exports.
            DataGridExporter.ExportDataGridToExcel(MonthlySalesReportDataGrid, RestaurantPOS.Resources.Strings.StrMonthlySalesReport + " - " + DateTime.Now.ToString("yyyyMMddHHmmss"));
            MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.MsgExportCompletedSuccessfully);
        }
        #endregion

        #region Restock Out of Stock Items
        // Local data classes to avoid code duplication
        private class DailySales
        {
            /// <summary>
            /// Day string as returned by SQLite DATE(), in yyyy-MM-dd form.
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// Number of distinct orders that have counted items on that day.
            /// </summary>
            public int OrderCount { get; set; }
            public int SoldItems { get; set; }
            public decimal TotalRevenue { get; set; }
        }

        private class InventoryItem
        {
            public string Name { get; set; }
            public string Category { get; set; }
            public decimal Price { get; set; }
            public int Stock { get; set; }
            /// <summary>
            /// Price multiplied by Stock for this item.
            /// </summary>
            public decimal TotalValue { get; set; }
        }

        private class BestSeller
        {
            public string Name { get; set; }
            public string Category { get; set; }
            /// <summary>
            /// Summed quantity over the date range; the query sorts on this value.
            /// </summary>
            public int QuantitySold { get; set; }
            public decimal TotalRevenue { get; set; }
        }

        private class MonthlySalesReport
        {
            /// <summary>
            /// Year and month key in the form YYYY-MM, which is also the grouping key.
            /// </summary>
            public string Month { get; set; }
            public int Year { get; set; }
            public int MonthNumber { get; set; }
            public string MonthName { get; set; }
            /// <summary>
            /// Counted orders in the month, taken from SUM(IsCounted).
            /// </summary>
            public int TotalOrders { get; set; }
            public decimal TotalSales { get; set; }
            public decimal TotalTax { get; set; }
            public decimal TotalDiscount { get; set; }
            public decimal TotalTip { get; set; }
            public decimal NetSales { get; set; }
        }

        /// <summary>
        /// Builds the restock checklist for the selected invoice inside the dialog content. If no
        /// items are loaded, it returns before clearing, so the previous content stays. For an
        /// Incomplete order the content is cleared and no checklist is shown. Otherwise a new
        /// RestockControl is bound to the shared item list and wired to the selection handler.
        /// </summary>
        private void RestockComboBox()
        {
            if (invoiceDetails == null || !invoiceDetails.Any())
            {
                return;
            }

            // Clear previous results and create new control
            contentGrid.Children.Clear();

            if (orderStatus == RestaurantPOS.Resources.Strings.StrIncomplete)
            {
                return;
            }

            // Create the checkbox display control
            restockControl = new RestockControl
            {
                ItemsSource = invoiceDetails,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top
            };

            // Subscribe to selection changed event
            restockControl.SelectionChanged += RestockControl_SelectionChanged;

            // Add control to content grid
            contentGrid.Children.Add(restockControl);
        }

        /// <summary>
        /// Rebuilds the restock list from scratch on each change, so only the current selection is
        /// kept. netValue becomes minus the value of the unticked items; for example, with A at 2 ×
        /// 5.00 and B at 1 × 8.00, ticking only A gives −8.00.
        /// </summary>
        private void RestockControl_SelectionChanged(object sender, List<OrderItem> selectedItems)
        {
            restockMenuItem.Clear();
            netValue = 0;
            foreach (var item in selectedItems)
            {
                restockMenuItem.Add(new CheckBoxItem
                {
                    MenuItemId = item.MenuItemId,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice
                });
            }

            // Subtract out of stock items
            foreach (var item in invoiceDetails.Where(item => !selectedItems.Any(sel => sel.MenuItemId == item.MenuItemId)).ToList())
            {
                netValue -= item.Quantity * item.UnitPrice;
            }
        }

        /// <summary>
        /// Adds each ticked item's quantity back to MenuItems.Stock, all inside one transaction. On
        /// success it raises ItemChanged, and on failure it rolls back and shows the error. The
        /// Incomplete check returns before the final clear, so in that case the list is left as it
        /// was.
        /// </summary>
        private void ProcessRestockingSelectedItems()
        {
            if (orderStatus == RestaurantPOS.Resources.Strings.StrIncomplete)
            {
                return;  // Nothing to restock if order is incomplete
            }

            if (restockMenuItem != null && restockMenuItem.Count > 0)
            {
                string dbFile = MainWindow.DatabaseFile;
                using (var conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;"))
                {
                    conn.Open();
                    using (var transac = conn.BeginTransaction())
                    {
                        try
                        {
                            foreach (var item in restockMenuItem)
                            {
                                using (var cmd = new SQLiteCommand("UPDATE MenuItems SET Stock = Stock + @AddStock WHERE Id = @Id", conn))
                                {
                                    cmd.Parameters.AddWithValue("@AddStock", item.Quantity);
                                    cmd.Parameters.AddWithValue("@Id", item.MenuItemId);

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            transac.Commit();

                            // Notify that an item has changed
                            ItemChanged?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            transac.Rollback();
                            POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgTransactionRolledBackDueError + ": " + ex.Message); // Show error message if any
                        }
                    }
                    conn.Close();
                }
            }
            // Emptied after processing, so a later cancel cannot restock the same items again
            // unless the user ticks them again.
            restockMenuItem.Clear();
        }
        #endregion
    }
}
