/*
 * Gathers the sources for the share documents from the UI state: localized label texts, the map
 * image as JPEG, a route or track built from a list entry, and POIs from the map or the database.
 * All members are static and hold no state, so each call reads the current view model,
 * localization and database and returns new objects. Images take two paths. A UI bitmap is saved
 * as PNG and re-encoded to JPEG with SkiaSharp, while a POI photo is decoded straight from its
 * file. Both paths use the same JPEG quality. POIs from the map and from the database go through
 * one converter, so each carries its photo when one can be read.
 */
using Avalonia.Media.Imaging;
using SkiaSharp;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Teilen;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Teilen;

/// <summary>
/// Stellt aus dem Zustand der Oberflaeche die Quellen der Teilen-Dokumente zusammen (024 Teilen):
/// Texte, Kartenbild, Route, Track und POIs.
/// </summary>
public static class TeilenDatenBauer
{
    /// <summary>JPEG-Qualitaet der Bilder in den Dokumenten.</summary>
    private const int JpegQualitaet = 90;

    /// <summary>Die Dokumenttexte in der Oberflaechensprache; fehlt ein Text, bleibt die Vorgabe.</summary>
    public static TeilenTexte Texte()
    {
        // Each TeilenTexte field already holds a fallback text, and every line below replaces it
        // only when the UI language has the key.
        var t = new TeilenTexte();
        t.Roadbook = Text("R2T_DOCX_Roadbook", t.Roadbook);
        t.Wegpunkt = Text("R2T_DOCX_RoutePoint", t.Wegpunkt);
        t.Zeit = Text("R2T_DOCX_Time", t.Zeit);
        t.Minuten = Text("R2T_DOCX_Minutes", t.Minuten);
        t.Dauer = Text("R2T_DOCX_Duration", t.Dauer);
        t.Ankunft = Text("R2T_DOCX_Arrival", t.Ankunft);
        t.Gesamt = Text("R2T_DOCX_Total", t.Gesamt);
        t.Distanz = Text("R2T_DOCX_Distance", t.Distanz);
        t.Stunden = Text("R2T_DOCX_Hours", t.Stunden);
        t.Pause = Text("R2T_DOCX_Pause", t.Pause);
        t.Kilometer = Text("R2T_Text_Kilometres", t.Kilometer);
        t.Meilen = Text("R2T_Text_Miles", t.Meilen);
        t.Start = Text("R2T_Text_Start", t.Start);
        t.Ende = Text("R2T_Text_End", t.Ende);
        t.Metriken = Text("R2T_Text_Metrics", t.Metriken);
        t.Schwierigkeit = Text("R2T_Text_Difficulty", t.Schwierigkeit);
        t.Trackpunkte = Text("R2T_Text_Trackpoints", t.Trackpunkte);
        t.Durchschnitt = Text("R2T_Text_AverageSpeed", t.Durchschnitt);
        t.Maximal = Text("R2T_Text_MaximumSpeed", t.Maximal);
        t.MaxHoehe = Text("R2T_Text_MaximumElevation", t.MaxHoehe);
        t.Kurven = Text("R2T_Text_Curves", t.Kurven);
        t.PointsOfInterest = Text("R2T_Text_PointsOfInterest", t.PointsOfInterest);
        t.Pois = Text("R2T_Label_POIs", t.Pois);
        t.DistanzVomStart = Text("R2T_Text_DistanceFromStart", t.DistanzVomStart);
        t.TextDistanz = Text("R2T_Text_Distance", t.TextDistanz);
        // The watermark reads the same key as the route point label, so both show the same
        // localized word and each falls back to its own default.
        t.WasserzeichenWegpunkt = Text("R2T_DOCX_RoutePoint", t.WasserzeichenWegpunkt);
        return t;
    }

    /// <summary>
    /// TryGet yields null for a missing key, and the fallback passed in is kept in that case.
    /// </summary>
    private static string Text(string key, string vorgabe) => Loc.Instance.TryGet(key) ?? vorgabe;

