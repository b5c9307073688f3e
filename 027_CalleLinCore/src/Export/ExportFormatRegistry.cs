/*
 * Maps each export format to a writer that produces the output file. GetWriter picks the file
 * extension and builds a delegate that, when later invoked with a stream, calls the matching
 * exporter with data from RouteExportInput and options from an optional ExportProfile. Many
 * formats use the caller's waypoints as via points, falling back to all points when fewer than two
 * waypoints exist. ReducePoints thins a list to a fixed count for formats with a point limit.
 * IsSupported lists the formats GetWriter handles, so callers can check before asking for a
 * writer.
 */
using CalleLin.Core.Gpx;
using CalleLin.Core.Models;
using System.Net;
using System.Text;

namespace CalleLin.Core.Export
{
    /// <summary>
    /// Extension has no leading dot. Nothing is written until a caller invokes Write with the
    /// target stream.
    /// </summary>
    public record ExportWriter(string Extension, Action<Stream> Write);

    public static class ExportFormatRegistry
    {
        /// <summary>
        /// Returns true for exactly the formats that GetWriter has a case for. Any other value,
        /// such as TomTomPlan, gives false, and GetWriter throws for it.
        /// </summary>
        public static bool IsSupported(ExportRouteFormat format) => format switch
        {
            ExportRouteFormat.AllPoints => true,
            ExportRouteFormat.ViaPoints => true,
            ExportRouteFormat.MaxViaPoints => true,
            ExportRouteFormat.WayPointList => true,
            ExportRouteFormat.BMWWptList => true,
            ExportRouteFormat.Track => true,
            ExportRouteFormat.TrackAutoSplit => true,
            ExportRouteFormat.BaseCampOptimizedRoute => true,
            ExportRouteFormat.BaseCampOptimizedRouteAutoRefine => true,
            ExportRouteFormat.BMWConnectedRide => true,
            ExportRouteFormat.BMWConnectedRideAutoRefine => true,
            ExportRouteFormat.ITN => true,
            ExportRouteFormat.BMWBimmerXML => true,
            ExportRouteFormat.Scenic => true,
            ExportRouteFormat.GoogleMaps => true,
            ExportRouteFormat.JSON => true,
            ExportRouteFormat.BoschFlow => true,
            ExportRouteFormat.DMDHubAutoRefine => true,
            ExportRouteFormat.TdmGpx => true,
            _ => false,
        };

        public static ExportWriter GetWriter(ExportRouteFormat format, RouteExportInput input, ExportProfile? profile = null)
        {
            // Only Name and Waypoints are deconstructed here; the lambdas read Route, Track and
            // Points from input when they run.
            var (name, _, _, _, waypoints) = input;
            // With fewer than two waypoints there is no usable start and end, so the full point
            // list stands in. For example, one waypoint and 500 points gives 500 via points.
            var via = waypoints.Count >= 2 ? waypoints : input.Points;

            // An unknown format throws at once. The missing-track and missing-route errors in the
            // cases below are thrown only when Write is invoked.
            return format switch
            {
                ExportRouteFormat.AllPoints => new("gpx", s => WriteNativeGpx(s, input)),

                ExportRouteFormat.ViaPoints => new("gpx", s =>
                {
                    // A computed route takes precedence. Its track is embedded unless a profile
                    // turns that off; without a profile, embedding is on.
                    if (input.Route is not null)
                        StandardGpxExporter.Export(s, input.Route, profile?.IsEmbedTrackIntoRouteEnabled ?? true);
                    else
                        GpxRouteExporter.ExportRoute(s, name, via);
                }),

                ExportRouteFormat.MaxViaPoints => new("gpx", s =>
                {
                    int? max = profile?.RoutingPointsMaximum;
                    // Without a profile, or with a maximum below 2, the via points go out
                    // unchanged.
                    var pts = max is >= 2 ? ReducePoints(via, max.Value) : via;
                    GpxRouteExporter.ExportRoute(s, name, pts);
                }),

                ExportRouteFormat.WayPointList or
                ExportRouteFormat.BMWWptList => new("gpx", s => GpxRouteExporter.ExportWaypoints(s, name, via)),

                ExportRouteFormat.Track or
                ExportRouteFormat.TrackAutoSplit => new("gpx", s =>
                {
                    // TrackAutoSplit writes the same single track as Track; no split setting from
                    // the profile is read here.
                    if (input.Track is not null)
                    {
                        using var w = new GpxWriter(s);
                        w.WriteTrack(input.Track);
                    }
                    else
                        throw new NotSupportedException("Kein Track zum Exportieren vorhanden.");
                }),

                ExportRouteFormat.BaseCampOptimizedRoute => new("gpx", s =>
                    GarminGpxExporter.ExportBaseCamp(s, name, input.Points, input.Waypoints)),

                ExportRouteFormat.BaseCampOptimizedRouteAutoRefine or
                ExportRouteFormat.BMWConnectedRide or
                ExportRouteFormat.BMWConnectedRideAutoRefine => new("gpx", s =>
                    GarminGpxExporter.ExportNavigator(s, name, input.Points, input.Waypoints)),

                ExportRouteFormat.ITN => new("itn", s => ItnExporter.Export(s, name, via)),

                ExportRouteFormat.BMWBimmerXML => new("xml", s => BimmerXmlExporter.Export(s, name, via)),

                ExportRouteFormat.Scenic => new("gpx", s => ScenicExporter.Export(s, name, input.Points, input.Waypoints)),

                ExportRouteFormat.GoogleMaps => new("html", s =>
                {
                    // Only an explicit true from the profile caps the list at 16 points. A missing
                    // profile leaves the list unreduced.
                    var pts = profile?.IsAutoReduceEnabled == true ? ReducePoints(via, 16) : via;
                    WriteGoogleMapsHtml(s, name, pts);
                }),

                ExportRouteFormat.JSON => new("json", s =>
                    JsonRouteExporter.Export(s, name, input.Points, input.Waypoints)),

                ExportRouteFormat.BoschFlow => new("gpx", s =>
                    AppSpecificGpxExporter.ExportBoschFlow(s, name, input.Points)),

                ExportRouteFormat.DMDHubAutoRefine => new("gpx", s =>
                    AppSpecificGpxExporter.ExportDmdHub(s, name, input.Points)),

                ExportRouteFormat.TdmGpx => new("gpx", s =>
                {
                    if (input.Route is null)
                        throw new NotSupportedException("TDM-GPX benötigt eine Route.");

                    // Unlike ViaPoints, track embedding is off when no profile is given.
                    bool embedTrack = profile?.IsEmbedTrackIntoRouteEnabled ?? false;
                    var tags = input.RoutingProfile is not null
                        ? TdmGpxExporter.FromRoutingProfile(input.RoutingProfile)
                        : null;

                    TdmGpxExporter.Export(
                        s, name, input.Route,
                        embedTrack: embedTrack,
                        pois: input.Pois,
                        tags: tags,
                        poiCorridorKm: input.PoiCorridorKm);
                }),

                _ => throw new NotSupportedException($"Export-Format '{format}' wird noch nicht unterstützt."),
            };
        }

