/*
 * Shows the trial start, trial end, remaining time and equipment ID, and offers to continue the
 * trial or install a license file. Continue and a successful install both close the window with
 * DialogResult true, so that result alone does not tell the caller which one happened.
 */
using System.Windows;
using Microsoft.Win32;

namespace RestaurantPOS.Licensing;

public partial class TrialNoticeWindow : Window
{
    public TrialNoticeWindow(LicenseStatus s)
    {
        InitializeComponent();
        StartText.Text = s.TrialStarted?.ToLocalTime().ToString("dd/MM/yyyy HH:mm") ?? "-";
        EndText.Text = s.TrialEnds?.ToLocalTime().ToString("dd/MM/yyyy HH:mm") ?? "-";
        var left = s.Remaining < TimeSpan.Zero ? TimeSpan.Zero : s.Remaining;
        // Negative time is clamped to zero first. TotalHours is truncated rather than using Hours,
        // so 26 h 5 min prints as "26 h 05 min".
        RemainingText.Text = $"{(int)left.TotalHours} h {left.Minutes:D2} min";
        EquipmentText.Text = s.EquipmentId;
    }

    private void Continue_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Activate_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = "Seleccionar licencia ElraTec",
            Filter = "Licencia ElraTec (*.license)|*.license|Todos los archivos (*.*)|*.*"
        };
        if (dlg.ShowDialog() != true) return;
        if (LicenseService.TryInstallLicense(dlg.FileName, out var msg))
        {
            MessageBox.Show(msg, "ElraTec", MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
        else MessageBox.Show(msg, "Licencia no válida", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
