// Stands in for the MaterialDesignThemes package; not the real library.
namespace MaterialDesignThemes.Wpf;

/// <summary>The icons the screens use; the default (0) draws nothing.</summary>
public enum PackIconKind
{
    ContentSave = 1,
    Delete,
}
