/*
 * Dialog for recording one day's attendance for each employee. The date picker drives LoadDate,
 * which rebuilds Rows (bound through DataContext) from the employee list and any stored records
 * for that date. Save writes every row for the selected date and closes with a true result.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS;

public partial class AttendanceWindow : Window
{
    private readonly List<EmployeeConfig> _employees;

    public AttendanceWindow(IEnumerable<EmployeeConfig> employees)
    {
        InitializeComponent();
        Loaded += (_, _) => LocalizationService.ApplyAdmin(this);
        ResponsiveWindowHelper.Apply(this, 900, 650);
        DataContext = this;
        // Ids of zero or below are dropped. Sorting by name keeps row order the same from date to
        // date.
        _employees = employees.Where(x => x.Id > 0).OrderBy(x => x.Name).ToList();
        AttendanceDatePicker.SelectedDate = DateTime.Today;
        LoadDate(DateTime.Today);
    }

    public ObservableCollection<AttendanceEntryRow> Rows { get; } = [];

    private void LoadDate(DateTime date)
    {
        // ToDictionary throws if the store returns two records for one employee on the same date.
        var existing = DatabaseService.GetAttendanceForDate(date).ToDictionary(x => x.EmployeeId);
        Rows.Clear();
        foreach (var employee in _employees)
        {
            var row = new AttendanceEntryRow
            {
                EmployeeId = employee.Id,
                EmployeeName = employee.Name
            };
            if (existing.TryGetValue(employee.Id, out var record))
            {
                // A blank stored early-leave time is shown as 15:00.
                row.EarlyLeaveTime = string.IsNullOrWhiteSpace(record.EarlyLeaveTime) ? "15:00" : record.EarlyLeaveTime;
                row.SetStatus(record.Status);
            }
            else
            {
                // Employees with no stored record for the date start as PRESENT.
                row.SetStatus("PRESENT");
            }
            Rows.Add(row);
        }
    }

    private void AttendanceDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        // The constructor already calls LoadDate, so a date change raised before the window loads
        // is ignored rather than loading twice.
        if (!IsLoaded) return;
        LoadDate(AttendanceDatePicker.SelectedDate ?? DateTime.Today);
    }

    private void Today_Click(object sender, RoutedEventArgs e)
    {
        // Setting the date raises SelectedDateChanged, which reloads the rows. If today is already
        // selected, nothing reloads.
        AttendanceDatePicker.SelectedDate = DateTime.Today;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        DateTime date = AttendanceDatePicker.SelectedDate ?? DateTime.Today;
        DatabaseService.SaveAttendance(date, Rows);
        MessageBox.Show($"{date:yyyy-MM-dd} 출결이 저장되었습니다.", "출결관리");
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
