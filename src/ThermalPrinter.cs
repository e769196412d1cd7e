/*
 * Builds a plain-text receipt from an order's number, line items and money totals, then shows it
 * in a WPF message box; no printer is addressed here. The totals arrive ready-made, and nothing
 * recomputes them from the items.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Text;

namespace RestaurantPOS
{
    public static class ThermalPrinter
    {
        public static void PrintReceipt(string orderNumber, List<OrderItem> items, decimal subtotal, decimal discount, decimal tip, decimal total)
        {
            StringBuilder receipt = new StringBuilder();
            receipt.AppendLine("RESTAURANT NAME");
            receipt.AppendLine("----------------------------");
            receipt.AppendLine("Order #: " + orderNumber);
            // The "g" format gives the current culture's short date plus short time, so the layout
            // follows the machine's locale.
            receipt.AppendLine("Date: " + DateTime.Now.ToString("g"));
            receipt.AppendLine("----------------------------");

            foreach (var item in items)
            {
                // Each line shows the unit price, not quantity times price; "0.00" forces two
                // decimals, so 4.5 prints as $4.50.
                receipt.AppendLine($"{item.Name} x{item.Quantity} @ ${item.Price:0.00}");
            }

            receipt.AppendLine("----------------------------");
            receipt.AppendLine($"Subtotal: ${subtotal:0.00}");
            receipt.AppendLine($"Discount: ${discount:0.00}");
            receipt.AppendLine($"Tip: ${tip:0.00}");
            receipt.AppendLine($"Total: ${total:0.00}");
            receipt.AppendLine("----------------------------");
            receipt.AppendLine("Thank you for your business!");

            System.Windows.MessageBox.Show(receipt.ToString(), "Receipt", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
