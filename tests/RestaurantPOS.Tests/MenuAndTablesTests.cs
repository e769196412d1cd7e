/*
 * Checks how DatabaseService stores the table layout and the menu. SaveTableConfigs assigns Ids,
 * and a later save that leaves out a table deletes it together with its open order. SaveMenu trims
 * item names and keeps non-Latin printer targets, and categories load ordered by SortOrder. An
 * item whose category is not among those passed makes SaveMenu throw and leaves the earlier menu
 * in place, and Initialize adds no example menu once one has been saved.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using Xunit;

namespace RestaurantPOS.Tests;

public class MenuAndTablesTests : DatabaseTest
{
    /// <summary>
    /// The categories are listed against their SortOrder, so the sorted order seen on loading comes
    /// from SortOrder and not from insertion.
    /// </summary>
    private static List<MenuCategoryConfig> Categories() => new()
    {
        new MenuCategoryConfig { Name = "POSTRES", SortOrder = 2, IvaApplicable = false, PrinterTarget = "NO IMPRIMIR" },
        new MenuCategoryConfig { Name = "SOPAS", SortOrder = 1, IvaApplicable = true, PrinterTarget = "주방" }
    };

    [Fact]
    public void The_table_layout_is_saved_and_loaded()
    {
        var tables = new List<TableConfig>
        {
            new() { TableNumber = "1", X = 10, Y = 20, Width = 80, Height = 60 },
            new() { TableNumber = "T1", X = 5, Y = 5, Width = 50, Height = 50, ShapeType = "CIRCLE", AreaName = "Terraza" }
        };

        DatabaseService.SaveTableConfigs(tables);
        var loaded = DatabaseService.LoadTableConfigs();

        Assert.All(tables, t => Assert.True(t.Id > 0));
        Assert.Equal(new[] { "1", "T1" }, loaded.Select(t => t.TableNumber));
        Assert.Equal("CIRCLE", loaded[1].ShapeType);
        Assert.Equal(80, loaded[0].Width);
    }

    [Fact]
    public void A_table_left_out_of_the_layout_is_deleted_with_its_open_order()
    {
        var kept = new TableConfig { TableNumber = "1", Width = 50, Height = 50 };
        var removed = new TableConfig { TableNumber = "2", Width = 50, Height = 50 };
        DatabaseService.SaveTableConfigs(new[] { kept, removed });
        // The open order is keyed by the Id that the previous save gave table 2.
        DatabaseService.SaveOpenOrder(new RestaurantTable { Id = removed.Id, TableNumber = "2", IsOrderStarted = true });

        DatabaseService.SaveTableConfigs(new[] { kept });

        Assert.Equal("1", Assert.Single(DatabaseService.LoadTableConfigs()).TableNumber);
        Assert.Empty(DatabaseService.LoadOpenOrders());
    }

    [Fact]
    public void The_menu_is_saved_and_loaded_in_place_of_the_example_menu()
    {
        DatabaseService.SaveMenu(Categories(), new[]
        {
            new MenuItemConfig { Name = " Flan ", CategoryName = "POSTRES", Price = 55.5m, IvaApplicable = false, IsVisible = false },
            new MenuItemConfig { Name = "Kimchi Jjigae", CategoryName = "SOPAS", Price = 180m, PrinterTarget = "주방" }
        });

        Assert.Equal(new[] { "SOPAS", "POSTRES" }, DatabaseService.LoadMenuCategories().Select(c => c.Name));
        var items = DatabaseService.LoadMenuItems();
        Assert.Equal(new[] { "Flan", "Kimchi Jjigae" }, items.Select(i => i.Name));
        Assert.Equal(55.5m, items[0].Price);
        Assert.False(items[0].IsVisible);
        Assert.Equal("주방", items[1].PrinterTarget);
    }

    [Fact]
    public void A_menu_with_an_item_of_an_unknown_category_is_refused_and_the_old_menu_kept()
    {
        // Counts the menu already present, which the refused save must leave unchanged.
        var before = DatabaseService.LoadMenuItems().Count;

        Assert.Throws<InvalidOperationException>(() => DatabaseService.SaveMenu(Categories(), new[]
        {
            new MenuItemConfig { Name = "Soju", CategoryName = "BEBIDA", Price = 150m }
        }));

        Assert.Equal(before, DatabaseService.LoadMenuItems().Count);
        // BEBIDA still exists among the old categories, so the item was checked against the
        // categories passed in, not against those already stored.
        Assert.Contains(DatabaseService.LoadMenuCategories(), c => c.Name == "BEBIDA");
    }

    [Fact]
    public void Starting_again_keeps_a_saved_menu_instead_of_adding_the_example_one()
    {
        DatabaseService.SaveMenu(Categories(), new[] { new MenuItemConfig { Name = "Flan", CategoryName = "POSTRES", Price = 50m } });

        // Calling Initialize again acts as a restart of the program.
        DatabaseService.Initialize();

        Assert.Equal("Flan", Assert.Single(DatabaseService.LoadMenuItems()).Name);
    }
}
