/*
 * Converts between GPX waypoints and POI entities in both directions, and reads the waypoints of a
 * GPX file. ToPoi works out type and category names. With a database it looks them up or adds them
 * there; without one it builds unattached entities. It then merges any suggested hashtags into the
 * POI. ToWayPoint maps the other way and can carry GUID, attachment and hashtags, or fold address
 * and phone into the description. ReadWayPoints runs a file through GpxReader and keeps only
 * waypoint objects.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Abbildung zwischen GPX-Wegpunkten (<see cref="GpxWayPoint"/>) und <see cref="POI"/>.
/// </summary>
public static class GpxPoiMapper
{
    public static POI ToPoi(GpxWayPoint wp, TdDatabase? db = null, string? fallbackTypeName = null, string? fallbackCategoryName = null,
        bool copyTypeToHashtags = false, bool copyCategoriesToHashtags = false, string? customHashtags = null)
    {
        // A missing PoiGuid gets a fresh GUID on each call. Line breaks in the description become
        // spaces, so it stays on one line.
        var poi = new POI
        {
            GUID = !string.IsNullOrEmpty(wp.PoiGuid) ? wp.PoiGuid! : Guid.NewGuid().ToString(),
            Name = wp.Name,
            Address = wp.Address?.StreetAddress,
            Description = wp.Description?.Replace("\r\n", " ").Replace('\n', ' '),
            Comment = wp.Comment,
            Latitude = wp.Latitude, Longitude = wp.Longitude, Elevation = wp.Elevation,
            HashTags = wp.HashTags, Attachment = wp.Attachment, Source = wp.Source
        };
        // The UrlName is appended only when the name is non-empty; for example, "Hut" and "Info"
        // give "Hut - Info".
        if (!string.IsNullOrEmpty(poi.Name) && !string.IsNullOrEmpty(wp.UrlName))
            poi.Name = wp.Name + " - " + wp.UrlName;

        // Typ: aus dem Wegpunkt, sonst Standard
        var typeName = !string.IsNullOrWhiteSpace(wp.Type) ? wp.Type : fallbackTypeName;
        // Kategorie: erste nicht-leere Kategorieangabe, sonst Symbol, sonst Standard
        var categoryName = wp.Categories?.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c))
            ?? (!string.IsNullOrWhiteSpace(wp.Symbol) ? wp.Symbol : fallbackCategoryName);

        // With a database, the entities come from GetOrAdd and their Id is copied into the
        // foreign-key fields. Without one, type and category are new objects that carry only a
        // name.
        if (db != null)
        {
            if (!string.IsNullOrWhiteSpace(typeName)) { poi.POIType = db.PoiTypes.GetOrAdd(typeName!); poi.POITypeId = poi.POIType.Id; }
            if (!string.IsNullOrWhiteSpace(categoryName)) { poi.POICategory = db.PoiCategories.GetOrAdd(categoryName!); poi.POICategoryId = poi.POICategory.Id; }
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(typeName)) poi.POIType = new POIType { Name = typeName! };
            if (!string.IsNullOrWhiteSpace(categoryName)) poi.POICategory = new POICategory { Name = categoryName! };
        }

        // Only the first link and the first phone with a non-blank value are kept.
        var firstLink = wp.Links?.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l.Href));
        if (firstLink != null) poi.WebSite = firstLink.Href;
        var firstPhone = wp.Phones?.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.Number));
        if (firstPhone != null) poi.Phone = firstPhone.Number;

        // Type and category tags drop spaces and '#'; for example, type "Gas Station" becomes
        // "#GasStation". The tag uses the waypoint's own Type, never fallbackTypeName.
        var suggestedHashtags = new List<string>();
        if (copyTypeToHashtags && !string.IsNullOrWhiteSpace(wp.Type))
            suggestedHashtags.Add("#" + wp.Type!.Replace(" ", "").Replace("#", ""));
        if (copyCategoriesToHashtags && wp.Categories != null)
            suggestedHashtags.AddRange(wp.Categories.Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct().Select(c => "#" + c.Replace(" ", "").Replace("#", "")));
        if (!string.IsNullOrWhiteSpace(customHashtags))
            suggestedHashtags.AddRange(HashTagHelper.Parse(customHashtags));
        // Suggested tags are added to the existing ones. With no suggestions, the existing tags
        // are only normalized.
        if (suggestedHashtags.Count > 0)
            poi.HashTags = HashTagHelper.Add(poi.HashTags, suggestedHashtags);
        else if (!string.IsNullOrWhiteSpace(poi.HashTags))
            poi.HashTags = HashTagHelper.Normalize(poi.HashTags);

        return poi;
    }

    /// <summary>POI -&gt; GPX-Wegpunkt. <paramref name="includeTdExtensions"/> uebernimmt GUID, Anhang und
    /// Hashtags; <paramref name="garminStyleDescription"/> haengt Adresse und Telefon an die Beschreibung an.</summary>
    public static GpxWayPoint ToWayPoint(POI poi, bool includeTdExtensions = true, bool garminStyleDescription = false)
    {
        // A POI without coordinates is written at latitude and longitude 0.
        var wp = new GpxWayPoint
        {
            Name = poi.Name, Description = poi.Description, Comment = poi.Comment,
            Latitude = poi.Latitude ?? 0, Longitude = poi.Longitude ?? 0, Elevation = poi.Elevation,
            Type = poi.POIType?.Name, Source = poi.Source
        };
        if (includeTdExtensions)
        {
            wp.PoiGuid = poi.GUID; wp.Attachment = poi.Attachment; wp.HashTags = poi.HashTags;
        }
        // Address and phone go on new lines, and Trim removes the leading newline when the
        // description was empty. For example, a null description with address "Main St 1" becomes
        // "Main St 1".
        if (garminStyleDescription)
        {
            if (!string.IsNullOrWhiteSpace(poi.Address)) wp.Description = wp.Description + "\n" + poi.Address;
            if (!string.IsNullOrWhiteSpace(poi.Phone)) wp.Description = wp.Description + "\n" + poi.Phone;
            wp.Description = wp.Description?.Trim();
        }
        // Address, category, website and phone also go into their own GPX fields, whether or not
        // the Garmin-style description is used.
        if (!string.IsNullOrWhiteSpace(poi.Address)) wp.Address = new GpxAddress { StreetAddress = poi.Address };
        if (!string.IsNullOrWhiteSpace(poi.POICategory?.Name)) wp.Categories.Add(poi.POICategory!.Name!);
        if (!string.IsNullOrWhiteSpace(poi.WebSite)) wp.Links.Add(new GpxLink { Href = poi.WebSite });
        if (!string.IsNullOrWhiteSpace(poi.Phone)) wp.Phones.Add(new GpxPhone { Number = poi.Phone, Category = "Phone" });
        return wp;
    }

    /// <summary>Liest alle Wegpunkte einer GPX-Datei.</summary>
    public static List<GpxWayPoint> ReadWayPoints(string? gpxFile)
    {
        var list = new List<GpxWayPoint>();
        // A null or missing path makes File.OpenRead throw, so no empty list comes back in that
        // case.
        using var fs = File.OpenRead(gpxFile!);
        using var reader = new GpxReader(fs);
        // Objects that are not waypoints, and waypoint reads with a null WayPoint, are skipped.
        while (reader.Read())
            if (reader.ObjectType == GpxObjectType.WayPoint && reader.WayPoint != null)
                list.Add(reader.WayPoint);
        return list;
    }
}
