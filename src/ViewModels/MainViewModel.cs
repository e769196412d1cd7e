using RestaurantPOS.Models;
using RestaurantPOS.Services;

namespace RestaurantPOS.ViewModels;

public class MainViewModel
{
    public List<RestaurantTable> Tables { get; } = new();

    public MainViewModel()
    {
        LoadTables();
    }

    // The tables of the layout, each with the open order that was saved for it.
    public void LoadTables()
    {
        // Clearing first makes a reload replace the tables rather than add them twice.
        Tables.Clear();
        foreach (var config in DatabaseService.LoadTableConfigs())
            Tables.Add(new RestaurantTable { Id = config.Id, TableNumber = config.TableNumber });

        foreach (var snapshot in DatabaseService.LoadOpenOrders())
        {
            // A snapshot is matched by table Id first, then by table number; a snapshot whose
            // table is no longer in the layout is skipped.
            var table = Tables.FirstOrDefault(t => t.Id == snapshot.TableId)
                        ?? Tables.FirstOrDefault(t => t.TableNumber == snapshot.TableNumber);
            if (table == null) continue;

            table.IsOccupied = snapshot.IsOccupied;
            table.IsOrderStarted = snapshot.IsOrderStarted;
            table.GuestCount = snapshot.GuestCount;
            table.PaymentMode = snapshot.PaymentMode;
            // New OrderGroup, OrderItem and PendingCancellation objects are built here, so the
            // tables never hold the snapshot's own objects.
            table.OrderGroups = snapshot.Groups.Select(g => new OrderGroup
            {
                Name = g.Name,
                OrderItems = g.Items.Select(i => new OrderItem
                {
                    ProductName = i.ProductName,
                    Category = i.Category,
                    Memo = i.Memo,
                    PrinterTarget = i.PrinterTarget,
                    Quantity = i.Quantity,
                    SubmittedQuantity = i.SubmittedQuantity,
                    UnitPrice = i.UnitPrice,
                    IsDiscounted = i.IsDiscounted,
                    IvaApplicable = i.IvaApplicable
                }).ToList()
            }).ToList();
            table.PendingCancellations = snapshot.PendingCancellations.Select(c => new PendingCancellation
            {
                OrderGroupName = c.OrderGroupName,
                ProductName = c.ProductName,
                PrinterTarget = c.PrinterTarget,
                Memo = c.Memo,
                Quantity = c.Quantity,
                UnitPrice = c.UnitPrice
            }).ToList();
        }
    }

    public void PersistOpenOrders()
    {
        DatabaseService.SaveOpenOrders(Tables);
    }
}
