// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>Shows <see cref="DialogContent"/> over its content while <see cref="IsOpen"/>.</summary>
public class DialogHost : ContentControl
{
    /// <summary>Closes the nearest DialogHost above the element it is executed on; its parameter is the dialog's result.</summary>
    public static readonly RoutedCommand CloseDialogCommand = new(nameof(CloseDialogCommand), typeof(DialogHost));

    public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
        nameof(DialogContent), typeof(object), typeof(DialogHost));

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(DialogHost),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

    private TaskCompletionSource<object?>? _showing;
    private object? _closeParameter;

    public DialogHost()
    {
        // The template is set as a local value, so a Style cannot replace it, unlike the library's
        // DialogHost, whose look comes from its theme style.
        Template = CreateTemplate();
        CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, e) =>
        {
            _closeParameter = e.Parameter;
            IsOpen = false;
            e.Handled = true;
        }));
    }

    public object? DialogContent
    {
        get => GetValue(DialogContentProperty);
        set => SetValue(DialogContentProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    /// <summary>Opens the dialog (with new content unless null); completes with the CloseDialogCommand parameter.</summary>
    public Task<object?> ShowDialog(object? content)
    {
        if (content != null) DialogContent = content;
        // Opening while a dialog is still shown completes the earlier call with null and replaces
        // it, whereas the MaterialDesignThemes DialogHost throws InvalidOperationException when it
        // is already open.
        _showing?.TrySetResult(null);
        _showing = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var task = _showing.Task;
        IsOpen = true;
        return task;
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var host = (DialogHost)d;
        if ((bool)e.NewValue) return;
        var showing = host._showing;
        var result = host._closeParameter;
        host._showing = null;
        host._closeParameter = null;
        showing?.TrySetResult(result);
    }

    // Content, and above it a dimmed layer with the dialog card in the middle, visible while IsOpen.
    private static ControlTemplate CreateTemplate()
    {
        var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
        dialog.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DialogContentProperty));

        var card = new FrameworkElementFactory(typeof(Border));
        card.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        card.SetResourceReference(Border.BackgroundProperty, "MaterialDesignPaper");
        card.SetResourceReference(TextElement.ForegroundProperty, "MaterialDesignBody");
        card.AppendChild(dialog);

        var overlay = new FrameworkElementFactory(typeof(Grid));
        overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
        overlay.SetValue(VisibilityProperty, new TemplateBindingExtension(IsOpenProperty) { Converter = new BooleanToVisibilityConverter() });
        overlay.AppendChild(card);

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(content);
        root.AppendChild(overlay);
        return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
    }
}
