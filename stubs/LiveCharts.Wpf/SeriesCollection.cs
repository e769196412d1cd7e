// Stands in for the LiveCharts.Wpf package; not the real library.
using LiveCharts.Wpf;

namespace LiveCharts;

/// <summary>The series a <see cref="CartesianChart"/> draws.</summary>
public class SeriesCollection : List<LineSeries>
{
}
