// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Draws the Material Design icon <see cref="Kind"/> in its Foreground.</summary>
public class PackIcon : Control
{
    // Paths on a 24 x 24 grid, from the Material Design Icons set.
    private static readonly Dictionary<PackIconKind, Geometry> Paths = new()
    {
        [PackIconKind.ContentSave] = Frozen("M15,9H5V5H15M12,19A3,3 0 0,1 9,16A3,3 0 0,1 12,13A3,3 0 0,1 15,16A3,3 0 0,1 12,19M17,3H5C3.89,3 3,3.9 3,5V19A2,2 0 0,0 5,21H19A2,2 0 0,0 21,19V7L17,3Z"),
        [PackIconKind.Delete] = Frozen("M19,4H15.5L14.5,3H9.5L8.5,4H5V6H19M6,19A2,2 0 0,0 8,21H16A2,2 0 0,0 18,19V7H6V19Z"),
    };

    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
        new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override Size MeasureOverride(Size constraint) => new(16, 16);

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Only the two kinds in Paths draw anything here; any other Kind leaves the control blank,
        // while the library has a path for every PackIconKind.
        if (!Paths.TryGetValue(Kind, out var path)) return;
        drawingContext.PushTransform(new ScaleTransform(ActualWidth / 24, ActualHeight / 24));
        drawingContext.DrawGeometry(Foreground, null, path);
        drawingContext.Pop();
    }

    private static Geometry Frozen(string path)
    {
        var geometry = Geometry.Parse(path);
        geometry.Freeze();
        return geometry;
    }
}
