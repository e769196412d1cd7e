/*
 * Completes an invoice from a dialog. The save handler turns the order-type and payment selections
 * into localized and English values. While the invoice is still incomplete it first takes stock
 * for the order's items, in its own transaction on a separate connection, and a failed stock
 * removal stops the save. It then marks the order completed in the Orders table and asks the
 * owning reports view to reload. The window follows the current UI culture's text direction.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Input;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for EditInvoice.xaml
    /// </summary>
    public partial class EditInvoice : Window
    {
        /// <summary>
        /// The reports view that opened this dialog; its invoice list is reloaded after a
        /// successful save.
        /// </summary>
        ReportsControl reportControl;
        /// <summary>
        /// Primary key of the Orders row that the save updates.
        /// </summary>
        int Id {  get; set; }
        /// <summary>
        /// Compared with the localized incomplete string; any other value makes the save skip stock
        /// removal.
        /// </summary>
        string Status { get; set; }
        /// <summary>
        /// Lines whose MenuItemId and Quantity drive the stock decrements in DestockItems.
        /// </summary>
        List<OrderItem> orderItems { get; set; }

        public EditInvoice(ReportsControl reportControl, int id, List<OrderItem> orderItems, string status)
        {
            InitializeComponent();
            this.reportControl = reportControl;
            Id = id;
            this.orderItems = orderItems;
            Status = status;
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
        }
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 maps to Takeout and 1 to Dine-in, and any other index, including -1 with
                // nothing selected, falls through to Delivery. These English values go to the _En
                // columns, while the combo's displayed text goes to the localized ones.
                string orderType = cmbOrderType.SelectedIndex == 0 ? "Takeout" : cmbOrderType.SelectedIndex == 1 ? "Dine-in" : "Delivery";
                string paymentType = cmbPaymentMethod.SelectedIndex == 0 ? "Cash" : cmbPaymentMethod.SelectedIndex == 1 ? "Card" : "Pay Later";
                // Only Pay Later leaves the order unpaid; Cash and Card mark it paid.
                string paymentStatus = paymentType == "Pay Later" ? RestaurantPOS.Resources.Strings.StrUnpaid : RestaurantPOS.Resources.Strings.StrPaid;

                // The stock is taken first: an order whose stock could not be taken is not completed
                if (Status == RestaurantPOS.Resources.Strings.StrIncomplete && !DestockItems())
                {
                    return;
                }
                string dbPath = MainWindow.DatabaseFile;
                using (var conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    // SQLite works NetValue out from the row's own totals, so TotalAmount 50 and
                    // TotalDiscount 5 give 45.
                    cmd.CommandText = @"UPDATE Orders SET Status = 'Completed', OrderType = @orderType, 
                        OrderType_En = @orderTypeEn, PaymentMethod = @paymentMethod, PaymentMethod_En = @paymentMethodEn, 
                        NetValue = TotalAmount - TotalDiscount, PaymentStatus = @paymentStatus, IsCounted = 1 WHERE Id = @orderId";
                    cmd.Parameters.AddWithValue("@orderType", cmbOrderType.Text);
                    cmd.Parameters.AddWithValue("@orderTypeEn", orderType);
                    cmd.Parameters.AddWithValue("@paymentMethod", cmbPaymentMethod.Text);
                    cmd.Parameters.AddWithValue("@paymentMethodEn", paymentType);
                    cmd.Parameters.AddWithValue("@paymentStatus", paymentStatus);
                    cmd.Parameters.AddWithValue("@orderId", Id);
                    cmd.ExecuteNonQuery();
                }
                this.reportControl.RefreshInvoices();
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Subtracts each item's quantity from its menu item's Stock inside one transaction and
        /// returns whether it committed. If any update throws, every decrement made so far is
        /// rolled back and the error is shown, so stock is never reduced for only part of the
        /// order. An empty item list commits nothing and returns true.
        /// </summary>
        private bool DestockItems()
        {
            string dbPath = MainWindow.DatabaseFile;
            using (var conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in this.orderItems)
                        {
                            // Quantity 2 against Stock 10 leaves Stock 8. An unknown MenuItemId
                            // matches no row and raises no error.
                            using (var cmd = new SQLiteCommand("UPDATE MenuItems SET Stock = Stock - @AddStock WHERE Id = @Id", conn))
                            {
                                cmd.Parameters.AddWithValue("@AddStock", item.Quantity);
                                cmd.Parameters.AddWithValue("@Id", item.MenuItemId);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();  // Commit the transaction if successful
                        return true;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();  // Rollback if there's an error
                        POSMessageBoxOK.Show(RestaurantPOS.Resources.Strings.MsgTransactionRolledBackDueError + ": " + ex.Message);
                        return false;
                    }
                }
            }
        }
    }
}
