/*
 * Flat data holder for one pending cancellation: group, product, printer target, memo, quantity
 * and unit price.
 */
namespace RestaurantPOS.Models;

public class OpenCancellationSnapshot
{
    public string OrderGroupName { get; set; } = "";
    public string ProductName { get; set; } = "";
    public string PrinterTarget { get; set; } = "";
    public string Memo { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}
