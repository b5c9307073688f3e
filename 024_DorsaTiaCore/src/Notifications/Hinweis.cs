using System;

namespace DorsaTia.Core.Notifications;

/// <summary>
/// Die reine Datenkarte einer auf dem aktiven Bildschirm eingeblendeten Hinweiszeile.
/// </summary>
public sealed record Hinweis(string Titel, string Meldung, string Einzelheiten);

/// <summary>
/// Entprellt die Hinweiszeile der Kartenansicht gemaess der Anforderung REQ-STANDORTKARTENHINWEIS-ENTPRELLUNG-001.
/// </summary>
public sealed class Hinweisdrossel
{
    /// <summary>
    /// Die ununterbrochene Sperrfrist, binnen der eine wortgleiche Hinweiszeile unterdrueckt wird.
    /// </summary>
    public static readonly TimeSpan Sperrfrist = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Initialisiert die Hinweisdrossel mit einer injizierbaren Uhr, der produktiven Wanduhr zur Laufzeit.
    /// </summary>
    /// <param name="uhr">Der lokale Zeitabruf, standardmaessig <see cref="DateTime.Now"/>.</param>
    public Hinweisdrossel(Func<DateTime>? uhr = null)
    {
        // Without a supplied clock the local wall time is used.
        _uhr = uhr ?? (() => DateTime.Now);
    }

    /// <summary>
    /// Kuerzt den Text auf seine ersten <paramref name="anzahl"/> Zeichen und haengt keine Auslassungspunkte an,
    /// gemaess der Anforderung REQ-STANDORTKARTENHINWEIS-DETAILZEILE-GESCHUETZT-001.
    /// </summary>
    /// <param name="text">Der ungekuerzte Ursprungstext.</param>
    /// <param name="anzahl">Die Obergrenze an Zeichen.</param>
    /// <returns>Der gekuerzte Text ohne Auslassungspunkte.</returns>
    public static string MaxErsteZeichen(string text, int anzahl)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        if (text.Length > anzahl)
        {
            // The text is cut hard at anzahl characters, with no ellipsis.
            return text[..anzahl];
        }
        return text;
    }

    /// <summary>
    /// Meldet eine Hinweisangabe an und entscheidet, ob sie dargestellt wird.
    /// </summary>
    /// <param name="titel">Die Titelzeile des Hinweises.</param>
    /// <param name="meldung">Die Meldungszeile des Hinweises.</param>
    /// <param name="einzelheiten">Der Einzelheiten-Text des Hinweises.</param>
    /// <returns>Die Hinweiskarte, null bei Unterdrueckung.</returns>
    public Hinweis? Anmelden(string titel, string meldung, string einzelheiten)
    {
        var jetzt = _uhr();
        var karte = new Hinweis(titel, meldung ?? string.Empty, einzelheiten ?? string.Empty);
        if (_letzter is not null)
        {
            // The absolute difference also treats a clock that jumped backwards by more than five
            // seconds as an expired lock.
            var verstrichen = Math.Abs((_letzterZeitpunkt - jetzt).TotalSeconds);
            if (verstrichen > Sperrfrist.TotalSeconds)
            {
                _letzter = null;
            }
        }
        // Record equality compares title, message and details. A notice that differs in any one of
        // them is always shown and replaces the remembered one.
        if (_letzter is not null && _letzter.Equals(karte))
        {
            var verstrichen = Math.Abs((_letzterZeitpunkt - jetzt).TotalSeconds);
            // Exactly five seconds still counts as inside the lock.
            if (verstrichen <= Sperrfrist.TotalSeconds)
            {
                return null;
            }
        }
        // The timestamp moves only when a notice is shown. Suppressed repeats do not extend the
        // lock, so one shown at 0 s and repeated at 3 s appears again after 5 s.
        _letzter = karte;
        _letzterZeitpunkt = jetzt;
        return karte;
    }

    private readonly Func<DateTime> _uhr;
    private Hinweis? _letzter;
    private DateTime _letzterZeitpunkt;
}
