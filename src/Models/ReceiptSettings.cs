/*
 * Receipt settings as six text fields, each defaulting to an empty string rather than null.
 */
namespace RestaurantPOS.Models;

public class ReceiptSettings
{
    public string BusinessName { get; set; } = "";
    public string Address { get; set; } = "";
    public string Phone { get; set; } = "";
    public string TaxId { get; set; } = "";
    public string FooterText { get; set; } = "";
    public string FacturaInfo { get; set; } = "";
}
