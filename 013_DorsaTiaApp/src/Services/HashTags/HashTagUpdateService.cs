using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.HashTags;

/// <summary>
/// Hängt Hashtags an, ersetzt sie oder benennt sie um. Die reine Berechnung liegt in
/// <see cref="Compute"/> (testbar ohne UI oder Datenbank), das Herausschreiben nach Datenbank
/// bzw. in geladene Gpx-Einträge in den übrigen Methoden.
/// </summary>
public static class HashTagUpdateService
{
    /// <summary>Berechnet die neuen Hashtags aus den bestehenden, dem Auftrag und der gewählten Auswahl.</summary>
    public static string Compute(string current, HashTagAction action,
        IReadOnlyList<string> selectedTags, string newName)
    {
        return action switch
        {
            HashTagAction.Modify => DorsaTia.Data.HashTagHelper.ToStorageString(selectedTags) is { Length: > 0 } set ? set : null,
            HashTagAction.Rename => RenameTag(current, selectedTags.FirstOrDefault(),
                DorsaTia.Data.HashTagHelper.Parse(newName).FirstOrDefault()),
            _ => Empty(DorsaTia.Data.HashTagHelper.Remove(current, selectedTags))
        };
    }

    private static string RenameTag(string current, string oldTag, string newTag)
    {
        // Without an old or a new tag the current value is only normalised; nothing is renamed.
        if (oldTag == null || newTag == null) return Empty(current);
        return Empty(DorsaTia.Data.HashTagHelper.Rename(current, oldTag, newTag));
    }

    /// <summary>
    /// Blank results become null, so "no tags" is always null and never an empty string.
    /// </summary>
    private static string Empty(string s) => string.IsNullOrWhiteSpace(s) ? null : DorsaTia.Data.HashTagHelper.Normalize(s);

    /// <summary>
    /// Berechnet die Hashtags neu und schreibt sie in die Datenbank und (bei Tracks und Routen) in die Gpx-Datei.
    /// Gibt die Anzahl der tatsächlich geänderten Einträge zurück.
    /// </summary>
    public static int ApplyToDatabase(TdDatabase db, GpxItemType type, IEnumerable<int> ids,
        HashTagAction action, IReadOnlyList<string> selectedTags, string newName, MainWindowViewModel main = null)
    {
        int changed = 0;

        switch (type)
        {
            case GpxItemType.Track:
                foreach (var e in db.Tracks.GetByIds(ids))
                {
                    string calc = Compute(e.HashTags, action, selectedTags, newName);
                    // Empty stored tags count as null so they match Compute's null; unchanged
                    // entries touch neither the database, the file nor the UI.
                    if (calc == (e.HashTags?.Length > 0 ? e.HashTags : null)) continue;
                    db.Tracks.SetHashTags(new[] { e.Id }, calc);
                    // The in-memory entity is updated as well, because the Gpx file and the loaded
                    // items take their value from here.
                    e.HashTags = calc;
                    // A failure to write the file is not checked; the database change stays in
                    // place and the entry is still counted.
                    WriteHashTagsToGpxFile(e, calc);
                    SyncLoadedItems(main, e, calc);
                    changed++;
                }
                break;
            case GpxItemType.Route:
                foreach (var e in db.Routes.GetByIds(ids))
                {
                    string calc = Compute(e.HashTags, action, selectedTags, newName);
                    if (calc == (e.HashTags?.Length > 0 ? e.HashTags : null)) continue;
                    db.Routes.SetHashTags(new[] { e.Id }, calc);
                    e.HashTags = calc;
                    WriteHashTagsToGpxFile(e, calc);
                    SyncLoadedItems(main, e, calc);
                    changed++;
                }
                break;
            default:
                // POIs have no Gpx file and no loaded items, so only the database and the map are
                // updated.
                foreach (var p in db.Pois.GetByIds(ids))
                {
                    string calc = Compute(p.HashTags, action, selectedTags, newName);
                    if (calc == (p.HashTags?.Length > 0 ? p.HashTags : null)) continue;
                    db.Pois.SetHashTags(new[] { p.Id }, calc);
                    p.HashTags = calc;
                    changed++;
                }
                // Die Karten-Pins der POIs stammen aus der Datenbank: nach einer Änderung neu aufbauen,
                // damit sie die neuen Hashtags zeigen.
                if (changed > 0) main?.RefreshPoisOnMapFromDatabase();
                break;
        }

        return changed;
    }

