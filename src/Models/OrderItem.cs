using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace RestaurantPOS
{
    public static class HelperClass
    {
        public static decimal CalculateTotalTax(int InvoiceId, decimal discount)
        {
            try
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
                            while (reader.Read())
                            {
                                totalTax += Convert.ToDecimal(reader["TotalTax"]);
                            }
                        }
                    }
                }

                return totalTax;
            }
            catch (Exception)
            {
                return 0m;
            }
        }
        public static decimal CalculateTotalTax(IEnumerable<OrderItem> items, decimal discount)
        {
            if (items == null) return 0m;

            decimal discountRate = discount / 100m;

            return items.Sum(i => (i.UnitPrice * (1 - discountRate)) * (i.UnitTax / 100m) * i.Quantity);
        }
    }
}
