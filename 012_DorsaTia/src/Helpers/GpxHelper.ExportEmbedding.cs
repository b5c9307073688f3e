/*
 * Writes routes out as GPX or JSON files, and writes a single position onto a connected media
 * device. ExportRouteAsTrackAsync checks a route, converts it to a track and writes that as a
 * file. The obsolete JSON path writes GPX to a temp file, then reads its waypoints, routes and
 * tracks back into one indented JSON document. The embed helpers add elements to a GpxWriter the
 * caller has already opened: a converted track, via points as waypoints, or a full waypoint, route
 * and track set. TryFindMatchingPOI tags route point names with a nearby POI taken from the
 * database or from MainViewModel.Current.POIs. Several methods catch every exception and only
 * trace it, so a caller sees a failure only as a missing or partial file.
 */
using DorsaTia.Core.Gpx;
using MediaDevices;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        #region Exports

        /// <summary>
        /// Checks the route, filename and settings, applies the optional filename prefix, and then
        /// writes the route as a track. It returns the path that was actually used, which can
        /// differ from the argument once the prefix is applied.
        /// </summary>
        internal static async Task<string> ExportRouteAsTrackAsync(RouteViewModel routeToExport, string filename, ExportRouteSettings settings)
        {
            // The null-conditional Any() covers a null RoutePoints collection, and the Count()
            // check needs at least two points. A route with only a start point is rejected here.
            if (routeToExport == null || routeToExport.RoutePoints?.Any() != true || routeToExport.RoutePoints.Count() < 2)
            {
                throw new ArgumentException(nameof(routeToExport));
            }

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException(nameof(filename));
            }

            if (settings is null)
            {
                throw new ArgumentException(nameof(settings));
            }

            var routeViewModel = routeToExport;

            if (settings.HasExportFilenamePrefix)
            {
                // The prefixed path replaces the argument, so both the written file and the
                // returned value use it. Callers should keep the return value instead of the name
                // they passed in.
                filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
            }

            // Only these two ExportRouteFormat values are handled by this method. Any other format
            // skips this block and reaches the NotSupportedException below.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.Track || settings.ExportRouteFormat == ExportRouteFormatEnum.BoschFlow)
            {
                // Export a route as a track

                var routeTrackViewModel = await RoutingHelper.ConvertRouteToTrackAsync(routeViewModel);
                // When the conversion yields null, nothing is written, but the filename is still
                // returned.
                if (routeTrackViewModel != null)
                {
                    ExportTrackCore(routeTrackViewModel, filename);
                }

                return filename;
            }

            throw new NotSupportedException("Invalid export settings detected. Ensure ExportRouteFormat == ExportRouteFormatEnum.Track");
        }

        #region JSON export

        /// <summary>
        /// This code is deprecated. Export a route to JSON format.
        /// </summary>
        /// <param name="routeViewModel"></param>
        /// <param name="filename"></param>
        /// <param name="isEmbedPOIsIntoRouteEnabled"></param>
        /// <param name="isAppendPOINameToRoutePointsEnabled"></param>
        /// <param name="isExportSubPointsEnabled"></param>
        /// <returns></returns>
        [Obsolete]
        internal static async Task<string> ExportRouteJSONCoreAsync(RouteViewModel routeViewModel, string filename, bool isEmbedPOIsIntoRouteEnabled, bool isAppendPOINameToRoutePointsEnabled, bool isExportSubPointsEnabled = true)
        {
            // Any exception in the steps below is traced and swallowed, and the filename is
            // returned as if the export had succeeded.
            try
            {
                if (ExportRouteManager.Current.HasExportFilenamePrefix)
                {
                    filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
                }

                // The old target is removed first. If the temp GPX turns out to have no data, no
                // file is left at the returned path.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                // Path.GetTempFileName creates an empty file with a unique name. The GPX writer
                // fills it and the three readers below parse it back.
                var tempFilename = Path.GetTempFileName();

                await ExportRouteCoreAsync(routeViewModel, tempFilename, isEmbedPOIsIntoRouteEnabled, isAppendPOINameToRoutePointsEnabled, ExportRouteFormatEnum.JSON, isExportSubPointsEnabled);

                if (File.Exists(tempFilename))
                {
                    // Waypoints, routes and tracks are each read from the same temp file. The JSON
                    // therefore mirrors whatever ExportRouteCoreAsync wrote for the JSON format,
                    // including any embedded track.
                    var jsonExport = new GpxToJsonExport
                    {
                        WayPoints = ReadGpxWayPointsFromGpxFile(tempFilename),
                        Routes = ReadGpxRoutesFromGpxFile(tempFilename),
                        Tracks = ReadGpxTracksFromGpxFile(tempFilename)
                    };

                    // The JSON is written only when HasData reports content. An empty export
                    // leaves no output file.
                    if (jsonExport != null && jsonExport.HasData)
                    {
                        File.WriteAllText(filename, JsonConvert.SerializeObject(jsonExport, Formatting.Indented));
                    }

                    // The temp file is deleted only on this success path. An exception thrown
                    // above jumps to the catch and leaves it in place.
                    File.Delete(tempFilename);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ExportRouteJSONCore failed: {ex}", "Error");
            }

            return filename;
        }

        #endregion

        #region Embed

        /// <summary>
        ///  Try to add POI Name to route point name
        /// </summary>
        /// <remarks>
        /// If useful it is added to the current route point name instead of changing it.
        /// </remarks>
        /// <param name="point"></param>
        public static void TryFindMatchingPOI(EditGpxRoutePointViewModel point, bool isAppendPOINameToRoutePointsEnabled)
        {
            // When the flag is off, the point is left unchanged.
            if (isAppendPOINameToRoutePointsEnabled)
            {
                // Check if a POI exists

                var poiVM = default(PoiViewModel);
                // A stored POI GUID takes priority. The database is queried by GUID, and the
                // spatial search runs only if that lookup finds nothing.
                if (point.HasPOIGuid)
                {
                    var poiEF = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == point.POIGuid);
                    if (poiEF != null)
                    {
                        poiVM = new PoiViewModel(poiEF);
                    }
                }
                if (poiVM is null)
                {
                    // This margin is passed to GetLocationRect to build the search rectangle
                    // around the point. Any POI whose own rectangle intersects it counts as a
                    // candidate.
                    double near = 0.0003139224611520954;
                    var pointLocationRect = point.Location.GetLocationRect(near);

                    if (MainViewModel.Current.POIs.Any(p => p.Location.GetLocationRect().Intersects(pointLocationRect)))
                    {
                        // Of all intersecting candidates, the one nearest to the point wins,
                        // measured by GetClosestPOI.
                        var pois = MainViewModel.Current.POIs.Where(p => p.Location.GetLocationRect().Intersects(pointLocationRect)).ToList();
                        if (pois.Any())
                        {
                            // Found the closest POI
                            poiVM = GetClosestPOI(pois, point.Location);
                        }
                    }
                }

                // check to see if there's POI sharing a similar location
                if (poiVM != null && !string.IsNullOrEmpty(poiVM.Name))
                {
                    // Naming rules, using a POI called Harbour as the example. An empty name
                    // becomes "Harbour (POI)". "Old Harbour" already contains the POI name, so it
                    // becomes "Old Harbour (POI)". "Lunch" becomes "Lunch (POI:Harbour)".
                    if (string.IsNullOrEmpty(point.RoutePoint.Name))
                    {
                        point.RoutePoint.Name = poiVM.Name + " (POI)";
                    }
                    else if (point.RoutePoint.Name.Contains(poiVM.Name) && !point.RoutePoint.Name.Contains(" (POI"))
                    {
                        point.RoutePoint.Name = point.RoutePoint.Name + " (POI)";
                    }
                    else if (!point.RoutePoint.Name.Contains(" (POI")) // check if POI infos already exists
                    {
                        point.RoutePoint.Name = point.RoutePoint.Name + " (POI:" + poiVM.Name + ")";
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty list. Otherwise it returns the POI with the smallest
        /// DistanceFrom. OrderBy is stable, so among equal distances the first one in the list is
        /// returned.
        /// </summary>
        public static PoiViewModel GetClosestPOI(List<PoiViewModel> pois, Location location)
        {
            if (pois != null && pois.Any())
            {
                return pois.OrderBy(p => p.Location.DistanceFrom(location)).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Adds the route's calculated path as a trk element to an already open writer. The writer
        /// is left open for the caller to finish.
        /// </summary>
        private static async Task EmbedTrackIntoRouteExportAsync(ExportRouteFormatEnum? exportRouteOption, GpxWriter writer, RouteViewModel routeViewModel)
        {
            try
            {
                // Without calculated points there is no path to convert, so nothing is written.
                if (!routeViewModel.HasCalculatedPoints)
                {
                    // Nothing to embed
                    return;
                }

                // This is gated by the global Settings.Default flag, not by an ExportRouteSettings
                // instance.
                if (Settings.Default.IsEmbedTrackIntoRouteEnabled)
                {
                    // Only these six route formats get the embedded track. Any other format, or a
                    // null option, writes nothing here.
                    if (exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRoute ||
                        exportRouteOption == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine ||
                        exportRouteOption == ExportRouteFormatEnum.DMDHubAutoRefine ||
                        exportRouteOption == ExportRouteFormatEnum.MaxViaPoints ||
                        exportRouteOption == ExportRouteFormatEnum.ViaPoints ||
                        exportRouteOption == ExportRouteFormatEnum.JSON)
                    {
                        var routeTrackViewModel = await RoutingHelper.ConvertRouteToTrackAsync(routeViewModel);
                        // The converted track takes the route's name and hashtags, so the trk
                        // element carries the same name as the route.
                        routeTrackViewModel.Track.Name = routeViewModel.Name;
                        routeTrackViewModel.Track.HashTags = routeViewModel.HashTags;

                        // Create our <trk>
                        writer.WriteTrack(routeTrackViewModel.Track);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.EmbedTrackIntoRouteExport failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Writes one wpt for each route point flagged as a via point. They get a fixed symbol and
        /// the type "via", and the description uses the point's Number. The writer is not disposed
        /// here.
        /// </summary>
        private static void EmbedViasAsWaypointsIntoRouteAsync(GpxWriter writer, RouteViewModel routeViewModel)
        {
            try
            {
                // Via waypoints are written only for routes that have calculated points, even
                // though the via points come from RoutePoints.
                if (!routeViewModel.HasCalculatedPoints)
                {
                    // Nothing to embed
                    return;
                }

                var viaPoints = routeViewModel.RoutePoints.Where(p => p.IsViaPoint == true);
                foreach (var viaPoint in viaPoints)
                {
                    var wayPoint = new GpxWayPoint
                    {
                        Name = $"Via: {viaPoint.Name}",
                        Latitude = viaPoint.Latitude,
                        Longitude = viaPoint.Longitude,
                        Time = viaPoint.Start,
                        Symbol = "Blue Flag",
                        Type = "via",
                        Description = $"Via point {viaPoint.Number}"
                    };

                    writer.WriteWayPoint(wayPoint);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.EmbedViasAsWaypointsIntoRoute failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Writes a one-waypoint GPX file to the cache folder and then copies it into the
        /// configured GPX folder on the device. It returns quietly if the device is disconnected or
        /// no device folder is configured.
        /// </summary>
        private static void ExportPositionToGarminDevice(Location location, MediaDevice device)
        {
            try
            {
                if (!device.IsConnected)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(Settings.Default.SupportedDeviceGPXFolder))
                {
                    var gpxFilename = System.IO.Path.Combine(CachedFileHelper.GetCachePath(), PositionGpxFilename);
                    // Write gpx file
                    using (var stream = new FileStream(gpxFilename, FileMode.Create))
                    {
                        // The using block closes the file stream before the file is read back
                        // below. This ensures ReadAllBytes sees the complete GPX.
                        var writer = new GpxWriter(stream);

                        var wayPoint = new GpxWayPoint
                        {
                            Latitude = location.Latitude,
                            Longitude = location.Longitude
                        };
                        writer.WriteWayPoint(wayPoint);
                        writer.Dispose();
                    }

                    // Save gpx file onto device
                    var dir = device.GetDirectoryInfo(Settings.Default.SupportedDeviceGPXFolder);
                    if (dir != null)
                    {
                        var destGpxFilename = Path.Combine(dir.FullName, PositionGpxFilename);
                        // Any existing file with the same name on the device is deleted before the
                        // upload, so the position file is replaced rather than added alongside.
                        if (device.FileExists(destGpxFilename))
                        {
                            device.DeleteFile(destGpxFilename);
                        }

                        device.UploadFile(new MemoryStream(File.ReadAllBytes(gpxFilename)), destGpxFilename);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ExportPositionToGarminDevice failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Writes every route point as a wpt element. For two formats it then builds an rte element
        /// with nested calculated sub-points. Finally it optionally adds the track and disposes the
        /// writer it was given, so the caller must not write to that writer afterwards.
        /// </summary>
        private static void ExportRouteToBMWConnectedRideApp(GpxWriter writer, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            var gpxRoute = new GpxRoute
            {
                Name = routeViewModel.Name,
                Description = routeViewModel.Description
            };

            var routePoints = routeViewModel.RoutePoints.ToList();
            // startPoints holds the total point count, not a running index. With five route
            // points, every unnamed point gets the same fallback, for example "Waypoint 5" if
            // Text_WayPoint reads "Waypoint".
            var startPoints = routePoints.Count; // for additional points

            foreach (var point in routePoints)
            {
                // Import start and via points for BMW
                var wayPoint = new GpxWayPoint
                {
                    Name = !string.IsNullOrEmpty(point.Name) ? point.Name : point.WaterMarkDisplayText,
                    Time = point.Start,
                    Latitude = point.Latitude,
                    Longitude = point.Longitude
                };
                // The fallback name goes onto the view model's RoutePoint, not onto the waypoint
                // built above.
                if (string.IsNullOrEmpty(wayPoint.Name))
                {
                    point.RoutePoint.Name = $"{Resources.Text_WayPoint} {startPoints}";
                }

                // The branches are checked in order and the first match wins. A point that is both
                // first and last is marked as the start. A point with none of these flags keeps no
                // symbol, type or description.
                if (point.IsFirst == true)
                {
                    wayPoint.Symbol = "Flag, Green";
                    wayPoint.Type = "start";
                    wayPoint.Description = "Start of route";
                }
                else if (point.IsLast == true && point.IsFirst != true)
                {
                    wayPoint.Symbol = "Flag, Red";
                    wayPoint.Type = "destination";
                    wayPoint.Description = "Arrive at destination";
                }
                else if (point.IsViaPoint == true)
                {
                    wayPoint.Symbol = "Waypoint";
                    wayPoint.Type = "via";
                    wayPoint.Description = $"Waypoint {point.Number}";
                }
                else if (point.IsShapingPoint == true)
                {
                    wayPoint.Symbol = "Waypoint";
                    wayPoint.Type = "shaping";
                    wayPoint.Description = $"Waypoint {point.Number}";
                }

                writer.WriteWayPoint(wayPoint);
            }

            // The rte element is built only for these two formats. Every other format gets just
            // the waypoints and the optional track.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRide ||
                 settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine)
            {
                foreach (var point in routePoints)
                {
                    var gpxRoutePoint = new GpxRoutePoint
                    {
                        Name = !string.IsNullOrEmpty(point.Name) ? point.Name : point.WaterMarkDisplayText,
                        Latitude = point.Latitude,
                        Longitude = point.Longitude
                    };
                    if (string.IsNullOrEmpty(gpxRoutePoint.Name))
                    {
                        point.RoutePoint.Name = $"{Resources.Text_WayPoint} {startPoints}";
                    }

                    if (settings.IsAppendPOINameToRoutePointsEnabled)
                    {
                        // This margin sets the search rectangle for POI matching in this method.
                        // Here the first intersecting POI is taken, not the closest one.
                        var pointLocationRect = point.Location.GetLocationRect(0.011632);
                        if (MainViewModel.Current.POIs.Any(p => p.Location.GetLocationRect().Intersects(pointLocationRect)))
                        {
                            // Try with poi found
                            var poi = MainViewModel.Current.POIs.First(p => p.Location.GetLocationRect().Intersects(pointLocationRect));
                            // gpxRoutePoint.Name was copied above, so it is refreshed from the
                            // view model once the POI info has been applied.
                            if (string.IsNullOrEmpty(point.Name))
                            {
                                point.Name = "POI:" + poi.Name;
                            }
                            else if (point.Name.Contains(poi.Name) && !point.Name.Contains(" (POI"))
                            {
                                point.Name = point.Name + " (POI)";
                            }
                            else if (!point.Name.Contains(" (POI:" + poi.Name + ")")) // check if POI infos already exists
                            {
                                point.Name = point.Name + " (POI:" + poi.Name + ")";
                            }
                            gpxRoutePoint.Name = point.Name;
                        }
                    }

                    if (point.IsFirst == true)
                    {
                        // Start
                        gpxRoutePoint.Symbol = "Flag, Green";
                        gpxRoutePoint.Type = "start";
                        gpxRoutePoint.Description = "Start of route";
                    }
                    else if (point.IsLast == true && point.IsFirst != true)
                    {
                        // Destination
                        gpxRoutePoint.Symbol = "Flag, Red";
                        gpxRoutePoint.Type = "destination";
                        gpxRoutePoint.Description = "Arrive at destination";
                    }
                    else if (point.IsViaPoint == true)
                    {
                        // Via
                        gpxRoutePoint.Symbol = "Waypoint";
                        gpxRoutePoint.Type = "via";
                        gpxRoutePoint.Description = $"Waypoint {point.Number}";
                    }
                    else if (point.IsShapingPoint == true)
                    {
                        // Shaping
                        gpxRoutePoint.Symbol = "Waypoint";
                        gpxRoutePoint.Type = "shaping";
                        gpxRoutePoint.Description = $"Waypoint {point.Number}";
                    }

                    // Each calculated sub-point is nested under its parent route point, with only
                    // latitude and longitude.
                    if (point.HasCalculatedRoute)
                    {
                        // Export the sub points too
                        foreach (var subPoint in point.CurrentCalculatedRoute.RoutePoints.ToList())
                        {
                            gpxRoutePoint.RoutePoints.Add(new GpxRoutePoint
                            {
                                Latitude = subPoint.Latitude,
                                Longitude = subPoint.Longitude
                            });
                        }
                    }

                    // Add waypoint to route
                    gpxRoute.RoutePoints.Add(gpxRoutePoint);
                }

                if (settings.ExportRouteFormat != ExportRouteFormatEnum.BMWWptList)
                {
                    writer.WriteRoute(gpxRoute);
                }
            }

            // The track is added after the wpt and rte elements. This matches the GPX 1.1 schema
            // order of waypoints, then routes, then tracks.
            EmbedGpxTrackIntoGpxFile(writer, routeViewModel, settings);

            writer.Dispose();
        }

        /// <summary>
        /// Writes the route's track into the open writer, either as several pieces or as one track,
        /// depending on the settings. Errors are traced and leave any elements already written in
        /// place.
        /// </summary>
        private static void EmbedGpxTrackIntoGpxFile(GpxWriter writer, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (settings.IsEmbedTrackIntoRouteEnabled)
                {
                    // When auto-splitting applies, ConvertRouteToTrackList returns the route as a
                    // list of tracks, split by the max-points setting.
                    if (settings.IsTrackAutoSplitValid(routeViewModel))
                    {
                        // Export the track as a list of tracks split base on the max points settings value
                        var gpxTracks = RoutingHelper.ConvertRouteToTrackList(routeViewModel, settings);
                        if (!gpxTracks.IsNullOrEmpty())
                        {
                            foreach (var t in gpxTracks)
                            {
                                // Each split piece has a point range starting at index 0 and with
                                // count 2 removed before it is written.
                                t.RemoveTrackPointRange(0, 2);
                                writer.WriteTrack(t);
                            }
                        }
                    }
                    else
                    {
                        // Export the track as is
                        var gpxTrack = RoutingHelper.ConvertRouteToGpxTrackAsync(routeViewModel);
                        gpxTrack.Name = routeViewModel.Name;
                        gpxTrack.HashTags = routeViewModel.HashTags;
                        writer.WriteTrack(gpxTrack);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.EmbedGpxTrackIntoGpxFile failed: {ex}", "Error");
            }
        }


        #endregion

        #endregion

        /// <summary>
        /// Writes only the route's own points as GPX waypoints, after a metadata block. No route or
        /// track element is written. FileMode.Create overwrites an existing file, and errors are
        /// traced rather than thrown.
        /// </summary>
        internal static void ExportWaypointListCore(RouteViewModel routeViewModel, string filename)
        {
            try
            {
                if (ExportRouteManager.Current.HasExportFilenamePrefix)
                {
                    // The prefix is applied inside this method, so callers should pass the plain
                    // filename.
                    filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
                }

                //Export waypoint file
                using (var stream = new FileStream(filename, FileMode.Create))
                {
                    var writer = new GpxWriter(stream);

                    var metaData = new GpxMetadata();
                    metaData.Name = routeViewModel.Name;
                    metaData.Link = new GpxLink();
                    metaData.Link.Text = "www.routeplanner.example";
                    metaData.Link.Href = "https://www.routeplanner.example";
                    metaData.Copyright = new GpxCopyright();
                    metaData.Copyright.Author = "Alex Sample";
                    metaData.Copyright.Year = DateTime.Today.Year;

                    // Metadata is written before any waypoint, as GPX requires metadata to come
                    // first.
                    writer.WriteMetadata(metaData);

                    foreach (var p in routeViewModel.RoutePoints)
                    {
                        // Each waypoint carries the point's elevation, speed and both speed
                        // limits, plus the description and comment taken from the underlying
                        // RoutePoint.
                        var wayPoint = new GpxWayPoint
                        {
                            Name = p.Name,
                            Latitude = p.Latitude,
                            Longitude = p.Longitude,
                            Elevation = p.Elevation,
                            Speed = p.Speed,
                            SpeedLimit = (int?)p.SpeedLimit,
                            TruckSpeedLimit = (int?)p.TruckSpeedLimit,
                            Description = p.RoutePoint.Description,
                            Comment = p.RoutePoint.Comment
                        };

                        writer.WriteWayPoint(wayPoint);
                    }

                    // The writer is disposed before the using block closes the stream, so its
                    // output is complete when the file is closed.
                    writer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxHelper.ExportWaypointListCore failed: {ex}", "Error");
            }
        }
    }
}
