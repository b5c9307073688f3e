using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services;

/// <summary>
/// Erkennt beim Start eine zweite laufende Instanz über zwei Wege: die Einzelinstanz-Sperre
/// (<see cref="IInstanzSperre"/>) und die Prozesssuche nach dem eigenen Prozessnamen.
/// Danach wird geprüft, ob die WPF-Fassung (<c>DorsaTia</c>) läuft, die denselben
/// Datenordner benutzt.
///
/// <para>Trägt der eigene Prozess einen Wirtsnamen wie <c>dotnet</c>, taugt die Namenssuche
/// nicht; dann entscheidet nur die Sperre.</para>
/// </summary>
public sealed class EinzelinstanzWache : IDisposable
{
    /// <summary>Prozessname der WPF-Fassung.</summary>
    public const string Td8ProzessName = "DorsaTia";

    /// <summary>Wie oft im Abstand von etwa einer Sekunde nach einer zweiten Instanz gesucht wird.</summary>
    public const int Wiederholungen = 12;

    /// <summary>Wie oft im Abstand von etwa einer Sekunde nach der WPF-Fassung gesucht wird.</summary>
    public const int Td8Wiederholungen = 3;

    private readonly IProzessSpaeher _spaeher;
    private readonly IInstanzSperre _sperre;
    private readonly Func<TimeSpan, CancellationToken, Task> _warte;
    private readonly Action<string> _protokoll;

    private bool _sperreErhalten;
    private SperrErgebnis _letztesSperrErgebnis = SperrErgebnis.NichtVerfuegbar;

    public EinzelinstanzWache(
        IProzessSpaeher? spaeher = null,
        IInstanzSperre? sperre = null,
        Func<TimeSpan, CancellationToken, Task>? warte = null,
        Action<string>? protokoll = null)
    {
        // Each missing dependency falls back to the real process search, mutex, Task.Delay and
        // debug log.
        _spaeher = spaeher ?? new EchterProzessSpaeher();
        _sperre = sperre ?? new MutexSperre();
        _warte = warte ?? ((dauer, ct) => Task.Delay(dauer, ct));
        _protokoll = protokoll ?? (text => DebugLog.Write("[Einzelinstanz] " + text));
    }

    /// <summary>Ob diese Instanz die Einzelinstanz-Sperre hält.</summary>
    public bool SperreGehoertUns => _sperreErhalten;

