/*
 * Dialog for adding vacation dates for one employee, or for moving one existing date. The
 * constructor loads other employees' planned vacations once, lists them, and the day-button
 * handlers mark those days on the calendar. Save validates the selected date, writes it, then
 * reads the database back to confirm it. The window stays open after saving, and the outcome is
 * exposed through the SelectedVacationDate, SelectedVacationDates and SavedToDatabase properties.
 * Close sets DialogResult to false even after a save, so callers must check SavedToDatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS;

public partial class VacationPlanWindow : Window
{
    private readonly EmployeeConfig _employee;
    /// <summary>
    /// When set, Save edits this date instead of adding one, and it is updated after each edit so
    /// the next save moves the newest date.
    /// </summary>
    private DateTime? _originalDate;
    private readonly bool _futureOnly;
    private readonly bool _usedOnly;
    /// <summary>
    /// Limits how many dates can be added in this window, counted against _savedThisSession; null
    /// means no limit, and edit mode never checks it.
    /// </summary>
    private readonly int? _maxSelectableDays;
    /// <summary>
    /// Loaded once in the constructor and never refreshed, so saves made here do not change the
    /// calendar marks.
    /// </summary>
    private readonly List<VacationPlanOverviewRow> _otherPlans;

    /// <summary>
    /// Dates saved while this window is open; it feeds the list display and the limit, and in edit
    /// mode it holds only the latest moved date.
    /// </summary>
    private readonly List<DateTime> _savedThisSession = new();

    public DateTime? SelectedVacationDate { get; private set; }
    public IReadOnlyList<DateTime> SelectedVacationDates { get; private set; } = Array.Empty<DateTime>();
    public bool SavedToDatabase { get; private set; }

    public VacationPlanWindow(EmployeeConfig employee, DateTime? originalDate = null, bool futureOnly = false,
        bool usedOnly = false, int? maxSelectableDays = null, string? title = null)
    {
        InitializeComponent();
        Loaded += (_, _) => LocalizationService.ApplyAdmin(this);
        ResponsiveWindowHelper.Apply(this, 1280, 900);
        _employee = employee;
        // The time part is dropped so it compares equal to calendar dates.
        _originalDate = originalDate?.Date;
        _futureOnly = futureOnly;
        _usedOnly = usedOnly;
        _maxSelectableDays = maxSelectableDays;
        TitleText.Text = string.IsNullOrWhiteSpace(title) ? (originalDate.HasValue ? "휴가 날짜 수정" : "휴가 날짜 추가") : title;
        EmployeeNameText.Text = employee.Name;

        // Starts from tomorrow and excludes this employee, so only other people's upcoming
        // vacations get marked.
        _otherPlans = DatabaseService.GetAllPlannedVacations(DateTime.Today.AddDays(1))
            .Where(x => x.EmployeeId != employee.Id)
            .OrderBy(x => x.VacationDate)
            .ThenBy(x => x.EmployeeName)
            .ToList();
        OtherVacationList.ItemsSource = _otherPlans;

        // The calendar opens on the original date, otherwise tomorrow when futureOnly is set,
        // otherwise today.
        var displayDate = originalDate?.Date ?? (futureOnly ? DateTime.Today.AddDays(1) : DateTime.Today);
        VacationCalendar.DisplayDate = displayDate;

        if (_originalDate.HasValue)
            VacationCalendar.SelectedDate = _originalDate.Value;

        UpdateSelectedDateText();
    }

    private void VacationCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateSelectedDateText();
    }

    private void UpdateSelectedDateText()
    {
        // Returns early while the text block is still unassigned, so the method can run before the
        // layout is fully built.
        if (SelectedDateText == null)
            return;

        DateTime? selected = VacationCalendar.SelectedDate?.Date;

        // DB 저장 완료 전에는 '선택 완료'처럼 보이는 이전 표시를 남기지 않는다.
        if (SelectedDatesList != null)
        {
            var displayDates = new List<string>();
            if (selected.HasValue)
                displayDates.Add($"선택: {selected.Value:yyyy-MM-dd}");

            if (_savedThisSession.Count > 0)
            {
                // The empty entry shows as a blank spacer line before the saved-dates heading.
                displayDates.Add("");
                displayDates.Add("이번 창에서 저장한 날짜");
                displayDates.AddRange(_savedThisSession.OrderBy(x => x).Select(x => $"✓ {x:yyyy-MM-dd}"));
            }

            SelectedDatesList.ItemsSource = displayDates;
        }

        if (SelectedCountText != null)
            SelectedCountText.Text = selected.HasValue ? $"현재 선택: {selected.Value:yyyy-MM-dd}" : "날짜를 선택하세요";

        if (selected == null)
        {
            SelectedDateText.Text = "날짜를 선택한 뒤 상단 [저장]을 누르면 저장됩니다. 창은 닫히지 않습니다.";
            return;
        }

        // Today counts as already used: a selection of today shows the used label, and tomorrow
        // shows the planned label.
        SelectedDateText.Text = $"선택 날짜: {selected.Value:yyyy-MM-dd}  ·  {(selected.Value <= DateTime.Today ? "이미 사용한 휴가" : "사용 예정 휴가")}";
    }

    /// <summary>
    /// 다른 직원의 휴가는 날짜 숫자 아래에 이름을 표시하지 않고,
    /// 날짜 칸만 명확하게 표시한 뒤 Tooltip에서 이름을 보여준다.
    /// </summary>
    private void CalendarDayButton_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is CalendarDayButton dayButton)
        {
            // The calendar reuses its day buttons for another month without loading them again:
            // clear the earlier marks, and mark again whenever a button gets another date.
            dayButton.DataContextChanged -= CalendarDayButton_DataContextChanged;
            dayButton.DataContextChanged += CalendarDayButton_DataContextChanged;
            dayButton.ClearValue(BackgroundProperty);
            dayButton.ClearValue(BorderBrushProperty);
            dayButton.ClearValue(BorderThicknessProperty);
            dayButton.ClearValue(ToolTipProperty);
        }

        // Buttons whose DataContext is not a DateTime, such as blank cells, are left unmarked.
        if (sender is not CalendarDayButton button || button.DataContext is not DateTime date)
            return;

        // Dates are compared without their time part, and several employees on the same day are
        // all joined into one tooltip.
        var others = _otherPlans.Where(x => x.VacationDate.Date == date.Date).ToList();
        if (others.Count == 0)
            return;

        button.Background = new SolidColorBrush(Color.FromRgb(254, 215, 170));
        button.BorderBrush = new SolidColorBrush(Color.FromRgb(234, 88, 12));
        button.BorderThickness = new Thickness(2);
        button.ToolTip = "다른 직원 휴가: " + string.Join(", ", others.Select(x => x.EmployeeName));
    }

    /// <summary>
    /// Reruns the Loaded logic so a reused button loses its old marks and gets the marks for its
    /// new date.
    /// </summary>
    private void CalendarDayButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        => CalendarDayButton_Loaded(sender, new RoutedEventArgs());

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var selected = VacationCalendar.SelectedDate;
        if (selected == null)
        {
            MessageBox.Show("저장할 날짜를 먼저 선택하세요.", "휴가 저장", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var date = selected.Value.Date;
        try
        {
            // The futureOnly flag rejects today and the past, and the usedOnly flag rejects only
            // future dates.
            if (_futureOnly && date <= DateTime.Today)
                throw new InvalidOperationException("사용 예정 휴가는 오늘 이후 날짜를 선택하세요.");
            if (_usedOnly && date > DateTime.Today)
                throw new InvalidOperationException("이미 사용한 휴가는 오늘 또는 과거 날짜를 선택하세요.");

            // The edit path skips the duplicate and limit checks that apply to additions.
            if (_originalDate.HasValue)
            {
                DatabaseService.UpdateVacationDate(_employee.Id, _originalDate.Value, date);
                // Reads the database back so a write that did not persist is reported as an error.
                if (!DatabaseService.VacationDateExists(_employee.Id, date))
                    throw new InvalidOperationException("수정 후 DB에서 휴가 날짜를 확인할 수 없습니다.");
                _originalDate = date; // a further save in this window moves the date saved now
                SelectedVacationDate = date;
                SelectedVacationDates = new[] { date };
                SavedToDatabase = true;
                MessageBox.Show($"{date:yyyy-MM-dd}\n휴가 날짜가 수정되었습니다.", "휴가 수정 완료", MessageBoxButton.OK, MessageBoxImage.Information);
                // The list is reset so it shows only the date the record was moved to.
                _savedThisSession.Clear();
                _savedThisSession.Add(date);
                UpdateSelectedDateText();
                return;
            }

            // Adding a date this employee already has is rejected before the limit check.
            if (DatabaseService.VacationDateExists(_employee.Id, date))
                throw new InvalidOperationException("이미 등록된 휴가 날짜입니다.");

            if (_maxSelectableDays.HasValue)
            {
                // With a limit of 2, the third addition in this window is rejected, even though
                // the first two were already committed.
                if (_savedThisSession.Count >= _maxSelectableDays.Value)
                    throw new InvalidOperationException($"추가 가능한 휴가 {_maxSelectableDays.Value}일을 모두 저장했습니다.");
            }

            DatabaseService.AddVacationDate(_employee.Id, date);
            if (!DatabaseService.VacationDateExists(_employee.Id, date))
                throw new InvalidOperationException("DB 저장 후 휴가 날짜를 확인할 수 없습니다.");

            // The Contains check keeps the list free of duplicates.
            if (!_savedThisSession.Contains(date))
                _savedThisSession.Add(date);

            SelectedVacationDate = date;
            SelectedVacationDates = _savedThisSession.OrderBy(x => x).ToList();
            SavedToDatabase = true;

            MessageBox.Show($"{date:yyyy-MM-dd}\n휴가 날짜가 저장되었습니다.", "휴가 저장 완료", MessageBoxButton.OK, MessageBoxImage.Information);
            // Clearing the selection means the same date is not saved again by accident, and it
            // resets the summary to its prompt.
            VacationCalendar.SelectedDate = null;
            UpdateSelectedDateText();
        }
        catch (Exception ex)
        {
            // Validation failures and database errors both end up here as a message box, and the
            // window stays open.
            MessageBox.Show(ex.Message, "휴가 저장 오류", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
