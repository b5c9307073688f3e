using System;
using System.Threading;

namespace DorsaTia.App.Services;

/// <summary>
/// Der systemweite Einzelinstanz-Mutex.
///
/// <para>Hintergrund: die Prozesssuche nach dem eigenen Namen findet auf macOS
/// <b>nichts</b>, weil der Prozessname dort durch den Wirt auf <c>dotnet</c> steht.
/// Der Mutex ist der <b>namensunabhängige</b> Weg.</para>
/// </summary>
public sealed class MutexSperre : IInstanzSperre, IDisposable
{
    public const string Name = "DorsaTia-Mac-Einzelinstanz";

    private Mutex? _mutex;
    private bool _erhalten;

    private bool _verfuegbar = true;

    public SperrErgebnis VersucheZuErwerben()
    {
        if (_erhalten)
            return SperrErgebnis.Erhalten;
        if (!_verfuegbar)
            return SperrErgebnis.NichtVerfuegbar;

        try
        {
            // The handle is created once and kept, so later calls only retry WaitOne on the same
            // named mutex.
            _mutex ??= new Mutex(initiallyOwned: false, name: Name, out _);
            bool erhalten;
            try
            {
                // A zero timeout keeps startup from blocking: a mutex held elsewhere returns
                // Belegt at once.
                erhalten = _mutex.WaitOne(TimeSpan.Zero);
            }
            catch (AbandonedMutexException)
            {
                // Der Vorgänger lief ab, ohne freizugeben — maßgebend ist, dass WIR die Sperre
                // nun halten.
                erhalten = true;
            }
            _erhalten = erhalten;
            return erhalten ? SperrErgebnis.Erhalten : SperrErgebnis.Belegt;
        }
        catch (Exception ex)
        {
            // Nicht verfügbar ist NICHT belegt. Nur die Namenssuche entscheidet dann.
            DebugLog.Write($"[Einzelinstanz] Sperre nicht verfügbar: {ex.Message}");
            // After one failure every later call returns NichtVerfuegbar without trying again.
            _verfuegbar = false;
            _mutex = null;
            return SperrErgebnis.NichtVerfuegbar;
        }
    }

    /// <summary>
    /// Sperre loslassen.
    /// </summary>
    public void Freigeben()
    {
        if (_mutex is null)
            return;
        try
        {
            // ReleaseMutex is only called while this instance owns the mutex, because releasing an
            // unowned mutex throws.
            if (_erhalten)
                _mutex.ReleaseMutex();
        }
        catch
        {
            // Eine misslungene Freigabe wird übergangen.
        }
        finally
        {
            // The reset in finally lets a later VersucheZuErwerben start with a fresh handle.
            _erhalten = false;
            _mutex.Dispose();
            _mutex = null;
        }
    }

    public void Dispose()
    {
        Freigeben();
    }
}
