using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Helpers
{
    /// <summary>Hält die Bildschirmmaske fest: Track/Route plus die für den Cloudserver benötigten Zusatzdaten.</summary>
    public sealed record CloudUploadAuftrag(
        GpxTrack? Track,
        GpxRoute? Route,
        string Name,
        string Beschreibung,
        string HashTags,
        double StartLatitude,
        double StartLongitude,
        GpxCloudMetriken Metriken)
    {
        /// <summary>
        /// Track and Route are exclusive per order; a null Track means the order carries a Route.
        /// </summary>
        public bool IstTrack => Track != null;
    }

    /// <summary>
    /// Der eine gemeinsame Einstieg für den GPX→Cloud-Upload. Die Zeile liefert Name, HashTags und
    /// die Kennzahlen, soweit Track bzw. Route sie nicht selbst mitbringen.
    /// </summary>
    public static class CloudUploadAuftraege
    {
        /// <summary>Die hochzuladenden Aufträge zu einer Zeile (ein Track bzw. eine Route je Auftrag).</summary>
        public static List<CloudUploadAuftrag> FuerZeile(GpxItemEntity zeile, IReadOnlyList<GpxTrack> gpxTracks, IReadOnlyList<GpxRoute> gpxRoutes, bool alsTrack)
        {
            var auftraege = new List<CloudUploadAuftrag>();

            // Track mode uploads the single track of the row; route mode uploads every route
            // separately.
            if (alsTrack)
            {
                // With zero or several tracks the row is ambiguous, so an empty list is returned
                // and nothing is uploaded.
                if (gpxTracks.Count != 1)
                    return auftraege;
                var track = gpxTracks[0];
                var punkte = track.ToGpxPoints();
                // Without points the start falls back to 0/0 below rather than failing.
                GpxPoint? start = punkte.Count > 0 ? punkte[0] : null;
                // A blank track name falls back to the row name, then to an empty string, so Name
                // is never null.
                auftraege.Add(new CloudUploadAuftrag(
                    track, null,
                    Nichtleer(track.Name) ?? zeile.Name ?? string.Empty,
                    track.Description ?? string.Empty,
                    zeile.HashTags ?? string.Empty,
                    start?.Latitude ?? 0,
                    start?.Longitude ?? 0,
                    AusZeile(zeile, punkte)));
                return auftraege;
            }

            // An empty route list yields an empty result; each route gets its own order with its
            // own hashtags, not the row's.
            foreach (var route in gpxRoutes)
            {
                var punkte = route.ToGpxPoints();
                GpxPoint? start = punkte.Count > 0 ? punkte[0] : null;
                auftraege.Add(new CloudUploadAuftrag(
                    null, route,
                    Nichtleer(route.Name) ?? zeile.Name ?? string.Empty,
                    route.Description ?? string.Empty,
                    route.HashTags ?? string.Empty,
                    start?.Latitude ?? 0,
                    start?.Longitude ?? 0,
                    // Bei genau einer Route dürfen die Kennzahlen der Zeile mitgegeben werden (wie bei einem Track);
                    // bei mehreren Routen entsteht je Route nur der Upload selbst, ohne Zeilen-Kennzahlen.
                    gpxRoutes.Count == 1 ? AusZeile(zeile, punkte) : NurAusGeometrie(punkte)));
            }
            return auftraege;
        }

        /// <summary>Zeichenfolge oder — bei leer/null — <c>null</c>, damit die Zeile freibleibt.</summary>
        private static string? Nichtleer(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;

        /// <summary>Maske mit den in der Zeile vorhandenen Kennzahlen vorbelegen.</summary>
        private static GpxCloudMetriken AusZeile(GpxItemEntity e, IList<GpxPoint> punkte)
        {
            // Row values prefill the metrics; AusGeometrie receives them together with the points
            // to complete the rest.
            var m = GpxCloudMetrikRegeln.AusGeometrie(punkte, new GpxCloudMetriken
            {
                DistanceKm = e.Distance,
                DurationHours = e.DurationHours,
                Difficulty = e.Difficulty,
                AverageSpeed = e.AverageSpeed,
                TopSpeed = e.TopSpeed,
                CurvesTotal = e.Curves,
                Curviness = e.Curviness,
                MaxElevation = e.ElevationMax,
                ElevationDeltaUp = e.ElevationDeltaUp,
                ElevationDeltaDown = e.ElevationDeltaDown,
                ElevationDeltaTotal = e.ElevationDeltaTotal,
            });
            return m;
        }

        /// <summary>Ohne Zeilenbezug: kennt nur die Geometrie.</summary>
        private static GpxCloudMetriken NurAusGeometrie(IList<GpxPoint> punkte)
            => GpxCloudMetrikRegeln.AusGeometrie(punkte, new GpxCloudMetriken { DistanceKm = GpxCloudMetrikRegeln.StreckeKm(punkte) });
    }
}
