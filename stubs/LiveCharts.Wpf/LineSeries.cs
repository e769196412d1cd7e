// Stands in for the LiveCharts.Wpf package; not the real library.
using System.Collections;

namespace LiveCharts.Wpf;

/// <summary>A line through <see cref="Values"/>, named <see cref="Title"/> in the legend.</summary>
public class LineSeries
{
    public string? Title { get; set; }

    public IEnumerable? Values { get; set; }
}
