using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// Fits the fixed design area into the canvas with one uniform scale and centres it. Before
        /// layout ActualWidth/Height are 0, so the design size is used and the scale is 1. With a
        /// 1000×600 design area on a 1500×600 canvas, scale = min(1.5, 1) = 1 and offsetX = (1500 −
        /// 1000) / 2 = 250.
        /// </summary>
        private (double scale, double offsetX, double offsetY) GetTablePreviewTransform()
        {
            var width = TableCanvas?.ActualWidth > 1 ? TableCanvas!.ActualWidth : TableDesignWidth;
            var height = TableCanvas?.ActualHeight > 1 ? TableCanvas!.ActualHeight : TableDesignHeight;
            var scale = Math.Min(width / TableDesignWidth, height / TableDesignHeight);
            // Keeps a NaN, infinite or zero scale out of every later division by scale.
            if (!double.IsFinite(scale) || scale <= 0) scale = 1;
            return (scale, Math.Max(0, (width - TableDesignWidth * scale) / 2), Math.Max(0, (height - TableDesignHeight * scale) / 2));
        }

        private void DrawTables()
        {
            if (TableCanvas == null) return;
            // All children are rebuilt on every redraw, so no earlier Border may be held across a
            // call to this method.
            TableCanvas.Children.Clear();
            var (scale, offsetX, offsetY) = GetTablePreviewTransform();
            // The grid is added first so the marker and tables are drawn on top of it.
            DrawTableGrid();
            if (_selectedGridX >= 0 && _selectedGridY >= 0)
            {
                var marker = new Rectangle
                {
                    Width = TableGridSize * scale,
                    Height = TableGridSize * scale,
                    Fill = new SolidColorBrush(Color.FromArgb(90, 59, 130, 246)),
                    Stroke = Brushes.RoyalBlue,
                    StrokeThickness = 2,
                    IsHitTestVisible = false
                };
                // _selectedGridX/Y are design-area units, not cell indexes, so they are scaled
                // like table positions.
                Canvas.SetLeft(marker, offsetX + _selectedGridX * scale);
                Canvas.SetTop(marker, offsetY + _selectedGridY * scale);
                TableCanvas.Children.Add(marker);
            }
            // Only tables of the current area are drawn; the area name is matched ignoring case.
            foreach (var table in Tables.Where(x => string.Equals(x.AreaName, _currentTableArea, StringComparison.OrdinalIgnoreCase)))
            {
                var circle = string.Equals(table.ShapeType, "CIRCLE", StringComparison.OrdinalIgnoreCase);
                var border = new Border
                {
                    Width = table.Width * scale,
                    Height = table.Height * scale,
                    Background = ReferenceEquals(table, _selectedTable) ? new SolidColorBrush(Color.FromRgb(37, 99, 235)) : new SolidColorBrush(Color.FromRgb(239, 246, 255)),
                    BorderBrush = ReferenceEquals(table, _selectedTable) ? Brushes.Navy : new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                    BorderThickness = new Thickness(ReferenceEquals(table, _selectedTable) ? 3 : 2),
                    CornerRadius = circle ? new CornerRadius(Math.Max(table.Width, table.Height) * scale) : new CornerRadius(Math.Max(4, 8 * scale)),
                    Tag = table,
                    Cursor = Cursors.SizeAll,
                    Child = new TextBlock
                    {
                        Text = circle ? "●\n" + table.TableNumber : "▭  " + table.TableNumber,
                        TextAlignment = TextAlignment.Center,
                        FontSize = Math.Max(10, 16 * scale),
                        FontWeight = FontWeights.Bold,
                        Foreground = ReferenceEquals(table, _selectedTable) ? Brushes.White : new SolidColorBrush(Color.FromRgb(30, 64, 175)),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                // Handlers are attached to each new Border because the previous ones were
                // discarded by Clear.
                border.MouseLeftButtonDown += TableBorder_MouseLeftButtonDown;
                border.MouseMove += TableBorder_MouseMove;
                border.MouseLeftButtonUp += TableBorder_MouseLeftButtonUp;
                Canvas.SetLeft(border, offsetX + table.X * scale);
                Canvas.SetTop(border, offsetY + table.Y * scale);
                TableCanvas.Children.Add(border);
            }
        }

        private void DrawTableGrid()
        {
            if (TableCanvas == null) return;
            var (scale, offsetX, offsetY) = GetTablePreviewTransform();
            var gridWidth = TableDesignWidth * scale;
            var gridHeight = TableDesignHeight * scale;

            // The loop uses <= so the far edge line is also drawn. Lines on multiples of 100
            // design units are heavier.
            for (double x = 0; x <= TableDesignWidth; x += TableGridSize)
            {
                var screenX = offsetX + x * scale;
                TableCanvas.Children.Add(new Line { X1 = screenX, X2 = screenX, Y1 = offsetY, Y2 = offsetY + gridHeight, Stroke = new SolidColorBrush(Color.FromRgb(148, 163, 184)), StrokeThickness = x % 100 == 0 ? 1.3 : 0.75, StrokeDashArray = new DoubleCollection { 3, 2 }, Opacity = .85, IsHitTestVisible = false });
            }
            for (double y = 0; y <= TableDesignHeight; y += TableGridSize)
            {
                var screenY = offsetY + y * scale;
                TableCanvas.Children.Add(new Line { X1 = offsetX, X2 = offsetX + gridWidth, Y1 = screenY, Y2 = screenY, Stroke = new SolidColorBrush(Color.FromRgb(148, 163, 184)), StrokeThickness = y % 100 == 0 ? 1.3 : 0.75, StrokeDashArray = new DoubleCollection { 3, 2 }, Opacity = .85, IsHitTestVisible = false });
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even: with a grid of 20, 30 snaps to 40 but 10 snaps to 0.
        /// </summary>
        private static double Snap(double value) => Math.Round(value / TableGridSize) * TableGridSize;

        private void TableCanvas_SizeChanged(object sender, SizeChangedEventArgs e) => DrawTables();

        private void TableBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border || border.Tag is not TableConfig table) return;
            SelectTable(table);
            border = TableCanvas.Children.OfType<Border>().First(x => ReferenceEquals(x.Tag, table)); // SelectTable drew the tables anew
            _dragBorder = border;
            // The drag works in screen coordinates here; MouseMove converts them back to design
            // units using the current transform.
            _dragStart = e.GetPosition(TableCanvas);
            _dragOriginX = Canvas.GetLeft(border);
            _dragOriginY = Canvas.GetTop(border);
            // Capture keeps MouseMove and MouseLeftButtonUp coming to this Border when the pointer
            // leaves it.
            border.CaptureMouse();
            // Stops the click from also reaching the canvas.
            e.Handled = true;
        }

        private void TableBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragBorder == null || _selectedTable == null || e.LeftButton != MouseButtonState.Pressed) return;
            var position = e.GetPosition(TableCanvas);
            var (scale, offsetX, offsetY) = GetTablePreviewTransform();
            // The offset is removed before dividing by scale. Clamping is then done in design
            // units, so the table stays inside the design area at any zoom.
            var logicalOriginX = (_dragOriginX - offsetX) / scale;
            var logicalOriginY = (_dragOriginY - offsetY) / scale;
            var nextLogicalX = Math.Clamp(logicalOriginX + (position.X - _dragStart.X) / scale, 0, Math.Max(0, TableDesignWidth - _selectedTable.Width));
            var nextLogicalY = Math.Clamp(logicalOriginY + (position.Y - _dragStart.Y) / scale, 0, Math.Max(0, TableDesignHeight - _selectedTable.Height));
            // Only the visual moves during a drag. The model is unsnapped and unchanged until the
            // button is released.
            Canvas.SetLeft(_dragBorder, offsetX + nextLogicalX * scale);
            Canvas.SetTop(_dragBorder, offsetY + nextLogicalY * scale);
        }

        private void TableBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragBorder == null || _selectedTable == null) return;
            var (scale, offsetX, offsetY) = GetTablePreviewTransform();
            var logicalX = (Canvas.GetLeft(_dragBorder) - offsetX) / scale;
            var logicalY = (Canvas.GetTop(_dragBorder) - offsetY) / scale;
            var maxX = Math.Max(0, TableDesignWidth - _selectedTable.Width);
            var maxY = Math.Max(0, TableDesignHeight - _selectedTable.Height);
            // The position is snapped first and then clamped to a snapped bound, so the stored
            // value lies on the grid.
            _selectedTable.X = Math.Clamp(Snap(logicalX), 0, Snap(maxX));
            _selectedTable.Y = Math.Clamp(Snap(logicalY), 0, Snap(maxY));
            Canvas.SetLeft(_dragBorder, offsetX + _selectedTable.X * scale);
            Canvas.SetTop(_dragBorder, offsetY + _selectedTable.Y * scale);
            // Clearing _dragBorder ends the drag, so a later MouseMove without a press does
            // nothing.
            _dragBorder.ReleaseMouseCapture();
            _dragBorder = null;
        }

        private void SelectTable(TableConfig table)
        {
            _selectedTable = table;
            // Selecting a table clears any selected empty grid cell.
            _selectedGridX = -1;
            _selectedGridY = -1;
            // Suppresses TableEditor_Changed while the boxes are filled, so loading a table does
            // not write back into it.
            _updatingTableEditor = true;
            // Id 0 or below means the table has not been stored yet.
            TableIdBox.Text = table.Id > 0 ? table.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) : "저장 후 자동 생성";
            TableNumberBox.Text = table.TableNumber;
            TableWidthBox.Text = table.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
            TableHeightBox.Text = table.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            SelectedTableShapeCombo.SelectedIndex = string.Equals(table.ShapeType, "CIRCLE", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            _updatingTableEditor = false;
            DrawTables();
        }

        private void ClearTableEditor()
        {
            // The editor controls can be null before the window content has been created.
            if (TableNumberBox == null) return;
            _updatingTableEditor = true;
            TableIdBox.Text = "";
            TableNumberBox.Text = "";
            TableWidthBox.Text = "";
            TableHeightBox.Text = "";
            SelectedTableShapeCombo.SelectedIndex = 0;
            _updatingTableEditor = false;
        }

        private void TableEditor_Changed(object sender, TextChangedEventArgs e)
        {
            if (_updatingTableEditor || _selectedTable == null) return;
            _selectedTable.TableNumber = TableNumberBox.Text.Trim();
            // Unparsable sizes or sizes below 50 are ignored and the previous size is kept.
            // NumberStyles.Any also accepts signs, group separators and currency symbols.
            if (double.TryParse(TableWidthBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var width) && width >= 50) _selectedTable.Width = width;
            if (double.TryParse(TableHeightBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var height) && height >= 50) _selectedTable.Height = height;
            if (_selectedTable.ShapeType == "CIRCLE")
            {
                // A circle takes its diameter from the box being edited, and every other edit
                // takes it from the width.
                var diameter = Math.Max(50, sender == TableHeightBox ? _selectedTable.Height : _selectedTable.Width);
                _selectedTable.Width = diameter;
                _selectedTable.Height = diameter;
                _updatingTableEditor = true;
                // The box being typed in keeps its text: a width still being typed may be below 50 for now
                if (sender != TableWidthBox) TableWidthBox.Text = diameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (sender != TableHeightBox) TableHeightBox.Text = diameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _updatingTableEditor = false;
            }
            DrawTables();
        }

        private void SelectedTableShape_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingTableEditor || _selectedTable == null) return;
            _selectedTable.ShapeType = (SelectedTableShapeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "RECTANGLE";
            // Switching to a circle uses the larger side, so the table never shrinks. Switching
            // back keeps the square size.
            if (_selectedTable.ShapeType == "CIRCLE")
            {
                var diameter = Math.Max(_selectedTable.Width, _selectedTable.Height);
                _selectedTable.Width = diameter;
                _selectedTable.Height = diameter;
                _updatingTableEditor = true;
                TableWidthBox.Text = diameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                TableHeightBox.Text = diameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _updatingTableEditor = false;
            }
            DrawTables();
        }

        private void NudgeTable_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedTable == null) { MessageBox.Show("먼저 이동할 테이블을 선택하세요.", "테이블관리"); return; }
            // An unknown Tag moves nothing, but the position is still snapped and clamped below.
            switch ((sender as Button)?.Tag?.ToString() ?? "")
            {
                case "LEFT": _selectedTable.X -= TableGridSize; break;
                case "RIGHT": _selectedTable.X += TableGridSize; break;
                case "UP": _selectedTable.Y -= TableGridSize; break;
                case "DOWN": _selectedTable.Y += TableGridSize; break;
            }
            var maxX = Math.Max(0, TableDesignWidth - _selectedTable.Width);
            var maxY = Math.Max(0, TableDesignHeight - _selectedTable.Height);
            // Clamping after the move keeps the table inside the design area at every edge.
            _selectedTable.X = Math.Clamp(Snap(_selectedTable.X), 0, Snap(maxX));
            _selectedTable.Y = Math.Clamp(Snap(_selectedTable.Y), 0, Snap(maxY));
            DrawTables();
        }

        private void ResizeTable_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedTable == null) { MessageBox.Show("먼저 크기를 변경할 테이블을 선택하세요.", "테이블관리"); return; }
            var delta = (sender as Button)?.Tag?.ToString() == "GROW" ? TableGridSize : -TableGridSize;
            if (string.Equals(_selectedTable.ShapeType, "CIRCLE", StringComparison.OrdinalIgnoreCase))
            {
                // Growing or shrinking a circle keeps it square, and its size never goes below 50.
                var diameter = Math.Max(50, Snap(Math.Max(_selectedTable.Width, _selectedTable.Height) + delta));
                _selectedTable.Width = diameter;
                _selectedTable.Height = diameter;
            }
            else
            {
                _selectedTable.Width = Math.Max(50, Snap(_selectedTable.Width + delta));
                _selectedTable.Height = Math.Max(50, Snap(_selectedTable.Height + delta));
            }
            var maxX = Math.Max(0, TableDesignWidth - _selectedTable.Width);
            var maxY = Math.Max(0, TableDesignHeight - _selectedTable.Height);
            // A larger table can cross the right or bottom edge, so the position is clamped again.
            // It is not re-snapped here.
            _selectedTable.X = Math.Clamp(_selectedTable.X, 0, Snap(maxX));
            _selectedTable.Y = Math.Clamp(_selectedTable.Y, 0, Snap(maxY));
            _updatingTableEditor = true;
            TableWidthBox.Text = _selectedTable.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
            TableHeightBox.Text = _selectedTable.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _updatingTableEditor = false;
            DrawTables();
        }

        private void SeedSampleSales_Click(object sender, RoutedEventArgs e)
        {
            DatabaseService.EnsureSampleSalesData(true);
            // 29 days back through today makes a 30-day inclusive range.
            SalesFromPicker.SelectedDate = DateTime.Today.AddDays(-29);
            SalesToPicker.SelectedDate = DateTime.Today;
            RefreshSales();
            MessageBox.Show("최근 30일 샘플 매출 데이터를 생성했습니다.\n오늘 / 이번달 / 기간 조회 / 상품별 판매량을 테스트할 수 있습니다.", "샘플 데이터", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void AddCategory_Click(object sender, RoutedEventArgs e)
        {
            MenuCategories.Add(new MenuCategoryConfig
            {
                Name = $"분류 {MenuCategories.Count + 1}",
                SortOrder = MenuCategories.Count + 1,
                IvaApplicable = true,
                PrinterTarget = "NO IMPRIMIR"
            });
            SyncMenuCategoryChoices();
        }

        private void AddMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A new menu copies the IVA and printer settings of the first category. Without
            // categories its category name is empty.
            var firstCategory = MenuCategories.FirstOrDefault();
            MenuItems.Add(new MenuItemConfig
            {
                Name = "새 메뉴",
                CategoryName = firstCategory?.Name ?? "",
                Price = 0,
                IsVisible = true,
                IvaApplicable = firstCategory?.IvaApplicable ?? true,
                PrinterTarget = firstCategory?.PrinterTarget ?? "NO IMPRIMIR"
            });
        }

        private void DeleteMenuSelection_Click(object sender, RoutedEventArgs e)
        {
            // A selected menu row takes priority over a selected category.
            if (MenuGrid.SelectedItem is MenuItemConfig menu)
            {
                MenuItems.Remove(menu);
            }
            else if (CategoryGrid.SelectedItem is MenuCategoryConfig category)
            {
                if (MenuItems.Any(x => x.CategoryName == category.Name))
                {
                    MessageBox.Show("이 분류를 사용하는 메뉴가 있습니다. 메뉴를 먼저 이동하거나 삭제하세요.", "메뉴관리");
                    return;
                }
                MenuCategories.Remove(category);
                SyncMenuCategoryChoices();
            }
        }

        private void DeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            if (CategoryGrid.SelectedItem is not MenuCategoryConfig category)
            {
                MessageBox.Show("삭제할 메뉴 분류를 선택하세요.", "메뉴관리");
                return;
            }

            // The list is materialised before deletion, so removing items does not change the
            // sequence being enumerated.
            var relatedMenus = MenuItems.Where(x => string.Equals(x.CategoryName, category.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            var message = relatedMenus.Count > 0
                ? $"'{category.Name}' 분류에 메뉴 {relatedMenus.Count}개가 있습니다.\n분류와 해당 메뉴를 모두 삭제하시겠습니까?"
                : $"'{category.Name}' 분류를 삭제하시겠습니까?";
            if (MessageBox.Show(message, "메뉴 분류 삭제", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            // Menus are removed before their category.
            foreach (var menu in relatedMenus.ToList()) MenuItems.Remove(menu);
            MenuCategories.Remove(category);
            SyncMenuCategoryChoices();
        }

        private void MenuCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not ComboBox combo || combo.DataContext is not MenuItemConfig menu) return;
            var selected = combo.SelectedItem as MenuCategoryConfig
                ?? MenuCategories.FirstOrDefault(x => string.Equals(x.Name, menu.CategoryName, StringComparison.OrdinalIgnoreCase));
            if (selected == null) return;
            menu.CategoryName = selected.Name;
            // The IVA and printer settings are overwritten from the category whenever the category
            // is set.
            menu.IvaApplicable = selected.IvaApplicable;
            menu.PrinterTarget = selected.PrinterTarget;
        }

        private void SaveMenu_Click(object sender, RoutedEventArgs e)
        {
            // Pending cell edits are committed first; otherwise a row still being edited would be
            // saved with its old values.
            CategoryGrid.CommitEdit(DataGridEditingUnit.Row, true);
            MenuGrid.CommitEdit(DataGridEditingUnit.Row, true);
            try
            {
                DatabaseService.SaveMenu(MenuCategories, MenuItems);
                MessageBox.Show("메뉴가 저장되었습니다. 관리자 창을 닫으면 메인 화면에 적용됩니다.", "저장");
            }
            catch (Exception ex)
            {
                // The error is only shown. The in-memory lists keep the edits, so saving can be
                // retried.
                MessageBox.Show("메뉴를 저장하지 못했습니다.\n\n" + ex.Message, "메뉴관리 저장 오류", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
