using System.Windows;

namespace RestaurantPOS
{
    public static class ResponsiveWindowHelper
    {
        // The window takes its design size, shrunk to fit the screen's work area, and opens centred.
        public static void Apply(Window window, double designWidth, double designHeight)
        {
            Rect area = SystemParameters.WorkArea;
            // The work area excludes the taskbar, so a 1080-high design on a 1040-high work area
            // opens 1040 high.
            window.Width = Math.Min(designWidth, area.Width);
            window.Height = Math.Min(designHeight, area.Height);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
