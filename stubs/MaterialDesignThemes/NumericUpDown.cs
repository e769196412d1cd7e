// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf;

/// <summary>A whole number typed in, or stepped with its up and down buttons.</summary>
public class NumericUpDown : UserControl
{
    /// <summary>
    /// Only Value is offered; the real control also has Minimum and Maximum properties that bound
    /// it.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(int), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public NumericUpDown()
    {
        var box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        box.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        var up = new RepeatButton { Content = "\u25B2", FontSize = 8, Padding = new Thickness(4, 0, 4, 0) };
        up.Click += (_, _) => Value++;
        var down = new RepeatButton { Content = "\u25BC", FontSize = 8, Padding = new Thickness(4, 0, 4, 0) };
        down.Click += (_, _) => Value--;
        var buttons = new UniformGrid { Columns = 1, Children = { up, down } };
        DockPanel.SetDock(buttons, Dock.Right);
        Content = new DockPanel { Children = { buttons, box } };
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
}
