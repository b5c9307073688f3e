/*
 * Keeps one shared progress state for the whole process. Each caller opens an entry keyed by its
 * own member name, then reports text and values against that key and closes it. Every change to
 * the view model and the window goes through Run, so it happens on the Avalonia UI thread. One
 * progress window is created when an entry opens and is closed once the view model no longer
 * reports itself open. All entries share one cancellation token source.
 */
using System.Diagnostics;
using System.Threading;
using Avalonia.Threading;
using DorsaTia.App.Views;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Services;

public class ProgressInfoManager
{
    private ProgressInfoManager()
    {
    }

    /// <summary>
    /// Lazy builds the single instance on the first read of Current, and the private constructor
    /// stops any other instance from being made.
    /// </summary>
    private static readonly Lazy<ProgressInfoManager> _instance = new(() => new ProgressInfoManager());
    public static ProgressInfoManager Current => _instance.Value;

    public ProgressInfoViewModel ViewModel { get; } = new();

    /// <summary>
    /// Every Log call appends to this file in the temp folder.
    /// </summary>
    private static readonly string _logPath =
        Path.Combine(Path.GetTempPath(), "callelin-progress.log");

    private ProgressInfoWindow? _window;

    /// <summary>
    /// CloseAsync uses this as the minimum display time. For example, an entry opened 400 ms ago
    /// waits 1100 ms before it closes.
    /// </summary>
    private const int MinimumVisibleMilliseconds = 1500;

    public bool IsCancellationRequested { get; private set; }

    public bool IsOpen => ViewModel.IsOpen;

    private CancellationTokenSource _cts = new();

    public CancellationToken Token => _cts.Token;

    /// <summary>
    /// Holds one stopwatch per instance name. Open fills it on the UI thread, CloseAsync reads it
    /// to work out the delay, and Close and CloseAll discard entries.
    /// </summary>
    private readonly Dictionary<string, Stopwatch> _openWatches = [];

