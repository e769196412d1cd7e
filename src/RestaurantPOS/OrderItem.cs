namespace RestaurantPOS
{
    public class OrderItem
    {
        public int MenuItemId { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Price {  get; set; }
        public decimal UnitTax { get; set; }
        public int Quantity {  get; set; }
        public string Note { get; set; }


        public string DisplayText => $"{Name} x{Quantity} @ ${Price:0.00} = ${Price * Quantity:0.00}";
        
    }
}
