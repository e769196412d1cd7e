// Stands in for the MaterialDesignThemes package; not the real library.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Draws the <see cref="HintAssist"/> hint over its field while the field is empty.</summary>
internal class HintAdorner : Adorner
{
    /// <summary>
    /// Draws the hint as plain gray text; the real library shows it through its control templates,
    /// where it can float above the field.
    /// </summary>
    private HintAdorner(Control field) : base(field)
    {
        IsHitTestVisible = false;
        field.IsVisibleChanged += (_, _) => InvalidateVisual();
        switch (field)
        {
            case TextBox textBox: textBox.TextChanged += (_, _) => InvalidateVisual(); break;
            case PasswordBox passwordBox: passwordBox.PasswordChanged += (_, _) => InvalidateVisual(); break;
            case ComboBox comboBox: comboBox.SelectionChanged += (_, _) => InvalidateVisual(); break;
        }
    }

    public static void Attach(Control field)
    {
        var layer = AdornerLayer.GetAdornerLayer(field);
        if (layer == null || Find(field) != null) return;
        layer.Add(new HintAdorner(field));
    }

    public static void Refresh(Control field) => Find(field)?.InvalidateVisual();

    private static HintAdorner? Find(Control field) =>
        AdornerLayer.GetAdornerLayer(field)?.GetAdorners(field)?.OfType<HintAdorner>().FirstOrDefault();

    private bool IsEmpty => AdornedElement switch
    {
        TextBox textBox => textBox.Text.Length == 0,
        PasswordBox passwordBox => passwordBox.Password.Length == 0,
        ComboBox comboBox => comboBox.SelectedItem == null && string.IsNullOrEmpty(comboBox.Text),
        _ => false,
    };

    protected override void OnRender(DrawingContext drawingContext)
    {
        var field = (Control)AdornedElement;
        var hint = HintAssist.GetHint(field)?.ToString();
        if (string.IsNullOrEmpty(hint) || !field.IsVisible || !IsEmpty) return;
        var text = new FormattedText(hint, CultureInfo.CurrentUICulture, field.FlowDirection,
            new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch),
            field.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip)
        {
            MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis,
        };
        var left = field.BorderThickness.Left + field.Padding.Left + 2;
        text.MaxTextWidth = Math.Max(1, field.ActualWidth - left - field.BorderThickness.Right - field.Padding.Right);
        drawingContext.DrawText(text, new Point(left, (field.ActualHeight - text.Height) / 2));
    }
}
