// Stands in for the MaterialDesignThemes package; not the real library.
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf;

/// <summary>Messages waiting for a <see cref="Snackbar"/>; each is shown for a few seconds, in order.</summary>
public class SnackbarMessageQueue
{
    private static readonly TimeSpan MessageDuration = TimeSpan.FromSeconds(3);
    private readonly Queue<object> _messages = new();
    private Snackbar? _snackbar;
    private DispatcherTimer? _timer;

    public void Enqueue(object content)
    {
        _messages.Enqueue(content);
        if (_timer == null) ShowNext();
    }

    internal void Attach(Snackbar snackbar)
    {
        _snackbar = snackbar;
        if (_timer == null) ShowNext();
    }

    private void ShowNext()
    {
        if (_snackbar == null) return;
        if (_messages.Count == 0)
        {
            _timer = null;
            _snackbar.Hide();
            return;
        }
        _snackbar.Show(_messages.Dequeue());
        _timer = new DispatcherTimer(MessageDuration, DispatcherPriority.Normal, (s, _) =>
        {
            ((DispatcherTimer)s!).Stop();
            ShowNext();
        }, _snackbar.Dispatcher);
    }
}
