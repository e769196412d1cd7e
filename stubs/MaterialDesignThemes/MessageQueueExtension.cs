// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf;

/// <summary><c>{materialDesign:MessageQueue}</c>: a new <see cref="SnackbarMessageQueue"/>.</summary>
[MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
public class MessageQueueExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
}
