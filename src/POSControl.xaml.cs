/*
 * A WPF control that builds and finalises one sales order at a time. LoadMenuItems reads MenuItems
 * into one tab of buttons per category. Clicking a button adds to the in-memory orderItems list
 * after a stock check, and every change passes through RefreshOrderList and UpdateTotals, which
 * cache and show the subtotal, discount, tax and tip. btnFinalize_Click checks the order type,
 * asks how to pay and shows PreviewInvoice; SaveOrder then writes Orders, OrderItems and stock in
 * one transaction, after which the order may print and the control resets. An order moved back
 * from Pay Later is tracked by transferredOrderId until it is finalised, or dropped once found
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Resources;

namespace RestaurantPOS
{
    public partial class POSControl : UserControl
    {
        /// <summary>
        /// isDineInOrderActive, dineIn_OrderNo and invoiceId are set only by RegenerateItemsList
        /// for a moved-back order and cleared only by ResetMovedBackOrder.
        /// </summary>
        public static bool isDineInOrderActive;
        public static int dineIn_OrderNo;
        public static int invoiceId;
        /// <summary>
        /// Stays 0 until finalising or the restaurant receipt draws the next number from
        /// OrderNumberGenerator; ResetOrder puts it back to 0.
        /// </summary>
        public static int OrderNo;
        /// <summary>
        /// Rebuilt by SaveOrder for a new order; a moved-back order keeps the invoice number it
        /// arrived with.
        /// </summary>
        public static string InvoiceNo = "0";
        public static string CustomerDetails = "";
        /// <summary>
        /// PaymentMethod, PaymentMethod_En, PrintInv and bookTable are never assigned in this
        /// control; btnFinalize_Click reads them after PreviewInvoice closes, so they hold whatever
        /// other code last stored.
        /// </summary>
        public static string PaymentMethod = "";
        public static string PaymentMethod_En = "";
        public static bool PrintInv;
        public static bool bookTable;

        /// <summary>
        /// Raised after an order is saved or a new order is cancelled, but not when a cancelled
        /// moved-back order is dropped.
        /// </summary>
        public event EventHandler ItemChanged;

        // Order types in the order of cmbOrderType's items; the _En values are what the other screens filter on
        private static readonly string[] OrderTypes_En = { "Dine-in", "Takeout", "Delivery" };
        /// <summary>
        /// SaveOrder and PrintOrder read the displayed caption from cmbOrderType.Items at these
        /// same indexes, so the combo box must list at least these three types in this order.
        /// </summary>
        private const int DineIn = 0, Takeout = 1, Delivery = 2;

        /// <summary>
        /// Refilled by LoadMenuItems; EditLine_Click takes stock from here, so edits are checked
        /// against the last reload.
        /// </summary>
        private List<MenuItem> menuItems = new List<MenuItem>();
        /// <summary>
        /// Lines of the current order; one line per menu item and note pair.
        /// </summary>
        private List<OrderItem> orderItems = new List<OrderItem>();
        private int transferredOrderId; // Orders.Id of an order moved back from Pay Later; 0 for a new order
        /// <summary>
        /// Cached by UpdateTotals and read by SaveOrder and PrintOrder, which is why finalising
        /// calls UpdateTotals just before the preview.
        /// </summary>
        private decimal subTotal, discountRate, discountAmount, totalTax, tip;

        public POSControl()
        {
            InitializeComponent();
            ResetMovedBackOrder(); // A new login starts with no moved-back order
            LoadMenuItems();
        }

        // Reload the menu (by category) and the currency captions
        public void LoadMenuItems()
        {
            try
            {
                // Cleared first so a reload does not duplicate items.
                menuItems.Clear();
                using (var conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    // GroupBy below keeps the order of first appearance, so tabs follow this
                    // category order and buttons follow name order within each.
                    cmd.CommandText = "SELECT Id, Name, Category, Price, Tax, Stock FROM MenuItems ORDER BY Category, Name;";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            menuItems.Add(new MenuItem
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString(),
                                Category = reader["Category"].ToString(),
                                Price = Convert.ToDecimal(reader["Price"]),
                                Tax = Convert.ToDecimal(reader["Tax"]),
                                Stock = Convert.ToInt32(reader["Stock"])
                            });
                        }
                    }
                }

                // Remembered so a reload stays on the same tab when that tab still exists.
                int selectedTab = MenuTabs.SelectedIndex;
                MenuTabs.Items.Clear();
                foreach (var category in menuItems.GroupBy(m => m.Category))
                {
                    var panel = new WrapPanel();
                    foreach (var item in category)
                    {
                        var content = new StackPanel();
                        content.Children.Add(new TextBlock { Text = item.Name, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
                        content.Children.Add(new TextBlock { Text = $"{MainWindow.currency} {item.Price:0.00}" });
                        // The stock shown is the database value, not reduced by what the current
                        // order already holds.
                        content.Children.Add(new TextBlock { Text = item.Stock > 0 ? $"{Strings.StrStock}: {item.Stock}" : Strings.StrOutOfStock });
                        // Tag carries the MenuItem so MenuItem_Click can get it back from the
                        // sender.
                        var button = new Button { Content = content, Tag = item, Width = 140, Height = 80, Margin = new Thickness(4) };
                        button.Click += MenuItem_Click;
                        panel.Children.Add(button);
                    }
                    MenuTabs.Items.Add(new TabItem { Header = category.Key, Content = new ScrollViewer { Content = panel } });
                }
                // An index that no longer fits falls back to the first tab; for example index 5
                // with three categories gives 0.
                MenuTabs.SelectedIndex = selectedTab >= 0 && selectedTab < MenuTabs.Items.Count ? selectedTab : 0;
                UpdateTotals();
            }
            catch (Exception)
            {
                // Every failure, whatever its cause, shows this same message, and the exception
                // text is not shown.
                POSMessageBoxOK.Show("POS: Please update the database structure from the login screen.");
            }
        }

        // Copy the customer chosen on the customers screen into the order
        public void AddCustomer()
        {
            txtCustomer.Text = CustomersControl.CustomerSelected;
            // Keeps the static CustomerDetails in step with the text box.
            CustomerDetails = txtCustomer.Text;
        }

        // A table booked on the tables screen becomes this dine-in order's table
        public void BookTable(object sender, IdEventArgs e)
        {
            // Refused while an order moved back from Pay Later is held; RegenerateItemsList sets
            // both of these together.
            if (isDineInOrderActive || transferredOrderId != 0)
            {
                POSMessageBoxOK.Show(Strings.StrActiveOrderExists);
                return;
            }
            // Asks only when a different valid table is already entered and the order has items;
            // for example table 3 typed, table 5 booked and two lines prompts, while an empty
            // order just switches.
            if (int.TryParse(txtTableNo.Text, out int table) && table > 0 && table != e.TableNumber && orderItems.Count > 0)
            {
                POSMessageBox message = new POSMessageBox(Strings.MsgChangeTable);
                if (message.ShowDialog() != true)
                    return;
            }
            // Switching to dine-in shows the table fields through cmbOrderType_SelectionChanged.
            cmbOrderType.SelectedIndex = DineIn;
            txtTableNo.Text = e.TableNumber.ToString();
        }

        // Load an order that Pay Later moves back to the POS; its Orders row is updated when it is finalised
        public void RegenerateItemsList(List<PayLaterOrders> selectedOrder, List<OrderItem> items)
        {
            // Only the first selected order is used; a null or empty list does nothing.
            if (selectedOrder == null || selectedOrder.Count == 0)
                return;
            var order = selectedOrder[0];

            // ResetOrder clears transferredOrderId and the fields first, so it must run before the
            // values below are set.
            ResetOrder();
            // Copy the items: Pay Later clears its list when another row is selected
            orderItems = (items ?? new List<OrderItem>()).Select(i => new OrderItem
            {
                MenuItemId = i.MenuItemId,
                Name = i.Name,
                Category = i.Category,
                UnitPrice = i.UnitPrice,
                UnitTax = i.UnitTax,
                Quantity = i.Quantity,
                Note = i.Note
            }).ToList();

            // A non-zero transferredOrderId makes SaveOrder update this order's own row and
            // rewrite its items instead of inserting. It also blocks Clear and table booking until
            // the order is finalised or dropped.
            transferredOrderId = order.Id;
            invoiceId = order.Id;
            isDineInOrderActive = true;
            dineIn_OrderNo = order.OrderNumber;
            OrderNo = order.OrderNumber;
            // Kept as is, because SaveOrder builds a new invoice number only when
            // transferredOrderId is 0.
            InvoiceNo = order.InvoiceNumber;
            CustomerDetails = order.CustomerDetails ?? "";

            cmbOrderType.SelectedIndex = DineIn;
            // The type is locked to dine-in; ResetOrder enables the combo box again.
            cmbOrderType.IsEnabled = false;
            txtTableNo.Text = order.TableNumber > 0 ? order.TableNumber.ToString() : "";
            txtGuests.Text = order.TotalCustomers > 0 ? order.TotalCustomers.ToString() : "";
            txtCustomer.Text = CustomerDetails;
            // Formatted in the invariant culture, as UpdateTotals parses it; 12.5 stays 12.5 and
            // 10.00 shows as 10.
            txtDiscount.Text = order.DiscountRate.ToString("0.##", CultureInfo.InvariantCulture);
            txtTip.Text = order.Tip.ToString("0.##", CultureInfo.InvariantCulture);
            LoadMenuItems(); // Pay Later has put the items back in stock
            RefreshOrderList();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is MenuItem item)
            {
                // Counts the item across all its lines, since lines with different notes are kept
                // apart.
                int inOrder = orderItems.Where(o => o.MenuItemId == item.Id).Sum(o => o.Quantity);
                // Stops before the dialog when nothing is left, for example with stock 3 and 3
                // already ordered.
                if (inOrder >= item.Stock)
                {
                    MainSnackbar.MessageQueue.Enqueue($"{Strings.StrOutOfStock}: {item.Name}");
                    return;
                }

                POSInputBox input = new POSInputBox(item.Name, 1) { Owner = Window.GetWindow(this) };
                if (input.ShowDialog() != true)
                    return;
                // Checked again with the entered quantity: stock 5, 3 already ordered and 4
                // entered is refused, and the message shows 2 left.
                if (inOrder + input.Result > item.Stock)
                {
                    MainSnackbar.MessageQueue.Enqueue($"{Strings.StrOutOfStock}: {item.Name} ({Strings.StrStock}: {item.Stock - inOrder})");
                    return;
                }

                string note = input.Notes ?? "";
                // A line with the same item and note, where null counts as empty, absorbs the
                // quantity; a different note starts a new line.
                var line = orderItems.FirstOrDefault(o => o.MenuItemId == item.Id && (o.Note ?? "") == note);
                if (line != null)
                {
                    line.Quantity += input.Result;
                }
                else
                {
                    orderItems.Add(new OrderItem
                    {
                        MenuItemId = item.Id,
                        Name = item.Name,
                        Category = item.Category,
                        UnitPrice = item.Price,
                        UnitTax = item.Tax,
                        Quantity = input.Result,
                        Note = note
                    });
                }
                RefreshOrderList();
            }
        }

        private void EditLine_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is OrderItem line)
            {
                POSInputBox input = new POSInputBox(line.Name, line.Quantity) { Notes = line.Note, Owner = Window.GetWindow(this) };
                if (input.ShowDialog() != true)
                    return;

                // An item missing from the last loaded menu counts as stock 0, so any positive
                // quantity is refused.
                int stock = menuItems.FirstOrDefault(m => m.Id == line.MenuItemId)?.Stock ?? 0;
                // Other lines of the same item count against stock; this line's old quantity does
                // not, since it is being replaced.
                int others = orderItems.Where(o => o != line && o.MenuItemId == line.MenuItemId).Sum(o => o.Quantity);
                if (others + input.Result > stock)
                {
                    MainSnackbar.MessageQueue.Enqueue($"{Strings.StrOutOfStock}: {line.Name} ({Strings.StrStock}: {stock - others})");
                    return;
                }
                line.Quantity = input.Result;
                line.Note = input.Notes ?? "";
                RefreshOrderList();
            }
        }

        private void RemoveLine_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is OrderItem line)
            {
                orderItems.Remove(line);
                RefreshOrderList();
            }
        }

        private void RefreshOrderList()
        {
            // Setting ItemsSource to null first forces a rebind, because List<T> sends no change
            // notifications and edited quantities would not show otherwise.
            OrderGrid.ItemsSource = null;
            OrderGrid.ItemsSource = orderItems;
            UpdateTotals();
        }

        // Subtotal, discount, tax (each line's tax on its discounted price) and total; the tip is shown apart
        private void UpdateTotals()
        {
            // Skipped until the control is initialized, since text and selection events can fire
            // while InitializeComponent is still building it.
            if (!IsInitialized)
                return;
            subTotal = orderItems.Sum(i => i.UnitPrice * i.Quantity);
            // An unparsable rate or one outside 0 to 100 counts as 0; for example 150 or "abc"
            // gives 0, while 12.5 stays 12.5.
            discountRate = decimal.TryParse(txtDiscount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate) && rate >= 0 && rate <= 100 ? rate : 0;
            // A subtotal of 80.00 at 12.5 gives 10.00; Math.Round on a decimal rounds midpoints to
            // even at two places.
            discountAmount = Math.Round(subTotal * discountRate / 100, 2);
            totalTax = Math.Round(HelperClass.CalculateTotalTax(orderItems, discountRate), 2);
            // A negative or unparsable tip counts as 0.
            tip = decimal.TryParse(txtTip.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal orderTip) && orderTip >= 0 ? orderTip : 0;

            txtSubtotal.Text = $"{MainWindow.currency} {subTotal:0.00}";
            txtDiscountAmount.Text = $"{MainWindow.currency} {discountAmount:0.00}";
            txtTax.Text = $"{MainWindow.currency} {totalTax:0.00}";
            // Tip is left out: 80.00 - 10.00 + 11.20 shows 81.20.
            txtTotal.Text = $"{MainWindow.currency} {subTotal - discountAmount + totalTax:0.00}";
            txtTipAmount.Text = $"{MainWindow.currency} {tip:0.00}";
            // D4 pads the number, so order 7 shows as 0007; with no number yet, the caption is
            // empty.
            txtActiveOrder.Text = OrderNo > 0 ? $"{Strings.StrActiveOrderNo}: {OrderNo:D4}" : "";
        }

        private void Amounts_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTotals();
        }

        private void Amounts_LostFocus(object sender, RoutedEventArgs e)
        {
            // Show the values the totals use
            txtDiscount.Text = discountRate.ToString("0.##", CultureInfo.InvariantCulture);
            txtTip.Text = tip.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private void cmbOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
                return;
            // Table and guest fields apply only to dine-in.
            StackDineIn.Visibility = cmbOrderType.SelectedIndex == DineIn ? Visibility.Visible : Visibility.Collapsed;
            // Delivery uses the delivery caption as the customer box hint; the other types use the
            // name-or-details hint.
            HintAssist.SetHint(txtCustomer, cmbOrderType.SelectedIndex == Delivery ? Strings.StrDeliveryTo : Strings.HintNameOrDetails);
        }

        /// <summary>
        /// async void so it can await the dialog; errors are caught inside because no caller
        /// observes an async void handler.
        /// </summary>
        private async void btnFinalize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderItems.Count == 0)
                {
                    MainSnackbar.MessageQueue.Enqueue(Strings.StrNoItemsInOrderList);
                    return;
                }
                int orderType = cmbOrderType.SelectedIndex;
                int tableNo = 0, guests = 0;
                if (orderType == DineIn)
                {
                    // Dine-in needs a table from 1 up to the configured NumberOfTables.
                    if (!int.TryParse(txtTableNo.Text, out tableNo) || tableNo < 1)
                    {
                        MainSnackbar.MessageQueue.Enqueue(Strings.MsgTableNumberMissing);
                        return;
                    }
                    if (tableNo > Properties.Settings.Default.NumberOfTables)
                    {
                        MainSnackbar.MessageQueue.Enqueue(Strings.MsgTableNumberNotAvailable);
                        return;
                    }
                    // Guests is optional and stays 0 when blank or invalid.
                    int.TryParse(txtGuests.Text, out guests);
                }

                // Takeout has no pay-later list, so it is paid at once
                string paymentType = "Pay Now";
                if (orderType != Takeout)
                {
                    string choice = await Ask(orderType == DineIn ? Strings.MsgPrintInvoiceAndReleaseTable : $"{Strings.StrDeliveryTo} {txtCustomer.Text}",
                                              Strings.StrPayAndPrintReceipt, Strings.BtnCancel, true);
                    // Only Yes and Pay Later go on; cancel, or a null result from closing the
                    // dialog, returns without saving.
                    if (choice == "Pay Later")
                        paymentType = "Pay Later";
                    else if (choice != "Yes")
                        return;
                }

                // An order that already has a number, from a moved-back order or an earlier
                // restaurant receipt, keeps it.
                if (OrderNo == 0)
                    OrderNo = int.Parse(OrderNumberGenerator.GetNextOrderNumber());
                UpdateTotals();
                // paymentType goes only to the preview; the saved status is decided by
                // PaymentMethod_En, read after the preview closes.
                PreviewInvoice preview = new PreviewInvoice(paymentType, txtTotal.Text, OrderNo, tableNo) { Owner = Window.GetWindow(this) };
                if (preview.ShowDialog() != true)
                    return;

                // A paid dine-in order keeps its table only if asked; a pay-later one keeps it until paid
                bool payLater = PaymentMethod_En == "Pay Later";
                // Dine-in paid with no booking gives Yes, dine-in unpaid or booked gives No, and
                // takeout or delivery always gives Yes.
                string tableAvailability = orderType == DineIn && (payLater || bookTable) ? "No" : "Yes";
                // SaveOrder records a payment only when this is the localized paid string.
                string createdAt = SaveOrder(orderType, tableNo, guests, tableAvailability, payLater ? Strings.StrUnpaid : Strings.StrPaid);

                // Printing comes after the commit, so a print error is reported by the catch while
                // the order stays saved and the screen is not reset.
                if (PrintInv)
                    PrintOrder(orderType, tableNo, createdAt);

                MainSnackbar.MessageQueue.Enqueue(Strings.MsgDataSavedSuccessfully);
                // A moved-back order also clears the shared Pay Later fields; a new order resets
                // only its own.
                if (transferredOrderId != 0)
                    ResetMovedBackOrder();
                else
                    ResetOrder();
                // Reloaded so the buttons show the stock that SaveOrder reduced.
                LoadMenuItems();
                ItemChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        // One Orders row (or the transferred order's own row) and its OrderItems; each line's quantity leaves MenuItems.Stock
        private string SaveOrder(int orderType, int tableNo, int guests, string tableAvailability, string paymentStatus)
        {
            // Used as CreatedAt for a new order and returned for printing; an updated order keeps
            // its earlier CreatedAt if it has one.
            string createdAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // A new invoice is the date-time stamp plus the padded order number, so order 7 ends
            // in -0007.
            if (transferredOrderId == 0)
                InvoiceNo = $"{DateTime.Now:yyyyMMdd-HHmmss}-{OrderNo:D4}";

            long orderId;
            using (var connection = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
            {
                connection.Open();
                // One transaction covers the order row, its items and the stock changes, so a
                // failure on any item undoes all of them.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var command = connection.CreateCommand();
                        command.Transaction = transaction;
                        if (transferredOrderId == 0)
                        {
                            // last_insert_rowid in the same command returns the new order's id.
                            command.CommandText = @"INSERT INTO Orders (InvoiceNumber, OrderNumber, TableNumber, TableAvailability, CustomerCount, OrderType, OrderType_En,
                                                        Status, TotalAmount, DiscountRate, TotalDiscount, TotalTax, NetValue, Tip, PaymentMethod, PaymentMethod_En,
                                                        PaymentStatus, CustomerDetails, IsCounted, CreatedAt)
                                                    VALUES (@invoiceNumber, @orderNumber, @tableNumber, @tableAvailability, @customerCount, @orderType, @orderType_En,
                                                        @status, @totalAmount, @discountRate, @totalDiscount, @totalTax, @netValue, @tip, @paymentMethod, @paymentMethod_En,
                                                        @paymentStatus, @customerDetails, 1, @createdAt);
                                                    SELECT last_insert_rowid();";
                        }
                        else
                        {
                            // The moved-back order's row is updated and its old items are deleted
                            // to be rewritten below, while SELECT @id lets both paths read the id
                            // alike. InvoiceNumber and OrderNumber are not touched by this
                            // statement.
                            command.CommandText = @"UPDATE Orders SET TableNumber = @tableNumber, TableAvailability = @tableAvailability, CustomerCount = @customerCount,
                                                        OrderType = @orderType, OrderType_En = @orderType_En, Status = @status, TotalAmount = @totalAmount,
                                                        DiscountRate = @discountRate, TotalDiscount = @totalDiscount, TotalTax = @totalTax, NetValue = @netValue, Tip = @tip,
                                                        PaymentMethod = @paymentMethod, PaymentMethod_En = @paymentMethod_En, PaymentStatus = @paymentStatus,
                                                        CustomerDetails = @customerDetails, IsCounted = 1, CreatedAt = IFNULL(CreatedAt, @createdAt)
                                                    WHERE Id = @id;
                                                    DELETE FROM OrderItems WHERE OrderId = @id;
                                                    SELECT @id;";
                            command.Parameters.AddWithValue("@id", transferredOrderId);
                        }
                        command.Parameters.AddWithValue("@invoiceNumber", InvoiceNo);
                        command.Parameters.AddWithValue("@orderNumber", OrderNo);
                        command.Parameters.AddWithValue("@tableNumber", tableNo);
                        command.Parameters.AddWithValue("@tableAvailability", tableAvailability);
                        command.Parameters.AddWithValue("@customerCount", guests);
                        // OrderType stores the displayed caption, and OrderType_En the fixed
                        // English name.
                        command.Parameters.AddWithValue("@orderType", ((ComboBoxItem)cmbOrderType.Items[orderType]).Content.ToString());
                        command.Parameters.AddWithValue("@orderType_En", OrderTypes_En[orderType]);
                        command.Parameters.AddWithValue("@status", Strings.StrCompleted);
                        command.Parameters.AddWithValue("@totalAmount", subTotal);
                        command.Parameters.AddWithValue("@discountRate", discountRate);
                        command.Parameters.AddWithValue("@totalDiscount", discountAmount);
                        command.Parameters.AddWithValue("@totalTax", totalTax);
                        // Net value excludes tax and tip: a subtotal of 80.00 with a 10.00
                        // discount stores 70.00.
                        command.Parameters.AddWithValue("@netValue", subTotal - discountAmount);
                        command.Parameters.AddWithValue("@tip", tip);
                        command.Parameters.AddWithValue("@paymentMethod", PaymentMethod);
                        command.Parameters.AddWithValue("@paymentMethod_En", PaymentMethod_En);
                        command.Parameters.AddWithValue("@paymentStatus", paymentStatus);
                        command.Parameters.AddWithValue("@customerDetails", txtCustomer.Text);
                        command.Parameters.AddWithValue("@createdAt", createdAt);
                        // The value read is the id from the trailing SELECT in either statement.
                        orderId = Convert.ToInt64(command.ExecuteScalar());

                        foreach (var item in orderItems)
                        {
                            var itemCmd = connection.CreateCommand();
                            itemCmd.Transaction = transaction;
                            // Each item copies its CreatedAt from its order row and subtracts its
                            // quantity from MenuItems.Stock in the same command.
                            itemCmd.CommandText = @"INSERT INTO OrderItems (OrderId, MenuItemId, MenuItemName, MenuItemCategory, Quantity, UnitPrice, UnitDiscount, UnitTax, Note, IsCounted, CreatedAt)
                                                    VALUES (@orderId, @menuItemId, @name, @category, @quantity, @unitPrice, @unitDiscount, @unitTax, @note, 1,
                                                        (SELECT CreatedAt FROM Orders WHERE Id = @orderId));
                                                    UPDATE MenuItems SET Stock = Stock - @quantity WHERE Id = @menuItemId;";
                            itemCmd.Parameters.AddWithValue("@orderId", orderId);
                            itemCmd.Parameters.AddWithValue("@menuItemId", item.MenuItemId);
                            itemCmd.Parameters.AddWithValue("@name", item.Name ?? "");
                            itemCmd.Parameters.AddWithValue("@category", item.Category ?? "");
                            itemCmd.Parameters.AddWithValue("@quantity", item.Quantity);
                            itemCmd.Parameters.AddWithValue("@unitPrice", item.UnitPrice);
                            // Stores the order's discount percentage, the same for every line, not
                            // a per-unit amount.
                            itemCmd.Parameters.AddWithValue("@unitDiscount", discountRate);
                            itemCmd.Parameters.AddWithValue("@unitTax", item.UnitTax);
                            itemCmd.Parameters.AddWithValue("@note", item.Note ?? "");
                            itemCmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Rolled back and rethrown, so btnFinalize_Click shows the error and keeps
                        // the order on screen.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            // The payment is recorded after the commit and outside the transaction, only for paid
            // orders.
            if (paymentStatus == Strings.StrPaid)
                HelperClass.RecordPayment((int)orderId);
            return createdAt;
        }

        // Customer receipt, and the restaurant copy when PrintRestaurantReceipt is on
        private void PrintOrder(int orderType, int tableNo, string createdAt)
        {
            // Built from the cached totals and the static invoice fields that SaveOrder has just
            // set.
            InvoiceDetails invoice = new InvoiceDetails
            {
                InvoiceNumber = InvoiceNo,
                CreatedAt = createdAt,
                OrderNumber = OrderNo,
                OrderType = ((ComboBoxItem)cmbOrderType.Items[orderType]).Content.ToString(),
                TableNumber = tableNo,
                CustomerDetails = txtCustomer.Text,
                PaymentMethod = PaymentMethod,
                SubTotal = subTotal,
                DiscountRate = discountRate,
                TotalTax = totalTax,
                Tip = tip
            };
            List<InvoiceItems> items = orderItems.Select(i => new InvoiceItems
            {
                Quantity = i.Quantity,
                ItemName = i.Name,
                UnitPrice = i.UnitPrice,
                UnitTax = i.UnitTax,
                ItemNotes = i.Note
            }).ToList();

            // The flag is on only for this print and is reset in finally even if printing throws.
            MainWindow.RePrintRestaurantReceipt = true;
            try
            {
                new PrintInvoice(invoice, items).TriggerWindowLoaded();
            }
            finally
            {
                MainWindow.RePrintRestaurantReceipt = false;
            }
        }

        // Restaurant (kitchen) ticket of the current order
        private void btnRestaurantReceipt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderItems.Count == 0)
                {
                    MainSnackbar.MessageQueue.Enqueue(Strings.StrNoItemsInOrderList);
                    return;
                }
                // Taking a number here means finalising later reuses the same one.
                if (OrderNo == 0)
                    OrderNo = int.Parse(OrderNumberGenerator.GetNextOrderNumber());
                UpdateTotals();

                // price is the line total and tax the unit tax; noteHeight reserves 15 for a note,
                // or 0 when there is none.
                List<Invoice> invoiceItems = orderItems.Select(i => new Invoice
                {
                    qty = i.Quantity,
                    name = i.Name,
                    price = i.UnitPrice * i.Quantity,
                    unitprice = i.UnitPrice,
                    tax = i.UnitTax,
                    currency = MainWindow.currency,
                    note = i.Note,
                    noteHeight = string.IsNullOrEmpty(i.Note) ? 0 : 15
                }).ToList();
                // Only entries 0, 3 and 4 are filled; the others stay null.
                string[] headers = new string[6];
                headers[0] = Properties.Settings.Default.RestaurantName;
                headers[3] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                headers[4] = $"{Strings.StrOrderNumber}: {OrderNo:D4}";
                new RestaurantReceipt(invoiceItems, headers).Show();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private async void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // A moved-back order cannot be cleared; it must be finalised instead.
            if (transferredOrderId != 0)
            {
                MainSnackbar.MessageQueue.Enqueue(Strings.StrPleaseFinalizeFirst);
                return;
            }
            if (orderItems.Count == 0)
            {
                MainSnackbar.MessageQueue.Enqueue(Strings.StrNoItemsInOrderList);
                return;
            }
            if (await Confirm(Strings.MsgClearOrderList))
            {
                // Only the items are cleared; order number, table and the other fields stay.
                orderItems.Clear();
                RefreshOrderList();
            }
        }

        private async void btnCancelOrder_Click(object sender, RoutedEventArgs e)
        {
            if (transferredOrderId != 0)
            {
                // Only a moved-back order cancelled meanwhile (Reports) leaves the POS without being finalised
                using (var connection = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
                {
                    connection.Open();
                    var command = new SQLiteCommand("SELECT Status FROM Orders WHERE Id = @id;", connection);
                    command.Parameters.AddWithValue("@id", transferredOrderId);
                    // Compared with the localized cancelled string, so a missing row, which gives
                    // null, also counts as not cancelled.
                    if (command.ExecuteScalar()?.ToString() != Strings.StrCancelled)
                    {
                        POSMessageBoxOK.Show(Strings.MsgPayLaterWarning);
                        return;
                    }
                }
                // Nothing is written back; the row stays as it was found.
                ResetMovedBackOrder();
                MainSnackbar.MessageQueue.Enqueue(Strings.MsgOrderHasBeenCancelled);
                return;
            }
            if (await Confirm(Strings.MsgCancelActiveOrder))
            {
                // Only the screen is reset, since a new order is not saved before finalising.
                ResetOrder();
                MainSnackbar.MessageQueue.Enqueue(Strings.MsgOrderHasBeenCancelled);
                ItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private async System.Threading.Tasks.Task<bool> Confirm(string message)
        {
            // Any result other than Yes, including null, counts as No.
            return await Ask(message, Strings.BtnYes, Strings.BtnNo, false) == "Yes";
        }

        // The dialog's answer is the Tag of the button pressed: "Yes", "Pay Later" or "No"
        private async System.Threading.Tasks.Task<string> Ask(string message, string yes, string no, bool offerPayLater)
        {
            txtMessage.Text = message;
            // Right-to-left cultures flip the message text direction.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                txtMessage.FlowDirection = FlowDirection.RightToLeft;
            btnDialogYes.Content = yes;
            // The Pay Later button is shown only when the caller offers it, as finalising does.
            btnDialogPayLater.Visibility = offerPayLater ? Visibility.Visible : Visibility.Collapsed;
            btnDialogNo.Content = no;
            // Completes when DialogButton_Click closes the host with a button's Tag; a result that
            // is not a string becomes null.
            return await DialogHostEx.ShowDialog(MainDialogHost, null) as string;
        }

        private void DialogButton_Click(object sender, RoutedEventArgs e)
        {
            // The pressed button is both the parameter source and the command target, so the close
            // reaches the DialogHost that contains it.
            DialogHost.CloseDialogCommand.Execute((sender as Button)?.Tag, sender as Button);
        }

        // Ready for the next order, with no order moved back from Pay Later held any more
        private void ResetMovedBackOrder()
        {
            isDineInOrderActive = false;
            dineIn_OrderNo = 0;
            invoiceId = 0;
            // ResetOrder also clears transferredOrderId, which completes dropping the moved-back
            // order.
            ResetOrder();
        }

        // Ready for the next order
        private void ResetOrder()
        {
            transferredOrderId = 0;
            // A new list rather than Clear, so the old list object is left as it was.
            orderItems = new List<OrderItem>();
            OrderNo = 0;
            InvoiceNo = "0";
            CustomerDetails = "";
            cmbOrderType.IsEnabled = true;
            // Back to takeout; changing the index fires cmbOrderType_SelectionChanged, which hides
            // the dine-in fields.
            cmbOrderType.SelectedIndex = Takeout;
            txtTableNo.Text = "";
            txtGuests.Text = "";
            txtCustomer.Text = "";
            txtDiscount.Text = "0";
            txtTip.Text = "0";
            // Rebinds the grid and recomputes totals, giving zeros and an empty order caption.
            RefreshOrderList();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any input that contains a character other than 0 to 9.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NumberValidationTextBoxWithDecimal(object sender, TextCompositionEventArgs e)
        {
            // Tests the text as it would read after the insert: digits with at most one point and
            // up to four decimals. For example 12.3456 and .5 pass, while 12.34567 and 1.2.3 are
            // blocked.
            Regex regex = new Regex(@"^[.][0-9]{0,4}$|^[0-9]*[.]{0,1}[0-9]{0,4}$");
            e.Handled = !regex.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
        }
    }
}
