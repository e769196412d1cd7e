/*
 * Data holder for an employee's schedule, weekly pay, start date and active or terminated state.
 */
namespace RestaurantPOS.Models;

public class EmployeeConfig
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string DayOff { get; set; } = "";
    public string WorkHours { get; set; } = "";
    public string WorkDays { get; set; } = "";
    public string WorkStartTime { get; set; } = "";
    public string WorkEndTime { get; set; } = "";
    public decimal WeeklyPay { get; set; }
    public DateTime StartDate { get; set; }
    public int WeeklyPayDay { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime? TerminationDate { get; set; }

    private static readonly string[] PayDayNames = { "일요일", "월요일", "화요일", "수요일", "목요일", "금요일", "토요일" };

    /// <summary>
    /// WeeklyPayDay picks one of the seven names, and Math.Clamp pulls out-of-range values to the
    /// nearest end: 9 gives index 6 and -2 gives index 0, so the getter never throws.
    /// </summary>
    public string WeeklyPayDayText => PayDayNames[Math.Clamp(WeeklyPayDay, 0, 6)];
}
