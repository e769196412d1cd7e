/*
 * Data holder for a failed print: when, which printer target, table and guest, the payload text,
 * and whether it is resolved.
 */
namespace RestaurantPOS.Models;

public class PrintFailureRecord
{
    public long Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public string PrinterTarget { get; set; } = "";
    public string TableNumber { get; set; } = "";
    public string Guest { get; set; } = "";
    public string Payload { get; set; } = "";
    public bool Resolved { get; set; }
}
