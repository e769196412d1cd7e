// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>The colours of the application's theme brushes, as read or written by <see cref="PaletteHelper"/>.</summary>
public class Theme
{
    internal Color PrimaryMid { get; set; }
    internal Color Paper { get; set; }
    internal Color Body { get; set; }
    internal Color CardBackground { get; set; }

    public void SetPrimaryColor(Color primaryColor) => PrimaryMid = primaryColor;

    public void SetBaseTheme(BaseTheme baseTheme)
    {
        var dark = baseTheme == BaseTheme.Dark;
        Paper = dark ? Color.FromRgb(0x30, 0x30, 0x30) : Colors.White;
        Body = dark ? Colors.White : Color.FromArgb(0xDD, 0, 0, 0);
        CardBackground = dark ? Color.FromRgb(0x42, 0x42, 0x42) : Colors.White;
    }
}
