/*
 * Saves two tables and an open order for the second one. It then builds a MainViewModel and checks
 * that its Tables come back with that order restored: occupancy, guest count, order groups with
 * their items and memo, and pending cancellations.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using RestaurantPOS.ViewModels;
using Xunit;

namespace RestaurantPOS.Tests;

public class MainViewModelTests : DatabaseTest
{
    private readonly TableConfig _one = new() { TableNumber = "1", Width = 50, Height = 50 };
    private readonly TableConfig _two = new() { TableNumber = "2", Width = 50, Height = 50 };

    /// <summary>
    /// Runs before each test; SaveTableConfigs sets the Ids of _one and _two, which the saved order
    /// refers to.
    /// </summary>
    public MainViewModelTests() => DatabaseService.SaveTableConfigs(new[] { _one, _two });

    [Fact]
    public void A_tables_open_order_is_restored_from_what_was_saved()
    {
        DatabaseService.SaveOpenOrders(new[]
        {
            new RestaurantTable
            {
                Id = _two.Id, TableNumber = "2", IsOccupied = true, IsOrderStarted = true, GuestCount = 2,
                OrderGroups = new() { new OrderGroup { Name = "A", OrderItems = new() { new OrderItem { ProductName = "Soju", Quantity = 2, UnitPrice = 150m, IvaApplicable = false, Memo = "frío" } } } },
                PendingCancellations = new() { new PendingCancellation { OrderGroupName = "A", ProductName = "Mandu", Quantity = 1 } }
            }
        });

        // The constructor alone is expected to load the tables and their open orders.
        var tables = new MainViewModel().Tables;

        Assert.Equal(new[] { "1", "2" }, tables.Select(t => t.TableNumber));
        // Table 1 had no saved order and comes back with no groups.
        Assert.Empty(tables[0].OrderGroups);
        Assert.Equal((true, 2), (tables[1].IsOccupied, tables[1].GuestCount));
        var item = Assert.Single(Assert.Single(tables[1].OrderGroups).OrderItems);
        Assert.Equal(("Soju", 2, false, "frío"), (item.ProductName, item.Quantity, item.IvaApplicable, item.Memo));
        Assert.Equal("Mandu", Assert.Single(tables[1].PendingCancellations).ProductName);
    }
}
