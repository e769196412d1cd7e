/*
 * Handles the admin window's events for sales reporting (printing, Excel export and full
 * deletion), database backup, mobile-order connection info, a per-sale detail viewer, POS user
 * upkeep, cash movements and reprinting failed print jobs. Most handlers read the date pickers or
 * a grid selection, call static service methods such as DatabaseService, and then reload the
 * affected grids so the screen matches what is stored. Printing and export call RefreshSales
 * first, so SalesRows, PaymentMethodSalesRows and ProductSalesRows match the pickers before they
 * are used. The _selectedPosUser field is shared by the grid selection handler, the New, Save and
 * Delete handlers and RefreshPosUserManagement, and it decides whether Save inserts or updates.
 */
using Microsoft.Win32;
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RestaurantPOS;

public partial class AdminWindow : Window
{
    private void PrintSales_Click(object sender, RoutedEventArgs e)
    {
        // Refresh first so the totals and per-method rows below reflect the current picker range.
        RefreshSales();
        // With no dates picked, from falls back to today and to falls back to from, so the report
        // covers a single day; unlike export, there is no check that to is not before from.
        DateTime from = SalesFromPicker.SelectedDate ?? DateTime.Today;
        DateTime to = SalesToPicker.SelectedDate ?? from;
        // Totals are summed from SalesRows, not from the per-payment rows; for example, rows with
        // Sales 100 and 50.25 print a total of 150.25.
        decimal totalSales = SalesRows.Sum(x => x.Sales);
        decimal totalTips = SalesRows.Sum(x => x.Tips);
        int totalTransactions = SalesRows.Sum(x => x.Transactions);

        // An infinite ColumnWidth keeps the paginated page in one column instead of FlowDocument's
        // default multi-column layout.
        var document = new FlowDocument
        {
            FontFamily = new("Segoe UI"),
            FontSize = 12,
            PagePadding = new(36),
            ColumnWidth = double.PositiveInfinity
        };
        document.Blocks.Add(new Paragraph(new Bold(new Run("RESTAURANT POS - 매출 보고서")))
        {
            FontSize = 22,
            TextAlignment = System.Windows.TextAlignment.Center
        });
        document.Blocks.Add(new Paragraph(new Run($"선택 기간: {from:yyyy-MM-dd} ~ {to:yyyy-MM-dd}")));
        document.Blocks.Add(new Paragraph(new Bold(new Run($"총매출: ${totalSales:N2}"))) { FontSize = 17 });
        document.Blocks.Add(new Paragraph(new Run($"총 프로피나: ${totalTips:N2}")));
        document.Blocks.Add(new Paragraph(new Run($"결제 건수: {totalTransactions:N0}")));
        document.Blocks.Add(new Paragraph(new Run("------------------------------------------------------------")));
        document.Blocks.Add(new Paragraph(new Bold(new Run("결제 종류별 매출"))) { FontSize = 15 });
        // Alignment specifiers pad the type to 12 characters, left-aligned, and right-align the
        // amounts in 10 and 8 characters; the monospaced Consolas font keeps the columns lined up.
        foreach (var row in PaymentMethodSalesRows)
            document.Blocks.Add(new Paragraph(new Run($"{row.PaymentType,-12}  매출 ${row.Sales,10:N2}   프로피나 ${row.Tips,8:N2}   {row.Transactions,4}건"))
            {
                FontFamily = new("Consolas"),
                Margin = new(0, 2, 0, 2)
            });
        document.Blocks.Add(new Paragraph(new Run("------------------------------------------------------------")));
        document.Blocks.Add(new Paragraph(new Run($"인쇄일시: {DateTime.Now:yyyy-MM-dd HH:mm:ss}")) { Foreground = Brushes.DimGray });

        // Nothing is printed if the dialog is cancelled; the job name carries both dates in
        // yyyyMMdd form.
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() == true)
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, $"매출보고서 {from:yyyyMMdd}-{to:yyyyMMdd}");
    }

    /// <summary>
    /// Deletion requires two confirmations: a modal password window, then a final Yes/No box.
    /// </summary>
    private void DeleteAllSales_Click(object sender, RoutedEventArgs e)
    {
        var passwordBox = new PasswordBox { Width = 240, Height = 34, FontSize = 16, Margin = new(0, 8, 0, 14) };
        var confirmWindow = new Window
        {
            Title = "전체 매출/지출 삭제 확인",
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 390,
            Background = Brushes.White
        };

        var panel = new StackPanel { Margin = new(24) };
        panel.Children.Add(new TextBlock
        {
            Text = "모든 매출 및 지출 데이터를 삭제합니다.",
            FontSize = 18, FontWeight = FontWeights.Bold, Foreground = Brushes.DarkRed,
            Margin = new(0, 0, 0, 8)
        });
        panel.Children.Add(new TextBlock
        {
            Text = "관리자 비밀번호를 입력한 후 삭제를 확인하세요.\n이 작업은 되돌릴 수 없습니다.",
            TextWrapping = TextWrapping.Wrap, FontSize = 14
        });
        panel.Children.Add(new TextBlock { Text = "관리자 비밀번호", FontWeight = FontWeights.SemiBold, Margin = new(0, 14, 0, 0) });
        panel.Children.Add(passwordBox);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        var cancel = new Button { Content = LocalizationService.AdminText("취소"), Width = 90, Height = 38, Margin = new(4) };
        var confirm = new Button { Content = "전체삭제", Width = 110, Height = 38, Margin = new(4), Background = Brushes.Firebrick, Foreground = Brushes.White, FontWeight = FontWeights.Bold };
        // Setting DialogResult on a window shown with ShowDialog closes it, and the value becomes
        // ShowDialog's return value.
        cancel.Click += (_, _) => confirmWindow.DialogResult = false;
        confirm.Click += (_, _) =>
        {
            // The stored admin password is read from settings, with a default used when the
            // setting is absent.
            string actual = DatabaseService.GetSetting("AdminPassword", "12345");
            // On a mismatch the window stays open and the box is cleared and refocused for another
            // try; only a successful check sets DialogResult to true.
            if (!DatabaseService.VerifyPassword(passwordBox.Password, actual, passwordBox.Password))
            {
                MessageBox.Show(confirmWindow, "관리자 비밀번호가 올바르지 않습니다.", "비밀번호 확인", MessageBoxButton.OK, MessageBoxImage.Warning);
                passwordBox.Clear();
                passwordBox.Focus();
                return;
            }
            confirmWindow.DialogResult = true;
        };
        buttons.Children.Add(cancel);
        buttons.Children.Add(confirm);
        panel.Children.Add(buttons);
        confirmWindow.Content = panel;
        // Focus is set on Loaded because the box cannot take focus before the window is shown.
        confirmWindow.Loaded += (_, _) => passwordBox.Focus();

        // Closing by the title bar leaves the result not true, which is treated the same as
        // Cancel.
        if (confirmWindow.ShowDialog() != true)
            return;

        if (MessageBox.Show("관리자 비밀번호가 확인되었습니다.\n\n매출, 판매상세, 지출 및 관련 영업 데이터를 모두 삭제하시겠습니까?\n메뉴/테이블/직원/설정은 유지됩니다.",
                "전체삭제 최종 확인", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        try
        {
            DatabaseService.DeleteAllSalesAndExpenses();
            // After deletion the range resets to 30 days (today minus 29 through today,
            // inclusive), and every dependent view is reloaded so none still shows deleted data.
            SalesFromPicker.SelectedDate = DateTime.Today.AddDays(-29);
            SalesToPicker.SelectedDate = DateTime.Today;
            RefreshSales();
            SaleManagementDatePicker.SelectedDate = DateTime.Today;
            RefreshSaleManagement();
            RefreshExpenses();
            RefreshProfit();
            MessageBox.Show("모든 매출 및 지출 데이터가 삭제되었습니다.\n메뉴, 테이블, 직원 및 설정은 유지되었습니다.",
                "전체삭제 완료", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception exception)
        {
            // An exception from the deletion or from any refresh lands here, so some views may
            // already have been refreshed.
            MessageBox.Show("전체삭제 중 오류가 발생했습니다.\n" + exception.Message,
                "전체삭제 오류", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExportSalesExcel_Click(object sender, RoutedEventArgs e)
    {
        // Date strips the time part, so the comparison and the file name use calendar days only.
        DateTime from = (SalesFromPicker.SelectedDate ?? DateTime.Today).Date;
        DateTime to = (SalesToPicker.SelectedDate ?? from).Date;
        if (to < from)
        {
            MessageBox.Show("종료일은 시작일보다 빠를 수 없습니다.", "Excel 내보내기");
            return;
        }

        // Refreshing after validation and before the dialog makes the exported collections match
        // the chosen range.
        RefreshSales();
        var dialog = new SaveFileDialog
        {
            Title = "매출 Excel 내보내기",
            Filter = "Excel 파일 (*.xlsx)|*.xlsx",
            FileName = $"GP-Pos_매출_{from:yyyyMMdd}-{to:yyyyMMdd}.xlsx"
        };
        if (dialog.ShowDialog() != true)
            return;

        try
        {
            // The exporter gets the same three collections shown on screen; errors such as a
            // locked or unwritable file are reported below.
            SalesExcelService.Export(
                dialog.FileName,
                from,
                to,
                SalesRows,
                PaymentMethodSalesRows,
                ProductSalesRows);

            MessageBox.Show(
                "선택 기간의 매출 정보를 Excel 파일로 저장했습니다.\n\n" + dialog.FileName,
                "Excel 내보내기");
        }
        catch (Exception exception)
        {
            MessageBox.Show(
                "Excel 파일을 저장하지 못했습니다.\n" + exception.Message,
                "Excel 내보내기");
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
    private void RefreshPrinters_Click(object sender, RoutedEventArgs e) => LoadInstalledPrinters();

    private void BackupNow_Click(object sender, RoutedEventArgs e)
    {
        // BackupNow returns an empty or whitespace path when there is nothing to back up, and the
        // message distinguishes that case.
        string path = AutoBackupService.BackupNow("MANUAL");
        MessageBox.Show(string.IsNullOrWhiteSpace(path) ? "백업할 DB가 없습니다." : "백업 완료\n" + path, "DB 백업");
    }

    private void MobileInfo_Click(object sender, RoutedEventArgs e)
    {
        // Called before the PINs are read below.
        DatabaseService.EnsureMobilePins();
        // The address is built from the server's current LAN IP and the fixed port 8787, the same
        // port named in the firewall note.
        string url = $"http://{MobileOrderServer.CurrentLanIp}:{8787}/";
        // Only active employees are listed, one per line.
        var pins = string.Join("\n", DatabaseService.LoadEmployees().Where(x => x.IsActive)
            .Select(x => $"{x.Name} · PIN {DatabaseService.GetMobilePin(x.Id)}"));
        // When the server is not running, its last start error is shown together with setup
        // instructions.
        string status = MobileOrderServer.IsRunning
            ? "서버 상태: 실행 중"
            : "서버 상태: 시작 실패\n" + MobileOrderServer.LastStartError +
              "\n\n먼저 SETUP_MOBILE_ACCESS.bat를 관리자 권한으로 실행한 후 POS를 다시 시작하세요.";
        MessageBox.Show(
            $"{status}\n\n직원 단말기 접속 주소\n{url}\n\n직원 PIN\n{pins}\n\n" +
            "POS PC와 직원 단말기를 같은 Wi-Fi에 연결한 뒤 Chrome/Safari에서 위 주소를 입력하세요.\n" +
            "Windows 방화벽 TCP 8787 인바운드 허용이 필요합니다.",
            "모바일 주문");
    }

    private void RefreshSellerSales_Click(object sender, RoutedEventArgs e)
    {
        RefreshSellerSales();
    }

    private void RefreshSellerSales()
    {
        // Returns early while the named controls are still null, so this method is safe to call
        // before the window finishes building them.
        if (SellerSalesDatePicker == null || SellerSalesGrid == null)
            return;

        DateTime selectedDate = SellerSalesDatePicker.SelectedDate ?? DateTime.Today;
        SellerSalesGrid.ItemsSource = DatabaseService.GetSaleManagementRows(selectedDate);
        // Clearing the selection and the detail panel keeps details from a previously loaded date
        // from staying visible.
        SellerSalesGrid.SelectedItem = null;
        ClearSellerSaleDetail();
    }

    private void SellerSalesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection, or an item that is not a SaleManagementRow, empties the detail
        // panel.
        if (SellerSalesGrid.SelectedItem is not SaleManagementRow selectedSale)
        {
            ClearSellerSaleDetail();
            return;
        }

        var details = DatabaseService.GetSaleManagementItems(selectedSale.Id);
        SellerDetailUserText.Text = string.IsNullOrWhiteSpace(selectedSale.PosUserName) ? "미기록" : selectedSale.PosUserName;
        // The id is zero-padded to eight digits; for example, 42 becomes 00000042.
        SellerDetailSaleIdText.Text = selectedSale.Id.ToString("00000000");
        SellerDetailDateText.Text = selectedSale.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss");
        SellerDetailTableText.Text = string.IsNullOrWhiteSpace(selectedSale.TableNumber) ? "-" : selectedSale.TableNumber;
        SellerDetailPaymentText.Text = GetSellerPaymentText(selectedSale);
        // BaseAmount is shown, with a deleted marker appended for sales flagged IsDeleted.
        SellerDetailAmountText.Text = $"${selectedSale.BaseAmount:N2}" +
            (selectedSale.IsDeleted ? " (삭제됨)" : string.Empty);
        SellerSaleItemsGrid.ItemsSource = details;
    }

    private void ClearSellerSaleDetail()
    {
        // Only the first detail control is checked before all of them are written.
        if (SellerDetailUserText == null)
            return;

        SellerDetailUserText.Text = "-";
        SellerDetailSaleIdText.Text = "-";
        SellerDetailDateText.Text = "-";
        SellerDetailTableText.Text = "-";
        SellerDetailPaymentText.Text = "-";
        SellerDetailAmountText.Text = "-";
        SellerSaleItemsGrid.ItemsSource = null;
    }

    /// <summary>
    /// Compares codes without regard to case: a card sale with CardType "debit" gets the debit
    /// label, a card sale with any other or null CardType gets the generic card label, unknown
    /// methods are shown as stored, and blank ones show "-".
    /// </summary>
    private static string GetSellerPaymentText(SaleManagementRow sale)
    {
        if (string.Equals(sale.PaymentMethod, "CASH", System.StringComparison.OrdinalIgnoreCase))
            return "현금";

        if (string.Equals(sale.PaymentMethod, "CARD", System.StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(sale.CardType, "CREDIT", System.StringComparison.OrdinalIgnoreCase))
                return "신용카드";
            if (string.Equals(sale.CardType, "DEBIT", System.StringComparison.OrdinalIgnoreCase))
                return "직불카드";
            return "카드";
        }

        return string.IsNullOrWhiteSpace(sale.PaymentMethod) ? "-" : sale.PaymentMethod;
    }

    /// <summary>
    /// Reloads the user list and reselects by id; the default selectId of 0 clears the form for a
    /// new entry, with Active checked.
    /// </summary>
    private void RefreshPosUserManagement(long selectId = 0)
    {
        if (PosUserGrid == null)
            return;

        var users = DatabaseService.LoadPosUsers(false);
        PosUserGrid.ItemsSource = users;
        // An id that is not found among the loaded users also leaves no selection and resets the
        // form.
        _selectedPosUser = selectId > 0 ? users.FirstOrDefault(x => x.Id == selectId) : null;
        // Setting SelectedItem raises PosUserGrid_SelectionChanged, which fills the same fields
        // when a user is selected.
        PosUserGrid.SelectedItem = _selectedPosUser;
        if (_selectedPosUser == null)
        {
            PosUserNameBox.Text = string.Empty;
            PosUserPinBox.Text = string.Empty;
            PosUserActiveCheck.IsChecked = true;
        }
        else
        {
            PosUserNameBox.Text = _selectedPosUser.Name;
            PosUserPinBox.Text = _selectedPosUser.Pin;
            PosUserActiveCheck.IsChecked = _selectedPosUser.IsActive;
        }
    }

    private void PosUserFeatureEnabledCheck_Changed(object sender, RoutedEventArgs e)
    {
        // The IsLoaded guard keeps the setting from being written when the checkbox changes before
        // the window has loaded.
        if (!IsLoaded)
            return;
        DatabaseService.SetSetting("PosUserFeatureEnabled",
            PosUserFeatureEnabledCheck.IsChecked == true ? "1" : "0");
    }

    private void PosUserGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection nulls _selectedPosUser but leaves the form text, so a following Save
        // inserts a new user from that text.
        _selectedPosUser = PosUserGrid.SelectedItem as PosUser;
        if (_selectedPosUser == null)
            return;
        PosUserNameBox.Text = _selectedPosUser.Name;
        PosUserPinBox.Text = _selectedPosUser.Pin;
        PosUserActiveCheck.IsChecked = _selectedPosUser.IsActive;
    }

    private void NewPosUser_Click(object sender, RoutedEventArgs e)
    {
        // With no selected user, Save sends Id 0; the PIN is pre-filled from
        // GenerateAvailablePosPin.
        _selectedPosUser = null;
        // This raises SelectionChanged with no item, which returns early and leaves the fields set
        // here alone.
        PosUserGrid.SelectedItem = null;
        PosUserNameBox.Text = string.Empty;
        PosUserPinBox.Text = DatabaseService.GenerateAvailablePosPin();
        PosUserActiveCheck.IsChecked = true;
        PosUserNameBox.Focus();
    }

    private void SavePosUser_Click(object sender, RoutedEventArgs e)
    {
        string name = PosUserNameBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            MessageBox.Show("사용자 이름을 입력하세요.", "POS 사용자");
            PosUserNameBox.Focus();
            return;
        }

        string pin = PosUserPinBox.Text.Trim();
        // A blank PIN is replaced with a generated one, which still passes through the check
        // below.
        if (string.IsNullOrWhiteSpace(pin))
            pin = DatabaseService.GenerateAvailablePosPin();

        // Requires exactly four characters; char.IsDigit accepts any Unicode decimal digit, so
        // full-width or Arabic-Indic digits also pass.
        if (pin.Length != 4 || !pin.All(char.IsDigit))
        {
            MessageBox.Show("PIN은 숫자 4자리로 입력하세요.", "POS 사용자");
            PosUserPinBox.Focus();
            return;
        }

        try
        {
            // Id 0 is sent when no user is selected, and the id SavePosUser returns is used to
            // reselect; the EmployeeId is carried over so an edit keeps an existing employee link.
            long id = DatabaseService.SavePosUser(new PosUser
            {
                Id = _selectedPosUser?.Id ?? 0,
                Name = name,
                Pin = pin,
                IsActive = PosUserActiveCheck.IsChecked == true,
                EmployeeId = _selectedPosUser?.EmployeeId
            });
            RefreshPosUserManagement(id);
            MessageBox.Show("POS 사용자 정보를 저장했습니다.", "POS 사용자");
        }
        catch (Exception exception)
        {
            MessageBox.Show("POS 사용자를 저장할 수 없습니다.\n" + exception.Message, "POS 사용자", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void DeletePosUser_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedPosUser == null)
        {
            MessageBox.Show("삭제할 POS 사용자를 선택하세요.", "POS 사용자");
            return;
        }
        // Users linked to an employee cannot be deleted here.
        if (_selectedPosUser.IsEmployeeLinked)
        {
            MessageBox.Show("직원과 연결된 POS 사용자는 직접 삭제할 수 없습니다.\n직원을 삭제하면 POS 사용자는 자동으로 비활성화됩니다.", "POS 사용자");
            return;
        }
        if (MessageBox.Show(_selectedPosUser.Name + " 사용자를 삭제하시겠습니까?", "POS 사용자", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // Unlike Save, the delete call is not wrapped in try/catch.
        DatabaseService.DeletePosUser(_selectedPosUser.Id);
        // With no argument the selection and form are cleared.
        RefreshPosUserManagement();
        MessageBox.Show("POS 사용자를 삭제했습니다.", "POS 사용자");
    }

    private void RefreshOps_Click(object sender, RoutedEventArgs e)
    {
        // Audit logs are limited to 300 entries, and both grids are reloaded together.
        AuditGrid.ItemsSource = DatabaseService.LoadAuditLogs(300);
        PrintFailureGrid.ItemsSource = DatabaseService.LoadPrintFailures();
    }

    private void SaveCashMovement_Click(object sender, RoutedEventArgs e)
    {
        // NumberStyles.Any with the current culture also accepts currency symbols, group
        // separators and parentheses; zero or negative amounts are rejected, so "0" fails.
        if (!decimal.TryParse(CashMoveAmount.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal amount) || amount <= 0)
        {
            MessageBox.Show("금액을 올바르게 입력하세요.", "현금 입출금");
            return;
        }
        // The type is the selected ComboBoxItem's content text, and it defaults to "OUT" when
        // nothing is selected or the item is not a ComboBoxItem.
        string type = (CashMoveType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "OUT";
        DatabaseService.AddCashMovement(type, amount, CashMoveDescription.Text, "ADMIN");
        CashMoveAmount.Clear();
        CashMoveDescription.Clear();
        // Reuses the refresh handler to reload the audit and print-failure grids.
        RefreshOps_Click(sender, e);
        MessageBox.Show("현금 입출금이 저장되었고 마감 예상현금에 반영됩니다.", "현금 입출금");
    }

    private void RetryPrintFailure_Click(object sender, RoutedEventArgs e)
    {
        if (PrintFailureGrid.SelectedItem is not PrintFailureRecord item)
        {
            MessageBox.Show("재출력할 항목을 선택하세요.", "프린터");
            return;
        }
        // The failure record is marked resolved only when the reprint returns true; on false this
        // handler shows nothing.
        if (PosPrintService.ReprintFailure(item))
        {
            DatabaseService.ResolvePrintFailure(item.Id);
            RefreshOps_Click(sender, e);
            MessageBox.Show("재출력이 완료되었습니다.", "프린터");
        }
    }
}
