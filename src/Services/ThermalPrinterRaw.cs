using System.Runtime.InteropServices;

namespace RestaurantPOS.Services;

// Sends raw ESC/POS bytes to a Windows printer through the spooler (winspool.drv).
public static class ThermalPrinterRaw
{
    /// <summary>
    /// Unicode layout to match the W entry points declared below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DOC_INFO_1
    {
        public string pDocName;
        public string? pOutputFile;
        public string pDatatype;
    }

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr hPrinter, int level, ref DOC_INFO_1 pDocInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBuf, int cbBuf, out int pcWritten);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);

    // True only when every byte reached the spooler; false on any failure (also off Windows).
    public static bool PrintEscPos(string printerName, byte[] data, string docName)
    {
        try
        {
            if (!OpenPrinter(printerName, out IntPtr printer, IntPtr.Zero))
                return false;

            try
            {
                // The RAW datatype makes the spooler pass the bytes to the printer unrendered.
                // pOutputFile stays null, so the job goes to the printer, not a file.
                var info = new DOC_INFO_1 { pDocName = docName, pDatatype = "RAW" };
                if (StartDocPrinter(printer, 1, ref info) == 0)
                    return false;

                bool ok = false;
                if (StartPagePrinter(printer))
                {
                    // A partial write counts as failure.
                    ok = WritePrinter(printer, data, data.Length, out int written) && written == data.Length;
                    ok &= EndPagePrinter(printer);
                }
                // Once StartDocPrinter has succeeded, EndDocPrinter is always called, even after a
                // page failure, so the job is closed either way.
                return EndDocPrinter(printer) && ok;
            }
            finally
            {
                // The handle is closed on every path once OpenPrinter has succeeded.
                ClosePrinter(printer);
            }
        }
        catch
        {
            return false;
        }
    }
}