    /// <summary>
    /// Prüft, ob eine zweite Instanz oder die WPF-Fassung läuft, und entscheidet, ob der Start
    /// weitergeht. Die Rückfragen spricht der Aufrufer, weil sie in der <i>Benutzerschicht</i> stehen.
    /// </summary>
    public async Task<StartEntscheidung> PruefeAsync(
        Func<IReadOnlyList<ProzessAngabe>, Task<InstanzAntwort>> frageZweitinstanz,
        Func<IReadOnlyList<ProzessAngabe>, Task<bool>> frageTd8,
        CancellationToken ct = default)
    {
        var eigener = _spaeher.Eigener();

        // Wirtsnamen wie `dotnet` taugen nicht zur Namenssuche; dann entscheidet nur die Sperre.
        var nameTaugt = NameTaugtZurSuche(eigener.Name);
        if (!nameTaugt)
            _protokoll($"Prozessname '{eigener.Name}' ist ein Wirtsname — Namenssuche aus, nur die Sperre zählt.");

        IReadOnlyList<ProzessAngabe> andere = Array.Empty<ProzessAngabe>();
        var zweitinstanz = false;
        // Up to 12 tries with a wait between them, about 11 s in all, give an instance that is
        // closing time to finish.
        for (var versuch = 1; versuch <= Wiederholungen; versuch++)
        {
            // Einmal erhalten, bleibt die Sperre unsere; nur sonst wird erneut gefragt.
            if (!_sperreErhalten)
            {
                // While the lock is held elsewhere or unavailable, every try asks again.
                _letztesSperrErgebnis = _sperre.VersucheZuErwerben();
                _sperreErhalten = _letztesSperrErgebnis == SperrErgebnis.Erhalten;
            }

            // Gleichnamige fremde Prozesse.
            andere = nameTaugt
                ? AndereMitEigenemNamen(eigener)
                : Array.Empty<ProzessAngabe>();

            // Belegte Sperre oder gleichnamige Fremdprozesse bedeuten Zweitinstanz.
            zweitinstanz = _letztesSperrErgebnis == SperrErgebnis.Belegt || andere.Count > 0;
            // The first try with neither signal ends the loop at once, so a normal start does not
            // wait.
            if (!zweitinstanz)
                break;

            // Nach dem letzten Durchlauf wird nicht mehr gewartet.
            if (versuch < Wiederholungen)
                await _warte(EineSekunde, ct).ConfigureAwait(true);
        }

        if (zweitinstanz)
        {
            _protokoll($"Zweite Instanz erkannt (Sperre={_letztesSperrErgebnis}, " +
                       $"gleichnamige Fremdprozesse={andere.Count}). Rückfrage an den Nutzer.");
            // ConfigureAwait(true) keeps the UI context for the dialogs that follow.
            switch (await frageZweitinstanz(andere).ConfigureAwait(true))
            {
                case InstanzAntwort.AndereBeenden:
                    // Only name-search hits are ended; when only the lock showed a second
                    // instance, the list is empty and nothing is killed.
                    foreach (var p in andere)
                    {
                        if (p.Id == eigener.Id)
                            continue;
                        var ok = _spaeher.Beende(p.Id, BeendeWartezeit);
                        _protokoll($"Instanz {p.Id} beendet: {(ok ? "ja" : "NEIN, läuft noch")}");
                    }
                    // Nach dem Beenden die Sperre erneut zu erwerben versuchen: ihre Halterin
                    // ist mit dem Prozess verschwunden.
                    if (!_sperreErhalten)
                    {
                        // The lock is tried once more here; if it is still not ours, the start
                        // continues anyway.
                        _letztesSperrErgebnis = _sperre.VersucheZuErwerben();
                        _sperreErhalten = _letztesSperrErgebnis == SperrErgebnis.Erhalten;
                        if (!_sperreErhalten)
                            _protokoll("Sperre bleibt fremd — es läuft möglicherweise weiter eine Instanz.");
                    }
                    break;

                case InstanzAntwort.Wechseln:
                    // Vorhandenes Fenster nach vorn holen und den neuen Start aufgeben.
                    foreach (var p in andere)
                    {
                        // The loop stops at the first window that came to the front.
                        if (p.Id != eigener.Id && _spaeher.HoleNachVorn(p.Id))
                        {
                            _protokoll($"Instanz {p.Id} nach vorn geholt.");
                            break;
                        }
                    }
                    _protokoll("Start aufgegeben, die laufende Instanz behält ihre Daten.");
                    return StartEntscheidung.Beenden;

                default:
                    _protokoll("Start vom Nutzer abgebrochen.");
                    return StartEntscheidung.Beenden;
            }
        }

        // Nach der WPF-Fassung nur suchen, wenn diese Instanz nicht selbst so heißt;
        // CalleLin-Prozesse gleichen Namens zählen nicht.
        var td8 = Array.Empty<ProzessAngabe>().AsReadOnly();
        // The comparison ignores case, so an instance that is itself named DorsaTia never
        // warns about itself.
        if (!string.Equals(eigener.Name, Td8ProzessName, StringComparison.OrdinalIgnoreCase))
        {
            for (var versuch = 1; versuch <= Td8Wiederholungen; versuch++)
            {
                // Each try searches again, and the loop stops as soon as the list is empty.
                td8 = _spaeher.Suche(Td8ProzessName)
                              .Where(p => !IstCalleLin(_spaeher.Produktname(p.Id)))
                              .ToList().AsReadOnly();
                if (td8.Count == 0)
                    break;
                if (versuch < Td8Wiederholungen)
                    await _warte(EineSekunde, ct).ConfigureAwait(true);
            }
        }

        // Only processes still found in the last try lead to the warning.
        if (td8.Count > 0)
        {
            _protokoll($"TD8/WPF läuft ({td8.Count} Prozess(e)) — gemeinsamer Datenordner. Warnung an den Nutzer.");
            if (!await frageTd8(td8).ConfigureAwait(true))
            {
                _protokoll("Start wegen laufendem TD8 abgebrochen.");
                return StartEntscheidung.Beenden;
            }
            _protokoll("Nutzer startet trotz laufendem TD8.");
        }

        return StartEntscheidung.Weiter;
    }

    /// <summary>Ob der Produktname einen CalleLin-Prozess bezeichnet.</summary>
    public static bool IstCalleLin(string? produktname) =>
        !string.IsNullOrEmpty(produktname)
        && produktname.Contains("CalleLin", StringComparison.OrdinalIgnoreCase);

    private IReadOnlyList<ProzessAngabe> AndereMitEigenemNamen(ProzessAngabe eigener) =>
        _spaeher.Suche(eigener.Name).Where(p => p.Id != eigener.Id).ToList();

    /// <summary>Prozessnamen des Wirts, unter denen die Anwendung laufen kann.</summary>
    private static readonly string[] Wirtsnamen =
    {
        "dotnet", "dotnet.exe", "testhost", "testhost.exe", "vstest.console", "vstest.console.exe",
    };

    /// <summary>Ob der eigene Prozessname als Suchbegriff taugt.</summary>
    public static bool NameTaugtZurSuche(string? name) =>
        !string.IsNullOrWhiteSpace(name) && !Wirtsnamen.Contains(name, StringComparer.OrdinalIgnoreCase);

    private static readonly TimeSpan EineSekunde = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan BeendeWartezeit = TimeSpan.FromSeconds(5);

    /// <summary>Gibt die Sperre frei.</summary>
    public void Dispose() => _sperre.Freigeben();
}
