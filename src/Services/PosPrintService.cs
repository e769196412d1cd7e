using System.Text;
using RestaurantPOS.Models;

namespace RestaurantPOS.Services;

public static class PosPrintService
{
    // Sends a failed print job's text again, as ESC/POS, to the printer it was meant for (its logical name mapped
    // through the printer settings, or the Windows printer name itself); true when the spooler took it.
    public static bool ReprintFailure(PrintFailureRecord failure)
    {
        // The stored target is first mapped through the printer settings. When that mapping is
        // blank, the target is used as the Windows printer name.
        string printerName = DatabaseService.GetPrinterWindowsName(failure.PrinterTarget);
        if (string.IsNullOrWhiteSpace(printerName))
            printerName = failure.PrinterTarget;
        if (string.IsNullOrWhiteSpace(printerName) || string.IsNullOrEmpty(failure.Payload))
            return false;

        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // ESC @ resets the printer so no earlier mode carries into the reprint.
        var data = new List<byte> { 0x1B, 0x40 };
        // CRLF becomes LF so each line ends in a single line feed.
        data.AddRange(Encoding.GetEncoding(850).GetBytes(failure.Payload.Replace("\r\n", "\n")));
        // Three line feeds, then GS V 0 for a full cut.
        data.AddRange(new byte[] { 0x0A, 0x0A, 0x0A, 0x1D, 0x56, 0x00 });
        return ThermalPrinterRaw.PrintEscPos(printerName, data.ToArray(), "Reimpresion " + failure.TableNumber);
    }
}
