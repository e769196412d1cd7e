/*
 * Immutable record holding one monitor's index, position, size and primary flag.
 */
using System.Windows;
using System.Windows.Interop;

namespace RestaurantPOS.Services
{
    public sealed record DisplayMonitorInfo(
        int Index,
        int Left,
        int Top,
        int Width,
        int Height,
        bool IsPrimary);
}
