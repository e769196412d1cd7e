// Stands in for the LiveCharts.Wpf package; not the real library.
namespace LiveCharts;

public enum LegendLocation
{
    None,
    Bottom,
}
