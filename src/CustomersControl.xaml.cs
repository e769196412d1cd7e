/*
 * Lists, searches, adds, edits and deletes rows of the Customers table in an SQLite database,
 * opening a new connection to MainWindow.DatabaseFile for each operation. Every successful write
 * ends with LoadCustomers, which refills the shared customers list and rebinds the grid, so the
 * grid shows the database after each change. Edits made in the grid land in the same Customer
 * objects and are written back together by SaveCustomers_Click. Deleting and sending a customer to
 * the POS both wait for a confirmation dialog, whose Yes and No buttons close it with true or
 * false.
 */
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Resources;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RestaurantPOS;

/// <summary>
/// Interaction logic for CustomersControl.xaml
/// </summary>
public partial class CustomersControl : UserControl
{
    /// <summary>
    /// Static, so one value is shared by every instance of this control; it is set only when a
    /// customer is confirmed for the POS.
    /// </summary>
    public static string CustomerSelected;
    /// <summary>
    /// The one list bound to customersGrid; LoadCustomers clears and refills this same instance,
    /// and SaveCustomers_Click writes its objects back by Id.
    /// </summary>
    private readonly List<Customer> customers = new List<Customer>();
    public event EventHandler ItemChanged;
    public event EventHandler GoToPOSRequested;

    public CustomersControl()
    {
        InitializeComponent();

        if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) this.FlowDirection = FlowDirection.RightToLeft;

