/*
 * Maps each export format to an ExportWriter whose delegate writes one RouteExportInput to a
 * stream, choosing among the route, the track, the via list and the full point list, and applying
 * profile options. IsSupported lists the formats for which GetWriter builds a writer. Any other
 * format makes GetWriter throw NotSupportedException at once, whereas a missing route or track
 * only throws when the returned delegate runs, because those checks sit inside the lambdas.
 * ReducePoints thins point lists for MaxViaPoints and GoogleMaps, and BuildTdmOptions with
 * IstShapingAbgeschaltet turns a profile, including its untyped Extra fields, into TDM options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Zuordnung Format <see cref="ExportRouteFormat"/> zu <see cref="ExportWriter"/>.
/// </summary>
public static class ExportFormatRegistry
{
    /// <summary>
    /// Lists exactly the formats that GetWriter has a case for; adding a format to one without the
    /// other makes this check disagree with GetWriter.
    /// </summary>
    public static bool IsSupported(ExportRouteFormat format) => format switch
    {
        ExportRouteFormat.AllPoints or ExportRouteFormat.ViaPoints or ExportRouteFormat.MaxViaPoints
            or ExportRouteFormat.WayPointList or ExportRouteFormat.BMWWptList or ExportRouteFormat.Track
            or ExportRouteFormat.TrackAutoSplit or ExportRouteFormat.BaseCampOptimizedRoute
            or ExportRouteFormat.BaseCampOptimizedRouteAutoRefine or ExportRouteFormat.BMWConnectedRide
            or ExportRouteFormat.BMWConnectedRideAutoRefine or ExportRouteFormat.ITN
            or ExportRouteFormat.BMWBimmerXML or ExportRouteFormat.Scenic or ExportRouteFormat.GoogleMaps
            or ExportRouteFormat.JSON
            or ExportRouteFormat.BoschFlow or ExportRouteFormat.DMDHubAutoRefine
            or ExportRouteFormat.TdmGpx => true,
        _ => false
    };

    /// <summary>
    /// Liefert den Schreiber für das angegebene Format; nicht unterstützte Formate werfen
    /// <see cref="NotSupportedException"/>. <paramref name="profile"/> liefert optionale Einstellungen (null = Defaults).
    /// </summary>
    public static ExportWriter GetWriter(ExportRouteFormat format, RouteExportInput input,
        ExportProfile? profile = null)
    {
        // Waypoints serve as via points only when there are at least two; with zero or one
        // waypoint the full point list is used instead, e.g. one waypoint and 500 points gives all
        // 500 points.
        var via = input.Waypoints.Count >= 2 ? input.Waypoints : input.Points;
        // Each case captures input and profile in its lambda, so profile values are read when the
        // writer runs, not when it is created.
        return format switch
        {
            ExportRouteFormat.AllPoints => new ExportWriter("gpx", stream => WriteNativeGpx(stream, input)),
            ExportRouteFormat.ViaPoints => new ExportWriter("gpx", stream =>
            {
                // A full route takes precedence over the via list; without a profile, track
                // embedding defaults to on here.
                if (input.Route != null)
                {
                    StandardGpxExporter.Export(stream, input.Route, profile?.IsEmbedTrackIntoRouteEnabled ?? true);
                    return;
                }

                GpxRouteExporter.ExportRoute(stream, input.Name, via);
            }),
            ExportRouteFormat.MaxViaPoints => new ExportWriter("gpx", stream =>
            {
                // Without a profile max is 0, and any max below 2 leaves the via list unreduced;
                // e.g. max 5 with 11 via points keeps 5 of them.
                var max = profile?.RoutingPointsMaximum ?? 0;
                var points = max >= 2 ? ReducePoints(via, max) : via;
                GpxRouteExporter.ExportRoute(stream, input.Name, points);
            }),
            ExportRouteFormat.WayPointList or ExportRouteFormat.BMWWptList => new ExportWriter("gpx", stream =>
                GpxRouteExporter.ExportWaypoints(stream, input.Name, via)),
            ExportRouteFormat.Track or ExportRouteFormat.TrackAutoSplit => new ExportWriter("gpx", stream =>
            {
                // Track and TrackAutoSplit share this path and write the single track as given; a
                // missing track fails only when the writer runs.
                if (input.Track == null)
                {
                    throw new NotSupportedException(
                        CoreLocalization.TrOr("Suite_ExportNoTrack", "Kein Track zum Exportieren vorhanden."));
                }

                using var writer = new Gpx.GpxWriter(stream);
                writer.WriteTrack(input.Track);
            }),
            ExportRouteFormat.BaseCampOptimizedRoute => new ExportWriter("gpx", stream =>
                GarminGpxExporter.ExportBaseCamp(stream, input.Name, input.Points, input.Waypoints)),
            ExportRouteFormat.BaseCampOptimizedRouteAutoRefine
            or ExportRouteFormat.BMWConnectedRide
            or ExportRouteFormat.BMWConnectedRideAutoRefine => new ExportWriter("gpx", stream =>
                GarminGpxExporter.ExportNavigator(stream, input.Name, input.Points, input.Waypoints)),
            ExportRouteFormat.ITN => new ExportWriter("itn", stream =>
                ItnExporter.Export(stream, input.Name, via)),
            ExportRouteFormat.BMWBimmerXML => new ExportWriter("xml", stream =>
                BimmerXmlExporter.Export(stream, input.Name, via)),
            ExportRouteFormat.Scenic => new ExportWriter("gpx", stream =>
                ScenicExporter.Export(stream, input.Name, input.Points, input.Waypoints)),
            ExportRouteFormat.GoogleMaps => new ExportWriter("html", stream =>
            {
                // Reduction to at most 16 points happens only when the profile explicitly enables
                // auto-reduce; a null profile keeps all via points.
                var withAutoReduce = profile?.IsAutoReduceEnabled == true;
                var pts = withAutoReduce ? ReducePoints(via, 16) : via;
                WriteGoogleMapsHtml(stream, input.Name, pts);
            }),
            ExportRouteFormat.JSON => new ExportWriter("json", stream =>
                JsonRouteExporter.Export(stream, input.Name, input.Points, input.Waypoints)),
            ExportRouteFormat.BoschFlow => new ExportWriter("gpx", stream =>
                AppSpecificGpxExporter.ExportBoschFlow(stream, input.Name, input.Points)),
            ExportRouteFormat.DMDHubAutoRefine => new ExportWriter("gpx", stream =>
                AppSpecificGpxExporter.ExportDmdHub(stream, input.Name, input.Points)),
            ExportRouteFormat.TdmGpx => new ExportWriter("gpx", stream =>
                TdmGpxExporter.Export(stream, input.Name,
                    input.Route ?? throw new NotSupportedException(CoreLocalization.TrOr(
                        "Suite_ExportTdmNeedsRoute", "TDM-GPX benötigt eine Route.")),
                    BuildTdmOptions(input, profile))),
            _ => throw new NotSupportedException(
                CoreLocalization.TrOr("Suite_ExportFormatUnsupported", "Export-Format '{0}' wird noch nicht unterstützt.", format))
        };
    }

    /// <summary>
    /// Uebersetzt die Export-Anforderung und das Profil in die
    /// Optionen der TDM-Bibliothek. <paramref name="profile"/> null = Defaults.
    /// </summary>
    public static TdmExportOptions BuildTdmOptions(RouteExportInput input, ExportProfile? profile)
    {
        // The POI list and both POI sources are passed only when the profile enables POI
        // embedding, otherwise null. Without a profile, POI and track embedding are both off,
        // unlike the ViaPoints writer, whose track embedding defaults to on.
        bool embedPois = profile?.IsEmbedPOIsIntoRouteEnabled ?? false;
        // KarteVomNutzerGewechselt is always false here, and VorherigeKarte is obtained through
        // TdmFormatHelper from input.SourceFilePath.
        return new TdmExportOptions
        {
            EmbedTrack = profile?.IsEmbedTrackIntoRouteEnabled ?? false,
            Pois = embedPois ? input.Pois : null,
            PoiCorridorKm = input.PoiCorridorKm,
            RoutingProfile = input.RoutingProfile,
            VorhandeneProfile = input.RoutingProfiles,
            MapMode = input.MapMode,
            VorherigeKarte = TdmFormatHelper.LiesKartenangabeAusDatei(input.SourceFilePath),
            KarteVomNutzerGewechselt = false,
            FormpunkteAus = IstShapingAbgeschaltet(profile),
            PoiKandidatenQuelle = embedPois ? input.PoiKandidatenQuelle : null,
            SymbolKatalogQuelle = embedPois ? input.SymbolKatalogQuelle : null
        };
    }

    /// <summary>
    /// ShapingPointOption = 0 oder "Disabled" bedeutet: ohne Shapingpoints;
    /// jeder andere Wert oder ein fehlender Eintrag = Shaping einbetten.
    /// </summary>
    public static bool IstShapingAbgeschaltet(ExportProfile? profile)
    {
        // A null profile, or one without extra JSON fields, means shaping stays on.
        if (profile?.Extra == null)
        {
            return false;
        }

        // ShapingPointOption has no typed property on ExportProfile and is only reachable through
        // the extension data.
        if (!profile.Extra.TryGetValue("ShapingPointOption", out var feld))
        {
            return false;
        }

        // Numbers are compared as Int32: 0 switches shaping off, while 2 leaves it on. A
        // non-integer such as 1.5 fails TryGetInt32 and falls through to the string test, which
        // then returns false.
        if (feld.ValueKind == System.Text.Json.JsonValueKind.Number && feld.TryGetInt32(out var zahl))
        {
            return zahl == 0; // 0 = aus
        }

        // Strings match case-insensitively, so "disabled" also switches shaping off; booleans,
        // null and other strings leave it on.
        return feld.ValueKind == System.Text.Json.JsonValueKind.String
               && string.Equals(feld.GetString(), "Disabled", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Nativer GPX-Export mit Metadaten (Name, Link, Copyright); schreibt die Route,
    /// sonst den Track.
    /// </summary>
    private static void WriteNativeGpx(Stream s, RouteExportInput input)
    {
        // Metadata is written before the route or track; when both exist, only the route is
        // written.
        using var writer = new GpxWriter(s);
        writer.WriteMetadata(BuildExportMetadata(input.Name));
        if (input.Route != null)
        {
            writer.WriteRoute(input.Route);
        }
        else if (input.Track != null)
        {
            writer.WriteTrack(input.Track);
        }
        else
        {
            throw new NotSupportedException(
                CoreLocalization.TrOr("Suite_ExportNothing", "Weder Route noch Track zum Exportieren vorhanden."));
        }
    }

    public static GpxMetadata BuildExportMetadata(string name) => new()
    {
        Name = name,
        Link = new GpxLink { Text = "www.routen-portal.example", Href = "https://www.routen-portal.example" },
        Copyright = new GpxCopyright { Author = "Erika Musterfrau", Year = DateTime.Today.Year }
    };

    /// <summary>
    /// Samples evenly by index and always keeps the first and last point. Example: 11 points, max 5
    /// gives step 2.5 and indices 0, 2, 5, 8, 10 (Math.Round rounds 2.5 to even, 2, and 7.5 to 8).
    /// Lists that are already short enough come back as the same instance.
    /// </summary>
    public static IReadOnlyList<GeoLocation> ReducePoints(IReadOnlyList<GeoLocation> points, int max)
    {
        // The max < 2 guard also keeps max - 1 from being zero in the step division below.
        if (max < 2 || points.Count <= max)
        {
            return points;
        }

        var result = new List<GeoLocation>(max) { points[0] };
        // The step spreads the max - 1 gaps over the Count - 1 index range; e.g. 101 points with
        // max 16 gives step 100 / 15 ≈ 6.67 and picks indices 7, 13, 20 and so on.
        var step = (points.Count - 1) / (double)(max - 1);
        // The loop fills the max - 2 interior slots, so together with the first and last point the
        // result holds exactly max points. i * step stays below Count - 1, so the rounded index
        // stays in range.
        for (var i = 1; i < max - 1; i++)
        {
            result.Add(points[(int)Math.Round(i * step)]);
        }

        result.Add(points[^1]);
        return result;
    }

    private static void WriteGoogleMapsHtml(Stream s, string name, IReadOnlyList<GeoLocation> waypoints)
    {
        // The URL comes from GoogleMapsUrlExporter and is used both as the immediate refresh
        // target and as the link in the body.
        var url = GoogleMapsUrlExporter.GenerateUrl(waypoints);
        var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta http-equiv=\"refresh\" content=\"0; url=" + url + "\">" +
                   "<title>" + System.Net.WebUtility.HtmlEncode(name) + "</title></head>" +
                   "<body><a href=\"" + url + "\">" + System.Net.WebUtility.HtmlEncode(name) + " – Google Maps</a></body></html>";
        // GetBytes yields UTF-8 without a byte-order mark, matching the meta charset; the stream
        // is left open.
        var bytes = System.Text.Encoding.UTF8.GetBytes(html);
        s.Write(bytes, 0, bytes.Length);
    }
}
