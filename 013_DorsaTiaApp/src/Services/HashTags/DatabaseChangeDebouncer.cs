using System;
using Avalonia.Threading;
using DorsaTia.Data;

namespace DorsaTia.App.Services.HashTags;

/// <summary>
/// Entprellt <see cref="TdDatabase.Changed"/>-Ereignisse mit einem Timer, so dass ein Fenster bei einem
/// Schwall von Datenbankänderungen nur ein einziges Mal neu lädt statt bei jedem einzelnen Ereignis.
/// </summary>
/// <remarks>
/// Das Ereignis kann auf einem beliebigen Thread eintreffen; der Rückruf wird über
/// <see cref="RunOnUiThread"/> auf dem UI-Thread ausgeführt, der Aufrufer muss also nicht dispatchen.
/// </remarks>
public sealed class DatabaseChangeDebouncer : IDisposable
{
    private readonly TdDatabase _db;
    private readonly Action _onChanged;
    private readonly Func<bool> _isActive;
    private readonly int _delayMs;
    private System.Threading.CancellationTokenSource _cts;

    /// <summary>
    /// Meldet die Änderung erst, wenn keine neue <see cref="TdDatabase.Changed"/> innerhalb von
    /// <paramref name="delayMs"/> kam, jedes Ereignis verschiebt den Timer. <paramref name="isActive"/> wird zum
    /// Ereigniszeitpunkt geprüft: ist der Aufrufer zu diesem Zeitpunkt nicht aktiv,
    /// werden die Ereignisse zwar gezählt (siehe <see cref="PendingChanges"/>), aber nicht gemeldet.
    /// </summary>
    /// <remarks>
    /// Der Konstruktor abonniert <see cref="TdDatabase.Changed"/>:
    /// <see cref="Dispose"/> ist die einzige Gegenstelle (<c>Changed -=</c>, plus Abbruch eines noch
    /// ausstehenden Timers). Jeder Aufrufer muss die Instanz daher verwalten und <b>unbedingt</b> disposen,
    /// weil sie sonst mit der Datenbank weiterlebt statt GC-fähig zu sein. Eine
    /// <see cref="Avalonia.Controls.Window"/> der Aufrufer kann das über <c>OnClosed</c>.
    /// </remarks>
    public DatabaseChangeDebouncer(TdDatabase db, Func<bool> isActive, Action onChanged, int delayMs = 400)
    {
        _db = db;
        _isActive = isActive;
        _onChanged = onChanged;
        _delayMs = delayMs;
        // A null database is tolerated: nothing is subscribed and Dispose then has nothing to
        // detach.
        if (_db != null) _db.Changed += OnDatabaseChanged;
    }

    /// <summary>
    /// Wieviele <see cref="TdDatabase.Changed"/>-Ereignisse seit dem letzten Auslösen (bzw. seit dem letzten
    /// <see cref="FlushIfPending"/>) eingingen.
    /// </summary>
    /// <remarks>
    /// Das zählt auch Ereignisse, die eintrafen, während der Aufrufer nicht aktiv war;
    /// <see cref="FlushIfPending"/> holt sie nach.
    /// </remarks>
    public int PendingChanges { get; private set; }

    private void OnDatabaseChanged(DatabaseChange change)
    {
        // Counted before the activity check so changes made while the caller is inactive can later
        // be caught up by FlushIfPending.
        PendingChanges++;
        // An inactive caller gets no timer; the change only waits in PendingChanges.
        if (!_isActive()) return;

        // Cancelling the previous timer is what makes each new event push the notification back by
        // the full delay.
        _cts?.Cancel();
        // The token is captured locally so a continuation only checks its own source, not one
        // replaced by a later event.
        var cts = _cts = new System.Threading.CancellationTokenSource();
        var token = cts.Token;
        System.Threading.Tasks.Task.Delay(_delayMs, token).ContinueWith(t =>
        {
            // ContinueWith runs even for a cancelled delay, so cancellation has to be checked
            // here.
            if (t.IsCanceled || token.IsCancellationRequested) return;
            RunOnUiThread(() =>
            {
                if (token.IsCancellationRequested) return;  // nach dem Warten, aber vor der Ausführung auf dem UI-Thread abgebrochen
                PendingChanges = 0;  // es wird alles neu geladen: nichts mehr anhängig
                _onChanged();
            });
        }, System.Threading.Tasks.TaskScheduler.Default);
    }

    /// <summary>
    /// Meldet sofort, wenn noch Ereignisse anhängig sind (siehe <see cref="PendingChanges"/>), und bricht einen
    /// noch laufenden Entprell-Timer ab.
    /// </summary>
    public void FlushIfPending()
    {
        // With nothing pending, no call is made and a running timer is left alone.
        if (PendingChanges == 0) return;
        // The running timer is cancelled so the same changes are not reported a second time after
        // this flush.
        _cts?.Cancel();
        PendingChanges = 0;
        _onChanged();
    }

    /// <summary>
    /// Stellt <paramref name="action"/> auf den UI-Thread zurück.
    /// </summary>
    /// <remarks>
    /// Wirft der Zugriff auf <see cref="Dispatcher.UIThread"/> (oder die Aktion selbst) eine Ausnahme, wird das
    /// im DebugLog notiert und die Aktion auf dem aufrufenden Thread ausgeführt.
    /// </remarks>
    public static void RunOnUiThread(Action action)
    {
        try
        {
            // On the UI thread the action runs at once and synchronously; from any other thread it
            // is posted and runs later.
            if (Dispatcher.UIThread.CheckAccess()) action();
            else Dispatcher.UIThread.Post(action);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"DatabaseChangeDebouncer: dispatcher unavailable, running inline: {ex.Message}");
            try { action(); } catch (Exception ex2) { DebugLog.Write($"DatabaseChangeDebouncer: {ex2}"); }
        }
    }

    /// <summary>Dispose.</summary>
    public void Dispose()
    {
        // Cancelling first keeps a timer that is still waiting from calling back into a disposed
        // owner.
        _cts?.Cancel();
        if (_db != null) _db.Changed -= OnDatabaseChanged;
    }
}
