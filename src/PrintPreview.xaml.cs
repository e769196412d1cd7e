/*
 * Shows a grid taken from another window so the user can check it, zoom it with the mouse wheel,
 * pick a printer and print one or more copies. On load it lists the local and connected print
 * queues, then moves the grid under its own gridInvoice, removing it from its old panel first.
 * Saving a printer writes the same name to both thermal printer settings and to MainWindow's two
 * printer fields, so later invoices print directly. The copies box accepts only typed digits and
 * blocks clipboard shortcuts.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Globalization;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RestaurantPOS
{
    public partial class PrintPreview : Window
    {
        /// <summary>
        /// Starts as an empty grid and is replaced by the caller's grid in the constructor. That
        /// grid is what gets shown and printed.
        /// </summary>
        Grid innerGrid = new Grid();

        public PrintPreview(Grid grid)
        {
            InitializeComponent();
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            var primaryScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            var primaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            // The window takes 65% of each screen dimension; on a 1080-pixel-high screen that is
            // 702.
            this.Height = primaryScreenHeight * 0.65;
            this.Width = primaryScreenWidth * 0.65;
            innerGrid = grid;
            this.PreviewMouseWheel += Window_PreviewMouseWheel;
        }
        /// <summary>
        /// Every wheel event moves the zoom by a fixed 0.1 whatever the size of Delta. ScaleY
        /// copies ScaleX so the aspect ratio is kept.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Adjust this to control the zoom speed
            double zoomSpeed = 0.1;

            // Scroll up to zoom in
            if (e.Delta > 0)
            {
                ZoomTransform.ScaleX += zoomSpeed;
            }
            // Scroll down to zoom out
            else
            {
                ZoomTransform.ScaleX -= zoomSpeed;
            }

            // Limit the zoom level to avoid excessive zooming
            ZoomTransform.ScaleX = System.Math.Max(0.2, System.Math.Min(3.0, ZoomTransform.ScaleX));
            ZoomTransform.ScaleY = ZoomTransform.ScaleX;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The printers are listed before the grid is moved in. Any exception here closes
                // the preview.
                AddPrinters();
                blPrinterSaved.Visibility = Visibility.Hidden;
                AddInvoiceGridToMainGrid();
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
                this.Close();
            }
        }

        private void AddInvoiceGridToMainGrid()
        {
            try
            {
                // A WPF element can have only one logical parent, so the grid is taken out of its
                // old panel before it is added here. The old panel is set to top alignment.
                Panel parent = LogicalTreeHelper.GetParent(innerGrid) as Panel;
                if (parent != null)
                {
                    parent.Children.Remove(innerGrid);
                    parent.VerticalAlignment = VerticalAlignment.Top;
                    gridInvoice.Children.Add(innerGrid);
                }
                else
                    gridInvoice.Children.Add(innerGrid);
            }
            catch(Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void AddPrinters()
        {
            try
            {
                using LocalPrintServer printServer = new LocalPrintServer();
                // Both local and connected queues are listed. Each queue is disposed right after
                // its name is read, and the collection and server are disposed by their using
                // declarations.
                using var queues = printServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                foreach (var item in queues)
                {
                    cmbPrinters.Items.Add(item.Name);
                    item.Dispose();
                }
            }
            catch(Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
                Close();
            }
        }

        private void SavePrinter_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection shows a message for two seconds.
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                blPrinterSaved.Text = RestaurantPOS.Resources.Strings.StrPleaseSelectValidPrinter;
                blPrinterSaved.Visibility = Visibility.Visible;
                // The delay continuation can run off the UI thread, so the label change goes
                // through Dispatcher.Invoke.
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => { blPrinterSaved.Visibility = Visibility.Hidden; });
                });
                return;
            }

            // The same printer becomes both the customer and restaurant printer, in the saved
            // settings and in the running MainWindow fields.
            Properties.Settings.Default.ThermalPrinter1 = cmbPrinters.Text;
            Properties.Settings.Default.ThermalPrinter2 = cmbPrinters.Text;
            Properties.Settings.Default.Save();
            MainWindow.Printer1 = cmbPrinters.Text;
            MainWindow.Printer2 = cmbPrinters.Text;

            blPrinterSaved.Text = RestaurantPOS.Resources.Strings.StrDefaultPrinterSaved;
            blPrinterSaved.Visibility = Visibility.Visible;
            Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() => { blPrinterSaved.Visibility = Visibility.Hidden; });
            });
        }
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(cmbPrinters.Text))
            {
                blPrinterSaved.Text = RestaurantPOS.Resources.Strings.StrPleaseSelectValidPrinter;
                blPrinterSaved.Visibility = Visibility.Visible;
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => { blPrinterSaved.Visibility = Visibility.Hidden; });
                });
                return;
            }

            // The copy count is checked through IsPositiveInt, so 0 shows the invalid-number
            // message instead of printing.
            int copies = txtCopies.Value;

            if (IsPositiveInt(copies.ToString()))
            {
                for (int i = 0; i < copies; i++)
                {
                    // Each copy is a separate direct print job of the previewed grid. The preview
                    // closes after the last one.
                    PrinterHelper.PrintGridDirectly(innerGrid, cmbPrinters.Text);
                }
                Close();
            }
            else
            {
                blPrinterSaved.Text = RestaurantPOS.Resources.Strings.StrSelectValidNumber;
                blPrinterSaved.Visibility = Visibility.Visible;
                Task.Delay(2000).ContinueWith(_ =>
                {
                    this.Dispatcher.Invoke(() => { blPrinterSaved.Visibility = Visibility.Hidden; });
                });
            }
        }

        /// <summary>
        /// True only for text that parses as an int above zero: "3" passes, while "0", "-1" and
        /// "abc" fail.
        /// </summary>
        public bool IsPositiveInt(string input)
        {
            if (int.TryParse(input, out int result) && result > 0)
                return true;
            else
                return false;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            // Marking the event handled drops any typed text that contains a non-digit, so "5" is
            // accepted but "-" or "." is not.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtCopies_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C, Ctrl+V and Ctrl+X are swallowed so non-digit text cannot be pasted into the
            // copies box, which the text filter above would not catch.
            if (Keyboard.Modifiers == ModifierKeys.Control &&
                (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X))
            {
                e.Handled = true;
            }
            // Shift+Insert, Ctrl+Insert and Shift+Delete are the other paste, copy and cut
            // shortcuts, and are blocked too. The modifier must match exactly, so adding Alt lets
            // the key through.
            if ((e.Key == Key.Insert) && Keyboard.Modifiers == ModifierKeys.Shift ||
                (e.Key == Key.Insert) && Keyboard.Modifiers == ModifierKeys.Control ||
                (e.Key == Key.Delete) && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
            }
        }
    }
}
