/*
 * Drives the expense, profit, sales and former-employee screens of the admin window by reading
 * from DatabaseService's static methods, refilling the window's collections (Expenses,
 * ProfitBreakdownRows, SalesRows and others) and writing formatted totals into text blocks. The
 * expense date picker and the month/year combos mirror each other. The _syncingExpensePeriod flag
 * stops the combo handler from writing back into the picker while SyncExpensePeriodSelectors is
 * setting the combos. Handlers that can fire while the window is still being built check IsLoaded
 * or null controls before touching the database. Adding, deleting or changing expense templates
 * also calls RefreshProfit, so the profit estimate follows expense edits.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// Fills the former-employee panel from the selected row. Anything that is not an
        /// EmployeeConfig, including no selection, resets the panel to its prompt.
        /// </summary>
        private void FormerEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FormerEmployeeGrid.SelectedItem is not EmployeeConfig employee)
            {
                FormerEmployeeNameText.Text = "퇴사직원을 선택하세요";
                FormerEmployeeSummaryText.Text = "";
                FormerEmployeeEvidenceText.Text = "";
                return;
            }

            // Takes the first termination snapshot for this employee in the order
            // GetTerminationRecords returns them. When there is none, the summary says so instead
            // of showing settlement figures.
            var termination = DatabaseService.GetTerminationRecords().FirstOrDefault(x => x.EmployeeId == employee.Id);
            // The end of the reporting window falls back in order: the employee's own termination
            // date, then the snapshot's date, then today.
            var endDate = employee.TerminationDate ?? termination?.TerminationDate ?? DateTime.Today;
            var attendance = DatabaseService.GetAttendance(employee.Id, employee.StartDate, endDate);
            // Vacation dates are kept only when they fall between the start and end dates, both
            // inclusive, and are sorted for display.
            var usedDates = DatabaseService.GetUsedVacationDates(employee.Id)
                .Where(x => x >= employee.StartDate && x <= endDate)
                .OrderBy(x => x)
                .ToList();

            FormerEmployeeNameText.Text = employee.Name;
            FormerEmployeeSummaryText.Text =
                $"근무기간: {employee.StartDate:yyyy-MM-dd} ~ {endDate:yyyy-MM-dd}\n" +
                $"주급: ${employee.WeeklyPay:N2}\n" +
                (termination == null
                    ? "저장된 퇴사 정산 스냅샷 없음"
                    : $"Finiquito: ${termination.FiniquitoTotal:N2}\n" +
                      $"예정 지급 급여: ${termination.PendingWage:N2}\n" +
                      $"총 지급예정액: ${termination.GrandTotal:N2}\n" +
                      $"처리일: {termination.ProcessedAt:yyyy-MM-dd HH:mm}");

            // The total counts every attendance row, but only the four listed status strings are
            // broken out, so rows with any other status appear only in the total.
            FormerEmployeeEvidenceText.Text =
                $"출결 기록: {attendance.Count}건\n" +
                $"출근: {attendance.Count(x => x.Status == "PRESENT")} / " +
                $"결근: {attendance.Count(x => x.Status == "ABSENT")} / " +
                $"조퇴: {attendance.Count(x => x.Status == "EARLY")} / " +
                $"휴가: {attendance.Count(x => x.Status == "VACATION")}\n\n" +
                $"사용 휴가일: {(usedDates.Count == 0 ? "-" : string.Join(", ", usedDates.Select(x => x.ToString("yyyy-MM-dd"))))}\n\n" +
                $"퇴사 후에도 해당 직원의 출결·휴가·정산 데이터는 DB에서 삭제하지 않습니다.";
        }
        private void InitializeExpensePeriodSelectors()
        {
            // Index 0 is January, so SelectedIndex + 1 is always the month number used elsewhere.
            ExpenseMonthCombo.ItemsSource = Enumerable.Range(1, 12).Select(month => $"{month}월").ToList();
            int currentYear = DateTime.Today.Year;
            // For current year Y this lists Y+5 down to Y-10, newest first. The items are ints,
            // which is why the combo handler pattern-matches SelectedItem as int.
            ExpenseYearCombo.ItemsSource = Enumerable.Range(currentYear - 10, 16).Reverse().ToList();
        }

        private void SyncExpensePeriodSelectors(DateTime date)
        {
            // Returns if the combos do not exist yet, because the picker's event can arrive before
            // they are created.
            if (ExpenseMonthCombo == null || ExpenseYearCombo == null) return;
            // While this flag is set, ExpenseMonthYear_SelectionChanged ignores the selection
            // changes made below, so the picker is not reset from half-updated combos.
            _syncingExpensePeriod = true;
            ExpenseMonthCombo.SelectedIndex = date.Month - 1;
            ExpenseYearCombo.SelectedItem = date.Year;
            _syncingExpensePeriod = false;
        }

        private void ExpenseDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            var date = ExpenseDatePicker.SelectedDate ?? DateTime.Today;
            SyncExpensePeriodSelectors(date);
            RefreshExpenses();
        }

        private void ExpenseMonthYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also returns until both a month and an int year are selected.
            if (!IsLoaded || _syncingExpensePeriod || ExpenseMonthCombo.SelectedIndex < 0 || ExpenseYearCombo.SelectedItem is not int year)
                return;
            int month = ExpenseMonthCombo.SelectedIndex + 1;
            var current = ExpenseDatePicker.SelectedDate ?? DateTime.Today;
            // Clamps the day to the new month's length. For example, the 31st moved to a 30-day
            // month becomes the 30th, and moved to February in a non-leap year becomes the 28th.
            int day = Math.Min(current.Day, DateTime.DaysInMonth(year, month));
            // Setting the picker raises ExpenseDatePicker_SelectedDateChanged when the date
            // changes. That handler re-syncs the combos and refreshes the list, so this method
            // does neither itself.
            ExpenseDatePicker.SelectedDate = new DateTime(year, month, day);
        }

        private void ExpenseToday_Click(object sender, RoutedEventArgs e)
        {
            // If the picker already shows today, no change event fires. The explicit sync and
            // refresh below cover that case.
            ExpenseDatePicker.SelectedDate = DateTime.Today;
            SyncExpensePeriodSelectors(DateTime.Today);
            RefreshExpenses();
        }

        private void AddExpense_Click(object sender, RoutedEventArgs e)
        {
            var date = ExpenseDatePicker.SelectedDate ?? DateTime.Today;
            // The dialog gets the selected day and the AdminId setting, or "admin" when the
            // setting is missing.
            var dialog = new ExpenseAddWindow(date, DatabaseService.GetSetting("AdminId", "admin"))
            {
                Owner = this
            };
            // Lists are reloaded only when the dialog reports success.
            if (dialog.ShowDialog() == true)
            {
                RefreshExpenses();
                RefreshProfit();
            }
        }

        private void ManageExpenseTemplates_Click(object sender, RoutedEventArgs e)
        {
            // Profit is refreshed whatever the dialog returns.
            new ExpenseTemplateWindow { Owner = this }.ShowDialog();
            RefreshProfit(); // 정기지출 항목을 수정하면 예상 손익도 즉시 반영합니다.
        }

        private void DeleteExpense_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits inside a row template, so its DataContext is the expense for
            // that row. Any other sender is ignored.
            if ((sender as FrameworkElement)?.DataContext is not ExpenseRecord expense) return;
            var confirm = MessageBox.Show(
                $"{expense.ExpenseDate:yyyy-MM-dd} {expense.Description} ${expense.Amount:N2} 지출을 삭제하시겠습니까?",
                "지출 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes) return;
            DatabaseService.DeleteExpense(expense.Id);
            RefreshExpenses();
            RefreshProfit();
        }

        /// <summary>
        /// Shows expenses for the picker's single day as the half-open range [day, day+1). Category
        /// "OTHER" is totalled separately from all other categories.
        /// </summary>
        private void RefreshExpenses()
        {
            if (ExpenseDatePicker == null)
                return;
            var date = ExpenseDatePicker.SelectedDate ?? DateTime.Today;
            Expenses.Clear();
            foreach (var row in DatabaseService.GetExpenses(date.Date, date.Date.AddDays(1)))
                Expenses.Add(row);
            decimal regularTotal = Expenses.Where(x => x.Category != "OTHER").Sum(x => x.Amount);
            decimal otherTotal = Expenses.Where(x => x.Category == "OTHER").Sum(x => x.Amount);
            ExpenseRegularTotalText.Text = $"${regularTotal:N2}";
            ExpenseOtherTotalText.Text = $"${otherTotal:N2}";
            ExpenseTotalText.Text = $"${regularTotal + otherTotal:N2}";
        }

        private void ProfitPeriodCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            RefreshProfit();
        }

        private void RefreshProfit_Click(object sender, RoutedEventArgs e) => RefreshProfit();

        /// <summary>
        /// Builds the profit breakdown for the chosen period as sales minus the sum of every
        /// expense row added. Each optional component depends on its checkbox and on periodType (0
        /// day, 1 week, 2 month, 3 year, as mapped by GetProfitRange).
        /// </summary>
        private void RefreshProfit()
        {
            if (ProfitDatePicker == null || ProfitPeriodCombo == null || ProfitPeriodCombo.SelectedIndex < 0)
                return;

            var selectedDate = (ProfitDatePicker.SelectedDate ?? DateTime.Today).Date;
            int periodType = ProfitPeriodCombo.SelectedIndex;
            GetProfitRange(selectedDate, periodType, out var from, out var toExclusive);

            ProfitBreakdownRows.Clear();

            decimal sales = DatabaseService.GetSalesSummary(from, toExclusive).Sum(x => x.Sales);
            ProfitBreakdownRows.Add(new ProfitBreakdownRow
            {
                Type = "매출",
                Description = $"{from:yyyy-MM-dd} ~ {toExclusive.AddDays(-1):yyyy-MM-dd} 판매",
                Amount = sales
            });

            // 정기지출을 끄면 자동 계산만 사라지고, 실제 등록된 지출 기록은 유지한다.
            var actualExpenses = DatabaseService.GetExpenses(from, toExclusive);
            // Non-OTHER records include those created from templates. Their count per template is
            // reused below so that projected recurring costs are not counted twice.
            decimal actual = actualExpenses.Where(x => x.Category != "OTHER").Sum(x => x.Amount);
            decimal manualOther = actualExpenses.Where(x => x.Category == "OTHER").Sum(x => x.Amount);
            decimal expense = 0m;

            // A row is added only for a positive total, so a zero or negative total neither
            // appears nor changes the expense sum.
            if (actual > 0)
            {
                ProfitBreakdownRows.Add(new ProfitBreakdownRow { Type = "지출", Description = "실제 등록 지출", Amount = actual });
                expense += actual;
            }
            if (manualOther > 0)
            {
                ProfitBreakdownRows.Add(new ProfitBreakdownRow { Type = "기타 지출", Description = "기타로 입력된 지출", Amount = manualOther });
                expense += manualOther;
            }

            if (ProfitAutoRecurringCheck.IsChecked == true)
            {
                // Only active, non-OTHER templates with a positive default amount are projected.
                foreach (var template in DatabaseService.LoadExpenseTemplates(true)
                    .Where(x => x.IsActive && x.Category != "OTHER" && x.DefaultAmount > 0).ToList())
                {
                    // Example: a WEEKLY template viewed over a 30-day month expects ceil(30/7) = 5
                    // occurrences. With 2 records already carrying its TemplateId, 3 remain, so 3
                    // × DefaultAmount is added.
                    int expectedCount = ExpectedRecurringCount(template.Frequency, periodType, from, toExclusive);
                    if (expectedCount <= 0) continue;

                    // 수동 등록을 지우지 않고도 자동 계산과 실제 지출이 같은 기간에 중복 표시되지 않게 한다.
                    int actualCount = actualExpenses.Count(x => x.TemplateId == template.Id);
                    int remainingCount = Math.Max(0, expectedCount - actualCount);
                    if (remainingCount <= 0) continue;

                    decimal amount = template.DefaultAmount * remainingCount;
                    expense += amount;
                    ProfitBreakdownRows.Add(new ProfitBreakdownRow
                    {
                        Type = "자동 지출",
                        Description = $"{template.Name} · {template.Frequency} · 미등록 {remainingCount}회",
                        Amount = amount
                    });
                }
            }

            // Payroll is projected for weekly, monthly and yearly views only. It covers current
            // and former employees so that pay earned before a termination still counts.
            if (ProfitPayrollCheck.IsChecked == true && periodType >= 1) // 일간에서는 주급 비활성화
            {
                // 모든 직원 로드 (퇴사 + 현재 직원 합쳐서)
                foreach (var emp in DatabaseService.LoadEmployees().Concat(DatabaseService.LoadFormerEmployees()).ToList())
                {
                    // Clips the period to the employee's employment. The +1 day makes the
                    // termination day inclusive in the half-open range.
                    var empFrom = emp.StartDate.Date > from ? emp.StartDate.Date : from;
                    var empTo = toExclusive;
                    if (emp.TerminationDate.HasValue && emp.TerminationDate.Value.Date.AddDays(1) < empTo)
                        empTo = emp.TerminationDate.Value.Date.AddDays(1);
                    // Skips employees who started after the period or left before it.
                    if (empFrom >= empTo) continue;

                    // 주급: 직원별 지급요일(WeeklyPayDay: 0=Sunday..6=Saturday)에 주급 발생
                    int count = CountWeekdayOccurrences(empFrom, empTo, (DayOfWeek)Math.Clamp(emp.WeeklyPayDay, 0, 6));
                    if (count > 0)
                    {
                        decimal total = emp.WeeklyPay * count;
                        expense += total;
                        ProfitBreakdownRows.Add(new ProfitBreakdownRow
                        {
                            Type = "주급",
                            Description = $"{emp.Name} · 지급일 {emp.WeeklyPayDayText} · {count}회",
                            Amount = total
                        });
                    }
                }
            }

            if (ProfitAguinaldoCheck.IsChecked == true && periodType == 3) // 연간 기간일 때만 Aguinaldo 예상
            {
                // 멕시코 Aguinaldo는 연말 "일급(주급/7) × 15일"이며, 항목은 비례 계산됩니다.
                // 연중 중간 퇴사면 여기 계산이 아니라 Finiquito의 Aguinaldo에 포함됩니다.
                foreach (var emp in DatabaseService.LoadEmployees())
                {
                    // Uses current employees only and prorates from the later of hire date and 1
                    // January through 31 December inclusive.
                    var ag_start = emp.StartDate.Date > from ? emp.StartDate.Date : from;
                    var ag_end = toExclusive.AddDays(-1);
                    if (ag_start > ag_end) continue;
                    bool leap = DateTime.IsLeapYear(selectedDate.Year);
                    decimal yearDays = leap ? 366m : 365m;
                    int empDays = (ag_end - ag_start).Days + 1;
                    // Example: weekly pay 700 over a full 365-day year gives 700/7 × 15 × 365/365
                    // = 1500. Hired with 73 days left, it gives 100 × 15 × 73/365 = 300.
                    decimal ag = emp.WeeklyPay / 7m * 15m * empDays / yearDays;
                    if (ag > 0)
                    {
                        expense += ag;
                        ProfitBreakdownRows.Add(new ProfitBreakdownRow
                        {
                            Type = "Aguinaldo",
                            Description = $"{emp.Name} · 연간/비례 예상",
                            Amount = ag
                        });
                    }
                }
            }

            if (ProfitFiniquitoCheck.IsChecked == true && periodType == 3)
            {
                // 연간 조회에서는 선택 연도에 저장된 실제 Finiquito 결과를 손익에 반영한다.
                foreach (var t in DatabaseService.GetTerminationRecords().Where(x => x.TerminationDate >= from && x.TerminationDate < toExclusive))
                {
                    expense += t.GrandTotal;
                    ProfitBreakdownRows.Add(new ProfitBreakdownRow
                    {
                        Type = "Finiquito",
                        Description = $"{t.EmployeeName} · {t.TerminationDate:yyyy-MM-dd}",
                        Amount = t.GrandTotal
                    });
                }
            }

            ProfitSalesText.Text = $"${sales:N2}";
            ProfitExpenseText.Text = $"${expense:N2}";
            // Shown profit is sales minus every expense component added above, so it can be
            // negative.
            OperatingProfitText.Text = $"${sales - expense:N2}";
        }

        /// <summary>
        /// Maps periodType to a half-open date range: 1 is the Monday-based week, 2 the calendar
        /// month, 3 the calendar year, and any other value the single day.
        /// </summary>
        private static void GetProfitRange(DateTime baseDate, int periodType, out DateTime from, out DateTime toExclusive)
        {
            switch (periodType)
            {
                case 1:
                    // Days back to Monday. Wednesday (3) gives (3+6)%7 = 2, and Sunday (0) gives
                    // 6, so a Sunday belongs to the week that started six days earlier.
                    int offset = ((int)baseDate.DayOfWeek + 6) % 7; // 월요일 시작
                    from = baseDate.AddDays(-offset);
                    toExclusive = from.AddDays(7);
                    break;
                case 2:
                    from = new DateTime(baseDate.Year, baseDate.Month, 1);
                    toExclusive = from.AddMonths(1);
                    break;
                case 3:
                    from = new DateTime(baseDate.Year, 1, 1);
                    toExclusive = from.AddYears(1);
                    break;
                default:
                    from = baseDate;
                    toExclusive = baseDate.AddDays(1);
                    break;
            }
        }

        /// <summary>
        /// Counts how often a template falls in the range. A frequency longer than the viewed
        /// period yields 0, for example MONTHLY in a weekly view. Unknown frequencies also yield 0.
        /// </summary>
        private static int ExpectedRecurringCount(string frequency, int periodType, DateTime from, DateTime toExclusive)
        {
            int days = Math.Max(0, (toExclusive - from).Days);
            return frequency switch
            {
                "DAILY" => days,
                "WEEKLY" when periodType >= 1 => Math.Max(1, (int)Math.Ceiling(days / 7m)),
                "MONTHLY" when periodType >= 2 => Math.Max(1, (toExclusive.Year - from.Year) * 12 + toExclusive.Month - from.Month),
                "YEARLY" when periodType >= 3 => Math.Max(1, toExclusive.Year - from.Year),
                _ => 0
            };
        }

        /// <summary>
        /// Walks each day of the half-open range, so the start day counts and the exclusive end day
        /// does not. An empty or reversed range returns 0.
        /// </summary>
        private static int CountWeekdayOccurrences(DateTime from, DateTime toExclusive, DayOfWeek day)
        {
            int count = 0;
            for (var d = from.Date; d < toExclusive.Date; d = d.AddDays(1))
            {
                if (d.DayOfWeek == day)
                    count++;
            }
            return count;
        }

        private void RefreshSales_Click(object sender, RoutedEventArgs e) => RefreshSales();

        private void TodaySales_Click(object sender, RoutedEventArgs e)
        {
            SalesFromPicker.SelectedDate = DateTime.Today;
            SalesToPicker.SelectedDate = DateTime.Today;
            RefreshSales();
        }

        /// <summary>
        /// Sets the range from the 1st of the current month through today. The yearly button below
        /// does the same from 1 January.
        /// </summary>
        private void MonthSales_Click(object sender, RoutedEventArgs e)
        {
            var today = DateTime.Today;
            SalesFromPicker.SelectedDate = new DateTime(today.Year, today.Month, 1);
            SalesToPicker.SelectedDate = today;
            RefreshSales();
        }

        private void YearSales_Click(object sender, RoutedEventArgs e)
        {
            var today = DateTime.Today;
            SalesFromPicker.SelectedDate = new DateTime(today.Year, 1, 1);
            SalesToPicker.SelectedDate = today;
            RefreshSales();
        }

        /// <summary>
        /// Loads the three sales tables for the picker range with both ends inclusive. The To date
        /// falls back to From, and toExclusive is the day after it.
        /// </summary>
        private void RefreshSales()
        {
            var from = SalesFromPicker.SelectedDate ?? DateTime.Today;
            var toDate = (SalesToPicker.SelectedDate ?? from).Date;
            var toExclusive = toDate.AddDays(1);

            SalesRows.Clear();
            foreach (var row in DatabaseService.GetSalesSummary(from.Date, toExclusive))
                SalesRows.Add(row);

            PaymentMethodSalesRows.Clear();
            foreach (var row in DatabaseService.GetPaymentMethodSales(from.Date, toExclusive))
                PaymentMethodSalesRows.Add(row);

            ProductSalesRows.Clear();
            foreach (var row in DatabaseService.GetProductSales(from.Date, toExclusive))
                ProductSalesRows.Add(row);

            // The headline totals are summed from the summary rows only, not from the
            // payment-method or product tables.
            SalesTotalText.Text = $"${SalesRows.Sum(x => x.Sales):N2}";
            SalesTipText.Text = $"${SalesRows.Sum(x => x.Tips):N2}";
            SalesTransactionText.Text = SalesRows.Sum(x => x.Transactions).ToString("N0");
        }
    }
}
