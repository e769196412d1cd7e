// Stands in for the LiveCharts.Wpf package; not the real library.
using System.Collections.ObjectModel;

namespace LiveCharts.Wpf;

public class AxesCollection : ObservableCollection<Axis>
{
}