        // Schreibt exakt die Punkte des Routing-Providers (KEIN ReducePoints!),
        // Metadata als fester Block.
        private static void WriteNativeGpx(Stream s, RouteExportInput input)
        {
            using var writer = new GpxWriter(s);
            // Metadata is written before the route or track. When both are present, the route
            // wins.
            writer.WriteMetadata(BuildExportMetadata(input.Name));
            if (input.Route is not null)
                writer.WriteRoute(input.Route);
            else if (input.Track is not null)
                writer.WriteTrack(input.Track);
            else
                throw new NotSupportedException("Weder Route noch Track zum Exportieren vorhanden.");
        }

        // Gemeinsamer Metadata-Block für alle nativen GPX-Exports.
        // Name kommt vom Aufrufer, alles andere ist fix.
        public static GpxMetadata BuildExportMetadata(string name) => new()
        {
            Name = name,
            Link = new GpxLink { Text = "www.route-planner.example", Href = "https://www.route-planner.example" },
            Copyright = new GpxCopyright { Author = "Route Planner Team", Year = DateTime.Today.Year },
        };

        // number-of-via equidistant – Start- und Endpunkt bleiben erhalten
        public static IReadOnlyList<GeoLocation> ReducePoints(IReadOnlyList<GeoLocation> points, int max)
        {
            // Returns the same list instance when no thinning is needed.
            if (max < 2 || points.Count <= max) return points;
            var result = new List<GeoLocation>(max) { points[0] };
            // Worked example: 10 points with max 4 give step 3, so indices 0, 3, 6 and 9 are kept.
            // Math.Round rounds halves to even, so 6 points with max 3 (step 2.5) keep index 2 in
            // the middle.
            double step = (double)(points.Count - 1) / (max - 1);
            // Only the max - 2 inner slots are filled here. The first and last points are added
            // separately, so both ends stay exact.
            for (int i = 1; i < max - 1; i++)
                result.Add(points[(int)Math.Round(i * step)]);
            result.Add(points[^1]);
            return result;
        }

        private static void WriteGoogleMapsHtml(Stream s, string name, IReadOnlyList<GeoLocation> waypoints)
        {
            var url = GoogleMapsUrlExporter.GenerateUrl(waypoints);
            // The page redirects immediately to the URL and also shows it as a link. The name is
            // HTML-encoded; the URL is inserted as GenerateUrl returns it.
            var html = $"""<!DOCTYPE html><html><head><meta charset="utf-8"><meta http-equiv="refresh" content="0; url={url}"><title>{WebUtility.HtmlEncode(name)}</title></head><body><a href="{url}">{WebUtility.HtmlEncode(name)} – Google Maps</a></body></html>""";
            var bytes = Encoding.UTF8.GetBytes(html);
            // The bytes are written without flushing or closing the stream, which stays with the
            // caller.
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
