/*
 * Works out order tax and hands a paid order to the back office, all against the SQLite file named
 * by MainWindow.DatabaseFile. There are two tax overloads that use the same formula: one reads
 * stored OrderItems rows for an invoice, and the other works on OrderItem objects already in
 * memory. RecordPayment reads the order header and its items on one connection. It turns them into
 * a PaymentRecord plus a list of items and passes both to DatabaseService.SavePayment. The cashier
 * name comes from the static HeaderBarControl.CurrentUser, so it is whoever the header bar was
 * last built for.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using static System.Net.Mime.MediaTypeNames;

namespace RestaurantPOS
{
    public static class HelperClass
    {
        /// <summary>
        /// The discount is a percentage that is taken off the line total before that line's UnitTax
        /// percentage is applied. For example, Quantity 2, UnitPrice 10, discount 10 and UnitTax 15
        /// gives (20 - 2) * 15 / 100 = 2.7.
        /// </summary>
        public static decimal CalculateTotalTax(int InvoiceId, decimal discount)
        {
            string databasePath = MainWindow.DatabaseFile;
            string connectionString = $"Data Source={databasePath};Version=3;";
            decimal totalTax = 0;

            // Use a parameterized query to prevent SQL injection
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand(@"SELECT 
                                    OrderId,
                                    SUM(((Quantity * UnitPrice) - (Quantity * UnitPrice * @discount / 100)) * UnitTax / 100) AS TotalTax
                                FROM OrderItems
                                WHERE OrderId = @invoiceId
                                GROUP BY OrderId;", conn))
                {
                    command.Parameters.AddWithValue("@discount", discount);
                    command.Parameters.AddWithValue("@invoiceId", InvoiceId);
                    using (var reader = command.ExecuteReader())
                    {
                        // GROUP BY OrderId yields at most one row, so this loop adds once or not
                        // at all. An invoice with no items returns 0.
                        while (reader.Read())
                        {
                            totalTax += Convert.ToDecimal(reader["TotalTax"]);
                        }
                    }
                }
            }

            return totalTax;
        }
        public static decimal CalculateTotalTax(IEnumerable<OrderItem> items, decimal discount)
        {
            if (items == null) return 0m;

            decimal discountRate = discount / 100m;

            // This is the same formula as the SQL overload, worked per unit. With the numbers
            // above, 10 * 0.9 * 0.15 * 2 = 2.7.
            return items.Sum(i => (i.UnitPrice * (1 - discountRate)) * (i.UnitTax / 100m) * i.Quantity);
        }

        // A paid POS order reaches the back office's Payments and SaleItems (sales, business day)
        public static void RecordPayment(int orderId)
        {
            PaymentRecord payment = null;
            var items = new List<OrderItem>();
            using (SQLiteConnection conn = new SQLiteConnection($"Data Source={MainWindow.DatabaseFile};Version=3;"))
            {
                conn.Open();
                using (var command = new SQLiteCommand("SELECT TableNumber, InvoiceNumber, PaymentMethod_En, NetValue, Tip FROM Orders WHERE Id = @id;", conn))
                {
                    command.Parameters.AddWithValue("@id", orderId);
                    using (var reader = command.ExecuteReader())
                    {
                        // An unknown order id returns here and nothing is saved. The using blocks
                        // still dispose the reader, command and connection.
                        if (!reader.Read())
                            return;
                        decimal netValue = Convert.ToDecimal(reader["NetValue"]);
                        decimal tip = Convert.ToDecimal(reader["Tip"]);
                        // TotalPaid is the net value plus the tip, so NetValue 50 and Tip 5 give
                        // 55. The payment method is upper-cased before it is stored.
                        payment = new PaymentRecord
                        {
                            TableNumber = reader["TableNumber"].ToString(),
                            OrderGroupName = reader["InvoiceNumber"].ToString(),
                            PaymentMethod = reader["PaymentMethod_En"].ToString().ToUpperInvariant(),
                            BaseAmount = netValue,
                            TipAmount = tip,
                            TotalPaid = netValue + tip,
                            PosUserName = HeaderBarControl.CurrentUser,
                            CreatedAt = DateTime.Now
                        };
                    }
                }
                using (var command = new SQLiteCommand("SELECT MenuItemName, MenuItemCategory, Quantity, UnitPrice FROM OrderItems WHERE OrderId = @id;", conn))
                {
                    command.Parameters.AddWithValue("@id", orderId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each saved item carries only name, category, quantity and unit
                            // price. Tax fields keep their defaults.
                            items.Add(new OrderItem
                            {
                                Name = reader["MenuItemName"].ToString(),
                                Category = reader["MenuItemCategory"].ToString(),
                                Quantity = Convert.ToInt32(reader["Quantity"]),
                                UnitPrice = Convert.ToDecimal(reader["UnitPrice"])
                            });
                        }
                    }
                }
            }
            // SavePayment runs after the connection above is closed, so it does not share that
            // connection.
            DatabaseService.SavePayment(payment, items);
        }
    }
}