    /// <summary>
    /// Öffnet einen Fortschritt und zeigt das Fortschrittsfenster an.
    /// </summary>
    /// <param name="text">Anzeigetext des Fortschritts.</param>
    /// <param name="minimum">Untere Grenze des Fortschrittsbalkens.</param>
    /// <param name="maximum">Obere Grenze des Fortschrittsbalkens.</param>
    /// <param name="value">Anfangswert des Fortschrittsbalkens.</param>
    /// <param name="instanceName">Servicetname.</param>
    /// <returns>Rückgabewert des Servicenamens.</returns>
    public string Open(string text, int minimum, int maximum, int value,
        [System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        // The flag is reset on every Open, even while other entries are still open.
        IsCancellationRequested = false;

        // The source is kept while entries are open, so their tokens stay linked. It is replaced
        // when nothing is open or it was already cancelled, so a new run does not start out
        // cancelled.
        if (!ViewModel.IsOpen || _cts.IsCancellationRequested)
        {
            var old = _cts;
            _cts = new CancellationTokenSource();
            old.Dispose();
        }

        Run(() =>
        {
            ViewModel.Open(text, minimum, maximum, value, instanceName);
            // Opening the same instance name again restarts its stopwatch.
            _openWatches[instanceName] = Stopwatch.StartNew();
            ShowWindow();
        });

        // Returns the caller's member name unless one was passed, so the caller can use it as the
        // key in later calls.
        return instanceName;
    }

    /// <summary>
    /// Schließt asynchron ASync.
    /// </summary>
    /// <param name="instanceName">Servicetname.</param>
    /// <returns>Die nachfolgende Aufgabe.</returns>
    public async Task CloseAsync([System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        // If no stopwatch exists, for example because the entry was never opened or was already
        // closed, the close happens at once without a delay.
        if (_openWatches.TryGetValue(instanceName, out var watch))
        {
            var remainingMilliseconds = MinimumVisibleMilliseconds - (int)watch.ElapsedMilliseconds;
            if (remainingMilliseconds > 0)
            {
                await Task.Delay(remainingMilliseconds);
            }

            _openWatches.Remove(instanceName);
        }

        Run(() =>
        {
            ViewModel.Close(instanceName);
            if (!ViewModel.IsOpen)
                HideWindow();
        });
    }

    /// <summary>
    /// Schließt den Dialog.
    /// </summary>
    /// <param name="instanceName">Servicetname.</param>
    public void Close([System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        // Unlike CloseAsync, this closes at once and ignores the minimum display time.
        _openWatches.Remove(instanceName);

        Run(() =>
        {
            ViewModel.Close(instanceName);
            if (!ViewModel.IsOpen)
                HideWindow();
        });
    }

    /// <summary>
    /// Schließt alle.
    /// </summary>
    public void CloseAll()
    {
        // The window is hidden no matter how many entries were open.
        _openWatches.Clear();

        Run(() =>
        {
            ViewModel.CloseAll();
            HideWindow();
        });
    }

    /// <summary>
    /// Führt Report durch.
    /// </summary>
    /// <param name="text">Anzeigetext des Fortschritts.</param>
    /// <param name="value">Übergebener Wert.</param>
    /// <param name="instanceName">Servicetname.</param>
    public void Report(string text, int value,
        [System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        Run(() =>
        {
            ViewModel.SetText(text, instanceName);
            ViewModel.SetValue(value, instanceName);
        });
    }

    /// <summary>
    /// Führt Report durch.
    /// </summary>
    /// <param name="text">Anzeigetext des Fortschritts.</param>
    /// <param name="value">Übergebener Wert.</param>
    /// <param name="maximum">Obere Grenze.</param>
    /// <param name="instanceName">Servicetname.</param>
    public void Report(string text, int value, int maximum,
        [System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        Run(() =>
        {
            // The maximum is set before the value, so the value is applied with the new maximum
            // already in place.
            ViewModel.SetMaximum(maximum, instanceName);
            ViewModel.SetValue(value, instanceName);
            ViewModel.SetText(text, instanceName);
        });
    }
    public void Report(int value, [System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        Run(() => ViewModel.SetValue(value, instanceName));
    }

    /// <summary>
    /// Legt Text fest.
    /// </summary>
    /// <param name="text">Anzeigetext.</param>
    /// <param name="instanceName">Servicetname.</param>
    public void SetText(string text, [System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        Run(() => ViewModel.SetText(text, instanceName));
    }

    /// <summary>
    /// Legt Hinweis fest.
    /// </summary>
    /// <param name="hinweis">Anzeigetext.</param>
    public void SetHinweis(string hinweis)
    {
        // A null hint is stored as an empty string.
        Run(() => ViewModel.Hinweis = hinweis ?? string.Empty);
    }

    /// <summary>
    /// Erhöht Increment.
    /// </summary>
    /// <param name="instanceName">Servicetname.</param>
    public void Increment([System.Runtime.CompilerServices.CallerMemberName] string instanceName = "")
    {
        Run(() => ViewModel.Increment(instanceName));
    }

    public void RequestCancel()
    {
        // The flag is set before Cancel, so callers that poll it see the request even if the
        // source has already been disposed and Cancel throws.
        IsCancellationRequested = true;
        try
        {
            _cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void ShowWindow()
    {
        try
        {
            Log("ShowWindow ENTER");
            // Only one window exists at a time, and later Opens reuse it.
            if (_window != null)
            {
                Log("  _window already exists, skip");
                return;
            }

            var owner = GetOwnerWindow();
            Log($"  owner = {(owner == null ? "null" : $"{owner.GetType().Name} pos={owner.Position} state={owner.WindowState}")}");
            _window = new ProgressInfoWindow();

            // The window is shown as owned by another window when one is found, and free-standing
            // otherwise.
            if (owner != null && _window != owner)
            {
                _window.Show(owner);
                Log($"  Show(owner) called, _window.IsVisible={_window.IsVisible}");
            }
            else
            {
                _window.Show();
                Log($"  Show() called, _window.IsVisible={_window.IsVisible}");
            }

            _window.Activate();
        }
        catch (Exception ex)
        {
            // Exceptions are only logged, so a failure in the window never reaches the caller of
            // Open.
            Log($"ShowWindow EXCEPTION: {ex}");
        }
    }

    private void HideWindow()
    {
        try
        {
            Log("HideWindow ENTER");
            var window = _window;
            // The field is cleared before Close, so a later ShowWindow creates a fresh window even
            // if Close throws.
            _window = null;
            if (window == null)
            {
                Log("  _window was null");
                return;
            }
            window.Close();
            Log("  Close() called");
        }
        catch (Exception ex)
        {
            Log($"HideWindow EXCEPTION: {ex}");
        }
    }

    private static void Log(string message)
    {
        // Failed log writes are ignored, so logging never breaks the progress calls.
        try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {message}\n"); } catch { }
    }

    private Avalonia.Controls.Window? GetOwnerWindow()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // Prefer the currently active window, otherwise the main window.
            foreach (var window in lifetime.Windows)
            {
                // The progress window itself is skipped, so it never becomes its own owner.
                if (window == _window)
                    continue;
                if (window.IsActive)
                    return window;
            }
            // Falls back to the main window, which can be null.
            return lifetime.MainWindow;
        }

        return null;
    }

    private static void Run(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return;
        }

        // Post queues the action, so a call from another thread returns before the action runs.
        Dispatcher.UIThread.Post(action);
    }
}
