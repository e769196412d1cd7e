/*
 * Writes a sales report as an .xlsx workbook assembled by hand. Export turns the daily,
 * payment-method and product rows into four lists of string rows, and WriteXlsx packs them into a
 * zip containing the package, workbook and relationship parts plus one worksheet part per list.
 * The parts are tied together by position: the i-th sheet is sheet{i}.xml with relationship rId{i}
 * and sheetId i. Every cell, including amounts and counts, is written as an inline string, so
 * spreadsheet programs read them as text.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static class SalesExcelService
{
    public static void Export(string path, DateTime from, DateTime to,
        IEnumerable<SalesSummaryRow> dailySales, IEnumerable<PaymentMethodSalesRow> paymentSales, IEnumerable<ProductSalesRow> productSales)
    {
        // The inputs are materialized once because each is enumerated again after the totals are
        // computed.
        var days = dailySales.ToList();
        var payments = paymentSales.ToList();
        var products = productSales.ToList();
        // Report totals come only from the daily rows; payment and product rows are listed but not
        // summed.
        decimal totalSales = days.Sum(x => x.Sales);
        decimal totalTips = days.Sum(x => x.Tips);
        int totalTransactions = days.Sum(x => x.Transactions);
        var summary = new List<string[]> {
            new[]{ "GP-Pos 매출 보고서", "" },
            new[]{ "조회 시작일", from.ToString("yyyy-MM-dd") },
            new[]{ "조회 종료일", to.ToString("yyyy-MM-dd") },
            new[]{ "총매출", Money(totalSales) },
            new[]{ "총 팁", Money(totalTips) },
            new[]{ "결제 건수", totalTransactions.ToString(CultureInfo.InvariantCulture) },
            new[]{ "내보낸 일시", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
        };
        // Each table sheet starts with a header row. Daily rows are sorted by their Period text,
        // while payment and product rows keep the order given.
        var daily = new List<string[]> { new[] { "날짜", "매출", "팁", "결제 건수" } }; daily.AddRange(days.OrderBy(x => x.Period).Select(x => new[] { x.Period, Money(x.Sales), Money(x.Tips), x.Transactions.ToString(CultureInfo.InvariantCulture) }));
        var byPayment = new List<string[]> { new[] { "결제수단", "매출", "팁", "결제 건수" } }; byPayment.AddRange(payments.Select(x => new[] { x.PaymentType, Money(x.Sales), Money(x.Tips), x.Transactions.ToString(CultureInfo.InvariantCulture) }));
        var byProduct = new List<string[]> { new[] { "상품명", "판매수량", "매출" } }; byProduct.AddRange(products.Select(x => new[] { x.ProductName, x.Quantity.ToString(CultureInfo.InvariantCulture), Money(x.Sales) }));
        WriteXlsx(path, new[] { ("매출요약", summary), ("일별매출", daily), ("결제수단별", byPayment), ("상품별판매", byProduct) });
    }
    /// <summary>
    /// A plain two-decimal invariant format with no thousands separator: 1234.5 becomes "1234.50".
    /// </summary>
    private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    private static void WriteXlsx(string path, IEnumerable<(string Name, List<string[]> Rows)> sheets)
    {
        // ZipFile.Open in Create mode fails when the file already exists, so any previous file at
        // path is deleted first.
        if (File.Exists(path)) File.Delete(path);
        using var zip = System.IO.Compression.ZipFile.Open(path, ZipArchiveMode.Create);
        var list = sheets.ToList();
        // The content-types part needs one Override per worksheet, generated for sheet1 through
        // sheetN in the same order as the workbook and its relationships.
        Add(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" + string.Concat(Enumerable.Range(1, list.Count).Select(i => $"<Override PartName=\"/xl/worksheets/sheet{i}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>")) + "</Types>");
        Add(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Add(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" + string.Concat(list.Select((x, i) => $"<sheet name=\"{System.Security.SecurityElement.Escape(x.Name)}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>");
        Add(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + string.Concat(list.Select((_, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) + "</Relationships>");
        for (int i = 0; i < list.Count; i++) Add(zip, $"xl/worksheets/sheet{i + 1}.xml", SheetXml(list[i].Rows));
    }
    private static string SheetXml(List<string[]> rows)
    {
        var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
        for (int r = 0; r < rows.Count; r++)
        {
            sb.Append($"<row r=\"{r + 1}\">");
            for (int c = 0; c < rows[r].Length; c++)
            {
                string reference = $"{ColName(c)}{r + 1}";
                // SecurityElement.Escape escapes XML special characters in the cell text, and null
                // cells are written as empty strings.
                sb.Append($"<c r=\"{reference}\" t=\"inlineStr\"><is><t>{System.Security.SecurityElement.Escape(rows[r][c] ?? string.Empty)}</t></is></c>");
            }
            sb.Append("</row>");
        }
        sb.Append("</sheetData></worksheet>");
        return sb.ToString();
    }
    /// <summary>
    /// Converts a zero-based column index to letters in bijective base 26: 0 → A, 25 → Z, 26 → AA
    /// (index 27 yields the letter A, then 1 yields A again).
    /// </summary>
    private static string ColName(int index) { string s = string.Empty; index++; while (index > 0) { char ch = (char)('A' + (index - 1) % 26); s = ch + s; index = (index - 1) / 26; } return s; }
    /// <summary>
    /// Entries are written without a byte-order mark. Disposing the writer closes the entry stream
    /// before the next entry is created, which Create mode requires because only one entry can be
    /// open at a time.
    /// </summary>
    private static void Add(ZipArchive zip, string name, string text) { using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)); writer.Write(text); }
}
