/*
 * Data holder for one recorded expense; TemplateId is nullable, so an expense can exist without a
 * template.
 */
namespace RestaurantPOS.Models;

public class ExpenseRecord
{
    public long Id { get; set; }
    public DateTime ExpenseDate { get; set; }
    public long? TemplateId { get; set; }
    public string Description { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal Amount { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}
