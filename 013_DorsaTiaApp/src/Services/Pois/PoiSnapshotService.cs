using DorsaTia.App.Services.Import;
using DorsaTia.Core.Gpx;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Speichert die POIs einer Route als GPX-Snapshot und liest sie wieder ein.
/// </summary>
public static class PoiSnapshotService
{
    /// <summary>
    /// GPX-Datei des Snapshots für eine Route im POI-Snapshot-Ordner.
    /// </summary>
    public static string SnapshotFileFor(string routeName)
    {
        // A blank route name gives the file "POI-Snapshot.gpx", so all unnamed routes share one
        // snapshot.
        var name = PoiExportService.SanitizeFileName(string.IsNullOrWhiteSpace(routeName) ? "POI-Snapshot" : routeName);
        return Path.Combine(TdPaths.PoiSnapshotFolder, name + ".gpx");
    }

    /// <summary>Schreibt den Snapshot einer Route als GPX-Datei (nur POIs mit Lage, ohne Bild).</summary>
    public static string? Create(string routeName, IReadOnlyList<POI> pois)
    {
        // With no POIs no file is written and any existing snapshot is left untouched.
        if (pois.Count == 0) return null;

        var path = SnapshotFileFor(routeName);
        // The old file is deleted first, so a snapshot is replaced, not appended to.
        if (File.Exists(path)) File.Delete(path);
        using (var stream = File.Create(path))
        using (var writer = new GpxWriter(stream))
        {
            writer.WriteMetadata(new GpxMetadata { Name = routeName, Time = DateTime.UtcNow, Keywords = "DorsaTia POI snapshot" });
            // POIs without a location are skipped, so a snapshot can hold fewer way points than
            // the list passed in.
            foreach (var poi in pois.Where(p => p.HasLocation))
                writer.WriteWayPoint(GpxPoiMapper.ToWayPoint(poi, true, false));
        }

        return path;
    }

    /// <summary>Liest die POIs des Snapshots; bereits vorhandene werden über ihre POI-Guid wiederverwendet, neue eingefügt.</summary>
    public static List<POI> Read(string file, TdDatabase db)
    {
        var pois = new List<POI>();
        if (!File.Exists(file)) return pois;
        foreach (var wp in GpxPoiMapper.ReadWayPoints(file))
        {
            // Way points without a POI Guid are always treated as new.
            var existing = string.IsNullOrEmpty(wp.PoiGuid) ? null : db.Pois.GetByGuid(wp.PoiGuid);
            if (existing is not null) { pois.Add(existing); continue; }

            var poi = GpxPoiMapper.ToPoi(wp, db);
            // A new POI without a location is neither inserted nor returned.
            if (poi.HasLocation) { db.Pois.Insert(poi); pois.Add(poi); }
        }
        return pois;
    }
}
