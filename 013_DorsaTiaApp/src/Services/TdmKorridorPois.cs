using System;
using System.Collections.Generic;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Export;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services;

/// <summary>
/// Die Datenbank-Seite des Routenexports: die POI-Kandidaten als Bereichsabfrage und die Uebersetzung eines POI-Datensatzes ins Exportformat. Das Sinnbild leitet die App aus Kategorie und Typ ab (PoiIcons.GetIconFileName).
/// </summary>
public static class TdmKorridorPois
{
    /// <summary>Liefert die POIs der lokalen Datenbank im Rechteck (minLat, maxLat, minLon, maxLon). Ohne Datenbank gibt es keine Quelle (null); scheitert die Abfrage, liefert die Quelle null.</summary>
    public static Func<double, double, double, double, IEnumerable<TdmPoiEintrag>?>? Kandidatenquelle(TdDatabase? db)
    {
        if (db == null) return null;
        // The source takes (minLat, maxLat, minLon, maxLon), while GeoBounds is built as (minLat,
        // minLon, maxLat, maxLon).
        return (minLat, maxLat, minLon, maxLon) =>
        {
            try
            {
                var alle = db.Pois.GetInBounds(new DorsaTia.Data.Repositories.GeoBounds(minLat, minLon, maxLat, maxLon));
                var liste = new List<TdmPoiEintrag>(alle.Count);
                foreach (var poi in alle)
                {
                    var eintrag = AlsEintrag(poi);
                    // Records without coordinates are dropped, so the list can be shorter than the
                    // query result.
                    if (eintrag != null) liste.Add(eintrag);
                }
                return liste;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"TdmKorridorPois: Datenbankabfrage fehlgeschlagen: {ex}");
                // null marks a failed query, so the caller can tell it apart from an area with no
                // POIs.
                return null;
            }
        };
    }

    /// <summary>Uebersetzt einen Datensatz ins Exportformat; null ohne gueltige Koordinaten.</summary>
    public static TdmPoiEintrag? AlsEintrag(POI? poi)
    {
        if (poi == null || poi.Latitude == null || poi.Longitude == null) return null;

        var kategorie = poi.POICategory?.Name;
        var typ = poi.POIType?.Name;
        var iconDatei = PoiIcons.GetIconFileName(poi.POICategory, poi.POIType);

        return new TdmPoiEintrag
        {
            Latitude = poi.Latitude.Value,
            Longitude = poi.Longitude.Value,
            Elevation = poi.Elevation,
            Name = poi.Name,
            Description = poi.Description,
            Comment = poi.Comment,
            Symbol = string.IsNullOrEmpty(kategorie) ? typ : kategorie,
            Type = typ,
            Daten = new TdmFormat.TdmPoiData
            {
                Id = poi.GUID,
                Category = kategorie,
                Symbol = iconDatei,
                Address = poi.Address,
                Phone = poi.Phone,
                Website = poi.WebSite,
                Comment = poi.Comment,
                HashTags = poi.HashTags,
                Source = poi.Source,
                Rating = poi.Rating
            }
        };
    }
}
