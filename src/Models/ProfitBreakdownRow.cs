/*
 * One report row of a profit breakdown: type, description and amount.
 */
namespace RestaurantPOS.Models;

public class ProfitBreakdownRow
{
    public string Type { get; set; } = "";
    public string Description { get; set; } = "";
    public decimal Amount { get; set; }
}
