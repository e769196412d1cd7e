/*
 * Header bar with the restaurant name, the signed-in user, a theme toggle and a user popup menu.
 * The menu opens settings, profile, about and update windows, and it also handles logout and exit.
 * Its constructor sets the static CurrentUser, which other code reads as the current cashier name.
 * MW is used to go back to the login view.
 */
using Microsoft.Win32;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for HeaderBarControl.xaml
    /// </summary>
    public partial class HeaderBarControl : UserControl
    {
        /// <summary>
        /// This is static, so every instance and every other class share one value, and each new
        /// header bar overwrites it.
        /// </summary>
        public static string CurrentUser { get; set; }

        public MainWindow MW { get; set; }

        public HeaderBarControl(MainWindow _mw, string _CurrentUser)
        {
            InitializeComponent();

            // Right-to-left layout is chosen from the UI culture once, when the control is built.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            MW = _mw;
            CurrentUser = _CurrentUser;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateRestaurantName();
            txtCurrentUser.Text = CurrentUser;
            // When the stored setting is dark, this assignment raises Checked, which saves the
            // same value again and reapplies the theme.
            ThemeToggleButton.IsChecked = Properties.Settings.Default.IsDarkTheme ? true : false;
        }

        public void UpdateRestaurantName()
        {
            // The name is read from user settings on every call, so calling it again shows a newly
            // saved name.
            txtRestaurantName.Text = RestaurantPOS.Properties.Settings.Default.RestaurantName;
        }

        private void UserMenu_Click(object sender, RoutedEventArgs e)
        {
            // toggle popup
            userPopup.IsOpen = !userPopup.IsOpen;

        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed first so it is not left open above the modal settings window.
            userPopup.IsOpen = false;

            SettingsWindow settings = new SettingsWindow(CurrentUser);
            settings.ShowDialog();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            userPopup.IsOpen = false;
            MW.ShowLoginView();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            POSMessageBox message = new POSMessageBox(RestaurantPOS.Resources.Strings.BtnExit);
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                message.FlowDirection = FlowDirection.RightToLeft;
            var answer = message.ShowDialog();
            // The app shuts down only on a true result. False or null, as when the dialog is
            // closed, keep it running.
            if (answer == true) Application.Current.Shutdown();
        }

        private void ThemeToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The choice is saved to user settings before the theme is reapplied, so it carries
            // over to the next start.
            RestaurantPOS.Properties.Settings.Default.IsDarkTheme = true;
            RestaurantPOS.Properties.Settings.Default.Save();
            POSTheme.ThemeBase();
        }
        private void ThemeToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            RestaurantPOS.Properties.Settings.Default.IsDarkTheme = false;
            RestaurantPOS.Properties.Settings.Default.Save();
            POSTheme.ThemeBase();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            var msgAboutWindow = new AboutRestaurantPOS();
            userPopup.IsOpen = false;
            // About, update and profile windows open without blocking, unlike the settings window.
            msgAboutWindow.Show();
        }
        private void CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            var updateDialog = new MainDialog();
            userPopup.IsOpen = false;
            updateDialog.Show();
        }
        private void Profile_Click(object sender, RoutedEventArgs e)
        {
            var profileWindow = new EmployeeProfile(HeaderBarControl.CurrentUser);
            userPopup.IsOpen = false;
            profileWindow.Show();
        }
    }
}
