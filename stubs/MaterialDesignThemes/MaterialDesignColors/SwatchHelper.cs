// Stands in for the MaterialDesignColors package (shipped with MaterialDesignThemes); not the real library.
using System.Windows.Media;

namespace MaterialDesignColors;

/// <summary>
/// Holds only the 500 shade of each palette; the real lookup also maps every other shade and accent
/// of each palette.
/// </summary>
public static class SwatchHelper
{
    /// <summary>The colour of each <see cref="MaterialDesignColor"/> (the Material 500 shades).</summary>
    public static IDictionary<MaterialDesignColor, Color> Lookup { get; } = new Dictionary<MaterialDesignColor, Color>
    {
        [MaterialDesignColor.Red] = Color.FromRgb(0xF4, 0x43, 0x36),
        [MaterialDesignColor.Pink] = Color.FromRgb(0xE9, 0x1E, 0x63),
        [MaterialDesignColor.Purple] = Color.FromRgb(0x9C, 0x27, 0xB0),
        [MaterialDesignColor.DeepPurple] = Color.FromRgb(0x67, 0x3A, 0xB7),
        [MaterialDesignColor.Indigo] = Color.FromRgb(0x3F, 0x51, 0xB5),
        [MaterialDesignColor.Blue] = Color.FromRgb(0x21, 0x96, 0xF3),
        [MaterialDesignColor.LightBlue] = Color.FromRgb(0x03, 0xA9, 0xF4),
        [MaterialDesignColor.Cyan] = Color.FromRgb(0x00, 0xBC, 0xD4),
        [MaterialDesignColor.Teal] = Color.FromRgb(0x00, 0x96, 0x88),
        [MaterialDesignColor.Green] = Color.FromRgb(0x4C, 0xAF, 0x50),
        [MaterialDesignColor.LightGreen] = Color.FromRgb(0x8B, 0xC3, 0x4A),
        [MaterialDesignColor.Lime] = Color.FromRgb(0xCD, 0xDC, 0x39),
        [MaterialDesignColor.Yellow] = Color.FromRgb(0xFF, 0xEB, 0x3B),
        [MaterialDesignColor.Amber] = Color.FromRgb(0xFF, 0xC1, 0x07),
        [MaterialDesignColor.Orange] = Color.FromRgb(0xFF, 0x98, 0x00),
        [MaterialDesignColor.DeepOrange] = Color.FromRgb(0xFF, 0x57, 0x22),
        [MaterialDesignColor.Brown] = Color.FromRgb(0x79, 0x55, 0x48),
        [MaterialDesignColor.BlueGrey] = Color.FromRgb(0x60, 0x7D, 0x8B),
    };
}
