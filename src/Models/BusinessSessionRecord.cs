/*
 * Plain data holder for one business session: its business date, open and close times, opening
 * cash, sales by payment kind, tips, totals, expected and counted cash, their difference, who
 * opened and closed it, and a status. It has no logic, so any relation between the totals is left
 * to whoever fills it.
 */
namespace RestaurantPOS.Models;

public class BusinessSessionRecord
{
    public long Id { get; set; }
    public string BusinessDate { get; set; } = "";
    public DateTime OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public decimal OpeningCash { get; set; }
    public decimal CashSales { get; set; }
    public decimal CreditSales { get; set; }
    public decimal DebitSales { get; set; }
    public decimal OtherSales { get; set; }
    public decimal CashTips { get; set; }
    public decimal CardTips { get; set; }
    public decimal TotalSales { get; set; }
    public decimal ExpectedCash { get; set; }
    public decimal ActualCash { get; set; }
    public decimal Difference { get; set; }
    public string OpenedBy { get; set; } = "";
    public string ClosedBy { get; set; } = "";
    public string Status { get; set; } = "";
}
