namespace RestaurantPOS.Models;

public class VacationPlanOverviewRow
{
    public long EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public DateTime VacationDate { get; set; }
}
