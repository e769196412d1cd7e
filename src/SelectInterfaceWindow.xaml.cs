/*
 * Lets the user pick a layout by clicking an element whose Tag holds the layout name, then saves
 * that name as the UserInterface setting and fully restarts the application.
 */
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class SelectInterfaceWindow : UserControl
    {
        public string SelectedLayout { get; private set; }

        public SelectInterfaceWindow()
        {
            InitializeComponent();
        }

        private void SelectLayout_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from elements without a string Tag are ignored.
            if (sender is FrameworkElement fe && fe.Tag is string layout)
            {
                SelectedLayout = layout;
                // Save is enabled only after a click supplies a layout, so SelectedLayout is set
                // before it is saved.
                SaveButton.IsEnabled = true;
            }
        }

        private void SaveSelection_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.UserInterface = SelectedLayout;
            Properties.Settings.Default.Save();

            AppHelper.FullRestart();
        }
    }
}
