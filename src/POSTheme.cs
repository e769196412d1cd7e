/*
 * Switches the app's Material Design palette. ApplyColor maps a display name such as "Light Blue"
 * to a swatch, sets it as the primary colour, stores a matching black or white text colour in the
 * user settings and saves them. ThemeBase applies the light or dark base theme from the saved
 * IsDarkTheme flag. Each change reads the current theme from the shared PaletteHelper, alters one
 * part and writes it back, so the primary colour and the base theme can be set in either order
 * without undoing each other.
 */
using System.Linq;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Properties;



using System.Windows;
using System.Windows.Media;

namespace RestaurantPOS
{
    public static class POSTheme
{
    /// <summary>
    /// One PaletteHelper shared by every method here; it reads and writes the application's current
    /// theme.
    /// </summary>
    private static readonly PaletteHelper _paletteHelper = new PaletteHelper();

    public static void ApplyColor(string selectedColor)
    {
        // Null or empty input leaves the theme and settings untouched, and nothing is saved.
        if (string.IsNullOrEmpty(selectedColor))
            return;
        // Only the Gray case uses this snapshot; the other cases fetch their own theme inside
        // ApplyPrimaryColor.
        var theme = _paletteHelper.GetTheme();

            // Names with spaces map to swatch keys without them, e.g. "Deep Purple" becomes
            // "DeepPurple". An unlisted name matches no case, so only the save below runs.
            // TextColor is stored as a colour string such as "#FFFFFFFF" for white.
            switch (selectedColor)
            {
                case "Purple": ApplyPrimaryColor("Purple"); Settings.Default.TextColor = Colors.White.ToString();  break ;
                case "Deep Purple": ApplyPrimaryColor("DeepPurple"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Indigo": ApplyPrimaryColor("Indigo"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Teal": ApplyPrimaryColor("Teal"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Red": ApplyPrimaryColor("Red"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Green": ApplyPrimaryColor("Green"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Pink": ApplyPrimaryColor("Pink"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Blue": ApplyPrimaryColor("Blue"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Light Blue": ApplyPrimaryColor("LightBlue"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Cyan": ApplyPrimaryColor("Cyan"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Light Green": ApplyPrimaryColor("LightGreen"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Lime": ApplyPrimaryColor("Lime"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Yellow": ApplyPrimaryColor("Yellow"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Orange": ApplyPrimaryColor("Orange"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Deep Orange": ApplyPrimaryColor("DeepOrange"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                case "Brown": ApplyPrimaryColor("Brown"); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Amber": ApplyPrimaryColor("Amber"); Settings.Default.TextColor = Colors.Black.ToString(); break;
                // Gray has no swatch in GetColorFromName, so the plain WPF gray is set on the
                // snapshot above and written back directly.
                case "Gray": theme.SetPrimaryColor(Colors.Gray); _paletteHelper.SetTheme(theme); Settings.Default.TextColor = Colors.White.ToString(); break;
                case "Blue Grey": ApplyPrimaryColor("BlueGrey"); Settings.Default.TextColor = Colors.White.ToString(); break;

            }
            // The save runs even when no case matched, and it also saves any other settings
            // changed so far.
            Settings.Default.Save();
            // The other colours have set their theme already: setting this snapshot again would undo them
    }

    /// <summary>
    /// Reads the theme fresh rather than reusing a snapshot, so it keeps whatever base theme
    /// ThemeBase applied.
    /// </summary>
    private static void ApplyPrimaryColor(string colorName)
    {
        Color primaryColor = GetColorFromName(colorName);
        var theme = _paletteHelper.GetTheme();
        theme.SetPrimaryColor(primaryColor);
        _paletteHelper.SetTheme(theme);
    }

    /// <summary>
    /// Any name not listed, "Gray" included, falls back to Indigo.
    /// </summary>
    private static Color GetColorFromName(string colorName)
    {
        switch (colorName)
        {
            case "Indigo": return SwatchHelper.Lookup[MaterialDesignColor.Indigo];
            case "Teal": return SwatchHelper.Lookup[MaterialDesignColor.Teal];
            case "Red": return SwatchHelper.Lookup[MaterialDesignColor.Red];
            case "Green": return SwatchHelper.Lookup[MaterialDesignColor.Green];
            case "Blue": return SwatchHelper.Lookup[MaterialDesignColor.Blue];
            case "Purple": return SwatchHelper.Lookup[MaterialDesignColor.Purple];
            case "Orange": return SwatchHelper.Lookup[MaterialDesignColor.Orange];
            case "Amber": return SwatchHelper.Lookup[MaterialDesignColor.Amber];
            case "Pink": return SwatchHelper.Lookup[MaterialDesignColor.Pink];
            case "Lime": return SwatchHelper.Lookup[MaterialDesignColor.Lime];
            case "Cyan": return SwatchHelper.Lookup[MaterialDesignColor.Cyan];
            case "DeepPurple": return SwatchHelper.Lookup[MaterialDesignColor.DeepPurple];
            case "LightBlue": return SwatchHelper.Lookup[MaterialDesignColor.LightBlue];
            case "DeepOrange": return SwatchHelper.Lookup[MaterialDesignColor.DeepOrange];
            case "Brown": return SwatchHelper.Lookup[MaterialDesignColor.Brown];
            case "LightGreen": return SwatchHelper.Lookup[MaterialDesignColor.LightGreen];
            case "BlueGrey": return SwatchHelper.Lookup[MaterialDesignColor.BlueGrey];
            case "Yellow": return SwatchHelper.Lookup[MaterialDesignColor.Yellow];
            default: return SwatchHelper.Lookup[MaterialDesignColor.Indigo];
        }
    }
    /// <summary>
    /// Unlike ApplyColor it saves nothing and only applies the stored IsDarkTheme flag, so that
    /// flag must be set before this call for the change to show.
    /// </summary>
    public static void ThemeBase()
        {

            bool isDarkTheme = Settings.Default.IsDarkTheme;
            var theme = _paletteHelper.GetTheme();
            theme.SetBaseTheme(isDarkTheme ? BaseTheme.Dark : BaseTheme.Light);
            _paletteHelper.SetTheme(theme);
        }

}
}
