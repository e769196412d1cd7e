/*
 * Position and size of one table as doubles, plus its shape type and area name; new instances
 * start as RECTANGLE in a fixed default area.
 */
namespace RestaurantPOS.Models;

public class TableConfig
{
    public long Id { get; set; }
    public string TableNumber { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string ShapeType { get; set; } = "RECTANGLE";
    public string AreaName { get; set; } = "1층";
}
