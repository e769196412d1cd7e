// Stands in for the LiveCharts.Wpf package; not the real library.
using System.Windows;

namespace LiveCharts.Wpf;

/// <summary>How a chart labels one axis: <see cref="Labels"/> by position, or values through <see cref="LabelFormatter"/>.</summary>
public class Axis : FrameworkElement
{
    public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
        nameof(Labels), typeof(IList<string>), typeof(Axis), new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
        nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null, OnChanged));

    public IList<string>? Labels
    {
        get => (IList<string>?)GetValue(LabelsProperty);
        set => SetValue(LabelsProperty, value);
    }

    public Func<double, string>? LabelFormatter
    {
        get => (Func<double, string>?)GetValue(LabelFormatterProperty);
        set => SetValue(LabelFormatterProperty, value);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((d as Axis)?.Parent as UIElement)?.InvalidateVisual();
}
