/*
 * One report row: sales, tips and transactions for a period label.
 */
namespace RestaurantPOS.Models;

public class SalesSummaryRow
{
    public string Period { get; set; } = "";
    public decimal Sales { get; set; }
    public decimal Tips { get; set; }
    public int Transactions { get; set; }
}
