/*
 * Data holder for a session's running figures: opening cash, sales by payment kind, tips, total,
 * expected cash and a transaction count. Unlike BusinessSessionRecord it has no close time,
 * counted cash or user names.
 */
namespace RestaurantPOS.Models;

public class BusinessSessionSummary
{
    public long SessionId { get; set; }
    public string BusinessDate { get; set; } = "";
    public DateTime OpenedAt { get; set; }
    public decimal OpeningCash { get; set; }
    public decimal CashSales { get; set; }
    public decimal CreditSales { get; set; }
    public decimal DebitSales { get; set; }
    public decimal OtherSales { get; set; }
    public decimal CashTips { get; set; }
    public decimal CardTips { get; set; }
    public decimal TotalSales { get; set; }
    public decimal ExpectedCash { get; set; }
    public int Transactions { get; set; }
}