    /// <summary>Das Bild als JPEG fuer die Dokumente, oder null ohne Bild.</summary>
    public static TeilenBild? Bild(Bitmap? bild)
    {
        // The Avalonia bitmap is first saved as PNG bytes, which SkiaSharp decodes again because
        // the JPEG encoding happens there. Width and height come from the UI bitmap's pixel size,
        // not from the decoded copy.
        var png = Png(bild);
        if (png == null || bild == null) return null;
        var jpeg = AlsJpeg(png);
        return jpeg == null ? null : new TeilenBild(jpeg, bild.PixelSize.Width, bild.PixelSize.Height);
    }

    /// <summary>Das Bild als PNG, oder null ohne Bild.</summary>
    public static byte[]? Png(Bitmap? bild)
    {
        if (bild == null) return null;
        using var strom = new MemoryStream();
        bild.Save(strom);
        return strom.ToArray();
    }

    /// <summary>
    /// Returns null when SkiaSharp cannot decode the bytes or the encoder returns no data, and Bild
    /// then reports no image.
    /// </summary>
    private static byte[]? AlsJpeg(byte[] bilddaten)
    {
        using var bitmap = SKBitmap.Decode(bilddaten);
        if (bitmap == null) return null;
        using var image = SKImage.FromBitmap(bitmap);
        using var daten = image.Encode(SKEncodedImageFormat.Jpeg, JpegQualitaet);
        return daten?.ToArray();
    }

    /// <summary>Die POIs, die auf der Karte zu sehen sind (keine, wenn die POIs ausgeblendet sind).</summary>
    public static List<TeilenPoi> SichtbarePois(MainWindowViewModel vm) =>
        vm.ArePoisVisibleOnMap ? KartenPois(vm) : new List<TeilenPoi>();

    /// <summary>Alle POIs der Karte, ob ein- oder ausgeblendet.</summary>
    public static List<TeilenPoi> KartenPois(MainWindowViewModel vm) =>
        vm.PoisOnMap.Select(p => p.Poi).Where(p => p != null && p.HasLocation).Select(AlsTeilenPoi).ToList();

    /// <summary>Die POIs der Datenbank, auf die Routenpunkte ueber ihre POI-GUID verweisen.</summary>
    public static IReadOnlyDictionary<string, TeilenPoi> ReferenziertePois(GpxRoute? route, TdDatabase? db)
    {
        // Keys compare ordinally, so GUIDs that differ only in case are separate entries.
        var ergebnis = new Dictionary<string, TeilenPoi>(StringComparer.Ordinal);
        if (route == null || db == null) return ergebnis;
        foreach (var punkt in route.RoutePoints)
        {
            // A GUID already in the result is skipped, so each POI that is found is loaded once. A
            // GUID whose POI is missing or has no location is never stored, so it is looked up
            // again for every later route point that names it.
            if (string.IsNullOrEmpty(punkt.PoiGuid) || ergebnis.ContainsKey(punkt.PoiGuid)) continue;
            var poi = db.Pois.GetByGuid(punkt.PoiGuid);
            if (poi != null && poi.HasLocation)
                ergebnis[punkt.PoiGuid] = AlsTeilenPoi(poi);
        }
        return ergebnis;
    }

    /// <summary>Die Route des Eintrags mit Abschnitten, Zeiten und den Kennzahlen als Text.</summary>
    public static TeilenRoute Route(RouteItemViewModel item, MainWindowViewModel vm)
    {
        // The route sections and times come from the GPX route, computed against the current clock
        // in the chosen distance unit. The arrival label and the "not available" text are passed
        // in from localization.
        var route = TeilenRouteBauer.AusGpxRoute(item.SourceRoute, Einheiten.DistanzEinheit, DateTime.Now,
            Text("R2T_DOCX_Arrival", "Arrival"), Loc.Instance["Re_ArrivalNotAvailable"]);
        // The list entry's name replaces the GPX name only when it is not empty, and the figure
        // texts below are taken as the view model already formatted them.
        if (!string.IsNullOrEmpty(item.Name)) route.Name = item.Name;
        route.DistanzText = Einheiten.Distanz(item.DistanceKm);
        route.DauerText = item.DurationText;
        route.MaxHoeheText = item.MaxElevationText;
        route.HoeheAufText = item.ElevationGainText;
        route.HoeheAbText = item.ElevationLossText;
        route.HoeheGesamtText = item.ElevationTotalText;
        // Curve and difficulty texts stay empty strings when the entry has no such data, and the
        // curve count is written without decimal places.
        route.KurvenText = item.HasCurves ? item.CurvesTotal.ToString("F0") : "";
        route.KurvigkeitText = item.HasCurves ? item.CurvinessText : "";
        route.SchwierigkeitText = item.HasDifficulty ? item.DifficultyText : "";
        return route;
    }

