/*
 * Writes points of interest, routes and tracks out of the app's view models into files: a
 * comma-separated ASC list, GPX waypoint files uploaded to a connected device, GPX route "routing
 * overlays" in the cache or a user-chosen file, and route or track cache files. Every overlay
 * writer builds a GpxRoute in memory and hands it to GpxWriter. A point with Description "EOS" and
 * no coordinates set closes each track segment or route, and the single-route and file-based
 * overlays also end with one. Two search methods scan the POI database for entries near a track,
 * limited to POIs that lie in the map's current view. Most file and device steps catch exceptions
 * and report them with Trace.WriteLine instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using DorsaTia.Core.Gpx;
using MediaDevices;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.TdmFormat;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using File = System.IO.File;
using Path = System.IO.Path;
using POI = DorsaTia.DataModel.POI;

namespace DorsaTia.Helpers;

public partial class GpxHelper
{
    #region ASC Files

    /// <summary>
    /// Writes one line per POI as longitude, latitude, then the name in double quotes, for example
    /// 13.40000, 52.50000, "Gate". Does nothing for a null or empty list. Any failure is only
    /// traced.
    /// </summary>
    public static void ExportPOIsToASCFile(MainWindow parent, List<PoiViewModel> pois, string filename, POITargetDeviceType poiTargetDeviceType)
    {
        try
        {
            if (pois is null || pois.Any() == false)
            {
                return;
            }

            // All lines are built in memory first, so the file is written in a single call once
            // the whole list is formatted.
            var lines = new List<string>();
            foreach (var poi in pois)
            {
                // Invariant culture keeps the decimal separator a dot whatever the user's locale,
                // and the format gives five decimal places. Longitude comes before latitude.
                lines.Add(poi.Location.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + ", " + poi.Location.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + ", \"" + poi.Name + "\"");
            }

            // The delete is not needed for WriteAllLines, which overwrites anyway. It makes sure
            // no earlier content survives.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            // The text is written in code page 1252 instead of UTF-8.
            File.WriteAllLines(filename, lines.ToArray(), Encoding.GetEncoding(1252)); // Windows-1252
        }
        catch (Exception ex)
        {
            // The target device type only goes into this trace line, which helps tell failed
            // export targets apart.
            Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(ExportPOIsToASCFile)} failed: FileName: {filename}, TargetType: {poiTargetDeviceType}, Error: {ex} ", "Error");
        }
    }

    /// <summary>
    /// Saves the icon of a POI type as a square BMP in folderName. It returns silently if there is
    /// no icon or the folder is missing.
    /// </summary>
    private static void ExportPOIImage(string folderName, POIType poiType, string iconFilename)
    {
        try
        {
            var poiImage = POIIconManager.Current.TryGetTypeIcon(poiType);
            if (poiImage is not null && Directory.Exists(folderName))
            {
                var iconPath = Path.Combine(folderName, iconFilename);

                // The ExportPOIIconSize setting controls the output. A value of 0 turns icon
                // export off. Any other value outside 20 to 80 is replaced by 24 and written back
                // to the setting, so 100 becomes 24 both here and on later calls.
                int iconSize = Properties.Settings.Default.ExportPOIIconSize;

                // Dont copy anything because the user wants to NOT copy the icons for the GPI files
                if (iconSize == 0)
                {
                    return;
                }

                //range is 20 to 80
                if (iconSize < 20 || iconSize > 80)
                {
                    iconSize = 24;
                    Properties.Settings.Default.ExportPOIIconSize = 24;
                }

                ImageHelper.SaveBitmapSourceToBMP(poiImage, iconPath, iconSize, iconSize);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(ExportPOIImage)} failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Same as the type overload, but the icon is looked up by POI category. The size rules are the
    /// same: 0 skips the icon, and any value outside 20 to 80 becomes 24.
    /// </summary>
    private static void ExportPOIImage(string folderName, POICategory category, string iconFilename)
    {
        try
        {
            var poiImage = POIIconManager.Current.TryGetCategoryIcon(category);
            if (poiImage is not null && Directory.Exists(folderName))
            {
                var iconPath = Path.Combine(folderName, iconFilename);

                int iconSize = Properties.Settings.Default.ExportPOIIconSize;

                // Dont copy anything because the user wants to NOT copy the icons for the GPI files
                if (iconSize == 0)
                {
                    return;
                }

                //range is 20 to 80
                if (iconSize < 20 || iconSize > 80)
                {
                    iconSize = 24;
                    Properties.Settings.Default.ExportPOIIconSize = 24;
                }

                ImageHelper.SaveBitmapSourceToBMP(poiImage, iconPath, iconSize, iconSize);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(ExportPOIImage)} failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Uploads the POIs as a GPX file into the configured GPX folder of the first connected device
    /// that matches the SupportedDevice setting. A null parent or list throws. An empty list
    /// returns before any device work starts.
    /// </summary>
    public static void ExportPOIsToDevice(MainWindow parent, List<PoiViewModel> pois, string filename)
    {
        if (parent is null)
            throw new ArgumentNullException(nameof(parent));

        if (pois is null)
            throw new ArgumentNullException(nameof(pois));

        if (pois.Count == 0) return;

        try
        {
            // The whole device sequence runs through the window's Dispatcher, because it shows
            // message boxes and the progress window. The outer catch only traces failures of the
            // Invoke call itself.
            parent.Dispatcher.Invoke(async () =>
            {
                try
                {
                USBDeviceViewModel device = null;

                // A null device collection and "no matching device" end the same way: an error
                // box, and the method returns.
                var devices = DeviceManager.Current.Devices;
                if (devices is not null)
                {
                    // Devices are connected one by one. The first one whose Model, Description or
                    // Manufacturer equals the setting, ignoring case, is chosen and the loop
                    // stops.
                    foreach (var dev in devices.ToList())
                    {
                        if (await DeviceManager.Current.ConnectDeviceAsync(dev))
                        {
                            if (dev.Model.Equals(Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) ||
                                dev.Description.Equals(Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase) ||
                                dev.Manufacturer.Equals(Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase))
                            {
                                device = dev;
                                break;
                            }
                        }
                    }

                    if (device is null || !device.IsConnected)
                    {
                        MessageBoxEx.Show(Properties.Resources.Text_NoDeviceConnected, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                else
                {
                    MessageBoxEx.Show(Properties.Resources.Text_NoDeviceConnected, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // This try is reached only after a device was chosen. That means the finally block
                // below always has a non-null device to disconnect.
                try
                {
                    if (!device.DirectoryExists(Properties.Settings.Default.SupportedDeviceGPXFolder))
                    {
                        MessageBoxEx.Show("Folder not found on target device: " + Properties.Settings.Default.SupportedDeviceGPXFolder, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var folder = device.GetDirectoryInfo(Properties.Settings.Default.SupportedDeviceGPXFolder);

                    // The key "ExportPOIsToDevice" ties Open, ReportProgress and Close to the same
                    // progress session, so all three calls must use the same string.
                    ProgressInfoManager.Current.Open(parent, 0, 1, 0, Properties.Resources.Progress_ExportingPOIsToDevice, true, "ExportPOIsToDevice");
                    ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_WritingFile + " " + filename, "ExportPOIsToDevice");
                    Thread.Sleep(100);

                    // The GPX is first written to a local temp file under the same name, and then
                    // its bytes are copied to the device.
                    var tempFilename = Path.Combine(PathHelper.GetTempFolder(), filename);

                    ExportPOIsCore(pois, tempFilename);

                    if (File.Exists(tempFilename))
                    {
                        // The target path on the device is built from the folder's FullName. If a
                        // file of that name already exists, a unique name is used so the existing
                        // file is not overwritten.
                        var fileName = Path.Combine(folder.FullName, filename);
                        if (device.FileExists(fileName))
                        {
                            fileName = device.GetUniqueFilename(fileName);
                        }

                        // The temp file is read fully into memory and uploaded from a
                        // MemoryStream. It is deleted afterwards.
                        device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFilename)), fileName);

                        if (File.Exists(tempFilename))
                        {
                            File.Delete(tempFilename);
                        }
                    }

                    ProgressInfoManager.Current.ReportProgress(Properties.Resources.Text_ExportFinished, "ExportPOIsToDevice");
                }
                finally
                {
                    // The device is disconnected and the progress window closed on every path
                    // after the folder check, including when the upload throws.
                    DeviceManager.Current.TryDisconnectDevice(device);

                    Thread.Sleep(100);
                    ProgressInfoManager.Current.Close(false, "ExportPOIsToDevice");
                }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ExportPOIsToDevice failed: {ex}", "Error");
                }
            });
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ExportPOIsToDevice failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Writes each POI as one GPX waypoint with its name, street address, description, comment,
    /// coordinates, type, attachment and a single link to its web site. FileMode.Create replaces
    /// any existing file.
    /// </summary>
    private static void ExportPOIsCore(List<PoiViewModel> pois, string filename)
    {
        using (var stream = new FileStream(filename, FileMode.Create))
        {
            var writer = new GpxWriter(stream);
            foreach (var poi in pois)
            {
                writer.WriteWayPoint(new GpxWayPoint
                {
                    Name = poi.Name,
                    Address = new GpxAddress
                    {
                        StreetAddress = poi.Address
                    },
                    Description = poi.Description,
                    Comment = poi.Comment,
                    Latitude = poi.Location.Latitude,
                    Longitude = poi.Location.Longitude,
                    Type = poi.Type,
                    Attachment = poi.Attachment,
                    Links =
                    {
                        new GpxLink
                        {
                            Href = poi.WebSite,
                        },
                    },
                });
            }

            // The writer is disposed explicitly while the stream is still open, before the using
            // block closes the stream.
            writer.Dispose();
        }
    }

    #endregion ASC Files

    /// <summary>
    /// Thins a route down to at most routingPointsMaximum points. It keeps a sample of the points
    /// and always ends with the original last point. Routes with two or fewer points are left
    /// unchanged.
    /// </summary>
    private static void SetNumberWayPointsToConfiguredMaximum(RouteViewModel routeViewModel, int routingPointsMaximum)
    {
        if (routeViewModel is not null && routeViewModel.RoutePoints is not null && routeViewModel.RoutePoints.Count > 2)
        {
            // A copy of the points is taken first, because the next step clears the live
            // collection inside the bulk update.
            var extraList = new List<EditGpxRoutePointViewModel>();
            extraList.AddRange(routeViewModel.RoutePoints);

            var numberRoutePoints = routeViewModel.RoutePoints.Count;

            routeViewModel.RunBulkUpdate(() =>
            {
                routeViewModel.RoutePoints.Clear();

                // The step is the point count divided by the maximum, rounded half away from zero.
                // For example, 50 points with a maximum of 10 give 5, and 25 points with a maximum
                // of 10 give 2.5, which rounds to 3.
                int final = (int)Math.Round((double)numberRoutePoints / (double)routingPointsMaximum, 0, MidpointRounding.AwayFromZero);

                // A route already shorter than half the maximum rounds to 0, for example 7 points
                // with a maximum of 20 give 0.35. The step is raised to 1 in that case.
                if (final == 0)
                {
                    final = 1;
                }

                var sublist = extraList.GetNth(final);
                foreach (var item in sublist)
                {
                    routeViewModel.RoutePoints.Add(item);

                    // Adding stops one short of the maximum, which leaves room for the final point
                    // added below.
                    if (routeViewModel.RoutePoints.Count == routingPointsMaximum - 1)
                    {
                        break;
                    }
                }

                // The original end point is always appended, so the thinned route still ends at
                // its destination. It may also already be in the sample, in which case it appears
                // twice.
                routeViewModel.RoutePoints.Add(extraList.Last());
            });
        }
    }

    /// <summary>
    /// On first export a track gets a new cache path, which is stored on the view model. Later
    /// exports then overwrite the same file.
    /// </summary>
    public static void ExportTrackToCache(TrackViewModel trackViewModel)
    {
        if (string.IsNullOrEmpty(trackViewModel.GpxSourceFilePath))
        {
            trackViewModel.GpxSourceFilePath = CachedFileHelper.GetCachedTrackFilePath();
        }

        ExportTrackCore(trackViewModel, trackViewModel.GpxSourceFilePath);
    }

    /// <summary>
    /// Always writes to a fresh cache path and returns it. The track's own GpxSourceFilePath is
    /// left as it is.
    /// </summary>
    public static string ExportTrackToCacheEx(TrackViewModel trackViewModel)
    {
        var file = CachedFileHelper.GetCachedTrackFilePath();
        ExportTrackCore(trackViewModel, file);
        return file;
    }

    /// <summary>
    /// Route version of ExportTrackToCache. The cache path is assigned once and reused on later
    /// exports.
    /// </summary>
    public static void ExportRouteToCache(RouteViewModel routeViewModel)
    {
        if (string.IsNullOrEmpty(routeViewModel.GpxSourceFilePath))
        {
            routeViewModel.GpxSourceFilePath = CachedFileHelper.GetCachedRouteFilePath();
        }

        ExportRouteToCacheCore(routeViewModel, routeViewModel.GpxSourceFilePath);
    }

    /// <summary>
    /// Writes the route to a fresh cache file and returns its path. GpxSourceFilePath is not
    /// changed.
    /// </summary>
    public static string ExportRouteToCacheEx(RouteViewModel routeViewModel)
    {
        var file = CachedFileHelper.GetCachedRouteFilePath();
        ExportRouteToCacheCore(routeViewModel, file);
        return file;
    }

    /// <summary>
    /// Asks the user for a .rov file and writes all the given routes into it as one GPX route. Each
    /// route is followed by an EOS separator point. Returns true only when the file was written,
    /// and false on an empty list, a cancelled dialog or no loadable route.
    /// </summary>
    public static bool CreateRoutingOverlay(MainWindow mainWindow, List<RouteViewModel> routes)
    {
        bool success = false;

        if (routes is null || routes.Count == 0)
        {
            return success;
        }

        var dialog = new SaveFileDialog
        {
            Title = Properties.Resources.Text_ExportTrackToGpxFile,
            Filter = Properties.Resources.Text_FilterRoutingOverlayRovAllFiles,
            DefaultExt = "rov",
            FileName = "Routing-Overlay.rov",
            CheckPathExists = true,
            InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastExportFolder),
        };

        // The save dialog's result is nullable. Only an explicit true continues, so a cancelled
        // dialog falls through and returns false.
        if (CommonDialogHelper.ShowDialog(dialog) == true)
        {
            var route = new GpxRoute
            {
                Name = "Routing Overlay",
            };

            // This one separator instance is added after every route. Its coordinates are left at
            // their defaults and only the Description marks it.
            var seperatorRoutePoint = new GpxRoutePoint
            {
                Description = "EOS"
            };

            // Only the first route that fails to load is remembered, and it is the one shown to
            // the user. A missing name is shown as "?".
            string failedHydrationName = null;
            foreach (var routeViewModel in routes)
            {
                // A null route or one whose source file cannot be reloaded is skipped. The overlay
                // is still built from the remaining routes.
                if (routeViewModel is null || !routeViewModel.EnsureHydrated())
                {
                    Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(CreateRoutingOverlay)}: " +
                        $"'{routeViewModel?.Name}' fehlt im Overlay - die Quelldatei liess sich nicht nachladen: " +
                        $"{routeViewModel?.GpxSourceFilePath}",
                        "Error");

                    if (failedHydrationName is null)
                    {
                        failedHydrationName = !string.IsNullOrEmpty(routeViewModel?.Name) ? routeViewModel.Name : "?";
                    }
                    continue;
                }

                // If any point has a calculated route, the calculated geometry is used instead of
                // the raw route points. Otherwise the plain route points are joined directly.
                if (routeViewModel.RoutePoints.Any(p => p.HasCalculatedRoute))
                {
                    foreach (var calculatedPoint in routeViewModel.CalculatedPoints)
                    {
                        var routePoint = new GpxRoutePoint
                        {
                            Longitude = calculatedPoint.Longitude,
                            Latitude = calculatedPoint.Latitude
                        };

                        route.RoutePoints.Add(routePoint);
                    }

                    // we need a 'zero seperator point
                    route.RoutePoints.Add(seperatorRoutePoint);
                }
                else
                {
                    foreach (var routePoint in routeViewModel.RoutePoints)
                    {
                        var localRoutePoint = new GpxRoutePoint()
                        {
                            Longitude = routePoint.Longitude,
                            Latitude = routePoint.Latitude
                        };

                        route.RoutePoints.Add(localRoutePoint);
                    }

                    // we need a 'zero seperator point
                    route.RoutePoints.Add(seperatorRoutePoint);
                }
            }

            // If every route failed, no file is written, the failure is reported, and the method
            // returns false.
            if (route.RoutePoints.Count == 0)
            {
                Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(CreateRoutingOverlay)}: " +
                    $"KEIN Overlay geschrieben - keine einzige Route liess sich nachladen.",
                    "Error");
                MainViewModel.Current?.ReportFailedHydration(failedHydrationName ?? "?");
                return false;
            }

            // The existing file is deleted first because the stream below uses CreateNew, which
            // throws if the file exists.
            if (File.Exists(dialog.FileName))
            {
                File.Delete(dialog.FileName);
            }

            using (var stream = new FileStream(dialog.FileName, FileMode.CreateNew))
            {
                using (var writer = new GpxWriter(stream))
                {
                    writer.WriteRoute(route);
                }

                success = true;
            }

            // A partial overlay is still reported, so the user learns that some route is missing
            // from the written file.
            if (failedHydrationName is not null)
            {
                MainViewModel.Current?.ReportFailedHydration(failedHydrationName);
            }
        }

        return success;
    }

    /// <summary>
    /// Builds an overlay from every segment of a track and writes it to a new GUID-named GPX file
    /// in the cache. Returns the path, or null for a null, invalid or unloadable track.
    /// </summary>
    public static string? CreateRoutingOverlay(MainWindow mainWindow, TrackViewModel track)
    {
        if (track is null || track.IsValid == false)
        {
            return null;
        }

        // Track Source-Datei fehlt (kaputter Auto-Save, fremder Cache o.ä.):
        // Punkte lassen sich nicht belegen. Niemals Leer-Overlay schreiben.
        if (!track.EnsureHydrated())
        {
            // Nothing is written when hydration fails. The caller only gets null and a trace
            // entry.
            Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(CreateRoutingOverlay)}: " +
                $"'{track.Name}' hat kein Overlay bekommen - die Quelldatei liess sich nicht nachladen: " +
                $"{track.GpxSourceFilePath}",
                "Error");
            return null;
        }

        var route = new GpxRoute();

        // A display colour is set only for a track with a single segment.
        if (track.Track.Segments.Count == 1)
        {
            route.DisplayColorHex = track.GetDisplayColorHex();
        }

        route.Name = "Routing Overlay " + track.Name;

        // Each segment gets its own closing separator, so a track with three segments produces
        // three EOS points.
        var seperatorRoutePoint = new GpxRoutePoint
        {
            Description = "EOS"
        };

        foreach (var segment in track.Track.Segments)
        {
            foreach (var trackPoint in segment.TrackPoints)
            {
                var localRoutePoint = new GpxRoutePoint
                {
                    Longitude = trackPoint.Longitude,
                    Latitude = trackPoint.Latitude
                };

                route.RoutePoints.Add(localRoutePoint);
            }

            // we need a 'zero seperator point
            route.RoutePoints.Add(seperatorRoutePoint);
        }

        // A new GUID name means CreateNew below does not collide with an existing cache file.
        var filename = Path.Combine(CachedFileHelper.GetCachePath(), Guid.NewGuid() + ".gpx");

        using (var stream = new FileStream(filename, FileMode.CreateNew))
        {
            using (var writer = new GpxWriter(stream))
            {
                writer.WriteRoute(route);
            }
        }

        return filename;
    }

    /// <summary>
    /// Same segment-by-segment overlay as the TrackViewModel overload, built from the current track
    /// selection, but without a display colour.
    /// </summary>
    public static string? CreateRoutingOverlay(MainWindow mainWindow, CurrentTrackViewModel track)
    {
        if (track is null || track.IsValid == false)
        {
            return null;
        }

        // If any track in the selection could not be loaded, no overlay is built at all. The first
        // unloadable track is reported to the user.
        if (track.HasIncompleteSelection)
        {
            Trace.WriteLine($"{nameof(GpxHelper)}.{nameof(CreateRoutingOverlay)}: " +
                $"KEIN Overlay - '{track.FirstUnloadableTrackName}' liess sich nicht nachladen.",
                "Error");
            MainViewModel.Current?.ReportFailedHydration(track.FirstUnloadableTrackName);
            return null;
        }

        var route = new GpxRoute();

        route.Name = "Routing Overlay " + track.Name;

        var seperatorRoutePoint = new GpxRoutePoint
        {
            Description = "EOS"
        };

        foreach (var segment in track.Track.Segments)
        {
            foreach (var trackPoint in segment.TrackPoints)
            {
                var localRoutePoint = new GpxRoutePoint
                {
                    Longitude = trackPoint.Longitude,
                    Latitude = trackPoint.Latitude
                };

                route.RoutePoints.Add(localRoutePoint);
            }

            // we need a 'zero seperator point
            route.RoutePoints.Add(seperatorRoutePoint);
        }

        var filename = Path.Combine(CachedFileHelper.GetCachePath(), Guid.NewGuid() + ".gpx");

        using (var stream = new FileStream(filename, FileMode.CreateNew))
        {
            using (var writer = new GpxWriter(stream))
            {
                writer.WriteRoute(route);
            }
        }

        return filename;
    }

    /// <summary>
    /// Builds an overlay from a route's calculated points only, with a single separator at the end
    /// and the route's colour. Returns the new cache file path, or null.
    /// </summary>
    public static string? CreateRoutingOverlay(MainWindow mainWindow, RouteViewModel route)
    {
        if (route is null || route.IsValid == false || route.CalculatedPoints is null)
        {
            return null;
        }

        var list = route.CalculatedPoints.ToList();
        // Two or fewer calculated points are treated as no calculated route, so null is returned.
        if (list.Count <= 2)
        {
            return null;
        }

        var r = new GpxRoute();
        r.Name = "Routing Overlay " + route.Name;

        var seperatorRoutePoint = new GpxRoutePoint
        {
            Description = "EOS"
        };

        foreach (var calculatedPoint in list)
        {
            var localRoutePoint = new GpxRoutePoint
            {
                Longitude = calculatedPoint.Longitude,
                Latitude = calculatedPoint.Latitude
            };

            r.RoutePoints.Add(localRoutePoint);
        }

        // we need a 'zero seperator point
        r.RoutePoints.Add(seperatorRoutePoint);

        var filename = Path.Combine(CachedFileHelper.GetCachePath(), Guid.NewGuid() + ".gpx");

        using (var stream = new FileStream(filename, FileMode.CreateNew))
        {
            using (var writer = new GpxWriter(stream))
            {
                // The colour is set before WriteRoute, so it is included in the written route.
                r.DisplayColorHex = ColorExtensions.GetHexString(route.Color);

                writer.WriteRoute(r);
            }
        }

        return filename;
    }

    /// <summary>
    /// Writes a routing overlay back to disk. customFilename is used when given, and the overlay's
    /// own Filename otherwise. An existing file is overwritten.
    /// </summary>
    public static void SaveRoutingOverlay(RoutingOverlayViewModel routingOverlay, string? customFilename = null)
    {
        var file = !string.IsNullOrEmpty(customFilename) ? customFilename : routingOverlay.Filename;
        // When this block is reached, no file name is available, so the method returns without
        // writing.
        if (string.IsNullOrEmpty(file))
        {
            if (routingOverlay is null || string.IsNullOrEmpty(routingOverlay.Filename) == true)
            {
                return;
            }

            if (Directory.Exists(Path.GetDirectoryName(routingOverlay.Filename)) == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(Path.GetFileName(routingOverlay.Filename)) == true)
            {
                return;
            }
        }

        // An overlay with two or fewer points is not saved.
        var list = routingOverlay.Points.ToList();
        if (list.Count <= 2)
        {
            return;
        }

        var r = new GpxRoute();
        r.Name = routingOverlay.Name;
        // A missing colour leaves DisplayColorHex null.
        r.DisplayColorHex = routingOverlay.Color.HasValue ? ColorHelper.ToHexString(routingOverlay.Color) : null;

        var seperatorRoutePoint = new GpxRoutePoint
        {
            Description = "EOS"
        };

        foreach (var point in list)
        {
            var localRoutePoint = new GpxRoutePoint
            {
                Longitude = point.Longitude,
                Latitude = point.Latitude
            };

            // A point at exactly 0,0 is taken as a segment break and written as the EOS separator.
            // For example, points A, B, (0,0), C, D are written as A, B, EOS, C, D, EOS.
            if (point.Latitude == 0 && point.Longitude == 0)
            {
                r.RoutePoints.Add(seperatorRoutePoint);
            }
            else
            {
                r.RoutePoints.Add(localRoutePoint);
            }
        }

        // we need a 'zero seperator point
        r.RoutePoints.Add(seperatorRoutePoint);

        // FileMode.Create replaces any existing file at this path.
        using (var stream = new FileStream(file, FileMode.Create))
        {
            using (var writer = new GpxWriter(stream))
            {
                writer.WriteRoute(r);
            }
        }
    }

    /// <summary>
    /// Returns each POI that lies within maxDistance of at least one track point. The POI must be
    /// in the current map view and pass the type and category filters. An empty or missing track
    /// gives an empty list.
    /// </summary>
    [SuppressMessage("Style", "IDE0019:Mustergleiche verwenden", Justification = "<Pending>")]
    public static List<POI> FindPOIsAlongTrack(MainViewModel mainViewModel, CurrentTrackViewModel track, double maxDistance, string typesCSV, string categoriesCSV)
    {
        var list = new List<POI>();

        if (track is null || track.TrackPoints is null || track.TrackPoints.Count == 0)
        {
            return list;
        }

        // An empty CSV turns its filter off. A POI with no type or category also passes the
        // matching filter.
        bool checkTypes = !string.IsNullOrEmpty(typesCSV);
        bool checkCategories = !string.IsNullOrEmpty(categoriesCSV);

        try
        {
            // Only POIs whose location rectangle intersects the visible map area are considered,
            // which keeps the pairwise distance loop below small.
            LocationRect mapRectangle = mainViewModel.Map.BoundingRectangle;

            var pointList = new List<POI>();

            var poiList = mainViewModel.DB.POIs.ToList();
            foreach (var poi in poiList)
            {
                var locationRect = GetLocationRect(poi);
                if (mapRectangle.Intersects(locationRect))
                {
                    // The check is string.Contains on the whole CSV text, so it is a substring
                    // test on the name and not a split into separate entries.
                    if (!checkTypes || poi.POIType is null || typesCSV.Contains(poi.POIType.Name))
                    {
                        if (!checkCategories || poi.POICategory is null || categoriesCSV.Contains(poi.POICategory.Name))
                        {
                            pointList.Add(poi);
                        }
                    }
                }
            }

            if (pointList.Count > 0)
            {
                // Every track point is compared with every remaining POI. The Contains check keeps
                // a POI from being added twice when several track points are close to it.
                foreach (GpxTrackPoint trackPoint in track.TrackPoints)
                {
                    foreach (var poi in pointList)
                    {
                        var gpxPoint = new GpxPoint { Latitude = poi.Latitude.Value, Longitude = poi.Longitude.Value };
                        var distance = trackPoint.GetDistanceFrom(gpxPoint);

                        if (distance <= maxDistance)
                        {
                            if (!list.Contains(poi))
                            {
                                list.Add(poi);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // If an exception is thrown, it is traced and the POIs found up to that point are
            // still returned.
            Trace.WriteLine($"Gpxhelper.{nameof(FindPOIsAlongTrack)} failed: {ex}", "Error");
        }

        return list;
    }

    /// <summary>
    /// Same search as FindPOIsAlongTrack, but POIs are selected by hashtag match instead of by type
    /// and category.
    /// </summary>
    [SuppressMessage("Style", "IDE0019:Mustergleiche verwenden", Justification = "<Pending>")]
    public static List<POI> FindPOIsAlongTrackByHashtagList(MainViewModel mainViewModel, CurrentTrackViewModel track, double maxDistance, string hashTags)
    {
        var list = new List<POI>();

        if (track is null || track.TrackPoints is null || track.TrackPoints.Count == 0)
        {
            return list;
        }

        // An empty hashtag list returns no POIs, instead of turning the filter off as an empty CSV
        // does in the other search.
        if (string.IsNullOrEmpty(hashTags))
        {
            return list;
        }

        try
        {
            var mapRectangle = mainViewModel.Map.BoundingRectangle;

            var pointList = new List<POI>();

            // POIs without hashtags are removed before the map-view test, so IsHashTagMatch is
            // never called on null.
            var poiList = mainViewModel.DB.POIs.ToList().Where(p => p.HashTags is not null).ToList();

            foreach (var poi in poiList)
            {
                var locationRect = GetLocationRect(poi);
                if (mapRectangle.Intersects(locationRect))
                {
                    if (poi.HashTags.IsHashTagMatch(hashTags) == true)
                    {
                        pointList.Add(poi);
                    }
                }
            }

            // The pairwise distance loop and de-duplication work as in FindPOIsAlongTrack.
            if (pointList.Count > 0)
            {
                foreach (GpxTrackPoint trackPoint in track.TrackPoints)
                {
                    foreach (var poi in pointList)
                    {
                        var gpxPoint = new GpxPoint { Latitude = poi.Latitude.Value, Longitude = poi.Longitude.Value };
                        var distance = trackPoint.GetDistanceFrom(gpxPoint);

                        if (distance <= maxDistance)
                        {
                            if (!list.Contains(poi))
                            {
                                list.Add(poi);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // On failure, the POIs matched so far are returned.
            Trace.WriteLine($"Gpxhelper.{nameof(FindPOIsAlongTrackByHashtagList)} failed: {ex}", "Error");
        }

        return list;
    }
}
