/*
 * Handles the admin window's general settings, database backup and restore, and the table layout
 * editor with its area tabs. Settings are validated in the handler and then written one key at a
 * time through DatabaseService.SetSetting. Combo boxes carry their stored values in
 * ComboBoxItem.Tag, which GetSelectedTag reads and SelectComboByTag sets back. The table editor
 * handlers share state: the Tables collection, the current area name, the selected table and the
 * clicked grid cell, where -1 means no cell is chosen. Table edits stay in memory until
 * SaveTables_Click writes them, while renaming or deleting an area writes the TableAreas setting
 * immediately.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS;

public partial class AdminWindow : Window
{
    // AdminWindow.xaml에서도 기본 설정 저장/백업 탭을 직접 처리한다.

    // 표준 표시모드: 일반관리의 표시모드/언어 설정은 공용 DB SETTING으로 저장한다.
    // =========================================================
    // 일반관리 탭: IVA, 버튼 가로/세로개수, 자동 오픈
    // AdminWindow.xaml 버튼/운영 탭에서 호출되는 기능
    // =========================================================
    private void SaveGeneral_Click(object sender, RoutedEventArgs e)
    {
        // ------------------------------------------------------------
        // 일반관리 저장부:
        // IVA와 화면 표시 옵션을 SETTING 테이블에 저장한다.
        // ------------------------------------------------------------
        if (!double.TryParse(IvaBox.Text.Trim().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double iva) || iva < 0 || iva > 100)
        {
            MessageBox.Show("IVA는 0~100 사이의 숫자로 입력하세요.", "일반관리", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Each range is checked right after its own parse, so the short-circuiting || stops at the
        // first bad box and the out values are used only once all four have passed.
        if (!int.TryParse(PosCategoryColumnsBox.Text, out int catCols) || catCols < 2 || catCols > 6 ||
            !int.TryParse(PosCategoryRowsBox.Text, out int catRows) || catRows < 1 || catRows > 5 ||
            !int.TryParse(PosMenuColumnsBox.Text, out int menuCols) || menuCols < 2 || menuCols > 6 ||
            !int.TryParse(PosMenuRowsBox.Text, out int menuRows) || menuRows < 4 || menuRows > 7)
        {
            MessageBox.Show("분류 열은 2~6, 분류 행은 1~5, 메뉴 열은 2~6, 메뉴 행은 4~7 사이의 숫자로 입력하세요.", "일반관리", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The IVA parse above accepts a comma as the decimal separator, so "10,5" becomes 10.5 and
        // is stored here in invariant form as "10.5".
        DatabaseService.SetSetting("IvaPercent", iva.ToString(CultureInfo.InvariantCulture));
        DatabaseService.SetSetting("AutoOpenCashDrawer", AutoCashDrawerCheck.IsChecked == true ? "1" : "0");

        DatabaseService.SetSetting("PosCategoryColumns", catCols.ToString(CultureInfo.InvariantCulture));
        DatabaseService.SetSetting("PosCategoryRows", catRows.ToString(CultureInfo.InvariantCulture));
        // The per-page count is derived rather than entered: 4 category columns by 3 rows stores
        // 12.
        DatabaseService.SetSetting("PosCategoriesPerPage", (catCols * catRows).ToString(CultureInfo.InvariantCulture));
        DatabaseService.SetSetting("PosMenuColumns", menuCols.ToString(CultureInfo.InvariantCulture));
        DatabaseService.SetSetting("PosMenuRows", menuRows.ToString(CultureInfo.InvariantCulture));

        // The two languages default in opposite directions: the user screen falls back to ES
        // unless the Korean radio is checked, while the admin screen falls back to KO unless the
        // Spanish radio is checked.
        string userLanguage = UserLanguageKoreanRadio.IsChecked == true ? "KO" : "ES";
        string adminLanguage = AdminLanguageSpanishRadio.IsChecked == true ? "ES" : "KO";
        DatabaseService.SetSetting("UserUiLanguage", userLanguage);
        DatabaseService.SetSetting("AdminUiLanguage", adminLanguage);

        // A combo with no usable selection saves its fallback tag rather than an empty value.
        DatabaseService.SetSetting("DisplayMode", GetSelectedTag(DisplayModeCombo, "NORMAL"));

        // 고객 화면 브랜딩 설정: 텍스트/이미지 방식과 이미지 경로를 함께 저장한다.
        DatabaseService.SetSetting("CustomerBrandType", GetSelectedTag(CustomerBrandTypeCombo, "TEXT"));
        DatabaseService.SetSetting("CustomerBusinessName", CustomerBusinessNameBox.Text.Trim());
        DatabaseService.SetSetting("CustomerMonitorIndex", GetSelectedTag(CustomerMonitorCombo, "0"));
        // The logo path comes from the text box that SelectCustomerLogo_Click fills, so a newly
        // chosen logo is persisted only when this save runs.
        DatabaseService.SetSetting("CustomerLogoPath", CustomerLogoPathText.Text.Trim());

        // Blank ID or password boxes leave the stored values untouched, and the password is
        // written only in hashed form.
        if (!string.IsNullOrWhiteSpace(AdminIdBox.Text))
            DatabaseService.SetSetting("AdminId", AdminIdBox.Text.Trim());

        if (!string.IsNullOrWhiteSpace(AdminPasswordBox.Password))
            DatabaseService.SetSetting("AdminPassword", DatabaseService.HashPassword(AdminPasswordBox.Password));

        MessageBox.Show("일반 설정이 저장되었습니다.", "저장", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Any value other than KO, including null or empty, checks the Spanish radio; the comparison
    /// ignores case, so "ko" counts as Korean.
    /// </summary>
    private static void SetLanguageRadios(string language, RadioButton spanish, RadioButton korean)
    {
        bool isKorean = string.Equals(language, "KO", StringComparison.OrdinalIgnoreCase);
        korean.IsChecked = isKorean;
        spanish.IsChecked = !isKorean;
    }

    /// <summary>
    /// Returns the selected item's Tag as text, or the fallback when nothing is selected, the item
    /// is not a ComboBoxItem, or its Tag is null.
    /// </summary>
    private static string GetSelectedTag(ComboBox combo, string fallback)
    {
        if (combo.SelectedItem is ComboBoxItem item && item.Tag != null)
            return item.Tag.ToString() ?? fallback;
        return fallback;
    }

    private static void SelectComboByTag(ComboBox combo, string tag)
    {
        // 저장된 설정값은 XAML 콤보박스의 Tag 값과 맞춘다.
        foreach (object item in combo.Items)
        {
            // Matching ignores case, so a stored "logo" still selects the item tagged LOGO.
            if (item is ComboBoxItem comboItem && string.Equals(comboItem.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
            {
                combo.SelectedItem = comboItem;
                return;
            }
        }
        // An unknown or missing tag selects the first item instead of leaving the combo empty, and
        // GetSelectedTag reads that item back on the next save.
        if (combo.Items.Count > 0) combo.SelectedIndex = 0;
    }

    private void SelectCustomerLogo_Click(object sender, RoutedEventArgs e)
    {
        // 고객 화면용 로고 이미지를 선택하고 브랜딩 방식을 이미지로 바꾼다.
        OpenFileDialog dialog = new OpenFileDialog
        {
            Title = "고객 화면 로고 이미지 선택",
            Filter = "이미지 파일 (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp"
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            // 고객 화면 이미지는 DB 폴더에 복사해 배포 후에도 경로가 깨지지 않게 한다.
            string folder = Path.Combine(DatabaseService.DatabaseDirectory, "CustomerDisplay");
            Directory.CreateDirectory(folder);

            // The extension is lowercased and the base name is fixed, so a picked Photo.PNG is
            // stored as customer-logo.png.
            string extension = Path.GetExtension(dialog.FileName).ToLowerInvariant();
            string targetPath = Path.Combine(folder, "customer-logo" + extension);

            // Copies with another extension are deleted so only one logo file remains. Swapping a
            // .png for a .jpg removes the old .png, while a file with the same extension is
            // replaced by the overwrite copy below.
            foreach (string oldFile in Directory.GetFiles(folder, "customer-logo.*"))
            {
                if (!string.Equals(oldFile, targetPath, StringComparison.OrdinalIgnoreCase))
                    File.Delete(oldFile);
            }

            File.Copy(dialog.FileName, targetPath, overwrite: true);
            // Only the text box and brand combo change here; nothing reaches the settings until
            // SaveGeneral_Click.
            CustomerLogoPathText.Text = targetPath;
            SelectComboByTag(CustomerBrandTypeCombo, "LOGO");
        }
        catch (Exception ex)
        {
            MessageBox.Show("로고 이미지를 저장하지 못했습니다.\n\n" + ex.Message, "고객 화면", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void TestCustomerDisplay_Click(object sender, RoutedEventArgs e)
    {
        // 저장하지 않은 값까지 바로 보이지 않도록, 안내 후 현재 DB 설정값으로 고객 화면을 띄운다.
        MessageBox.Show(
            "현재 저장된 듀얼모니터 설정으로 고객 화면을 5초 동안 표시합니다.\n변경한 내용이 있으면 먼저 [저장]을 눌러주세요.",
            "고객 화면 테스트",
            MessageBoxButton.OK,
            MessageBoxImage.Information);

        CustomerDisplayService.ShowTest();
    }

    // =========================================================
    // DB 백업 / 복원
    // AdminWindow.xaml 버튼/운영 탭에서 호출되는 기능
    // =========================================================
    private void BackupDb_Click(object sender, RoutedEventArgs e)
    {
        // ------------------------------------------------------------
        // 전체 SQLite 파일을 사용자가 지정한 위치로 복사한다.
        // ------------------------------------------------------------
        SaveFileDialog dialog = new SaveFileDialog
        {
            Filter = "SQLite Database (*.db)|*.db|All files (*.*)|*.*",
            FileName = $"restaurantpos_backup_{DateTime.Now:yyyyMMdd_HHmm}.db"
        };

        // The default file name embeds the current local time as year-month-day_hour-minute, so
        // backups made in different minutes get distinct names.
        if (dialog.ShowDialog(this) == true)
        {
            try
            {
                DatabaseService.BackupDatabase(dialog.FileName);
                MessageBox.Show("DB에 저장된 모든 정보의 전체 백업이 완료되었습니다.\n\n" + dialog.FileName, "DB 전체 내보내기", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("데이터베이스 내보내기에 실패했습니다.\n\n" + ex.Message, "DB 내보내기 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private void RestoreDb_Click(object sender, RoutedEventArgs e)
    {
        OpenFileDialog dialog = new OpenFileDialog
        {
            Filter = "SQLite Database (*.db)|*.db|All files (*.*)|*.*"
        };

        if (dialog.ShowDialog(this) != true) return;

        // The replacement is confirmed only after a file is chosen, so cancelling either dialog
        // leaves the database untouched.
        if (MessageBox.Show("현재 데이터베이스를 선택한 파일로 교체합니다. 계속하시겠습니까?", "DB 불러오기", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        try
        {
            DatabaseService.RestoreDatabase(dialog.FileName);
            // LoadAll runs only after RestoreDatabase returns normally, so the window reloads from
            // the restored file; an exception skips it and the current display stays.
            LoadAll();
            MessageBox.Show("전체 데이터베이스를 복원했습니다.\n관리자 창을 닫으면 POS 화면에도 복원된 설정과 데이터가 다시 적용됩니다.", "DB 전체 불러오기", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("데이터베이스 불러오기에 실패했습니다. 기존 DB는 보존됩니다.\n\n" + ex.Message, "DB 불러오기 오류", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // =========================================================
    // 테이블 관리 탭: 구역 탭 / 사각형·둥근형 배치
    // AdminWindow.xaml의 사각형·둥근 테이블 노드와 바둑판 영역을 함께 제어한다.
    // =========================================================
    private void LoadTableAreas()
    {
        // Areas come from the pipe-separated TableAreas setting, with empty pieces and surrounding
        // spaces dropped; a missing setting yields the single default area.
        List<string> areas = DatabaseService.GetSetting("TableAreas", "1층")
            .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();

        // Area names used by loaded tables but absent from the setting are appended, ignoring
        // case, so each such table gets a tab. For example, setting "A|B" with a table in "C"
        // gives tabs A, B, C. This merged list is not written back here.
        foreach (string area in Tables.Select(x => x.AreaName).Where(x => !string.IsNullOrWhiteSpace(x)))
            if (!areas.Contains(area, StringComparer.OrdinalIgnoreCase)) areas.Add(area);

        // Covers a setting that holds only separators or spaces, which would otherwise leave
        // areas[0] out of range.
        if (areas.Count == 0) areas.Add("1층");
        _currentTableArea = areas[0];

        TableAreaTabs.Items.Clear();
        foreach (string area in areas)
        {
            TableAreaTabs.Items.Add(new TabItem
            {
                Header = "📍 " + area,
                Tag = area
            });
        }

        // The items were just cleared, so selecting index 0 changes the selection and raises
        // TableAreaTabs_SelectionChanged, which resets the editor state and redraws.
        TableAreaTabs.SelectedIndex = 0;
    }

    private List<string> GetTableAreas()
    {
        // Area names are read from the tab Tags, not the emoji Headers, and this list is what gets
        // saved as TableAreas.
        return TableAreaTabs.Items.OfType<TabItem>()
            .Select(x => x.Tag?.ToString() ?? "")
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();
    }

    private void AddTableArea_Click(object sender, RoutedEventArgs e)
    {
        string? name = PromptForAreaName();
        // A cancelled dialog returns null and also ends here.
        if (string.IsNullOrWhiteSpace(name)) return;

        if (GetTableAreas().Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            MessageBox.Show("같은 이름의 탭이 이미 있습니다.", "테이블관리");
            return;
        }

        TabItem item = new TabItem { Header = "📍 " + name, Tag = name };
        // The new tab exists only in the tab control until a later save writes TableAreas;
        // selecting it switches the editor to the empty area.
        TableAreaTabs.Items.Add(item);
        TableAreaTabs.SelectedItem = item;
    }

    private void RenameTableArea_Click(object sender, RoutedEventArgs e)
    {
        if (TableAreaTabs.SelectedItem is not TabItem selected) return;

        string oldName = selected.Tag?.ToString() ?? "";
        string? newName = PromptForAreaName(oldName);
        // A case-only rename counts as unchanged and returns, because every area-name comparison
        // here ignores case.
        if (string.IsNullOrWhiteSpace(newName) || string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase)) return;

        if (GetTableAreas().Any(x => string.Equals(x, newName, StringComparison.OrdinalIgnoreCase)))
        {
            MessageBox.Show("같은 이름의 탭이 이미 있습니다.", "테이블관리");
            return;
        }

        // Tables move to the new name in memory only, and their rows change when SaveTables_Click
        // runs. The TableAreas setting, however, is written a few lines below.
        foreach (RestaurantPOS.Models.TableConfig table in Tables.Where(x => string.Equals(x.AreaName, oldName, StringComparison.OrdinalIgnoreCase)))
            table.AreaName = newName;

        selected.Tag = newName;
        selected.Header = "📍 " + newName;
        // Set directly because changing the Tag and Header does not change the selection, so
        // SelectionChanged does not run.
        _currentTableArea = newName;

        DatabaseService.SetSetting("TableAreas", string.Join("|", GetTableAreas()));
        DrawTables();
    }

    private void DeleteTableArea_Click(object sender, RoutedEventArgs e)
    {
        if (TableAreaTabs.SelectedItem is not TabItem selected) return;

        // Keeps at least one tab so the editor still has an area to place tables in.
        if (TableAreaTabs.Items.Count <= 1)
        {
            MessageBox.Show("최소 한 개의 테이블 탭은 있어야 합니다.", "테이블관리");
            return;
        }

        string areaName = selected.Tag?.ToString() ?? "";
        int count = Tables.Count(x => string.Equals(x.AreaName, areaName, StringComparison.OrdinalIgnoreCase));
        string message = count > 0
            ? $"'{areaName}' 탭과 이 탭에 있는 테이블 {count}개를 모두 삭제하시겠습니까?"
            : $"'{areaName}' 탭을 삭제하시겠습니까?";
        if (MessageBox.Show(message, "탭 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        // ToList takes a snapshot of the matches, so removing from Tables does not alter the
        // sequence being enumerated.
        foreach (RestaurantPOS.Models.TableConfig table in Tables.Where(x => string.Equals(x.AreaName, areaName, StringComparison.OrdinalIgnoreCase)).ToList())
            Tables.Remove(table);

        int index = TableAreaTabs.SelectedIndex;
        TableAreaTabs.Items.Remove(selected);
        // Selects the tab to the left of the removed one, or the first tab when the removed one
        // was first. Removing index 2 selects 1, and removing index 0 selects 0.
        TableAreaTabs.SelectedIndex = Math.Clamp(index - 1, 0, TableAreaTabs.Items.Count - 1);

        // The area list is saved now, but the removed tables disappear from the database only when
        // SaveTables_Click runs.
        DatabaseService.SetSetting("TableAreas", string.Join("|", GetTableAreas()));
        _selectedTable = null;
        ClearTableEditor();
        DrawTables();
    }

    private string? PromptForAreaName(string? initialName = null)
    {
        Window dialog = new Window
        {
            Title = string.IsNullOrWhiteSpace(initialName) ? "테이블 구역 추가" : "탭 이름 수정",
            Owner = this,
            Width = 390,
            Height = 210,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ResizeMode = ResizeMode.NoResize,
            Background = Brushes.White
        };

        Grid grid = new Grid { Margin = new Thickness(22) };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Rows 1 and 3 are fixed spacers of 12 and 18 units between the title, the text box in row
        // 2 and the buttons in row 4.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        TextBlock title = new TextBlock
        {
            Text = LocalizationService.AdminText("층 또는 구역 이름"),
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.DarkSlateBlue
        };
        grid.Children.Add(title);

        TextBox box = new TextBox
        {
            Text = string.IsNullOrWhiteSpace(initialName) ? $"구역 {TableAreaTabs.Items.Count + 1}" : initialName,
            Height = 38,
            FontSize = 16,
            Padding = new Thickness(8)
        };
        Grid.SetRow(box, 2);
        grid.Children.Add(box);

        StackPanel buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };
        Button cancel = new Button { Content = LocalizationService.AdminText("취소"), Width = 88, Height = 36, Margin = new Thickness(4) };
        Button ok = new Button { Content = LocalizationService.AdminText("확인"), Width = 88, Height = 36, Margin = new Thickness(4), Background = Brushes.RoyalBlue, Foreground = Brushes.White };
        buttons.Children.Add(cancel);
        buttons.Children.Add(ok);
        Grid.SetRow(buttons, 4);
        grid.Children.Add(buttons);

        string? result = null;
        cancel.Click += (_, _) => dialog.DialogResult = false;
        ok.Click += (_, _) =>
        {
            result = box.Text.Trim();
            // A blank name leaves DialogResult unset, so the dialog stays open for another try.
            if (string.IsNullOrWhiteSpace(result))
            {
                MessageBox.Show("구역 이름을 입력하세요.", "테이블관리");
                return;
            }
            dialog.DialogResult = true;
        };

        dialog.Content = grid;
        // The typed name is returned only when OK closed the dialog; Cancel or the title-bar close
        // gives null.
        return dialog.ShowDialog() == true ? result : null;
    }

    private void TableAreaTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Returns when the tab control or its selection is null.
        if (TableAreaTabs?.SelectedItem is not TabItem item) return;
        // Clears the table and cell selection so a choice made in another area is not carried
        // over.
        _currentTableArea = item.Tag?.ToString() ?? "1층";
        _selectedTable = null;
        _selectedGridX = -1;
        _selectedGridY = -1;
        ClearTableEditor();
        DrawTables();
    }

    private void TableCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // 기존 테이블 블록을 클릭하면 선택 처리가 우선이므로 캔버스 클릭만 처리한다.
        if (e.OriginalSource is Border) return;

        // The position is in the canvas's scaled preview space, not in design coordinates.
        System.Windows.Point pos = e.GetPosition(TableCanvas);

        // 실제 화면 크기가 900×650 설계 해상도보다 작아지면 Viewbox가 축소해서 보여준다.
        // 이때 마우스 좌표도 같은 배율과 여백 기준으로 역계산해야 테이블 저장 좌표가 왜곡되지 않는다.
        var (scale, offsetX, offsetY) = GetTablePreviewTransform();
        // For example, with a scale of 0.5 and offsets of 10 and 20, a click at (310, 220) maps to
        // design point (600, 400).
        double designX = (pos.X - offsetX) / scale;
        double designY = (pos.Y - offsetY) / scale;

        // Clicks in the margins outside the design area are ignored.
        if (designX < 0 || designY < 0 || designX > TableDesignWidth || designY > TableDesignHeight)
            return;

        // The point is floored to the top-left corner of its grid cell and clamped, so a click
        // exactly on the right or bottom edge still picks the last full cell. With a cell size of
        // 50, designX 235 gives 200.
        _selectedGridX = Math.Clamp(Math.Floor(designX / TableGridSize) * TableGridSize, 0, TableDesignWidth - TableGridSize);
        _selectedGridY = Math.Clamp(Math.Floor(designY / TableGridSize) * TableGridSize, 0, TableDesignHeight - TableGridSize);
        // Choosing an empty cell deselects any table, so the next AddTable_Click places a new
        // table at this cell.
        _selectedTable = null;
        ClearTableEditor();
        DrawTables();
    }

    private void AddTable_Click(object sender, RoutedEventArgs e)
    {
        // -1 marks that no cell is chosen; both values are reset after each add, so every new
        // table needs a fresh click.
        if (_selectedGridX < 0 || _selectedGridY < 0)
        {
            MessageBox.Show("먼저 바둑판에서 테이블을 놓을 칸을 클릭하세요.", "테이블관리", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Starts at the count plus one and steps past names already in use. With MESA 1 and MESA 3
        // present it tries 3, finds it taken and uses MESA 4.
        int nextNumber = Tables.Count == 0 ? 1 : Tables.Count + 1;
        while (Tables.Any(x => x.TableNumber == $"MESA {nextNumber}"))
            nextNumber++;
        // The shape comes from the combo Tag and defaults to RECTANGLE; any tag other than exactly
        // CIRCLE gets the 150-wide size.
        string shapeType = (TableShapeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "RECTANGLE";
        bool isCircle = shapeType == "CIRCLE";

        RestaurantPOS.Models.TableConfig table = new RestaurantPOS.Models.TableConfig
        {
            TableNumber = $"MESA {nextNumber}",
            X = _selectedGridX,
            Y = _selectedGridY,
            Width = isCircle ? 100 : 150,
            Height = isCircle ? 100 : 100,
            ShapeType = shapeType,
            AreaName = _currentTableArea
        };

        Tables.Add(table);
        _selectedGridX = -1;
        _selectedGridY = -1;
        SelectTable(table);
    }

    private void DeleteTable_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedTable == null) return;

        // The removal is in memory only, and the row changes when the layout is saved.
        Tables.Remove(_selectedTable);
        _selectedTable = null;
        ClearTableEditor();
        DrawTables();
    }

    private void SaveTables_Click(object sender, RoutedEventArgs e)
    {
        foreach (RestaurantPOS.Models.TableConfig table in Tables)
        {
            // Positions are snapped to the grid on save, so dragged or typed coordinates end up on
            // cell boundaries.
            table.X = Snap(table.X);
            table.Y = Snap(table.Y);

            if (string.Equals(table.ShapeType, "CIRCLE", StringComparison.OrdinalIgnoreCase))
            {
                // Circles are made square using the larger side, so 150 by 100 becomes 150 by 150
                // and is not saved as an oval.
                double size = Math.Max(table.Width, table.Height);
                table.Width = size;
                table.Height = size;
            }
        }

        DatabaseService.SaveTableConfigs(Tables);

        // 새로 추가한 테이블은 저장 후 자동 생성된 ID를 상세 패널에 바로 표시한다.
        if (_selectedTable != null)
            TableIdBox.Text = _selectedTable.Id.ToString(CultureInfo.InvariantCulture);

        // The tab list and the design size are stored alongside the tables, so the saved layout
        // and its areas are written together.
        DatabaseService.SetSetting("TableAreas", string.Join("|", GetTableAreas()));
        DatabaseService.SetSetting("TableLayoutWidth", TableDesignWidth.ToString(CultureInfo.InvariantCulture));
        DatabaseService.SetSetting("TableLayoutHeight", TableDesignHeight.ToString(CultureInfo.InvariantCulture));
        DrawTables();
        MessageBox.Show("테이블 배치와 구역 탭이 저장되었습니다. 관리자 창을 닫으면 메인 화면에 적용됩니다.", "저장");
    }
}