    /// <summary>Der Track des Eintrags mit seinen Punkten (Zeit, Distanz ab Start) und Kennzahlen.</summary>
    public static TeilenTrack Track(RouteItemViewModel item, MainWindowViewModel vm)
    {
        // Speeds fall back to 0 when unknown and HatMetriken records whether they were known at
        // all, while elevation and curves stay null instead.
        var track = new TeilenTrack
        {
            Name = item.Name ?? "",
            Start = item.StartTime,
            DistanzKm = item.DistanceKm,
            DauerText = item.DurationText,
            Einheit = Einheiten.DistanzEinheit,
            HatMetriken = item.AvgSpeedKmh.HasValue,
            DurchschnittKmh = item.AvgSpeedKmh ?? 0,
            MaximumKmh = item.MaxSpeedKmh ?? 0,
            MaxHoehe = item.HasElevationData ? item.MaxElevationM : null,
            Kurven = item.HasCurves ? item.CurvesTotal : null,
            SchwierigkeitText = item.HasDifficulty ? item.DifficultyText : "",
        };
        // Without a source track the summary fields are still filled and only the point list stays
        // empty.
        if (item.SourceTrack == null) return track;

        // km sums the distance along the track: the first point gets 0 and each later point adds
        // its step from the previous one. Example: three points 1.2 km and 0.8 km apart get 0, 1.2
        // and 2.0.
        double km = 0;
        GpxPoint? vorher = null;
        foreach (var punkt in item.SourceTrack.ToGpxPoints())
        {
            if (vorher != null)
                km += PoiAbstaende.Km(vorher.Latitude, vorher.Longitude, punkt.Latitude, punkt.Longitude);
            track.Punkte.Add(new TeilenTrackpunkt(punkt.Latitude, punkt.Longitude, punkt.Time, km));
            vorher = punkt;
        }
        return track;
    }

    /// <summary>
    /// Shared converter for map and database POIs. Missing coordinates become 0, but both callers
    /// pass only POIs with a location. Type and category names stay null when the POI has none.
    /// </summary>
    private static TeilenPoi AlsTeilenPoi(POI poi) => new()
    {
        Guid = poi.GUID,
        Name = poi.Name,
        Typ = poi.POIType?.Name,
        Kategorie = poi.POICategory?.Name,
        Latitude = poi.Latitude ?? 0,
        Longitude = poi.Longitude ?? 0,
        Elevation = poi.Elevation,
        Adresse = poi.Address,
        Beschreibung = poi.Description,
        Kommentar = poi.Comment,
        Telefon = poi.Phone,
        WebSite = poi.WebSite,
        Bild = PoiBild(poi),
    };

    /// <summary>Das Foto des POIs als JPEG, wenn es eines hat und die Datei lesbar ist.</summary>
    private static TeilenBild? PoiBild(POI poi)
    {
        // Without the image flag the file system is not touched at all.
        if (!poi.HasImage) return null;
        try
        {
            var pfad = poi.AttachmentFullPath;
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return null;
            // The photo is decoded straight from the file path, and its own pixel size is kept
            // with the JPEG.
            using var bitmap = SKBitmap.Decode(pfad);
            if (bitmap == null) return null;
            using var image = SKImage.FromBitmap(bitmap);
            using var daten = image.Encode(SKEncodedImageFormat.Jpeg, JpegQualitaet);
            return daten == null ? null : new TeilenBild(daten.ToArray(), bitmap.Width, bitmap.Height);
        }
        catch (Exception ex)
        {
            // Any failure while reading or encoding is logged and yields null, so one unreadable
            // photo leaves that POI without an image instead of stopping the whole conversion.
            DebugLog.Write("[Teilen] POI-Bild nicht lesbar: " + ex.Message);
            return null;
        }
    }
}
