// Stands in for the MaterialDesignThemes package; not the real library.
namespace MaterialDesignThemes.Wpf;

public enum ColorZoneMode
{
    Custom,
}
