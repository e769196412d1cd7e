/*
 * Backs the admin settings panel: it loads restaurant and receipt options from the application's
 * stored settings into the form, and writes them back either on an explicit save or at once when a
 * checkbox toggles. The logo, reset and bulk-tax actions open a short-lived SQLite connection to
 * MainWindow.DatabaseFile for each action. Choosing or creating a database only records the new
 * path in settings and MainWindow.NewDatabase. The reset and new-database actions share one
 * confirmation dialog: the handler writes its prompt into txtMessage, awaits MainDialogHost, and
 * goes on only when DialogYes_Click closes it with true. Menu, customer, order, name and currency
 * changes raise the matching event so other views can reload.
 */
using Microsoft.Win32;
using RestaurantPOS.Resources;
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for AdminSettings.xaml
    /// </summary>
    public partial class AdminSettings : UserControl
    {
        /// <summary>
        /// Raised after a menu import, a menu reset or a bulk tax update, whether or not the
        /// underlying operation succeeded.
        /// </summary>
        public event EventHandler MenuChanged;
        /// <summary>
        /// Raised after a customer import or reset, whether or not the operation succeeded.
        /// </summary>
        public event EventHandler CustomersChanged;
        /// <summary>
        /// Raised by SaveRestaurantInfo_Click only when the entered name differs from the stored
        /// one.
        /// </summary>
        public event EventHandler RestaurantNameChanged;
        /// <summary>
        /// Raised after the orders reset dialog is confirmed, even when the delete failed.
        /// </summary>
        public event EventHandler OrdersChanged;
        /// <summary>
        /// Raised only when the saved currency text actually changes, after MainWindow.currency
        /// already holds the new value.
        /// </summary>
        public event EventHandler CurrencyChanged;

        public AdminSettings()
        {
            InitializeComponent();
            // Set direction based on culture
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                // Mirrors right-to-left UI cultures for the whole panel; the path box is forced
                // back to left-to-right below, because file paths read left to right.
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            // Shows the stored database path, which may be a new file chosen for the next start
            // rather than the one currently open.
            txtDbPath.Text = Properties.Settings.Default.db;
            txtDbPath.FlowDirection = FlowDirection.LeftToRight;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies every stored setting into its control each time the panel loads, so values
            // saved elsewhere are picked up on revisit.
            txtRestaurantName.Text = Properties.Settings.Default.RestaurantName;
            txtSlogan.Text = Properties.Settings.Default.Slogan;
            txtInvoiceVatNo.Text = Properties.Settings.Default.VATNo;
            txtInvoiceHeader.Text = Properties.Settings.Default.InvoiceHeader;
            txtInvoiceFooter.Text = Properties.Settings.Default.InvoiceFooter;
            txtCurrency.Text = Properties.Settings.Default.Currency;
            txtTax.Text = Properties.Settings.Default.Tax.ToString();
            // The logo comes from the database, not from the settings file, so it reflects
            // whatever EditLogo_Click last wrote.
            LoadLogo();
            chkLogo.IsChecked = (Properties.Settings.Default.ShowLogo ? true : false);
            chkVAT.IsChecked = (Properties.Settings.Default.ShowVAT ? true : false);
            chkHeader.IsChecked = (Properties.Settings.Default.ShowHeader ? true : false);
            chkFooter.IsChecked = (Properties.Settings.Default.ShowFooter ? true : false);
            chkPrintQRCode.IsChecked = (Properties.Settings.Default.ShowQR ? true : false);
            chkPrintRestaurantReceipt.IsChecked = (Properties.Settings.Default.PrintRestaurantReceipt ? true : false);
        }

        public void LoadLogo()
        {
            if (ImageHelper.GetLogoFromDatabase(1) != null)
            {
                // Row Id 1 of the Settings table holds the single logo; when it has none, the
                // vector DefaultUserIcon resource is rasterised to 238x238 as a placeholder.
                imageLogo.Source = ImageHelper.GetLogoFromDatabase(1); // 1 is Id in Settings table
            }
            else
            {
                Viewbox viewbox = (Viewbox)FindResource("DefaultUserIcon");
                // Convert Viewbox to ImageSource
                imageLogo.Source = RenderViewboxToImage(viewbox, 238, 238);
            }
        }

        private ImageSource RenderViewboxToImage(FrameworkElement viewbox, double width, double height)
        {
            // The resource viewbox is not in the visual tree, so it has no layout until Measure
            // and Arrange are called here; rendering without them would give an empty bitmap.
            viewbox.Measure(new Size(width, height));
            viewbox.Arrange(new Rect(0, 0, width, height));
            // At 96 DPI one device-independent unit maps to one pixel, so the bitmap is exactly
            // width by height pixels.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(viewbox);
            return renderTarget;
        }

        private void SaveRestaurantInfo_Click(object sender, RoutedEventArgs e)
        {
            //parse Text to double and remove percent symbol
            if (decimal.TryParse(txtTax.Text.Trim().Replace("%", ""), out MainWindow.taxValue)) // 7 in 0.07
            {
                // MainWindow.taxValue holds the fraction used in calculations, while the setting
                // saved below keeps the percent as typed: for "7%" the trimmed text "7" gives
                // taxValue 0.07 and Tax 7; unparsable text sets taxValue to 0.
                MainWindow.taxValue = MainWindow.taxValue / 100;
            }
            else
            {
                MainWindow.taxValue = 0;
            }
            // Comparing first keeps RestaurantNameChanged from firing when the name is saved
            // unchanged.
            if (Properties.Settings.Default.RestaurantName != txtRestaurantName.Text)
            {
                Properties.Settings.Default.RestaurantName = txtRestaurantName.Text;
                RestaurantNameChanged?.Invoke(this, EventArgs.Empty);
            }
            // An empty slogan is replaced by the built-in default text rather than stored blank.
            Properties.Settings.Default.Slogan = (string.IsNullOrEmpty(txtSlogan.Text) ? "Your favorite local spot for unforgettable meals..." : txtSlogan.Text);
            Properties.Settings.Default.VATNo = txtInvoiceVatNo.Text;
            Properties.Settings.Default.InvoiceHeader = txtInvoiceHeader.Text;
            Properties.Settings.Default.InvoiceFooter = txtInvoiceFooter.Text;
            //parse Text to decimal and remove percent symbol
            Properties.Settings.Default.Tax = decimal.Parse(txtTax.Text.Trim().Replace("%", ""));
            // The currency is pushed both to the setting and to the MainWindow static, so the
            // running session uses it before any restart.
            if (Properties.Settings.Default.Currency != txtCurrency.Text)
            {
                Properties.Settings.Default.Currency = txtCurrency.Text;
                MainWindow.currency = txtCurrency.Text;
                CurrencyChanged?.Invoke(this, EventArgs.Empty);
            }

            // Up to this call the changes live only in memory; Save persists all of them together.
            Properties.Settings.Default.Save();
        }

        // vaild number with one . regardless the location .
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Tests the text as it would read after the keystroke is inserted at the caret: with
            // "12" and the caret at the end, typing "." gives "12.", which matches; a second "."
            // gives "12..", which fails, and setting Handled cancels the input.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void txtTax_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clamps the tax to a percentage between 0 and 100 when the box loses focus: "150"
            // becomes "100", and text that does not parse, including an empty box, becomes "0".
            if (double.TryParse(txtTax.Text, out double value))
            {
                if (value < 0) { value = 0; }
                if (value > 100) { value = 100; }
                txtTax.Text = value.ToString();
            }
            else
            {
                txtTax.Text = "0";
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // 1. Default to AppData Roaming folder (safer)
            string defaultPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RestaurantPOS.db");

            // 2. If user already has a path, use that as initial
            if (!string.IsNullOrEmpty(txtDbPath.Text) && File.Exists(txtDbPath.Text))
            {
                // When a valid file is already set, the dialog opens in that file's folder;
                // otherwise it opens in the AppData Roaming folder, or in the Personal folder when
                // that folder does not exist.
                defaultPath = txtDbPath.Text; // current db path, whose folder the dialog opens in
            }

            // 3. Show dialog
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "SQLite Database Files (*.db)|*.db|All files (*.*)|*.*",
                Title = "Select SQLite Database File",
                InitialDirectory = Directory.Exists(Path.GetDirectoryName(defaultPath)) ? Path.GetDirectoryName(defaultPath) : Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            if (fileDialog.ShowDialog() == true)
            {
                // Only the text box changes here; nothing is persisted until SaveButton_Click.
                txtDbPath.Text = fileDialog.FileName;
            }
        }

        // save
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only paths are rejected the same way as empty ones.
            if (!string.IsNullOrWhiteSpace(txtDbPath.Text))
            {
                // The new path takes effect only after a restart, as the snackbar says;
                // underscores in the resource string are turned into line breaks for display.
                MainWindow.NewDatabase = txtDbPath.Text;
                Properties.Settings.Default.db = txtDbPath.Text;
                Properties.Settings.Default.Save();
                MainSnackbar.MessageQueue.Enqueue(Strings.MstDBSavedPleaseRestart.Replace("_", "\n"));
            }
            else
            {
                POSMessageBoxOK.Show("Please select a database file first.");
            }
        }

        private void EditLogo_Click(object sender, RoutedEventArgs e)
        {
            string DatabaseFile = MainWindow.DatabaseFile;
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image files|*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*",
                FilterIndex = 1
            };
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    byte[] imageBytes = File.ReadAllBytes(openFileDialog.FileName);
                    // Writes the raw bytes of the chosen image file as the logo of settings row Id
                    // 1; the image format is not checked.
                    using (var connection = new SQLiteConnection($"Data Source={DatabaseFile};Version=3"))
                    {
                        var command = new SQLiteCommand(DatabaseFile, connection);
                        // INSERT OR REPLACE creates row 1 if it is missing; if it exists, SQLite
                        // deletes it and inserts a new row, so any other columns of that row take
                        // their default values.
                        command.CommandText = "INSERT OR REPLACE INTO Settings (Id, Logo) VALUES (1, @photo)";
                        command.Parameters.Add("@photo", System.Data.DbType.Binary).Value = imageBytes;
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        command.ExecuteNonQuery();
                        if (connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    POSMessageBoxOK.Show(ex.Message);
                }
            }
            // The preview is re-read from the database after the dialog closes, whether or not a
            // file was chosen or the write succeeded.
            imageLogo.Source = ImageHelper.GetLogoFromDatabase(1);
        }

        // Show Logo
        private void ShowLogo_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each show and hide toggle persists its flag immediately and reports any save
                // error in a message box instead of throwing.
                Properties.Settings.Default.ShowLogo = true;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
        // Hide Logo
        private void HideLogo_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowLogo = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        //Show VAT
        private void ShowVAT_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowVAT = true;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
        // Hide VAT
        private void HideVAT_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowVAT = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private async void CreateNewDB_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "SQLite Database (*.db)|*.db|All files (*.*)|*.*",
                Title = "Create New SQLite Database",
                DefaultExt = ".db",
                AddExtension = true
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string dbPath = saveFileDialog.FileName;
                try
                {
                    // CreateFile makes the SQLite file first; CreateDB.CreateNewDB then receives
                    // that path.
                    SQLiteConnection.CreateFile(dbPath);
                    CreateDB.CreateNewDB(dbPath);

                    // This text becomes the body of the shared confirmation dialog; it shows the
                    // new path and the login text for the new database, and asks whether to make
                    // it the default.
                    txtMessage.Text = Strings.MsgDBCreatedSuccessfully + ":\n"
                        + dbPath + "\n" + Strings.StrUsername + ": 'admin' " + Strings.StrPassword + ": 'admin123'.\n\n" 
                        + Strings.MsgSetNewDBasDefaultDB;
                    // show content in DialogHost 

                    var result = await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(MainDialogHost, null);
                    // The new database exists whatever the answer; only a true result from
                    // DialogYes_Click makes it the stored default, and it is used after a restart.
                    if (result is bool b && b)
                    {
                        txtDbPath.Text = dbPath;
                        MainWindow.NewDatabase = dbPath;
                        Properties.Settings.Default.db = dbPath;
                        Properties.Settings.Default.Save();
                        POSMessageBoxOK.Show(Strings.StrNewDBSetAsDefault);
                    }
                }
                catch (Exception ex)
                {
                    POSMessageBoxOK.Show(Strings.MsgErrorCreatingDB + ":\n" + ex.Message);
                }
            }
        }
        // Import and Export Excel
        private void ImportInvExcel_Click(object sender, RoutedEventArgs e)
        {
            // MenuChanged is raised even when the import failed, so listeners reload either way.
            bool success = ExcelDbHelper.ImportExcelToTable("MenuItems");
            MenuChanged?.Invoke(this, EventArgs.Empty);
            ShowMessage(success, Strings.StrImport);
        }

        private void ExportInvExcel_Click(object sender, RoutedEventArgs e)
        {
            bool success = ExcelDbHelper.ExportTableToExcel("MenuItems");
            ShowMessage(success, Strings.StrExport);
        }
        /// <summary>
        /// Same flow as the menu import, applied to the Customers table.
        /// </summary>
        private void ImportCustomersExcel_Click(object sender, RoutedEventArgs e)
        {
            bool success = ExcelDbHelper.ImportExcelToTable("Customers");
            CustomersChanged?.Invoke(this, EventArgs.Empty);
            ShowMessage(success, Strings.StrImport);
        }

        private void ExportCustomersExcel_Click(object sender, RoutedEventArgs e)
        {
            bool success = ExcelDbHelper.ExportTableToExcel("Customers");
            ShowMessage(success, Strings.StrExport);
        }
        // Reset & Import & Export & Reset Confirm
        private async void ResetMenu_Click(object sender, RoutedEventArgs e)
        {
            // The helper asks for confirmation itself; MenuChanged is raised after it returns,
            // whether the user confirmed or not.
            await ResetTableWithAutoincrement("MenuItems");
            MenuChanged?.Invoke(this, EventArgs.Empty);
        }
        private async void ResetCustomers_Click(object sender, RoutedEventArgs e)
        {
            await ResetTableWithAutoincrement("Customers");
            CustomersChanged?.Invoke(this, EventArgs.Empty);
        }
        private async void ResetOrders_Click(object sender, RoutedEventArgs e)
        {
            string dbPath = MainWindow.DatabaseFile;
            // Unlike the single-table reset, this clears both order tables in one transaction, so
            // orders and their items are removed together or not at all.
            txtMessage.Text = Strings.MsgWarningDeleteAllOrders.Replace(":", ":\n");
            
            var result = await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(MainDialogHost, null);
            if (result is bool b && b)
            {
                try
                {
                    using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        conn.Open();

                        using (var transaction = conn.BeginTransaction())
                        {
                            // 1. Delete child rows first
                            using (var cmd = new SQLiteCommand("DELETE FROM OrderItems", conn))
                            {
                                // Children go first so that no OrderItems row still refers to a
                                // deleted order while foreign keys are enforced.
                                cmd.ExecuteNonQuery();
                            }
                            // 2. Reset auto-increment counter for OrderItems (only child)
                            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM sqlite_sequence WHERE name='OrderItems'", conn))
                            {
                                // Removing the sqlite_sequence row makes the next AUTOINCREMENT id
                                // start again at 1; this needs sqlite_sequence to exist, which
                                // SQLite creates only once some table uses AUTOINCREMENT.
                                cmd.ExecuteNonQuery();
                            }
                            // 3. Delete parent rows last
                            using (var cmd = new SQLiteCommand("DELETE FROM Orders", conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                            // 4. Reset auto-increment counter for Orders (only parent)
                            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM sqlite_sequence WHERE name='Orders'", conn))
                            {
                                cmd.ExecuteNonQuery();
                            }

                            // If any statement throws, Commit is never reached and disposing the
                            // transaction rolls back every delete.
                            transaction.Commit();
                        }
                    }

                    POSMessageBoxOK.Show(Strings.MsgOrdersResetSuccessfully);
                }
                catch (Exception ex)
                {
                    POSMessageBoxOK.Show(Strings.MsgResetFailed + ": " + ex.Message);
                }
                // update grids
                OrdersChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private void ExportOrdersExcel_Click(object sender, RoutedEventArgs e)
        {
            bool success = ExcelDbHelper.ExportTableToExcel("Orders");
            // The &= operator evaluates both sides, so OrderItems is exported even when the Orders
            // export failed; the result is true only when both exports succeed.
            success &= ExcelDbHelper.ExportTableToExcel("OrderItems");
            ShowMessage(success, "Export");
        }
        private void ShowMessage(bool success, string operation)
        {
            // Builds a message such as "Export" followed by the localized succeeded or failed
            // word.
            POSMessageBoxOK.Show(operation + " " + (success ? Strings.StrSucceeded : Strings.StrFailed));
        }

        private async Task ResetTableWithAutoincrement(string tableName)
        {
            string dbPath = MainWindow.DatabaseFile;
            // The resource prompt gets a line break after its colon, and its "_" placeholder is
            // replaced by the table name.
            txtMessage.Text = Strings.MsgDeleteAllFromTable.Replace(":", ":\n").Replace("_", tableName);
            var result = await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(MainDialogHost, null);
            if (result is bool b && b)
            {
                try
                {
                    // A declined or dismissed dialog leaves the table untouched and shows no
                    // message.
                    using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        conn.Open();
                        using (SQLiteTransaction transaction = conn.BeginTransaction())
                        {
                            // 1. Delete all rows in the table.
                            using (SQLiteCommand cmd = new SQLiteCommand($"DELETE FROM \"{tableName.Replace("\"", "\"\"")}\"", conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                            // 2. Reset AUTOINCREMENT counter.
                            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM sqlite_sequence WHERE name=@name", conn))
                            {
                                // The value in sqlite_sequence is data, so it is bound as a
                                // parameter; deleting that row restarts the table's ids at 1.
                                cmd.Parameters.AddWithValue("@name", tableName);
                                cmd.ExecuteNonQuery();
                            }
                            // The row deletion and the counter reset commit together; a failure in
                            // either rolls back both when the transaction is disposed.
                            transaction.Commit();
                        }
                    }
                    POSMessageBoxOK.Show(Strings.MstResetCompletedSuccessfully);
                }
                catch (Exception ex)
                {
                    POSMessageBoxOK.Show(Strings.MsgResetFailed + ": " + ex.Message);
                }
            }
        }

        private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            // Closes the nearest DialogHost with true, which becomes the awaited result that every
            // confirmation here checks.
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }

        private void DialogNo_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false, so the awaiting handler skips its action.
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(false, sender as Button);
        }

        private void printRestReceipt_Checked(object sender, RoutedEventArgs e)
        {
            // Sets the in-memory flag used by the current session and the stored setting together,
            // so the choice applies at once and after a restart.
            MainWindow.PrintRestaurantReceipt = true;
            Properties.Settings.Default.PrintRestaurantReceipt = true;
            Properties.Settings.Default.Save();
        }

        private void printRestReceipt_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.PrintRestaurantReceipt = false;
            Properties.Settings.Default.PrintRestaurantReceipt = false;
            Properties.Settings.Default.Save();
        }

        private void chkPrintQRCode_Checked(object sender, RoutedEventArgs e)
        {
            // Like the restaurant-receipt toggle, this keeps MainWindow.PrintQRCode and the stored
            // ShowQR flag in step.
            MainWindow.PrintQRCode = true;
            Properties.Settings.Default.ShowQR = true;
            Properties.Settings.Default.Save();
        }

        private void chkPrintQRCode_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.PrintQRCode = false;
            Properties.Settings.Default.ShowQR = false;
            Properties.Settings.Default.Save();
        }
        private void ShowHeader_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowHeader = true;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void HideHeader_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowHeader = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void ShowFooter_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowFooter = true;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void HideFooter_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ShowFooter = false;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
        private void BackupDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Copies the path stored in settings, which after SaveButton_Click may be the newly
            // chosen file rather than the one currently open.
            string dbPath = Properties.Settings.Default.db;

            try
            {
                if (!File.Exists(dbPath))
                {
                    POSMessageBoxOK.Show(Strings.MsgErrorDBnotFound);
                    return;
                }

                // The suggested file name carries a timestamp in yyyyMMdd_HHmmss form, so repeated
                // backups do not collide by default.
                var saveFileDialog = new SaveFileDialog
                {
                    Title = Strings.StrBackupDatabase,
                    Filter = "Database Files (*.db)|*.db|All files (*.*)|*.*",
                    FileName = $"POSBackup_{DateTime.Now:yyyyMMdd_HHmmss}.db"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // Overwrite is true, so a file already at the chosen target is replaced.
                    File.Copy(dbPath, saveFileDialog.FileName, true);
                    MainSnackbar.MessageQueue.Enqueue(Strings.MsgBackupCompletedSuccessfully);
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(Strings.MsgErrorDuringBackup + ":\n" + ex.Message);
            }
        }

        // Apply Tax to all products
        private void ApplyTax_Click(object sender, RoutedEventArgs e)
        {
            // Unlike SaveRestaurantInfo_Click, no percent sign is stripped, and the value is
            // stored as a percent: 7 is written as 7, not 0.07.
            if (decimal.TryParse(txtTax.Text, out decimal taxValue) && taxValue >= 0 && taxValue <= 100)
            {
                // Confirmation uses a modal POSMessageBox, mirrored for right-to-left cultures
                // like the panel itself.
                var dialog = new POSMessageBox(Strings.MsgApplyThisTaxToAllPproducts);
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    dialog.FlowDirection = FlowDirection.RightToLeft;
                }

                if (dialog.ShowDialog() == true)
                {
                    string dbPath = MainWindow.DatabaseFile;
                    using (SQLiteConnection connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        connection.Open();
                        SQLiteCommand newCommand = connection.CreateCommand();
                        // Having no WHERE clause, the update sets the same tax on every menu item.
                        newCommand.CommandText = @"UPDATE MenuItems SET Tax = @tax;";
                        newCommand.Parameters.AddWithValue("@tax", taxValue);
                        newCommand.ExecuteNonQuery();
                    }
                    MenuChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                POSMessageBoxOK.Show(Strings.StrInvalidValue);
            }
        }
    }
}
