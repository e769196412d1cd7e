/*
 * Lists, searches, adds, edits and deletes restaurant menu items stored in the MenuItems table of
 * the SQLite file named by MainWindow.DatabaseFile, and shows them in a DataGrid whose price
 * column is rebound through a currency converter once the control loads. Every write opens its own
 * connection, then calls LoadMenuItems so that allMenuItems and the grid show the table again, and
 * most writes raise ItemChanged so that listeners can refresh. Edits and deletes first show a
 * yes/no dialog whose buttons close it with true or false. OrderNumberGenerator in the same file
 * hands out four-digit order numbers that start again each day.
 */
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Converters;
using RestaurantPOS.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RestaurantPOS
{
    public partial class MenuManagementControl : UserControl
    {
        /// <summary>
        /// Holds the rows from the latest LoadMenuItems call and is the grid's ItemsSource, so
        /// in-grid edits change these objects directly.
        /// </summary>
        private List<MenuItem> allMenuItems = new List<MenuItem>();
        /// <summary>
        /// Raised after a successful add, a confirmed edit, a confirmed delete and a save-all, but
        /// not when an add is rejected as a duplicate.
        /// </summary>
        public event EventHandler ItemChanged;
        public MenuManagementControl()
        {
            InitializeComponent();
            // The grid is filled here, before Loaded fires, so the converter applied later has to
            // refresh rows that already exist.
            LoadMenuItems();
        }

        /// <summary>
        /// The currency code is read once, when the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Create converter with current currency
            var converter = new CurrencyCodeConverter { CurrencyCode = Properties.Settings.Default.Currency };

            // Apply to grid
            ApplyCurrencyConverterToGrid(menuItemsGrid, converter);
        }

        /// <summary>
        /// Only text columns whose string header contains "Price" in any letter case are changed. A
        /// new Binding is built because WPF does not allow a binding to be modified once it is in
        /// use, and the path, mode, format, trigger and fallback values are copied onto it.
        /// </summary>
        private void ApplyCurrencyConverterToGrid(DataGrid grid, IValueConverter converter)
        {
            foreach (var column in grid.Columns.OfType<DataGridTextColumn>())
            {
                // The Price column is identified by its header text
                var header = column.Header as string;
                if (header != null && header.IndexOf("Price", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var binding = column.Binding as Binding;
                    if (binding != null)
                    {
                        // Create new binding with converter, preserving original settings
                        var newBinding = new Binding(binding.Path.Path)
                        {
                            Mode = binding.Mode,
                            Converter = converter,
                            StringFormat = binding.StringFormat,
                            UpdateSourceTrigger = binding.UpdateSourceTrigger,
                            FallbackValue = binding.FallbackValue,
                            TargetNullValue = binding.TargetNullValue
                        };

                        column.Binding = newBinding;
                    }
                }
            }

            // Force refresh
            grid.Items.Refresh();
        }


        /// <summary>
        /// An empty searchTerm loads every row. Any exception, such as a missing column, ends in
        /// the database-structure message and leaves the grid empty.
        /// </summary>
        private void LoadMenuItems(string searchTerm = "")
        {
            try
            {
                allMenuItems.Clear();
                // allMenuItems is the same List instance each time, so ItemsSource is cleared
                // first to make the later assignment rebind the grid.
                menuItemsGrid.ItemsSource = null;

                string databaseFile = MainWindow.DatabaseFile;

                using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFile + ";Version=3;"))
                {
                    conn.Open();

                    var cmd = conn.CreateCommand();
                    string query = "SELECT * FROM MenuItems;";
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        // For example, the search "tea" gives "SELECT * FROM MenuItems where Name
                        // like @search or Category like @search;" with @search set to "%tea%", so
                        // it matches the text anywhere in the name or the category.
                        query = query.Replace("MenuItems", "MenuItems where Name like @search or Category like @search");
                        cmd.Parameters.AddWithValue("@search", "%" + searchTerm + "%");
                    }
                    cmd.CommandText = query;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            allMenuItems.Add(new MenuItem
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString(),
                                Category = reader["Category"].ToString(),
                                Price = Convert.ToDecimal(reader["Price"]),
                                Tax = Convert.ToDecimal(reader["Tax"]),
                                Stock = Convert.ToInt32(reader["Stock"])
                            });
                        }
                    }

                    menuItemsGrid.ItemsSource = allMenuItems;
                }
            }
            catch (Exception)
            {
                POSMessageBoxOK.Show("Menu Management: Please update the database structure from the login screen.");
            }
        }

        public void UpdateInventoryItems()
        {
            LoadMenuItems();
        }

        /// <summary>
        /// Returns false without inserting when the name is already taken, so the caller keeps the
        /// entered text. A database error is not caught here and reaches the caller.
        /// </summary>
        private bool AddMenuItem(string name, string category, decimal price, int stock, decimal tax)
        {
            string databaseFile = MainWindow.DatabaseFile;
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFile + ";Version=3;"))
            {
                conn.Open();

                // Check if item already exists (case-insensitive)
                var checkCmd = conn.CreateCommand();
                // Both sides are lower-cased, so "Tea" is rejected when "tea" exists.
                checkCmd.CommandText = "SELECT CASE WHEN EXISTS (SELECT 1 FROM MenuItems WHERE LOWER(Name) = LOWER(@name)) THEN 1 ELSE 0 END";
                checkCmd.Parameters.AddWithValue("@name", name);

                int exists = Convert.ToInt32(checkCmd.ExecuteScalar());

                if (exists == 1)
                {
                    POSMessageBoxOK.Show("Item: '" + name + "' already exists!");
                    return false;
                }

                // If not exists, insert new item
                var insertCmd = conn.CreateCommand();
                insertCmd.CommandText = "INSERT INTO MenuItems (Name, Category, Price, Tax, Stock) VALUES (@name, @category, @price, @tax, @stock)";
                insertCmd.Parameters.AddWithValue("@name", name);
                insertCmd.Parameters.AddWithValue("@category", category);
                insertCmd.Parameters.AddWithValue("@price", price);
                insertCmd.Parameters.AddWithValue("@tax", tax);
                insertCmd.Parameters.AddWithValue("@stock", stock);
                insertCmd.ExecuteNonQuery();

                LoadMenuItems();
            }
            return true;
        }

        /// <summary>
        /// Runs for the row whose button was clicked, or when DataGrid_SelectionChanged passes
        /// btnSaveChanges, only if that button's DataContext is a MenuItem. The grid has already
        /// written the user's edits into that object, so its current values are what get saved.
        /// </summary>
        private async void ConfirmEdit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is MenuItem menuItem)
            {
                // In the localized text, "_" is replaced with the item name and '@' becomes a line
                // break.
                txtMessage.Text = Strings.StrSaveChangesWithHint.Replace("_", menuItem.Name).Replace('@', '\n') ?? "";
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;

                var dialogResult = await DialogHostEx.ShowDialog(MainDialogHost, null);
                // Only true, sent by DialogYes_Click, counts as confirmation. False or any other
                // close result leaves the database unchanged.
                var confirmed = dialogResult as bool? ?? false;

                if (confirmed)
                {
                    string databaseFile = MainWindow.DatabaseFile;
                    if (menuItem is MenuItem selectedItem) // The row whose button was clicked, selected or not
                    {
                        // The row has already been updated with user edits
                        // DataGrid binding automatically updates the MenuItem object in the collection
                        string name = selectedItem.Name;
                        string category = selectedItem.Category;
                        decimal price = selectedItem.Price;
                        decimal tax = selectedItem.Tax;
                        int stock = selectedItem.Stock;

                        using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFile + ";Version=3;"))
                        {
                            conn.Open();

                            var cmd = conn.CreateCommand();
                            cmd.CommandText = "UPDATE MenuItems SET Name = @name, Category = @category, Price = @price, Tax = @tax, Stock = @stock WHERE Id = @id;";
                            cmd.Parameters.AddWithValue("@name", name);
                            cmd.Parameters.AddWithValue("@category", category);
                            cmd.Parameters.AddWithValue("@price", price);
                            cmd.Parameters.AddWithValue("@tax", tax);
                            cmd.Parameters.AddWithValue("@stock", stock);
                            // Matching on Id lets the name itself be changed.
                            cmd.Parameters.AddWithValue("@id", menuItem.Id);

                            cmd.ExecuteNonQuery();
                        }
                        // The reload discards any other unsaved edits still pending in the grid.
                        LoadMenuItems();
                        MainSnackbar.MessageQueue.Enqueue("Changes saved successfully");
                        ItemChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog text carries the item name, and the row is removed by Id only after the user
        /// confirms.
        /// </summary>
        private async void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is MenuItem menuItem)
            {
                txtMessage.Text = Strings.StringDeleteItemFromDB.Replace("_", menuItem.Name);
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    txtMessage.FlowDirection = FlowDirection.RightToLeft;

                var dialogResult = await DialogHostEx.ShowDialog(MainDialogHost, null);
                var confirmed = dialogResult as bool? ?? false;

                if (confirmed)
                {
                    string databaseFile = MainWindow.DatabaseFile;
                    using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFile + ";Version=3;"))
                    {
                        conn.Open();

                        var cmd = conn.CreateCommand();
                        cmd.CommandText = "DELETE FROM MenuItems WHERE Id = @id";
                        cmd.Parameters.AddWithValue("@id", menuItem.Id);
                        cmd.ExecuteNonQuery();
                    }
                    LoadMenuItems();
                    ItemChanged?.Invoke(this, EventArgs.Empty);
                    // The item name is read from the object captured before the reload, so it is
                    // still available here.
                    MainSnackbar.MessageQueue.Enqueue(Strings.MsgItemHasBeenDeletedSuccessfully.Replace("_", $"'{menuItem.Name}'"));
                }
            }
        }

        /// <summary>
        /// Writes back every row now in allMenuItems, one UPDATE each on one connection. After a
        /// search, that means only the rows the search matched.
        /// </summary>
        private void SaveMenuItems()
        {
            string databaseFile = MainWindow.DatabaseFile;
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + databaseFile + ";Version=3;"))
            {
                conn.Open();

                foreach (var item in allMenuItems)
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "UPDATE MenuItems SET Name = @name, Category = @category, Price = @price, Tax = @tax, Stock = @stock WHERE Id = @id";
                    cmd.Parameters.AddWithValue("@name", item.Name);
                    cmd.Parameters.AddWithValue("@category", item.Category);
                    cmd.Parameters.AddWithValue("@price", item.Price);
                    cmd.Parameters.AddWithValue("@tax", item.Tax);
                    cmd.Parameters.AddWithValue("@stock", item.Stock);
                    cmd.Parameters.AddWithValue("@id", item.Id);
                    cmd.ExecuteNonQuery();
                }
            }

            LoadMenuItems();
            MainSnackbar.MessageQueue.Enqueue(Strings.StrChangesSavedSuccessfully);
        }
        private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }
        private void DialogNo_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(false, sender as Button);
        }

        /// <summary>
        /// Price and tax are parsed with the invariant culture, so "." is the decimal separator,
        /// and stock is parsed with the current culture. If any parse fails or the name is blank,
        /// nothing happens and no message is shown.
        /// </summary>
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            if (decimal.TryParse(txtPrice.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal price) && int.TryParse(txtStock.Text, out int stock) &&
                decimal.TryParse(txtTax.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal tax))
            {
                if (!string.IsNullOrWhiteSpace(txtItemName.Text))
                {
                    // When the add fails, the fields keep their text and ItemChanged is not
                    // raised.
                    if (!AddMenuItem(txtItemName.Text, txtCategory.Text, price, stock, tax))
                        return;
                    ItemChanged?.Invoke(this, EventArgs.Empty);
                    // Clear textboxes after add
                    txtItemName.Clear();
                    txtCategory.Clear();
                    txtPrice.Clear();
                    txtTax.Clear();
                    txtStock.Clear();
                }
            }
        }

        private void SaveChanges_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid has nothing to write, so no save or event happens.
            if (!menuItemsGrid.HasItems) return;

            SaveMenuItems();
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every change of selection goes through the same confirm-and-save dialog as the row's
            // edit button.
            ConfirmEdit_Click(btnSaveChanges, new RoutedEventArgs());
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clear textboxes
            txtItemName.Clear();
            txtCategory.Clear();
            txtPrice.Clear();
            txtTax.Clear();
            txtStock.Clear();
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, so only whole numbers can be entered.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NumberValidationTextBoxWithDecimal(object sender, TextCompositionEventArgs e)
        {
            // Checks the text the box would hold after the insertion, allowing at most one dot and
            // up to four decimals. For example, "12.345" plus "6" gives "12.3456" and is accepted,
            // but one more digit gives five decimals and is blocked.
            Regex regex = new Regex(@"^[.][0-9]{0,4}$|^[0-9]*[.]{0,1}[0-9]{0,4}$");
            e.Handled = !regex.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));

        }
        private void RefreshItems_Click(object sender, RoutedEventArgs e)
        {
            LoadMenuItems();
        }

        /// <summary>
        /// A single click is marked handled so the grid's own click handling does not run, and the
        /// row under the mouse is selected here instead. A double click is left for the grid.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Prevent this handler from interfering with button clicks
            if (IsClickOnButton(e.OriginalSource))
                return;

            // Select the row on single click
            if (e.ClickCount != 2)
            {
                e.Handled = true;

                // The click may land on a cell's inner element, so the search goes up to the
                // containing DataGridRow. It is null when the click is outside any row.
                var row = UIHelpers.TryFindParent<DataGridRow>(e.OriginalSource as DependencyObject);
                if (row != null && !row.IsSelected)
                {
                    row.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element and returns true at the first Button.
        /// It returns false on reaching the DataGrid or the top of the tree, so a button outside
        /// the grid is not counted.
        /// </summary>
        private bool IsClickOnButton(object originalSource)
        {
            var dep = originalSource as DependencyObject;
            while (dep != null)
            {
                if (dep is Button)
                    return true;
                if (dep is DataGrid) // Stop searching when reaching DataGrid
                    break;
                dep = VisualTreeHelper.GetParent(dep);
            }
            return false;
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the search, and an empty box loads every row again.
            if(e.Key == Key.Return)
            {
                LoadMenuItems(txtSearch.Text);
            }
        }
    }
    /// <summary>
    /// The counter and date are static fields held only in memory, so numbering starts again
    /// whenever the process starts.
    /// </summary>
    class OrderNumberGenerator
    {
        private static int _dailyCounter = 0;
        private static DateTime _lastDate = DateTime.MinValue;

        public static string GetNextOrderNumber()
        {
            var today = DateTime.Today;

            // The first call on a new day resets the count, so that day's first number is "0001".
            if (_lastDate != today)
            {
                _dailyCounter = 0;
                _lastDate = today;
            }

            _dailyCounter++;

            // D4 pads to at least four digits: 7 becomes "0007", while 10000 is shown as "10000"
            // without being cut.
            return $"{_dailyCounter:D4}";
        }
    }
}
