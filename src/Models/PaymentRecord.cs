/*
 * Data holder for one payment on a table's order group: method and card type, base, tip and total
 * amounts, cash received and change, the POS user and the time. PosUserName is nullable while
 * PosUserId is not.
 */
namespace RestaurantPOS.Models;

public class PaymentRecord
{
    public string TableNumber { get; set; } = "";
    public string OrderGroupName { get; set; } = "";
    public string PaymentMethod { get; set; } = "";
    public string CardType { get; set; } = "";
    public decimal BaseAmount { get; set; }
    public decimal TipAmount { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal CashReceived { get; set; }
    public decimal ChangeAmount { get; set; }
    public long PosUserId { get; set; }
    public string? PosUserName { get; set; }
    public DateTime CreatedAt { get; set; }
}
