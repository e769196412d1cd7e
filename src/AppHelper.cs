/*
 * Asks the user to confirm a restart. If they agree, it launches a new copy of the running
 * executable and shuts this one down; otherwise it reports that the restart was cancelled.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace RestaurantPOS
{
    public static class AppHelper
    {
        public static void FullRestart()
        {
            var box = new POSMessageBox(Resources.Strings.StrRestartApp);

            // The confirm box is mirrored only when the current UI culture reads right to left.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                box.FlowDirection = FlowDirection.RightToLeft;
            }

            var result = box.ShowDialog();

            // ShowDialog returns bool?, so a false result and a null result both go to the cancel
            // branch.
            if (result == true)
            {
                try
                {
                    // MainModule.FileName is the full path of the running executable, so the same
                    // build starts again, with no command-line arguments.
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName);

                    Thread.Sleep(300);
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    // On failure this instance keeps running and shows the exception text.
                    MessageBox.Show(Resources.Strings.StrFailedToRestartApplication + ":\n" + ex.Message,
                            Resources.Strings.StrRestartError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                POSMessageBoxOK.Show(Resources.Strings.StrRestartCanceled);
            }
        }
    }
}
