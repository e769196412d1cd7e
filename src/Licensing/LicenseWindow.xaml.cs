/*
 * Shows the license status message and the equipment ID, lets the user copy that ID to the
 * clipboard, and installs a chosen license file through LicenseService.TryInstallLicense. A
 * successful install sets Activated and closes the window with DialogResult true. Exit closes
 * without setting either, so the caller can tell the outcome.
 */
using System.Windows;
using Microsoft.Win32;

namespace RestaurantPOS.Licensing;

public partial class LicenseWindow : Window
{
    /// <summary>
    /// Becomes true only in Activate_Click, after TryInstallLicense succeeds.
    /// </summary>
    public bool Activated { get; private set; }

    public LicenseWindow(LicenseStatus s)
    {
        InitializeComponent();
        StatusText.Text = s.Message;
        EquipmentText.Text = s.EquipmentId;
    }

    private void CopyEquipment_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.SetText(EquipmentText.Text ?? string.Empty);
            CopyStatusText.Text = "Equipo ID copiado al portapapeles.";
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo copiar el Equipo ID.\n\n" + ex.Message, "ElraTec",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Activate_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = "Seleccionar licencia ElraTec",
            Filter = "Licencia ElraTec (*.license)|*.license|Todos los archivos (*.*)|*.*"
        };
        // Cancelling the file dialog leaves the window open and unchanged.
        if (dlg.ShowDialog() != true) return;
        if (LicenseService.TryInstallLicense(dlg.FileName, out var msg))
        {
            Activated = true;
            MessageBox.Show(msg, "ElraTec", MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
        else MessageBox.Show(msg, "Licencia no válida", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void Exit_Click(object sender, RoutedEventArgs e) => Close();
}
