/*
 * Stored record of a processed termination, with the same amounts as TerminationCalculation but
 * without the daily rate, day counts and notes. It adds the reason, who processed it and when.
 */
namespace RestaurantPOS.Models;

public class TerminationRecord
{
    public long Id { get; set; }
    public long EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime TerminationDate { get; set; }
    public decimal WeeklyPay { get; set; }
    public decimal PendingWage { get; set; }
    public decimal AguinaldoProportional { get; set; }
    public decimal VacationPay { get; set; }
    public decimal VacationPremium { get; set; }
    public decimal SeniorityPremium { get; set; }
    public decimal FiniquitoTotal { get; set; }
    public decimal GrandTotal { get; set; }
    public string Reason { get; set; } = "";
    public string ProcessedBy { get; set; } = "";
    public DateTime ProcessedAt { get; set; }
}
