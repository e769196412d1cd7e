/*
 * Fills the about window with the configured restaurant name, or a fixed title when that setting
 * is empty, and the executing assembly's version; its button closes the window.
 */
using RestaurantPOS.Resources;
using System.Reflection;
using System.Windows;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for AboutRestaurantPOS.xaml
    /// </summary>
    public partial class AboutRestaurantPOS : Window
    {
        public AboutRestaurantPOS()
        {
            InitializeComponent();
            txtName.Text = string.IsNullOrEmpty(Properties.Settings.Default.RestaurantName) ? "Restaurant POS System" : Properties.Settings.Default.RestaurantName;
            txtVersion.Text = Strings.StrVersion + ": " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
