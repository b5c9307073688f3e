using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Resources;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Sorgt dafuer, dass jeder Suchanbieter einen POI-Typ in der Datenbank hat.
/// Fehlende Typen werden angelegt, bestehende bleiben unveraendert.
/// </summary>
public static class PoiQuellenTypen
{
    /// <summary>
    /// Stellt sicher, dass alle Suchquellen in der Datenbank als POI-Typ stehen.
    /// Gibt die neu eingefuegten Namen zurueck.
    /// </summary>
    public static IReadOnlyList<string> Sicherstellen(TdDatabase? db)
    {
        // Without a database there is nothing to do, and an empty list is returned.
        if (db == null)
        {
            return Array.Empty<string>();
        }

        var eingefuegt = new List<string>();
        try
        {
            // The lookup ignores case and surrounding spaces, so "osm " already counts as present
            // for "OSM".
            var vorhanden = db.PoiTypes.GetAll()
                .Select(t => t.Name?.Trim() ?? string.Empty)
                .Where(n => n.Length > 0)
                .ToHashSet(StringComparer.CurrentCultureIgnoreCase);

            foreach (var kind in PoiSearchQuellen.Alle)
            {
                var name = PoiSearchQuellen.Name(kind);
                if (string.IsNullOrWhiteSpace(name) || vorhanden.Contains(name))
                {
                    continue;
                }
                // Creation goes through GetOrAdd, so a type added between the snapshot and this
                // call is not created twice.
                db.PoiTypes.GetOrAdd(name);
                eingefuegt.Add(name);
            }
        }
        catch (Exception e)
        {
            // A database error is only logged. Names inserted before the error are still returned.
            DebugLog.Write("PoiQuellenTypen.Sicherstellen fehlgeschlagen: " + e.Message);
        }
        return eingefuegt;
    }
}
