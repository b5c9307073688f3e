using System;
using System.Collections.Generic;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// One geographic position, in the seam's own form (tdm-format.md: TdmWaypoint's Lat/Lon).
    /// </summary>
    public struct TdmLatLon
    {
        /// <summary>
        /// There is no range check on these values. NaN is allowed here and is filtered out by
        /// IsAlongRoute.
        /// </summary>
        public double Lat { get; private set; }
        public double Lon { get; private set; }

        public TdmLatLon(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;
        }
    }

    /// <summary>
    /// The shared TDM definition of "POI along the route" (b-cpa.3-anchor-after-edit item 2, the ruling
    /// of 2026-08-16, TD9's native rule - guide page 34, "points of interest located within a
    /// flexible band on both sides of the route"): os-side render triage now, and the Landmarks sync
    /// retargeting later (anchor-after-edit.md), so both consumers ask THIS one check.
    /// </summary>
    public static class TdmPoiCorridor
    {
        /// <summary>
        /// TD9's own calibration corridor - the width whose cached POI count it ships and promises
        /// (TD9_POI_Connectathon.docx table 1: 2 km -> 215 POIs). TD9's band reaches varies per road type
        /// (the guide: "a flexible band on both sides... different per road types", d-cpa.15), but
        /// per-road-type reaches are not derivable cross-language from a shared spec, so the portable
        /// contract is the single 2 km default, which matches TD9's own calibration at road scale.
        /// </summary>
        public const double DefaultCorridorKm = 2.0;

        /// <summary>
        /// This is the mean Earth radius. Distances are spherical, so they can differ slightly from
        /// ellipsoidal measures.
        /// </summary>
        private const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// True when the position lies within <paramref name="corridorKm"/> of any route point - the
        /// great-circle (haversine) distance, inclusive at the band's edge. A NaN position or a NaN or
        /// negative corridor width is false; route points with a NaN coordinate are skipped.
        /// </summary>
        public static bool IsAlongRoute(double lat, double lon,
                                        IEnumerable<TdmLatLon> routePoints,
                                        double corridorKm = DefaultCorridorKm)
        {
            if (routePoints == null) { return false; }
            // This is written as a negated comparison because NaN >= 0 is false. A corridor of
            // exactly 0 only accepts route points at the same position.
            if (!(corridorKm >= 0)) { return false; }  // also rejects NaN
            if (double.IsNaN(lat) || double.IsNaN(lon)) { return false; }
            // Only route points are checked, not the segments between them. A point near the
            // middle of a long segment can be more than the corridor away from both of its ends
            // and is then reported as not along the route. An empty route gives false.
            foreach (TdmLatLon p in routePoints)
            {
                if (double.IsNaN(p.Lat) || double.IsNaN(p.Lon)) { continue; }
                // The comparison is inclusive, so a point exactly corridorKm away counts as along
                // the route. The loop stops at the first hit.
                if (DistanceKm(lat, lon, p.Lat, p.Lon) <= corridorKm) { return true; }
            }
            return false;
        }

        /// <summary>Tuple overload of the same check, for callers that hold points as value tuples.</summary>
        public static bool IsAlongRoute(double lat, double lon,
                                        IEnumerable<ValueTuple<double, double>> routePoints,
                                        double corridorKm = DefaultCorridorKm)
        {
            if (routePoints == null) { return false; }
            // The tuple elements are taken as (lat, lon) in that order.
            return IsAlongRoute(lat, lon, Convert(routePoints), corridorKm);
        }

        /// <summary>Great-circle distance in km between two WGS84 positions (haversine, R = 6371 km).</summary>
        public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double sinLat = Math.Sin(dLat / 2.0);
            double sinLon = Math.Sin(dLon / 2.0);
            // For example, one degree of latitude apart on the same meridian gives about 6371 * pi
            // / 180, which is roughly 111.19 km.
            double h = sinLat * sinLat + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * sinLon * sinLon;
            // The Min clamps rounding error above 1 so that Asin cannot return NaN for nearly
            // antipodal points.
            double c = 2.0 * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
            return EarthRadiusKm * c;
        }

        private static IEnumerable<TdmLatLon> Convert(IEnumerable<ValueTuple<double, double>> points)
        {
            // This is lazy, so the caller's sequence is enumerated only as far as IsAlongRoute
            // needs.
            foreach (ValueTuple<double, double> p in points) { yield return new TdmLatLon(p.Item1, p.Item2); }
        }

        private static double ToRadians(double degrees) { return degrees * Math.PI / 180.0; }
    }
}
