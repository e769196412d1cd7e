/*
 * Admin dialog that checks a password typed on an on-screen digit keypad and tells the caller
 * which action to take through SelectedAction and a true dialog result. The ID list holds only the
 * stored "AdminId" setting, defaulting to "admin". Business-session status is read from the
 * database at construction and after a rejected open or close, which also toggles the two session
 * buttons. Admin login and closing business need valid credentials, while opening business only
 * needs that no session is open. SelectedAction stays "ADMIN" on cancel, so it must be read
 * together with the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS;

public partial class AdminLoginWindow : Window
{
    public string SelectedAdminId => IdCombo.SelectedItem?.ToString() ?? string.Empty;

    /// <summary>
    /// Set to "OPEN", "CLOSE" or "ADMIN" just before DialogResult becomes true, which ends the
    /// modal dialog.
    /// </summary>
    public string SelectedAction { get; private set; } = "ADMIN";

    public AdminLoginWindow()
    {
        InitializeComponent();
        Loaded += (_, _) => LocalizationService.ApplyAdmin(this);
        ResponsiveWindowHelper.Apply(this, 650, 830);
        var adminId = DatabaseService.GetSetting("AdminId", "admin");
        // With a single item, index 0 always selects it, so ValidateCredentials always checks this
        // one ID.
        IdCombo.Items.Add(adminId);
        IdCombo.SelectedIndex = 0;
        RefreshBusinessStatus();
    }

    private void PasswordBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        KeypadPanel.Visibility = Visibility.Visible;
    }

    private void KeypadDigit_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        // Buttons whose Content is not a string add nothing to the password.
        var digit = button.Content as string;
        if (digit != null)
            PasswordBox.Password += digit;
    }

    private void KeypadBack_Click(object sender, RoutedEventArgs e)
    {
        // The guard keeps the range [..^1] from running on an empty password.
        if (PasswordBox.Password.Length > 0)
            PasswordBox.Password = PasswordBox.Password[..^1];
    }

    private void KeypadApply_Click(object sender, RoutedEventArgs e)
    {
        KeypadPanel.Visibility = Visibility.Collapsed;
        // Hides the keypad, then validates through the same path as the login button.
        Login_Click(sender, e);
    }

    private bool ValidateCredentials()
    {
        var enteredId = (IdCombo.SelectedItem?.ToString() ?? string.Empty).Trim();
        if (!DatabaseService.ValidateAdmin(enteredId, PasswordBox.Password))
        {
            MessageBox.Show("ID 또는 비밀번호가 올바르지 않습니다.", "관리자 확인", MessageBoxButton.OK, MessageBoxImage.Warning);
            // The password is cleared and the keypad reopened for a retry, and returning false
            // leaves the dialog open.
            PasswordBox.Clear();
            KeypadPanel.Visibility = Visibility.Visible;
            return false;
        }
        return true;
    }

    private void RefreshBusinessStatus()
    {
        var session = DatabaseService.GetOpenBusinessSession();
        if (session == null)
        {
            BusinessStatusText.Text = "마감 상태";
            BusinessStatusText.Foreground = System.Windows.Media.Brushes.DimGray;
            OpenBusinessButton.IsEnabled = true;
            CloseBusinessButton.IsEnabled = false;
            return;
        }
        BusinessStatusText.Text = "영업 중 · " + session.OpenedAt.ToString("MM-dd HH:mm") + " · 시재금 $" + session.OpeningCash.ToString("N2");
        BusinessStatusText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74));
        OpenBusinessButton.IsEnabled = false;
        CloseBusinessButton.IsEnabled = true;
    }

    private void OpenBusiness_Click(object sender, RoutedEventArgs e)
    {
        // Button states are refreshed only at construction and on these rejections, so the
        // database is checked again here.
        if (DatabaseService.GetOpenBusinessSession() != null)
        {
            MessageBox.Show("이미 영업 개시된 상태입니다.", "영업 개시");
            RefreshBusinessStatus();
            return;
        }
        SelectedAction = "OPEN";
        DialogResult = true;
    }

    private void CloseBusiness_Click(object sender, RoutedEventArgs e)
    {
        // Credentials are checked before the session, so a wrong password is reported first.
        if (!ValidateCredentials()) return;
        if (DatabaseService.GetOpenBusinessSession() == null)
        {
            MessageBox.Show("현재 영업 중인 세션이 없습니다.", "영업 마감");
            RefreshBusinessStatus();
            return;
        }
        SelectedAction = "CLOSE";
        DialogResult = true;
    }

    private void Login_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidateCredentials()) return;
        SelectedAction = "ADMIN";
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
