/*
 * Plain data holder for one audit entry: when, which employee, what action, which table and
 * free-text details.
 */
namespace RestaurantPOS.Models;

public class AuditLogRecord
{
    public long Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Employee { get; set; } = "";
    public string Action { get; set; } = "";
    public string TableNumber { get; set; } = "";
    public string Details { get; set; } = "";
}
