/*
 * One report row: quantity sold and sales amount for a product.
 */
namespace RestaurantPOS.Models;

public class ProductSalesRow
{
    public string ProductName { get; set; } = "";
    public int Quantity { get; set; }
    public decimal Sales { get; set; }
}
