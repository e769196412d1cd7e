/*
 * A named group of open-order item snapshots; Items starts as an empty list.
 */
namespace RestaurantPOS.Models;

public class OpenOrderGroupSnapshot
{
    public string Name { get; set; } = "";
    public List<OpenOrderItemSnapshot> Items { get; set; } = new();
}
