namespace RestaurantPOS.Models;

public class VacationEmployeeViewRow
{
    public long EmployeeId { get; set; }
    public string Name { get; set; } = "";
    public int EntitledDays { get; set; }
    public int UsedDays { get; set; }
}
