/*
 * Data holder for a menu category's sort order, tax flag and printer target, with defaults set on
 * each new instance.
 */
namespace RestaurantPOS.Models;

public class MenuCategoryConfig
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public int SortOrder { get; set; }
    public bool IvaApplicable { get; set; } = true;
    public string PrinterTarget { get; set; } = "NO IMPRIMIR";
}
