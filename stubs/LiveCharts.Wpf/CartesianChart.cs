// Stands in for the LiveCharts.Wpf package; not the real library.
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf;

/// <summary>
/// Draws each line series of <see cref="Series"/> over the first X axis's labels, with the Y values
/// written through the first Y axis's LabelFormatter. The axes are logical children, so they take its DataContext.
/// </summary>
public class CartesianChart : Control
{
    private const int YSteps = 5;
    /// <summary>
    /// In this stub every series shares this one brush, so lines differ only by their points, while
    /// LiveCharts gives each series its own color from its palette.
    /// </summary>
    private readonly Brush _lineBrush = new SolidColorBrush(Color.FromRgb(0x21, 0x95, 0xF2));
    private readonly Pen _gridPen = new(new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)), 1);

    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(
        nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart),
        new FrameworkPropertyMetadata(LegendLocation.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public CartesianChart()
    {
        // Drawn left to right: inside a right-to-left screen the mirrored text would read backwards.
        FlowDirection = FlowDirection.LeftToRight;
        AxisX.CollectionChanged += OnAxesChanged;
        AxisY.CollectionChanged += OnAxesChanged;
    }

    public SeriesCollection? Series
    {
        get => (SeriesCollection?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public LegendLocation LegendLocation
    {
        get => (LegendLocation)GetValue(LegendLocationProperty);
        set => SetValue(LegendLocationProperty, value);
    }

    public AxesCollection AxisX { get; } = new();

    public AxesCollection AxisY { get; } = new();

    protected override IEnumerator LogicalChildren => AxisX.Concat(AxisY).GetEnumerator();

    private void OnAxesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (Axis axis in e.OldItems ?? Array.Empty<Axis>()) RemoveLogicalChild(axis);
        foreach (Axis axis in e.NewItems ?? Array.Empty<Axis>()) AddLogicalChild(axis);
        InvalidateVisual();
    }

    /// <summary>
    /// Nothing here reacts to the mouse or animates, unlike LiveCharts, which shows a data tooltip
    /// on hover and animates changes by default.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        var size = new Size(ActualWidth, ActualHeight);
        var linePen = new Pen(_lineBrush, 2);
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(size));
        // Each series is reduced to its Title and numeric Values and drawn as straight, unfilled
        // segments, whatever its type; a LiveCharts LineSeries curves and fills by default.
        var lines = (Series ?? new SeriesCollection())
            .Select(s => (s.Title, Values: s.Values?.Cast<object>().Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToList() ?? new List<double>()))
            .ToList();
        var all = lines.SelectMany(l => l.Values).ToList();
        var min = Math.Min(0, all.DefaultIfEmpty(0).Min());
        var max = all.DefaultIfEmpty(1).Max();
        if (max <= min) max = min + 1;
        var xLabels = AxisX.FirstOrDefault()?.Labels;
        var points = Math.Max(1, lines.Select(l => l.Values.Count).Append(xLabels?.Count ?? 0).Max());
        var yFormat = AxisY.FirstOrDefault()?.LabelFormatter ?? (v => v.ToString(CultureInfo.CurrentCulture));

        // Plot area: Y labels on the left, X labels and the legend below.
        var yTexts = Enumerable.Range(0, YSteps + 1).Select(i => Text(yFormat(min + (max - min) * i / YSteps))).ToList();
        var left = yTexts.Max(t => t.Width) + 8;
        var lineHeight = Text("0").Height;
        var bottom = lineHeight + 8 + (LegendLocation == LegendLocation.Bottom && lines.Count > 0 ? lineHeight + 8 : 0);
        var plot = new Rect(left, lineHeight / 2, Math.Max(0, size.Width - left - 10), Math.Max(0, size.Height - bottom - lineHeight / 2));
        double X(int i) => points == 1 ? plot.Left + plot.Width / 2 : plot.Left + plot.Width * i / (points - 1);
        double Y(double v) => plot.Bottom - plot.Height * (v - min) / (max - min);

        for (var i = 0; i <= YSteps; i++)
        {
            var y = Y(min + (max - min) * i / YSteps);
            dc.DrawLine(_gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
            dc.DrawText(yTexts[i], new Point(left - 6 - yTexts[i].Width, y - yTexts[i].Height / 2));
        }
        for (var i = 0; i < points; i++)
        {
            var label = Text(xLabels != null && i < xLabels.Count ? xLabels[i] : (i + 1).ToString(CultureInfo.CurrentCulture));
            dc.DrawText(label, new Point(X(i) - label.Width / 2, plot.Bottom + 4));
        }

        foreach (var line in lines)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                for (var i = 0; i < line.Values.Count; i++)
                {
                    var point = new Point(X(i), Y(line.Values[i]));
                    if (i == 0) context.BeginFigure(point, false, false);
                    else context.LineTo(point, true, true);
                }
            }
            dc.DrawGeometry(null, linePen, geometry);
            for (var i = 0; i < line.Values.Count; i++)
                dc.DrawEllipse(Background ?? Brushes.White, linePen, new Point(X(i), Y(line.Values[i])), 3, 3);
        }

        if (LegendLocation == LegendLocation.Bottom && lines.Count > 0)
        {
            var legend = Text(string.Join("   ", lines.Select(l => l.Title)));
            var x = (size.Width - legend.Width) / 2;
            var y = size.Height - lineHeight - 2;
            // One swatch precedes all the joined titles, where the LiveCharts legend gives each
            // series its own marker.
            dc.DrawRectangle(_lineBrush, null, new Rect(x - 16, y + lineHeight / 2 - 5, 10, 10));
            dc.DrawText(legend, new Point(x, y));
        }
    }

    private FormattedText Text(string text) => new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground ?? Brushes.Black,
        VisualTreeHelper.GetDpi(this).PixelsPerDip);
}
