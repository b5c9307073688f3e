using System.Text.Json;
using DorsaTia.Core.Gpx;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Die gefundenen Routen im Karten-Fenster — je eine Datei je Route im Ordner „RoutingOverlays“ der Daten-
/// bibliothek. Laden, Hinzufügen und Entfernen berichten ihre Fehler über <see cref="System.Diagnostics.Trace"/>.
/// </summary>
public sealed class RoutingOverlayStore
{
    /// <summary>Unterordner unter <see cref="TdPaths.DataFolder"/>.</summary>
    public const string FolderName = "RoutingOverlays";

    /// <summary>Dateiendungen, die der Ordner enthalten darf — das eigene Austauschformat zuerst.</summary>
    public static readonly string[] Extensions = { ".rov", ".gpx" };

    /// <summary>
    /// Overlays are kept in folder order after Load, and Add always appends at the end, so a
    /// replaced route moves to the end of the list.
    /// </summary>
    private readonly List<RoutingOverlay> _overlays = new();

    /// <summary>Die geladenen Routen (für die Checkbox-Liste).</summary>
    public IReadOnlyList<RoutingOverlay> Overlays => _overlays;

    /// <summary>Gibt es wenigstens ein Overlay (aktiv oder ausgeblendet)?</summary>
    public bool HasOverlays => _overlays.Count > 0;

    /// <summary>Der Ordner — wird angelegt, falls er fehlt.</summary>
    public static string Folder
    {
        get
        {
            var folder = Path.Combine(TdPaths.DataFolder, FolderName);
            // A failure to create the folder is swallowed here; callers then see a missing folder
            // through Directory.Exists or an exception from enumeration, which each of them
            // catches.
            try { Directory.CreateDirectory(folder); } catch { }
            return folder;
        }
    }

