/*
 * Builds ESC/POS byte streams for a thermal printer and sends each one to the printer registered
 * under the cashier key: a sale receipt with an IVA breakdown and payment lines, an order list for
 * the customer to review, and a reprint of a stored sale. Each print path first resolves the
 * printer name and stops if none is set. It then lays out 42-column text through EscPosBuilder,
 * whose Line call switches to a rendered bitmap for characters above U+00FF. The item and header
 * helpers pad to fixed widths that add up to 42, so the columns line up. The finished buffer goes
 * to ThermalPrinterRaw.PrintEscPos as one job.
 */
using System.Globalization;
using System.Text;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static class ReceiptPrintService
{
    /// <summary>
    /// Receipt width in characters. Rule and Thin are exactly this long, Header4 and Item4 widths
    /// add up to it (20+7+5+10), and so do Header3 and Item3 (25+5+12).
    /// </summary>
    private const int Cols = 42;
    private const string Rule = "==========================================";
    private const string Thin = "------------------------------------------";

    /// <summary>
    /// Reports whether a printer is configured under the same key that TryPrint and PrintOrderList
    /// read. On false, error holds the message; otherwise it is empty.
    /// </summary>
    public static bool CanPrintRequiredReceipt(out string error)
    {
        error = "";
        if (string.IsNullOrWhiteSpace(DatabaseService.GetPrinterWindowsName("계산대")))
        {
            error = "No hay una impresora configurada para la caja.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any exception while loading settings, building or sending the job is caught and discarded,
    /// so the caller gets no sign of failure. A missing printer returns before anything is built.
    /// </summary>
    public static void TryPrint(long saleId, PaymentRecord payment, IEnumerable<OrderItem> items, bool allowFilePrinter = false)
    {
        string printerName = DatabaseService.GetPrinterWindowsName("계산대");
        if (string.IsNullOrWhiteSpace(printerName)) return;

        try
        {
            ReceiptSettings receipt = DatabaseService.LoadReceiptSettings();
            // Null items become an empty list. Lines with zero or negative quantity are left off
            // the receipt and out of the IVA sum.
            List<OrderItem> list = items?.Where(x => x.Quantity > 0).ToList() ?? new List<OrderItem>();

            // IVA is treated as already included in item prices, and the sum of IVA-applicable
            // item totals is split back into net and tax. With 16% and a BaseAmount of 150 where
            // the IVA items total 116: taxedNet = 116 / 1.16 = 100, iva = 16, nonTaxedSales = 34,
            // taxableBase = 134, and TOTAL still prints 150.
            decimal ivaRate = (decimal)DatabaseService.GetIvaPercent() / 100m;
            decimal subtotal = payment.BaseAmount;
            decimal ivaContained = list
                .Where(x => x.IvaApplicable)
                .Sum(x => x.Total);
            // Clamped at zero so the untaxed part cannot go negative when the IVA item totals
            // exceed the payment base amount.
            decimal nonTaxedSales = Math.Max(0, subtotal - ivaContained);
            decimal taxedNet = ivaRate > 0
                ? ivaContained / (1m + ivaRate)
                : ivaContained;
            decimal taxableBase = nonTaxedSales + taxedNet;
            decimal iva = ivaContained - taxedNet;

            // Each option is on only when the stored value is exactly "1", which is also the
            // fallback passed to GetSetting; any other value turns it off.
            bool showIva = DatabaseService.GetSetting("ReceiptShowIva", "1") == "1";
            bool showUnitPrice = DatabaseService.GetSetting("ReceiptShowUnitPrice", "1") == "1";
            var b = new EscPosBuilder();

            b.Init();

            b.AlignCenter();
            b.Bold(true);
            // Header lines are centered and truncated to 42 characters, and blank optional fields
            // are skipped.
            b.Line(Fit(receipt.BusinessName, Cols));
            b.Bold(false);

            if (!string.IsNullOrWhiteSpace(receipt.Address))
                b.Line(Fit(receipt.Address, Cols));

            if (!string.IsNullOrWhiteSpace(receipt.Phone))
                b.Line(Fit("Tel: " + receipt.Phone, Cols));

            if (!string.IsNullOrWhiteSpace(receipt.TaxId))
                b.Line(Fit("RFC: " + receipt.TaxId, Cols));

            // Centering applies only to the business block; everything from here on is left
            // aligned.
            b.AlignLeft();

            b.Line(Rule);
            // The time uses a 12-hour clock with an AM/PM designator. The sale number is
            // zero-padded to at least four digits (42 becomes 0042), while the print job name
            // below uses eight.
            b.Line(payment.CreatedAt.ToString("dd/MM/yyyy hh:mm:ss tt"));
            b.Line("Venta No: " + saleId.ToString("0000"));

            // CleanTable removes any "MESA" text, so a stored value like "Mesa 5" prints as "Mesa
            // No: 5".
            b.Line("Mesa No: " + CleanTable(payment.TableNumber));

            b.Line(Rule);
            // The header chosen here must match the item formatter chosen in the loop, or the
            // columns will not align.
            b.Line(showUnitPrice ? Header4() : Header3());
            b.Line(Thin);

            foreach (OrderItem i in list)
                b.Line(showUnitPrice
                    ? Item4(i.ProductName, i.UnitPrice, i.Quantity, i.Total)
                    : Item3(i.ProductName, i.Quantity, i.Total));

            b.Line(Rule);

            // SUBTOTAL here is the net taxable base, not payment.BaseAmount. The label percent is
            // read from the database again.
            if (showIva)
            {
                b.Line(RightPair("SUBTOTAL:", Money(taxableBase)));
                b.Line(RightPair(
                    $"IVA {DatabaseService.GetIvaPercent():N2}%:",
                    Money(iva)));
            }

            b.Bold(true);
            b.DoubleHeight(true);
            // TOTAL is payment.BaseAmount; TipAmount and TotalPaid are not printed.
            b.Line(RightPair("TOTAL:", Money(subtotal)));
            b.DoubleHeight(false);
            b.Bold(false);

            b.Line(Thin);

            // Cash payments show amount received, amount charged and change. Every other method
            // prints one line naming it, with the card type appended in parentheses when present;
            // "CARD (DEBIT)" prints as "TARJETA (DEBITO)".
            if (payment.PaymentMethod.Equals("CASH", StringComparison.OrdinalIgnoreCase))
            {
                b.Line(RightPair("RECIBIDO:", Money(payment.CashReceived)));
                b.Line(RightPair("(EFECTIVO)", Money(subtotal)));
                b.Line(Thin);
                b.Line(RightPair("CAMBIO:", Money(payment.ChangeAmount)));
                b.Line(Thin);
            }
            else
            {
                string method = string.IsNullOrWhiteSpace(payment.CardType)
                    ? payment.PaymentMethod
                    : payment.PaymentMethod + " (" + payment.CardType + ")";

                b.Line(RightPair("PAGO:", SpanishPaymentMethod(method)));
                b.Line(Thin);
            }

            if (!string.IsNullOrWhiteSpace(receipt.FooterText))
                b.Line(Fit(receipt.FooterText, Cols));

            if (!string.IsNullOrWhiteSpace(receipt.FacturaInfo))
                b.Line(Fit(receipt.FacturaInfo, Cols));

            // Three feed lines are emitted before the cut command.
            b.Feed(3);
            b.Cut();

            ThermalPrinterRaw.PrintEscPos(printerName, b.ToArray(), $"Venta {saleId:00000000}");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Prints a priced list of order items and returns PrintEscPos's result. Unlike TryPrint, it
    /// shows a message box when no printer is set or an exception occurs. An empty list returns
    /// false with no message.
    /// </summary>
    public static bool PrintOrderList(string tableNumber, string? orderGroupName, IEnumerable<OrderItem> items)
    {
        string printerName = DatabaseService.GetPrinterWindowsName("계산대");
        if (string.IsNullOrWhiteSpace(printerName))
        {
            System.Windows.MessageBox.Show("No hay una impresora configurada para la caja.", "Impresora");
            return false;
        }

        try
        {
            // items is dereferenced directly here, unlike TryPrint, which accepts null.
            List<OrderItem> list = items.Where(x => x.Quantity > 0).ToList();
            if (list.Count == 0) return false;

            var b = new EscPosBuilder();
            b.Init();
            b.AlignCenter();
            b.Bold(true);
            b.Line("LISTA DE ORDEN");
            b.Bold(false);
            b.AlignLeft();

            b.Line(Rule);
            b.Line(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt"));
            b.Line("Mesa: " + tableNumber);
            if (!string.IsNullOrWhiteSpace(orderGroupName))
                b.Line("Cliente: " + orderGroupName);

            b.Line(Rule);
            b.Line(Header4());
            b.Line(Thin);

            // The total is summed from the listed items, not read from a payment record.
            decimal total = 0;
            foreach (OrderItem i in list)
            {
                total += i.Total;
                b.Line(Item4(i.ProductName, i.UnitPrice, i.Quantity, i.Total));

                // Memos are cut to 38 characters so that " * " plus the memo stays within 42
                // columns.
                if (!string.IsNullOrWhiteSpace(i.Memo))
                    b.Line(" * " + Fit(i.Memo, 38));
            }

            b.Line(Rule);
            b.Bold(true);
            b.DoubleHeight(true);
            b.Line(RightPair("TOTAL:", Money(total)));
            b.DoubleHeight(false);
            b.Bold(false);
            b.Line(Thin);
            b.Line("Lista para revision del cliente");
            b.Feed(3);
            b.Cut();

            return ThermalPrinterRaw.PrintEscPos(
                printerName,
                b.ToArray(),
                "Lista de Orden");
        }
        catch
        {
            System.Windows.MessageBox.Show("No se pudo imprimir la lista de orden.", "Impresora");
            return false;
        }
    }

    /// <summary>
    /// Reprints a saved sale by mapping the stored row into a PaymentRecord and the stored items
    /// into OrderItems, then passing both to TryPrint, which swallows its own errors. Only name,
    /// category, quantity and unit price are copied to each item.
    /// </summary>
    public static void TryPrintStoredSale(
        SaleManagementRow sale,
        IEnumerable<SaleManagementItem> storedItems)
    {
        var payment = new PaymentRecord
        {
            TableNumber = sale.TableNumber,
            OrderGroupName = sale.OrderGroupName,
            PaymentMethod = sale.PaymentMethod,
            CardType = sale.CardType,
            BaseAmount = sale.BaseAmount,
            TipAmount = sale.TipAmount,
            TotalPaid = sale.TotalPaid,
            CashReceived = sale.CashReceived,
            ChangeAmount = sale.ChangeAmount,
            CreatedAt = sale.CreatedAt
        };

        TryPrint(
            sale.Id,
            payment,
            storedItems.Select(x => new OrderItem
            {
                ProductName = x.ProductName,
                Category = x.Category,
                Quantity = x.Quantity,
                UnitPrice = x.UnitPrice
            }).ToList(),
            allowFilePrinter: true);
    }

    /// <summary>
    /// ARTICULO is padded to 20 characters, and the other headings are right-aligned in the same
    /// widths Item4 uses.
    /// </summary>
    private static string Header4() =>
        $"{Fit("ARTICULO", 20),-20}{"P.UNIT",7}{"CANT",5}{"IMPORTE",10}";

    private static string Header3() =>
        $"{Fit("ARTICULO", 25),-25}{"CANT",5}{"IMPORTE",12}";

    /// <summary>
    /// The name goes through FitDisplay so wide characters count as two columns. Amounts use N0,
    /// with no decimals and current-culture grouping. A value wider than its field pushes the rest
    /// of the row to the right.
    /// </summary>
    private static string Item4(string name, decimal unitPrice, int quantity, decimal total) =>
        $"{FitDisplay(name, 20)}{unitPrice,7:N0}{quantity,5}{total,10:N0}";

    private static string Item3(string name, int quantity, decimal total) =>
        $"{FitDisplay(name, 25)}{quantity,5}{total,12:N0}";

    /// <summary>
    /// The replacements run in order on the whole string and ignore case, so "CREDIT CARD" becomes
    /// "CREDITO TARJETA".
    /// </summary>
    private static string SpanishPaymentMethod(string value) =>
        value
            .Replace("CASH", "EFECTIVO", StringComparison.OrdinalIgnoreCase)
            .Replace("CREDIT", "CREDITO", StringComparison.OrdinalIgnoreCase)
            .Replace("DEBIT", "DEBITO", StringComparison.OrdinalIgnoreCase)
            .Replace("CARD", "TARJETA", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Invariant culture gives comma grouping and a dot decimal on any machine: 1234.5 becomes
    /// "1,234.50".
    /// </summary>
    private static string Money(decimal v) => v.ToString("N2", CultureInfo.InvariantCulture);

    private static string RightPair(string left, string right)
    {
        // Right-justifies the value. "TOTAL:" (6) and "1,234.50" (8) get a 28-space gap, for
        // exactly 42 columns; when the two together are too long, the gap stays 1 and Fit cuts the
        // end of the value.
        int gap = Math.Max(1, Cols - left.Length - right.Length);
        return Fit(left + new string(' ', gap) + right, Cols);
    }

    private static string CleanTable(string s) =>
        (s ?? "").Replace("MESA", "", StringComparison.OrdinalIgnoreCase).Trim();

    /// <summary>
    /// Trims, then truncates to max characters; shorter strings are not padded.
    /// </summary>
    private static string Fit(string v, int max)
    {
        var s = (v ?? "").Trim();
        if (s.Length > max)
            return s[..max];
        return s;
    }

    /// <summary>
    /// Counts characters above U+00FF as two columns, as RasterLine draws them, stops before a
    /// character that would overflow, and pads with spaces to exactly the given width. With 20
    /// columns, a name of twelve Hangul characters keeps the first ten (20 columns) and gets no
    /// padding.
    /// </summary>
    private static string FitDisplay(string value, int columns)
    {
        var s = (value ?? "").Trim();
        var sb = new StringBuilder();
        int used = 0;
        foreach (char ch in s)
        {
            int w = ch > 255 ? 2 : 1;
            if (used + w > columns) break;
            sb.Append(ch);
            used += w;
        }
        if (used < columns)
            sb.Append(' ', columns - used);
        return sb.ToString();
    }

    /// <summary>
    /// Accumulates printer bytes in memory. The alignment, bold and double-height fields mirror the
    /// last mode commands so RasterLine can draw bitmap lines in the same style.
    /// </summary>
    private sealed class EscPosBuilder
    {
        /// <summary>
        /// Code page 850 is only available after registering the code-pages provider. Doing this in
        /// the static initializer runs it once, before Enc is first used.
        /// </summary>
        private static System.Text.Encoding CreateEncoding()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            return System.Text.Encoding.GetEncoding(850);
        }

        private static readonly System.Text.Encoding Enc = CreateEncoding();

        private readonly List<byte> data = new();
        private int alignment;
        private bool isBold;
        private bool isDoubleHeight;

        public void Init() => Cmd(0x1B, 0x40);
        public void AlignLeft() { alignment = 0; Cmd(0x1B, 0x61, 0); }
        public void AlignCenter() { alignment = 1; Cmd(0x1B, 0x61, 1); }
        public void Bold(bool on) { isBold = on; Cmd(0x1B, 0x45, (byte)(on ? 1 : 0)); }
        public void DoubleHeight(bool on) { isDoubleHeight = on; Cmd(0x1D, 0x21, (byte)(on ? 0x01 : 0x00)); }
        public void Line(string s)
        {
            // La página de códigos 850 no contiene hangul: esas líneas se
            // rasterizan con una fuente que sí lo tenga.
            if (NeedsUnicodeRaster(s)) { RasterLine(s); return; }
            // Text lines are encoded with code page 850 and ended with a single line-feed byte.
            data.AddRange(Enc.GetBytes(s));
            data.Add(0x0A);
        }
        private static bool NeedsUnicodeRaster(string s) =>
            s.Any(ch => ch > 255);
        /// <summary>
        /// Draws the line as a 576-dot-wide, 1-bit image laid out in 12-dot columns, with two
        /// columns per wide character and the current bold and height state. The image is appended
        /// as a raster command instead of text.
        /// </summary>
        private void RasterLine(string text)
        {
            const int width = 576;
            const int cell = 12;
            double size = isDoubleHeight ? 38 : 22;
            var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Malgun Gothic"), System.Windows.FontStyles.Normal, isBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);
            int columns = 0;
            foreach (char ch in text) columns += ch > 255 ? 2 : 1;
            int rasterHeight = isDoubleHeight ? 48 : 28;
            var visual = new System.Windows.Media.DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(System.Windows.Media.Brushes.White, null, new System.Windows.Rect(0, 0, width, rasterHeight));
                // Centering is based on the column count: a 10-column line starts at (576 − 120) /
                // 2 = 228 dots.
                double origin = alignment == 1 ? Math.Max(0, (width - columns * cell) / 2.0) : 0;
                int column = 0;
                foreach (char ch in text)
                {
                    int w = ch > 255 ? 2 : 1;
                    var fmt = new System.Windows.Media.FormattedText(ch.ToString(), System.Globalization.CultureInfo.GetCultureInfo("ko-KR"), System.Windows.FlowDirection.LeftToRight, typeface, size, System.Windows.Media.Brushes.Black, 1);
                    double cellWidth = w * cell;
                    // Each glyph is centered within its 12- or 24-dot cell, so proportional glyph
                    // widths do not shift the characters after it.
                    double x = origin + column * cell + Math.Max(0, (cellWidth - fmt.WidthIncludingTrailingWhitespace) / 2.0);
                    dc.DrawText(fmt, new System.Windows.Point(x, 0));
                    column += w;
                }
            }
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, rasterHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Pbgra32 uses four bytes per pixel, so a source row is 2304 bytes. The output bitmap
            // packs eight pixels per byte, giving 72 bytes per row.
            int stride = width * 4;
            var pixels = new byte[stride * rasterHeight];
            bitmap.CopyPixels(pixels, stride, 0);
            int xBytes = width / 8;
            var raster = new byte[xBytes * rasterHeight];
            for (int y = 0; y < rasterHeight; y++)
                for (int x = 0; x < width; x++)
                {
                    int offset = y * stride + x * 4;
                    // A pixel is inked when the average of its blue, green and red bytes is below
                    // 160. Bits are packed most significant first, so x = 10 sets 0x20 in byte 1
                    // of the row.
                    bool dark = (pixels[offset] + pixels[offset+1] + pixels[offset+2]) / 3 < 160;
                    if (dark) raster[y * xBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            // The header carries the row width in bytes and the height in dots, each as low byte
            // then high byte (72,0 and 28,0 for a normal line). Unlike text lines, no line-feed
            // byte follows.
            Cmd(0x1D, 0x76, 0x30, 0x00, (byte)(xBytes & 0xFF), (byte)(xBytes >> 8), (byte)(rasterHeight & 0xFF), (byte)(rasterHeight >> 8));
            data.AddRange(raster);
        }
        /// <summary>
        /// n is cast to byte, so values above 255 wrap.
        /// </summary>
        public void Feed(int n) => Cmd(0x1B, 0x64, (byte)n);
        public void Cut() => Cmd(0x1D, 0x56, 0x42, 0x00);
        private void Cmd(params byte[] b) => data.AddRange(b);
        public byte[] ToArray() => data.ToArray();
    }
}
