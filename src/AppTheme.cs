/*
 * Holds one selectable accent colour as a display name plus a colour string, and records in the
 * static SelectedColor the name of the instance most recently set to IsSelected true. The settings
 * window reads that static value when a colour radio button is checked.
 */
using System.Windows;
using System.Windows.Media;

namespace RestaurantPOS
{
    public class AppTheme : DependencyObject
    {
        public string Name { get; }
        public string Color { get; }
        public static string SelectedColor;
        /// <summary>
        /// Parses Color on every read, so each access returns a new brush.
        /// </summary>
        public SolidColorBrush ColorBrush => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(Color));
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(AppTheme), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true is recorded; clearing IsSelected leaves SelectedColor holding
            // the last selected name.
            if ((bool)e.NewValue)
            {
                AppTheme.SelectedColor = ((AppTheme)d).Name;
            }
        }

        public AppTheme(string name, string color)
        {
            Name = name;
            Color = color;
        }
    }
}
