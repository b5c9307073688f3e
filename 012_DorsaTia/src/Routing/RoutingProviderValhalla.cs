/*
 * Picks an installed offline tile package for a list of way points and routes through it with a
 * single shared native engine. ChoosePackage scans the region folders: the first choice is the
 * package that covers the most way points; if no such pick is made, it falls back to the active
 * region's package, then a root-level package, then the first region folder that holds one.
 * CalculateRouteLegsSpecificProviderAsync configures the shared engine for the chosen package
 * before each route. It then runs either a plain route or an Allanex route and turns the result
 * into one timed GpxRouteEx. BuildOptions maps the routing profile onto engine options.
 */
using DorsaTia.Core.Gpx;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Diagnostics;
using DorsaTia.Exceptions;
using DorsaTia.Helpers;
using DorsaTia.MapTileSystem;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Valhalla;
using DorsaTia.ViewModels;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Routing provider that calculates routes locally on this computer using
    /// the offline Valhalla engine and an installed offline map package
    /// (no internet connection required).
    /// </summary>
    public class RoutingProviderValhalla : RoutingProviderBase
    {
        #region Fields

        /// <summary>
        /// Lock object for creating the engine; it is static, so all provider instances share one
        /// engine and one diagnostics attachment.
        /// </summary>
        private static readonly object engineGate = new object();

        /// <summary>
        /// Created lazily by Engine and never reset, so every caller after the first gets the same
        /// instance.
        /// </summary>
        private static NativeValhallaEngine engine;
        /// <summary>
        /// Makes sure OfflineDiagnostics.Attach runs at most once, even though it is checked again
        /// whenever the engine is still null.
        /// </summary>
        private static bool diagnosticsAttached;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the routing type
        /// </summary>
        public override RoutingTypeEnum RoutingType
        {
            get { return RoutingTypeEnum.Valhalla; }
        }

        /// <summary>
        /// Offline routing does not need any internet connection.
        /// </summary>
        public override bool CanCalculateWithoutInternet
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the offline routing engine (created on demand).
        /// </summary>
        private static NativeValhallaEngine Engine
        {
            get
            {
                // Only creation is serialized; the returned engine is used outside the lock, and
                // calls such as Configure and RouteAsync on it are not guarded here.
                lock (engineGate)
                {
                    if (engine == null)
                    {
                        if (!diagnosticsAttached)
                        {
                            // Diagnostics are attached before the engine is constructed, so
                            // anything the constructor reports can already be seen.
                            OfflineDiagnostics.Attach();
                            diagnosticsAttached = true;
                        }

                        engine = new NativeValhallaEngine();
                    }

                    return engine;
                }
            }
        }

        /// <summary>
        /// Returns true, if the offline routing engine and an offline map
        /// package (tiles.tar) are available.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                try
                {
                    // Reading Engine creates the engine as a side effect. With no way points,
                    // FindTilePackage skips the coverage scan and takes the first package found by
                    // the fallback chain.
                    return Engine.IsAvailable && !String.IsNullOrEmpty(FindTilePackage());
                }
                catch (Exception ex)
                {
                    // Any failure, including one from the engine constructor or the folder scan,
                    // turns into false instead of reaching the caller.
                    Trace.WriteLine(String.Format("RoutingProviderValhalla.IsAvailable failed: {0}", ex), "Error");
                    return false;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the path of a tiles.tar offline package.
        /// Returns null, if no usable package exists.
        /// </summary>
        internal static string FindTilePackage()
        {
            // Passing null skips the way point scan, so the choice comes only from the active
            // region, root and first-folder fallbacks.
            return FindTilePackage(null);
        }

        /// <summary>
        /// Finds the path of the tiles.tar offline package chosen for the given
        /// way points. Returns null, if no usable package exists.
        /// </summary>
        internal static string FindTilePackage(IReadOnlyList<GpxRoutePoint> points)
        {
            OfflinePackageChoice choice = ChoosePackage(points);
            return choice == null ? null : choice.TilePackagePath;
        }

        /// <summary>
        /// Chooses the package for routing - together with its region id, the
        /// active region id and the coverage of the way points.
        /// </summary>
        internal static OfflinePackageChoice ChoosePackage(IReadOnlyList<GpxRoutePoint> points)
        {
            try
            {
                // A missing offline folder is a normal case and yields null, not an exception.
                string root = PathHelper.GetOfflineMapsFolder();
                if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
                {
                    return null;
                }

                string activeId = null;
                try
                {
                    // An unreadable configuration leaves activeId null; the way point scan and the
                    // root and first-folder fallbacks still run without a preferred region.
                    activeId = DorsaTia.Models.OfflineMapsConfiguration.Load()?.ActiveRegionId;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("RoutingProviderValhalla: aktive Region nicht lesbar: {0}", ex), "Warning");
                }

                // Prefer the installed package that covers the most way points.
                OfflinePackageChoice activeChoice = ChoosePackageForWaypoints(root, activeId, points);
                // A null result here has three causes: there are no way points, no package covers
                // any way point, or the active region could not be assessed and its own fallback
                // below should decide.
                if (activeChoice != null)
                {
                    return activeChoice;
                }

                // Otherwise the package of the active region.
                if (!String.IsNullOrEmpty(activeId))
                {
                    // The active region's package lives at root/activeId/tiles.tar; if that file
                    // is missing, the warning is logged and the search falls through.
                    string activePath = Path.Combine(root, activeId, "tiles.tar");
                    if (File.Exists(activePath))
                    {
                        return Describe(activePath, activeId, activeId, points);
                    }

                    Trace.WriteLine("RoutingProviderValhalla: Aktive Region '" + activeId + "' hat keine Routingdaten - es wird ein anderes Paket verwendet.", "Warning");
                }

                // Fallback: the package in the root folder.
                string rootPath = Path.Combine(root, "tiles.tar");
                if (File.Exists(rootPath))
                {
                    // A root-level package has no region id, so Describe can only measure its
                    // coverage through a tile index; without one it reports CoversAllWayPoints as
                    // false.
                    return Describe(rootPath, null, activeId, points);
                }

                // Otherwise the first installed region package.
                foreach (string directory in Directory.GetDirectories(root))
                {
                    // The first directory that holds a tiles.tar wins, in whatever order
                    // Directory.GetDirectories returns; size and name are not considered here.
                    string path = Path.Combine(directory, "tiles.tar");
                    if (File.Exists(path))
                    {
                        return Describe(path, Path.GetFileName(directory), activeId, points);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Errors from the file system or the tile index are logged and reported as "no
                // package", which the route calculation turns into the no-map-installed error.
                Trace.WriteLine(String.Format("RoutingProviderValhalla.ChoosePackage failed: {0}", ex), "Error");
                return null;
            }
        }

        /// <summary>
        /// Builds a choice for a package picked by a fallback and measures how well it covers the
        /// way points. It prefers the tile index and uses the region's bounding box only when the
        /// index is unusable.
        /// </summary>
        private static OfflinePackageChoice Describe(string path, string regionId, string activeId, IReadOnlyList<GpxRoutePoint> points)
        {
            // The defaults claim full coverage and leave it unmeasured; they stay that way only
            // when no way points are given.
            OfflinePackageChoice choice = new OfflinePackageChoice
            {
                TilePackagePath = path,
                RegionId = regionId,
                ActiveRegionId = activeId,
                IsActiveRegion = !String.IsNullOrEmpty(regionId) && String.Equals(regionId, activeId, StringComparison.OrdinalIgnoreCase),
                CoversAllWayPoints = true,
                CoverageIsMeasured = false
            };

            // With an empty or null point list, the loop below is skipped and the optimistic
            // defaults are returned.
            if (points != null && points.Count > 0)
            {
                ValhallaTileIndex index = ValhallaTileIndex.Get(path);
                bool measured = index != null && index.IsUsable;
                RegionBounds box = default(RegionBounds);
                bool hasBox = false;
                // The bounding box is a rougher fallback and is looked up only when the index is
                // unusable and the package belongs to a named region.
                if (!measured && !String.IsNullOrEmpty(regionId))
                {
                    IReadOnlyDictionary<string, RegionBounds> bounds = OfflineRegionInfo.Bounds;
                    hasBox = bounds != null && bounds.TryGetValue(regionId, out box);
                }

                // When neither the index nor a box can be used, coverage is reported as not
                // complete, with an empty uncovered list, so callers cannot read full coverage
                // from it.
                if (!measured && !hasBox)
                {
                    // Unbestimmbar - nicht behaupten, das Paket decke ab.
                    choice.CoversAllWayPoints = false;
                    choice.CoverageIsMeasured = false;
                    return choice;
                }

                // CoverageIsMeasured is true only for index-based results; a box-based result
                // stays false.
                choice.CoverageIsMeasured = measured;
                for (int i = 0; i < points.Count; i++)
                {
                    GpxRoutePoint point = points[i];
                    if (point == null)
                    {
                        // A null point is neither counted as covered nor listed as uncovered, so
                        // it cannot stop CoversAllWayPoints from being true.
                        continue;
                    }

                    // The index takes latitude first, while the box's Contains is called with
                    // longitude first.
                    bool covered = measured ? index.Covers(point.Latitude, point.Longitude) : box.Contains(point.Longitude, point.Latitude);
                    if (!covered)
                    {
                        // Uncovered entries are positions in the caller's way point list, not
                        // counters of uncovered points.
                        choice.UncoveredWayPoints.Add(i);
                    }
                }

                choice.CoversAllWayPoints = choice.UncoveredWayPoints.Count == 0;
            }

            return choice;
        }

        /// <summary>
        /// Scans all installed packages for the one covering the most way
        /// points (preferring the active region). The active id is
        /// informational, never decisive alone.
        /// </summary>
        private static OfflinePackageChoice ChoosePackageForWaypoints(string root, string activeId, IReadOnlyList<GpxRoutePoint> points)
        {
            // Without way points there is nothing to rank, so the caller moves straight on to its
            // fallbacks.
            if (points == null || points.Count == 0)
            {
                return null;
            }

            try
            {
                IReadOnlyDictionary<string, RegionBounds> bounds = OfflineRegionInfo.Bounds;
                OfflinePackageChoice best = null;
                int bestCount = 0;
                double bestArea = 0.0;
                // Remembers that the active region was skipped for lack of data, so the scan can
                // step back for it at the end.
                bool activeUnassessed = false;
                // The scan order matters: the loop stops at the first package that covers every
                // point, so that package wins over any later one that also covers everything.
                foreach (string directory in OrderPackagesForScan(root, activeId))
                {
                    string path = Path.Combine(directory, "tiles.tar");
                    if (!File.Exists(path))
                    {
                        continue;
                    }

                    // The folder name is used as the region id; it is the key for the bounds
                    // lookup and the value compared with the active id.
                    string regionId = Path.GetFileName(directory);
                    if (String.IsNullOrEmpty(regionId))
                    {
                        continue;
                    }

                    bool active = String.Equals(regionId, activeId, StringComparison.OrdinalIgnoreCase);
                    ValhallaTileIndex index = ValhallaTileIndex.Get(path);
                    bool measured = index != null && index.IsUsable;
                    RegionBounds box = default(RegionBounds);
                    bool hasBox = bounds != null && bounds.TryGetValue(regionId, out box);
                    // A package that cannot be assessed is never a candidate; if it is the active
                    // region, this is recorded for the check after the loop.
                    if (!measured && !hasBox)
                    {
                        // Neither box nor tile index - the package cannot be assessed.
                        Trace.WriteLine("RoutingProviderValhalla: Paket '" + regionId + "' laesst sich nicht beurteilen (Kachelbestand unlesbar und kein Grenzeneintrag).", "Warning");
                        if (active)
                        {
                            activeUnassessed = true;
                        }

                        continue;
                    }

                    int count = 0;
                    List<int> uncovered = new List<int>();
                    for (int i = 0; i < points.Count; i++)
                    {
                        GpxRoutePoint point = points[i];
                        if (point == null)
                        {
                            continue;
                        }

                        // Same test as in Describe: the tile index when it is usable, otherwise
                        // the region box, with longitude first for the box.
                        bool pointCovered = measured ? index.Covers(point.Latitude, point.Longitude) : box.Contains(point.Longitude, point.Latitude);
                        if (pointCovered)
                        {
                            count++;
                        }
                        else
                        {
                            uncovered.Add(i);
                        }
                    }

                    // A package that covers none of the way points is dropped, so the result is
                    // null if no installed package covers any of them.
                    if (count == 0)
                    {
                        continue;
                    }

                    bool candidateCovers = uncovered.Count == 0;
                    // The tie-break "area" is the finest-level tile count for an index-measured
                    // package and the box area otherwise; smaller is better.
                    double area = measured ? index.FinestLevelTileCount : box.Area;

                    // Rangfolge: vollstaendige Abdeckung > Anzahl
                    // > aktive Region > Flaeche > Name.
                    bool better;
                    // Example: A covers 3 of 4 points and B covers all 4, so B wins on full
                    // coverage. If both cover 3 and only A is active, A wins. If neither is
                    // active, the smaller area wins, then the lower ordinal name.
                    if (best == null) better = true;
                    else if (candidateCovers != best.CoversAllWayPoints) better = candidateCovers;
                    else if (count != bestCount) better = count > bestCount;
                    else if (active != best.IsActiveRegion) better = active;
                    else if (area != bestArea) better = area < bestArea;
                    else better = String.CompareOrdinal(regionId, best.RegionId) < 0;

                    if (better)
                    {
                        // A new choice is built for each improvement, so the list of uncovered
                        // indices belongs only to the winning candidate.
                        best = new OfflinePackageChoice
                        {
                            TilePackagePath = path,
                            RegionId = regionId,
                            ActiveRegionId = activeId,
                            IsActiveRegion = active,
                            CoversAllWayPoints = candidateCovers,
                            CoverageIsMeasured = measured,
                            UncoveredWayPoints = uncovered
                        };
                        bestCount = count;
                        bestArea = area;
                    }

                    // A full cover can only be replaced by another full cover with a higher count,
                    // active flag, area or name. Stopping here therefore gives the win to the
                    // first full cover in scan order.
                    if (best != null && best.CoversAllWayPoints)
                    {
                        // Stop at the first package that covers every way point.
                        break;
                    }
                }

                // If the active region could not be assessed and did not end up as best, null is
                // returned so ChoosePackage tries the active region's own package instead of an
                // inactive one.
                if (activeUnassessed && (best == null || !best.IsActiveRegion))
                {
                    // The active region could not be assessed: leave the choice
                    // to the caller, which then falls back to the active region.
                    Trace.WriteLine("RoutingProviderValhalla: Aktive Region '" + activeId + "' nicht beurteilbar - die Wegpunkt-Auswahl tritt zurueck, damit die aktive Region zum Zug kommt.", "Warning");
                    return null;
                }

                if (best != null)
                {
                    if (!best.IsActiveRegion)
                    {
                        // Example log: best covers 5 of 6 way points through its tile index, so
                        // the message reports "5 von 6" and names the tile source.
                        Trace.WriteLine("RoutingProviderValhalla: Routing mit '" + best.RegionId + "' statt der aktiven Region " +
                            String.Format("'{0}' - dieses Paket enthaelt {1} von {2} Wegpunkten ", activeId, bestCount, points.Count) +
                            "(" + (best.CoverageIsMeasured ? "Kachelbestand" : "nur Box") + ").", "Info");
                    }
                }

                return best;
            }
            catch (Exception ex)
            {
                // A failure during the scan is logged as a warning, and null lets ChoosePackage
                // try its fallbacks.
                Trace.WriteLine(String.Format("RoutingProviderValhalla.ChoosePackageForWaypoints failed: {0}", ex), "Warning");
                return null;
            }
        }

        /// <summary>
        /// Orders the package directories for the way point scan: the active
        /// region first, then the smaller installed packages, then by name.
        /// </summary>
        private static List<string> OrderPackagesForScan(string root, string activeId)
        {
            // Listing the directories sits outside the try block, so an error there reaches
            // ChoosePackageForWaypoints, which catches it.
            List<string> directories = new List<string>(Directory.GetDirectories(root));
            try
            {
                Dictionary<string, long> sizes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
                foreach (string directory in directories)
                {
                    // Folders without a readable tiles.tar get long.MaxValue and sort after every
                    // real package.
                    long size = long.MaxValue;
                    try
                    {
                        var info = new FileInfo(Path.Combine(directory, "tiles.tar"));
                        if (info.Exists)
                        {
                            size = info.Length;
                        }
                    }
                    catch (Exception exInner)
                    {
                        Trace.WriteLine(String.Format("RoutingProviderValhalla.OrderPackagesForScan: {0}: {1}", directory, exInner), "Warning");
                    }

                    sizes[directory] = size;
                }

                // Order: the active region first, then smaller tiles.tar files, then ordinal path.
                // Example: active "b" at 900 MB comes first, then "c" at 100 MB, then "a" at 400
                // MB.
                directories.Sort(delegate (string a, string b)
                {
                    bool aActive = String.Equals(Path.GetFileName(a), activeId, StringComparison.OrdinalIgnoreCase);
                    bool bActive = String.Equals(Path.GetFileName(b), activeId, StringComparison.OrdinalIgnoreCase);
                    if (aActive != bActive)
                    {
                        return aActive ? -1 : 1;
                    }

                    int bySize = sizes[a].CompareTo(sizes[b]);
                    return bySize != 0 ? bySize : String.CompareOrdinal(a, b);
                });
            }
            catch (Exception ex)
            {
                // If sorting fails, the list is still returned, in its partial or original order.
                Trace.WriteLine(String.Format("RoutingProviderValhalla.OrderPackagesForScan failed: {0}", ex), "Warning");
            }

            return directories;
        }

        /// <summary>
        /// Gets the native valhalla engine
        /// </summary>
        internal static NativeValhallaEngine SharedEngine
        {
            // Gives other code the same lazily created engine that routing uses.
            get { return Engine; }
        }

        /// <summary>
        /// Calculate the route leg for the (offline) valhalla routing provider
        /// </summary>
        /// <param name="points">points to be routed</param>
        /// <param name="routingProfile">selected routing profile</param>
        /// <param name="time">departure or arrival time, as timeType says</param>
        /// <param name="timeType">departure / arrival time</param>
        /// <param name="isRetry">internal recursion flag (unused)</param>
        public override async Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            // At least two way points are required, since the route needs a start and an end.
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            if (points.Count < 2)
            {
                throw new ArgumentOutOfRangeException("points");
            }

            List<GpxRouteEx> gpxRoutes = new List<GpxRouteEx>();

            // Choose the offline tile package for the way points.
            OfflinePackageChoice choice = ChoosePackage(points);
            string tilePackage = choice == null ? null : choice.TilePackagePath;
            if (String.IsNullOrEmpty(tilePackage))
            {
                throw new RoutingErrorException(Resources.Routing_OfflineNoMapInstalled);
            }

            // Engine is created here if needed; IsAvailable is checked before any configuration is
            // attempted.
            NativeValhallaEngine engine = Engine;
            if (!engine.IsAvailable)
            {
                throw new RoutingErrorException(Resources.Routing_OfflineEngineUnavailable);
            }

            // The shared engine is reconfigured for the chosen package on every call, so calls
            // that pick different packages change each other's engine setup.
            if (!engine.Configure(ValhallaTileService.BuildConfigJson(tilePackage)))
            {
                throw new RoutingErrorException(Resources.Routing_OfflineEngineUnavailable);
            }

            // Capture the coverage of the way points before routing; it is
            // used to explain a failed route.
            OfflineRoutingCoverage.Snapshot coverage = OfflineRoutingCoverage.Capture(tilePackage, points, choice);

            // The engine receives the way points in the caller's order; point properties other
            // than latitude and longitude are not passed on.
            List<ValhallaGeoPoint> waypoints = points.Select(p => new ValhallaGeoPoint(p.Latitude, p.Longitude)).ToList();

            ValhallaRouteOptions options = BuildOptions(routingProfile);
            string language = CultureInfo.CurrentUICulture.Name;

            // Allanex routing also switches the travel mode to Curviest in BuildOptions, so both
            // places must change together.
            ValhallaRouteResult valhallaResult = routingProfile != null && routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Allanex
                ? await CalculateAllanexAsync(waypoints, options, language).ConfigureAwait(false)
                : await RouteAsync(waypoints, options, language, CancellationToken.None).ConfigureAwait(false);

            // A null result, a result with no points, or a single point is all treated as "no
            // route". The message is built from the coverage snapshot and carries the
            // outside-region action as its hint.
            if (valhallaResult == null || valhallaResult.Points == null || valhallaResult.Points.Count < 2)
            {
                RoutingErrorException noRoute = new RoutingErrorException(OfflineRoutingCoverage.BuildText(coverage));
                noRoute.Hint = Resources.Routing_OfflineOutsideRegion_Action;
                throw noRoute;
            }

            // Only the first way point list is turned into one leg; the same duration in hours is
            // passed twice, once as plain duration and once as duration with traffic.
            GpxRouteEx gpxRoute = new GpxRouteEx(routingProfile?.RoutingDistanceUnit ?? default, time, timeType, valhallaResult.Duration.TotalHours, valhallaResult.Duration.TotalHours);
            foreach (ValhallaGeoPoint point in valhallaResult.Points)
            {
                gpxRoute.RoutePoints.Add(new GpxRoutePoint { Latitude = point.Lat, Longitude = point.Lon });
            }

            // set time informations
            // An arrival time is where the route ends, so the start lies one duration before it.
            gpxRoute.Start = timeType == GpxTimeType.Arrival ? time - valhallaResult.Duration : time;
            gpxRoute.Duration = valhallaResult.Duration;
            gpxRoute.DurationWithTraffic = valhallaResult.Duration;
            // End follows from the start, so for an arrival-time request it is the arrival time.
            gpxRoute.End = gpxRoute.Start.HasValue && gpxRoute.Duration.HasValue
                ? gpxRoute.Start.Value + gpxRoute.Duration.Value
                : (DateTime?)null;

            // Point times need Start, so this must run after Start is set; without a start time it
            // does nothing.
            SetPointTimes(gpxRoute, valhallaResult);

            gpxRoutes.Add(gpxRoute);

            // The list always holds exactly one route when this method returns normally.
            return gpxRoutes;
        }

        /// <summary>
        /// Calculates a route for a list of way points.
        /// </summary>
        private static async Task<ValhallaRouteResult> RouteAsync(IReadOnlyList<ValhallaGeoPoint> waypoints, ValhallaRouteOptions options, string language, CancellationToken cancellationToken)
        {
            // The last argument asks for no alternatives, unlike RouteAlternativesAsync.
            string requestJson = ValhallaRequestBuilder.BuildRequestJson(waypoints, options, language, false);
            string json = await Engine.RouteAsync(requestJson, cancellationToken).ConfigureAwait(false);
            // An empty engine reply means "no route" and becomes null, which the caller turns into
            // the coverage-based error.
            if (String.IsNullOrEmpty(json))
            {
                return null;
            }

            // The curviest flag comes from the options, so the parser follows the travel mode that
            // BuildOptions chose.
            return ValhallaResponseParser.Parse(json, ValhallaRequestBuilder.WantsCurviest(options), null);
        }

        /// <summary>
        /// Calculates all alternative routes for a single route leg.
        /// </summary>
        private static async Task<IReadOnlyList<ValhallaRouteResult>> RouteAlternativesAsync(ValhallaGeoPoint from, ValhallaGeoPoint to, ValhallaRouteOptions options, string language, CancellationToken cancellationToken)
        {
            // Always a two-point request with alternatives turned on, so the result covers one leg
            // between from and to.
            string requestJson = ValhallaRequestBuilder.BuildRequestJson(new[] { from, to }, options, language, true);
            string json = await Engine.RouteAsync(requestJson, cancellationToken).ConfigureAwait(false);
            if (String.IsNullOrEmpty(json))
            {
                // An empty reply becomes an empty list instead of null, so callers can iterate
                // without a null check.
                return new ValhallaRouteResult[0];
            }

            return ValhallaResponseParser.ParseAll(json);
        }

        /// <summary>
        /// Computes a "allanex" route for the way points.
        /// </summary>
        private static Task<ValhallaRouteResult> CalculateAllanexAsync(IReadOnlyList<ValhallaGeoPoint> waypoints, ValhallaRouteOptions options, string language)
        {
            // The builder receives the plain and alternative routing calls as delegates; options
            // and language are captured here, and the builder supplies the points and a token.
            return AllanexRouteBuilder.CalculateAsync(
                waypoints,
                (pts, ct) => RouteAsync(pts, options, language, ct),
                (from, to, ct) => RouteAlternativesAsync(from, to, options, language, ct),
                CurvyTileSource.CurvyFilePath,
                OfflineExtraItemViewModel.CurrentTiers,
                message => Trace.WriteLine(message, "Info"),
                CancellationToken.None);
        }

        private static void SetPointTimes(GpxRouteEx gpxRoute, ValhallaRouteResult result)
        {
            // Without a start time, or with fewer than two points, no times are set.
            if (!gpxRoute.Start.HasValue || gpxRoute.RoutePoints.Count < 2)
            {
                return;
            }

            // Linearly interpolate the point times along the distance.
            double totalSeconds = result.Duration.TotalSeconds;
            double totalDistanceMeters = result.DistanceMeters;
            // A zero or negative total distance would make the fraction meaningless, so every
            // point's time stays unset.
            if (totalDistanceMeters <= 0.0)
            {
                return;
            }

            double acuDistanceKm = 0.0;
            GpxRoutePoint previousPoint = gpxRoute.RoutePoints.First();
            // The first point gets the start time. Each later point's time is its share of the
            // running sum times the total duration.
            previousPoint.Time = gpxRoute.Start;
            foreach (GpxRoutePoint point in gpxRoute.RoutePoints.Skip(1))
            {
                // The running sum adds GetDistanceFrom times 1000 for each segment and is divided
                // by DistanceMeters. Example: sum 2,500, total 10,000, duration 40 min gives
                // fraction 0.25, so the point is timed 10 min after start.
                acuDistanceKm += point.GetDistanceFrom(previousPoint) * 1000.0;
                double fraction = acuDistanceKm / totalDistanceMeters;
                // The geometry can add up to more than the engine's total distance, so the
                // fraction is capped at 1 and no point is timed after Start plus the duration.
                if (fraction > 1.0)
                {
                    fraction = 1.0;
                }

                point.Time = gpxRoute.Start.Value.AddSeconds(totalSeconds * fraction);
                previousPoint = point;
            }
        }
        #endregion

        /// <summary>
        /// Builds the route options from the provided routing profile.
        /// </summary>
        internal static ValhallaRouteOptions BuildOptions(RoutingProfileViewModel routingProfile)
        {
            ValhallaRouteOptions options = new ValhallaRouteOptions();
            if (routingProfile == null)
            {
                // Without a profile, the engine options keep the defaults from their constructor.
                return options;
            }

            // Allanex forces Curviest no matter which travel mode is chosen;
            // CalculateRouteLegsSpecificProviderAsync checks the same Allanex flag to pick its
            // routing path.
            options.TravelMode = routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Allanex
                ? ValhallaTravelMode.Curviest
                : ToValhallaTravelMode(routingProfile.RoutingTravelMode);
            // Only the Distance optimization asks for the shortest route; every other value,
            // Allanex included, uses fastest.
            options.Optimization = routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Distance
                ? ValhallaOptimization.ShortestDistance
                : ValhallaOptimization.Fastest;
            if (routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Allanex)
            {
                // Allanex always uses the highest windingness.
                options.Windingness = ValhallaWindingness.Highest;
            }
            else
            {
                // Any preference other than the two windingness values turns windingness off.
                switch (routingProfile.RoutingPreferenceEnum)
                {
                    case RoutingPreferenceEnum.WindingnessNormal:
                        options.Windingness = ValhallaWindingness.Normal;
                        break;
                    case RoutingPreferenceEnum.WindingnessHigh:
                        options.Windingness = ValhallaWindingness.Highest;
                        break;
                    default:
                        options.Windingness = ValhallaWindingness.Off;
                        break;
                }
            }

            RoutingAvoidsViewModel avoids = routingProfile.RoutingAvoidsViewModel;
            if (avoids != null)
            {
                // The "minimize" choices have no milder setting here and become full avoidance,
                // just like the plain avoid choices.
                options.AvoidHighways = avoids.IsEnabledHighways || avoids.IsEnabledMinimizeHighways;
                options.AvoidTolls = avoids.IsEnabledTolls || avoids.IsEnabledMinimizeTolls;
                options.AvoidFerries = avoids.IsEnabledFerry;
            }

            return options;
        }

        private static ValhallaTravelMode ToValhallaTravelMode(TravelModeEnum travelMode)
        {
            switch (travelMode)
            {
                case TravelModeEnum.Car:
                case TravelModeEnum.Scooter:
                case TravelModeEnum.Van:
                case TravelModeEnum.Bus:
                    return ValhallaTravelMode.Auto;
                case TravelModeEnum.Truck:
                case TravelModeEnum.SmallTruck:
                    return ValhallaTravelMode.Truck;
                case TravelModeEnum.Bicycle:
                case TravelModeEnum.MountainBike:
                case TravelModeEnum.RacingBike:
                    return ValhallaTravelMode.Bicycle;
                case TravelModeEnum.Walking:
                case TravelModeEnum.Hiking:
                case TravelModeEnum.Pedestrian:
                    return ValhallaTravelMode.Pedestrian;
                default:
                    // Any travel mode not listed above maps to Curviest.
                    return ValhallaTravelMode.Curviest;
            }
        }

        /// <summary>
        /// The offline package chosen for routing and its coverage of the way points.
        /// </summary>
        internal sealed class OfflinePackageChoice
        {
            public OfflinePackageChoice()
            {
                // The list starts empty and is never null, so readers can check Count without a
                // null test.
                UncoveredWayPoints = new List<int>();
            }

            public string TilePackagePath { get; set; }

            /// <summary>
            /// The folder name of the package; null for a package found at the root of the offline
            /// folder.
            /// </summary>
            public string RegionId { get; set; }

            public bool IsActiveRegion { get; set; }

            public string ActiveRegionId { get; set; }

            /// <summary>
            /// Only meaningful together with CoverageIsMeasured: false can also mean coverage could
            /// not be determined at all.
            /// </summary>
            public bool CoversAllWayPoints { get; set; }

            public bool CoverageIsMeasured { get; set; }

            /// <summary>
            /// Zero-based positions of the way points the package does not cover; null way points
            /// are never listed.
            /// </summary>
            public List<int> UncoveredWayPoints { get; set; }
        }
    }
}
