/*
 * Backs the administrator window: the constructor initializes the database, binds the window to
 * itself and fills every control and observable collection from stored settings and records
 * through LoadAll. Each public collection is a binding source for the XAML, so loaders clear and
 * refill these instances in place rather than replacing them. Localization runs once the window
 * has loaded and again after any selection change anywhere inside it. Receipt settings make a
 * round trip through the same setting keys in LoadReceipt and SaveReceipt_Click, with font sizes
 * stored as invariant-culture numbers.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System;
using System.Globalization;
using System.Text.Json;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Binding = System.Windows.Data.Binding;

namespace RestaurantPOS;


public partial class AdminWindow : Window
{
    // 관리자 화면의 테이블 배치 화면은 POS와 손님 모니터에서 같은 크기로 보일 수 있도록
    // 모두 900 x 650 디자인 좌표를 기준으로 저장하고 불러옵니다.
    private const double TableGridSize = 25;
    private const double TableDesignWidth = 900;
    private const double TableDesignHeight = 650;
    private TableConfig? _selectedTable;
    private bool _updatingTableEditor;

    private Border? _dragBorder;
    private Point _dragStart;
    private double _dragOriginX;
    private double _dragOriginY;

    private TerminationCalculation? _currentTerminationCalculation;
    private bool _syncingExpensePeriod;
    private PosUser? _selectedPosUser;

    public ObservableCollection<TableConfig> Tables { get; } = new();
    public ObservableCollection<MenuCategoryConfig> MenuCategories { get; } = new();
    /// <summary>
    /// Holds the same category objects as MenuCategories in the same order, kept aligned by
    /// SyncMenuCategoryChoices rather than rebuilt.
    /// </summary>
    public ObservableCollection<MenuCategoryConfig> MenuCategoryChoices { get; } = new();
    public ObservableCollection<MenuItemConfig> MenuItems { get; } = new();
    public ObservableCollection<PrinterConfig> Printers { get; } = new();
    public ObservableCollection<EmployeeConfig> Employees { get; } = new();
    public ObservableCollection<SalesSummaryRow> SalesRows { get; } = new();
    public ObservableCollection<ProductSalesRow> ProductSalesRows { get; } = new();
    public ObservableCollection<PaymentMethodSalesRow> PaymentMethodSalesRows { get; } = new();
    public ObservableCollection<SaleManagementRow> SaleManagementRows { get; } = new();
    public ObservableCollection<VacationEmployeeViewRow> VacationEmployeeRows { get; } = new();
    public ObservableCollection<VacationDateRow> UsedVacationDateRows { get; } = new();
    public ObservableCollection<VacationDateRow> PlannedVacationDateRows { get; } = new();
    public ObservableCollection<EmployeeConfig> FormerEmployees { get; } = new();
    public ObservableCollection<ExpenseRecord> Expenses { get; } = new();
    public ObservableCollection<ProfitBreakdownRow> ProfitBreakdownRows { get; } = new();
    public ObservableCollection<string> InstalledPrinters { get; } = new();
    public ObservableCollection<string> PrinterTargets { get; } = new();

    private string _currentTableArea = "1층";
    private double _selectedGridX = -1;
    private double _selectedGridY = -1;
    private SaleManagementRow? _selectedSaleManagementRow;
    private List<SaleManagementItem> _selectedSaleManagementItems = new();

    public AdminWindow()
    {
        // Named controls exist only after InitializeComponent, and LoadAll writes to them, so this
        // must come first.
        InitializeComponent();
        ResponsiveWindowHelper.Apply(this, 1380, 860);

        // XAML bindings resolve against this window's public collections.
        DataContext = this;

        // The database is prepared before LoadAll reads any setting or table from it.
        RestaurantPOS.Services.DatabaseService.Initialize();

        LoadAll();
        Loaded += (_, _) => ApplyAdminLanguageNow();
        // Registering on the routed SelectionChanged event catches selection changes bubbling up
        // from every selector inside the window, including ones that were handled, because the
        // last argument is not given.
        AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(AdminSelectionChanged));
    }
    private void AdminSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Deferring to Loaded priority lets the selection change finish and any newly shown
        // content appear before labels are translated again.
        Dispatcher.BeginInvoke(new Action(ApplyAdminLanguageNow), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void ApplyAdminLanguageNow()
    {
        RestaurantPOS.Services.LocalizationService.ApplyAdmin(this);
    }
    private void LoadAll()
    {
        IvaBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("IvaPercent", "16");
        AutoCashDrawerCheck.IsChecked = RestaurantPOS.Services.DatabaseService.GetAutoOpenCashDrawer();
        PosCategoryColumnsBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("PosCategoryColumns", "3");
        PosCategoryRowsBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("PosCategoryRows", "3");
        PosMenuColumnsBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("PosMenuColumns", "3");
        // The menu row count never drops below 4: a stored "2" shows as 4, and an unparsable value
        // also shows as 4.
        PosMenuRowsBox.Text = Math.Max(4, int.TryParse(RestaurantPOS.Services.DatabaseService.GetSetting("PosMenuRows", "4"), out var menuRows) ? menuRows : 4).ToString(CultureInfo.InvariantCulture);
        AdminIdBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("AdminId", "admin");
        AdminPasswordBox.Password = ""; // The saved password is not shown: left empty, saving keeps it
        SetLanguageRadios(RestaurantPOS.Services.DatabaseService.GetSetting("UserUiLanguage", "ES"), UserLanguageSpanishRadio, UserLanguageKoreanRadio);
        SetLanguageRadios(RestaurantPOS.Services.DatabaseService.GetSetting("AdminUiLanguage", "KO"), AdminLanguageSpanishRadio, AdminLanguageKoreanRadio);
        SelectComboByTag(DisplayModeCombo, RestaurantPOS.Services.DatabaseService.GetSetting("DisplayMode", "NORMAL"));
        SelectComboByTag(CustomerBrandTypeCombo, RestaurantPOS.Services.DatabaseService.GetSetting("CustomerBrandType", "TEXT"));
        CustomerBusinessNameBox.Text = RestaurantPOS.Services.DatabaseService.GetSetting("CustomerBusinessName", "");
        // When no customer-display name is stored, the receipt business name is shown instead.
        if (string.IsNullOrWhiteSpace(CustomerBusinessNameBox.Text))
            CustomerBusinessNameBox.Text = RestaurantPOS.Services.DatabaseService.LoadReceiptSettings().BusinessName;
        CustomerLogoPathText.Text = RestaurantPOS.Services.DatabaseService.GetSetting("CustomerLogoPath", "");
        CustomerMonitorCombo.Items.Clear();
        var monitors = RestaurantPOS.Services.DisplayMonitorHelper.GetMonitors();
        // Each item's label counts monitors from 1, while its Tag keeps the zero-based index as an
        // invariant string.
        for (var i = 0; i < monitors.Count; i++)
        {
            var m = monitors[i];
            CustomerMonitorCombo.Items.Add(new ComboBoxItem
            {
                Content = $"Monitor {i + 1} - {m.Width}×{m.Height}{(m.IsPrimary ? " (주 모니터)" : "")}",
                Tag = i.ToString(CultureInfo.InvariantCulture)
            });
        }

        // With more than one monitor, the default is index 1 (the second monitor); otherwise it is
        // 0. An unparsable stored value also gives 0.
        var selectedCustomerMonitor = int.TryParse(
            RestaurantPOS.Services.DatabaseService.GetSetting("CustomerMonitorIndex", monitors.Count > 1 ? "1" : "0"),
            out var savedCustomerMonitor) ? savedCustomerMonitor : 0;

        if (CustomerMonitorCombo.Items.Count > 0)
        {
            // A stale saved index is clamped: a saved 3 with two monitors selects index 1. With no
            // monitors, the selection is left untouched.
            CustomerMonitorCombo.SelectedIndex = Math.Clamp(selectedCustomerMonitor, 0, CustomerMonitorCombo.Items.Count - 1);
        }


        DatabasePathText.Text = RestaurantPOS.Services.DatabaseService.DatabasePath;

        Tables.Clear();
        foreach (var t in RestaurantPOS.Services.DatabaseService.LoadTableConfigs()) Tables.Add(t);

        MenuItems.Clear();
        MenuCategories.Clear();
        foreach (var c in RestaurantPOS.Services.DatabaseService.LoadMenuCategories()) MenuCategories.Add(c);
        // Runs right after the categories are refilled, so choices that no longer match any loaded
        // category are dropped and the order follows the new list.
        SyncMenuCategoryChoices();
        foreach (var m in RestaurantPOS.Services.DatabaseService.LoadMenuItems()) MenuItems.Add(m);

        Printers.Clear();
        foreach (var p in RestaurantPOS.Services.DatabaseService.LoadPrinterConfigs()) Printers.Add(p);

        Employees.Clear();
        foreach (var e in RestaurantPOS.Services.DatabaseService.LoadEmployees()) Employees.Add(e);

        FormerEmployees.Clear();
        foreach (var e in RestaurantPOS.Services.DatabaseService.LoadFormerEmployees()) FormerEmployees.Add(e);
        RefreshVacationEmployeeRows();

        LoadInstalledPrinters();
        // Builds its list from Printers, so it must run after Printers is reloaded above.
        RefreshPrinterTargets();

        LoadReceipt();
        LoadTableAreas();
        DrawTables();

        // Together with the next line, this covers the last 30 days inclusive, today-29 through
        // today.
        SalesFromPicker.SelectedDate = DateTime.Today.AddDays(-29);
        SalesToPicker.SelectedDate = DateTime.Today;
        RefreshSales();

        SaleManagementDatePicker.SelectedDate = DateTime.Today;
        RefreshSaleManagement();

        SellerSalesDatePicker.SelectedDate = DateTime.Today;
        RefreshSellerSales();

        RefreshPosUserManagement(0);
        PosUserFeatureEnabledCheck.IsChecked = RestaurantPOS.Services.DatabaseService.GetSetting("PosUserFeatureEnabled", "1") == "1";


        InitializeExpensePeriodSelectors();
        ExpenseDatePicker.SelectedDate = DateTime.Today;
        SyncExpensePeriodSelectors(DateTime.Today);
        RefreshExpenses();
        ProfitDatePicker.SelectedDate = DateTime.Today;
        ProfitPeriodCombo.SelectedIndex = 0;
        RefreshProfit();

        // Initial selections are made only when employee rows exist. The vacation grid is checked
        // separately because it has its own row collection.
        if (Employees.Count > 0)
        {
            EmployeeListGrid.SelectedIndex = 0;
            TerminationEmployeeGrid.SelectedIndex = 0;
            if (VacationEmployeeRows.Count > 0)
                VacationEmployeeGrid.SelectedIndex = 0;
        }

        if (FormerEmployees.Count > 0)
        {
            FormerEmployeeGrid.SelectedIndex = 0;
        }

    }

    private void LoadReceipt()
    {
        var r = RestaurantPOS.Services.DatabaseService.LoadReceiptSettings();
        // A blank stored field is replaced by sample text. Saving a blank field stores an empty
        // value, but the next load shows the sample again. FacturaInfo is only protected against
        // null, so it may stay empty.
        ReceiptBusinessBox.Text = string.IsNullOrWhiteSpace(r.BusinessName) ? "SABOR DEL SOL" : r.BusinessName;
        ReceiptAddressBox.Text = string.IsNullOrWhiteSpace(r.Address) ? "Dirección del restaurante" : r.Address;
        ReceiptPhoneBox.Text = string.IsNullOrWhiteSpace(r.Phone) ? "55 0000 0000" : r.Phone;
        ReceiptTaxIdBox.Text = string.IsNullOrWhiteSpace(r.TaxId) ? "XAXX010101000" : r.TaxId;
        ReceiptFooterBox.Text = string.IsNullOrWhiteSpace(r.FooterText) ? "Gracias por su visita." : r.FooterText;
        ReceiptFacturaInfoBox.Text = r.FacturaInfo ?? "";
        ReceiptBusinessFontSlider.Value = GetSettingDouble("ReceiptBusinessFont", 17);
        ReceiptAddressFontSlider.Value = GetSettingDouble("ReceiptAddressFont", 11);
        ReceiptPhoneFontSlider.Value = GetSettingDouble("ReceiptPhoneFont", 11);
        ReceiptTaxFontSlider.Value = GetSettingDouble("ReceiptTaxFont", 11);
        ReceiptSaleInfoFontSlider.Value = GetSettingDouble("ReceiptSaleInfoFont", 11);
        ReceiptItemFontSlider.Value = GetSettingDouble("ReceiptItemFont", 11);
        ReceiptTotalFontSlider.Value = GetSettingDouble("ReceiptTotalFont", 14);
        ReceiptFooterFontSlider.Value = GetSettingDouble("ReceiptFooterFont", 11);
        ReceiptShowIvaCheck.IsChecked = RestaurantPOS.Services.DatabaseService.GetSetting("ReceiptShowIva", "1") == "1";
        ReceiptShowUnitPriceCheck.IsChecked = RestaurantPOS.Services.DatabaseService.GetSetting("ReceiptShowUnitPrice", "1") == "1";
    }

    /// <summary>
    /// The fallback is handed to GetSetting as an invariant string, and the result is parsed with
    /// the invariant culture. "12.5" yields 12.5, and "abc" yields the fallback. Because
    /// NumberStyles.Any allows group separators, "1,5" parses as 15.
    /// </summary>
    private static double GetSettingDouble(string key, double fallback)
    {
        return double.TryParse(RestaurantPOS.Services.DatabaseService.GetSetting(key, fallback.ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : fallback;
    }

    /// <summary>
    /// Lists the full name of each local print queue. Any exception during enumeration is
    /// swallowed, so the list keeps whatever names were added before the failure, possibly none.
    /// </summary>
    private void LoadInstalledPrinters()
    {
        InstalledPrinters.Clear();
        try
        {
            using var server = new LocalPrintServer();
            foreach (var queue in server.GetPrintQueues())
                InstalledPrinters.Add(queue.FullName);
        }
        catch { }
    }

    /// <summary>
    /// The first pass walks backwards so that RemoveAt does not shift indices still to be visited.
    /// The second pass puts each category at position i, by inserting it if missing or moving it if
    /// elsewhere. Example: categories [A,B,C] with choices [C,X,A] become [C,A], then [A,C] after
    /// moving A to 0, then [A,B,C] after inserting B at 1. Membership uses MenuCategoryConfig's
    /// equality through Contains and IndexOf.
    /// </summary>
    private void SyncMenuCategoryChoices()
    {
        for (int i = MenuCategoryChoices.Count - 1; i >= 0; i--)
        {
            var category = MenuCategoryChoices[i];
            if (!MenuCategories.Contains(category))
                MenuCategoryChoices.RemoveAt(i);
        }

        for (int i = 0; i < MenuCategories.Count; i++)
        {
            var category = MenuCategories[i];
            var currentIndex = MenuCategoryChoices.IndexOf(category);
            if (currentIndex < 0)
            {
                // After positions 0..i-1 are aligned, inserting at i places the category directly
                // in its target slot.
                MenuCategoryChoices.Insert(Math.Min(i, MenuCategoryChoices.Count), category);
            }
            else if (currentIndex != i)
            {
                MenuCategoryChoices.Move(currentIndex, i);
            }
        }
    }

    private void RefreshPrinterTargets()
    {
        PrinterTargets.Clear();
        // This entry is always first, ahead of any printer names.
        PrinterTargets.Add("NO IMPRIMIR");

        // 카테고리별 프린터 설정에는 실제로 등록된 프린터 이름만 표시합니다.
        foreach (var printer in Printers)
        {
            // Blank names are skipped, and a name shared by several printers appears once, at the
            // place of its first occurrence.
            if (!string.IsNullOrWhiteSpace(printer.LocationName) && !PrinterTargets.Contains(printer.LocationName))
                PrinterTargets.Add(printer.LocationName);
        }
    }

    private void SaveReceipt_Click(object sender, RoutedEventArgs e)
    {
        // All text fields are trimmed before saving, so surrounding spaces never reach the stored
        // receipt settings.
        RestaurantPOS.Services.DatabaseService.SaveReceiptSettings(new ReceiptSettings
        {
            BusinessName = ReceiptBusinessBox.Text.Trim(),
            Address = ReceiptAddressBox.Text.Trim(),
            Phone = ReceiptPhoneBox.Text.Trim(),
            TaxId = ReceiptTaxIdBox.Text.Trim(),
            FooterText = ReceiptFooterBox.Text.Trim(),
            FacturaInfo = ReceiptFacturaInfoBox.Text.Trim()
        });
        // Each key pairs with its slider and must match the key LoadReceipt reads. Values are
        // written with the invariant culture so GetSettingDouble can parse them back.
        foreach (var (key, slider) in new[]
        {
            ("ReceiptBusinessFont", ReceiptBusinessFontSlider), ("ReceiptAddressFont", ReceiptAddressFontSlider),
            ("ReceiptPhoneFont", ReceiptPhoneFontSlider), ("ReceiptTaxFont", ReceiptTaxFontSlider),
            ("ReceiptSaleInfoFont", ReceiptSaleInfoFontSlider), ("ReceiptItemFont", ReceiptItemFontSlider),
            ("ReceiptTotalFont", ReceiptTotalFontSlider), ("ReceiptFooterFont", ReceiptFooterFontSlider)
        })
            RestaurantPOS.Services.DatabaseService.SetSetting(key, slider.Value.ToString(CultureInfo.InvariantCulture));
        // A null IsChecked counts as unchecked and is stored as "0", matching the "1" test on
        // load.
        RestaurantPOS.Services.DatabaseService.SetSetting("ReceiptShowIva", ReceiptShowIvaCheck.IsChecked == true ? "1" : "0");
        RestaurantPOS.Services.DatabaseService.SetSetting("ReceiptShowUnitPrice", ReceiptShowUnitPriceCheck.IsChecked == true ? "1" : "0");
        MessageBox.Show("영수증 설정이 저장되었습니다.", "저장");
    }
}
