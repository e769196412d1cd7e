/*
 * Data holder for a computed termination settlement: dates, weekly and daily pay, pending wage,
 * proportional aguinaldo, vacation days used, accrued and payable, vacation pay and premium,
 * seniority premium, finiquito and grand totals, and notes. It performs no calculation itself.
 */
namespace RestaurantPOS.Models;

public class TerminationCalculation
{
    public long EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime TerminationDate { get; set; }
    public decimal WeeklyPay { get; set; }
    public decimal DailyRate { get; set; }
    public decimal PendingWage { get; set; }
    public decimal AguinaldoProportional { get; set; }
    public int UsedVacationDays { get; set; }
    public int LegalVacationDaysAccrued { get; set; }
    public decimal VacationDaysPayable { get; set; }
    public decimal VacationPay { get; set; }
    public decimal VacationPremium { get; set; }
    public decimal SeniorityPremium { get; set; }
    public decimal FiniquitoTotal { get; set; }
    public decimal GrandTotal { get; set; }
    public string Notes { get; set; } = "";
}
