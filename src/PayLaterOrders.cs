/*
 * Holds one pay-later order as plain settable properties with no logic, so callers supply and
 * check every value.
 */
namespace RestaurantPOS
{

    public class PayLaterOrders
    {
        public int Id { get; set; }
        public string InvoiceNumber {get;set;}
        public int OrderNumber { get; set; }
        public string OrderType { get; set; }

        public int TableNumber { get; set; }
        public int TotalCustomers { get; set; }
        public string Status { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxRate { get; set; }
        /// <summary>
        /// Stored separately from TaxRate; nothing here derives one from the other.
        /// </summary>
        public decimal Tax { get; set; }
        public decimal DiscountRate { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal Tip { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentStatus { get; set; }
        public string CustomerDetails { get; set; }
        /// <summary>
        /// A string, not a date type, so its format is set by callers.
        /// </summary>
        public string CreatedAt { get; set; }


    }
}
