/*
 * An editable attendance row for one employee that raises PropertyChanged so bound views update.
 * Status is kept to one of the four Statuses values, and EarlyLeave is derived from it.
 */
using System.ComponentModel;

namespace RestaurantPOS.Models;

public class AttendanceEntryRow : INotifyPropertyChanged
{
    public static readonly string[] Statuses = { "PRESENT", "ABSENT", "EARLY", "VACATION" };

    private string _status = "PRESENT";
    private string? _earlyLeaveTime;

    public event PropertyChangedEventHandler? PropertyChanged;

    public long EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";

    public string? EarlyLeaveTime
    {
        get => _earlyLeaveTime;
        set { _earlyLeaveTime = value; OnChanged(nameof(EarlyLeaveTime)); }
    }

    public string Status
    {
        get => _status;
        set => SetStatus(value);
    }

    public bool EarlyLeave => Status == "EARLY";

    public void SetStatus(string status)
    {
        string normalized = (status ?? "").Trim().ToUpperInvariant();
        // Input is trimmed and upper-cased, and anything unknown falls back to PRESENT; for
        // example " early " becomes EARLY, while "late", null or "" become PRESENT.
        _status = Statuses.Contains(normalized) ? normalized : "PRESENT";
        OnChanged(nameof(Status));
        // EarlyLeave has no setter of its own, so its change is announced here whenever Status
        // changes.
        OnChanged(nameof(EarlyLeave));
    }

    private void OnChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
