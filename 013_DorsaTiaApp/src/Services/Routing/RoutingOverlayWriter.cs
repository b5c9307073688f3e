using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Schreibt Routen-Overlays als Strecken-Dateien — neu angelegt, als Export an einen frei gewählten
/// Pfad oder mit Sicherungskopie zurück in ihre eigene Datei.
/// </summary>
public static class RoutingOverlayWriter
{
    /// <summary>Die Endung der eigenen Strecken-Austauschdatei.</summary>
    public const string AustauschEndung = ".rov";

    /// <summary>Mindestzahl an Punkten, ab der ein Overlay gespeichert wird.</summary>
    public const int MindestPunkteZumSpeichern = 3;

    /// <summary>
    /// Schreibt eine neue Route als eigene Strecken-Datei in den übergebenen Zwischenspeicher-Ordner
    /// und liefert den Pfad — <c>null</c> bei einem Fehler.
    /// </summary>
    public static string? SchreibeNeu(GpxRoute route, string zwischenspeicherOrdner)
    {
        if (route == null)
            return null;

        // An exception from creating the folder is not caught here and reaches the caller.
        Directory.CreateDirectory(zwischenspeicherOrdner);
        // A fresh GUID per call plus CreateNew means an existing file is never overwritten; a name
        // collision makes the write fail and returns null.
        var path = Path.Combine(zwischenspeicherOrdner, RoutingOverlayAufbau.NeuerDateiname(Guid.NewGuid()));
        return Schreibe(route, path, FileMode.CreateNew) ? path : null;
    }

    /// <summary>Schreibt eine Route als Datei an einen frei gewählten Pfad — der Export einer Strecke
    /// nach außen. <c>true</c> bei Erfolg, sonst <c>false</c>.</summary>
    public static bool Exportiere(GpxRoute route, string zielpfad)
        => Schreibe(route, zielpfad, FileMode.Create);

    /// <summary>
    /// Schreibt eine im Routing-/Bearbeiten-Modus angepasste Route zurück in ihre Overlay-Datei —
    /// mit Sicherungskopie, die bei einem Fehler zurückgestellt wird. Liefert <c>false</c> bei
    /// einem Fehler oder wenn das Overlay zu wenige Punkte hat.
    /// </summary>
    public static bool SpeichereMitSicherung(RoutingOverlay overlay)
    {
        if (overlay == null || string.IsNullOrEmpty(overlay.FilePath))
            return false;
        // Zu wenige Punkte: nichts speichern.
        if (overlay.PointCount < MindestPunkteZumSpeichern)
            return false;

        // A file path without a folder part, or a folder that no longer exists, fails before
        // anything is moved.
        var ordner = Path.GetDirectoryName(overlay.FilePath);
        if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
            return false;

        string? sicherung = null;
        try
        {
            if (File.Exists(overlay.FilePath))
            {
                // The old file is renamed to a free "name (n).ext" beside it rather than copied,
                // so the original path is empty while the new file is written.
                sicherung = EindeutigerName(overlay.FilePath);
                File.Move(overlay.FilePath, sicherung);
            }

            // Create truncates any file that appeared in the meantime.
            if (!Schreibe(AlsRoute(overlay), overlay.FilePath, FileMode.Create))
            {
                // A failed write leaves a partial file; StelleZurueck deletes it and moves the
                // backup back.
                StelleZurueck(sicherung, overlay.FilePath);
                return false;
            }

            // The backup is deleted only after a successful write.
            if (sicherung != null && File.Exists(sicherung))
                File.Delete(sicherung);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"RoutingOverlayWriter: '{overlay.FilePath}' liess sich nicht sichern/schreiben: {ex}");
            // Also restores when the move or delete above threw; with no backup taken this does
            // nothing.
            StelleZurueck(sicherung, overlay.FilePath);
            return false;
        }
    }

    /// <summary>Der erste freie Name „Stamm (1).endung“, „Stamm (2).endung“ … neben <paramref name="pfad"/>.</summary>
    public static string EindeutigerName(string pfad)
    {
        var ordner = Path.GetDirectoryName(pfad) ?? string.Empty;
        var stamm = Path.GetFileNameWithoutExtension(pfad);
        var endung = Path.GetExtension(pfad);
        // Counts up without limit until a free name turns up; for "a.rov" the first candidate is
        // "a (1).rov".
        for (var n = 1; ; n++)
        {
            var kandidat = Path.Combine(ordner, $"{stamm} ({n}){endung}");
            if (!File.Exists(kandidat))
                return kandidat;
        }
    }

    /// <summary>Stellt die Sicherung an ihren Platz zurück, falls das Schreiben scheiterte —
    /// <c>null</c> ist „es gab nichts zu sichern".</summary>
    private static void StelleZurueck(string? sicherung, string ziel)
    {
        try
        {
            if (sicherung == null || !File.Exists(sicherung))
                return;
            if (File.Exists(ziel))
                File.Delete(ziel);
            File.Move(sicherung, ziel);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"RoutingOverlayWriter: Sicherung '{sicherung}' liess sich nicht zurueckstellen: {ex}");
        }
    }

    /// <summary>Berechnet die GpxRoute für das übergebene RoutingOverlay, fügt also auch die Segmentendemarkierungen wieder ein.</summary>
    public static GpxRoute AlsRoute(RoutingOverlay overlay)
    {
        var route = new GpxRoute { Name = overlay.Name, DisplayColorHex = overlay.ColorHex };
        foreach (var segment in overlay.Segments)
        {
            foreach (var point in segment)
                route.RoutePoints.Add(new GpxRoutePoint { Latitude = point.Latitude, Longitude = point.Longitude });
            // Every segment, the last one included, ends with a point carrying only the "EOS"
            // description and no coordinates; that is how segment boundaries are written into a
            // single route.
            route.RoutePoints.Add(new GpxRoutePoint { Description = "EOS" });
        }
        return route;
    }

    /// <summary>Der Dateiname zu einem Routennamen — ungültige Zeichen werden zu „_“, Endung gesetzt.</summary>
    /// <param name="name">Routenname.</param>
    /// <param name="endung">Dateiendung, Standard das Austauschformat.</param>
    public static string DateinameAus(string name, string endung = AustauschEndung)
    {
        var basis = string.IsNullOrWhiteSpace(name) ? "Overlay" : name.Trim();
        foreach (var c in Path.GetInvalidFileNameChars())
            basis = basis.Replace(c, '_');
        // Trailing dots are trimmed after replacing invalid characters, so a name like "..." falls
        // back to "Overlay".
        basis = basis.Trim().TrimEnd('.');
        if (basis.Length == 0)
            basis = "Overlay";
        return basis + endung;
    }

    /// <summary>Schreibt eine Route in die übergebene Datei im übergebenen Modus (Anlegen oder Ersetzen);
    /// Fehler landen im DebugLog.
    /// </summary>
    private static bool Schreibe(GpxRoute route, string pfad, FileMode modus)
    {
        if (route == null)
            return false;

        try
        {
            using var stream = new FileStream(pfad, modus);
            using var writer = new GpxWriter(stream);
            writer.WriteRoute(route);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"RoutingOverlayWriter: '{pfad}' liess sich nicht schreiben: {ex}");
            return false;
        }
    }
}
