/*
 * Settings window for accent colour, printers and language. On load it marks the saved theme as
 * selected, lists local and connected print queues for two printer choices, and builds a language
 * list from satellite resource folders beside the executable. Colour changes are saved and applied
 * at once. Printer choices are saved and also copied into MainWindow's static fields. A language
 * change is saved and followed by a full restart.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RestaurantPOS
{
    public partial class SettingsWindow : Window
    {
        public string UserName { get; set; }

        public SettingsWindow(string userName)
        {
            InitializeComponent();

            CultureInfo currentCulture = CultureInfo.CurrentUICulture;
            FlowDirection = currentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The window is its own DataContext so XAML can bind to AvailableThemes and UserName.
            this.DataContext = this;

            UserName = userName;

            // The language list stays left-to-right even under an RTL UI culture.
            LanguageComboBox.FlowDirection = FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Names must equal the saved Color setting exactly for CheckColor to find a theme; the
        /// colour strings are parsed by AppTheme.ColorBrush.
        /// </summary>
        public List<AppTheme> AvailableThemes { get; } = new List<AppTheme>
        {
            new AppTheme("Purple", "#9C27B0"),
            new AppTheme("Deep Purple", "#673AB7"),
            new AppTheme("Indigo", "#5C6BC0"),
            new AppTheme("Teal", "#26A69A"),
            new AppTheme("Blue", "#42A5F5"),
            new AppTheme("Green", "#66BB6A"),
            new AppTheme("Red", "#F44336"),
            new AppTheme("Pink", "#E91E63"),
            new AppTheme("Light Blue", "#03A9F4"),
            new AppTheme("Cyan", "#00BCD4"),
            new AppTheme("Light Green", "#8BC34A"),
            new AppTheme("Lime", "#CDDC39"),
            new AppTheme("Amber", "#FFC107"),
            new AppTheme("Orange", "#FF9800"),
            new AppTheme("Deep Orange", "#FF5722"),
            new AppTheme("Brown", "#795548"),
            new AppTheme("Gray", "#9E9E9E"),
            new AppTheme("Blue Grey", "#607D8B")
        };

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckColor();
            LoadPrinters();
            LoadLanguages();
        }

        private void CheckColor()
        {
            string savedColor = Properties.Settings.Default.Color;
            // If the saved name matches no theme, nothing is marked and AppTheme.SelectedColor
            // keeps its previous value.
            AppTheme selectedTheme = AvailableThemes.FirstOrDefault(theme => theme.Name == savedColor);
            if (selectedTheme != null)
            {
                // Setting IsSelected to true stores this theme's name in AppTheme.SelectedColor
                // through the property callback.
                selectedTheme.IsSelected = true;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the name last recorded by AppTheme's IsSelected callback rather than anything
            // taken from the sender.
            Properties.Settings.Default.Color = AppTheme.SelectedColor;
            Properties.Settings.Default.Save();
            POSTheme.ApplyColor(Properties.Settings.Default.Color);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // The text tested is the current text with the typed input inserted at the caret. For
            // example, "1.5" passes, while "1.5." fails both patterns: the second allows at most
            // one dot, and the first allows only a leading dot followed by digits.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LoadPrinters()
        {
            // The preview option is listed first in both boxes, ahead of the real printers.
            cmbPrinter1.Items.Add("Show Print Preview Dialog");
            cmbPrinter2.Items.Add("Show Print Preview Dialog");

            using LocalPrintServer printServer = new LocalPrintServer();
            // Both local and connected queues are listed, and each queue is disposed once its name
            // has been copied.
            using var printers = printServer.GetPrintQueues(new[]
            {
                EnumeratedPrintQueueTypes.Local,
                EnumeratedPrintQueueTypes.Connections
            });
            foreach (PrintQueue printer in printers)
            {
                cmbPrinter1.Items.Add(printer.Name);
                cmbPrinter2.Items.Add(printer.Name);
                printer.Dispose();
            }

            // Selecting by string works only when the saved name is one of the listed entries.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.ThermalPrinter1))
            {
                cmbPrinter1.SelectedItem = Properties.Settings.Default.ThermalPrinter1;
            }

            if (!string.IsNullOrEmpty(Properties.Settings.Default.ThermalPrinter2))
            {
                cmbPrinter2.SelectedItem = Properties.Settings.Default.ThermalPrinter2;
            }
        }

        private void SavePrinter_Click(object sender, RoutedEventArgs e)
        {
            // Reads Text, not SelectedItem, so whatever each box displays is what gets saved.
            Properties.Settings.Default.ThermalPrinter1 = cmbPrinter1.Text;
            Properties.Settings.Default.ThermalPrinter2 = cmbPrinter2.Text;
            Properties.Settings.Default.Save();

            MainWindow.Printer1 = cmbPrinter1.Text;
            MainWindow.Printer2 = cmbPrinter2.Text;

            // ?? supplies an empty message if the resource lookup returns null.
            MainSnackbar.MessageQueue.Enqueue(RestaurantPOS.Resources.Strings.StrDefaultPrintersSetSuccessfully ?? "");
        }

        /// <summary>
        /// Code is what gets saved to the Language setting; DisplayName is what the list shows.
        /// </summary>
        private class LanguageItem
        {
            public string Code { get; set; }
            public string DisplayName { get; set; }
        }

        private void LoadLanguages()
        {
            List<LanguageItem> languages = new List<LanguageItem>();

            // Add default English option (using key 'en')
            languages.Add(new LanguageItem
            {
                Code = "en",
                DisplayName = "Default (English)"
            });

            // Scan subfolders for satellite resource assemblies
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            // A subfolder becomes a language entry only if CultureInfo accepts its name and it
            // contains the entry assembly's .resources.dll; for example, a folder "fr" holding
            // that file is listed under its native name.
            foreach (string directory in Directory.GetDirectories(basePath))
            {
                string cultureName = Path.GetFileName(directory);

                try
                {
                    CultureInfo culture = new CultureInfo(cultureName);

                    // Check if satellite assembly exists
                    string satelliteAssemblyPath = Path.Combine(directory, Assembly.GetEntryAssembly().GetName().Name + ".resources.dll");
                    if (File.Exists(satelliteAssemblyPath))
                    {
                        languages.Add(new LanguageItem
                        {
                            Code = cultureName,
                            DisplayName = culture.NativeName
                        });
                    }
                }
                catch (CultureNotFoundException)
                {
                    // Skip invalid culture folders
                    continue;
                }
            }

            LanguageComboBox.ItemsSource = languages;

            // Set the currently selected language
            string savedLang = Properties.Settings.Default.Language;
            var selectedLang = languages.FirstOrDefault(l => l.Code == savedLang);
            // Falls back to the English entry, which is always added first, when the saved code is
            // not in the list.
            LanguageComboBox.SelectedItem = selectedLang ?? languages.First();
        }

        private void SaveLanguage_Click(object sender, RoutedEventArgs e)
        {
            if (LanguageComboBox.SelectedItem is LanguageItem selectedLang)
            {
                Properties.Settings.Default.Language = selectedLang.Code;
                Properties.Settings.Default.Save();
                // Uses CultureInfo.CurrentUICulture, which saving the setting does not change; the
                // restart that follows applies the new language.
                ApplyFlowDirection();
                AppHelper.FullRestart();
            }
        }

        private void ApplyFlowDirection()
        {
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
        }
    }
}
