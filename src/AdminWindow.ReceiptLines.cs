/*
 * Helpers that build receipt text by appending one-line paragraphs to a FlowDocument. Each call
 * adds its Paragraph at the end of the document's Blocks, so lines print in call order. Centered
 * lines set their own font size and colour; left and right lines keep the document's default size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RestaurantPOS;

public partial class AdminWindow : Window
{
    private static void AddCenteredLine(FlowDocument doc, string text, double size, bool bold = false, Brush? brush = null)
    {
        var paragraph = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            FontSize = size,
            Margin = new Thickness(0, 2, 0, 2),
            Foreground = brush ?? Brushes.Black
        };
        // Bold wraps the Run, so the weight applies to the whole line and the paragraph's other
        // settings stay as they are.
        Inline inline = bold ? new Bold(new Run(text)) : new Run(text);
        paragraph.Inlines.Add(inline);
        doc.Blocks.Add(paragraph);
    }

    private static void AddLeftLine(FlowDocument doc, string text, bool bold = false)
    {
        var paragraph = new Paragraph
        {
            TextAlignment = TextAlignment.Left,
            Margin = new Thickness(0, 1, 0, 1)
        };
        Inline inline = bold ? new Bold(new Run(text)) : new Run(text);
        paragraph.Inlines.Add(inline);
        doc.Blocks.Add(paragraph);
    }

    private static void AddRightLine(FlowDocument doc, string text, bool bold = false)
    {
        var paragraph = new Paragraph
        {
            TextAlignment = TextAlignment.Right,
            Margin = new Thickness(0, 1, 0, 1)
        };
        Inline inline = bold ? new Bold(new Run(text)) : new Run(text);
        paragraph.Inlines.Add(inline);
        doc.Blocks.Add(paragraph);
    }

    private static void AddSeparator(FlowDocument doc)
    {
        // The dash run is a left-aligned text line, so how wide it looks depends on the document's
        // font and page width.
        AddLeftLine(doc, "----------------------------------------", false);
    }
}
