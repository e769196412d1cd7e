/*
 * Holds one invoice line: quantity, name, line and unit prices, tax, currency, a free-text note
 * and the height kept for that note.
 */
namespace RestaurantPOS
{
    public class Invoice
    {
        public int qty { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public decimal unitprice { get; set; }

        public decimal tax { get; set; }
        public string currency { get; set; }
        public string note { get; set; }
        public double noteHeight { get; set; }
    }
}
