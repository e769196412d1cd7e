/*
 * Saves what a WPF DataGrid shows into a new .xlsx file chosen by the user, with one worksheet
 * named Data. Only visible columns are exported, in the grid's column order: headers first, then
 * one row per item. Text columns read the bound property straight from the item, while other
 * column types read the generated cell content. A failure while writing is shown in an error
 * message box rather than thrown.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public static class DataGridExporter
    {
        public static void ExportDataGridToExcel(DataGrid dataGrid, string suggestedFileName = "Export")
        {
            // Configure the Save File Dialog
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = suggestedFileName + ".xlsx"
            };

            // If the user cancels the dialog, return
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // Create a new Excel workbook using ClosedXML
                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add("Data");

                    // Export Column Headers
                    int columnIndex = 1;
                    foreach (var column in dataGrid.Columns)
                    {
                        if (column.Visibility == Visibility.Visible)
                        {
                            // Header text comes from ToString, and a null header leaves the cell
                            // empty.
                            worksheet.Cell(1, columnIndex).Value = column.Header?.ToString();
                            columnIndex++;
                        }
                    }

                    // Export Rows
                    int rowIndex = 2; // Starting at row 2 after headers

                    foreach (var item in dataGrid.Items)
                    {
                        columnIndex = 1; // Reset column index for each row
                        foreach (var column in dataGrid.Columns)
                        {
                            if (column.Visibility == Visibility.Visible)
                            {
                                // Get the cell value
                                object cellValue = null;

                                // The value is read from the item itself, not from a generated
                                // cell. Only a plain property name resolves: a path such as
                                // Customer.Name finds no property and leaves the cell empty.
                                if (column is DataGridTextColumn textColumn)
                                {
                                    if (textColumn.Binding is System.Windows.Data.Binding binding && binding.Path != null)
                                    {
                                        cellValue = GetPropertyValue(item, binding.Path.Path);
                                    }
                                }
                                else
                                {
                                    // When the content is neither a TextBlock nor a CheckBox,
                                    // including when no content is returned, the whole item's
                                    // ToString text is written instead.
                                    var cellContent = column.GetCellContent(item);
                                    if (cellContent is TextBlock tb)
                                    {
                                        cellValue = tb.Text;
                                    }
                                    else if (cellContent is CheckBox cb)
                                    {
                                        // A checkbox writes True or False, and an indeterminate
                                        // state gives null and so an empty cell.
                                        cellValue = cb.IsChecked;
                                    }
                                    else
                                    {
                                        cellValue = item?.ToString();
                                    }
                                }

                                // Write the cell value
                                worksheet.Cell(rowIndex, columnIndex).Value = cellValue?.ToString();
                                columnIndex++;
                            }
                        }
                        rowIndex++;
                    }

                    // Save the file
                    workbook.SaveAs(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Export failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Looks up a public instance property by its exact name through reflection. A null item,
        /// an empty name or an unknown property returns null, which becomes an empty cell.
        /// </summary>
        static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null || string.IsNullOrEmpty(propertyName))
                return null;

            var property = obj.GetType().GetProperty(propertyName);
            return property?.GetValue(obj);
        }
    }
}
