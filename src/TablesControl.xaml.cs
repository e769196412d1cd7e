using MaterialDesignThemes.Wpf;
using RestaurantPOS.Resources;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for TablesControl.xaml
    /// </summary>
    public partial class TablesControl
    {
        private DispatcherTimer? _snackbarTimer;

        public event EventHandler<IdEventArgs> BookTable;
        public event EventHandler GoToPOSRequested;
        private class Tables
        {
            public int Id { get; set; }
            public int OrderNumber { get; set; }
            public int TableNumber { get; set; }
            public string Availability { get; set; }
            public string GuestName { get; set; }
        }
        /// <summary>
        /// Holds at most one row per table number: its newest order.
        /// </summary>
        List<Tables> tables = new List<Tables>();

        public TablesControl()
        {
            InitializeComponent();
            ApplyRightToLeft();
            // LoadTableList must fill the tables list before LoadItems reads it.
            LoadTableList();
            LoadItems();
        }
        private void ApplyRightToLeft()
        {
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void TableControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only fills the text box. The grid is built from the setting in the constructor.
            txtNumberOfTables.Text = Properties.Settings.Default.NumberOfTables.ToString();
        }
        private void LoadTableList()
        {
            try
            {
                string _databaseFile = MainWindow.DatabaseFile;
                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={_databaseFile};Version=3;"))
                {
                    conn.Open();

                    SQLiteCommand command = conn.CreateCommand();
                    // For each non-empty table number, only the order with the highest id is kept.
                    // Rows with an empty table number fail the subquery's equality test.
                    command.CommandText = @"SELECT o.id, o.OrderNumber, o.TableNumber, o.TableAvailability, o.CustomerDetails, o.CreatedAt
                                FROM Orders o
                                WHERE o.TableNumber IS NOT NULL
                                  AND o.id = (
                                      SELECT MAX(o2.id)
                                      FROM Orders o2
                                      WHERE o2.TableNumber = o.TableNumber AND o2.TableNumber IS NOT NULL AND o2.TableNumber != '');";

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tables.Add(new Tables
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                OrderNumber = Convert.ToInt32(reader["OrderNumber"]),
                                TableNumber = Convert.ToInt32(reader["TableNumber"]),
                                Availability = reader["TableAvailability"].ToString(),
                                GuestName = reader["CustomerDetails"].ToString()
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message + " Error Line: TablesControl: 94");
            }
        }

        private void LoadItems()
        {
            // A count of zero or less draws no tables.
            if (Properties.Settings.Default.NumberOfTables < 1 || tables == null)
                return;
            for (int t = 1; t <= Properties.Settings.Default.NumberOfTables; t++)
            {
                // Table numbers above NumberOfTables are never shown, even when they have orders.
                var table = tables.LastOrDefault(entry => entry.TableNumber == t);
                if (table == null || tables.Count == 0)
                {
                    // A table with no order gets its table number as the TableItem id. The else
                    // branch uses the order's id instead.
                    TableItem tableItem = new TableItem(t);
                    tableItem.tbTableNumber.Text = t.ToString("00");
                    tableItem.tbIsAvailable.Text = Strings.StrAvailable;
                    tableItem.tbReservedTo.Text = string.Empty;
                    // Zero height hides the pay link while keeping it in the layout.
                    tableItem.Hyperlink_PayNow.Height = 0;
                    tableItem.Hyperlink_EditTable.Visibility = Visibility.Collapsed;
                    tableItem.BookTable += bookTable;
                    tableItem.ReleaseTable += ReleaseTable;
                    tableItem.ChangeTable += ChangeTableNumber;
                    tableItem.SnackbarMessage += (s) => ShowSnackbar(s, 3000);
                    GridTableItems.Children.Add(tableItem);

                }
                else
                {
                    TableItem tableItem = new TableItem(table.Id);
                    tableItem.tbTableNumber.Text = t.ToString("00");
                    // Only "No" marks a table occupied. Any other value leaves the status text as
                    // TableItem sets it.
                    if (table.Availability == "No")
                    {
                        tableItem.tbIsAvailable.Text = Strings.StrOccupied + ": " + Strings.StrOrderNumber + " " + table.OrderNumber;
                        tableItem.tbReservedTo.Text = table.GuestName ?? string.Empty;
                        tableItem.tbIsAvailable.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#8E0038");
                        tableItem.borderBackground.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#8E0038");
                    }
                    else
                    {
                        tableItem.Hyperlink_PayNow.Height = 0;
                        tableItem.Hyperlink_EditTable.Visibility = Visibility.Collapsed;
                    }
                    tableItem.BookTable += bookTable;
                    tableItem.ReleaseTable += ReleaseTable;
                    tableItem.ChangeTable += ChangeTableNumber;
                    tableItem.SnackbarMessage += (s) => ShowSnackbar(s, 3000);
                    GridTableItems.Children.Add(tableItem);
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (int.TryParse(txtNumberOfTables.Text, out int result))
                {
                    // Values of 26 or more are rejected. The grid is not rebuilt here, so a new
                    // count shows on the next refresh or a new control.
                    if (result < 26)
                    {
                        Properties.Settings.Default.NumberOfTables = int.Parse(txtNumberOfTables.Text);
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        ShowSnackbar(Strings.MsgMaximumAllowedNumberExceeded, 3000);
                    }
                }
                else
                {
                    ShowSnackbar(Strings.MsgEnterValidNumber, 3000);
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {

            RefreshItems();
        }

        private async void ReleaseAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtMessage.Text = Strings.MsgReleaseAllTables;
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                }
                // Only a true result confirms. DialogYes_Click closes with true; any other close,
                // including null, cancels.
                var result = await DialogHostEx.ShowDialog(MainDialogHost, null) as bool?;

                // Handle result
                if (result == true)
                {
                    string _databaseFile = MainWindow.DatabaseFile;
                    using (var connection = new SQLiteConnection($"Data Source={_databaseFile};Version=3;"))
                    {
                        connection.Open();
                        // No WHERE clause: every order row is set to 'Yes', freeing all tables.
                        string updateQuery = "UPDATE Orders SET TableAvailability = 'Yes'";
                        var cmd = new SQLiteCommand(updateQuery, connection);
                        cmd.ExecuteNonQuery();
                    }
                    RefreshItems();
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
        public void RefreshItems()
        {
            // Both are cleared first, because LoadTableList and LoadItems only append.
            tables.Clear();
            GridTableItems.Children.Clear();
            LoadTableList();
            LoadItems();
        }

        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects typed input that contains any non-digit.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }
        public async void bookTable(object sender, IdEventArgs e)
        {
            txtMessage.Text = Strings.StrBook + " " + Strings.StrTable + ": " + e.TableNumber.ToString();
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                txtMessage.FlowDirection = FlowDirection.RightToLeft;
            }
            var result = await DialogHostEx.ShowDialog(MainDialogHost, null) as bool?;

            if (result == true)
            {
                // BookTable is raised before GoToPOSRequested, so listeners have the table before
                // the view switches.
                BookTable?.Invoke(this, new IdEventArgs(e.TableNumber));
                GoToPOSRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        public async void ReleaseTable(object sender, IdEventArgs e)
        {
            try
            {
                txtMessage.Text = Strings.StrRelease + " " + Strings.StrTable + ": " + e.TableNumber.ToString();
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;
                }
                var result = await DialogHostEx.ShowDialog(MainDialogHost, null) as bool?;
                if (result == true)
                {
                    string _databaseFile = MainWindow.DatabaseFile;
                    using (SQLiteConnection conn = new SQLiteConnection($"Data Source={_databaseFile};Version=3;"))
                    {
                        conn.Open();

                        // Frees every order row with this table number, not only the newest.
                        string updateQuery = "UPDATE Orders SET TableAvailability = 'Yes' WHERE TableNumber = @tableNo";
                        var cmd = new SQLiteCommand(updateQuery, conn);
                        cmd.Parameters.AddWithValue("@tableNo", e.TableNumber);
                        cmd.ExecuteNonQuery();
                    }
                    RefreshItems();
                }
            }
            catch (Exception ex)
            {
                POSMessageBoxOK.Show(ex.Message);
            }
        }
        public async void ChangeTableNumber(int id)
        {
            // The id can be a table number or an order id, depending on how LoadItems built the
            // item.
            InputMessageBox dlg = new InputMessageBox(null) { Id = id };
            var result = await ShowDialogAsync(dlg);

            if (result == true)
                RefreshItems();
        }

        /// <summary>
        /// Only IDialog content can complete the task. Its CloseRequested hides the overlay, clears
        /// the content and passes the result through.
        /// </summary>
        public Task<bool?> ShowDialogAsync(UIElement content)
        {
            var tcs = new TaskCompletionSource<bool?>();
            DialogContent.Content = content;
            DialogOverlay.Visibility = Visibility.Visible;

            if (content is IDialog dlg)
            {
                dlg.CloseRequested += result =>
                {
                    DialogOverlay.Visibility = Visibility.Collapsed;
                    DialogContent.Content = null;
                    tcs.SetResult(result);
                };
            }

            return tcs.Task;
        }

        // Snackbar 
        public void ShowSnackbar(string message, int milliseconds = 3000)
        {
            SnackbarText.Text = message;
            Snackbar.Visibility = Visibility.Visible;

            // Fade in
            Snackbar.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));

            // The previous timer is stopped so an earlier message's tick cannot hide this one
            // early.
            _snackbarTimer?.Stop();
            _snackbarTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _snackbarTimer.Tick += (s, e) =>
            {
                _snackbarTimer.Stop();
                var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200));
                // Collapsed only after the fade-out finishes, so the hidden snackbar takes no
                // layout space.
                fadeOut.Completed += (_, _) => Snackbar.Visibility = Visibility.Collapsed;
                Snackbar.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            };
            _snackbarTimer.Start();
        }
    }

}
