/*
 * Writes a route to a GPX file in one of several export formats, in two variants: one driven by
 * loose flags plus global view-model state, one driven by an ExportRouteSettings object. Both take
 * the same path. They prepare the route (hydration or argument checks, auto shaping, optional
 * refinement), resolve the filename prefix, create the file and write metadata and optional POI
 * waypoints. Then they either hand off to a format-specific exporter and return early, or build a
 * GpxRoute from the route's point view models, write it and embed a track. The point view models
 * and their RoutePoint objects are changed in place while writing (names, times, flags, cleared
 * child points), so an export leaves those values on the in-memory route.
 */
using DorsaTia.Core.Gpx;
using MediaDevices;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.HERE.Api;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using AWK = DorsaTia.AzureMaps.Api;
using GMK = DorsaTia.GoogleMaps.Api;
using MI = Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        #region Public methods

        /// <summary>
        /// Returns the path actually written, which may carry a prefix, or null when the route is
        /// null or cannot be hydrated. A null exportRouteOption falls back to the format held by
        /// MainViewModel. The settings argument defaults to null and reaches only the ride-app
        /// writer.
        /// </summary>
        internal static async Task<string> ExportRouteCoreAsync(RouteViewModel routeToExport, string filename, bool isEmbedPOIsIntoRouteEnabled,
            bool isAppendPOINameToRoutePointsEnabled, ExportRouteFormatEnum? exportRouteOption = null, bool isExportSubPointsEnabled = false, ExportRouteSettings settings = null)
        {
            // EnsureHydrated is evaluated only for a non-null route; a false result means the
            // route's points were not loaded, so nothing is written and no file is created.
            if (routeToExport == null || !routeToExport.EnsureHydrated())
            {
                Trace.WriteLine($"GpxHelper.ExportRouteCoreAsync: '{routeToExport?.Name}' wurde NICHT geschrieben - die Quelldatei liess sich nicht nachladen: {routeToExport?.GpxSourceFilePath}", "Error");
                // Callers must treat null as "no file written"; every other path returns a
                // filename, even when a delegated exporter produced nothing.
                return null;
            }
            if (!exportRouteOption.HasValue)
            {
                // Resolving the default here means every later comparison sees a concrete format
                // value.
                exportRouteOption = MainViewModel.ExportRouteFormat;
            }
            //Punktewert ALL_SHAPING_POINTS abgeschaltet?
            DoAutoShaping(routeToExport);
            // Auto shaping has already run on the original route above, so a refined route starts
            // from the shaped points. Only the two auto-refine formats replace the route with the
            // result of RefineRouteCore; all others write the caller's object.
            RouteViewModel routeToExportInternal = null;
            if (exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
            {
                // The optimized-route auto-refine format passes 100 as the refine argument.
                routeToExportInternal = await RouteHelper.RefineRouteCore(routeToExport, 100);
            }
            else if (exportRouteOption == ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
            {
                // The ride-app auto-refine format passes 49 as the refine argument.
                routeToExportInternal = await RouteHelper.RefineRouteCore(routeToExport, 49);
            }
            else
            {
                routeToExportInternal = routeToExport;
            }
            // The prefixed pathname replaces filename, so the file that is opened and the value
            // returned both carry the prefix.
            if (ExportRouteManager.Current.HasExportFilenamePrefix)
            {
                filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
            }
            // FileMode.Create truncates any existing file. The file is created even for the track,
            // waypoint-list and plan formats, which close this stream again before writing.
            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                GpxWriter writer = new GpxWriter(fileStream);
                GpxMetadata metadata = new GpxMetadata();
                metadata.Name = routeToExportInternal.Name;
                metadata.Link = new GpxLink();
                metadata.Link.Text = "www.routeplanner.example";
                metadata.Link.Href = "https://www.routeplanner.example";
                metadata.Copyright = new GpxCopyright();
                metadata.Copyright.Author = "Jordan Sample";
                metadata.Copyright.Year = DateTime.Today.Year;
                writer.WriteMetadata(metadata);

                // The start point's departure time is stamped before the format branches, so every
                // exporter, including the delegated ones, sees it.
                routeToExportInternal.StartPoint.RoutePoint.DepartureTime = routeToExportInternal.Start;
                // POIs become standalone waypoints unless the flag is off or the target is one of
                // the two ride-app formats, which skip this block entirely.
                if (isEmbedPOIsIntoRouteEnabled && exportRouteOption != ExportRouteFormatEnum.BMWConnectedRide && exportRouteOption != ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
                {
                    // A null result from GetVisiblePOIs skips POI embedding without error.
                    var visiblePOIs = MainViewModel.GetVisiblePOIs();
                    if (visiblePOIs != null)
                    {
                        foreach (var poi in visiblePOIs)
                        {
                            // Each POI is written with the fixed symbol "Restaurant", regardless
                            // of its Type.
                            GpxWayPoint gpxWayPoint = new GpxWayPoint()
                            {
                                Name = poi.Name,
                                Address = new GpxAddress() { StreetAddress = poi.Address },
                                Description = poi.Description,
                                Comment = poi.Comment,
                                Latitude = poi.Location.Latitude,
                                Longitude = poi.Location.Longitude,
                                Type = poi.Type,
                                Attachment = poi.Attachment,
                                Symbol = "Restaurant"
                            };
                            // A link entry is added for every POI, even when WebSite is empty.
                            gpxWayPoint.Links.Add(new GpxLink() { Href = poi.WebSite });
                            writer.WriteWayPoint(gpxWayPoint);
                        }
                    }
                }
                // calculatedBaseCampRestPointsOnly is a pool of cloned calculated points. It is
                // filled only for the optimized-route formats with sub-points enabled, and the
                // per-point loop consumes it from the front.
                GpxRoute sourceRoute = new GpxRoute();
                List<GpxRoutePoint> calculatedBaseCampRestPointsOnly = new List<GpxRoutePoint>();
                sourceRoute.Name = routeToExportInternal.Name;
                // The optimized-route formats get a route carrying only its name; description,
                // colour, vehicle, routing profile, hashtags and the built comment are written for
                // every other format.
                if (exportRouteOption != ExportRouteFormatEnum.BaseCampOptimizedRoute && exportRouteOption != ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
                {
                    if (!string.IsNullOrEmpty(routeToExportInternal.Description))
                    {
                        sourceRoute.Description = routeToExportInternal.Description;
                    }
                    sourceRoute.DisplayColorHex = routeToExportInternal.GetDisplayColorHex();
                    sourceRoute.VehicleId = routeToExportInternal.VehicleId;
                    sourceRoute.RoutingProfileId = routeToExportInternal.RoutingProfileId;
                    sourceRoute.HashTags = routeToExportInternal.HashTags;
                    sourceRoute.Comment = BaueRoutenKommentar(routeToExportInternal);
                }
                List<EditGpxRoutePointViewModel> viewpointsToWrite = null;
                if (exportRouteOption == ExportRouteFormatEnum.MaxViaPoints)
                {
                    // MaxViaPoints thins the point list using the RoutingPointsMaximum application
                    // setting.
                    viewpointsToWrite = GetMaxViaPointsOnly(routeToExportInternal.RoutePoints.ToList(), Settings.Default.RoutingPointsMaximum);
                }
                else if (exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRoute || exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
                {
                    // Sub-points are optional; without them the pool stays empty and the matching
                    // step in the loop adds no child points.
                    if (isExportSubPointsEnabled)
                    {
                        if (routeToExportInternal.HasCalculatedPoints)
                        {
                            foreach (var calculatedPoint in routeToExportInternal.CalculatedPoints.ToList())
                            {
                                // The style flag is set on the clone, and the clones are what end
                                // up as child points of the via points.
                                var pointToWrite = calculatedPoint.Clone();
                                pointToWrite.IsGarminBaseCampStyle = true;
                                calculatedBaseCampRestPointsOnly.Add(pointToWrite);
                            }
                        }
                    }
                    if (MainViewModel.IsAutoShapingEnabled)
                    {
                        //Bei Garmin BaseCamp gehen wir immer von der Standard-Token-Route aus. BaseCamp kann maximal 250 Via-Punkte (Ist zum Testzeitpunkt 27.04.2018 so) in einer Route aufloesen.
                        //Reserve von 29 Punkten fuer Start, Ziel und eventuelle Pausen. Wir jagen also die Route in voller Laenge heraus (max. zeitlicher Abstand von 15 Minuten) und muessen anschliessend die Punkte per Zufall
                        //auf knapp 230 Punkte reduzieren.
                        viewpointsToWrite = GetMaxViaPointsAndAllShapingPoints(routeToExportInternal.RoutePoints.ToList(), 29);
                    }
                    else
                    {
                        // Without auto shaping, the optimized-route formats write every route
                        // point unchanged.
                        viewpointsToWrite = routeToExportInternal.RoutePoints.ToList();
                    }

                }
                else if (exportRouteOption == ExportRouteFormatEnum.Track)
                {
                    // The track, waypoint-list and plan branches close the stream first so their
                    // exporters can write the same path themselves; the route-writing code below
                    // is skipped.
                    fileStream.Close();
                    var route = await RoutingHelper.ConvertRouteToTrackAsync(routeToExportInternal);
                    if (route != null)
                    {
                        // When the conversion returns null, no track is written, yet the filename
                        // is still returned.
                        ExportTrackCore(route, filename);
                    }
                    return filename;
                }
                else if (exportRouteOption == ExportRouteFormatEnum.WayPointList)
                {
                    fileStream.Close();
                    // The waypoint list is written to the same, possibly prefixed, path.
                    ExportWaypointListCore(routeToExportInternal, filename);
                    return filename;
                }
                else if (exportRouteOption == ExportRouteFormatEnum.TomTomPlan)
                {
                    fileStream.Close();
                    // The plan exporter receives only the route, not filename; the filename is
                    // returned regardless.
                    TomTomHelper.ExportRouteToTomTomPlan(routeToExportInternal);
                    return filename;
                }
                else if (exportRouteOption == ExportRouteFormatEnum.BMWConnectedRide || exportRouteOption == ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
                {
                    // The ride-app exporter writes through the still-open writer and receives
                    // settings, which may be null in this variant.
                    ExportRouteToBMWConnectedRideApp(writer, routeToExportInternal, settings);
                    return filename;
                }
                else
                {
                    // The remaining formats, AllPoints among them, write every route point in
                    // order.
                    viewpointsToWrite = routeToExportInternal.RoutePoints.ToList();
                }
                // Set once to the number of points and used as the number in the fallback name
                // given to unnamed points.
                int wayPointIndex = viewpointsToWrite.Count();
                foreach (var viewPoint in viewpointsToWrite)
                {
                    // An explicit name wins; otherwise the watermark text shown in the UI is used
                    // as the point name.
                    viewPoint.RoutePoint.Name = !string.IsNullOrEmpty(viewPoint.Name) ? viewPoint.Name : viewPoint.WaterMarkDisplayText;
                    viewPoint.RoutePoint.Time = viewPoint.Start;
                    // Source is cleared here so that only calculated points added below carry the
                    // "calc" marker.
                    viewPoint.RoutePoint.Source = null;
                    viewPoint.RoutePoint.Warnings = viewPoint.GetWarningsJSON();
                    if (viewPoint.HasPause)
                    {
                        // PauseInMinutes is assigned only for points that have a pause.
                        viewPoint.RoutePoint.PauseInMinutes = viewPoint.PauseViewModel.DurationInMinutes;
                    }
                    viewPoint.RoutePoint.CustomColorHex = viewPoint.CustomColorHex;
                    TryFindMatchingPOI(viewPoint, isAppendPOINameToRoutePointsEnabled);
                    // With shaping export enabled, the point kind is written along with a symbol:
                    // via points get a blue flag, all others the small-city symbol. Otherwise both
                    // flags are set to null rather than false.
                    if (Settings.Default.IsExportShapingPointsEnabled)
                    {
                        viewPoint.RoutePoint.IsShapingPoint = viewPoint.IsShapingPoint;
                        viewPoint.RoutePoint.IsViaPoint = viewPoint.IsViaPoint;
                        viewPoint.RoutePoint.Symbol = viewPoint.RoutePoint.IsViaPoint == true ? "Flag, Blue" : "City (Small)";
                    }
                    else
                    {
                        viewPoint.RoutePoint.IsViaPoint = null;
                        viewPoint.RoutePoint.IsShapingPoint = null;
                    }
                    // The point is appended before the fallback name below is checked.
                    sourceRoute.RoutePoints.Add(viewPoint.RoutePoint);
                    // Reached only when both the view-model name and the watermark text were
                    // empty.
                    if (string.IsNullOrEmpty(viewPoint.RoutePoint.Name))
                    {
                        viewPoint.RoutePoint.Name = $"{Resources.Text_WayPoint} {wayPointIndex}";
                    }

                    // Child points are cleared before being refilled, so repeated exports of the
                    // same route do not accumulate them.
                    if (viewPoint.HasCalculatedRoute)
                    {
                        viewPoint.RoutePoint.RoutePoints.Clear();
                        // AllPoints flattens each segment's calculated points into the route right
                        // after their via point, tagged "calc", rather than nesting them as child
                        // points.
                        if (exportRouteOption == ExportRouteFormatEnum.AllPoints)
                        {
                            foreach (var calculatedPoint in viewPoint.CurrentCalculatedRoute.RoutePoints)
                            {
                                calculatedPoint.Source = "calc";
                                sourceRoute.RoutePoints.Add(calculatedPoint);
                            }
                            continue;
                        }
                        else if (exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRoute || exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
                        {
                            // For the optimized-route formats, the segment's calculated points are
                            // cut to at most 250 via RandomReduce. Each kept point is then looked
                            // up in the pool by location, and any match is attached as a child of
                            // this via point.
                            var calculatedBaseCampViewpointPoints = viewPoint.CurrentCalculatedRoute.RoutePoints.ToList().RandomReduce(250);
                            foreach (var calculatedPoint in calculatedBaseCampViewpointPoints)
                            {
                                var calculatedPointFound = calculatedBaseCampRestPointsOnly.FirstOrDefault(p => p.GetLocation().IsMatch(calculatedPoint.GetLocation()));
                                if (calculatedPointFound != null)
                                {
                                    viewPoint.RoutePoint.RoutePoints.Add(calculatedPointFound);
                                    var index = calculatedBaseCampRestPointsOnly.IndexOf(calculatedPointFound);
                                    if (index >= 0)
                                    {
                                        // Points before the match are dropped and the match itself
                                        // is kept, so later searches start from the current
                                        // position. Example: pool [A,B,C,D], match C at index 2,
                                        // the pool becomes [C,D].
                                        calculatedBaseCampRestPointsOnly.RemoveRange(0, index);
                                    }
                                }
                            }
                        }
                    }
                }
                // The route is written after metadata and POI waypoints; a track may follow,
                // depending on the format.
                writer.WriteRoute(sourceRoute);
                await EmbedTrackIntoRouteExportAsync(exportRouteOption, writer, routeToExportInternal);
                // The writer is disposed explicitly before the using block closes the underlying
                // stream.
                writer.Dispose();
            }
            return filename;
        }

        #endregion

        #region Internal methods

        #region ExportRouteCoreV6Async

        /// <summary>
        /// Unlike ExportRouteCoreAsync, this variant reads format and flags from settings and
        /// signals bad input by throwing instead of returning null. It still reads
        /// IsAutoShapingEnabled from MainViewModel and the shaping-point export flag from
        /// Settings.Default.
        /// </summary>
        internal static async Task<string> ExportRouteCoreV6Async(RouteViewModel routeToExport, string filename, ExportRouteSettings settings)
        {
            //Workaround -> Patch für die Route.
            if (routeToExport == null || routeToExport.RoutePoints == null || !routeToExport.RoutePoints.Any() || routeToExport.RoutePoints.Count() < 2)
            {
                // A route needs at least two points; a single-point route throws here, with the
                // parameter name as the message.
                throw new ArgumentException(nameof(routeToExport));
            }
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException(nameof(filename));
            }
            if (settings == null)
            {
                throw new ArgumentException(nameof(settings));
            }
            //Punktewert ALL_SHAPING_POINTS abgeschaltet?
            DoAutoShaping(routeToExport, settings);
            // Auto shaping above receives settings, so shaping options follow the caller's
            // settings rather than global state.
            RouteViewModel routeToExportInternal = null;
            // When AR is on but the format is not one of the three refine formats,
            // the route is exported as it is, without refining.
            if (settings.IsAREnabled)
            {
                // The individual number overrides the maximum when enabled. This count feeds the
                // ride-app and hub refinements, while the optimized-route refinement keeps the
                // fixed argument 100.
                var arMaxCount = settings.IsARIndividualNumberEnabled ? settings.ARIndividualNumber : settings.ARMaxNumber;
                if (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
                {
                    routeToExportInternal = await RouteHelper.RefineRouteCore(routeToExport, 100);
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
                {
                    routeToExportInternal = await RouteHelper.RefineRouteCore(routeToExport, arMaxCount);
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine)
                {
                    routeToExportInternal = await RouteHelper.RefineRouteCore(routeToExport, arMaxCount);
                }
                else
                {
                    routeToExportInternal = routeToExport;
                }
            }
            else
            {
                // With auto-refine switched off, even the auto-refine formats export the unrefined
                // route.
                routeToExportInternal = routeToExport;
            }
            // Whether to prefix is decided by settings, but the prefixed path still comes from
            // ExportRouteManager.Current.
            if (settings.HasExportFilenamePrefix)
            {
                filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
            }

            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                GpxWriter writer = new GpxWriter(fileStream);
                GpxMetadata metadata = new GpxMetadata();
                metadata.Name = routeToExportInternal.Name;
                metadata.Link = new GpxLink();
                metadata.Link.Text = "www.routeplanner.example";
                metadata.Link.Href = "https://www.routeplanner.example";
                metadata.Copyright = new GpxCopyright();
                metadata.Copyright.Author = "Jordan Sample";
                metadata.Copyright.Year = DateTime.Today.Year;
                writer.WriteMetadata(metadata);

                routeToExportInternal.StartPoint.RoutePoint.DepartureTime = routeToExportInternal.Start;
                // This variant also skips POIs for the ride-app waypoint-list format.
                if (settings.IsEmbedPOIsIntoRouteEnabled && settings.ExportRouteFormat != ExportRouteFormatEnum.BMWConnectedRide &&
                    settings.ExportRouteFormat != ExportRouteFormatEnum.BMWConnectedRideAutoRefine && settings.ExportRouteFormat != ExportRouteFormatEnum.BMWWptList)
                {
                    // POIs come from the SichtbarePoisQuelle delegate; an unset delegate or a null
                    // result both skip POI embedding.
                    var visiblePOIs = SichtbarePoisQuelle?.Invoke();
                    if (visiblePOIs != null)
                    {
                        foreach (var poi in visiblePOIs)
                        {
                            // The symbol is chosen from Category, then Type, then the first
                            // hashtag without "#". Example: Category empty, Type null, HashTags
                            // "#food #view" gives "food". An empty Type string does not trigger
                            // the hashtag fallback, because only null does.
                            var poiCategory = !string.IsNullOrEmpty(poi.Category) ? poi.Category : poi.Type;
                            if (poiCategory == null && !string.IsNullOrEmpty(poi.HashTags))
                            {
                                poiCategory = poi.HashTags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                                          .FirstOrDefault()?.Replace("#", "");
                            }

                            GpxWayPoint gpxWayPoint = new GpxWayPoint()
                            {
                                Name = poi.Name,
                                Address = new GpxAddress() { StreetAddress = poi.Address },
                                Description = poi.Description,
                                Comment = poi.Comment,
                                Latitude = poi.Location.Latitude,
                                Longitude = poi.Location.Longitude,
                                Type = poi.Type,
                                Attachment = poi.Attachment,
                                Symbol = poiCategory
                            };
                            if (!string.IsNullOrEmpty(poi.Category))
                            {
                                // Categories are written only for a non-empty Category, while the
                                // symbol may still have come from Type or a hashtag.
                                gpxWayPoint.Categories.Add(poi.Category);
                            }
                            gpxWayPoint.Links.Add(new GpxLink() { Href = poi.WebSite });
                            writer.WriteWayPoint(gpxWayPoint);
                        }
                    }
                    if (settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine)
                    {
                        // The hub format also writes its vias as waypoints, but only inside this
                        // block, so only when POI embedding is enabled and POIs are not excluded
                        // for the format.
                        EmbedViasAsWaypointsIntoRouteAsync(writer, routeToExportInternal);
                    }
                }
                GpxRoute sourceRoute = new GpxRoute();
                List<GpxRoutePoint> calculatedBaseCampRestPointsOnly = new List<GpxRoutePoint>();
                sourceRoute.Name = routeToExportInternal.Name;
                // Same rule as the first variant: the optimized-route formats get only a name on
                // the route element.
                if (settings.ExportRouteFormat != ExportRouteFormatEnum.BaseCampOptimizedRoute && settings.ExportRouteFormat != ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine)
                {
                    if (!string.IsNullOrEmpty(routeToExportInternal.Description))
                    {
                        sourceRoute.Description = routeToExportInternal.Description;
                    }
                    sourceRoute.DisplayColorHex = routeToExportInternal.GetDisplayColorHex();
                    sourceRoute.VehicleId = routeToExportInternal.VehicleId;
                    sourceRoute.RoutingProfileId = routeToExportInternal.RoutingProfileId;
                    sourceRoute.HashTags = routeToExportInternal.HashTags;
                    sourceRoute.Comment = BaueRoutenKommentar(routeToExportInternal);
                }
                List<EditGpxRoutePointViewModel> viewpointsToWrite = null;
                if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
                {
                    viewpointsToWrite = GetMaxViaPointsOnly(routeToExportInternal.RoutePoints.ToList(), Settings.Default.RoutingPointsMaximum);
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine)
                {
                    // The hub auto-refine format shares the sub-point pool and the shaping-based
                    // point selection with the optimized-route formats.
                    if (settings.IsExportSubPointsEnabled)
                    {
                        if (routeToExportInternal.HasCalculatedPoints)
                        {
                            foreach (var calculatedPoint in routeToExportInternal.CalculatedPoints.ToList())
                            {
                                var pointToWrite = calculatedPoint.Clone();
                                pointToWrite.IsGarminBaseCampStyle = true;
                                calculatedBaseCampRestPointsOnly.Add(pointToWrite);
                            }
                        }
                    }
                    // Auto shaping is read from MainViewModel here, not from settings.
                    if (MainViewModel.IsAutoShapingEnabled)
                    {
                        //Bei Garmin BaseCamp gehen wir immer von der Standard-Token-Route aus. BaseCamp kann maximal 250 Via-Punkte (Ist zum Testzeitpunkt 27.04.2018 so) in einer Route aufloesen.
                        //Reserve von 29 Punkten fuer Start, Ziel und eventuelle Pausen. Wir jagen also die Route in voller Laenge heraus (max. zeitlicher Abstand von 15 Minuten) und muessen anschliessend die Punkte per Zufall
                        //auf knapp 230 Punkte reduzieren.
                        viewpointsToWrite = GetMaxViaPointsAndAllShapingPoints(routeToExportInternal.RoutePoints.ToList(), 29);
                    }
                    else
                    {
                        viewpointsToWrite = routeToExportInternal.RoutePoints.ToList();
                    }

                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.Track)
                {
                    // As in the first variant, a null track conversion still returns the filename.
                    fileStream.Close();
                    var route = await RoutingHelper.ConvertRouteToTrackAsync(routeToExportInternal);
                    if (route != null)
                    {
                        ExportTrackCore(route, filename);
                    }
                    return filename;
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.TrackAutoSplit)
                {
                    // TrackAutoSplit writes the track through the open writer using settings and
                    // returns without writing a route element.
                    EmbedGpxTrackIntoGpxFile(writer, routeToExportInternal, settings);
                    writer.Dispose();
                    return filename;
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.WayPointList)
                {
                    fileStream.Close();
                    // The waypoint list replaces the GPX content at the same path.
                    ExportWaypointListCore(routeToExportInternal, filename);
                    return filename;
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.TomTomPlan)
                {
                    fileStream.Close();
                    // The plan exporter is not given filename; the filename is returned anyway.
                    TomTomHelper.ExportRouteToTomTomPlan(routeToExportInternal);
                    return filename;
                }
                else if (settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRide || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWWptList)
                {
                    // All three ride-app formats, the waypoint-list one included, go through the
                    // same writer with the caller's settings.
                    ExportRouteToBMWConnectedRideApp(writer, routeToExportInternal, settings);
                    return filename;
                }
                else
                {
                    // Any other format writes every route point in order.
                    viewpointsToWrite = routeToExportInternal.RoutePoints.ToList();
                }
                // As in the first variant, this count is the number used in fallback names for
                // unnamed points.
                int wayPointIndex = viewpointsToWrite.Count();
                foreach (var viewPoint in viewpointsToWrite)
                {
                    viewPoint.RoutePoint.Name = !string.IsNullOrEmpty(viewPoint.Name) ? viewPoint.Name : viewPoint.WaterMarkDisplayText;
                    viewPoint.RoutePoint.Time = viewPoint.Start;
                    viewPoint.RoutePoint.Source = null;
                    viewPoint.RoutePoint.Warnings = viewPoint.GetWarningsJSON();
                    if (viewPoint.HasPause)
                    {
                        viewPoint.RoutePoint.PauseInMinutes = viewPoint.PauseViewModel.DurationInMinutes;
                    }
                    viewPoint.RoutePoint.CustomColorHex = viewPoint.CustomColorHex;
                    // Whether POI names are appended to matching route points comes from settings
                    // in this variant.
                    TryFindMatchingPOI(viewPoint, settings.IsAppendPOINameToRoutePointsEnabled);
                    // The shaping-point export switch is read from Settings.Default, not from the
                    // settings argument.
                    if (Settings.Default.IsExportShapingPointsEnabled)
                    {
                        viewPoint.RoutePoint.IsShapingPoint = viewPoint.IsShapingPoint;
                        viewPoint.RoutePoint.IsViaPoint = viewPoint.IsViaPoint;
                        viewPoint.RoutePoint.Symbol = viewPoint.RoutePoint.IsViaPoint == true ? "Flag, Blue" : "City (Small)";
                    }
                    else
                    {
                        viewPoint.RoutePoint.IsViaPoint = null;
                        viewPoint.RoutePoint.IsShapingPoint = null;
                    }
                    sourceRoute.RoutePoints.Add(viewPoint.RoutePoint);
                    if (string.IsNullOrEmpty(viewPoint.RoutePoint.Name))
                    {
                        viewPoint.RoutePoint.Name = $"{Resources.Text_WayPoint} {wayPointIndex}";
                    }

                    // Child points are rebuilt on every export; the hub format also gets reduced,
                    // pool-matched child points below.
                    if (viewPoint.HasCalculatedRoute)
                    {
                        viewPoint.RoutePoint.RoutePoints.Clear();
                        if (settings.ExportRouteFormat == ExportRouteFormatEnum.AllPoints)
                        {
                            foreach (var calculatedPoint in viewPoint.CurrentCalculatedRoute.RoutePoints)
                            {
                                calculatedPoint.Source = "calc";
                                sourceRoute.RoutePoints.Add(calculatedPoint);
                            }
                            continue;
                        }
                        else if (settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.DMDHubAutoRefine)
                        {
                            // At most 250 calculated points per segment are considered before
                            // location matching against the pool.
                            var calculatedBaseCampViewpointPoints = viewPoint.CurrentCalculatedRoute.RoutePoints.ToList().RandomReduce(250);
                            foreach (var calculatedPoint in calculatedBaseCampViewpointPoints)
                            {
                                var calculatedPointFound = calculatedBaseCampRestPointsOnly.FirstOrDefault(p => p.GetLocation().IsMatch(calculatedPoint.GetLocation()));
                                if (calculatedPointFound != null)
                                {
                                    viewPoint.RoutePoint.RoutePoints.Add(calculatedPointFound);
                                    var index = calculatedBaseCampRestPointsOnly.IndexOf(calculatedPointFound);
                                    if (index >= 0)
                                    {
                                        // Trimming to the match keeps pool lookups moving forward
                                        // along the route.
                                        calculatedBaseCampRestPointsOnly.RemoveRange(0, index);
                                    }
                                }
                            }
                        }
                    }
                }
                writer.WriteRoute(sourceRoute);
                // Track embedding is decided by the format held in settings.
                await EmbedTrackIntoRouteExportAsync(settings.ExportRouteFormat, writer, routeToExportInternal);
                writer.Dispose();
            }
            // Returns the possibly prefixed path that was opened above.
            return filename;
        }

        #endregion

        #endregion
    }
}
