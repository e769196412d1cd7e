/*
 * One report row: sales, tips and transaction count for a payment type.
 */
namespace RestaurantPOS.Models;

public class PaymentMethodSalesRow
{
    public string PaymentType { get; set; } = "";
    public decimal Sales { get; set; }
    public decimal Tips { get; set; }
    public int Transactions { get; set; }
}
