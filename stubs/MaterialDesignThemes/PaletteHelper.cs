// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Reads and replaces the theme brushes in the application's resources.</summary>
public class PaletteHelper
{
    // Like the real library, every GetTheme returns the one theme last set, so changes made through it add up.
    private static Theme? _theme;

    public Theme GetTheme() => _theme ??= new()
    {
        PrimaryMid = Read("PrimaryHueMidBrush"),
        Paper = Read("MaterialDesignPaper"),
        Body = Read("MaterialDesignBody"),
        CardBackground = Read("MaterialDesignCardBackground"),
    };

    public void SetTheme(Theme theme)
    {
        _theme = theme;
        Write("PrimaryHueMidBrush", theme.PrimaryMid);
        Write("MaterialDesignPaper", theme.Paper);
        Write("MaterialDesignBody", theme.Body);
        Write("MaterialDesignCardBackground", theme.CardBackground);
    }

    private static Color Read(string key) => (Application.Current.TryFindResource(key) as SolidColorBrush)?.Color ?? Colors.Transparent;

    /// <summary>
    /// Only four brushes are written; the library's SetTheme writes many more.
    /// </summary>
    private static void Write(string key, Color color) => Application.Current.Resources[key] = new SolidColorBrush(color);
}
