/*
 * Builds the cloud metrics for one list entry of the view model. Most values are copied from the
 * entry, optional ones become null when the entry flags them as absent, and the round-trip and
 * mountain classification goes to GpxCloudMetrikRegeln with values derived from the entry's
 * points.
 */
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// Ermittelt die Cloud-Metriken aus einem Listeneintrag; der Gesamtanstieg ergibt sich aus Anstieg
    /// plus Abstieg des Eintrags.
    /// </summary>
    public static class CloudUploadMetriken
    {
        public static GpxCloudMetriken AusListeneintrag(RouteItemViewModel item)
        {
            var punkte = item.Points;
            // Gap between first and last point, divided by 1000 to match DistanceKm for the
            // round-trip check; null with fewer than two points.
            double? strecke = punkte.Count >= 2 ? punkte[0].DistanceTo(punkte[punkte.Count - 1]) / 1000.0 : null;
            // Sum of gain and loss, e.g. 300 m up and 250 m down give 550.
            double? anstieg = item.ElevationGainM + item.ElevationLossM;
            double? maxH = punkte.Count > 0 ? item.MaxElevationM : null;
            double? minH = punkte.Count > 0 ? item.MinElevationM : null;
            // The recorded duration wins; the traffic duration is only a fallback.
            var dauer = item.RecordedDuration ?? item.TrafficDuration;

            var m = new GpxCloudMetriken
            {
                DistanceKm = item.DistanceKm,
                DurationHours = dauer?.TotalHours,
                Difficulty = item.HasDifficulty ? item.DifficultyStars : null,
                AverageSpeed = item.AvgSpeedKmh,
                TopSpeed = item.MaxSpeedKmh,
                CurvesTotal = item.HasCurves ? item.CurvesTotal : null,
                Curviness = item.HasCurves ? item.Curviness : null,
                MaxElevation = maxH,
                ElevationDeltaUp = item.ElevationGainM,
                ElevationDeltaDown = item.ElevationLossM,
                ElevationDeltaTotal = anstieg,
                IsRoundtrip = GpxCloudMetrikRegeln.IstRundtour(item.DistanceKm, strecke),
                IsMountainous = GpxCloudMetrikRegeln.IstBergig(item.DistanceKm, anstieg, maxH, minH),
                Mountainousness = GpxCloudMetrikRegeln.Bergigkeit(anstieg, item.DistanceKm),
            };
            return m;
        }
    }
}
