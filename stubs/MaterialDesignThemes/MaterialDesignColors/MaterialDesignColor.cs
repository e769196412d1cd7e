// Stands in for the MaterialDesignColors package (shipped with MaterialDesignThemes); not the real library.
namespace MaterialDesignColors;

/// <summary>The Material palettes the colour settings offer; each names its primary (500) shade.</summary>
public enum MaterialDesignColor
{
    Red,
    Pink,
    Purple,
    DeepPurple,
    Indigo,
    Blue,
    LightBlue,
    Cyan,
    Teal,
    Green,
    LightGreen,
    Lime,
    Yellow,
    Amber,
    Orange,
    DeepOrange,
    Brown,
    BlueGrey,
}
