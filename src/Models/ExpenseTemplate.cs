/*
 * Data holder for a reusable expense; each new instance starts as GENERAL, MONTHLY and active.
 */
namespace RestaurantPOS.Models;

public class ExpenseTemplate
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Category { get; set; } = "GENERAL";
    public decimal DefaultAmount { get; set; }
    public string Frequency { get; set; } = "MONTHLY";
    public bool IsActive { get; set; } = true;
}
