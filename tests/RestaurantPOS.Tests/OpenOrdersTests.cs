/*
 * Checks that a table's open order goes through DatabaseService and comes back as a snapshot. It
 * also checks that the order is removed when it is deleted or saved again after being emptied, and
 * that stored rows which cannot be read are skipped. The DatabaseTest base constructor gives each
 * test a fresh database. Table() builds the same order every time: one group with a sold line and
 * a zero-quantity line, an add-guest tab, and one pending cancellation. The single-item and
 * single-group assertions then show which of these survive a load.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class OpenOrdersTests : DatabaseTest
{
    /// <summary>
    /// Each call returns a new object graph, so a test can mutate its copy without affecting
    /// another test.
    /// </summary>
    private static RestaurantTable Table() => new()
    {
        Id = 4, TableNumber = "4", IsOccupied = true, IsOrderStarted = true, GuestCount = 3, PaymentMode = "SPLIT",
        OrderGroups = new()
        {
            new OrderGroup
            {
                // Only the first of this group's two items is expected back after loading, because
                // the other has quantity 0. The group flagged IsAddGuestTab is not among the
                // loaded groups either.
                Name = "A",
                OrderItems = new()
                {
                    new OrderItem { ProductName = "Soju", Category = "BEBIDA", Quantity = 2, SubmittedQuantity = 1, UnitPrice = 150m, Memo = "frío", PrinterTarget = "바" },
                    new OrderItem { ProductName = "Mandu", Category = "COMIDA", Quantity = 0, UnitPrice = 120m }
                }
            },
            new OrderGroup { Name = "+", IsAddGuestTab = true, OrderItems = new() { new OrderItem { ProductName = "Tea", Quantity = 1 } } }
        },
        PendingCancellations = new() { new PendingCancellation { OrderGroupName = "A", ProductName = "Bulgogi", Quantity = 1, UnitPrice = 230m } }
    };

    [Fact]
    public void Open_orders_are_saved_loaded_and_deleted()
    {
        DatabaseService.SaveOpenOrders(new[] { Table() });

        var snapshot = Assert.Single(DatabaseService.LoadOpenOrders());
        // TableId comes back as a long (4L), and GuestCount, PaymentMode and IsOccupied survive
        // the round trip.
        Assert.Equal((4L, "4", 3, "SPLIT", true), (snapshot.TableId, snapshot.TableNumber, snapshot.GuestCount, snapshot.PaymentMode, snapshot.IsOccupied));
        var group = Assert.Single(snapshot.Groups);
        var item = Assert.Single(group.Items);
        // Quantity 2 and SubmittedQuantity 1 are kept apart, so the part of the line already
        // submitted stays known after reload.
        Assert.Equal(("A", "Soju", 2, 1, "frío", 150m), (group.Name, item.ProductName, item.Quantity, item.SubmittedQuantity, item.Memo, item.UnitPrice));
        Assert.Equal("Bulgogi", Assert.Single(snapshot.PendingCancellations).ProductName);

        // The delete is keyed by the table number string, not by TableId.
        DatabaseService.DeleteOpenOrder("4");
        Assert.Empty(DatabaseService.LoadOpenOrders());
    }

    [Fact]
    public void Saving_a_table_whose_order_was_emptied_removes_its_open_order()
    {
        var table = Table();
        DatabaseService.SaveOpenOrder(table);

        // All three are cleared (items, cancellations and the started flag), so this test does not
        // show which of them alone would trigger the removal.
        table.OrderGroups.ForEach(g => g.OrderItems.Clear());
        table.PendingCancellations.Clear();
        table.IsOrderStarted = false;
        DatabaseService.SaveOpenOrder(table);

        Assert.Empty(DatabaseService.LoadOpenOrders());
    }

    [Fact]
    public void Unreadable_rows_are_skipped_with_a_warning_and_missing_table_fields_are_taken_from_the_row()
    {
        DatabaseService.SaveOpenOrder(Table());
        // These rows are written with raw SQL, bypassing the service. Table 8 has an empty JSON
        // object and table 9 has text that does not parse.
        TestDatabase.Execute(@"INSERT INTO OpenOrders(TableNumber, TableId, JsonData, UpdatedAt) VALUES
('8', 8, '{}', ''), ('9', 9, '{not json', '');");
        var warnings = new StringWriter();
        var listener = new System.Diagnostics.TextWriterTraceListener(warnings);
        // Trace output is captured here so the warning for the skipped row can be checked.
        System.Diagnostics.Trace.Listeners.Add(listener);

        var snapshots = DatabaseService.LoadOpenOrders();

        // The listener is detached before the asserts run, so it does not stay on the process-wide
        // Trace.Listeners. It is flushed so the writer holds the text.
        System.Diagnostics.Trace.Listeners.Remove(listener);
        listener.Flush();
        // Table 8 still loads, and its id and number come from the row's TableId and TableNumber
        // columns because its JSON has none. Table 9 is absent.
        Assert.Equal(new[] { (4L, "4"), (8L, "8") }, snapshots.Select(s => (s.TableId, s.TableNumber)));
        Assert.Contains("Open order of table 9 could not be read", warnings.ToString());
    }
}
