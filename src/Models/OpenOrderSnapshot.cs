/*
 * Data holder for a table's open order. It holds the same fields as RestaurantTable, with snapshot
 * groups and pending cancellations as lists that start empty.
 */
namespace RestaurantPOS.Models;

public class OpenOrderSnapshot
{
    public long TableId { get; set; }
    public string TableNumber { get; set; } = "";
    public bool IsOccupied { get; set; }
    public bool IsOrderStarted { get; set; }
    public int GuestCount { get; set; }
    public string PaymentMode { get; set; } = "";
    public List<OpenOrderGroupSnapshot> Groups { get; set; } = new();
    public List<OpenCancellationSnapshot> PendingCancellations { get; set; } = new();
}
