// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>Hint: a placeholder shown in an empty TextBox, PasswordBox or ComboBox.</summary>
public static class HintAssist
{
    public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
        "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

    public static object? GetHint(DependencyObject element) => element.GetValue(HintProperty);

    public static void SetHint(DependencyObject element, object? value) => element.SetValue(HintProperty, value);

    private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control) return;
        if (e.OldValue == null) control.Loaded += (_, _) => HintAdorner.Attach(control);
        HintAdorner.Refresh(control);
    }
}