    /// <summary>Wendet ein Hashtag-Update auf <i>alle</i> Datenbankeinträge des Typs an (nicht nur die aktuelle Auswahl).</summary>
    public static int ApplyToAll(TdDatabase db, GpxItemType type, HashTagAction action,
        IReadOnlyList<string> selectedTags, string newName, MainWindowViewModel main = null)
    {
        List<int> ids = type switch
        {
            GpxItemType.Track => db.Tracks.GetAll().Select(t => t.Id).ToList(),
            GpxItemType.Route => db.Routes.GetAll().Select(r => r.Id).ToList(),
            _ => db.Pois.GetAll().Select(p => p.Id).ToList(),
        };
        return ApplyToDatabase(db, type, ids, action, selectedTags, newName, main);
    }

    /// <summary>Rechnet die Hashtags in <paramref name="items"/> neu (die Gpx-Dateien bleiben unverändert, die Anzeige wird aktualisiert).</summary>
    public static int ApplyToLoadedItems(IEnumerable<RouteItemViewModel> items, HashTagAction action,
        IReadOnlyList<string> selectedTags, string newName)
    {
        int changed = 0;
        foreach (var it in items)
        {
            // A track wins over a route; items with neither are skipped before anything is
            // written.
            string calc = Compute(it.SourceTrack?.HashTags ?? it.SourceRoute?.HashTags, action, selectedTags, newName);
            // Both Compute and this assignment may set null; the Gpx files are not touched here.
            if (it.SourceTrack != null) it.SourceTrack.HashTags = calc;
            else if (it.SourceRoute != null) it.SourceRoute.HashTags = calc;
            else continue;
            it.NotifyHashTagsChanged();
            changed++;
        }
        return changed;
    }

    /// <summary>
    /// Schreibt die Hashtags der geladenen Elemente in <paramref name="items"/> in die Datenbank und die Gpx-Datei
    /// zurück, sofern sie sich vom gespeicherten Stand unterscheiden. Gibt die Anzahl der geänderten Einträge zurück.
    /// </summary>
    public static int PersistLoadedItems(TdDatabase db, IEnumerable<RouteItemViewModel> items)
    {
        if (db == null) return 0;
        int changed = 0;
        foreach (var it in items)
        {
            var e = FindDatabaseEntity(db, it);
            if (e == null) continue;
            // A blank value is stored as null, matching how Compute represents no tags.
            var desired = string.IsNullOrWhiteSpace(it.HashTags) ? null : it.HashTags;
            if (desired == (e.HashTags?.Length > 0 ? e.HashTags : null)) continue;
            // FindDatabaseEntity returns only tracks or routes, so every non-Track entity here is
            // a route.
            if (e is Track) db.Tracks.SetHashTags(new[] { e.Id }, desired); else db.Routes.SetHashTags(new[] { e.Id }, desired);
            e.HashTags = desired;
            WriteHashTagsToGpxFile(e, desired);
            changed++;
        }
        return changed;
    }

