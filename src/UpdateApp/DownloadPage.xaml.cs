/*
 * When the page loads, the code picks an existing temporary folder, deletes any earlier copy of
 * the installer file there, and downloads a new copy in the background from the configured update
 * URL. Progress events move the progress bar, and the completion event starts the downloaded file
 * and ends this process. Each handler catches its exceptions and navigates to a message page
 * showing the error text. The folder must be chosen before the download starts, because each later
 * step builds the file path from the shared path field.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace RestaurantPOS.UpdateApp
{
    /// <summary>
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage : Page
    {
        /// <summary>
        /// Folder for the downloaded file, ending in a backslash so the file name can be appended
        /// directly; it stays empty until Page_Loaded sets it.
        /// </summary>
        private string path = string.Empty;
        public DownloadPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try 
            {
                // Folders are tried in order: the fixed Windows temp folder, then the user's temp
                // path, then a Temp folder on the system drive's root, created if missing; a
                // system folder of C:\Windows\System32 gives root C:\ and so C:\Temp\.
                if (Directory.Exists("C:\\Windows\\Temp\\"))
                {
                    path = "C:\\Windows\\Temp\\";
                }
                else if (Directory.Exists(System.IO.Path.GetTempPath()))
                {
                    path = System.IO.Path.GetTempPath();
                }
                else
                {
                    string root_path = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    string temp_path = root_path + "Temp\\";
                    if (!Directory.Exists(temp_path))
                    {
                        Directory.CreateDirectory(temp_path);
                    }
                    path = temp_path;
                }
                StartDownloadint();
            }
            catch(Exception err)
            {
                NavigationService?.Navigate(new MessagePage(err.Message, "Ok"));
            }
        }

        private void StartDownloadint()
        {
            try
            {
                // If deleting the old copy throws, the catch below shows the error and no download
                // is started.
                if (File.Exists(path + "RestaurantPOS.exe"))
                {
                    File.Delete(path + "RestaurantPOS.exe");
                }
                WebClient client = new WebClient();
                client.DownloadProgressChanged += client_DownloadProgressChanged;
                client.DownloadFileCompleted += client_DownloadFileCompleted;
                // This call returns at once, and the two handlers report progress and completion.
                client.DownloadFileAsync(new Uri(Properties.Settings.Default.UpdateDownloadUrl), path + "RestaurantPOS.exe");
            }
            catch (Exception err)
            {
                NavigationService?.Navigate(new MessagePage(err.Message, "Ok"));
            }
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Without a content length the share received is unknown
                if (e.TotalBytesToReceive <= 0)
                    return;
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double persentage = bytesIn / totalBytes * 100;
                progressBar.Value = int.Parse(Math.Truncate(persentage).ToString());
            }
            catch (Exception err)
            {
                NavigationService?.Navigate(new MessagePage(err.Message, "Ok"));
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // A failed or cancelled download leaves no installer to start
                if (e.Error != null)
                {
                    NavigationService?.Navigate(new MessagePage(e.Error.Message, "Ok"));
                    return;
                }
                Process.Start(path + "RestaurantPOS.exe");
                // Ends this process with exit code 1 as soon as the downloaded file has been
                // started.
                Environment.Exit(1);
            }
            catch (Exception err)
            {
                NavigationService?.Navigate(new MessagePage(err.Message, "Ok"));
            }
        }
    }
}
