// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public static class DialogHostEx
{
    /// <summary>Shows a dialog on the given DialogHost, or on the nearest one above the given element.</summary>
    public static Task<object?> ShowDialog(this DependencyObject childDependencyObject, object? content)
    {
        var element = childDependencyObject;
        while (element is not null and not DialogHost) element = VisualTreeHelper.GetParent(element);
        return (element as DialogHost ?? throw new InvalidOperationException("No DialogHost found.")).ShowDialog(content);
    }
}
