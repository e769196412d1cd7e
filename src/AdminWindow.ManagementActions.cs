/*
 * Handles printer mappings and stored sales in the admin window. Printer grid edits are committed,
 * checked for blank and duplicate location names, warned about when locations share a Windows
 * printer, then saved, and any row can send a test page. For sales, a day's rows are loaded into
 * SaleManagementRows. Selecting one caches it and its items in _selectedSaleManagementRow and
 * _selectedSaleManagementItems, renders a receipt preview, and shows the action panel whose
 * reprint, delete and invoice buttons read that cache. Reloading the day resets the cache and
 * hides the panel, so actions only apply to a sale picked after the latest load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS;

public partial class AdminWindow
{
    private void SavePrinters_Click(object sender, RoutedEventArgs e)
    {
        // Pending cell and row edits are committed first so values still being typed in the grid
        // reach Printers before validation.
        PrinterGrid.CommitEdit(DataGridEditingUnit.Cell, true);
        PrinterGrid.CommitEdit(DataGridEditingUnit.Row, true);

        if (Printers.Any(x => string.IsNullOrWhiteSpace(x.LocationName)))
        {
            MessageBox.Show("모든 프린터의 위치/이름을 입력하세요.", "프린터");
            return;
        }

        // Location names must be unique after trimming and ignoring case, so "Kitchen" and "
        // kitchen " conflict and the save is blocked.
        var duplicateLocation = Printers
            .GroupBy(x => x.LocationName.Trim(), StringComparer.OrdinalIgnoreCase)
            .Any(g => g.Count() > 1);

        if (duplicateLocation)
        {
            MessageBox.Show("위치/이름은 중복될 수 없습니다.", "프린터");
            return;
        }

        // A Windows printer shared by several locations only triggers a warning. Blank names are
        // skipped, names are compared without trimming, and only the first duplicate group is
        // named in the prompt.
        var duplicatePrinter = Printers
            .Where(x => !string.IsNullOrWhiteSpace(x.WindowsPrinterName))
            .GroupBy(x => x.WindowsPrinterName, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(g => g.Count() > 1);

        if (duplicatePrinter != null)
        {
            var result = MessageBox.Show(
                "같은 Windows 프린터가 여러 위치에 연결되어 있습니다.\n"
                + duplicatePrinter.Key + "\n"
                + "계속 저장할까요?",
                "프린터",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }
        }

        try
        {
            // An exception from saving or from rebuilding the printer targets is reported instead
            // of propagating. The targets are rebuilt only after a successful save.
            DatabaseService.SavePrinterConfigs(Printers);
            RefreshPrinterTargets();
            MessageBox.Show("프린터 연결 정보가 저장되었습니다.", "저장");
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "프린터 설정 저장 중 오류가 발생했습니다.\n기존 설정은 유지됩니다.\n\n" + ex.Message,
                "프린터 저장 오류",
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
        }
    }

    private void TestPrinter_Click(object sender, RoutedEventArgs e)
    {
        // The button sits inside a printer row, so its DataContext is that row's PrinterConfig. A
        // row without a chosen Windows printer is rejected.
        if (sender is not Button button || button.DataContext is not PrinterConfig printer || string.IsNullOrWhiteSpace(printer.WindowsPrinterName))
        {
            MessageBox.Show("먼저 Windows 프린터를 선택하세요.", "테스트인쇄");
            return;
        }

        try
        {
            using LocalPrintServer server = new();
            using PrintQueue queue = server.GetPrintQueue(printer.WindowsPrinterName);

            PrintDialog dialog = new();
            dialog.PrintQueue = queue;
            TextBlock block = new() { Text = $"Restaurant POS\n프린터 테스트\n위치: {printer.LocationName}\n{DateTime.Now:yyyy-MM-dd HH:mm:ss}", FontSize = 18, Margin = new Thickness(30) };
            dialog.PrintVisual(block, "Restaurant POS - " + printer.LocationName);
            MessageBox.Show("테스트 인쇄를 전송했습니다.", "테스트인쇄");
        }
        catch (Exception ex)
        {
            MessageBox.Show("테스트 인쇄 실패:\n" + ex.Message, "테스트인쇄", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void RefreshSaleManagement_Click(object sender, RoutedEventArgs e)
    {
        RefreshSaleManagement();
    }

    private void SaleManagementToday_Click(object sender, RoutedEventArgs e)
    {
        SaleManagementDatePicker.SelectedDate = DateTime.Today;
        RefreshSaleManagement();
    }

    private void SaleManagementDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        // The picker can raise this before the window has loaded, when the grid and total text may
        // not be ready.
        if (!IsLoaded)
        {
            return;
        }

        RefreshSaleManagement();
    }

    private void RefreshSaleManagement()
    {
        // No picked date means today. The daily total excludes soft-deleted sales, which still
        // appear in the grid.
        DateTime date = SaleManagementDatePicker.SelectedDate ?? DateTime.Today;
        SaleManagementRows.Clear();

        foreach (SaleManagementRow row in DatabaseService.GetSaleManagementRows(date))
        {
            SaleManagementRows.Add(row);
        }

        decimal dailyTotal = SaleManagementRows
            .Where(row => !row.IsDeleted)
            .Sum(row => row.TotalPaid);

        SaleManagementDailyTotalText.Text = $"${dailyTotal:N2}";

        // Reloading discards the cached selection and hides the action panel, so no button acts on
        // a row from the previous list.
        _selectedSaleManagementRow = null;
        _selectedSaleManagementItems = new List<SaleManagementItem>();
        SaleManagementActionPanel.Visibility = Visibility.Collapsed;
        SaleReceiptViewer.Document = BuildEmptySaleReceipt();
    }

    private void SaleManagementGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _selectedSaleManagementRow = SaleManagementGrid.SelectedItem as SaleManagementRow;

        if (_selectedSaleManagementRow == null)
        {
            SaleManagementActionPanel.Visibility = Visibility.Collapsed;
            SaleReceiptViewer.Document = BuildEmptySaleReceipt();
            return;
        }

        // Items are loaded once per selection and kept for reprinting. A deleted sale can still be
        // viewed and reprinted, but its delete button is disabled and relabelled.
        _selectedSaleManagementItems = DatabaseService.GetSaleManagementItems(_selectedSaleManagementRow.Id);
        SaleReceiptViewer.Document = BuildSaleReceipt(_selectedSaleManagementRow, _selectedSaleManagementItems);
        SaleManagementActionPanel.Visibility = Visibility.Visible;
        DeleteSaleButton.IsEnabled = !_selectedSaleManagementRow.IsDeleted;
        DeleteSaleButton.Content = _selectedSaleManagementRow.IsDeleted ? "삭제됨" : "🗑 삭제";
    }

    private FlowDocument BuildEmptySaleReceipt()
    {
        FlowDocument document = new()
        {
            PagePadding = new Thickness(18),
            FontFamily = new FontFamily("Consolas")
        };

        Paragraph paragraph = new(new Run("왼쪽에서 판매 내역을 선택하세요."))
        {
            TextAlignment = TextAlignment.Center,
            Foreground = Brushes.Gray,
            FontSize = 16,
            Margin = new Thickness(0, 120, 0, 0)
        };

        document.Blocks.Add(paragraph);
        return document;
    }

    private FlowDocument BuildSaleReceipt(
        SaleManagementRow sale,
        IEnumerable<SaleManagementItem> items)
    {
        ReceiptSettings settings = DatabaseService.LoadReceiptSettings();
        // BaseAmount includes tax, so the tax is backed out of it: at 16%, a base of 116 gives a
        // subtotal of 100 and IVA of 16. A rate of 0 or below keeps the subtotal equal to the base
        // and IVA at 0.
        decimal ivaRate = (decimal)DatabaseService.GetIvaPercent() / 100m;
        decimal subtotal = ivaRate > 0m ? sale.BaseAmount / (1m + ivaRate) : sale.BaseAmount;
        decimal iva = sale.BaseAmount - subtotal;

        // Both flags are stored as text, and a missing setting defaults to "1", so the tax line
        // and unit prices appear unless the setting holds another value.
        bool showIva = DatabaseService.GetSetting("ReceiptShowIva", "1") == "1";
        bool showUnitPrice = DatabaseService.GetSetting("ReceiptShowUnitPrice", "1") == "1";

        FlowDocument doc = new()
        {
            PagePadding = new Thickness(8),
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            FontSize = 11,
 
            // 80mm 영수증 폭을 참고한 컬럼 폭
            ColumnWidth = 286
        };
        
        // A soft-deleted sale gets a red cancellation banner above the usual header, with its
        // deletion time when known.
        if (sale.IsDeleted)
        {
            AddCenter("VENTA CANCELADA", 22, true, Brushes.Red);
            AddCenter("판매 취소", 14, true, Brushes.Red);
            if (sale.DeletedAt.HasValue)
            {
                AddCenter($"{sale.DeletedAt:yyyy-MM-dd HH:mm:ss}", 10, false, Brushes.DarkRed);
            }
            AddSeparator();
        }

        if (!string.IsNullOrWhiteSpace(settings.BusinessName))
        {
            AddCenter(settings.BusinessName, 17, true);
        }

        if (!string.IsNullOrWhiteSpace(settings.Address))
        {
            AddCenter(settings.Address, 10, false);
        }

        if (!string.IsNullOrWhiteSpace(settings.Phone))
        {
            AddCenter("Tel: " + settings.Phone, 10);
        }

        if (!string.IsNullOrWhiteSpace(settings.TaxId))
        {
            AddCenter("RFC: " + settings.TaxId, 10);
        }

        AddSeparator();

        AddLeft($"Fecha: {sale.CreatedAt:yyyy-MM-dd HH:mm:ss}");
        // The sale Id is zero-padded to eight digits, so 42 prints as 00000042.
        AddLeft($"Venta: {sale.Id:00000000}");
        AddLeft("Mesa: " + sale.TableNumber);

        AddSeparator();

        Table table = new()
        {
            CellSpacing = 0
        };

        // The two columns total 280, which fits inside the 286 document column width.
        table.Columns.Add(new TableColumn { Width = new System.Windows.GridLength(190) });
        table.Columns.Add(new TableColumn { Width = new System.Windows.GridLength(90) });

        TableRowGroup group = new();
        table.RowGroups.Add(group);

        foreach (SaleManagementItem item in items)
        {
            TableRow row = new();

            Paragraph left = new(new Run(
                showUnitPrice
                    ? $"{item.ProductName}  x{item.Quantity}  @ ${item.UnitPrice:N2}"
                    : $"{item.ProductName}  x{item.Quantity}"
            ))
            {
                TextAlignment = TextAlignment.Left,
                Margin = new Thickness(0, 1, 4, 1)
            };

            Paragraph right = new(new Run($"${item.LineTotal:N2}"))
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(4, 1, 0, 1)
            };

            row.Cells.Add(new TableCell(left));
            row.Cells.Add(new TableCell(right));

            group.Rows.Add(row);
        }

        doc.Blocks.Add(table);

        AddSeparator();

        AddRight($"SUBTOTAL: ${subtotal:N2}");

        if (showIva)
        {
            AddRight($"IVA {DatabaseService.GetIvaPercent():N2}%: ${iva:N2}");
        }

        AddRight($"TOTAL: ${sale.BaseAmount:N2}", true);

        // The tip is printed after TOTAL and is not added to it. It only appears when above zero.
        if (sale.TipAmount > 0)
        {
            AddRight($"PROPINA: ${sale.TipAmount:N2}");
        }

        if (!string.IsNullOrWhiteSpace(settings.FooterText))
        {
            AddSeparator();
            AddCenter(settings.FooterText, 11);
        }

        // The helpers below are local functions that append paragraphs to doc. They can be called
        // above their declarations.
        return doc;

        // -----------------------------------------------------------------
        // local helpers
        // -----------------------------------------------------------------

        void AddLeft(string?  text, bool bold = false)
        {
            Paragraph p = new(new Run(text))
            {
                TextAlignment = TextAlignment.Left
            };

            if (bold)
            {
                p.FontWeight = FontWeights.Bold;
            }

            doc.Blocks.Add(p);
        }

        void AddCenter(
            string? text,
            double size = 11,
            bool bold = false,
            Brush? brush = null)
        {
            Paragraph p = new(new Run(text))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = size
            };

            if (bold)
            {
                p.FontWeight = FontWeights.Bold;
            }

            if (brush != null)
            {
                p.Foreground = brush;
            }

            doc.Blocks.Add(p);
        }

        void AddRight(
            string? text,
            bool bold = false)
        {
            Paragraph p = new(new Run(text))
            {
                TextAlignment = TextAlignment.Right
            };

            if (bold)
            {
                p.FontWeight = FontWeights.Bold;
            }

            doc.Blocks.Add(p);
        }

        void AddSeparator()
        {
            AddLeft("-----------------------------");
        }
    }

    private void ReprintSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSaleManagementRow == null)
        {
            return;
        }

        // Reprints from the items cached at selection, without reloading them.
        ReceiptPrintService.TryPrintStoredSale(
            _selectedSaleManagementRow,
            _selectedSaleManagementItems
        );
    }

    private void DeleteSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSaleManagementRow == null || _selectedSaleManagementRow.IsDeleted)
        {
            return;
        }

        MessageBoxResult result = MessageBox.Show(
            $"판매번호 {_selectedSaleManagementRow.Id:00000000} 전체 판매를 삭제 표시하시겠습니까?\n\n"
            + "주문번호와 주문 메뉴 내역은 삭제되지 않고 DB에 그대로 보존됩니다.\n"
            + "매출 집계에서는 제외됩니다.",
            "판매 삭제",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning
        );

        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        // The deletion is marked with the admin id from settings, defaulting to "admin". When
        // SoftDeleteSale returns false, nothing is refreshed or shown.
        string adminId = DatabaseService.GetSetting("AdminId", "admin");

        if (DatabaseService.SoftDeleteSale(_selectedSaleManagementRow.Id, adminId))
        {
            // Both this list and the other sales view are refreshed so they reflect the change.
            // The refresh also clears the selection and hides the action panel.
            RefreshSaleManagement();
            RefreshSales();
            MessageBox.Show("판매가 삭제됨 상태로 변경되었습니다. 주문번호와 주문내역은 보존됩니다.", "판매 삭제");
        }
    }

    private void FacturaSale_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedSaleManagementRow == null)
        {
            return;
        }

        // Only shows an informational message; nothing is issued or stored.
        MessageBox.Show(
            "FACTURA 버튼은 CFDI 4.0 발행 연동 위치입니다.\n\n"
            + "SAT는 일반 POS용 공개 발행 API를 제공하지 않으므로, 실제 자동 발행은 SAT 공인 PAC의 API 연동이 필요합니다.\n"
            + "PAC가 결정되면 이 버튼에서 고객 RFC/이름/CP/Regimen/Uso CFDI를 입력하고 발행하도록 연결할 수 있습니다.",
            "FACTURA",
            MessageBoxButton.OK,
            MessageBoxImage.Information
        );
    }
}
