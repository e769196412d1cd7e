/*
 * Data holder for one item line of an open order, keeping Quantity and SubmittedQuantity side by
 * side with price, discount and tax flags; nothing here ties the two quantities together.
 */
namespace RestaurantPOS.Models;

public class OpenOrderItemSnapshot
{
    public string ProductName { get; set; } = "";
    public string Category { get; set; } = "";
    public string Memo { get; set; } = "";
    public string PrinterTarget { get; set; } = "";
    public int Quantity { get; set; }
    public int SubmittedQuantity { get; set; }
    public decimal UnitPrice { get; set; }
    public bool IsDiscounted { get; set; }
    public bool IvaApplicable { get; set; }
}
