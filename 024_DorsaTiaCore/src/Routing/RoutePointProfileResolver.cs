using System.Text.Json;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Loest den im Wegpunkt gespeicherten Antriebstyp zu einem richtigen Profil auf.
///
/// Gespeichert ist entweder nur die GUID eines Profils oder die ganze JSON-Definition.
/// </summary>
public static class RoutePointProfileResolver {
    /// <summary>
    /// Das aufgeloeste Profil, ob eine eingebettete Definition dauerhaft aufgenommen werden soll,
    /// und ob der gespeicherte Wert nicht zu lesen war.
    /// </summary>
    public readonly record struct Ergebnis(
        RoutingProfile? Profil,
        bool DauerhaftAufnehmen,
        bool WarUnlesbar) {

        public static readonly Ergebnis Keines = new(null, false, false);
    }

    /// <summary>
    /// Loest den gespeicherten Wert eines Wegpunkts zu einem Profil auf.
    /// </summary>
    /// <param name="gespeichert">Was der Wegpunkt gespeichert hat - die GUID eines Profils oder
    /// die eingebettete Definition des aelteren Formats.</param>
    /// <param name="vorhandene">Die Profile, die die App kennt.</param>
    /// <param name="darfDauerhaft">Ob eine unbekannte eingebettete Definition dauerhaft aufgenommen werden darf.</param>
    public static Ergebnis Aufloesen(string? gespeichert, IReadOnlyList<RoutingProfile> vorhandene,
                                     Func<bool>? darfDauerhaft = null) {
        // Null, empty or whitespace means no profile and is not reported as unreadable.
        if (string.IsNullOrWhiteSpace(gespeichert))
            return Ergebnis.Keines;

        string s = gespeichert.Trim();

        // ── Ein Verweis: nur die GUID. ───────────────────────────────────────
        if (Guid.TryParse(s, out _)) {
            return new Ergebnis(Suchen(vorhandene, s), DauerhaftAufnehmen: false, WarUnlesbar: false);
        }

        // ── Das aeltere Format: die Definition, im Punkt eingebettet. ───────────

        RoutingProfile? eingebettet;
        try {
            eingebettet = JsonSerializer.Deserialize<RoutingProfile>(s, RoutingProfileStore.JsonOptions);
        }
        catch (JsonException) {
            // Binaer, abgeschnitten, keine JSON. Nicht erraten, was gemeint war.
            return new Ergebnis(null, false, true);
        }

        // JSON literal null deserialises without an exception, so it is reported as unreadable
        // here.
        if (eingebettet is null)
            return new Ergebnis(null, false, true);

        // Ist das eingebettete Profil schon bekannt, gilt das bekannte.
        if (!string.IsNullOrEmpty(eingebettet.GUID) && Suchen(vorhandene, eingebettet.GUID) is { } bekannt)
            return new Ergebnis(bekannt, DauerhaftAufnehmen: false, WarUnlesbar: false);

        // The callback is only invoked for an unknown embedded profile, and its absence means
        // never store.
        bool gespeichertWerden = darfDauerhaft is not null && darfDauerhaft();
        return new Ergebnis(eingebettet, gespeichertWerden, WarUnlesbar: false);
    }

    private static RoutingProfile? Suchen(IReadOnlyList<RoutingProfile> vorhandene, string guid) {
        if (vorhandene is null)
            return null;

        foreach (RoutingProfile p in vorhandene)
            if (p is not null && string.Equals(p.GUID, guid, StringComparison.OrdinalIgnoreCase))
                return p;

        return null;
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  SCHREIBEN UND DER NAECHSTE IM ZYKLUS
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Wie der Wegpunkt das Profil speichert: die ganze Definition als JSON.
    /// </summary>
    public static string? Schreiben(RoutingProfile? profil) {
        if (profil is null)
            return null;

        return JsonSerializer.Serialize(profil, RoutingProfileStore.JsonOptions);
    }

    /// <summary>
    /// Das Profil, das im Zyklus auf das aktuelle folgt. Nach dem letzten kommt `null`.
    /// </summary>
    public static RoutingProfile? NaechstesImZyklus(RoutingProfile? aktuell,
                                                    IReadOnlyList<RoutingProfile> vorhandene) {
        if (vorhandene is null || vorhandene.Count == 0)
            return null;

        // Noch keine Form gewaehlt: mit der ersten anfangen, nicht den Zyklus drehen.
        if (aktuell is null)
            return vorhandene[0];

        for (int i = 0; i < vorhandene.Count; i++) {
            // Matches by reference or by GUID, so a deserialised copy of a listed profile still
            // finds its place.
            if (!ReferenceEquals(vorhandene[i], aktuell)
                && !string.Equals(vorhandene[i]?.GUID, aktuell.GUID, StringComparison.OrdinalIgnoreCase))
                continue;

            // Am Ende angekommen zurueck auf kein Profil, nicht an den Anfang.
            return i + 1 < vorhandene.Count ? vorhandene[i + 1] : null;
        }

        // Was in der Datei steht, kennt die Liste nicht: an den Anfang.
        return vorhandene[0];
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  ABSCHNITTE UND PUNKTE
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Der Wegpunkt, an dem der Abschnitt beginnt, oder `-1`, wenn es den Abschnitt nicht gibt.
    /// </summary>
    /// <param name="abschnitt">Der Index des Abschnitts.</param>
    /// <param name="anzahlPunkte">Die Anzahl der Wegpunkte.</param>
    public static int MassgeblicherPunkt(int abschnitt, int anzahlPunkte) {
        // With n waypoints there are n-1 sections; section k begins at waypoint k, so the count of
        // 1 or less gives no section at all.
        if (abschnitt < 0 || abschnitt >= anzahlPunkte - 1)
            return -1;

        return abschnitt;
    }

    /// <summary>
    /// Ob ein am Wegpunkt gesetztes Profil auf einen folgenden Abschnitt wirkt - am Zielpunkt nicht.
    /// </summary>
    public static bool WirktAmPunkt(int punktIndex, int anzahlPunkte) {
        // The last waypoint starts no section, so a profile set there has no effect.
        return punktIndex >= 0 && punktIndex < anzahlPunkte - 1;
    }
}
