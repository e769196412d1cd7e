/*
 * Gates startup by applying the saved language and theme, then refusing to run unless the registry
 * shows the program was installed on this same machine. It then initializes the database and
 * checks the license. While the license and trial dialogs are open, shutdown is explicit; once
 * they pass, closing the main window ends the app. Each failed check clears StartupUri and shuts
 * down, so no main window opens. On exit, open orders are saved through the shared runtime state.
 */
using RestaurantPOS.Licensing;
using RestaurantPOS.Services;
using System.Windows;
using Microsoft.Win32;

namespace RestaurantPOS;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        string language = RestaurantPOS.Properties.Settings.Default.Language;
        CultureHelper.SetCulture(language);
        POSTheme.ApplyColor(RestaurantPOS.Properties.Settings.Default.Color);
        POSTheme.ThemeBase();

        if (!VerifyInstalledMachine())
        {
            MessageBox.Show("Esta copia de GP-PosPRO no fue instalada correctamente en este equipo.\n\nEjecute GP-PosPRO-Setup.exe para instalar el programa.", "GP-PosPRO", MessageBoxButton.OK, MessageBoxImage.Error);
            StartupUri = null;
            Shutdown();
            return;
        }
        DatabaseService.Initialize();
        base.OnStartup(e);
        // This must be set before any dialog appears. Under the default mode, closing the license
        // or trial window would end the application before the main window from StartupUri opens.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var settings = LicenseService.Check();
        if (settings.Expired)
        {
            var license = new LicenseWindow(settings);
            if (license.ShowDialog() != true || !license.Activated)
            {
                StartupUri = null;
                Shutdown();
                return;
            }
            // The license is read again after activation so the Licensed check below sees the new
            // state.
            settings = LicenseService.Check();
        }
        if (!settings.Licensed)
        {
            if (new TrialNoticeWindow(settings).ShowDialog() != true)
            {
                StartupUri = null;
                Shutdown();
                return;
            }
        }
        ShutdownMode = ShutdownMode.OnMainWindowClose;
    }

    private static bool VerifyInstalledMachine()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GP-PosPRO");
            string? flag = key?.GetValue("InstalledBySetup")?.ToString();
            string? installedGuid = key?.GetValue("InstalledMachineGuid")?.ToString();
            using var machineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            string? currentGuid = machineKey?.GetValue("MachineGuid")?.ToString();
            // Passes only when the setup flag is exactly "1" and the stored machine GUID equals
            // the current one, ignoring case. A missing key, a blank value, a GUID from another
            // machine, or any registry exception gives false.
            return flag == "1" &&
                   !string.IsNullOrWhiteSpace(installedGuid) &&
                   !string.IsNullOrWhiteSpace(currentGuid) &&
                   string.Equals(installedGuid, currentGuid, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Save errors are swallowed so exit still completes. MainViewModel may be null when
        // startup ended before a main window existed.
        try { PosRuntimeState.MainViewModel?.PersistOpenOrders(); } catch { }
        base.OnExit(e);
    }
}
