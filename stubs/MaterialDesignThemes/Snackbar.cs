// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Shows the messages of its <see cref="MessageQueue"/>, one at a time; hidden while there is none.</summary>
public class Snackbar : ContentControl
{
    public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
        nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
        new PropertyMetadata(null, (d, e) => ((SnackbarMessageQueue?)e.NewValue)?.Attach((Snackbar)d)));

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
    }

    // Set in XAML with {materialDesign:MessageQueue}.
    public SnackbarMessageQueue MessageQueue
    {
        get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
        set => SetValue(MessageQueueProperty, value);
    }

    internal void Show(object message)
    {
        Content = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(8),
            MinWidth = 288,
            Child = new TextBlock { Text = message.ToString(), Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
        };
        Visibility = Visibility.Visible;
    }

    internal void Hide()
    {
        Visibility = Visibility.Collapsed;
        Content = null;
    }
}
