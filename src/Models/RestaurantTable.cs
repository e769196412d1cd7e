/*
 * Live state of one table: occupancy, ordering started, guests, payment mode, order groups and
 * pending cancellations, with both lists starting empty; OpenOrderSnapshot mirrors these fields.
 */
namespace RestaurantPOS.Models;

public class RestaurantTable
{
    public long Id { get; set; }
    public string TableNumber { get; set; } = "";
    public bool IsOccupied { get; set; }
    public bool IsOrderStarted { get; set; }
    public int GuestCount { get; set; }
    public string PaymentMode { get; set; } = "";
    public List<OrderGroup> OrderGroups { get; set; } = new();
    public List<PendingCancellation> PendingCancellations { get; set; } = new();
}