        // Loading happens during construction, so MainWindow.DatabaseFile must already point at
        // the database when the control is created.
        LoadCustomers();
    }

    /// <summary>
    /// Reloads with no search term, so the grid shows every customer whatever is typed in
    /// txtSearch.
    /// </summary>
    public void ReLoadCustomers()
    {
        LoadCustomers();
    }
    /// <summary>
    /// An empty searchTerm lists all customers ordered by name.
    /// </summary>
    private void LoadCustomers(string searchTerm = "")
    {
        customers.Clear();

        // Load data from SQLite
        string sqlite_db_path = MainWindow.DatabaseFile;
        using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
        {
            connection.Open();
            SQLiteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT * FROM Customers ORDER BY Name";

            if (!string.IsNullOrEmpty(searchTerm))
            {
                // Replacing the table name places the filter before ORDER BY, giving SELECT * FROM
                // Customers WHERE Name LIKE @search OR Phone LIKE @search ORDER BY Name.
                command.CommandText = command.CommandText.Replace("Customers", "Customers WHERE Name LIKE @search OR Phone LIKE @search");
                // The % wildcards match the term anywhere in the value, e.g. "55" becomes "%55%"
                // and matches a phone such as "0155-2".
                command.Parameters.AddWithValue("@search", "%" + searchTerm + "%");
            }

            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    customers.Add(new Customer
                    {
                        Id = Convert.ToInt32(reader["Id"]),
                        Name = reader["Name"].ToString() ?? "",
                        Phone = reader["Phone"].ToString(),
                        Email = reader["Email"].ToString(),
                        Address = reader["Address"].ToString()
                    });
                }
            }
        }

        // ItemsSource is reset to the same List instance, which raises no change notifications, so
        // it is cleared first to make the grid read the rows again.
        customersGrid.ItemsSource = null;
        customersGrid.ItemsSource = customers;
    }
    /// <summary>
    /// Name and phone must be non-blank, while email and address may be empty; on any failure the
    /// insert is rolled back and the inputs are left filled so they can be corrected.
    /// </summary>
    private void AddCustomer_Click(object sender, RoutedEventArgs e)
    {
        // Check if the customer name or phone is empty
        if (string.IsNullOrWhiteSpace(txtCustomerName.Text) || string.IsNullOrWhiteSpace(txtCustomerPhone.Text))
        {
            POSMessageBoxOK.Show(Strings.StrCustomerDetailsRequired);
            return;
        }

        string sqlite_db_path = MainWindow.DatabaseFile;
        using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
        {
            connection.Open();
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"INSERT INTO Customers (Name, Phone, Email, Address) 
                                                VALUES (@name, @phone, @email, @address)";
                        cmd.Parameters.AddWithValue("@name", txtCustomerName.Text);
                        cmd.Parameters.AddWithValue("@phone", txtCustomerPhone.Text);
                        cmd.Parameters.AddWithValue("@email", txtCustomerEmail.Text);
                        cmd.Parameters.AddWithValue("@address", txtCustomerAddress.Text);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException ex) when (ex.ResultCode == SQLiteErrorCode.Constraint)
                {
                    POSMessageBoxOK.Show(Strings.StrDuplicatePhoneNumber + ": " + txtCustomerPhone.Text);
                    transaction.Rollback();
                    return;
                }
                catch (Exception ex)
                {
                    POSMessageBoxOK.Show(Strings.MsgErrorInsertingRecord + ": " + ex.Message);
                    transaction.Rollback();
                    return;
                }

                transaction.Commit();
            }
        }

        // Reloads the full list without the search filter, then empties the input boxes for the
        // next entry.
        LoadCustomers();
        ClearCustomer_Click(sender, e);
    }
    /// <summary>
    /// Writes every Customer in the list back by Id inside one transaction; the first failing
    /// update rolls back all earlier ones and returns without reloading, so the grid keeps the
    /// edits that were not saved.
    /// </summary>
    private void SaveCustomers_Click(object sender, RoutedEventArgs e)
    {
        // With no rows there is nothing to write, and no connection is opened.
        if (!customersGrid.HasItems) return;
        string sqlite_db_path = MainWindow.DatabaseFile;
        using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
        {
            connection.Open();
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                foreach (var item in customers)
                {
                    try
                    {
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"UPDATE Customers SET Name = @name, Phone = @phone, Email = @email, Address = @address WHERE Id = @id";

                            cmd.Parameters.AddWithValue("@name", item.Name);
                            cmd.Parameters.AddWithValue("@phone", item.Phone);
                            cmd.Parameters.AddWithValue("@email", item.Email);
                            cmd.Parameters.AddWithValue("@address", item.Address);
                            cmd.Parameters.AddWithValue("@id", item.Id);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SQLiteException ex) when (ex.ResultCode == SQLiteErrorCode.Constraint)
                    {
                        MainSnackbar.MessageQueue.Enqueue(Strings.StrDuplicatePhoneNumber + ": " + item.Phone);
                        transaction.Rollback();
                        return;
                    }
                    catch (Exception ex)
                    {
                        MainSnackbar.MessageQueue.Enqueue(Strings.MstErrorUpdatingRecord + ": " + ex.Message);
                        transaction.Rollback();
                        return;
                    }
                }

                transaction.Commit();
            }
        }

        LoadCustomers();

        // The snackbar direction is set again on each save to follow the current UI culture.
        if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) MainSnackbar.FlowDirection = FlowDirection.RightToLeft; else MainSnackbar.FlowDirection = FlowDirection.LeftToRight;
        MainSnackbar.MessageQueue.Enqueue(Strings.StrChangesSavedSuccessfully);
    }

    private void customersGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // To clear the select item from the DataGrid when clicked outside of it.
        DataGrid dataGrid = sender as DataGrid;
        DependencyObject dep = (DependencyObject)e.OriginalSource;
        while ((dep != null) && !(dep is DataGridRow) && !(dep is DataGridColumnHeader)) dep = VisualTreeHelper.GetParent(dep);
        if (dep == null) dataGrid.UnselectAll();
    }

    private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Each keystroke runs a new query with the full current text.
        LoadCustomers(txtSearch.Text);
    }
    private void ClearCustomer_Click(object sender, RoutedEventArgs e)
    {
        txtCustomerName.Clear();
        txtCustomerPhone.Clear();
        txtCustomerPhone.Clear();
        txtCustomerEmail.Clear();
        txtCustomerAddress.Clear();
    }
    private async void AppendCustomer_Click(object sender, RoutedEventArgs e)
    {
        // The button's DataContext is the Customer of the row it sits in.
        if (sender is Button btn && btn.DataContext is Customer selectedItem)
        {

            // Every underscore in the resource string is replaced by the customer's name.
            txtMessage.Text = Strings.MsgTransferToPOS.Replace("_", selectedItem.Name);
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) txtMessage.FlowDirection = FlowDirection.RightToLeft;
            var result = await DialogHostEx.ShowDialog(MainDialogHost, null);
            // Only an explicit true, sent by DialogYes_Click, goes ahead; false or any other
            // result leaves everything unchanged.
            if (result is bool booleanValue && booleanValue)
            {
                // Takes the first space-separated word of the name, then the phone: name "Table
                // Four" with phone "123" gives "Table-123", and a name without spaces is used
                // whole.
                CustomerSelected = selectedItem.Name.Split(' ')[0] + "-" + selectedItem.Phone;
                // ItemChanged is raised before GoToPOSRequested, so its handlers run with the new
                // CustomerSelected before the navigation request.
                ItemChanged?.Invoke(this, EventArgs.Empty);
                GoToPOSRequested?.Invoke(this, EventArgs.Empty);
            }
        }
    }
    private async void DeleteCustomer_Click(object sender, RoutedEventArgs e)
    {
        // Delete the selected customer
        if (sender is Button btn && btn.DataContext is Customer selectedItem)
        {

            // The dialog is shared with AppendCustomer_Click, so the message text is replaced
            // before each opening.
            txtMessage.Text = Strings.MsgDeleteFromDatabase.Replace("_", selectedItem.Name);
            var culture = CultureInfo.CurrentUICulture;
            if (culture.TextInfo.IsRightToLeft) txtMessage.FlowDirection = FlowDirection.RightToLeft;
            var result = await DialogHostEx.ShowDialog(MainDialogHost, null);
            if (result is bool booleanValue && booleanValue)
            {
                string sqlite_db_path = MainWindow.DatabaseFile;
                using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
                {
                    connection.Open();
                    SQLiteCommand command = connection.CreateCommand();
                    command.CommandText = "DELETE FROM Customers WHERE Id = @id";
                    command.Parameters.AddWithValue("@id", selectedItem.Id);
                    // A single statement, so no transaction is used; the reload below then drops
                    // the row from the grid.
                    command.ExecuteNonQuery();
                }
                LoadCustomers();
                if (culture.TextInfo.IsRightToLeft) MainSnackbar.FlowDirection = FlowDirection.RightToLeft;
                MainSnackbar.MessageQueue.Enqueue(Strings.MstCustomerDeletedSuccessfully);
            }
        }
    }
    private void DialogYes_Click(object sender, RoutedEventArgs e)
    {
        // The true or false passed here becomes the result awaited by ShowDialog in
        // AppendCustomer_Click and DeleteCustomer_Click; the clicked button is the command target
        // so it reaches its dialog host.
        DialogHost.CloseDialogCommand.Execute(true, (sender as Button));
    }

    private void DialogNo_Click(object sender, RoutedEventArgs e)
    {
        DialogHost.CloseDialogCommand.Execute(false, (sender as Button));
    }
    private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) // Fix DataGrid row selection issue
    {
        // Clicks on buttons inside rows pass through untouched so their Click handlers still run.
        if (IsClickOnButton(e.OriginalSource)) return;

        // Double clicks are left to the grid so a cell can enter edit mode; single clicks are
        // marked handled, which stops the grid's own selection handling, so the row is selected
        // here instead.
        if (e.ClickCount != 2)
        {
            e.Handled = true;  // prevent cell from going to edit mode

            var row = UIHelpers.TryFindParent<DataGridRow>(e.OriginalSource as DependencyObject);

            // When no row is found above the clicked element, nothing is selected.
            if (row != null && !row.IsSelected)
            {
                row.IsSelected = true;
            }
        }
    }
    /// <summary>
    /// Walks up the visual tree until it meets a Button, giving true, or the DataGrid itself,
    /// giving false, so buttons outside the grid never count; a null or non-DependencyObject source
    /// gives false.
    /// </summary>
    private bool IsClickOnButton(object originalSource)
    {
        DependencyObject dep = originalSource as DependencyObject;
        while (dep != null)
        {
            if (dep is Button) return true;
            if (dep is DataGrid) break;
            dep = VisualTreeHelper.GetParent(dep);
        }
        return false;
    }
}
