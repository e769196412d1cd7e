/*
 * Data holder for one employee's attendance on one work date, with status and early-leave time as
 * strings.
 */
namespace RestaurantPOS.Models;

public class EmployeeAttendanceRecord
{
    public long Id { get; set; }
    public long EmployeeId { get; set; }
    public DateTime WorkDate { get; set; }
    public string Status { get; set; } = "";
    public string EarlyLeaveTime { get; set; } = "";
}
