/*
 * Gives each test its own SQLite file in the temp folder, which MainWindow.DatabaseFile points to
 * and which is deleted afterwards. Each test creates only the tables it needs, through
 * System.Data.SQLite. The tests cover both CalculateTotalTax overloads and check that
 * RecordPayment carries a paid cash order into DatabaseService's product sales and the open
 * business session.
 */
using System.Data.SQLite;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

// The POS's tax: each line's own rate on its discounted price, as the order screen shows it and as Pay Later's
// receipt recomputes it from the saved OrderItems; a paid order recorded in the back office.
public class HelperClassTests : DatabaseTest, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh file name.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"pos-{Guid.NewGuid():N}.db");

    private readonly List<OrderItem> _items = new()
    {
        new OrderItem { MenuItemId = 1, Name = "Burger", Category = "Food", UnitPrice = 10m, UnitTax = 15m, Quantity = 2 },
        new OrderItem { MenuItemId = 2, Name = "Water", Category = "Drinks", UnitPrice = 2m, UnitTax = 0m, Quantity = 3 }
    };

    /// <summary>
    /// Points the code under test at this instance's file before the test body runs.
    /// </summary>
    public HelperClassTests() => MainWindow.DatabaseFile = _path;

    public void Dispose()
    {
        // Pooled connections can hold the file open; clearing them lets File.Delete succeed.
        SQLiteConnection.ClearAllPools();
        File.Delete(_path);
    }

    [Fact]
    public void The_tax_of_an_order_is_each_lines_rate_on_its_discounted_price()
    {
        // The 10 is a percentage discount: Burger 10 less 10% is 9, times 2 is 18, at 15% is 2.7;
        // Water at 0% adds 0, so the total is 2.7.
        Assert.Equal(2.7m, HelperClass.CalculateTotalTax(_items, 10m));
        // A null item list gives zero instead of throwing.
        Assert.Equal(0m, HelperClass.CalculateTotalTax((IEnumerable<OrderItem>)null!, 10m));
    }

    [Fact]
    public void The_tax_recomputed_from_a_saved_order_matches_the_order_screen_and_counts_only_that_order()
    {
        using (var connection = new SQLiteConnection($"Data Source={_path};Version=3;"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // Order 8 is there so that a query not filtered by OrderId would add 5 × 10 × 15% =
            // 7.5 and fail the comparison.
            command.CommandText = @"CREATE TABLE OrderItems (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INTEGER NOT NULL,
                MenuItemId INTEGER NOT NULL, MenuItemName TEXT NOT NULL, MenuItemCategory TEXT NOT NULL, Quantity INTEGER NOT NULL,
                UnitPrice REAL NOT NULL, UnitDiscount REAL NOT NULL, UnitTax REAL NOT NULL, Note TEXT, IsCounted INTEGER, CreatedAt TEXT);
                INSERT INTO OrderItems (OrderId, MenuItemId, MenuItemName, MenuItemCategory, Quantity, UnitPrice, UnitDiscount, UnitTax)
                VALUES (7, 1, 'Burger', 'Food', 2, 10, 10, 15), (7, 2, 'Water', 'Drinks', 3, 2, 10, 0), (8, 1, 'Burger', 'Food', 5, 10, 0, 15);";
            command.ExecuteNonQuery();
        }

        // Order 7's rows hold the same lines as _items, so the saved-order overload must reach the
        // same 2.7.
        Assert.Equal(HelperClass.CalculateTotalTax(_items, 10m), HelperClass.CalculateTotalTax(7, 10m));
        // An order with no rows gives zero tax.
        Assert.Equal(0m, HelperClass.CalculateTotalTax(9, 10m));
    }

    [Fact]
    public void A_paid_cash_order_reaches_the_back_office_sales_and_the_business_days_expected_cash()
    {
        using (var connection = new SQLiteConnection($"Data Source={_path};Version=3;"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // NetValue 26 is 2 × 10 + 3 × 2, and Tip 3 is recorded apart from it.
            command.CommandText = @"CREATE TABLE Orders (Id INTEGER PRIMARY KEY AUTOINCREMENT, InvoiceNumber TEXT, TableNumber INTEGER,
                NetValue REAL, Tip REAL, PaymentMethod_En TEXT, PaymentStatus TEXT);
                CREATE TABLE OrderItems (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INTEGER, MenuItemName TEXT, MenuItemCategory TEXT,
                Quantity INTEGER, UnitPrice REAL);
                INSERT INTO Orders (InvoiceNumber, TableNumber, NetValue, Tip, PaymentMethod_En, PaymentStatus)
                VALUES ('20261210-120000-0001', 4, 26, 3, 'Cash', 'Paid');
                INSERT INTO OrderItems (OrderId, MenuItemName, MenuItemCategory, Quantity, UnitPrice)
                VALUES (1, 'Burger', 'Food', 2, 10), (1, 'Water', 'Drinks', 3, 2);";
            command.ExecuteNonQuery();
        }
        // Sets the logged-in user name that the POS reads from HeaderBarControl.
        HeaderBarControl.CurrentUser = "cashier";
        // Opens the business day with 100 in starting cash, so expected cash after the payment is
        // 100 + 26 + 3 = 129.
        DatabaseService.OpenBusinessSession(100m, "admin");

        HelperClass.RecordPayment(1);

        var sales = DatabaseService.GetProductSales(DateTime.Today, DateTime.Today.AddDays(1));
        // Each product row has quantity times unit price as its sales: Water 3 × 2 = 6 and Burger
        // 2 × 10 = 20, asserted in that order.
        Assert.Equal(new[] { ("Water", 3, 6m), ("Burger", 2, 20m) }, sales.Select(r => (r.ProductName, r.Quantity, r.Sales)));
        var summary = DatabaseService.GetOpenBusinessSessionSummary()!;
        Assert.Equal((26m, 3m, 129m, 1), (summary.CashSales, summary.CashTips, summary.ExpectedCash, summary.Transactions));
    }

    [Fact]
    public void A_database_that_cannot_be_read_is_reported_and_not_taken_for_no_tax()
    {
        // Plain text over the file makes opening it fail; the exception must reach the caller
        // instead of being read as zero tax.
        File.WriteAllText(_path, "not a database");

        Assert.Throws<SQLiteException>(() => HelperClass.CalculateTotalTax(7, 10m));
    }
}
