/*
 * Data holder for one employee's accrued pay over a period: daily rate, day counts by kind, and
 * base, vacation premium and total amounts, none of which it computes.
 */
namespace RestaurantPOS.Models;

public class EmployeePayrollSnapshot
{
    public long EmployeeId { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal DailyRate { get; set; }
    public int AccruedDays { get; set; }
    public int AbsentDays { get; set; }
    public int VacationDays { get; set; }
    public decimal BaseAccrued { get; set; }
    public decimal VacationPremium { get; set; }
    public decimal TotalAccrued { get; set; }
}
