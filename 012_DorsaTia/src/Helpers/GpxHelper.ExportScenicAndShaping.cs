/*
 * Writes routes and point-of-interest collections to GPX files, and sets via or shaping flags on
 * route points before export. The export for the external navigation app first hydrates the route
 * and then works on a clone. It writes metadata, waypoints, two routes and a track into one file,
 * and it deletes a file it created itself if any step throws. The file and cache export copies
 * view-model state onto each point's underlying GPX route point, appends calculated-route points
 * after their owner, writes one route and clears the dirty flag. The POI export writes one
 * waypoint per POI, copies sound and JPEG side files next to the output, and can write a bitmap
 * when every POI shares one category.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using DorsaTia.Core.Gpx;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        #region Exporting
        /// <summary>
        /// Returns the path actually written, or null when hydration fails or any exception is
        /// caught. When the export manager has a filename prefix configured, the returned path
        /// carries that prefix, so callers should use the return value rather than filename.
        /// </summary>
        internal static async Task<string> ExportRouteToScenicAppAsync(RouteViewModel routeViewModel, string filename, ExportRouteSettings settings)
        {
            // Declared outside the try so that the catch block can find and remove a partly
            // written file.
            string  zielPfad = null;
            // Records whether the target existed before this call. The catch block deletes the
            // file only when this call created it, so a file that existed before is left in place
            // on failure.
            bool    gabEsDieDateiSchon = false;

            try
            {
                // Stops before any file is opened when the route is null or EnsureHydrated reports
                // false, so no empty output file is created. The failure is traced and reported to
                // the main view model by route name.
                if (routeViewModel == null || !routeViewModel.EnsureHydrated())
                {
                    System.Diagnostics.Trace.WriteLine("GpxHelper.ExportRouteToScenicAppAsync: '" + routeViewModel?.Name + "' wurde NICHT geschrieben - "
                                                     + "die Quelldatei liess sich nicht nachladen: " + routeViewModel?.GpxSourceFilePath, "Error");
                    MainViewModel.Current?.ReportFailedHydration(routeViewModel?.Name);
                    return null;
                }

                // All three point loops below read from, and the second loop renames, the points
                // of routeClone rather than those of routeViewModel.
                RouteViewModel routeClone = routeViewModel.Clone();
                // With a prefix configured, the manager builds the real path from filename;
                // otherwise filename is used exactly as given.
                zielPfad = (ExportRouteManager.Current.HasExportFilenamePrefix) ? ExportRouteManager.Current.GetPathnameWithPrefix(filename) 
                                                                                     : filename;
                // Checked before the stream is opened, because FileMode.Create creates the file
                // and the check would then always report true.
                gabEsDieDateiSchon = File.Exists(zielPfad);

                // FileMode.Create truncates an existing file or creates a new one, so the output
                // always starts empty.
                using (FileStream fileStream = new FileStream(zielPfad, FileMode.Create))
                {
                    GpxWriter writer = new GpxWriter(fileStream);

                    // Add tag for recognizing the origin of the GPX file
                    GpxMetadata scenicMetaData = new GpxMetadata();
                    scenicMetaData.Link = new GpxLink();
                    scenicMetaData.Link.Text = "https://scenic.app";
                    scenicMetaData.Link.Href = "https://scenic.app";
                    scenicMetaData.Copyright = new GpxCopyright();
                    scenicMetaData.Copyright.Author = "Scenic Motorcycle Navigation App";
                    writer.WriteMetadata(scenicMetaData);

                    // Holds the label of the waypoint being built and is reassigned on every
                    // iteration.
                    string startPointName = null;
                    // Waypoints are written for points that are edges or are not marked as shaping
                    // points, and a null IsShapingPoint counts as not shaping. Example: a shaping
                    // point with IsEdge false is skipped, while a shaping point with IsEdge true
                    // is still written.
                    foreach (EditGpxRoutePointViewModel routePoint in routeClone.RoutePoints.Where(p => (p.IsEdge ?? false) || !(p.IsShapingPoint ?? false)))
                    {
                        // The first and last points get fixed labels in place of their own names,
                        // and the labels of all other points are copied unchanged.
                        if (routePoint.IsFirst ?? false)
                            startPointName = "Route Start";
                        else if (routePoint.IsLast ?? false)
                            startPointName = "Route End";
                        else
                            startPointName = routePoint.Name;

                        // The description comes from the underlying RoutePoint, while the
                        // coordinates come from the view model.
                        GpxWayPoint point = new GpxWayPoint
                        {
                            Name = startPointName,
                            Description = routePoint.RoutePoint.Description,
                            Latitude = routePoint.Latitude, 
                            Longitude = routePoint.Longitude,
                            Source = "https://scenic.app"

                        };
                        // Each waypoint gets its own link object that carries the same origin text
                        // as the file metadata.
                        GpxLink link = new GpxLink();
                        link.Href = "https://scenic.app";
                        link.Text = "https://scenic.app";
                        point.Links.Add(link);
                        writer.WriteWayPoint(point);
                    }

                    // iStopLabel counts via points only, and iLabel counts every intermediate
                    // point. Both start at 1, and neither advances for the first or last point.
                    int iStopLabel = 1;
                    int iLabel = 1;
                    GpxRoute routePoints = new GpxRoute();
                    routePoints.Name = routeViewModel.Name;
                    routePoints.Description = "Scenic Motorcycle Navigation App";
                    foreach (EditGpxRoutePointViewModel routePoint in routeClone.RoutePoints)
                    {
                        // The names are rewritten on the clone's points here, and the third loop
                        // reuses these rewritten names for via parts.
                        if (routePoint.IsFirst ?? false)
                            routePoint.Name = "Route Start - Route Start";
                        else if (routePoint.IsLast ?? false)
                            routePoint.Name = "Route End - Route End";
                        else
                        {
                            // Example: the intermediate points A (via), B (not via) and C (via)
                            // become "A - Stop 1 (Via 1)", "Via 2" and "C - Stop 2 (Via 3)".
                            if (routePoint.IsViaPoint ?? false)
                                routePoint.Name = $"{routePoint.Name} - Stop {iStopLabel++} (Via {iLabel})";
                            else 
                                routePoint.Name = $"Via {iLabel}";

                            // Incremented after the name is built, so a via point shows the same
                            // number that its position in the sequence has.
                            iLabel++;
                        }

                        // Only the name and coordinates go into this plain route, and every point
                        // of the clone appears in order, shaping points included.
                        routePoints.RoutePoints.Add(new GpxRoutePoint { Name = routePoint.Name, 
                                                                        Latitude = routePoint.Latitude, 
                                                                        Longitude = routePoint.Longitude });
                    }
                    writer.WriteRoute(routePoints);

                    // Write via points as route part
                    GpxRoute viaPointsAsRoutes = new GpxRoute();
                    // This second route nests its points. Each start, via and end point becomes a
                    // top-level entry, and the shaping points that follow are appended as children
                    // of the most recent entry.
                    viaPointsAsRoutes.Name = routePoints.Name + " (Vias as path - Garmin Extension)";
                    viaPointsAsRoutes.Description = "Scenic Motorcycle Navigation App";
                    // Holds the most recent start or via part so that the following non-via points
                    // attach to it. It starts as null.
                    GpxRoutePoint gpxRoutePart = null;
                    // Iterates a ToList snapshot of the clone's points.
                    foreach (EditGpxRoutePointViewModel routePoint in routeClone.RoutePoints.ToList())
                    {
                        if (routePoint.IsFirst ?? false)
                        {
                            // The start part lists its own position as its first child, so its
                            // path segment begins at the start coordinate.
                            gpxRoutePart = new GpxRoutePoint { Name = "Route Start - Route Start",
                                                               Latitude = routePoint.Latitude,
                                                               Longitude = routePoint.Longitude };
                            gpxRoutePart.RoutePoints.Add(new GpxRoutePoint { Latitude = routePoint.Latitude, Longitude = routePoint.Longitude });
                            viaPointsAsRoutes.RoutePoints.Add(gpxRoutePart); 
                        } 
                        else if (routePoint.IsLast ?? false)
                        {
                            // The end part gets no child entry of its own.
                            gpxRoutePart = new GpxRoutePoint {  Name = $"Route End - Route End",
                                                                Latitude = routePoint.Latitude,
                                                                Longitude = routePoint.Longitude };
                            viaPointsAsRoutes.RoutePoints.Add(gpxRoutePart);
                        }
                        else if (routePoint.IsViaPoint ?? false)
                        {
                            // Via parts use the name rewritten in the previous loop, for example
                            // "A - Stop 1 (Via 1)", and they start their child list with their own
                            // position.
                            gpxRoutePart = new GpxRoutePoint { Name = routePoint.Name,
                                                               Latitude = routePoint.Latitude,
                                                               Longitude = routePoint.Longitude };
                            gpxRoutePart.RoutePoints.Add(new GpxRoutePoint { Latitude = routePoint.Latitude, Longitude = routePoint.Longitude });
                            viaPointsAsRoutes.RoutePoints.Add(gpxRoutePart);
                        }
                        else
                        {
                            //always include shaping point into route by name
                            gpxRoutePart.RoutePoints.Add(new GpxRoutePoint { Latitude = routePoint.Latitude, Longitude = routePoint.Longitude });
                        }
                    }
                    writer.WriteRoute(viaPointsAsRoutes);


                    // Save track from route, replace cut off parts through tracks relculated by route
                    TrackViewModel currentTrack = await RoutingHelper.ConvertRouteToTrackAsync(routeClone);
                    // The suffix keeps the track's name distinct from the two route names in the
                    // same file.
                    currentTrack.Track.Name = $"{routeClone.Name} (Track)";
                    currentTrack.Track.Description = "Scenic Motorcycle Navigation App";
                    currentTrack.RemoveGpxExtensions();
                    writer.WriteTrack(currentTrack.Track);

                    // The writer is disposed inside the using block, before the stream itself is
                    // disposed.
                    writer.Dispose();
                }

                return zielPfad;
            }
            catch (Exception ex)
            {
                // Any exception from hydration, file access, writing or routing lands here, and
                // the method then returns null.
                System.Diagnostics.Trace.WriteLine($"GpxHelper.ExportRouteToScenicAppAsync failed: {ex}", "Error");

                // Deletes the output only when a path was resolved, the file did not exist before
                // and it exists now.
                if (zielPfad != null && !gabEsDieDateiSchon && File.Exists(zielPfad))
                {
                    try
                    {
                        // A nested try means that a failed delete is only traced and the method
                        // still returns null.
                        File.Delete(zielPfad);
                    }
                    catch (Exception ex2)
                    {
                        System.Diagnostics.Trace.WriteLine($"GpxHelper.ExportRouteToScenicAppAsync: der angefangene Rumpf liess sich nicht wegraeumen: {ex2}", "Error");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Classifies route points from the stored setting, and any ShapingPointOption other than 1
        /// leaves the points unchanged. The first and last points, and points whose pause lasts
        /// longer than zero minutes, become via points; all other points become shaping points.
        /// </summary>
        internal static void DoAutoShaping(RouteViewModel routeViewModel)
        {
            if (Settings.Default.ShapingPointOption != 1)
                return;

            //Set export flags for route points
            foreach (EditGpxRoutePointViewModel p in routeViewModel.RoutePoints)
            {
                //Set first and last point as via and not as shaping point
                if (routeViewModel.RoutePoints.IsFirst(p) || routeViewModel.RoutePoints.IsLast(p))
                {
                    p.IsShapingPoint = false;
                    p.IsViaPoint = true;
                }
                else
                {
                    //Set all stops and pause points as via and not as shaping points
                    if (p.PauseViewModel != null && p.PauseViewModel.DurationInMinutes != null 
                        && p.PauseViewModel.DurationInMinutes.Value > 0)
                    {
                        // The continue skips the shaping assignment below, so a point with a pause
                        // keeps its via flag.
                        p.IsViaPoint = true;
                        p.IsShapingPoint = false;
                        continue;
                    }
                    
                    //All other points are not as via but as shaping point
                    p.IsViaPoint = false;
                    p.IsShapingPoint = true;
                }
            }
        }

        /// <summary>
        /// Applies the same classification as the overload above, but reads the option from the
        /// settings object, and only the Auto option changes any flags. Example: a middle point
        /// with a pause of null or 0 minutes becomes a shaping point, while one with 5 minutes
        /// becomes a via point.
        /// </summary>
        internal static void DoAutoShaping(RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            if (settings.ShapingPointOption != ShapingPointOptionEnum.Auto)
                return;

            //Set export flags for route points
            foreach (EditGpxRoutePointViewModel p in routeViewModel.RoutePoints)
            {
                //Set first and last point as via and not as shaping point
                if (routeViewModel.RoutePoints.IsFirst(p) || routeViewModel.RoutePoints.IsLast(p))
                {
                    p.IsShapingPoint = false;
                    p.IsViaPoint = true;
                }
                else
                {
                    //Set all stops and pause points as via and not as shaping points
                    if (p.PauseViewModel != null && p.PauseViewModel.DurationInMinutes != null
                        && p.PauseViewModel.DurationInMinutes.Value > 0)
                    {
                        p.IsViaPoint = true;
                        p.IsShapingPoint = false;
                        continue;
                    }

                    //All other points are not as via but as shaping point
                    p.IsViaPoint = false;
                    p.IsShapingPoint = true;
                }
            }
        }

        /// <summary>
        /// Cache export writes through the same routine, so it also changes the route's source path
        /// and clears IsDirty.
        /// </summary>
        internal static void ExportRouteToCacheCore(RouteViewModel routeViewModel, string filename)
        {
            ExportRouteToFile(routeViewModel, filename);
        }

        /// <summary>
        /// Writes the route as a single GPX route and changes the view model along the way: it
        /// refreshes the identifier, sets GpxSourceFilePath to filename, overwrites fields on each
        /// point's underlying RoutePoint and finally clears IsDirty. Exceptions are not caught
        /// here.
        /// </summary>
        internal static void ExportRouteToFile(RouteViewModel routeViewModel, string filename)
        {
            // Returns before UpdateIdentifier and the path assignment, so a failed hydration
            // leaves the view model unchanged apart from the trace.
            if (!routeViewModel.EnsureHydrated())
            {
                System.Diagnostics.Trace.WriteLine("GpxHelper.ExportRouteToFile: '" + routeViewModel.Name + "' wurde NICHT geschrieben - "
                                                 + "die Quelldatei liess sich nicht nachladen: " + routeViewModel.GpxSourceFilePath, "Error");
                return;
            }

            routeViewModel.UpdateIdentifier();

            // From here on the route's source path points at the file that is being written.
            routeViewModel.GpxSourceFilePath = filename;

            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                GpxWriter       writer           = new GpxWriter(fileStream);
                GpxRoute        gpxRoute         = new GpxRoute();
                gpxRoute.Name                    = routeViewModel.Name;

                // An empty or null description leaves the GpxRoute's own default in place.
                if (!string.IsNullOrEmpty(routeViewModel.Description))
                    gpxRoute.Description         = routeViewModel.Description;

                gpxRoute.DisplayColorHex         = routeViewModel.GetDisplayColorHex();
                gpxRoute.VehicleId               = routeViewModel.VehicleId;
                gpxRoute.RoutingProfileId        = routeViewModel.RoutingProfileId;
                gpxRoute.HashTags                = routeViewModel.HashTags;
                gpxRoute.Comment                 = BaueRoutenKommentar(routeViewModel);

                //for stop symbol calculation
                var routePointList = new List<EditGpxRoutePointViewModel>(routeViewModel.RoutePoints);
                // routePointCount is the total number of points, and the fallback name below uses
                // this same number for every unnamed point. Example: in a route of 7 points, an
                // unnamed point is named with the waypoint text followed by 7.
                int routePointCount = routePointList.Count;
                // Iterates a copy of the point list.
                foreach (var routePoint in routePointList)
                {
                    //Write common attributes
                    routePoint.RoutePoint.Name       = !string.IsNullOrEmpty(routePoint.Name) ? routePoint.Name 
                                                                                              : routePoint.WaterMarkDisplayText;
                    routePoint.RoutePoint.Time       = routePoint.Start;
                    // A true value is kept, while false and null both become null, so only flags
                    // that are set are written out.
                    routePoint.RoutePoint.IsViaPoint = routePoint.IsViaPoint ?? false ? routePoint.IsViaPoint : null;
                    routePoint.RoutePoint.IsShapingPoint = routePoint.IsShapingPoint ?? false ? routePoint.IsShapingPoint : null;
                    routePoint.RoutePoint.IsRefinedRoutePoint = routePoint.IsRefinedRoutePoint;
                    routePoint.RoutePoint.IsSnappedToRoad = routePoint.IsSnappedToRoad;
                    // Pause minutes are stored only when HasPause is set; otherwise the stored
                    // value is null.
                    routePoint.RoutePoint.PauseInMinutes = routePoint.HasPause ? routePoint.PauseViewModel.DurationInMinutes : null;
                    routePoint.RoutePoint.CustomColorHex = routePoint.CustomColorHex;

                    //Save vehicle and routing profile as element
                    if (routePoint.Vehicle != null)
                    {
                        // The vehicle is stored by its GUID. With no vehicle the field is set to
                        // null, which clears any value written by an earlier export.
                        routePoint.RoutePoint.Vehicle = routePoint.Vehicle.GUID;
                    }
                    else
                    {
                        routePoint.RoutePoint.Vehicle = null;
                    }

                    routePoint.RoutePoint.RoutingProfile = routePoint.GetRoutingProfileJSON();
                    routePoint.RoutePoint.Warnings       = routePoint.HasWarnings ? routePoint.GetWarningsJSON() : null;

                    //Save bearing (heading), speed and speed limit
                    routePoint.RoutePoint.Bearing        = routePoint.Bearing;
                    routePoint.RoutePoint.Speed          = routePoint.Speed;
                    routePoint.RoutePoint.SpeedLimit     = (int?)routePoint.SpeedLimit;
                    routePoint.RoutePoint.TruckSpeedLimit = (int?)routePoint.TruckSpeedLimit;
                    // Stays null when the point has no calculated route or that route has no
                    // Route.
                    routePoint.RoutePoint.ItineraryItems = routePoint.CurrentCalculatedRoute?.Route?.ItineraryItemsBase64 ?? null;

                    //Do not export source for allanex points
                    if (!routePoint.IsAllanexPoint)
                        routePoint.RoutePoint.Source = null;

                    //Adding warnings to the GPX extensions
                    routePoint.RoutePoint.Warnings = routePoint.GetWarningsJSON();

                    gpxRoute.RoutePoints.Add(routePoint.RoutePoint);

                    // Applied only when both Name and WaterMarkDisplayText were empty.
                    if (string.IsNullOrEmpty(routePoint.RoutePoint.Name))
                        routePoint.RoutePoint.Name = $"{Resources.Text_WayPoint} {routePointCount}";

                    //Add the calculated route to the route item
                    //Important: if I add the route to the route point, the route will be exported as an 
                    //extra track so I add each point of the calculated route as route point to the route
                    if (routePoint.HasCalculatedRoute)
                    {
                        //Important: The route must be the first element
                        routePoint.RoutePoint.RoutePoints.Clear();
                        //intermediate points are not properly recognized after the first export
                        foreach (var calcRoutePoint in routePoint.CurrentCalculatedRoute.RoutePoints)
                            if (calcRoutePoint != routePoint.RoutePoint) //the starting point gets added twice (once via the loop and once via the RoutePoint property (currently only for browsing through))
                            {
                                // Calculated points are tagged with the source "calc" and appended
                                // directly after their owning point, so the route reads: owner,
                                // its calculated points, then the next owner.
                                calcRoutePoint.Source = "calc";
                                gpxRoute.RoutePoints.Add(calcRoutePoint);
                            }
                                
                    }
                }
                // All points, including the calculated ones, go out as one route element.
                writer.WriteRoute(gpxRoute);
                writer.Dispose();
            }

            //Reset is dirty flag
            routeViewModel.IsDirty = false;
        }

        /// <summary>
        /// Thins the list to about max entries, counting only points whose
        /// IsPropertyChangedSuspended is false. A null list, a list of fewer than two points, a max
        /// of 0, or a count within max all return the input list unchanged.
        /// </summary>
        private static List<EditGpxRoutePointViewModel> GetMaxViaPointsOnly(List<EditGpxRoutePointViewModel> points, int max)
        {
            if (points == null || points.Count < 2 || max == 0)
                return points;

            int pointsCount = points.Count(p => !p.IsPropertyChangedSuspended);
            if (pointsCount <= max)
                return points;

            if (pointsCount * 2 <= max)
                 return points.Where(p => !p.IsPropertyChangedSuspended).ToList().RandomReduce(max);

            //Via and shaping points 
            int n = (int)Math.Ceiling(((double)pointsCount ) / (double)max);
            List<EditGpxRoutePointViewModel> resulList = new List<EditGpxRoutePointViewModel>();

            foreach (EditGpxRoutePointViewModel p in points.Where(p => !p.IsPropertyChangedSuspended).ToList().GetNth(n))
            {
                resulList.Add(p);
                // pointsCount counts down by one for each point taken, and the loop stops when it
                // reaches zero.
                pointsCount--;

                if (pointsCount == 0)
                    break;
            }
            return resulList;
        }

        /// <summary>
        /// Works like GetMaxViaPointsOnly, but it counts points whose IsShapingPoint is exactly
        /// false (null is not counted), and it keeps shaping points without counting them down.
        /// </summary>
        private static List<EditGpxRoutePointViewModel> GetMaxViaPointsAndAllShapingPoints(List<EditGpxRoutePointViewModel> points, int max)
        {
            if (points == null || points.Count < 2 || max == 0)
                return points;

            // A point with a null IsShapingPoint is left out of this count.
            int pointsCount = points.Count(p => p.IsShapingPoint == false);
            if (pointsCount <= max)
                return points;

            if (pointsCount * 2 <= max)
                return points.RandomReduce(max);

            List<EditGpxRoutePointViewModel> resulList = new List<EditGpxRoutePointViewModel>();
            //Via and shaping points 
            int n = (int)Math.Round(((double)pointsCount) / (double)max);
            foreach (EditGpxRoutePointViewModel p in points.GetNth(n))
            {
                //Include all shapping points with a target type route
                if (p.IsShapingPoint ?? false)
                {
                    resulList.Add(p);
                    continue;
                }

                resulList.Add(p);
                pointsCount--;

                if (pointsCount == 0)
                    break;
            }
            return resulList;
        }

        /// <summary>
        /// Exports a POI collection to a GPX file
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="pois">collection of pois</param>
        /// <param name="filename">output file</param>
        /// <param name="poiTargetDeviceType">POI target device type</param>
        public static async Task ExportPOIsToGPXFileAsync(MainWindow parent, List<PoiViewModel> pois, string filename, POITargetDeviceType poiTargetDeviceType, bool bExportWarningSound)
        {
            // Every failure here, including file, copy and address-lookup errors, is caught and
            // only traced, so the caller gets no exception and no result.
            try
            {
                // FileMode.Create overwrites any existing GPX file at filename.
                using (FileStream fileStream = new FileStream(filename, FileMode.Create))
                {
                    //Waypoint resolver
                    WayPointResolver resolver = new WayPointResolver();

                    GpxWriter writer = new GpxWriter(fileStream);

                    // A null list produces a GPX file with no waypoints.
                    if (pois != null)
                    {
                        foreach (PoiViewModel poi in pois)
                        {
                            GpxWayPoint waypoint = new GpxWayPoint()
                            {
                                Name = poi.Name,
                                PoiGuid = poi.GUID,
                                Description = poi.Description,
                                Comment = poi.Comment,
                                Latitude = poi.Location.Latitude,
                                Longitude = poi.Location.Longitude,
                                Elevation = poi.Elevation,
                                Type = poi.Type,
                                Attachment = poi.Attachment,
                                Proximity = poi.Proximity,
                                DisplayMode = poi.DisplayMode,
                                Symbol = poi.Symbol,
                                HashTags = poi.HashTags
                            };

                            // An icon size setting of 0 drops the symbol from every waypoint.
                            if (Settings.Default.ExportPOIIconSize == 0)
                                waypoint.Symbol = null;

                            // When validation is enabled, each POI's address is looked up in turn
                            // and awaited one at a time, so large lists make one lookup per POI.
                            if (Settings.Default.POIExportIsValidateAddressEnabled)
                            {
                                BingMapsRESTToolkit.Address bingMapsAddress = await resolver.TryFindAddressAsync(poi.Location);

                                // A found Bing Maps address replaces the POI's own address text.
                                // When no address is found, the fallback below uses the stored
                                // address.
                                if (bingMapsAddress != null)
                                    waypoint.Address = new GpxAddress
                                    {
                                        StreetAddress = bingMapsAddress.AddressLine,
                                        PostalCode = bingMapsAddress.PostalCode,
                                        City = bingMapsAddress.Locality,
                                        State = bingMapsAddress.AdminDistrict,
                                        Country = bingMapsAddress.CountryRegion
                                    };
                            }

                            //If can not find address via bing maps
                            if (waypoint.Address == null && !string.IsNullOrEmpty(poi.Address))
                                waypoint.Address = new GpxAddress { StreetAddress = poi.Address };

                            // For this device type, the address and phone are appended to the
                            // description on new lines. Example: the description "Cafe" with the
                            // address "Main St" becomes "Cafe" followed by a newline and "Main
                            // St".
                            if (poiTargetDeviceType == POITargetDeviceType.Garmin)
                            {
                                if (!string.IsNullOrWhiteSpace(poi.Address))
                                    waypoint.Description += "\n" + poi.Address;

                                if (!string.IsNullOrWhiteSpace(poi.Phone))
                                    waypoint.Description += "\n" + poi.Phone;
                            }


                            //Add warning sound as link
                            if (bExportWarningSound && !string.IsNullOrEmpty(Settings.Default.POIExportWarningSound) && File.Exists(Settings.Default.POIExportWarningSound))
                            {
                                // The sound file takes the GPX file's name with the sound's
                                // extension. Example: exporting pois.gpx with alarm.wav gives
                                // pois.wav in the same folder.
                                string soundFilePath = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + Path.GetExtension(Settings.Default.POIExportWarningSound));

                                // An existing file is not overwritten, so the first POI copies the
                                // sound and later POIs reuse it.
                                if (!File.Exists(soundFilePath))
                                    File.Copy(Settings.Default.POIExportWarningSound, soundFilePath);

                                // The link holds only the file name, so it resolves relative to
                                // the GPX file's folder.
                                waypoint.Links.Add(new GpxLink { Href = Path.GetFileName(soundFilePath) });
                            }

                            //Only include jpg and jpeg images
                            if (!string.IsNullOrEmpty(poi.Attachment) && File.Exists(poi.AttachmentFullPathname))
                            {
                                // A .jpeg extension in any letter case is normalised to .jpg, so
                                // such images pass the check below.
                                string ext = Path.GetExtension(poi.AttachmentFullPathname);
                                if (!string.IsNullOrEmpty(ext) && ext.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase))
                                    ext = ".jpg";

                                if (ext == ".jpg")
                                {
                                    // The image is copied next to the GPX file under the
                                    // attachment's base name. A file that already exists there is
                                    // kept rather than overwritten, and the link still points to
                                    // it.
                                    string imageFileName = Path.GetFileNameWithoutExtension(poi.AttachmentFullPathname) + ".jpg";
                                    string imagePath = Path.Combine(Path.GetDirectoryName(filename), imageFileName);

                                    if (!File.Exists(imagePath))
                                        File.Copy(poi.AttachmentFullPathname, imagePath);

                                    waypoint.Links.Add(new GpxLink { Href = Path.GetFileName(imagePath) });
                                }
                            }

                            //set POI categorie
                            waypoint.Categories.Add(poi.Category);

                            //Add website link
                            if (!string.IsNullOrEmpty(poi.WebSite))
                                waypoint.Links.Add(new GpxLink { Href = poi.WebSite });

                            //Add phone number
                            if (!string.IsNullOrEmpty(poi.Phone))
                                waypoint.Phones.Add(new GpxPhone { Number = poi.Phone, Category = "Phone" });

                            writer.WriteWayPoint(waypoint);
                        }
                    }

                    writer.Dispose();
                }

                //BMP Export for Garmins, there is only one category/type allowed
                if (pois.Select(p => p.POICategory).Distinct().Count() == 1)
                {
                    // The bitmap takes the GPX file's base name with a .bmp extension and is
                    // written to the same folder. A category thumbnail takes precedence over a
                    // type thumbnail, and nothing is written when neither is present.
                    string bmpFileName = Path.GetFileNameWithoutExtension(filename) + ".bmp";

                    //Category
                    POICategory category = pois.Select(p => p.POICategory).First();
                    // Uses the first POI's category, which is the category shared by all of them
                    // in this branch.
                    if (category?.Thumbnail != null)
                    {
                        ExportPOIImage(Path.GetDirectoryName(filename), category, bmpFileName);
                        return;
                    }

                    //Type from fallback search
                    POIType type = pois.Select(p => p.POIType).First();
                    // Falls back to the first POI's type when the shared category has no
                    // thumbnail.
                    if (type?.Thumbnail != null)
                    {
                        ExportPOIImage(Path.GetDirectoryName(filename), type, bmpFileName);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The trace records the file name and the target type along with the exception.
                System.Diagnostics.Trace.WriteLine($"GpxHelper.ExportPOIsToGPXFile failed: FileName: {filename}, TargetType: {poiTargetDeviceType}, Error: {ex} ", "Error");
            }
        }
        #endregion
    }
}
