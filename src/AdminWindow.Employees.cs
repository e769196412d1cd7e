/*
 * Manages the employee roster in the admin window: the add, edit and delete dialogs change the
 * shared Employees list, which is written through DatabaseService after each change, and the
 * dependent vacation, POS-user and detail views are refreshed afterwards. Selecting a row fills a
 * detail panel that combines schedule text, vacation entitlement for the current service year,
 * used and planned vacation dates, and a weekly payroll estimate built from attendance records.
 * Each time that panel is filled, the computed payroll snapshot is also saved, so viewing an
 * employee writes to the database.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS;

public partial class AdminWindow
{
    private void Attendance_Click(object sender, RoutedEventArgs e)
    {
        // The list is saved before the dialog opens so the stored employees match what the
        // attendance window receives. Afterwards the vacation rows and both detail panels are
        // rebuilt, because attendance feeds the vacation and payroll figures.
        DatabaseService.SaveEmployees(Employees);
        AttendanceWindow window = new(Employees)
        {
            Owner = this
        };

        window.ShowDialog();
        RefreshVacationEmployeeRows();
        RefreshSelectedEmployeeDetail();
        RefreshSelectedVacationDetail();
    }

    private void AddEmployee_Click(object sender, RoutedEventArgs e)
    {
        EmployeeEditWindow window = new(null)
        {
            Owner = this
        };

        if (window.ShowDialog() != true)
        {
            return;
        }

        // After saving, the list is replaced with what the database returns, so the grid holds the
        // stored records rather than the dialog's instance.
        Employees.Add(window.Employee);
        DatabaseService.SaveEmployees(Employees);
        Employees.Clear();
        foreach (EmployeeConfig employee in DatabaseService.LoadEmployees())
        {
            Employees.Add(employee);
        }

        RefreshVacationEmployeeRows();
        RefreshPosUserManagement();
        // The new entry is found again by name, so when several employees share that name the
        // first match is selected.
        EmployeeConfig? added = Employees.FirstOrDefault(x => x.Name == window.Employee.Name);
        if (added != null)
        {
            EmployeeListGrid.SelectedItem = added;
        }
    }

    private void EditEmployee_Click(object sender, RoutedEventArgs e)
    {
        if (EmployeeListGrid.SelectedItem is not EmployeeConfig selected)
        {
            MessageBox.Show("수정할 직원을 먼저 선택하세요.", "직원 정보수정");
            return;
        }

        EmployeeEditWindow window = new(selected)
        {
            Owner = this
        };

        if (window.ShowDialog() != true)
        {
            return;
        }

        // Fields are copied onto the selected instance instead of replacing it, which keeps that
        // object and its Id in Employees. The grids are then refreshed explicitly so their rows
        // redraw the copied values.
        EmployeeConfig updated = window.Employee;
        selected.Name = updated.Name;
        selected.StartDate = updated.StartDate;
        selected.WorkDays = updated.WorkDays;
        selected.DayOff = updated.DayOff;
        selected.WorkStartTime = updated.WorkStartTime;
        selected.WorkEndTime = updated.WorkEndTime;
        selected.WorkHours = updated.WorkHours;
        selected.WeeklyPay = updated.WeeklyPay;
        selected.WeeklyPayDay = updated.WeeklyPayDay;

        DatabaseService.SaveEmployees(Employees);
        RefreshVacationEmployeeRows();
        RefreshPosUserManagement();
        RefreshSelectedEmployeeDetail();
        EmployeeListGrid.Items.Refresh();
        TerminationEmployeeGrid.Items.Refresh();
        MessageBox.Show("직원 정보를 수정했습니다.", "직원 정보수정");
    }

    private void DeleteEmployee_Click(object sender, RoutedEventArgs e)
    {
        if (EmployeeListGrid.SelectedItem is not EmployeeConfig selected)
        {
            return;
        }

        if (MessageBox.Show(selected.Name + " 직원을 목록에서 삭제하시겠습니까?\n기존 출결/휴가 기록은 감사 추적을 위해 DB에 남아 있습니다.", "직원 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        Employees.Remove(selected);
        DatabaseService.SaveEmployees(Employees);
        RefreshVacationEmployeeRows();
        RefreshPosUserManagement();
        ClearEmployeeDetail();
    }

    private void EmployeeListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshSelectedEmployeeDetail();
    }

    private void RefreshSelectedEmployeeDetail()
    {
        // The null-conditional check tolerates a grid that does not exist yet. With no selection,
        // the panel is cleared instead.
        if (EmployeeListGrid?.SelectedItem is not EmployeeConfig employee)
        {
            ClearEmployeeDetail();
            return;
        }

        EmployeeNameText.Text = employee.Name;
        EmployeeStartDateText.Text = employee.StartDate.ToString("yyyy-MM-dd");
        EmployeeScheduleText.Text = BuildScheduleText(employee);
        EmployeeWorkTimeText.Text = employee.WorkStartTime + " - " + employee.WorkEndTime;

        // Entitlement counts completed service years. Used days are only those from the latest
        // start-date anniversary through today, while planned days are all dates from today
        // onward, so today's date can appear in both lists.
        int earnedDays = GetLegalVacationDays(employee.StartDate, DateTime.Today);
        DateTime cycleStart = GetCurrentVacationCycleStart(employee.StartDate, DateTime.Today);
        var usedDays = DatabaseService.GetUsedVacationDates(employee.Id).Where(x => x >= cycleStart && x <= DateTime.Today).ToList();
        EmployeeVacationText.Text = $"{earnedDays}일 발생 / {usedDays.Count}일 사용";

        var plannedDays = DatabaseService.GetVacationPlanDates(employee.Id)
            .Where(x => x >= DateTime.Today)
            .OrderBy(x => x)
            .ToList();

        string usedList = usedDays.Count == 0
            ? "-"
            : string.Join(", ", usedDays.Select(x => x.ToString("MM-dd")));

        string planList = plannedDays.Count == 0
            ? "-"
            : string.Join(", ", plannedDays.Select(x => x.ToString("MM-dd")));

        EmployeeVacationDatesText.Text = "사용: " + usedList + "\n예정: " + planList;
        EmployeeWeeklyPayText.Text = $"${employee.WeeklyPay:N2}";
        EmployeePayDayText.Text = employee.WeeklyPayDayText;

        // The snapshot is persisted every time the panel is filled, including on each selection
        // change.
        EmployeePayrollSnapshot payroll = CalculatePayroll(employee);
        EmployeePayrollPeriodText.Text = $"{payroll.PeriodStart:yyyy-MM-dd} ~ {payroll.PeriodEnd:yyyy-MM-dd} · 오늘까지 {payroll.AccruedDays}일 · 결근 {payroll.AbsentDays}일 · 휴가 {payroll.VacationDays}일";
        EmployeeDailyRateText.Text = $"${payroll.DailyRate:N2}";
        EmployeePayrollBaseText.Text = $"${payroll.BaseAccrued:N2}";
        EmployeeVacationPremiumText.Text = $"+ ${payroll.VacationPremium:N2}";
        EmployeePayrollTotalText.Text = $"${payroll.TotalAccrued:N2}";
        DatabaseService.SavePayrollSnapshot(payroll);
    }

    private void ClearEmployeeDetail()
    {
        if (EmployeeNameText == null)
        {
            return;
        }

        EmployeeNameText.Text = "직원을 선택하세요";
        EmployeeStartDateText.Text = "-";
        EmployeeScheduleText.Text = "-";
        EmployeeWorkTimeText.Text = "-";
        EmployeeVacationText.Text = "-";
        EmployeeVacationDatesText.Text = "-";
        EmployeeWeeklyPayText.Text = "-";
        EmployeePayDayText.Text = "-";
        EmployeePayrollPeriodText.Text = "-";
        EmployeeDailyRateText.Text = "-";
        EmployeePayrollBaseText.Text = "-";
        EmployeeVacationPremiumText.Text = "-";
        EmployeePayrollTotalText.Text = "-";
    }

    private static EmployeePayrollSnapshot CalculatePayroll(EmployeeConfig employee)
    {
        DateTime today = DateTime.Today;
        // DayOfWeek numbers Sunday as 0, so the pay day is clamped to 0..6 and the period runs up
        // to the next pay day, or to today when today is the pay day. With pay day 5 and today
        // Wednesday (3), (5 - 3 + 7) % 7 = 2, so the period ends Friday and starts the Saturday
        // before. A start date inside the period moves its start forward.
        int daysUntilPayDay = ((Math.Clamp(employee.WeeklyPayDay, 0, 6) - (int)today.DayOfWeek) + 7) % 7;
        DateTime periodEnd = today.AddDays(daysUntilPayDay);
        DateTime periodStart = periodEnd.AddDays(-6);
        if (employee.StartDate.Date > periodStart)
        {
            periodStart = employee.StartDate.Date;
        }

        // Because periodEnd is never before today, effectiveEnd is today. An employee starting
        // after today gets 0 accrued days, and no attendance is queried for them or for an Id of 0
        // or below.
        DateTime effectiveEnd = today < periodEnd ? today : periodEnd;
        int accruedDays = periodStart <= effectiveEnd ? (effectiveEnd - periodStart).Days + 1 : 0;
        var records = employee.Id > 0 && accruedDays > 0
            ? DatabaseService.GetAttendance(employee.Id, periodStart, effectiveEnd)
            : new System.Collections.Generic.List<EmployeeAttendanceRecord>();
        int absentDays = records.Count(x => x.Status == "ABSENT");
        int vacationDays = records.Count(x => x.Status == "VACATION");

        // Pay accrues per calendar day at a seventh of WeeklyPay. Absences are subtracted, while
        // vacation days stay payable and add a 25% premium. Example: WeeklyPay 700 gives 100 a
        // day, so 5 accrued days with 1 absence and 1 vacation give a base of 400, a premium of 25
        // and a total of 425.
        decimal dailyRate = employee.WeeklyPay / 7m;
        int payableDays = Math.Max(0, accruedDays - absentDays);
        decimal baseAccrued = dailyRate * payableDays;
        decimal vacationPremium = dailyRate * vacationDays * 0.25m;

        return new EmployeePayrollSnapshot
        {
            EmployeeId = employee.Id,
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            DailyRate = dailyRate,
            AccruedDays = accruedDays,
            AbsentDays = absentDays,
            VacationDays = vacationDays,
            BaseAccrued = baseAccrued,
            VacationPremium = vacationPremium,
            TotalAccrued = baseAccrued + vacationPremium
        };
    }

    private static string BuildScheduleText(EmployeeConfig employee)
    {
        static string Label(string code) => code switch
        {
            "MON" => "월",
            "TUE" => "화",
            "WED" => "수",
            "THU" => "목",
            "FRI" => "금",
            "SAT" => "토",
            "SUN" => "일",
            _ => code
        };

        // A null WorkDays gives an empty list. Each comma-separated code is trimmed and mapped to
        // its short label, unknown codes pass through unchanged, and DayOff is shown as stored.
        string[] days = (employee.WorkDays ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string workDays = string.Join(", ", days.Select(Label));

        return "근무: " + workDays + " / 휴무: " + (string.IsNullOrWhiteSpace(employee.DayOff) ? "-" : employee.DayOff);
    }

    private static int GetLegalVacationDays(DateTime startDate, DateTime asOf)
    {
        if (startDate.Date > asOf.Date)
        {
            return 0;
        }

        // Counts completed years: the year difference drops by one if this year's anniversary is
        // still ahead.
        int years = asOf.Year - startDate.Year;
        if (startDate.Date.AddYears(years) > asOf.Date)
        {
            years--;
        }

        if (years < 1)
        {
            return 0;
        }

        // Up to five years gives 10 plus 2 per year, so 1 gives 12 and 5 gives 20. After that,
        // integer division adds two days per further five years: 6 and 10 give 22, and 11 gives
        // 24. Under one year gives 0.
        return years <= 5
            ? 10 + (years * 2)
            : 20 + (((years - 1) / 5) * 2);
    }

    private static DateTime GetCurrentVacationCycleStart(DateTime startDate, DateTime asOf)
    {
        if (startDate.Date > asOf.Date)
        {
            return startDate.Date;
        }

        // The anniversary in asOf's year clamps the day to that month's length, so a start on 29
        // February uses the 28th in non-leap years. If that anniversary is still ahead, the
        // previous year's becomes the cycle start. A future start date is returned unchanged.
        DateTime anniversary = new(asOf.Year, startDate.Month, Math.Min(startDate.Day, DateTime.DaysInMonth(asOf.Year, startDate.Month)));
        if (anniversary > asOf.Date)
        {
            anniversary = anniversary.AddYears(-1);
        }

        return anniversary;
    }
}
