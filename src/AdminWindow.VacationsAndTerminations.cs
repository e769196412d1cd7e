/*
 * Drives two admin tabs of this window: per-employee vacation tracking and termination settlement.
 * The vacation side builds summary rows from Employees and the database, and keeps the grid
 * selection across rebuilds. It fills used and planned date lists for the selected row, opens
 * VacationPlanWindow to add or edit dates, and refreshes everything when that dialog reports a
 * database save. The termination side recomputes a TerminationCalculation into the shared
 * _currentTerminationCalculation field whenever the selected employee or date changes, and the
 * detail, document and process actions recompute it before using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using RestaurantPOS.Models;
using RestaurantPOS.Services;

using System.Text.Json;
using System.Windows.Documents;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;

namespace RestaurantPOS
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// Rebuilds the summary rows from scratch. The selected employee id is captured before
        /// Clear because clearing the bound collection drops the grid's selection.
        /// </summary>
        private void RefreshVacationEmployeeRows()
        {
            var selectedEmployeeId = (VacationEmployeeGrid?.SelectedItem as VacationEmployeeViewRow)?.EmployeeId ?? 0;

            VacationEmployeeRows.Clear();

            foreach (var emp in Employees)
            {
                // Employees with a non-positive Id are not queried and show zero used days.
                // UsedDays counts every stored used date, past or future, while the detail view
                // splits dates by today.
                var used = emp.Id <= 0 ? 0 : DatabaseService.GetUsedVacationDates(emp.Id).Count;
                var entitled = GetLegalVacationDays(emp.StartDate, DateTime.Today);

                VacationEmployeeRows.Add(new VacationEmployeeViewRow
                {
                    EmployeeId = emp.Id,
                    Name = emp.Name,
                    EntitledDays = entitled,
                    UsedDays = used
                });
            }

            // Re-selection is by id, so it survives the rows being new objects. If the employee is
            // gone, FirstOrDefault yields null and nothing ends up selected.
            if (VacationEmployeeGrid != null && selectedEmployeeId > 0)
            {
                VacationEmployeeGrid.SelectedItem = VacationEmployeeRows.FirstOrDefault(x => x.EmployeeId == selectedEmployeeId);
            }
        }

        private void VacationEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshSelectedVacationDetail();
        }

        /// <summary>
        /// Maps the selected summary row back to the full employee record. Returns null when
        /// nothing is selected or the id is no longer in Employees.
        /// </summary>
        private EmployeeConfig? GetSelectedVacationEmployee()
        {
            if (VacationEmployeeGrid?.SelectedItem is not VacationEmployeeViewRow row)
                return null;

            return Employees.FirstOrDefault(x => x.Id == row.EmployeeId);
        }

        private void RefreshSelectedVacationDetail()
        {
            // Both lists are cleared first, so every exit path, including the early returns below,
            // leaves no dates from a previously selected employee.
            UsedVacationDateRows.Clear();
            PlannedVacationDateRows.Clear();

            // The null-conditional checks tolerate controls that are not yet created; the
            // assignments further down assume they exist.
            if (VacationEmployeeGrid?.SelectedItem is not VacationEmployeeViewRow row)
            {
                if (VacationEmployeeNameText != null) VacationEmployeeNameText.Text = "직원을 선택하세요";
                if (VacationBalanceText != null) VacationBalanceText.Text = "";
                if (PlannedVacationRemainingText != null) PlannedVacationRemainingText.Text = "";
                if (UsedVacationRemainingText != null) UsedVacationRemainingText.Text = "";
                if (AddPlannedVacationButton != null) AddPlannedVacationButton.IsEnabled = false;
                if (AddUsedVacationButton != null) AddUsedVacationButton.IsEnabled = false;
                return;
            }

            var employee = Employees.FirstOrDefault(x => x.Id == row.EmployeeId);
            if (employee == null) return;

            var allUsedDates = DatabaseService.GetUsedVacationDates(employee.Id);
            var allPlannedDates = DatabaseService.GetVacationPlanDates(employee.Id);

            // Dates up to and including today count as used and later ones as planned, whichever
            // table they came from. Distinct keeps one day from being counted twice. Used dates
            // are shown newest first, planned dates soonest first.
            var usedDates = allUsedDates
                .Where(x => x.Date <= DateTime.Today)
                .Distinct()
                .OrderByDescending(x => x)
                .ToList();

            var plannedDates = allPlannedDates
                .Where(x => x.Date > DateTime.Today)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            foreach (var date in usedDates)
            {
                UsedVacationDateRows.Add(new VacationDateRow
                {
                    VacationDate = date.Date
                });
            }

            foreach (var date in plannedDates)
            {
                PlannedVacationDateRows.Add(new VacationDateRow
                {
                    VacationDate = date.Date
                });
            }

            // Remaining is clamped at zero so the text never shows a negative balance. Example: 15
            // entitled, 4 used and 3 planned gives 8 remaining; with 10 used and 8 planned it
            // shows 0 and both add buttons are disabled.
            var entitled = row.EntitledDays;
            var remaining = Math.Max(0, entitled - usedDates.Count - plannedDates.Count);

            VacationEmployeeNameText.Text = employee.Name;
            VacationBalanceText.Text = $"총 휴가 {entitled}일 · 사용 {usedDates.Count}일 · 예정 {plannedDates.Count}일 · 남음 {remaining}일";
            UsedVacationRemainingText.Text = $"추가 가능 {remaining}일";
            PlannedVacationRemainingText.Text = $"추가 가능 {remaining}일";

            AddUsedVacationButton.IsEnabled = remaining > 0;
            AddPlannedVacationButton.IsEnabled = remaining > 0;
        }

        /// <summary>
        /// Re-reads the database instead of the displayed lists, so the add handlers check the
        /// balance as stored right now. Unlike the detail view it applies no Distinct, so duplicate
        /// stored dates lower the result.
        /// </summary>
        private int GetVacationRemainingDays(VacationEmployeeViewRow row, EmployeeConfig employee)
        {
            var used = DatabaseService.GetUsedVacationDates(employee.Id)
                .Count(x => x.Date <= DateTime.Today);
            var planned = DatabaseService.GetVacationPlanDates(employee.Id)
                .Count(x => x.Date > DateTime.Today);

            return Math.Max(0, row.EntitledDays - used - planned);
        }

        /// <summary>
        /// Sets the selection and then refreshes the detail explicitly, so the detail follows even
        /// if the grid raises no SelectionChanged for the same employee.
        /// </summary>
        private void RefreshVacationAfterChange(long employeeId)
        {
            RefreshVacationEmployeeRows();
            VacationEmployeeGrid.SelectedItem = VacationEmployeeRows.FirstOrDefault(x => x.EmployeeId == employeeId);
            RefreshSelectedVacationDetail();
        }

        private void AddUsedVacation_Click(object sender, RoutedEventArgs e)
        {
            var employee = GetSelectedVacationEmployee();
            if (employee == null)
            {
                MessageBox.Show("직원을 먼저 선택하세요.", "휴가", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The row is needed for its EntitledDays; the employee check above only proves that a
            // selection existed.
            if (VacationEmployeeGrid.SelectedItem is not VacationEmployeeViewRow row)
                return;

            var remaining = GetVacationRemainingDays(row, employee);
            if (remaining <= 0)
            {
                MessageBox.Show("남아 있는 휴가가 없어 사용한 휴가를 더 추가할 수 없습니다.", "휴가", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The remaining count is passed to the dialog. The two boolean arguments are swapped
            // relative to AddPlannedVacation_Click, and they and the title are the only
            // differences between the two dialogs.
            var win = new VacationPlanWindow(employee, null, false, true, remaining, "이미 사용한 휴가 추가")
            {
                Owner = this
            };

            win.ShowDialog();

            // Only a save reported by the dialog triggers a refresh; a cancelled dialog leaves the
            // tab as it was.
            if (win.SavedToDatabase)
            {
                RefreshVacationAfterChange(employee.Id);
            }
        }

        private void AddPlannedVacation_Click(object sender, RoutedEventArgs e)
        {
            var employee = GetSelectedVacationEmployee();
            if (employee == null)
            {
                MessageBox.Show("직원을 먼저 선택하세요.", "휴가", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (VacationEmployeeGrid.SelectedItem is not VacationEmployeeViewRow row)
                return;

            var remaining = GetVacationRemainingDays(row, employee);
            if (remaining <= 0)
            {
                MessageBox.Show("남아 있는 휴가가 없어 예정일을 더 추가할 수 없습니다.", "휴가", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var win = new VacationPlanWindow(employee, null, true, false, remaining, "사용 예정 휴가 추가")
            {
                Owner = this
            };

            win.ShowDialog();

            if (win.SavedToDatabase)
            {
                RefreshVacationAfterChange(employee.Id);
            }
        }

        private void EditVacationDate_Click(object sender, RoutedEventArgs e)
        {
            var employee = GetSelectedVacationEmployee();
            if (employee == null)
                return;

            // The date being edited comes from the clicked button's Tag. Any Tag that is not a
            // DateTime makes the click do nothing.
            if (sender is not Button button || button.Tag is not DateTime oldDate)
                return;

            // No remaining limit is passed, because editing changes an existing date rather than
            // adding one.
            var win = new VacationPlanWindow(employee, oldDate, false, false, null, "휴가 날짜 수정")
            {
                Owner = this
            };

            win.ShowDialog();
            if (!win.SavedToDatabase)
                return;

            // The try covers only the refresh after a save, not the dialog itself.
            try
            {
                RefreshVacationEmployeeRows();
                VacationEmployeeGrid.SelectedItem = VacationEmployeeRows.FirstOrDefault(x => x.EmployeeId == employee.Id);
                RefreshSelectedVacationDetail();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "휴가 수정 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteVacationDate_Click(object sender, RoutedEventArgs e)
        {
            var employee = GetSelectedVacationEmployee();
            if (employee == null)
                return;

            if (sender is not Button button || button.Tag is not DateTime date)
                return;

            // Uses the same today cutoff as the detail lists, so the confirmation labels the date
            // the way the list it appears in does.
            var kind = date.Date <= DateTime.Today ? "이미 사용한 휴가" : "사용 예정 휴가";

            var result = MessageBox.Show(
                $"{employee.Name}\n{date:yyyy-MM-dd} ({kind})\n\n이 휴가 날짜를 삭제하시겠습니까?",
                "휴가 삭제",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                // Deletes by employee and date, then rebuilds the rows and reselects the same
                // employee so both the summary counts and the detail lists reflect the deletion. A
                // database exception is shown in a message box.
                DatabaseService.DeleteVacationDate(employee.Id, date);
                RefreshVacationEmployeeRows();
                VacationEmployeeGrid.SelectedItem = VacationEmployeeRows.FirstOrDefault(x => x.EmployeeId == employee.Id);
                RefreshSelectedVacationDetail();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "휴가 삭제 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TerminationEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection resets only the name text; the other termination fields keep
            // their last values.
            var employee = TerminationEmployeeGrid.SelectedItem as EmployeeConfig;
            if (employee == null)
            {
                _currentTerminationCalculation = null;
                TerminationEmployeeNameText.Text = "직원을 선택하세요";
                return;
            }

            TerminationEmployeeNameText.Text = employee.Name;
            TerminationStartDateText.Text = employee.StartDate.ToString("yyyy-MM-dd");
            TerminationWeeklyPayText.Text = $"${employee.WeeklyPay:N2}";

            // Lists used dates from the start date through today, oldest first, as a count
            // followed by the dates joined with commas.
            var usedDates = DatabaseService.GetUsedVacationDates(employee.Id)
                .Where(x => x >= employee.StartDate && x <= DateTime.Today)
                .OrderBy(x => x)
                .ToList();
            TerminationVacationUsedText.Text = usedDates.Count == 0
                ? "0일"
                : $"{usedDates.Count}일 ({string.Join(", ", usedDates.Select(x => x.ToString("yyyy-MM-dd")))})";

            // A missing or past termination date is reset to today. Setting it can raise
            // SelectedDateChanged, so the calculation may run from that handler as well as from
            // the explicit call below.
            if (TerminationDatePicker.SelectedDate == null || TerminationDatePicker.SelectedDate < DateTime.Today)
                TerminationDatePicker.SelectedDate = DateTime.Today;

            RefreshTerminationCalculation();
        }

        private void TerminationDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips events raised before the window has finished loading.
            if (!IsLoaded) return;
            RefreshTerminationCalculation();
        }

        private void RefreshTerminationCalculation()
        {
            var employee = TerminationEmployeeGrid.SelectedItem as EmployeeConfig;
            if (employee == null)
            {
                _currentTerminationCalculation = null;
                return;
            }

            // A termination date before the start date is clamped to the start date. Writing it
            // back to the picker re-raises SelectedDateChanged, which re-enters this method with a
            // date that now passes the check.
            var terminationDate = TerminationDatePicker.SelectedDate ?? DateTime.Today;
            if (terminationDate < employee.StartDate)
            {
                terminationDate = employee.StartDate;
                TerminationDatePicker.SelectedDate = terminationDate;
            }

            _currentTerminationCalculation = CalculateTermination(employee, terminationDate);

            TerminationFiniquitoText.Text = $"${_currentTerminationCalculation.FiniquitoTotal:N2}";
            TerminationPendingWageText.Text = $"${_currentTerminationCalculation.PendingWage:N2}";
            TerminationGrandTotalText.Text = $"${_currentTerminationCalculation.GrandTotal:N2}";
        }

        /// <summary>
        /// Builds the settlement in two parts. The pending wage covers the current pay period. The
        /// finiquito sums proportional aguinaldo, unused vacation pay, a 25% premium on that pay
        /// and the seniority premium. All amounts derive from dailyRate = WeeklyPay / 7, and
        /// attendance records with Status "ABSENT" are removed from the wage and aguinaldo day
        /// counts.
        /// </summary>
        private static TerminationCalculation CalculateTermination(EmployeeConfig employee, DateTime terminationDate)
        {
            terminationDate = terminationDate.Date;

            var dailyRate = employee.WeeklyPay / 7m;
            // The pay period ends on the first WeeklyPayDay on or after the termination date,
            // reading the pay day as a DayOfWeek number clamped to 0–6. Example: pay day 5
            // (Friday) and termination on Tuesday (2) give offset 3, so the period runs Saturday
            // to Friday and payableDays = 4. Termination on Saturday (6) gives offset -1, which
            // becomes 6, so payableDays = 1.
            var paydayOffset = Math.Clamp(employee.WeeklyPayDay, 0, 6) - (int)terminationDate.DayOfWeek;
            while (paydayOffset < 0) paydayOffset += 7;
            var currentPayPeriodEnd = terminationDate.AddDays(paydayOffset);
            var currentPayPeriodStart = currentPayPeriodEnd.AddDays(-6);
            // A start date inside the current period shortens it, so a new employee is paid only
            // from the start date.
            if (employee.StartDate.Date > currentPayPeriodStart)
                currentPayPeriodStart = employee.StartDate.Date;

            var payableDays = currentPayPeriodStart <= terminationDate
                ? (terminationDate - currentPayPeriodStart).Days + 1
                : 0;
            var payableAbsentRecords = employee.Id > 0 && payableDays > 0
                ? DatabaseService.GetAttendance(employee.Id, currentPayPeriodStart, terminationDate)
                : new List<EmployeeAttendanceRecord>();
            var payableAbsentDays = payableAbsentRecords.Count(x => x.Status == "ABSENT");
            // Example: WeeklyPay 700 gives dailyRate 100, and 4 payable days with 1 absence give
            // 300. Clamping keeps the wage from going negative.
            var pendingWage = dailyRate * Math.Max(0, payableDays - payableAbsentDays);

            // Aguinaldo counts days from January 1 of the termination year, or from the start date
            // if later, through the termination date, less absences, at 15 days of pay per full
            // year. Example: dailyRate 100 and 73 counted days in a 365-day year give 100 × 15 ×
            // 73 / 365 = 300.
            var aguinaldoPeriodStart = new DateTime(terminationDate.Year, 1, 1);
            var aguinaldoStart = employee.StartDate.Date > aguinaldoPeriodStart ? employee.StartDate.Date : aguinaldoPeriodStart;
            var daysInYear = DateTime.IsLeapYear(terminationDate.Year) ? 366m : 365m;
            var aguinaldoWorkedDays = aguinaldoStart <= terminationDate ? (terminationDate - aguinaldoStart).Days + 1 : 0;
            var aguinaldoAbsentRecords = employee.Id > 0 && aguinaldoWorkedDays > 0
                ? DatabaseService.GetAttendance(employee.Id, aguinaldoStart, terminationDate)
                : new List<EmployeeAttendanceRecord>();
            var aguinaldoAbsentDays = aguinaldoAbsentRecords.Count(x => x.Status == "ABSENT");
            aguinaldoWorkedDays = Math.Max(0, aguinaldoWorkedDays - aguinaldoAbsentDays);
            var aguinaldoProportional = dailyRate * 15m * aguinaldoWorkedDays / daysInYear;

            // Vacation pay uses the fractional accrued total, not the floored
            // LegalVacationDaysAccrued, minus used dates within employment. Using more days than
            // accrued gives zero, not a deduction.
            var accruedVacationDays = CalculateAccruedVacationDays(employee.StartDate.Date, terminationDate);
            var usedVacationDays = employee.Id > 0
                ? DatabaseService.GetUsedVacationDates(employee.Id)
                    .Count(x => x >= employee.StartDate.Date && x <= terminationDate)
                : 0;

            var vacationDaysPayable = Math.Max(0m, accruedVacationDays - usedVacationDays);
            var vacationPay = dailyRate * vacationDaysPayable;
            var vacationPremium = vacationPay * 0.25m;

            // Service length counts both end days and divides by 365.2425. Under 15 years no
            // seniority premium applies. From 15 years on, it is 12 days per service year at the
            // daily rate capped by maxRatedSalary. Example: dailyRate 100 over 16 years gives 100
            // × 12 × 16 = 19,200.
            var serviceYears = Math.Max(0, (terminationDate - employee.StartDate.Date).Days + 1) / 365.2425m;
            decimal seniorityPremium = 0m;
            if (serviceYears >= 15m)
            {
                const decimal maxRatedSalary = 630.08m;
                var rate = Math.Min(dailyRate, maxRatedSalary);
                seniorityPremium = rate * 12m * serviceYears;
            }

            // The pending wage stays outside the finiquito and is only added into GrandTotal.
            var finiquitoTotal = aguinaldoProportional +
                                 vacationPay +
                                 vacationPremium +
                                 seniorityPremium;

            return new TerminationCalculation
            {
                EmployeeId = employee.Id,
                EmployeeName = employee.Name,
                StartDate = employee.StartDate.Date,
                TerminationDate = terminationDate,
                WeeklyPay = employee.WeeklyPay,
                DailyRate = dailyRate,

                PendingWage = pendingWage,
                AguinaldoProportional = aguinaldoProportional,
                VacationDaysPayable = vacationDaysPayable,
                VacationPay = vacationPay,
                VacationPremium = vacationPremium,
                SeniorityPremium = seniorityPremium,

                FiniquitoTotal = finiquitoTotal,
                GrandTotal = finiquitoTotal + pendingWage,

                UsedVacationDays = usedVacationDays,
                LegalVacationDaysAccrued = (int)Math.Floor(accruedVacationDays),

                Notes = "자진퇴사 기준 예상 계산입니다. Finiquito에는 aguinaldo 비례분, 미사용/비례 vacaciones, prima vacacional 25%, 15년 이상 자진퇴사 시 prima de antigüedad를 포함합니다. 출결에 결근으로 저장된 날짜는 지급 급여 및 aguinaldo 계산에서 제외했습니다. 실제 지급 전 회계사/노무 전문가와 최종 확인을 권장합니다."
            };
        }

        /// <summary>
        /// Sums the entitlement of each completed service year, then adds the next year's
        /// entitlement pro rata. Example: 2 full years plus 31 days of a 365-day third year give 12
        /// + 14 + 16 × 31 / 365 ≈ 27.36. An end date before the start returns 0.
        /// </summary>
        private static decimal CalculateAccruedVacationDays(DateTime startDate, DateTime endDate)
        {
            if (endDate < startDate)
                return 0m;

            decimal days = 0m;
            var years = endDate.Year - startDate.Year;
            // Subtracting calendar years overcounts when the anniversary in the end year has not
            // arrived yet, so one year is taken off.
            if (startDate.AddYears(years) > endDate)
                years--;

            for (int year = 1; year <= years; year++)
                days += GetVacationDaysForServiceYear(year);

            var currentYearStart = startDate.AddYears(years);
            var nextYearStart = startDate.AddYears(years + 1);
            // The second check keeps yearDays positive before dividing. The ratio is capped at 1
            // so the partial year never exceeds a full year's days.
            if (currentYearStart <= endDate && nextYearStart > currentYearStart)
            {
                var workedDays = (endDate - currentYearStart).Days + 1m;
                var yearDays = (decimal)(nextYearStart - currentYearStart).Days;
                var ratio = Math.Min(1m, workedDays / yearDays);
                days += GetVacationDaysForServiceYear(years + 1) * ratio;
            }

            return days;
        }

        /// <summary>
        /// Years 1–5 give 12, 14, 16, 18 and 20 days. Later years add 2 days per five-year block:
        /// years 6–10 give 22 and years 11–15 give 24. Zero or negative years give 0.
        /// </summary>
        private static int GetVacationDaysForServiceYear(int year)
        {
            if (year <= 0) return 0;
            if (year <= 5) return 10 + year * 2;
            return 20 + ((year - 1) / 5) * 2;
        }

        private void TerminationDetail_Click(object sender, RoutedEventArgs e)
        {
            // Recomputes first so the window gets figures for the current picker date; nothing
            // opens without a selected employee.
            RefreshTerminationCalculation();
            if (_currentTerminationCalculation == null)
                return;

            new TerminationDetailWindow(_currentTerminationCalculation) { Owner = this }.ShowDialog();
        }

        private void TerminationDocument_Click(object sender, RoutedEventArgs e)
        {
            // Same recompute-then-open order as the detail view, so the document shows current
            // figures.
            RefreshTerminationCalculation();
            if (_currentTerminationCalculation == null)
                return;

            new TerminationDocumentPreviewWindow(_currentTerminationCalculation) { Owner = this }.ShowDialog();
        }

        private void ProcessTermination_Click(object sender, RoutedEventArgs e)
        {
            var employee = TerminationEmployeeGrid.SelectedItem as EmployeeConfig;
            if (employee == null)
                return;

            RefreshTerminationCalculation();
            if (_currentTerminationCalculation == null)
                return;

            var result = MessageBox.Show(
                $"{employee.Name} 직원을 {_currentTerminationCalculation.TerminationDate:yyyy-MM-dd} 기준으로 퇴사 처리합니다.\n\n" +
                $"Finiquito: ${_currentTerminationCalculation.FiniquitoTotal:N2}\n" +
                $"예정 지급 급여: ${_currentTerminationCalculation.PendingWage:N2}\n" +
                $"총 예정 지급액: ${_currentTerminationCalculation.GrandTotal:N2}\n\n" +
                "퇴사 처리 후에도 직원, 출결, 휴가, 정산 기록은 DB에 보존됩니다. 계속하시겠습니까?",
                "퇴사 처리 확인",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            // The termination is written first, with the AdminId setting (default "admin") as the
            // acting user. Then the employee is removed from Employees, and FormerEmployees is
            // reloaded from the database rather than patched.
            DatabaseService.ProcessTermination(employee, _currentTerminationCalculation, DatabaseService.GetSetting("AdminId", "admin"));
            Employees.Remove(employee);
            FormerEmployees.Clear();
            foreach (var former in DatabaseService.LoadFormerEmployees())
                FormerEmployees.Add(former);
            RefreshVacationEmployeeRows();
            // The calculation and result texts are reset before reselecting, because removing the
            // employee may leave the grid empty. Selecting index 0 then triggers a new calculation
            // for the first remaining employee.
            _currentTerminationCalculation = null;
            TerminationEmployeeNameText.Text = "직원을 선택하세요";
            TerminationFiniquitoText.Text = "-";
            TerminationPendingWageText.Text = "-";
            TerminationGrandTotalText.Text = "-";

            if (Employees.Count > 0)
                TerminationEmployeeGrid.SelectedIndex = 0;
            if (FormerEmployees.Count > 0)
                FormerEmployeeGrid.SelectedIndex = 0;

            MessageBox.Show("퇴사 처리를 완료했습니다. 퇴사직원 탭에서 기록을 계속 조회할 수 있습니다.", "퇴사 처리");
        }

    }
}