    /// <summary>Gibt es überhaupt passende Dateien — ohne die Routen zu lesen?</summary>
    public static bool GibtEsDateien()
    {
        try
        {
            var folder = Folder;
            // Only the extension is checked, case-insensitively, so "x.GPX" counts; the file
            // contents are not read.
            return Directory.Exists(folder) &&
                   Directory.EnumerateFiles(folder)
                            .Any(f => Extensions.Contains(Path.GetExtension(f),
                                                          StringComparer.OrdinalIgnoreCase));
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"RoutingOverlayStore.GibtEsDateien failed: {e}", "Error");
            return false;
        }
    }

    /// <summary>Lädt alle Strecken-Dateien des Ordners; den Leser liefert der Aufrufer.
    /// <paramref name="hiddenNames"/> sind die ausgeblendeten Namen. Liefert die Anzahl geladener Overlays.</summary>
    public int Load(Func<string, GpxRoute?> readRoute,
                    IReadOnlyCollection<string>? hiddenNames = null)
    {
        // The list is emptied before anything can fail, so after an exception the store holds only
        // the overlays read up to that point.
        _overlays.Clear();

        try
        {
            if (!Directory.Exists(Folder))
                return 0;

            // Sorting by name ignoring case gives a stable list order for the checkbox list
            // regardless of what the file system returns.
            var files = Directory.EnumerateFiles(Folder)
                                 .Where(f => Extensions.Contains(
                                     Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                                 .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);

            foreach (var file in files)
            {
                var route = readRoute(file);
                // A route needs at least two points to form a line; files the reader cannot parse
                // are skipped silently rather than aborting the whole load.
                if (route == null || route.RoutePoints.Count < 2)
                    continue;

                var overlay = RoutingOverlay.FromRoute(route, file);
                // A route with enough points can still yield no segments, so this second check is
                // needed.
                if (overlay.Segments.Count == 0)
                    continue;

                // Without a hidden-name set every overlay starts visible; the set from
                // ParseHiddenNames compares names ignoring case.
                overlay.IsVisible = hiddenNames == null ||
                                    !hiddenNames.Contains(overlay.Name);
                _overlays.Add(overlay);
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"RoutingOverlayStore.Load failed: {e}", "Error");
        }

        return _overlays.Count;
    }

    /// <summary>
    /// Kopiert eine vorhandene Strecken-Datei in den Ordner (sofern sie nicht schon dort liegt) und nimmt
    /// sie in die Liste auf; eine gleichnamige Route wird ersetzt. Liefert das Overlay, oder <c>null</c>,
    /// wenn die Datei keine brauchbare Route enthält oder ein Fehler auftritt.
    /// </summary>
    public RoutingOverlay? Add(string sourcePath, Func<string, GpxRoute?> readRoute)
    {
        try
        {
            var destination = Path.Combine(Folder, Path.GetFileName(sourcePath));
            // Adding a file that already lives in the folder would otherwise copy it onto itself;
            // paths are compared ignoring case.
            if (!string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(destination),
                               StringComparison.OrdinalIgnoreCase))
                File.Copy(sourcePath, destination, overwrite: true);

            // The route is read from the copy, not the source, so the overlay's FilePath points
            // into the folder and Remove deletes the copy.
            var route = readRoute(destination);
            if (route == null || route.RoutePoints.Count < 2)
                return null;

            var overlay = RoutingOverlay.FromRoute(route, destination);
            if (overlay.Segments.Count == 0)
                return null;

            // Die gleichnamige Route aus der Liste nehmen, dann die neue anfügen.
            var old = _overlays.FirstOrDefault(o =>
                string.Equals(o.Name, overlay.Name, StringComparison.OrdinalIgnoreCase));
            // An earlier entry with the same name ignoring case is dropped from the list only; its
            // file is left alone, and it stays gone even when the copy overwrote that same file.
            if (old != null)
                _overlays.Remove(old);

            _overlays.Add(overlay);
            return overlay;
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"RoutingOverlayStore.Add failed: {e}", "Error");
            return null;
        }
    }

    /// <summary>Schreibt eine Route zurück in ihre Datei (mit Sicherungskopie). Liefert <c>false</c> bei einem Fehler.</summary>
    public bool Speichere(RoutingOverlay overlay) => RoutingOverlayWriter.SpeichereMitSicherung(overlay);

    /// <summary>Nimmt ein Overlay aus Liste und Ordner.</summary>
    public void Remove(RoutingOverlay overlay)
    {
        // The list entry is removed even when deleting the file fails, so list and folder can
        // differ until the next Load.
        _overlays.Remove(overlay);
        try
        {
            if (!string.IsNullOrEmpty(overlay.FilePath) && File.Exists(overlay.FilePath))
                File.Delete(overlay.FilePath);
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"RoutingOverlayStore.Remove failed: {e}", "Error");
        }
    }

    /// <summary>Nimmt alle Routen aus Liste und Ordner.</summary>
    public void RemoveAll()
    {
        // Iterates over a snapshot because Remove changes the list being enumerated.
        foreach (var overlay in _overlays.ToList())
            Remove(overlay);
        _overlays.Clear();
    }

    /// <summary>Ausgeblendete Routennamen als JSON (für den Zustand).</summary>
    public string HiddenNamesJson()
        => JsonSerializer.Serialize(
            _overlays.Where(o => !o.IsVisible).Select(o => o.Name).ToList());

    /// <summary>Liest die ausgeblendeten Namen aus JSON — bei leerem oder ungültigem Text eine leere Menge.
    /// Der Vergleich der Namen beachtet keine Groß-/Kleinschreibung.</summary>
    public static HashSet<string> ParseHiddenNames(string json)
    {
        try
        {
            // An empty or whitespace state string means nothing is hidden; invalid JSON also falls
            // back to an empty set.
            if (string.IsNullOrWhiteSpace(json))
                return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return new HashSet<string>(
                JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>(),
                StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Box around every point of all segments, or null when there are none; for example, points at
    /// (48.1, 11.5) and (48.3, 11.2) give (48.1, 11.2, 48.3, 11.5).
    /// </summary>
    public static (double MinLat, double MinLon, double MaxLat, double MaxLon)? BoundsOf(RoutingOverlay overlay)
    {
        var punkte = overlay.Segments.SelectMany(s => s).ToList();
        if (punkte.Count == 0) return null;
        return (punkte.Min(p => p.Latitude), punkte.Min(p => p.Longitude),
                punkte.Max(p => p.Latitude), punkte.Max(p => p.Longitude));
    }

}
