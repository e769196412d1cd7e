/*
 * One sold line tied to a payment by PaymentId; LineTotal is stored as given, not computed here
 * from quantity and price.
 */
namespace RestaurantPOS.Models;

public class SaleManagementItem
{
    public long Id { get; set; }
    public long PaymentId { get; set; }
    public string ProductName { get; set; } = "";
    public string Category { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal LineTotal { get; set; }
}
