// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Colours of a control's header zone; the MaterialDesignTabControlBase style paints its tab headers with them.</summary>
public static class ColorZoneAssist
{
    public static readonly DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached(
        "Background", typeof(Brush), typeof(ColorZoneAssist));

    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.RegisterAttached(
        "Foreground", typeof(Brush), typeof(ColorZoneAssist));

    public static readonly DependencyProperty ModeProperty = DependencyProperty.RegisterAttached(
        "Mode", typeof(ColorZoneMode), typeof(ColorZoneAssist));

    public static Brush? GetBackground(DependencyObject element) => (Brush?)element.GetValue(BackgroundProperty);
    public static void SetBackground(DependencyObject element, Brush? value) => element.SetValue(BackgroundProperty, value);
    public static Brush? GetForeground(DependencyObject element) => (Brush?)element.GetValue(ForegroundProperty);
    public static void SetForeground(DependencyObject element, Brush? value) => element.SetValue(ForegroundProperty, value);
}
