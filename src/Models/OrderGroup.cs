/*
 * A named list of OrderItem entries, starting empty, with an IsAddGuestTab flag.
 */
namespace RestaurantPOS.Models;

public class OrderGroup
{
    public string Name { get; set; } = "";
    public bool IsAddGuestTab { get; set; }
    public List<OrderItem> OrderItems { get; set; } = new();
}
