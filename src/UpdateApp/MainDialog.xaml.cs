/*
 * Code-behind for a dialog window that shows MainPage in its frame once built, moves the window
 * when its dock panel is pressed, and closes on the close button.
 */
using System.Windows;
using System.Windows.Input;
using RestaurantPOS.UpdateApp;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for MainDialog.xaml
    /// </summary>
    public partial class MainDialog : Window
    {
        public MainDialog()
        {
            InitializeComponent();
            DialogFrame.Navigate(new MainPage());
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
