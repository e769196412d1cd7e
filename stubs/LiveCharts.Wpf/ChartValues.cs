// Stands in for the LiveCharts.Wpf package; not the real library.
namespace LiveCharts;

/// <summary>The values of one series, one for each X label.</summary>
public class ChartValues<T> : List<T>
{
    public ChartValues(IEnumerable<T> collection) : base(collection)
    {
    }
}
