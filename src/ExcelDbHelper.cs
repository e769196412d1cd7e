/*
 * Moves whole SQLite tables to and from .xlsx files chosen through file dialogs. Export writes the
 * column names as row 1 and each table row's values as text below them. Import replaces a table's
 * entire contents with the first worksheet: it takes the sheet's first used row as column names,
 * then deletes all rows and inserts one per sheet row inside a single transaction. Both methods
 * return false on cancel or error, and errors are shown in a message box.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace RestaurantPOS
{
    public static class ExcelDbHelper
    {
        /// <summary>
        /// Read once when the class is first used, so a later change to MainWindow.DatabaseFile is
        /// not seen here.
        /// </summary>
        static string DbPath = MainWindow.DatabaseFile;
        public static bool ExportTableToExcel(string tableName)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel Files|*.xlsx",
                    FileName = $"{tableName}_Export.xlsx"
                };
                if (saveFileDialog.ShowDialog() != true)
                    return false;

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(tableName);
                    using (var connection = new SQLiteConnection("Data Source=" + DbPath + ";Version=3;"))
                    {
                        connection.Open();
                        using (var cmd = new SQLiteCommand($"SELECT * FROM {QuoteIdentifier(tableName)}", connection))
                        using (var reader = cmd.ExecuteReader())
                        {
                            // Column names fill row 1 and data starts at row 2. Every value is
                            // written in its string form, so numbers and dates arrive in Excel as
                            // text.
                            for (int i = 0; i < reader.FieldCount; i++)
                                worksheet.Cell(1, i + 1).Value = reader.GetName(i);

                            int row = 2;
                            while (reader.Read())
                            {
                                for (int i = 0; i < reader.FieldCount; i++)
                                    worksheet.Cell(row, i + 1).Value = reader[i].ToString();
                                row++;
                            }
                        }
                    }
                    workbook.SaveAs(saveFileDialog.FileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
                return false;
            }
        }

        public static bool ImportExcelToTable(string tableName)
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Filter = "Excel Files|*.xlsx"
                };
                if (openFileDialog.ShowDialog() != true)
                    return false;
                string filePath = openFileDialog.FileName;

                using (var workbook = new XLWorkbook(filePath))
                {
                    var worksheet = workbook.Worksheet(1);
                    // Header and data cells are both taken relative to this used range. A sheet
                    // whose data starts at column C therefore still lines up its first value with
                    // its first header.
                    var range = worksheet.RangeUsed();

                    using (var connection = new SQLiteConnection("Data Source=" + DbPath + ";Version=3;"))
                    {
                        connection.Open();

                        var columns = range.Row(1).Cells().Select(c => c.Value.ToString()).ToList();
                        // If any step throws before Commit, disposing the transaction rolls it
                        // back, so the DELETE and the inserts take effect together or not at all.
                        using (var transaction = connection.BeginTransaction())
                        {
                            var deleteCmd = new SQLiteCommand($"DELETE FROM {QuoteIdentifier(tableName)}", connection);
                            deleteCmd.ExecuteNonQuery();

                            // One INSERT with parameters @p0, @p1 and so on is reused for every
                            // row. For headers Name and Price in table T it reads INSERT INTO "T"
                            // ("Name","Price") VALUES (@p0,@p1).
                            using (var insertCmd = new SQLiteCommand($"INSERT INTO {QuoteIdentifier(tableName)} ({string.Join(",", columns.Select(c => QuoteIdentifier(c)))}) VALUES ({string.Join(",", columns.Select((c, i) => "@p" + i))})", connection))
                            {
                                for (int i = 0; i < columns.Count; i++)
                                    insertCmd.Parameters.Add("@p" + i, DbType.String);

                                foreach (var row in range.Rows().Skip(1))
                                {
                                    for (int i = 0; i < columns.Count; i++)
                                        insertCmd.Parameters["@p" + i].Value = row.Cell(i + 1).Value;
                                    insertCmd.ExecuteNonQuery();
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, so my"table becomes
        /// "my""table" and is read as one identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
