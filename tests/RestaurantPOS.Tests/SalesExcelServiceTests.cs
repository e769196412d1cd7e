/*
 * Checks that SalesExcelService.Export writes a valid xlsx over an existing file. The test opens
 * the result as a zip archive and reads the sheet names and chosen cells straight from its XML
 * parts. It needs no database, so it does not derive from DatabaseTest.
 */
using System.IO.Compression;
using System.Xml.Linq;
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class SalesExcelServiceTests
{
    /// <summary>
    /// The entry must exist: a missing part makes GetEntry return null and Open throw.
    /// </summary>
    private static XDocument Part(ZipArchive zip, string name)
    {
        using var stream = zip.GetEntry(name)!.Open();
        return XDocument.Load(stream);
    }

    [Fact]
    public void Export_writes_the_four_sheets_with_the_period_totals()
    {
        string path = Path.Combine(Path.GetTempPath(), $"sales-{Guid.NewGuid():N}.xlsx");
        // A non-xlsx file already sits at the path, so the test also shows that Export replaces
        // it. Otherwise ZipFile.OpenRead below would fail.
        File.WriteAllText(path, "an older export");
        try
        {
            SalesExcelService.Export(path, new DateTime(2025, 4, 1), new DateTime(2025, 4, 30),
                new[] { new SalesSummaryRow { Period = "2025-04-10", Sales = 350m, Tips = 30m, Transactions = 3 },
                        new SalesSummaryRow { Period = "2025-04-11", Sales = 30m, Transactions = 1 } },
                new[] { new PaymentMethodSalesRow { PaymentType = "현금", Sales = 130m, Tips = 10m, Transactions = 2 } },
                new[] { new ProductSalesRow { ProductName = "Soju & Mandu", Quantity = 3, Sales = 150m } });

            using var zip = ZipFile.OpenRead(path);
            XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            var sheets = Part(zip, "xl/workbook.xml").Descendants(ns + "sheet").Select(s => (string)s.Attribute("name")!);
            Assert.Equal(new[] { "매출요약", "일별매출", "결제수단별", "상품별판매" }, sheets);

            // Rows are counted from 0, so row 0 is the header. Cells are read as text elements,
            // which means numbers are expected as strings with two decimals.
            string[] Row(int sheet, int row) => Part(zip, $"xl/worksheets/sheet{sheet}.xml").Descendants(ns + "row")
                .ElementAt(row).Descendants(ns + "t").Select(t => t.Value).ToArray();
            // The total on the first sheet is the sum of the summary rows' Sales: 350 + 30 = 380,
            // written as "380.00". The payment-method rows' 130 does not feed it.
            Assert.Equal(new[] { "총매출", "380.00" }, Row(1, 3));
            Assert.Equal(new[] { "2025-04-10", "350.00", "30.00", "3" }, Row(2, 1));
            // The ampersand in the product name survives XML escaping and reads back unchanged.
            Assert.Equal(new[] { "Soju & Mandu", "3", "150.00" }, Row(4, 1));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