    /// <summary>Setzt die Hashtags aller Tracks und Routen in der zum Eintrag gehörenden Gpx-Datei und schreibt die
    /// Datei neu; Metadaten und Wegpunkte bleiben erhalten. Gibt <c>false</c> zurück, wenn die Datei nicht gefunden
    /// oder gelesen werden kann oder weder Tracks noch Routen enthält.</summary>
    public static bool WriteHashTagsToGpxFile(GpxItemEntity entity, string hashTags)
    {
        try
        {
            string path = GpxDatabaseService.ResolveGpxFile(entity);
            if (path == null) return false;

            // Den ganzen Inhalt einlesen, damit beim Neuschreiben nichts verloren geht.
            var tracks = new List<GpxTrack>();
            var routes = new List<GpxRoute>();
            var waypoints = new List<GpxWayPoint>();
            GpxMetadata metadata = null;
            using (var fs = File.OpenRead(path))
            using (var reader = new GpxReader(fs))
            {
                while (reader.Read())
                {
                    switch (reader.ObjectType)
                    {
                        case GpxObjectType.Metadata: metadata = reader.Metadata; break;
                        case GpxObjectType.Track: if (reader.Track != null) tracks.Add(reader.Track); break;
                        case GpxObjectType.Route: if (reader.Route != null) routes.Add(reader.Route); break;
                        case GpxObjectType.WayPoint: if (reader.WayPoint != null) waypoints.Add(reader.WayPoint); break;
                    }
                }
            }

            // A file with no tracks or routes is left unchanged, since there would be nothing to
            // tag.
            if (tracks.Count == 0 && routes.Count == 0) return false;

            foreach (var t in tracks) t.HashTags = hashTags;
            foreach (var r in routes) r.HashTags = hashTags;

            // Writing to a temp file first means a failure while writing leaves the original file
            // untouched.
            string temp = path + ".tmp";
            using (var fs = File.Create(temp))
            using (var writer = new GpxWriter(fs))
            {
                if (metadata != null) writer.WriteMetadata(metadata);
                foreach (var wpt in waypoints) writer.WriteWayPoint(wpt);
                foreach (var rt in routes) writer.WriteRoute(rt);
                foreach (var trk in tracks) writer.WriteTrack(trk);
            }
            // The original is only overwritten once the new file is completely written; if the
            // copy fails, the temp file is left behind.
            File.Copy(temp, path, overwrite: true);
            File.Delete(temp);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"HashTagUpdateService.WriteHashTagsToGpxFile({entity.Attachment}) failed: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Setzt die Hashtags bei allen geladenen Elementen, die zum Datenbankeintrag <paramref name="entity"/> gehören,
    /// damit die Anzeige stimmt, ohne die Datei neu zu laden, und aktualisiert danach die Hashtag-Anzeige des Hauptfensters.
    /// </summary>
    public static void SyncLoadedItems(MainWindowViewModel main, GpxItemEntity entity, string hashTags)
    {
        // Without a main window or an identifier, no loaded item can be matched, so nothing is
        // done.
        if (main == null || string.IsNullOrEmpty(entity.Identifier)) return;

        foreach (var item in entity is Track ? main.TrackList.Items : main.RoutesList.Items)
        {
            // Loaded items are matched by an identifier built the same way as the stored one, with
            // an exact, case-sensitive comparison.
            if (string.Equals(GpxDatabaseService.BuildIdentifier(item), entity.Identifier, StringComparison.Ordinal))
            {
                if (item.SourceTrack != null) item.SourceTrack.HashTags = hashTags;
                else if (item.SourceRoute != null) item.SourceRoute.HashTags = hashTags;
                else continue;
                item.NotifyHashTagsChanged();
            }
        }
        // Runs even when no loaded item matched, so the shell's tag display always shows the
        // latest state.
        main.RefreshShellHashTags();
    }

    /// <summary>Gibt den zum geladenen Element gehörenden Datenbankdatensatz zurück (<c>null</c>, falls keiner da ist).</summary>
    public static GpxItemEntity FindDatabaseEntity(TdDatabase db, RouteItemViewModel item)
    {
        string id = GpxDatabaseService.BuildIdentifier(item);
        if (item.SourceTrack != null) return db.Tracks.GetByIdentifier(id);
        if (item.SourceRoute != null) return db.Routes.GetByIdentifier(id);
        return null;
    }
}
