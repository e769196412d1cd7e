/*
 * Holds one compile-time constant for the cash drawer printer name.
 */
namespace RestaurantPOS.Services;

public static class PosHardwareSettings
{
    public const string CashDrawerPrinterName = "";
}
