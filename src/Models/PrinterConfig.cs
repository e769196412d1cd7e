/*
 * Pairs a location name with a Windows printer name.
 */
namespace RestaurantPOS.Models;

public class PrinterConfig
{
    public long Id { get; set; }
    public string LocationName { get; set; } = "";
    public string WindowsPrinterName { get; set; } = "";
}
