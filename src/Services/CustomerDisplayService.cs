using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RestaurantPOS.Services;

public static class CustomerDisplayService
{
    // The customer display as the saved general settings describe it (brand text or logo, customer monitor),
    // shown full screen on that monitor for five seconds.
    public static void ShowTest()
    {
        var monitors = DisplayMonitorHelper.GetMonitors();
        // With no saved index, the second monitor is used when there is more than one. An
        // unparsable setting falls back to 0.
        int index = int.TryParse(DatabaseService.GetSetting("CustomerMonitorIndex", monitors.Count > 1 ? "1" : "0"), out var saved) ? saved : 0;
        // The clamp keeps a stale index in range: a saved 2 with two monitors picks index 1.
        var monitor = monitors[Math.Clamp(index, 0, monitors.Count - 1)];

        string logoPath = DatabaseService.GetSetting("CustomerLogoPath", "");
        string businessName = DatabaseService.GetSetting("CustomerBusinessName", "");
        if (string.IsNullOrWhiteSpace(businessName))
            businessName = DatabaseService.LoadReceiptSettings().BusinessName;

        UIElement brand;
        // The logo is used only when LOGO is chosen and its file still exists. Otherwise the
        // business name is shown.
        if (DatabaseService.GetSetting("CustomerBrandType", "TEXT") == "LOGO" && File.Exists(logoPath))
        {
            var logo = new BitmapImage();
            logo.BeginInit();
            // OnLoad decodes the file during EndInit, so the image does not keep the file open.
            logo.CacheOption = BitmapCacheOption.OnLoad;
            logo.UriSource = new Uri(logoPath);
            logo.EndInit();
            brand = new Image { Source = logo, Stretch = Stretch.Uniform };
        }
        else
        {
            brand = new Viewbox { Child = new TextBlock { Text = businessName, FontWeight = FontWeights.Bold } };
        }

        var window = new Window
        {
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Topmost = true,
            Background = Brushes.White,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Left = monitor.Left,
            Top = monitor.Top,
            Width = monitor.Width,
            Height = monitor.Height,
            Content = new Border { Padding = new Thickness(60), Child = brand }
        };
        // The monitor bounds are device pixels; once the window has a handle they are turned into WPF units.
        window.SourceInitialized += (_, _) =>
        {
            // With no presentation source, the identity matrix keeps pixel values. At 150%
            // scaling, 1920×1080 pixels become 1280×720 units.
            var toDip = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            var topLeft = toDip.Transform(new Point(monitor.Left, monitor.Top));
            var size = toDip.Transform(new Vector(monitor.Width, monitor.Height));
            window.Left = topLeft.X;
            window.Top = topLeft.Y;
            window.Width = size.X;
            window.Height = size.Y;
        };

        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        timer.Tick += (_, _) =>
        {
            // Stopped first so the tick runs only once.
            timer.Stop();
            window.Close();
        };
        window.Show();
        timer.Start();
    }
}
