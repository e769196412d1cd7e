using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS.UpdateApp
{
    /// <summary>
    /// Interaction logic for MessagePage.xaml
    /// </summary>
    public partial class MessagePage : Page
    {
        public MessagePage(string message, string buttons)
        {
            InitializeComponent();
            txtMessage.Text = message;

            // "YesNo" asks whether to download; anything else is a plain message with OK.
            bool yesNo = buttons == "YesNo";
            btnYes.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            btnNo.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            btnOK.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new DownloadPage());
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
