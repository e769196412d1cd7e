/*
 * Data holder for a POS login; IsEmployeeLinked is true exactly when EmployeeId has a value.
 */
namespace RestaurantPOS.Models;

public class PosUser
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Pin { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public long? EmployeeId { get; set; }

    public bool IsEmployeeLinked => EmployeeId.HasValue;
}
