/*
 * Dialog for creating or editing one employee. The constructor fills the form either with new-hire
 * defaults or from an existing EmployeeConfig, and Save_Click reads the form back into a new
 * EmployeeConfig exposed through Employee. Callers should read Employee after a true DialogResult.
 * Work days are stored as comma-separated three-letter codes, and the pay day as an index 0–6 into
 * PayDayCombo's Sunday-first list.
 */
using RestaurantPOS.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace RestaurantPOS
{
    public partial class EmployeeEditWindow : Window
    {
        /// <summary>
        /// Holds the result. For edits it starts as a copy of the existing record, so Save_Click
        /// can carry over Id, IsActive and TerminationDate, which the form never shows.
        /// </summary>
        public EmployeeConfig Employee { get; private set; } = new();

        public EmployeeEditWindow(EmployeeConfig? existing = null)
        {
            InitializeComponent();
            Loaded += (_, _) => RestaurantPOS.Services.LocalizationService.ApplyAdmin(this);
            ResponsiveWindowHelper.Apply(this, 620, 760);
            // Order matters: index 0 is Sunday and 6 is Saturday, the same numbering stored in
            // WeeklyPayDay.
            PayDayCombo.ItemsSource = new[] { "일요일", "월요일", "화요일", "수요일", "목요일", "금요일", "토요일" };
            if (existing is null)
            {
                Title = "직원 추가";
                StartDatePicker.SelectedDate = DateTime.Today;
                // New employees default to a Monday–Saturday week, with Saturday (index 6) as pay
                // day.
                MonCheck.IsChecked = TueCheck.IsChecked = WedCheck.IsChecked = ThuCheck.IsChecked =
                    FriCheck.IsChecked = SatCheck.IsChecked = true;
                SunCheck.IsChecked = false;
                PayDayCombo.SelectedIndex = 6;
            }
            else
            {
                Title = "직원 정보 수정";
                NameBox.Text = existing.Name;
                StartDatePicker.SelectedDate = existing.StartDate;
                StartTimeBox.Text = existing.WorkStartTime;
                EndTimeBox.Text = existing.WorkEndTime;
                WeeklyPayBox.Text = existing.WeeklyPay.ToString("0.##", CultureInfo.InvariantCulture);
                // Clamp keeps a stored value outside 0–6 on a real entry; for example, 9 shows as
                // Saturday.
                PayDayCombo.SelectedIndex = Math.Clamp(existing.WeeklyPayDay, 0, 6);
                // A null WorkDays counts as empty, so every box ends unchecked. Tokens are
                // trimmed, so "MON, TUE" matches, but matching is case-sensitive.
                var days = (existing.WorkDays ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                MonCheck.IsChecked = days.Contains("MON"); TueCheck.IsChecked = days.Contains("TUE"); WedCheck.IsChecked = days.Contains("WED");
                ThuCheck.IsChecked = days.Contains("THU"); FriCheck.IsChecked = days.Contains("FRI"); SatCheck.IsChecked = days.Contains("SAT");
                SunCheck.IsChecked = days.Contains("SUN");
                // A copy rather than the caller's object, so cancelling leaves the caller's
                // instance unchanged.
                Employee = new EmployeeConfig
                {
                    Id = existing.Id,
                    Name = existing.Name,
                    StartDate = existing.StartDate,
                    WorkDays = existing.WorkDays,
                    DayOff = existing.DayOff,
                    WorkStartTime = existing.WorkStartTime,
                    WorkEndTime = existing.WorkEndTime,
                    WorkHours = existing.WorkHours,
                    WeeklyPay = existing.WeeklyPay,
                    WeeklyPayDay = existing.WeeklyPayDay,
                    IsActive = existing.IsActive,
                    TerminationDate = existing.TerminationDate
                };
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NameBox.Text)) { MessageBox.Show("직원 이름을 입력하세요.", "직원 추가"); return; }
            // Invariant culture with NumberStyles.Number accepts "1,200.5" as 1200.5. Negatives
            // are rejected but zero passes.
            if (!decimal.TryParse(WeeklyPayBox.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var pay) || pay < 0)
            { MessageBox.Show("주급을 숫자로 입력하세요.", "직원 추가"); return; }
            var days = new[]
            {
                ("MON", MonCheck.IsChecked == true, "월"), ("TUE", TueCheck.IsChecked == true, "화"),
                ("WED", WedCheck.IsChecked == true, "수"), ("THU", ThuCheck.IsChecked == true, "목"),
                ("FRI", FriCheck.IsChecked == true, "금"), ("SAT", SatCheck.IsChecked == true, "토"),
                ("SUN", SunCheck.IsChecked == true, "일")
            };
            // Example: with Mon–Sat checked, WorkDays is "MON,TUE,WED,THU,FRI,SAT" and DayOff
            // holds only the Sunday label. With nothing checked, WorkDays is empty and all seven
            // labels go to DayOff.
            var workDays = string.Join(",", days.Where(x => x.Item2).Select(x => x.Item1));
            var dayOff = string.Join(", ", days.Where(x => !x.Item2).Select(x => x.Item3 + "요일"));
            Employee = new EmployeeConfig
            {
                Id = Employee.Id,
                Name = NameBox.Text.Trim(),
                StartDate = StartDatePicker.SelectedDate ?? DateTime.Today,
                WorkDays = workDays,
                DayOff = dayOff,
                WorkStartTime = StartTimeBox.Text.Trim(),
                WorkEndTime = EndTimeBox.Text.Trim(),
                WorkHours = StartTimeBox.Text.Trim() + " - " + EndTimeBox.Text.Trim(),
                WeeklyPay = pay,
                WeeklyPayDay = Math.Max(0, PayDayCombo.SelectedIndex),
                IsActive = Employee.IsActive,
                TerminationDate = Employee.TerminationDate
            };
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
