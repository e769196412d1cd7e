/*
 * Describes one sellable item: its id, name, category, price, tax and the count in stock.
 */
namespace RestaurantPOS
{
    public class MenuItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public int Stock { get; set; }
    }
}
