using DorsaTia.Core.Gpx;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Views;
using System.Threading.Tasks;
using System.Diagnostics;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Contains helper methods for GPX routes.
    /// </summary>
    public partial class GpxHelper
    {
        /// <summary>
        /// Finds POIs along a route based on the selected POI types or categories.
        /// </summary>
        /// <param name="mainViewModel"><see cref="MainViewModel"/></param>
        /// <param name="route"><see cref="RouteViewModel"/></param>
        /// <param name="maxDistance">The maximum distance (in meters) from the route (e.g., 1.000 m).</param>
        /// <param name="typesCSV">POI types as CSV string.</param>
        /// <param name="categoriesCSV">POI categories as CSV string.</param>
        /// <returns></returns>
        public static List<POI> FindPOIsAlongRoute(MainViewModel mainViewModel, RouteViewModel route, double maxDistance, string typesCSV, string categoriesCSV)
        {
            /* FAQ
             * 
             * Q: Why will the POIs in the current visible map section are only handled, instead of all POIs?
             * A: Because the count of POIs which are in the whole gpx file is very likely to be star on not all of the POIs of the database are relevant.
             *    This will raise performance.
             */

            List<POI> foundPOIs = new List<POI>();

            // Without calculated points there is nothing to measure against, so an empty list is
            // returned rather than null.
            if (!route.HasCalculatedPoints)
                return foundPOIs;

            // Any failure is only traced and the POIs found so far are returned, so callers cannot
            // tell a partial result from a complete one.
            try
            {
                bool hasPOITypes = !string.IsNullOrEmpty(typesCSV);
                bool hasPOICategories = !string.IsNullOrEmpty(categoriesCSV);

                LocationRect visibleMapSection = mainViewModel.Map.BoundingRectangle;

                List<POI> poisInMapSection = new List<POI>();
                // All POIs are loaded from the database into memory and filtered here.
                List<POI> pois = mainViewModel.DB.POIs.ToList();

                foreach (POI poi in pois)
                {
                    // The POI becomes a zero-size rectangle so that the visible map area can be
                    // tested with Intersects; Latitude and Longitude must have values or this
                    // throws.
                    LocationRect poiLocativeRect = GetLocationRect(poi);

                    // Only POIs inside the currently visible map area are considered, so panning
                    // or zooming the map changes the result even for the same route and distance.
                    if (visibleMapSection.Intersects(poiLocativeRect))
                    {
                        if (hasPOITypes)
                        {
                            // A POI with no type is kept even when types are selected; the filter
                            // only excludes POIs whose type is set and not listed.
                            if (poi.POIType != null)
                            {
                                // The type and category filters are substring tests on the whole
                                // CSV text, not exact matches per entry, so a name that is part of
                                // a longer listed name also passes.
                                if (!typesCSV.Contains(poi.POIType.Name))
                                {
                                    continue;
                                }
                            }
                        }

                        if (hasPOICategories)
                        {
                            // As with types, a POI without a category passes the category filter.
                            if (poi.POICategory != null)
                            {
                                if (!categoriesCSV.Contains(poi.POICategory.Name))
                                {
                                    continue;
                                }
                            }
                        }

                        poisInMapSection.Add(poi);
                    }
                }

                // The distance check costs route points times candidate POIs, so it is skipped
                // entirely when no POI lies in the visible area.
                if (poisInMapSection.Count > 0)
                {
                    // it is important to reduce this list, where possible within the foreach! 
                    foreach (GpxRoutePoint routePoint in route.CalculatedPoints.ToList().RandomReduce(10000))
                    {
                        // Every sampled route point is compared with every candidate POI; for
                        // 10,000 points and 50 POIs that is 500,000 distance calculations.
                        foreach (POI poi in poisInMapSection)
                        {
                            GpxPoint gpxPointFromPoi = new GpxPoint()
                            {
                                Latitude = poi.Latitude.Value,
                                Longitude = poi.Longitude.Value
                            };

                            // maxDistance is compared with GetDistanceFrom, which the parameter
                            // docs give in meters.
                            if (routePoint.GetDistanceFrom(gpxPointFromPoi) <= maxDistance)
                            {
                                // A POI near several route points would otherwise be added once
                                // per point; Contains keeps each POI once at a linear cost per
                                // hit.
                                if (!foundPOIs.Contains(poi))
                                    foundPOIs.Add(poi);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is written to the trace with category "Error" and not shown to the
                // user.
                Trace.WriteLine(string.Format("Gpxhelper.FindPOIsAlongARoute failed: {0}", exc), "Error");
            }

            // The list may be empty but is never null.
            return foundPOIs;
        }

        /// <summary>
        /// Gets a list of <see cref="POI"/> of the selected POI types.
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="maxDistance">The maximum distance (in meters) from the route (e.g., 1.000 m).</param>
        /// <param name="typesCSV">POI types as CSV string.</param>
        /// <param name="categoriesCSV">POI categories as CSV string.</param>
        /// <returns></returns>
        public static List<POI> FindPOIsInMapSection(MainViewModel mainViewModel, double maxDistance, string typesCSV, string categoriesCSV)
        {
            /* FAQ
             * 
             * Q: Why will the POIs in the current visible map section are only handled, instead of all POIs?
             * A: Because the count of POIs which are in the whole gpx file is very likely to be star on not all of the POIs of the database are relevant.
             *    This will raise performance.
             */
            List<POI> foundPOIs = new List<POI>();

            // On failure the POIs collected before the exception are returned.
            try
            {
                bool hasPOITypes = !string.IsNullOrEmpty(typesCSV);
                bool hasPOICategories = !string.IsNullOrEmpty(categoriesCSV);

                // Only the visible map area limits the result; maxDistance is not used in this
                // method.
                LocationRect visibleMapSection = mainViewModel.Map.BoundingRectangle;

                List<POI> pois = mainViewModel.DB.POIs.ToList();

                foreach (POI poi in pois)
                {
                    LocationRect poiLocativeRect = GetLocationRect(poi);

                    if (visibleMapSection.Intersects(poiLocativeRect))
                    {
                        if (hasPOITypes)
                        {
                            if (poi.POIType != null)
                            {
                                // Substring test against the CSV text, as in FindPOIsAlongRoute;
                                // POIs without a type pass.
                                if (!typesCSV.Contains(poi.POIType.Name))
                                {
                                    continue;
                                }
                            }
                        }

                        if (hasPOICategories)
                        {
                            if (poi.POICategory != null)
                            {
                                // POIs without a category pass this filter.
                                if (!categoriesCSV.Contains(poi.POICategory.Name))
                                {
                                    continue;
                                }
                            }
                        }

                        foundPOIs.Add(poi);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("Gpxhelper.FindPOIsInMapSection failed: {0}", exc), "Error");
            }

            return foundPOIs;
        }

        /// <summary>
        /// Finds <see cref="POI"/> along a <see cref="RouteViewModel"/>, which match with the specified hashtags.
        /// </summary>
        /// <param name="mainViewModel"><see cref="MainViewModel"/>.</param>
        /// <param name="route">A route with calculated points, otherwise was not nothing found.</param>
        /// <param name="maxDistance">The maximum distance (in meters) from the route (e.g., 1.000 m).</param>
        /// <param name="hashTags">A list of hashtags (csv-text with hashtags seperated by ; with # at first.</param>
        /// <returns></returns>
        public static List<POI> FindPOIsAlongRouteByHashtagList(MainViewModel mainViewModel, RouteViewModel route, double maxDistance, string hashTags)
        {
            List<POI> foundPOIs = new List<POI>();

            // Only RoutePoints is checked here, but the distance loop walks CalculatedPoints.
            if (route == null || route.RoutePoints == null || route.RoutePoints.Count == 0)
                return foundPOIs;

            // With no hashtags nothing can match, so the database is not queried at all.
            if (string.IsNullOrEmpty(hashTags))
                return foundPOIs;

            try
            {
                LocationRect visibleMapSection = mainViewModel.Map.BoundingRectangle;

                List<POI> poisInMapSection = new List<POI>();
                // POIs without hashtags are dropped before IsHashTagMatch, which is called on the
                // HashTags value itself.
                List<POI> pois = mainViewModel.DB.POIs.ToList().Where(p => p.HashTags != null).ToList();

                foreach (POI poi in pois)
                {
                    LocationRect poiLocativeRect = GetLocationRect(poi);

                    if (visibleMapSection.Intersects(poiLocativeRect))
                    {
                        // A null match result counts as no match.
                        if (poi.HashTags.IsHashTagMatch(hashTags).GetValueOrDefault())
                        {
                            poisInMapSection.Add(poi);
                        }
                    }
                }

                if (poisInMapSection.Count > 0)
                {
                    // Unlike FindPOIsAlongRoute, the calculated points are not reduced here, so
                    // long routes cost one distance check per point and POI.
                    foreach (GpxRoutePoint routePoint in route.CalculatedPoints)
                    {
                        foreach (POI poi in poisInMapSection)
                        {
                            GpxPoint gpxPointFromPoi = new GpxPoint()
                            {
                                Latitude = poi.Latitude.Value,
                                Longitude = poi.Longitude.Value
                            };

                            if (routePoint.GetDistanceFrom(gpxPointFromPoi) <= maxDistance)
                            {
                                // Keeps each POI only once even when several route points are
                                // within range.
                                if (!foundPOIs.Contains(poi))
                                    foundPOIs.Add(poi);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("Gpxhelper.FindPOIsAlongRouteByHashtagList failed: {0}", exc), "Error");
            }

            return foundPOIs;
        }

        /// <summary>
        /// Finds <see cref="POI"/> in the current map section, which match with the specified hashtags.
        /// </summary>
        /// <param name="mainViewModel"><see cref="MainViewModel"/>.</param>
        /// <param name="maxDistance">The maximum distance (in meters) from the route (e.g., 1.000 m).</param>
        /// <param name="hashTags">A list of hashtags (csv-text with hashtags seperated by ; with # at first.</param>
        /// <returns></returns>
        public static List<POI> FindPOIsInMapSectionByHashtagList(MainViewModel mainViewModel, double maxDistance, string hashTags)
        {
            List<POI> foundPOIs = new List<POI>();

            // An empty hashtag list returns an empty result instead of all POIs.
            if (string.IsNullOrEmpty(hashTags))
                return foundPOIs;

            try
            {
                // maxDistance is not used; only the visible area and the hashtags decide the
                // result.
                LocationRect visibleMapSection = mainViewModel.Map.BoundingRectangle;
                List<POI> pois = mainViewModel.DB.POIs.ToList().Where(p => p.HashTags != null).ToList();

                foreach (POI poi in pois)
                {
                    LocationRect poiLocativeRect = GetLocationRect(poi);

                    if (visibleMapSection.Intersects(poiLocativeRect))
                    {
                        if (poi.HashTags.IsHashTagMatch(hashTags).GetValueOrDefault())
                        {
                            foundPOIs.Add(poi);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("Gpxhelper.FindPOIsInMapSectionByHashtagList failed: {0}", exc), "Error");
            }

            return foundPOIs;
        }

        /// <summary>
        /// Gets a <see cref="LocationRect"/> out of the <see cref="POI.Latitude"/> and <see cref="POI.Longitude"/> of a <see cref="POI"/> instance.
        /// </summary>
        /// <param name="poi"><see cref="POI"/> instance.</param>
        /// <returns></returns>
        private static LocationRect GetLocationRect(POI poi)
        {
            // Both corners are the same point, giving a degenerate rectangle that only marks the
            // position.
            return new LocationRect(poi.Latitude.Value, poi.Longitude.Value, poi.Latitude.Value, poi.Longitude.Value);
        }

        /// <summary>
        /// Gets the total distance from a track.
        /// </summary>
        /// <param name="points">A list of <see cref="GpxTrackPoint"/>.</param>
        /// <returns></returns>
        public static double GetTotalDistance(List<GpxTrackPoint> points)
        {
            // Overloads cast to GpxPoint so that tracks and routes share a single summing
            // implementation.
            return GetTotalDistance(points.Cast<GpxPoint>().ToList());
        }

        /// <summary>
        /// Gets the total distance from a route.
        /// </summary>
        /// <param name="points">A list of <see cref="GpxRoutePoint"/>.</param>
        /// <returns></returns>
        public static double GetTotalDistance(List<GpxRoutePoint> points)
        {
            return GetTotalDistance(points.Cast<GpxPoint>().ToList());
        }

        /// <summary>
        /// Gets the total distance from a track or route.
        /// </summary>
        /// <param name="points">A list of <see cref="GpxTrackPoint"/> or <see cref="GpxRoutePoint"/>.</param>
        /// <returns></returns>
        public static double GetTotalDistance(List<GpxPoint> points)
        {
            // With fewer than two points there is no segment, so the distance is zero; null is
            // treated the same way.
            if (points == null || points.Count < 2)
                return 0;

            double totalDistance = 0;
            GpxPoint lastPoint = points.First();

            foreach (GpxPoint gpxPoint in points.Skip(1))
            {
                // The sum is over consecutive pairs only; for points A, B, C it is d(A,B) +
                // d(B,C), with no segment closing back to A.
                totalDistance += gpxPoint.GetDistanceFrom(lastPoint);
                lastPoint = gpxPoint;
            }

            return totalDistance;
        }

        /// <summary>
        /// Saves routes as GPX with or without POIs to the supported device.
        /// </summary>
        /// <param name="routes">A list of <see cref="RouteViewModel"/>.</param>
        public static async void ExportRoutesToDevice(Window parent, List<RouteViewModel> routes)
        {
            try
            {
                int count = 0;

                // Invalid routes are skipped silently and are not counted as failures.
                foreach (RouteViewModel route in routes.Where(r => r.IsValid).ToList())
                {
                    // POI embedding and name appending come from the saved settings, and the file
                    // format from ExportRouteOptionsViewModel.
                    bool resultFinally = await ExportRouteToDevice(parent, route, Settings.Default.IsEmbedPOIsIntoRouteEnabled, Settings.Default.IsAppendPOINameToRoutePointsEnabled, ExportRouteOptionsViewModel.RouteExportFileFormat);

                    if (!resultFinally)
                    {
                        // ... abort, if there was an error !
                        MessageDialog.Show(parent, DorsaTia.Properties.Resources.Text_ExportingTheRoutesFailed);
                        // The first failed route stops the whole batch; routes already exported
                        // stay on the device and no count is shown.
                        return;
                    }
                    else
                        count++;

                    // Cancellation is checked after each route, so the route being exported always
                    // finishes first.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        break;
                }

                // The count message includes the device name from the settings.
                if (count > 0)
                {
                    MessageDialog.Show(parent, string.Format("{0} {1} {2}.", count, Resources.Text_RoutesExportedTo, Settings.Default.SupportedDevice));
                }
                else
                    MessageDialog.Show(parent, Resources.Text_ExportingTheRoutesFailed);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.ExportRoutesToDevice failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Asks the user for a directory and stores there all routes with or without POIs.
        /// </summary>
        /// <param name="parent">Parent window, if a dialog will be shown.</param>
        /// <param name="routes">A list of <see cref="RouteViewModel"/>.</param>
        /// <param name="showDialog">If <c>true</c> dialogs will be shown.</param>
        public static async Task<int> ExportRoutesToFileSystemAsync(Window parent, List<RouteViewModel> routes, bool showDialog = true)
        {
            try
            {
                // A missing or deleted last export folder falls back to the app data folder so the
                // picker has a valid start directory.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                CommonOpenFileDialog folderPicker = new CommonOpenFileDialog()
                {
                    Title = Resources.Text_SelectFolder,
                    IsFolderPicker = true,
                    InitialDirectory = Settings.Default.LastExportFolder
                };

                if (CommonDialogHelper.ShowDialog(folderPicker) == CommonFileDialogResult.Ok)
                {
                    // A folder that no longer exists after selection returns 0 without any
                    // message.
                    if (!Directory.Exists(folderPicker.FileName))
                        return 0;

                    int count = 0;
                    foreach (RouteViewModel route in routes.Where(r => r.IsValid).ToList())
                    {
                        // NextAvailableFilename keeps existing files in the target folder from
                        // being overwritten.
                        string filename = FilenameHelper.NextAvailableFilename(Path.Combine(folderPicker.FileName, route.FilenameGPX));

                        // Folder export never embeds POIs or appends POI names, whatever the
                        // settings say.
                        string exportedFile = await ExportRouteCoreAsync(route, filename, false, false, (ExportRouteFormatEnum)Settings.Default.ExportRouteFormat, true, null);

                        // An empty result means this route was not written; the batch continues
                        // with the next route.
                        if (!string.IsNullOrEmpty(exportedFile))
                        {
                            count++;
                        }
                        else
                        {
                            Trace.WriteLine("GpxHelper: '" + route.Name + "' wurde beim Stapelexport NICHT geschrieben: " + route.GpxSourceFilePath, "Error");
                        }

                        if (ProgressInfoManager.Current.IsCancellationRequested)
                            break;
                    }

                    // With showDialog false the caller gets only the count and must report the
                    // outcome itself.
                    if (showDialog)
                    {
                        if (count > 0)
                            MessageDialog.Show(parent, string.Format("{0} {1}.", count, Resources.Text_RoutesExported));
                        else
                            MessageDialog.Show(parent, Resources.Warning_ExportRoutesEndedWithErrors);
                    }

                    // A cancelled dialog skips this and ends in the final return 0.
                    return count;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.ExportRoutesToFileSystem failed: {0}", exc), "Error");
            }

            return 0;
        }

        /// <summary>
        /// Saves routes as GPX with or without POIs and opens them in BaseCamp.
        /// </summary>
        /// <param name="parent"><see cref="Window"/>.</param>
        /// <param name="routes">A list of <see cref="RouteViewModel"/>.</param>
        public static void ExportRoutesToBaseCamp(Window parent, List<RouteViewModel> routes)
        {
            try
            {
                // Without an installed BaseCamp the call does nothing and gives the user no
                // message.
                if (!BaseCampHelper.IsBaseCampInstalled)
                    return;

                // BaseCamp is started once before the loop, and each valid route is opened in it.
                BaseCampHelper.RunBaseCamp();

                foreach (RouteViewModel route in routes.Where(r => r.IsValid).ToList())
                {
                    BaseCampHelper.OpenRouteInBaseCamp(route);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.ExportRoutesToBaseCamp failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Exports routes with POIs to OneDrive, GoogleDrive or iCloudDrive.
        /// </summary>
        /// <param name="owner"><see cref="Window"/>.</param>
        /// <param name="routes">A list of <see cref="RouteViewModel"/>.</param>
        public static async Task ExportRoutesViaInstantSharing(Window owner, List<RouteViewModel> routes)
        {
            try
            {
                bool hasErrors = false;

                // An empty or null list still shows the finished message, since hasErrors stays
                // false.
                if (routes != null && routes.Any())
                {
                    // The progress range is the full route count, one step per route.
                    ProgressInfoManager.Current.Open(owner, 0, routes.Count, 0, DorsaTia.Properties.Resources.Progress_ExportingRoutes);

                    foreach (RouteViewModel route in routes)
                    {
                        // A failing route marks the run as having errors but does not stop the
                        // remaining routes.
                        if (!await ExportRouteViaInstantSharingAsync(owner, route))
                            hasErrors = true;

                        ProgressInfoManager.Current.IncrementProgress();

                        // On cancellation no summary message is shown; finally still closes the
                        // progress window.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                            return;
                    }
                }

                if (hasErrors)
                    MessageDialog.Show(owner, Resources.Warning_ExportRoutesEndedWithErrors);
                else
                    MessageDialog.Show(owner, Resources.Text_ExportFinished);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExportRouteManager.ExportRouteViaInstantSharing failed: {0}", exc), "Error");
            }
            finally
            {
                // Runs on every exit path, including cancellation and exceptions.
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Exports a route into predefined folders, which are synchronized with the cloud services OneDrive, GoogleDrive or iCloudDrive.
        /// </summary>
        /// <param name="route"><see cref="RouteViewModel"/>.</param>
        public static async Task<bool> ExportRouteViaInstantSharingAsync(Window owner, RouteViewModel route)
        {
            try
            {
                // When no progress window is open the file name is reported directly instead.
                if (!ProgressInfoManager.Current.IsOpen)
                    ProgressInfoManager.Current.ReportProgress(Resources.Text_Exporting + " " + route.FilenameGPX);

                // Each enabled cloud folder gets its own copy of the route; one route may be
                // written up to three times.
                if (Settings.Default.IsInstantSharingEnabledOneDrive)
                {
                    // GetUniqueFilename keeps an existing file of the same name in the sync folder
                    // from being replaced.
                    string filename = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationOneDrive, route.FilenameGPX));

                    // ITN export writes only calculated points and takes no POI-embedding option.
                    if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                        ExportITN(route, filename, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                    else
                        await ExportRouteAsync(route, filename, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                }

                if (Settings.Default.IsInstantSharingEnabledGoogleDrive)
                {
                    // Only the Google Drive folder is checked for existence before writing.
                    if (Directory.Exists(Settings.Default.InstantSharingLocationGoogleDrive))
                    {
                        string filename = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationGoogleDrive, route.FilenameGPX));

                        if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                            ExportITN(route, filename, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                        else
                            await ExportRouteAsync(route, filename, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                    }
                }

                if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                {
                    string filename = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationICloudDrive, route.FilenameGPX));

                    if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                        ExportITN(route, filename, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                    else
                        await ExportRouteAsync(route, filename, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                }

                // True means every enabled target was written; an exception in any target gives
                // false, with earlier targets possibly already written.
                return true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExportRouteManager.ExportRouteViaInstantSharing failed: {0}", exc), "Error");
            }

            return false;
        }


        /// <summary>
        /// Gets the <see cref="GpxObjectType"/> in a GPX file. 
        /// </summary>
        /// <param name="filename">GPX file to read.</param>
        public static List<GpxObjectType> GetObjectTypesFromGpxFile(string filename)
        {
            List<GpxObjectType> resultList = new List<GpxObjectType>();

            try
            {
                // The file is read once and the bytes are reused for validation and each type
                // scan, so the disk is touched only once.
                byte[] filecontent = File.ReadAllBytes(filename);

                // An invalid GPX file returns an empty list rather than an error.
                if (GpxReader.IsGpxStreamValid(new MemoryStream(filecontent)))
                {
                    // Each object type needs a separate pass over the content, because each scan
                    // stops at the first match.
                    if (GpxHelper.DoesStreamContainGpxObjectType(filecontent, GpxObjectType.Track))
                        resultList.Add(GpxObjectType.Track);

                    if (GpxHelper.DoesStreamContainGpxObjectType(filecontent, GpxObjectType.WayPoint))
                        resultList.Add(GpxObjectType.WayPoint);

                    if (GpxHelper.DoesStreamContainGpxObjectType(filecontent, GpxObjectType.Route))
                        resultList.Add(GpxObjectType.Route);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("POIHelper.GetObjectTypesFromGpxFile failed: {0}", exc), "Error");
            }

            return resultList;
        }

        /// <summary>
        /// Determines if a <see cref="GpxTrackPoint"/> exists in a <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="filename">Filename of the GPX file to check if exists any <see cref="GpxObjectType"/>.</param>
        public static bool DoesStreamContainGpxObjectType(string filename, GpxObjectType objectType)
        {
            try
            {
                byte[] filecontent = File.ReadAllBytes(filename);
                // Any read error is traced and reported as false, the same as a missing object
                // type.
                return DoesStreamContainGpxObjectType(filecontent, objectType);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("POIHelper.DoesStreamContainGpxObjectType failed: {0}", exc), "Error");
            }

            return false;
        }

        /// <summary>
        /// Determines if a <see cref="GpxTrackPoint"/> exists in a <see cref="MemoryStream"/>.
        /// </summary>
        /// <param name="gpxFileContent">GPX file content.</param>
        private static bool DoesStreamContainGpxObjectType(byte[] gpxFileContent, GpxObjectType objectType)
        {
            try
            {
                // A fresh stream is used for each scan so every search starts at the beginning of
                // the content.
                using (MemoryStream memoryStream = new MemoryStream(gpxFileContent))
                {
                    GpxReader gpsReader = new GpxReader(memoryStream);

                    do
                    {
                        // Reading continues until the requested type appears; NotSet marks the end
                        // of the readable content.
                        gpsReader.Read();

                        if (gpsReader.ObjectType == GpxObjectType.None)
                            return false;

                    } while (gpsReader.ObjectType != objectType);

                    return true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("POIHelper.DoesStreamContainGpxObjectType failed: {0}", exc), "Error");
            }

            return false;
        }

        /// <summary>
        /// Updates the hashtags of a <see cref="DataModel.Track"/> in the database and in the GPX file.
        /// </summary>
        /// <param name="track"><see cref="DorsaTia.DataModel.Track"/> that has changes.</param>
        internal static async Task SynchronizeHashtagsAsync(DorsaTia.DataModel.Track track)
        {
            try
            {
                // The attachment name is resolved to a path in the tracks folder; a missing file
                // is traced and the GPX is not touched.
                string filename = DatabaseFileHelper.ResolveTrackFile(track.Attachment);

                if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                {
                    Trace.WriteLine("GpxHelper.SynchronizeHashtags failed: Track not found in Tracks folder: " + track.Attachment, "Error");
                    return;
                }

                List<TrackViewModel> result = await ReadTracksFromGpxFileAsync(filename);

                if (result != null && result.Any())
                {
                    // Only the first track in the file is compared and rewritten.
                    TrackViewModel readTrack = result.FirstOrDefault();

                    if (readTrack != null)
                    {
                        // Equal hashtags skip the rewrite, so a change of the name alone is not
                        // written back.
                        if (track.HashTags == readTrack.HashTags)
                            return;

                        // The name is copied together with the hashtags so the rewritten file
                        // matches the database record.
                        readTrack.Name = track.Name;
                        readTrack.HashTags = track.HashTags;

                        ExportTrackCore(readTrack, filename);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.SynchronizeHashtags failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Updates the hashtags of a <see cref="DataModel.Route"/> in the database and in the GPX file.
        /// </summary>
        /// <param name="route"><see cref="DorsaTia.DataModel.Route"/> that has changes.</param>
        internal static async Task SynchronizeHashtagsAsync(DorsaTia.DataModel.Route route)
        {
            try
            {
                string filename = DatabaseFileHelper.ResolveRouteFile(route.Attachment);

                if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                {
                    Trace.WriteLine("GpxHelper.SynchronizeHashtags failed: Route not found in Routes folder: " + route.Attachment, "Error");
                    return;
                }

                List<RouteViewModel> result = await ReadRoutesFromGpxFileAsync(filename);

                if (result != null && result.Any())
                {
                    RouteViewModel readRoute = result.FirstOrDefault();

                    if (readRoute != null)
                    {
                        // Equal hashtags skip the rewrite, as for tracks.
                        if (route.HashTags == readRoute.HashTags)
                            return;

                        readRoute.Name = route.Name;
                        readRoute.HashTags = route.HashTags;

                        // AllPoints without POIs is used so that rewriting keeps the route's
                        // points and adds no POIs to the file.
                        await ExportRouteCoreAsync(readRoute, filename, false, false, ExportRouteFormatEnum.AllPoints, false, null);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.SynchronizeHashtags failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Changes the name of a track in the folder Tracks.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="newName"></param>
        public static async Task UpdateTrackNameAsync(string filename, string newName)
        {
            try
            {
                List<TrackViewModel> result = await ReadTracksFromGpxFileAsync(filename);

                // Files holding more than one track are left unchanged, because the name could not
                // be assigned unambiguously.
                if (result.Count == 1)
                {
                    TrackViewModel track = result.FirstOrDefault();
                    track.Name = newName;

                    // The identifier is updated before export so the file is written with the new
                    // name.
                    await track.UpdateIdentifier();

                    ExportTrackCore(track, filename);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.UpdateRouteName failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Changes the name of a route in the folder Routes.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="newName"></param>
        public static async Task UpdateRouteNameAsync(string filename, string newName)
        {
            try
            {
                List<RouteViewModel> result = await ReadRoutesFromGpxFileAsync(filename);

                // Only a file with exactly one route is renamed.
                if (result.Count == 1)
                {
                    RouteViewModel route = result.FirstOrDefault();
                    route.Name = newName;

                    route.UpdateIdentifier();

                    // The route is written back with the cache export, not the format options used
                    // for user exports.
                    ExportRouteToCacheCore(route, filename);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("GpxHelper.UpdateRouteName failed: {0}", exc), "Error");
            }
        }

        internal static Func<List<PoiViewModel>> SichtbarePoisQuelle = MainViewModel.GetVisiblePOIs;
    }
}
