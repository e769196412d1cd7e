using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Printing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using RestaurantPOS.Converters;
using RestaurantPOS.Resources;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for InventoryControl.xaml
    /// </summary>
    public partial class InventoryControl : UserControl
    {
        private readonly List<MenuItem> inventoryItems = new List<MenuItem>();
        /// <summary>
        /// Raised only by UpdateItem after a single item's stock is written. UpdateInventory does
        /// not raise it.
        /// </summary>
        public event EventHandler ItemChanged;

        /// <summary>
        /// Set only in inventoryDataGrid_SelectionChanged, never cleared.
        /// </summary>
        private string SelectedItemName { get; set; }
        private int SelectedItemId { get; set; }

        public InventoryControl()
        {
            InitializeComponent();
            LoadInventory();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The converter is built from the currency setting each time the control loads. A
            // later change to the setting is not applied until the next load.
            var converter = new CurrencyCodeConverter { CurrencyCode = Properties.Settings.Default.Currency };
            ApplyCurrencyConverterToGrid(inventoryDataGrid, converter);
        }

        private void ApplyCurrencyConverterToGrid(DataGrid grid, System.Windows.Data.IValueConverter converter)
        {
            foreach (var col in grid.Columns.OfType<DataGridTextColumn>())
            {
                var header = col.Header as string;
                // Matches any text column whose header is a string containing "Price" in any case,
                // e.g. "Unit price". Columns with non-string headers are left alone.
                if (header != null && header.IndexOf("Price", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var binding = col.Binding as Binding;
                    if (binding != null)
                    {
                        // A Binding cannot be changed once it is in use, so a new one is built
                        // from the old path. Only the properties listed here are carried over.
                        // Anything else on the original binding, such as ConverterParameter,
                        // RelativeSource or ElementName, is dropped.
                        var newBinding = new Binding(binding.Path.Path)
                        {
                            Mode = binding.Mode,
                            Converter = converter,
                            StringFormat = binding.StringFormat,
                            UpdateSourceTrigger = binding.UpdateSourceTrigger,
                            FallbackValue = binding.FallbackValue,
                            TargetNullValue = binding.TargetNullValue
                        };
                        col.Binding = newBinding;
                    }
                }
            }
            // Re-renders rows that were already generated so they pick up the new bindings.
            grid.Items.Refresh();
        }

        // Method to load inventory with optional search term
        private void LoadInventory(string searchTerm = "")
        {
            try
            {
                // Clear previous inventory items and reset the ItemsSource
                inventoryItems.Clear();
                // inventoryItems is a plain List that raises no change notifications, so the grid
                // only sees new contents when ItemsSource is reassigned.
                inventoryDataGrid.ItemsSource = null;

                // Change the cursor to "Wait" indicating work in progress
                Mouse.OverrideCursor = Cursors.Wait;

                // Get the database file path
                string databaseFile = MainWindow.DatabaseFile;

                // Establish connection to SQLite database
                using (var connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
                {
                    connection.Open();
                    var command = connection.CreateCommand();

                    // Construct the base query for fetching menu items
                    string query = "SELECT * FROM MenuItems ORDER BY Category, Name;";

                    // Apply search term filter to the query if provided
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        // Inserts the filter ahead of ORDER BY, so this Replace depends on the
                        // base query starting with exactly this text. The same @search value
                        // serves both LIKE tests.
                        query = query.Replace("SELECT * FROM MenuItems", "SELECT * FROM MenuItems WHERE Name LIKE @search OR Category LIKE @search");
                        // The term is wrapped in % so it matches anywhere in the name or category.
                        // A % or _ typed by the user also acts as a LIKE wildcard.
                        command.Parameters.AddWithValue("@search", $"%{searchTerm}%");
                    }

                    // Set the SQL query for the command
                    command.CommandText = query;

                    // Execute the query and read the results
                    using (var reader = command.ExecuteReader())
                    {
                        // Process each record returned by the query
                        while (reader.Read())
                        {
                            // Create a new MenuItem instance for each record
                            var item = new MenuItem
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString(),
                                Category = reader["Category"].ToString(),
                                Price = Convert.ToDecimal(reader["Price"]),
                                Tax = Convert.ToDecimal(reader["Tax"]),
                                Stock = Convert.ToInt32(reader["Stock"]),
                            };
                            // Add the item to the inventoryItems list
                            inventoryItems.Add(item);
                        }
                    }
                }
                // Initialize UI components after loading inventory
                InitializeUI();

                // Revert the cursor to its default appearance
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Any failure while reading lands here, including a missing column or a NULL that
                // Convert rejects. The list may then be partly filled, and the grid is left with
                // no ItemsSource because InitializeUI is skipped.
                POSMessageBoxOK.Show(ex.Message + "\nInventory: Please update the database structure from the login screen.");
                // The cursor is reset here too, because the reset at the end of the try block is
                // skipped when an exception is thrown.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Stock below 5 is the low-stock threshold here, in the row colouring and in the restock
        /// list. The three checks must change together.
        /// </summary>
        private void InitializeUI()
        {
            // Show low stock warning if any item stock is less than 5
            lowStockWarning.Visibility = inventoryItems.Any(i => i.Stock < 5)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Subscribe to LoadingRow event for DataGrid to customize the row color based on stock status, once
            inventoryDataGrid.LoadingRow -= InventoryDataGrid_LoadingRow;
            // InitializeUI runs on every reload. Removing a handler that was never added does
            // nothing, so the pair always leaves exactly one subscription.
            inventoryDataGrid.LoadingRow += InventoryDataGrid_LoadingRow;

            // Bind the loaded items to the DataGrid
            inventoryDataGrid.ItemsSource = inventoryItems;
        }

        private void InventoryDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var menuItem = e.Row.Item as MenuItem;
            if (menuItem != null && menuItem.Stock < 5)
            {
                e.Row.Background = Brushes.LightPink; // Set to a soft pink
            }
        }

        // Method to update inventory in database
        private void UpdateInventory()
        {
            string databaseFile = MainWindow.DatabaseFile;

            using (var connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
            {
                connection.Open();
                // Writes the Stock of every loaded item back, not only edited ones. Each item gets
                // its own statement and there is no transaction, so each update commits on its
                // own. A failure partway leaves the earlier rows written. Exceptions propagate to
                // the caller.
                foreach (var item in inventoryItems)
                {
                    var command = connection.CreateCommand();
                    command.CommandText = "UPDATE MenuItems SET Stock = @stock WHERE Id = @id";
                    command.Parameters.AddWithValue("@stock", item.Stock);
                    command.Parameters.AddWithValue("@id", item.Id);
                    command.ExecuteNonQuery();
                }
            }

            // Reload inventory/update UI if necessary
            LoadInventory();
            inventoryDataGrid.ItemsSource = null;
            inventoryDataGrid.ItemsSource = inventoryItems;
        }

        private void GenerateRestock_Click(object sender, RoutedEventArgs e)
        {
            // Call the existing method to generate the restock list
            GenerateRestockList();
        }

        /// <summary>
        /// Generates a list of items that need restocking (stock less than 5), formats it, and sends it to the printer.
        /// </summary>
        private void GenerateRestockList()
        {
            // Filter items with stock less than 5
            var lowStockItems = inventoryItems.Where(i => i.Stock < 5).ToList();

            // Check if there are any low stock items
            if (!lowStockItems.Any())
            {
                // When no item is below the threshold, nothing is printed and no dialog is shown.
                MainSnackbar.MessageQueue.Enqueue(Strings.StrNoItemsNeedRestocking);
                return;
            }

            // String builder to construct the restock list text
            StringBuilder restockList = new StringBuilder();

            // Get the restaurant name
            string resName = Properties.Settings.Default.RestaurantName;

            // Add the restaurant name header
            restockList.AppendLine(resName);
            restockList.AppendLine(Strings.StrItemsToRestock);
            restockList.AppendLine("--------------------------");


            // Numbering starts at 1 and follows the sorted order by category, then name.
            int itemCount = 1;

            // Order by category, then by item name.
            var sortedItems = lowStockItems.OrderBy(i => i.Category).ThenBy(i => i.Name);
            foreach (var item in sortedItems)
            {
                // The Replace collapses "::" when the localised label already ends with a colon,
                // e.g. "Available:" + ": 3" gives "Available: 3". It runs over the whole line,
                // item name and category included.
                restockList.AppendLine($"{itemCount}. {item.Name} ({item.Category})\n{Strings.StrAvailable}: {item.Stock}\n".Replace("::", ":"));
                itemCount++;
            }
            // Remove the last newline characters
            if (restockList.Length > 0)
            {
                // Drops the line break AppendLine added after the last entry; that entry's own
                // trailing "\n" stays. The length is never 0 here, since the header lines come
                // first.
                restockList.Length -= Environment.NewLine.Length;
            }

            // Add a dash to represent the end of the paper or to mark the end of the list
            restockList.AppendLine("--------------------------");

            // Print the restock list

            PrintOutOfStockList(restockList);

        }

        /// <summary>
        /// Because this is async void, GenerateRestockList returns as soon as the dialog opens.
        /// Exceptions outside the try block have no caller to return to.
        /// </summary>
        private async void PrintOutOfStockList(StringBuilder restockList)
        {
            // Prepare message for dialog
            txtMessage.Text = Strings.StrWouldYouLikeToPrintTheList;

            // Handle RightToLeft text format settings
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                txtMessage.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // Show the dialog, suspending execution until it's closed
            var result = await MainDialogHost.ShowDialog(null) as bool?;

            if (result == true) // Use '== true' because 'result' might be null if the dialog is dismissed without choosing an option
            {
                try
                {
                    // Call the method to add the restock list to a visual grid
                    AddRestockListToGrid(restockList);
                }
                catch (Exception ex)
                {
                    // Display error message using Snackbar
                    MainSnackbar.MessageQueue.Enqueue(ex.Message);
                    return;
                }
            }
        }

        private void DialogYes_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(true, sender as Button);
        }

        private void DialogNo_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(false, sender as Button);
        } 
        private void AddRestockListToGrid(StringBuilder restockList)
        {
            string thermalPrinter = Properties.Settings.Default.ThermalPrinter1;

            // Ensure we have a valid printer name before proceeding
            if (string.IsNullOrEmpty(thermalPrinter))
            {
                // An empty setting stops here, before any grid is built.
                POSMessageBoxOK.Show(Strings.StrCouldntFindThePrinter);
                return;
            }
            // Create the grid to hold the restock list text
            var grid = CreateRestockGrid(restockList);

            //Send the message dirctly to the printer...
            if (thermalPrinter != "Show Print Preview Dialog")
            {
                // Directly print the grid
                PrinterHelper.PrintGridDirectly(grid, thermalPrinter);
            }
            else // Show Print Preview Dialog
            {
                // Add the grid to the print preview window
                var printPreview = new PrintPreview(grid);

                printPreview.ShowDialog();
            }
        }

        private Grid CreateRestockGrid(StringBuilder restockList)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = restockList.ToString(),
                FontFamily = new FontFamily("Arial"),
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.Black,
                Margin = new Thickness(10),
                Padding = new Thickness(0, 10, 0, 10),
            };

            return new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(295) } },
                Children = { textBlock }

            };
        }

        // Method to handle update inventory button click
        private void UpdateInventory_Click(object sender, RoutedEventArgs e)
        {
            // Update the inventory in the database and/or display
            UpdateInventory();

            // Display success message
            MessageBox.Show(Strings.MsgInventoryUpdatedSuccessfully, "Success", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        private void inventoryDataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Loop up the visual tree until we find a DataGridRow, check if not header
            while (dep != null && !(dep is DataGridRow) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // If we didn't find a DataGridRow, clear the selection
            if (dep == null)
            {
                dataGrid.UnselectAll();
            }
        }

        // This method will be called when you need to update the UI
        public void UpdateInventoryItems()
        {
            LoadInventory();

            inventoryDataGrid.ItemsSource = null;
            inventoryDataGrid.ItemsSource = inventoryItems;
        }

        // Click event handler for UpdateItem button
        private void UpdateItem(object sender, RoutedEventArgs e)
        {
            // Perform any other necessary logic/update to the database here...
            if (!string.IsNullOrEmpty(SelectedItemName) && !string.IsNullOrEmpty(txtUpdateItems.Text))
            {
                // Runs only with a selected item and non-empty text. NumberValidationTextBox and
                // the space block keep typed input to digits before int.Parse.
                string databaseFile = MainWindow.DatabaseFile;

                using (var connection = new SQLiteConnection($"Data Source={databaseFile};Version=3;"))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "UPDATE MenuItems SET Stock = @stock WHERE Id = @id";
                    command.Parameters.AddWithValue("@stock", int.Parse(txtUpdateItems.Text));
                    command.Parameters.AddWithValue("@id", SelectedItemId);
                    command.ExecuteNonQuery();
                }
                // Reload inventory/update UI if necessary
                LoadInventory();

                inventoryDataGrid.ItemsSource = null;
                inventoryDataGrid.ItemsSource = inventoryItems;

                // Invoke the event to signal that an item has been changed
                ItemChanged?.Invoke(this, EventArgs.Empty); // < --- Event fires here!
            }
        }

        private void inventoryDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a MenuItem updates the stored id and name. When the selection is cleared they
            // keep the last row chosen, so UpdateItem still targets that item.
            if (inventoryDataGrid.SelectedItem is MenuItem selectedItem)
            {
                SelectedItemId = selectedItem.Id;
                SelectedItemName = selectedItem.Name;

                blockUpdateItems.Inlines.Clear();
                // Replace underscore with selectedItem.Name
                blockUpdateItems.Inlines.Add(Strings.StrUpdateItem.Replace("_", selectedItem.Name));
            }
        }

        // Validates that only numeric input is allowed in the txtUpdateItems textbox
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // "[^0-9]+" matches any non-digit, so a composition containing one is rejected whole.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        // Method to handle refresh button click
        private void RefreshInventory_Click(object sender, RoutedEventArgs e)
        {
            LoadInventory();
        }

        private void txtUpdateItems_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateItem(sender, e); // signals the change itself when an item was updated
                // The box is cleared on Return even when UpdateItem wrote nothing.
                txtUpdateItems.Text = "";
            }
        }

        private void txtUpdateItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In a TextBox, space does not reach PreviewTextInput, so it is blocked here instead
            // of in NumberValidationTextBox.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Empty search text reloads every item.
                LoadInventory(txtSearch.Text);
            }
        }
    }
}
