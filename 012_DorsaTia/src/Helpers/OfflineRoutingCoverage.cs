using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Offline;
using DorsaTia.Routing;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// A point of the route, reduced to what the coverage wording needs.
    /// </summary>
    public struct OfflineWaypoint
    {
        /// <param name="number">The route point number, 1 based.</param>
        /// <param name="name">The point name, without the literal "way point:".</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public OfflineWaypoint(int number, string name, double latitude, double longitude)
        {
            Number = number;
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Gets the route point number, 1 based.
        /// </summary>
        public int Number { get; }

        /// <summary>
        /// Gets the point name, without the literal "way point:".
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the latitude.
        /// </summary>
        public double Latitude { get; }

        /// <summary>
        /// Gets the longitude.
        /// </summary>
        public double Longitude { get; }
    }

    /// <summary>
    /// Builds the wording for an offline route calculation whose road data does not fit.
    /// </summary>
    public static class OfflineRoutingCoverage
    {
        /// <summary>
        /// Caps that keep the message short: at most 3 suggestion lines, 3 regions per line, and 6
        /// points per list.
        /// </summary>
        private const int MaxSuggestionLines = 3;
        private const int MaxRegionsPerSuggestion = 3;
        private const int MaxWayPointsPerList = 6;

        /// <summary>
        /// Gets the identifier of the region from the path of the tile package.
        /// </summary>
        /// <param name="tilePackagePath">The path of the tile package.</param>
        /// <returns>The region identifier, or null.</returns>
        public static string RegionIdFromTilePackage(string tilePackagePath)
        {
            try
            {
                if(string.IsNullOrEmpty(tilePackagePath))
                {
                    return null;
                }
                // The folder holding the package is taken as the region identifier. For example,
                // ...\alps\tiles.tar gives "alps".
                var folder = Path.GetDirectoryName(tilePackagePath);
                if(string.IsNullOrEmpty(folder))
                {
                    return null;
                }
                var base_folder = PathHelper.GetOfflineMapsFolder();
                if(!string.IsNullOrEmpty(base_folder) &&
                    string.Equals(folder.TrimEnd(Path.DirectorySeparatorChar), base_folder.TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // A package lying directly in the offline maps folder belongs to no region.
                    return null;
                }
                // Path.GetFileName on the folder yields its last segment, because the file name
                // was already removed.
                return Path.GetFileName(folder);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRoutingCoverage.RegionIdFromTilePackage failed: {0}", ex), "Warning");
                return null;
            }
        }

        /// <summary>
        /// Captures the state needed to build the text.
        /// </summary>
        /// <param name="tilePackagePath">The path of the tile package that was used.</param>
        /// <param name="points">The route points of the calculation.</param>
        /// <returns>The snapshot.</returns>
        public static Snapshot Capture(string tilePackagePath, IReadOnlyList<GpxRoutePoint> points)
        {
            return Capture(tilePackagePath, points, null);
        }

        /// <summary>
        /// Captures the state of a failed offline calculation, together with the package that was measured.
        /// </summary>
        /// <param name="tilePackagePath">The path of the tile package that was offered.</param>
        /// <param name="points">The route points of the calculation.</param>
        /// <param name="choice">The package that decided the questions, or null.</param>
        /// <returns>The snapshot.</returns>
        internal static Snapshot Capture(string tilePackagePath, IReadOnlyList<GpxRoutePoint> points,
            RoutingProviderValhalla.OfflinePackageChoice choice)
        {
            MainViewModel host = null;
            List<EditGpxRoutePointViewModel> rows = null;
            try
            {
                host = MainViewModel.Current;
                var route = host?.CurrentRoute;
                if(route?.RoutePoints != null)
                {
                    // The rows are copied, so later edits to the route do not change what is
                    // matched below.
                    rows = route.RoutePoints.ToList();
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRoutingCoverage.Capture: Route nicht erreichbar: {0}", ex), "Warning");
            }
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach(var entry in OfflineRegionInfo.Bounds)
                {
                    // Display names are resolved now, so the text can be built later without
                    // access to the host.
                    names[entry.Key] = OfflineRegionInfo.DisplayNameOf(host, entry.Key);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRoutingCoverage.Capture: Namen nicht lesbar: {0}", ex), "Warning");
            }
            var waypoints = new List<OfflineWaypoint>();
            if(points != null)
            {
                for(int i = 0; i < points.Count; i++)
                {
                    var point = points[i];
                    if(point == null)
                    {
                        continue;
                    }
                    // The default number is the position in the list, 1 based. A matching editor
                    // row overrides it.
                    var number = i + 1;
                    var name = point.Name;
                    if(rows != null)
                    {
                        // Matched by reference, so the row must wrap the very same point object
                        // that was passed in.
                        var row = rows.FirstOrDefault(r => r != null && ReferenceEquals(r.RoutePoint, point));
                        if(row != null)
                        {
                            number = row.Number;
                            name = row.Name;
                        }
                    }
                    waypoints.Add(new OfflineWaypoint(number, CleanName(name), point.Latitude, point.Longitude));
                }
            }
            var snapshot = new Snapshot(RegionIdFromTilePackage(tilePackagePath), waypoints, names);
            if(choice != null)
            {
                snapshot.ActiveRegionId = choice.ActiveRegionId;
                snapshot.IsActiveRegion = choice.IsActiveRegion;
                snapshot.CoverageIsMeasured = choice.CoverageIsMeasured;
                if(choice.UncoveredWayPoints != null)
                {
                    foreach(var number in choice.UncoveredWayPoints)
                    {
                        // The measured values are read as 0-based positions in the captured list.
                        // Positions outside it are ignored.
                        if(number >= 0 && number < waypoints.Count)
                        {
                            snapshot.UncoveredWaypoints.Add(waypoints[number]);
                        }
                    }
                }
            }
            return snapshot;
        }

        /// <summary>
        /// Removes the generated name when it is no real name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The name, or null.</returns>
        private static string CleanName(string name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // Names that start with the generated prefix and a colon are not real names. They are
            // dropped, so Describe shows coordinates instead.
            var generated = Properties.Resources.Text_WayPoint + ":";
            return name.StartsWith(generated, StringComparison.CurrentCultureIgnoreCase) ? null : name.Trim();
        }

        /// <summary>
        /// Builds the text from a snapshot.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        /// <returns>The text.</returns>
        public static string BuildText(Snapshot snapshot)
        {
            if(snapshot == null)
            {
                return Properties.Resources.Routing_OfflineOutsideRegion_UnknownRegion;
            }

            var lines = new List<string>();
            lines.Add(string.IsNullOrEmpty(snapshot.RegionId)
                ? Properties.Resources.Routing_OfflineOutsideRegion_UnknownRegion
                : string.Format(CultureInfo.CurrentCulture, Properties.Resources.Routing_OfflineOutsideRegion,
                    snapshot.DisplayNameOf(snapshot.RegionId)));
            // This line is added only when the package differs from the active region and both
            // identifiers are known.
            if(!snapshot.IsActiveRegion && !string.IsNullOrEmpty(snapshot.RegionId) &&
                !string.IsNullOrEmpty(snapshot.ActiveRegionId) &&
                !string.Equals(snapshot.RegionId, snapshot.ActiveRegionId, StringComparison.OrdinalIgnoreCase))
            {
                lines.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Routing_OfflinePackageNotActiveRegion,
                    snapshot.DisplayNameOf(snapshot.ActiveRegionId), snapshot.DisplayNameOf(snapshot.RegionId)));
            }
            // A measured result replaces the outline check completely and returns early.
            if(snapshot.CoverageIsMeasured)
            {
                // The measured result is repeated as it is, without a second check against the outlines.
                if(snapshot.UncoveredWaypoints.Count > 0)
                {
                    lines.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Routing_OfflineNoRoadDataForPoints,
                        Join(snapshot.UncoveredWaypoints), snapshot.DisplayNameOf(snapshot.RegionId)));
                    foreach(var line in BuildSuggestions(snapshot.UncoveredWaypoints, snapshot.RegionId,
                        OfflineRegionInfo.Bounds, snapshot.DisplayNameOf))
                    {
                        lines.Add(line);
                    }
                }
                else
                {
                    lines.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Routing_OfflineAllPointsHaveRoadData,
                        snapshot.DisplayNameOf(snapshot.RegionId)));
                }
                return string.Join(Environment.NewLine, lines);
            }
            // Passes false because the region line was already added above.
            lines.Add(BuildText(snapshot.RegionId, snapshot.Waypoints, OfflineRegionInfo.Bounds,
                snapshot.DisplayNameOf, false));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Builds the text.
        /// </summary>
        /// <param name="regionId">The offline region that was used.</param>
        /// <param name="waypoints">The route points of the calculation.</param>
        /// <param name="bounds">The coverage, per region.</param>
        /// <param name="displayNameOf">Gets the display name of a region.</param>
        /// <returns>The text.</returns>
        public static string BuildText(string regionId, IReadOnlyList<OfflineWaypoint> waypoints,
            IReadOnlyDictionary<string, RegionBounds> bounds, Func<string, string> displayNameOf)
        {
            return BuildText(regionId, waypoints, bounds, displayNameOf, true);
        }

        /// <summary>
        /// Builds the text.
        /// </summary>
        /// <param name="regionId">The offline region that was used.</param>
        /// <param name="waypoints">The route points of the calculation.</param>
        /// <param name="bounds">The coverage, per region.</param>
        /// <param name="displayNameOf">Gets the display name of a region.</param>
        /// <param name="includeRegionLine">false, when the caller already wrote that line.</param>
        /// <returns>The text.</returns>
        public static string BuildText(string regionId, IReadOnlyList<OfflineWaypoint> waypoints,
            IReadOnlyDictionary<string, RegionBounds> bounds, Func<string, string> displayNameOf, bool includeRegionLine)
        {
            var lines = new List<string>();
            if(displayNameOf == null)
            {
                displayNameOf = OfflineCoverageBounds.PrettyId;
            }
            if(bounds == null)
            {
                bounds = new Dictionary<string, RegionBounds>();
            }
            if(waypoints == null)
            {
                waypoints = new OfflineWaypoint[0];
            }

            RegionBounds region = default(RegionBounds);
            // Without a known outline for the region, the inside/outside line is left out.
            // Suggestions then cover every point.
            var hasRegion = !string.IsNullOrEmpty(regionId) && bounds.TryGetValue(regionId, out region);

            if(includeRegionLine)
            {
            lines.Add(string.IsNullOrEmpty(regionId)
                ? Properties.Resources.Routing_OfflineOutsideRegion_UnknownRegion
                : string.Format(CultureInfo.CurrentCulture, Properties.Resources.Routing_OfflineOutsideRegion,
                    displayNameOf(regionId)));
            }

            var uncovered = new List<OfflineWaypoint>();
            if(hasRegion)
            {
                foreach(var waypoint in waypoints)
                {
                    // Contains takes longitude first, then latitude.
                    if(!region.Contains(waypoint.Longitude, waypoint.Latitude))
                    {
                        uncovered.Add(waypoint);
                    }
                }
                lines.Add(uncovered.Count > 0
                    ? string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Routing_OfflineOutsideRegion_PointsOutside, JoinWayPoints(uncovered))
                    : Properties.Resources.Routing_OfflineOutsideRegion_AllInsideBox);
            }
            lines.Add(Properties.Resources.Routing_OfflineOutsideRegion_BoxHint);

            // Suggestions are made for the points outside the region, or for all points when none lies outside.
            var candidates = uncovered.Count > 0 ? (IReadOnlyList<OfflineWaypoint>)uncovered : waypoints;
            foreach(var line in BuildSuggestions(candidates, regionId, bounds, displayNameOf))
            {
                lines.Add(line);
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Groups the way points by the identical set of other regions that cover them.
        /// </summary>
        /// <param name="waypoints">The way points.</param>
        /// <param name="regionId">The identifier of the region that was used.</param>
        /// <param name="bounds">The coverage, per region.</param>
        /// <param name="displayNameOf">Gets the display name of a region.</param>
        private static IEnumerable<string> BuildSuggestions(IReadOnlyList<OfflineWaypoint> waypoints,
            string regionId, IReadOnlyDictionary<string, RegionBounds> bounds, Func<string, string> displayNameOf)
        {
            var order = new List<string>();
            var groups = new Dictionary<string, List<OfflineWaypoint>>(StringComparer.Ordinal);
            foreach(var waypoint in waypoints)
            {
                // Take runs before the names are mapped, so at most 3 other regions are
                // considered. The region that was used never appears.
                var names = OfflineCoverageBounds.RegionsContaining(bounds, waypoint.Longitude, waypoint.Latitude)
                    .Where(id => !string.Equals(id, regionId, StringComparison.OrdinalIgnoreCase))
                    .Take(MaxRegionsPerSuggestion)
                    .Select(displayNameOf)
                    .Where(n => !string.IsNullOrEmpty(n))
                    .ToList();
                // A point that no other region covers gets no suggestion at all.
                if(names.Count == 0)
                {
                    continue;
                }
                // Points are grouped by the joined display text. Two points covered by the same
                // set of regions in the same order share one line.
                var key = string.Join(", ", names);
                List<OfflineWaypoint> group;
                if(!groups.TryGetValue(key, out group))
                {
                    group = new List<OfflineWaypoint>();
                    groups[key] = group;
                    // Keeps the order of first appearance, so the groups listed first are the ones
                    // the earliest points fall into.
                    order.Add(key);
                }
                group.Add(waypoint);
            }

            // Groups beyond the third are dropped without a hint.
            foreach(var key in order.Take(MaxSuggestionLines))
            {
                yield return string.Format(CultureInfo.CurrentCulture,
                    Properties.Resources.Routing_OfflineOutsideRegion_Suggestion, JoinWayPoints(groups[key]), key);
            }
        }

        /// <summary>
        /// Creates a point from one route point.
        /// </summary>
        /// <param name="number">The route point number, 1 based.</param>
        /// <param name="name">The route point name as it is stored, possibly empty.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <returns>The point.</returns>
        public static OfflineWaypoint FromRoutePoint(int number, string name, double latitude, double longitude)
        {
            // Applies the same name cleaning as Capture, so both paths describe points alike.
            return new OfflineWaypoint(number, CleanName(name), latitude, longitude);
        }

        /// <summary>
        /// Builds the comma separated list of points.
        /// </summary>
        /// <param name="waypoints">The points.</param>
        /// <returns>The list.</returns>
        public static string Join(IReadOnlyList<OfflineWaypoint> waypoints)
        {
            if(waypoints == null || waypoints.Count == 0)
            {
                // Unlike JoinWayPoints, this entry point accepts null and returns an empty string.
                return string.Empty;
            }
            return JoinWayPoints(waypoints);
        }

        private static string JoinWayPoints(IReadOnlyList<OfflineWaypoint> waypoints)
        {
            // With 8 points, the first 6 are listed and followed by ", ...".
            var items = waypoints.Take(MaxWayPointsPerList).Select(Describe).ToList();
            var text = string.Join(", ", items);
            if(waypoints.Count > MaxWayPointsPerList)
            {
                text += ", ...";
            }
            return text;
        }

        /// <summary>
        /// Describes one point.
        /// </summary>
        /// <param name="waypoint">The point.</param>
        /// <returns>The description.</returns>
        public static string Describe(OfflineWaypoint waypoint)
        {
            var name = waypoint.Name;
            if(string.IsNullOrEmpty(name))
            {
                // Uses invariant culture with five decimals, for example "47.12345, 11.00000", so
                // the separator never clashes with the list comma.
                name = waypoint.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + ", " +
                    waypoint.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
            }
            return string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.Routing_OfflineOutsideRegion_WayPoint, waypoint.Number, name);
        }

        /// <summary>
        /// A copy of the state the text needs.
        /// </summary>
        public sealed class Snapshot
        {
            /// <summary>
            /// Null arguments are replaced by empty collections, so the members below are never
            /// null.
            /// </summary>
            public Snapshot(string regionId, List<OfflineWaypoint> waypoints, Dictionary<string, string> names)
            {
                RegionId = regionId;
                Waypoints = waypoints ?? new List<OfflineWaypoint>();
                Names = names ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                UncoveredWaypoints = new List<OfflineWaypoint>();
            }

            public string RegionId { get; }

            /// <summary>
            /// The region that was active when the calculation ran, or null when it is unknown.
            /// </summary>
            public string ActiveRegionId { get; set; }

            /// <summary>
            /// true when the package was the active region.
            /// </summary>
            public bool IsActiveRegion { get; set; }

            /// <summary>
            /// true when the module measured which way points the package covers. Otherwise the text falls back
            /// to the bounding box wording.
            /// </summary>
            public bool CoverageIsMeasured { get; set; }

            /// <summary>
            /// The way points the package does not contain, as measured by the routing module.
            /// </summary>
            public List<OfflineWaypoint> UncoveredWaypoints { get; }

            public List<OfflineWaypoint> Waypoints { get; }

            public Dictionary<string, string> Names { get; }

            public string DisplayNameOf(string regionId)
            {
                string name;
                // Uses the captured name if it is not empty; otherwise it falls back to PrettyId.
                return !string.IsNullOrEmpty(regionId) && Names.TryGetValue(regionId, out name) &&
                    !string.IsNullOrEmpty(name)
                    ? name
                    : OfflineCoverageBounds.PrettyId(regionId);
            }
        }
    }
}
