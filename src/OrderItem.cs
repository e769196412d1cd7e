/*
 * Represents one line of an order, where some members are worked out from others, so changing
 * Name, Note, UnitPrice or Quantity also changes what the alias and computed members return.
 */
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

        // Back-office names for the same line: ProductName is Name, Memo is Note.
        public string ProductName { get => Name; set => Name = value; }
        public string Memo { get => Note; set => Note = value; }
        /// <summary>
        /// Total uses UnitPrice, whereas DisplayText uses Price; UnitPrice 2.50 and Quantity 3 give
        /// 7.50 whatever Price holds.
        /// </summary>
        public decimal Total => UnitPrice * Quantity;
        public bool IvaApplicable { get; set; } = true;
        public string PrinterTarget { get; set; }
        public int SubmittedQuantity { get; set; }
        public bool IsDiscounted { get; set; }


        /// <summary>
        /// With Price 2.5 and Quantity 3 this reads "Fries x3 @ $2.50 = $7.50".
        /// </summary>
        public string DisplayText => $"{Name} x{Quantity} @ ${Price:0.00} = ${Price * Quantity:0.00}";
        
    }
}
