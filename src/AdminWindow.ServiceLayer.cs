/*
 * Drives the administration window's sales, POS-user and employee tabs by handing each button and
 * grid event to a service object, then redrawing the affected grids. The constructor runs every
 * load and refresh method once. LoadSaleManagement and LoadPosUsers return at once there, because
 * WPF's IsLoaded is still false inside a constructor, so they only take effect when later called
 * from handlers. Each grid's SelectionChanged handler stores the chosen row in a field, and the
 * button handlers act only on that field. Every write reloads the grid, which drops the selection
 * again. Any change to an employee refreshes all four employee views, since they list the same
 * records from the shared EmployeeService.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace RestaurantPOS;

public partial class AdminWindow : Window
{
    /// <summary>
    /// One service instance per window, reused by every handler; none is created per call except
    /// where a handler builds its own.
    /// </summary>
    private readonly SaleService _saleService = new();
    private readonly ExpenseService _expenseService = new();
    private readonly AccountingService _accountingService = new();
    private readonly EmployeeService _employeeService = new();
    private readonly PosMenuService _posMenuService = new();
    private readonly DataService _dataService = new();
    /// <summary>
    /// Supplied by the constructor and used through T(key) for every message, label and heading
    /// built below.
    /// </summary>
    private readonly AppLanguageService _language;
    private List<MenuCategory> _menuEditCategories = [];
    private List<MenuItem> _managedMenuItems = [];
    private MenuCategory? _loadedCategory;
    private PrintFailureLog? _selectedFailure;

    private List<TableArea> _tableAreaRows = [];

    private List<TableArea> _tableAreas = [];
    private int _selectedTableAreaId;
    private TableEditItem? _selectedTableEdit;
    private readonly Dictionary<int, TableEditItem> _managedTables = new();
    /// <summary>
    /// Rows bound to SaleManagementGrid for the chosen date; replaced wholesale by each
    /// LoadSaleManagement call.
    /// </summary>
    private List<ReceiptSale> _saleRows = [];
    /// <summary>
    /// Set only by the sale grid's selection; reset to null on each reload, so reprint, delete and
    /// factura buttons do nothing until a row is picked again.
    /// </summary>
    private ReceiptSale? _selectedSale;
    /// <summary>
    /// Each employee tab keeps its own selected row, so picking someone in one tab leaves the
    /// others untouched.
    /// </summary>
    private EmployeeListItem? _selectedEmployee;
    private EmployeeListItem? _vacationEmployee;
    private EmployeeListItem? _terminationEmployee;
    private EmployeeListItem? _formerEmployee;
    private readonly PosUserService _posUserService = new();
    /// <summary>
    /// Null means saving creates a new POS user; a value means saving edits that user.
    /// </summary>
    private PosUser? _selectedPosUser;

    public AdminWindow(AppLanguageService language)
    {
        // Assigned before any load call, since the load and refresh methods build their text
        // through it.
        _language = language;
        InitializeComponent();
        LoadSettings();
        LoadTableAreas();
        LoadPosMenu();
        LoadReceipt();
        LoadPrinters();
        LoadSales();
        LoadExpensePeriod();
        LoadProfitPeriod();
        LoadSaleManagement();
        LoadDatabasePath();
        LoadPlanExtras();
        LoadPosUsers();
        RefreshEmployeeManagement();
        RefreshVacationManagement();
        RefreshTerminationManagement();
        RefreshFormerEmployees();
    }

    /// <summary>
    /// Setting the picker raises SelectedDateChanged, which reloads the list; if the picker already
    /// shows today, no event fires and nothing reloads.
    /// </summary>
    private void SaleManagementToday_Click(object sender, RoutedEventArgs e) => SaleManagementDatePicker.SelectedDate = DateTime.Today;

    private void SaleManagementDatePicker_SelectedDateChanged(object? sender, SelectionChangedEventArgs e) => LoadSaleManagement();

    private void RefreshSaleManagement_Click(object sender, RoutedEventArgs e) => LoadSaleManagement();

    /// <summary>
    /// Does nothing before the window is loaded; an empty picker means today. Besides filling the
    /// grid and the day's total, it clears the selection, receipt preview and action panel, then
    /// moves the seller-sales picker to the same date and reloads that view.
    /// </summary>
    private void LoadSaleManagement()
    {
        if (!IsLoaded || SaleManagementDatePicker == null) return;
        var date = SaleManagementDatePicker.SelectedDate ?? DateTime.Today;
        _saleRows = _saleService.GetDaily(date);
        var total = _accountingService.GetDailySalesTotal(date);
        // N0 rounds to whole units with group separators from the current culture, e.g. 12345.6
        // shows as 12,346 under en-US.
        SaleManagementDailyTotalText.Text = total.ToString("N0");
        // Clearing ItemsSource first makes the grid rebind and drop its old selection even if the
        // new list has the same rows.
        SaleManagementGrid.ItemsSource = null;
        SaleManagementGrid.ItemsSource = _saleRows;
        SellerSalesDatePicker.SelectedDate = date;
        _selectedSale = null;
        SaleReceiptViewer.Document = new FlowDocument();
        SaleManagementActionPanel.Visibility = Visibility.Collapsed;
        LoadSellerSales();
    }

    /// <summary>
    /// Deselecting clears the preview and hides the actions. Selecting builds the receipt from the
    /// sale plus the receipt settings fetched from the menu service on each selection.
    /// </summary>
    private void SaleManagementGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _selectedSale = SaleManagementGrid.SelectedItem as ReceiptSale;
        if (_selectedSale == null)
        {
            SaleManagementActionPanel.Visibility = Visibility.Collapsed;
            SaleReceiptViewer.Document = new FlowDocument();
            return;
        }
        SaleReceiptViewer.Document = BuildReceiptDocument(_selectedSale, _posMenuService.GetReceipt());
        SaleManagementActionPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Guards run in order: no selection, factura sale (blocked with a message), then no cashier
    /// printer. The success message appears only when PrintSaleReceipt returns; any exception is
    /// turned into a user message by PrintMessageService instead of escaping the handler.
    /// </summary>
    private void ReprintSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSale == null) return;
        if (IsFacturaSale(_selectedSale))
        {
            MessageBox.Show(_language.T("FacturaNoReprint"));
            return;
        }
        var printer = CashierPrinter();
        if (printer == null)
        {
            MessageBox.Show(_language.T("NoPrinter"));
            return;
        }
        try
        {
            // The extra text passed here marks the printout as a reprint of an earlier sale.
            PrintSaleReceipt(_selectedSale, printer, _language.T("ReprintedSale"));
            MessageBox.Show(_language.T("ReprintSent"));
        }
        catch (Exception ex)
        {
            MessageBox.Show(PrintMessageService.UserMessage(ex, printer, _language));
        }
    }

    /// <summary>
    /// Factura sales are skipped silently here, unlike reprint, which explains why; other sales
    /// need a Yes in the warning dialog.
    /// </summary>
    private void DeleteSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSale == null) return;
        if (IsFacturaSale(_selectedSale)) return;
        if (MessageBox.Show(_language.T("ConfirmDelete"), _language.T("Sales"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        _saleService.Delete(_selectedSale.Id);
        // Both the general sales list and this tab are reloaded; the second call also clears the
        // now-deleted selection.
        LoadSales();
        LoadSaleManagement();
    }

    /// <summary>
    /// Only factura sales reach the void prompt, and only when a factura record exists for the sale
    /// id; otherwise the click does nothing.
    /// </summary>
    private void FacturaSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSale == null || !IsFacturaSale(_selectedSale)) return;
        var facturaService = new FacturaService();
        var factura = facturaService.GetBySaleId(_selectedSale.Id);
        if (factura == null) return;
        var prompt = new VoidFacturaPromptWindow(_language, factura, facturaService);
        prompt.Owner = this;
        // The sale is marked voided only when the prompt closes with a true result; cancelling
        // leaves the sale and lists unchanged.
        if (prompt.ShowDialog() == true)
        {
            new SaleService().MarkFacturaVoided(_selectedSale.Id);
            LoadSales();
            LoadSaleManagement();
        }
    }

    private void RefreshSellerSales_Click(object sender, RoutedEventArgs e) => LoadSellerSales();

    /// <summary>
    /// The template editor is modal; the expense period is reloaded after it closes whatever its
    /// result, so template edits show up at once.
    /// </summary>
    private void ManageExpenseTemplates_Click(object sender, RoutedEventArgs e)
    {
        var window = new ExpenseTemplateWindow(_expenseService);
        window.Owner = this;
        window.ShowDialog();
        LoadExpensePeriod();
    }

    private void RefreshProfit_Click(object sender, RoutedEventArgs e) => LoadProfitPeriod();

    #region PosUser

    /// <summary>
    /// Puts the form back into new-user mode: no selection, empty name and PIN, active box ticked.
    /// The feature checkbox shows the stored flag.
    /// </summary>
    private void LoadPosUsers()
    {
        if (!IsLoaded || PosUserFeatureEnabledCheck == null) return;
        PosUserFeatureEnabledCheck.IsChecked = _posUserService.IsFeatureEnabled();
        PosUserGrid.ItemsSource = null;
        PosUserGrid.ItemsSource = _posUserService.GetAll();
        _selectedPosUser = null;
        PosUserNameBox.Text = string.Empty;
        PosUserPinBox.Text = string.Empty;
        PosUserActiveCheck.IsChecked = true;
    }

    private void PosUserFeatureEnabledCheck_Changed(object? sender, RoutedEventArgs e)
    {
        if (!IsLoaded) return;
        // Stored as "1" or "0" under the PosUserFeatureEnabled key; the IsLoaded check skips
        // changes raised while the window is still being built.
        SettingsService.Save("PosUserFeatureEnabled", PosUserFeatureEnabledCheck.IsChecked == true ? "1" : "0");
    }

    /// <summary>
    /// The PIN box is cleared on selection because the stored PIN is not shown; leaving it blank on
    /// save keeps the user's current PIN.
    /// </summary>
    private void PosUserGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PosUserGrid.SelectedItem is not PosUser u)
        {
            _selectedPosUser = null;
            return;
        }
        _selectedPosUser = u;
        PosUserNameBox.Text = u.DisplayName;
        PosUserPinBox.Text = string.Empty;
        PosUserActiveCheck.IsChecked = u.IsActive;
    }

    private void NewPosUser_Click(object sender, RoutedEventArgs e)
    {
        _selectedPosUser = null;
        // Clearing the grid selection as well as the field makes the next save a create.
        PosUserGrid.SelectedItem = null;
        PosUserNameBox.Text = string.Empty;
        PosUserPinBox.Text = string.Empty;
        PosUserActiveCheck.IsChecked = true;
    }

    /// <summary>
    /// The trimmed name is required. A new user must enter a PIN that passes IsValidPin and is not
    /// already taken. An existing user may leave the PIN blank; a PIN that is entered goes through
    /// the same two checks, with the user's Id passed to IsPinTaken.
    /// </summary>
    private void SavePosUser_Click(object sender, RoutedEventArgs e)
    {
        var name = PosUserNameBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            // The PosUserName text itself is shown as the prompt when the name is empty.
            MessageBox.Show(_language.T("PosUserName"));
            return;
        }
        var pin = PosUserPinBox.Text.Trim();
        var isNew = _selectedPosUser == null;
        if (isNew)
        {
            if (!PosUserService.IsValidPin(pin))
            {
                MessageBox.Show(_language.T("PosUserInvalidPin"));
                return;
            }
            if (_posUserService.IsPinTaken(pin))
            {
                MessageBox.Show(_language.T("PosUserDuplicatePin"));
                return;
            }
        }
        else if (!string.IsNullOrEmpty(pin))
        {
            if (!PosUserService.IsValidPin(pin))
            {
                MessageBox.Show(_language.T("PosUserInvalidPin"));
                return;
            }
            if (_posUserService.IsPinTaken(pin, _selectedPosUser!.Id))
            {
                MessageBox.Show(_language.T("PosUserDuplicatePin"));
                return;
            }
        }

        int userId;
        if (isNew)
        {
            // Create yields no Id here, so the Id is found afterwards by the same trimmed name;
            // with the box unticked, the new user is deactivated right after creation.
            _posUserService.Create(name, pin);
            userId = FindNewestPosUserIdByName(name);
            if (PosUserActiveCheck.IsChecked != true)
                _posUserService.Deactivate(userId);
        }
        else
        {
            _posUserService.UpdateName(_selectedPosUser!.Id, name);
            if (!string.IsNullOrEmpty(pin)) _posUserService.SetPin(_selectedPosUser.Id, pin);
            // Activate or Deactivate is called only when the checkbox differs from the stored
            // IsActive, so an unchanged state makes no call.
            if (PosUserActiveCheck.IsChecked == true && !_selectedPosUser.IsActive)
                _posUserService.Activate(_selectedPosUser.Id);
            else if (PosUserActiveCheck.IsChecked != true && _selectedPosUser.IsActive)
                _posUserService.Deactivate(_selectedPosUser.Id);
            userId = _selectedPosUser.Id;
        }
        // The feature flag is written again on every save, with the same encoding as the checkbox
        // handler.
        SettingsService.Save("PosUserFeatureEnabled", PosUserFeatureEnabledCheck.IsChecked == true ? "1" : "0");
        // LoadPosUsers resets the form and selection, so the loop below finds the saved row by
        // userId; selecting it fires PosUserGrid_SelectionChanged, which refills the name box.
        LoadPosUsers();
        // Reselect the saved user
        foreach (var row in PosUserGrid.ItemsSource as IEnumerable<PosUser> ?? [])
        {
            if (row.Id == userId)
            {
                PosUserGrid.SelectedItem = row;
                break;
            }
        }
        // Read back from the name box after reselection; if no row matched userId the box is
        // empty, so the message starts with " - ".
        var statusName = PosUserNameBox.Text.Trim();
        MessageBox.Show($"{statusName} - {_language.T("PosUserSaved")}");
    }

    /// <summary>Busca un usuario recién creado por su nombre.</summary>
    private int FindNewestPosUserIdByName(string name)
    {
        // Se busca por nombre exacto y, de haber varios con el mismo nombre,
        // se toma el de ID más alto (el recién insertado).
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        // Example: users named Ana with Ids 4 and 9 yield 9.
        cmd.CommandText = "SELECT Id FROM pos_users WHERE Name = @n ORDER BY Id DESC LIMIT 1;";
        // Trimmed like the name passed to Create, so the lookup matches the stored value;
        // ExecuteScalar's result goes through SqliteCompat.ToInt.
        cmd.Parameters.AddWithValue("@n", name.Trim());
        return SqliteCompat.ToInt(cmd.ExecuteScalar());
    }

    private void DeletePosUser_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedPosUser == null) return;
        if (MessageBox.Show(_language.T("ConfirmDelete"), _language.T("PosUserManagement"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // Deleting from this tab calls Deactivate rather than a delete, then reloads the grid,
        // which resets the form.
        _posUserService.Deactivate(_selectedPosUser.Id);
        LoadPosUsers();
        MessageBox.Show(_language.T("PosUserDeleted"));
    }

    #endregion

    #region Employee Management

    private void AddEmployee_Click(object sender, RoutedEventArgs e)
    {
        // A null employee with mode "New" opens an empty detail window.
        OpenEmployee(null, "New");
    }

    private void EditEmployee_Click(object sender, RoutedEventArgs e)
    {
        // Passes whatever is selected; with no selection the window opens with a null employee in
        // "Edit" mode.
        OpenEmployee(_selectedEmployee, "Edit");
    }

    private void DeleteEmployee_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedEmployee == null) return;
        if (MessageBox.Show(_language.T("ConfirmDelete"), _language.T("EmployeeManagement"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // After the delete, all four employee views are refreshed, since each lists records from
        // the same service.
        _employeeService.Delete(_selectedEmployee.Id);
        RefreshEmployeeManagement();
        RefreshVacationManagement();
        RefreshTerminationManagement();
        RefreshFormerEmployees();
    }

    private void RefreshEmployeeManagement()
    {
        // The null check skips the refresh if the named grid has not been created.
        if (EmployeeListGrid == null) return;
        EmployeeListGrid.ItemsSource = null;
        var employees = _employeeService.GetAll();
        EmployeeListGrid.ItemsSource = employees;
        // Rebinding drops the grid selection, so the detail panel is blanked to match.
        ClearEmployeeDetail();
    }

    private void ClearEmployeeDetail()
    {
        EmployeeNameText.Text = "-";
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

    /// <summary>
    /// Deselecting blanks the panel. Selecting fetches the full record through GetPreviewOrDefault.
    /// On failure only the name and start-date lines change, the latter showing the error text,
    /// while the other lines keep what they showed before.
    /// </summary>
    private void EmployeeListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _selectedEmployee = EmployeeListGrid.SelectedItem as EmployeeListItem;
        if (_selectedEmployee == null)
        {
            ClearEmployeeDetail();
            return;
        }
        // The grid summary does not include salary data; fetch the full record only on selection.
        EmployeeListItem detail;
        try { detail = _employeeService.GetPreviewOrDefault(_selectedEmployee); }
        catch (Exception ex)
        {
            EmployeeNameText.Text = _selectedEmployee.Name;
            EmployeeStartDateText.Text = $"{_language.T("EmployeeDetailError")}\n{ex.Message}";
            return;
        }
        EmployeeNameText.Text = detail.Name;
        EmployeeStartDateText.Text = $"{_language.T("EmployeeStartDateDetail")}: {detail.StartDateText}  (ID: {detail.Id})";
        EmployeeScheduleText.Text = $"{_language.T("EmployeeSchedule")}: {detail.WorkSchedule}";
        EmployeeWorkTimeText.Text = $"{_language.T("DailyWorkHoursColumn")}: {detail.TodayHours:N2}  |  {_language.T("EmployeeWeekHours")}: {detail.WeekHours:N2}  |  {_language.T("EmployeeMonthHours")}: {detail.MonthHours:N2}";
        // Remaining days and years of service come from the service, not from the record's own
        // fields.
        EmployeeVacationText.Text = $"{_language.T("EmployeeVacation")}: {detail.VacationDays:N1} {_language.T("EmployeeVacationDays")}  |  {_language.T("EmployeeUsedVacation")}: {detail.UsedVacationDays:N1} {_language.T("EmployeeVacationDays")}  |  {_language.T("EmployeePlannedVacation")}: {detail.PlannedVacationDays:N1} {_language.T("EmployeeVacationDays")}  |  {_language.T("EmployeeRemainingVacation")}: {_employeeService.RemainingVacationDays(detail):N1} {_language.T("EmployeeVacationDays")}  |  {_language.T("EmployeeYearsOfService")}: {_employeeService.YearsOfService(detail)}";
        // Per-period day counts are put before the vacation dates only when the record has them.
        EmployeeVacationDatesText.Text = string.IsNullOrWhiteSpace(detail.VacationDayCounts) ? detail.VacationDates : $"{detail.VacationDayCounts} | {detail.VacationDates}";
        EmployeeWeeklyPayText.Text = $"{_language.T("EmployeeWeeklyPay")}: {detail.WeeklyPay:N0} {_language.T("EmployeeOrdinary")} / {detail.ExtraWeeklyPay:N0} {_language.T("EmployeeExtra")}  |  {_language.T("EmployeeHourlyRate")}: {detail.HourlyRate:N2}";
        EmployeePayDayText.Text = $"{_language.T("EmployeePayDay")}: {PayrollHelper.PayDayLabel(detail.PayDayMode, detail.PayDay)}  |  {_language.T("EmployeePayCycle")}: {_language.T(detail.PayCycle)}";
        // The payroll period is the one containing today, from the employee's pay cycle, pay-day
        // mode and pay day; the preview then covers From to To.
        var period = PayrollHelper.PeriodFor(DateTime.Today, detail.PayCycle, detail.PayDayMode, detail.PayDay);
        var payroll = _employeeService.PayrollPreview(detail, period.From, period.To);
        // Shows at most eight vacation dates joined by ", ", e.g. three dates become "d1, d2, d3".
        // The Any check is needed because Aggregate throws on an empty sequence.
        var vacationPayDates = payroll.VacationDates.Any() ? payroll.VacationDates.Select(d => d.ToString("yyyy-MM-dd")).Take(8).Aggregate((a, b) => $"{a}, {b}") : "-";
        EmployeePayrollPeriodText.Text = $"{_language.T("EmployeePayrollPeriod")}: {period.From:yyyy-MM-dd} ~ {period.To:yyyy-MM-dd}";
        EmployeeDailyRateText.Text = $"{_language.T("EmployeeDailyRate")}: {payroll.DailyRate:N2}";
        // Worked hours are shown against the hours the period requires, next to present and absent
        // days and the resulting base pay.
        EmployeePayrollBaseText.Text = $"{_language.T("EmployeeWorkedHours")}: {payroll.Totals.Hours:N2} / {payroll.RequiredHours:N2}  |  {_language.T("EmployeePresentDays")}: {payroll.PresentDays:N2}  |  {_language.T("EmployeeAbsentDays")}: {payroll.AbsentDays:N2}  |  {_language.T("EmployeeBasePay")}: {payroll.BasePay:N0}";
        EmployeeVacationPremiumText.Text = $"{_language.T("EmployeeVacationPay")}: {payroll.VacationPay:N0} ({vacationPayDates})  |  {_language.T("EmployeeExtra")}: {payroll.Totals.ExtraPay:N0}";
        EmployeePayrollTotalText.Text = $"{_language.T("EmployeeEstimatedPayroll")}: {payroll.Total:N0}";
    }

    private void OpenEmployee(EmployeeListItem? employee, string mode)
    {
        var window = new EmployeeDetailWindow(_language, employee, mode)
        {
            Owner = this
        };
        // The four employee views are refreshed only when the dialog reports success; cancelling
        // keeps the current lists and selections.
        if (window.ShowDialog() == true)
        {
            RefreshEmployeeManagement();
            RefreshVacationManagement();
            RefreshFormerEmployees();
            RefreshTerminationManagement();
        }
    }

    #endregion

    #region Vacation Management

    /// <summary>
    /// Lists only current employees from GetCurrent, blanks the detail and disables both add
    /// buttons until a row is selected.
    /// </summary>
    private void RefreshVacationManagement()
    {
        if (VacationEmployeeGrid == null) return;
        VacationEmployeeGrid.ItemsSource = null;
        VacationEmployeeGrid.ItemsSource = _employeeService.GetCurrent();
        VacationEmployeeNameText.Text = "-";
        VacationBalanceText.Text = "-";
        UsedVacationRemainingText.Text = "-";
        PlannedVacationRemainingText.Text = "-";
        UsedVacationGrid.ItemsSource = null;
        PlannedVacationGrid.ItemsSource = null;
        AddUsedVacationButton.IsEnabled = false;
        AddPlannedVacationButton.IsEnabled = false;
    }

    private void VacationEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _vacationEmployee = VacationEmployeeGrid.SelectedItem as EmployeeListItem;
        if (_vacationEmployee == null)
        {
            VacationEmployeeNameText.Text = "-";
            VacationBalanceText.Text = "-";
            UsedVacationRemainingText.Text = "-";
            PlannedVacationRemainingText.Text = "-";
            UsedVacationGrid.ItemsSource = null;
            PlannedVacationGrid.ItemsSource = null;
            AddUsedVacationButton.IsEnabled = false;
            AddPlannedVacationButton.IsEnabled = false;
            return;
        }
        RefreshVacationDetail();
    }

    private void RefreshVacationDetail()
    {
        if (_vacationEmployee == null) return;
        var service = _employeeService;
        var balance = service.VacationBalance(_vacationEmployee);
        VacationEmployeeNameText.Text = _vacationEmployee.Name;
        // Three figures: accrued | used plus planned | remaining. For example, accrued 12, used 4
        // and planned 3 show 12.0 | 7.0 and then the service's Remaining value.
        VacationBalanceText.Text = $"{balance.Accrued:N1}  |  {(balance.Used + balance.Planned):N1}  |  {balance.Remaining:N1}";
        UsedVacationRemainingText.Text = $"{balance.Remaining:N1}";
        PlannedVacationRemainingText.Text = $"{balance.Planned:N1}（{balance.PlannedDates}）";
        UsedVacationGrid.ItemsSource = null;
        PlannedVacationGrid.ItemsSource = null;
        // Used vacation grid
        var usedItems = balance.Items.Where(i => i.Status == "Used").ToList();
        // Items are split by their Status string; an item whose status is neither "Used" nor
        // "Planned" appears in neither grid.
        UsedVacationGrid.ItemsSource = usedItems;
        // Planned vacation grid
        var plannedItems = balance.Items.Where(i => i.Status == "Planned").ToList();
        PlannedVacationGrid.ItemsSource = plannedItems;
        // Buttons enabled conditions:
        // - Used: remaining used days > 0
        // - Planned: VacationAccrued - used - planned > 0
        AddUsedVacationButton.IsEnabled = balance.Remaining > 0;
        // planned remaining = accrued - used - planned
        // also block if there are existing planned dates
        var plannedRemaining = balance.Accrued - balance.Used - balance.Planned;
        var hasPlannedDates = plannedItems.Count > 0;
        // Example: accrued 12.0, used 4.0, planned 0.0 gives 8.0 with no planned rows, so the
        // button is enabled; once one planned entry exists it is disabled even if days remain.
        AddPlannedVacationButton.IsEnabled = plannedRemaining > 0 && !hasPlannedDates;
    }

    private void AddUsedVacation_Click(object sender, RoutedEventArgs e)
    {
        if (_vacationEmployee == null) return;
        // The Id is captured first because RefreshVacationManagement rebinds the grid, which
        // clears the selection and nulls _vacationEmployee.
        var employeeId = _vacationEmployee.Id;
        // The dialog receives the fresh record from GetById plus the grid item, in "Used" mode.
        var window = new VacationHistoryWindow(_employeeService.GetById(_vacationEmployee.Id), "Used", _vacationEmployee, _language) { Owner = this };
        if (window.ShowDialog() == true)
        {
            // After a saved entry both lists reload; reselecting the row by the captured Id then
            // fires the selection handler, which redraws the balance.
            RefreshVacationManagement();
            RefreshEmployeeManagement();
            // Keep selection
            VacationEmployeeGrid.SelectedItem = VacationEmployeeGrid.Items.OfType<EmployeeListItem>().FirstOrDefault(x => x.Id == employeeId);
        }
    }

    private void AddPlannedVacation_Click(object sender, RoutedEventArgs e)
    {
        if (_vacationEmployee == null) return;
        var employeeId = _vacationEmployee.Id;
        // Same flow as the used-vacation button but in "Planned" mode; the captured Id restores
        // the selection after the reload.
        var window = new VacationHistoryWindow(_employeeService.GetById(_vacationEmployee.Id), "Planned", _vacationEmployee, _language) { Owner = this };
        if (window.ShowDialog() == true)
        {
            RefreshVacationManagement();
            RefreshEmployeeManagement();
            // Keep selection
            VacationEmployeeGrid.SelectedItem = VacationEmployeeGrid.Items.OfType<EmployeeListItem>().FirstOrDefault(x => x.Id == employeeId);
        }
    }

    #endregion

    #region Termination Management

    /// <summary>
    /// Lists current employees and blanks the totals. Resetting the date picker raises its change
    /// handler, which returns early because no employee is chosen.
    /// </summary>
    private void RefreshTerminationManagement()
    {
        if (TerminationEmployeeGrid == null) return;
        TerminationEmployeeGrid.ItemsSource = null;
        TerminationEmployeeGrid.ItemsSource = _employeeService.GetCurrent();
        TerminationEmployeeNameText.Text = "-";
        TerminationStartDateText.Text = "-";
        var service = _employeeService;
        TerminationDatePicker.SelectedDate = service.DefaultTerminationDate();
        TerminationWeeklyPayText.Text = "-";
        TerminationVacationUsedText.Text = "-";
        TerminationFiniquitoText.Text = "-";
        TerminationPendingWageText.Text = "-";
        TerminationGrandTotalText.Text = "-";
    }

    private void TerminationEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _terminationEmployee = TerminationEmployeeGrid.SelectedItem as EmployeeListItem;
        if (_terminationEmployee == null)
        {
            TerminationEmployeeNameText.Text = "-";
            TerminationStartDateText.Text = "-";
            var service = _employeeService;
            TerminationDatePicker.SelectedDate = service.DefaultTerminationDate();
            TerminationWeeklyPayText.Text = "-";
            TerminationVacationUsedText.Text = "-";
            TerminationFiniquitoText.Text = "-";
            TerminationPendingWageText.Text = "-";
            TerminationGrandTotalText.Text = "-";
            return;
        }
        // The full record is loaded with GetById rather than using the grid item, so the
        // calculation sees the stored pay fields.
        var detail = _employeeService.GetById(_terminationEmployee.Id);
        TerminationEmployeeNameText.Text = detail.Name;
        TerminationStartDateText.Text = $"{detail.StartDate:yyyy-MM-dd}";
        var terminationService = _employeeService;
        // Changing the date may already trigger a calculation through the picker handler; the
        // explicit call below covers the case where the default date equals the current one and no
        // event fires.
        TerminationDatePicker.SelectedDate = terminationService.DefaultTerminationDate();
        RefreshTerminationCalculation(detail);
    }

    /// <summary>
    /// Recalculates for the chosen employee whenever the termination date changes, reloading the
    /// record each time.
    /// </summary>
    private void TerminationDatePicker_SelectedDateChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_terminationEmployee == null) return;
        var detail = _employeeService.GetById(_terminationEmployee.Id);
        RefreshTerminationCalculation(detail);
    }

    private void RefreshTerminationCalculation(EmployeeListItem employee)
    {
        // With no date picked, the calculation uses today.
        var date = TerminationDatePicker.SelectedDate ?? DateTime.Today;
        var service = _employeeService;
        var finiquito = service.FiniquitoPreview(employee, date);
        // Weekly pay and used vacation come from the record; the settlement, pending wage and
        // grand total come from FiniquitoPreview for the chosen date.
        TerminationWeeklyPayText.Text = $"{employee.GrossWeeklyPay:N0}";
        TerminationVacationUsedText.Text = $"{employee.UsedVacationDays:N1} {_language.T("VacationDaysUnit")}";
        TerminationFiniquitoText.Text = $"{finiquito.FiniquitoTotal:N0}";
        TerminationPendingWageText.Text = $"{finiquito.PendingWagePay:N0}";
        TerminationGrandTotalText.Text = $"{finiquito.GrandTotal:N0}";
    }

    /// <summary>
    /// Rebuilds the same preview as the panel and shows it as plain text in a modal window; nothing
    /// is saved.
    /// </summary>
    private void TerminationDetail_Click(object sender, RoutedEventArgs e)
    {
        if (_terminationEmployee == null) return;
        var employee = _employeeService.GetById(_terminationEmployee.Id);
        var date = TerminationDatePicker.SelectedDate ?? DateTime.Today;
        var service = _employeeService;
        var finiquito = service.FiniquitoPreview(employee, date);
        var scheduleDays = employee.WorkSchedule == "Weekly" ? employee.WeeklyWorkDays : employee.CustomPayCycleDays;
        var detailText =
$@"{_language.T("FiniquitoTitle")}
{employee.Name}  |  {_language.T("EmployeeStatus")}: {_language.T(employee.Status)}
{_language.T("StartDateLabel")}: {employee.StartDate:yyyy-MM-dd}   {_language.T("EndDateLabel")}: {date:yyyy-MM-dd}
{_language.T("YearsOfService")}: {service.YearsOfService(employee, date)}   {_language.T("AccruedVacation")}: {finiquito.AccruedDays:N1}
{_language.T("VacationUnused")}: {finiquito.VacationDays:N1} {_language.T("VacationDaysUnit")} × {finiquito.DailyRate:N2} = {finiquito.VacationPay:N0}
{_language.T("BeforeLawBenefit")}: {_language.T("Severance")} {finiquito.SeverancePay:N0} / {_language.T("Preaviso")} {finiquito.NoticePay:N0}
{_language.T("BenefitOver260")}: {finiquito.FiniquitoTotal - finiquito.NoticePay - finiquito.SeverancePay:N0}
{_language.T("WeeklySalary")}: {employee.GrossWeeklyPay:N0}  /  {_language.T("DailyRate")}: {finiquito.DailyRate:N2}
{_language.T("PendingWage")}: {DateForCalculation(employee, date)} ~ {date:yyyy-MM-dd} = {finiquito.PendingWageDays:N2} {_language.T("Days")}, {finiquito.PendingWagePay:N0}

{_language.T("FiniquitoTotal")}: {finiquito.FiniquitoTotal:N0}
{_language.T("GrandTotal")}: {finiquito.GrandTotal:N0}";
        var window = new TextViewWindow($"{_language.T("TerminationDetail")} - {employee.Name}", detailText) { Owner = this };
        window.ShowDialog();
    }

    /// <summary>
    /// Builds the termination document from the employee, labor info and settlement preview. Once
    /// the document window returns true, the employee is marked terminated on the chosen date with
    /// no further confirmation.
    /// </summary>
    private void TerminationDocument_Click(object sender, RoutedEventArgs e)
    {
        if (_terminationEmployee == null) return;
        var employee = _employeeService.GetById(_terminationEmployee.Id);
        var date = TerminationDatePicker.SelectedDate ?? DateTime.Today;
        var service = _employeeService;
        var finiquito = service.FiniquitoPreview(employee, date);
        var labor = service.LaborInfo();
        var doc = TerminationDocumentService.Body(employee, labor, finiquito, date, _language);
        var window = new TerminationDocumentWindow(employee.Id, doc, _language) { Owner = this };
        if (window.ShowDialog() == true)
        {
            // MarkTerminated returns a document path, which is opened; then every employee view
            // and the profit period are reloaded.
            var document = service.MarkTerminated(employee.Id, date);
            SafeOpen(document);
            RefreshEmployeeManagement();
            RefreshVacationManagement();
            RefreshFormerEmployees();
            RefreshTerminationManagement();
            LoadProfitPeriod();
        }
    }

    /// <summary>
    /// Same document and termination flow as TerminationDocument_Click, with an extra Yes/No
    /// confirmation after the document window; a No leaves the employee unchanged.
    /// </summary>
    private void ProcessTermination_Click(object sender, RoutedEventArgs e)
    {
        if (_terminationEmployee == null) return;
        var employee = _employeeService.GetById(_terminationEmployee.Id);
        var date = TerminationDatePicker.SelectedDate ?? DateTime.Today;
        var service = _employeeService;
        var finiquito = service.FiniquitoPreview(employee, date);
        var labor = service.LaborInfo();
        var doc = TerminationDocumentService.Body(employee, labor, finiquito, date, _language);
        var window = new TerminationDocumentWindow(employee.Id, doc, _language) { Owner = this };
        if (window.ShowDialog() != true) return;
        if (MessageBox.Show(_language.T("ConfirmTermination"), _language.T("EmployeeManagement"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        var document = service.MarkTerminated(employee.Id, date);
        SafeOpen(document);
        RefreshEmployeeManagement();
        RefreshVacationManagement();
        RefreshFormerEmployees();
        RefreshTerminationManagement();
        LoadProfitPeriod();
    }

    #endregion

    #region Former Employees

    /// <summary>
    /// Lists employees from GetFormer and blanks the detail lines.
    /// </summary>
    private void RefreshFormerEmployees()
    {
        if (FormerEmployeeGrid == null) return;
        FormerEmployeeGrid.ItemsSource = null;
        FormerEmployeeGrid.ItemsSource = _employeeService.GetFormer();
        ClearFormerEmployeeDetail();
    }
    
    private void ClearFormerEmployeeDetail()
    {
        FormerEmployeeNameText.Text = "-";
        FormerEmployeeSummaryText.Text = "-";
        FormerEmployeeEvidenceText.Text = "-";
    }

    private void FormerEmployeeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _formerEmployee = FormerEmployeeGrid.SelectedItem as EmployeeListItem;
        if (_formerEmployee == null)
        {
            ClearFormerEmployeeDetail();
            return;
        }
        FormerEmployeeNameText.Text = _formerEmployee.Name;
        // Summarises the service period, severance plus notice estimate, unused vacation days and
        // pending wage from the grid item itself, without a further lookup.
        FormerEmployeeSummaryText.Text = $"{_language.T("TerminationPeriod")}: {_formerEmployee.StartDateText} - {_formerEmployee.TerminationDateText} | {_language.T("Severance")}+{_language.T("Preaviso")}: {_formerEmployee.FiniquitoEstimatedTotal:N0} | {_language.T("VacationUnused")}: {_formerEmployee.RemainingVacationDays:N1} | {_language.T("PendingWage")}: {_formerEmployee.PendingWageEstimatedPay:N0}";
        // Shows the stored termination document path, or "-" when none is recorded.
        FormerEmployeeEvidenceText.Text = string.IsNullOrWhiteSpace(_formerEmployee.TerminationDocumentPath) ? "-" : _formerEmployee.TerminationDocumentPath;
    }

    #region Helpers
    
    private void SafeOpen(string? path)
    {
        // Opening is left to the employee service, which receives the path as given, null
        // included.
        _employeeService.SafeOpen(path);
    }

    #endregion
    #endregion

}
