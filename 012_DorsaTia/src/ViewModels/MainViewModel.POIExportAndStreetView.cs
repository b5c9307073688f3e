/*
 * Exports POIs to device-oriented files, reacts to map pushpin clicks and Street View position
 * updates, and creates new POI records. The GPI and ASC export handlers share one pattern: read
 * the export directory from the settings (asking for one if it is empty), delete the files already
 * in it, group the POIs by category, and write one file per category. The TomTom handler instead
 * writes a single GPX file, converts it to OV2 and passes the result to the modal browser through
 * its shared FilePathList. The Street View handlers keep CurrentLocation, the map centre and up to
 * three pushpins in step with the browser. Both POI creation methods save to DB before they update
 * the POIs collection and the map.
 */
using GeoJSON.Net.Feature;
using DorsaTia.Core.Gpx;
using HtmlAgilityPack;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DorsaTia.Common;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Services;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using static System.Resources.ResXFileRef;
using Track = DorsaTia.DataModel.Track;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Methods

        /// <summary>
        /// Writes one GPI file per POI category and uploads each written file when a device is
        /// connected. Only files whose export returned a name are counted in the success message.
        /// </summary>
        void OnStartExportPOIsToGPIFiles(StartExportPOIsToDeviceMessage message)
        {
            try
            {
                // The guard checks the view model's own POIs even when the message carries its own
                // list, so an empty POIs collection ends the export silently.
                if ((POIs == null) || (POIs.Count() == 0))
                {
                    return;
                }

                if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                {
                    // The chosen folder is stored only in memory here. A cancelled dialog returns
                    // null, which ends the export.
                    Settings.Default.POIExportDirectory = GetPOIExportDirectoryName();
                    if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                    {
                        return;
                    }
                }

                // Deletes every top-level file in the folder, so files from an earlier export are
                // not uploaded again alongside the new ones.
                CleanupDirectory(Settings.Default.POIExportDirectory);

                // A message that carries POIs limits the export to them. Otherwise every loaded
                // POI is exported.
                List<PoiViewModel> poisToExport = (message.HasPOIs) ? message.POIs : POIs.ToList();

                int exportListCount = 0;
                int POICount = 0;

                // Sorting by name before grouping keeps the POIs inside each category group in
                // alphabetical order, because grouping keeps the order of the source sequence.
                var exportItems = from p in poisToExport
                                    .OrderBy(p => p.Name)
                                  group p by p.Category
                                      into gp
                                  select new { Category = gp.Key, Pois = gp.ToList() };

                foreach (var c in exportItems)
                {
                    // POIs without a category share the file named after
                    // Resources.Text_NoCategory. Characters that are not allowed in a file name
                    // are stripped before the name is used as a path.
                    string categoryName = FilenameHelper.RemoveInvalidCharactersFromFilename(c.Category != null ? c.Category : Resources.Text_NoCategory);

                    string outputFileName = null;
                    if (Settings.Default.POIExportSimpleFilenames)
                    {
                        // For example, category "Cafés" gives "Cafés.gpi" in the export folder.
                        // The dated form below gives a name such as
                        // "yyyy.MM.dd-POI-Export-[Cafés].gpi".
                        outputFileName = Path.Combine(Settings.Default.POIExportDirectory, categoryName + ".gpi");
                    }
                    else
                    {
                        outputFileName = Path.Combine(Settings.Default.POIExportDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-POI-Export-[" + categoryName + "].gpi");
                    }

                    // A null return means this category produced no file, so it is neither counted
                    // nor uploaded.
                    var returnedFileName = POIHelper.ExportPOIsToGPIFile(Parent, categoryName, c.Pois.ToList(), outputFileName);
                    if (returnedFileName != null)
                    {

                        exportListCount++;
                        POICount += c.Pois.Count();

                        if (IsDeviceConnected)
                        {
                            // Uploads the path built above, not returnedFileName.
                            POIHelper.UploadGPIToDevice(Parent, outputFileName);
                        }
                    }
                }
                // If no category produced a file, no dialog is shown at all.
                if (exportListCount > 0)
                {
                    MessageDialog.Show(this.Parent, string.Format(Resources.Message_POIsSuccessfullyExported, exportListCount, POICount));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the directory dialog or the cleanup, ends
                // the whole export with one error box. Files already written stay on disk.
                MessageBoxEx.Show(string.Format(Resources.Message_POIExportFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as the GPI export, but it writes ASC files through GpxHelper, passes the
        /// target device type on, and does not upload anything.
        /// </summary>
        void OnStartExportPOIsToASCFiles(StartExportPOIsToDeviceMessage message)
        {
            try
            {
                if ((POIs == null) || (POIs.Count() == 0))
                {
                    return;
                }

                if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                {
                    Settings.Default.POIExportDirectory = GetPOIExportDirectoryName();
                    if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                    {
                        return;
                    }
                }

                CleanupDirectory(Settings.Default.POIExportDirectory);

                List<PoiViewModel> poisToExport = (message.HasPOIs) ? message.POIs : POIs.ToList();

                int exportListCount = 0;
                int POICount = 0;

                var exportItems = from p in poisToExport
                                    .OrderBy(p => p.Name)
                                  group p by p.Category
                                      into gp
                                  select new { Category = gp.Key, Pois = gp.ToList() };

                foreach (var c in exportItems)
                {
                    // Counting happens before the file is written and does not depend on the
                    // export's outcome, so each category group adds one to exportListCount and its
                    // size to POICount.
                    exportListCount++;
                    POICount += c.Pois.Count();

                    string categoryName = FilenameHelper.RemoveInvalidCharactersFromFilename(c.Category != null ? c.Category : Resources.Text_NoCategory);

                    string outputFileName = null;
                    if (Settings.Default.POIExportSimpleFilenames)
                    {
                        outputFileName = Path.Combine(Settings.Default.POIExportDirectory, categoryName + ".asc");
                    }
                    else
                    {
                        outputFileName = Path.Combine(Settings.Default.POIExportDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-POI-Export-[" + categoryName + "].asc");
                    }

                    // An exception here skips the success message, because the loop is left for
                    // the catch block.
                    GpxHelper.ExportPOIsToASCFile(Parent, c.Pois.ToList(), outputFileName, message.POITargetDeviceType);
                }
                if (exportListCount > 0)
                {
                    MessageDialog.Show(this.Parent, string.Format(Resources.Message_POIsSuccessfullyExported, exportListCount, POICount));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(string.Format(Resources.Message_POIExportFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes only the files directly in the folder. Subfolders are left alone. A missing
        /// folder is a no-op, and a file that cannot be deleted is logged and skipped.
        /// </summary>
        void CleanupDirectory(string directoryName)
        {
            if (Directory.Exists(directoryName))
            {
                foreach (string existingFile in Directory.EnumerateFiles(directoryName))
                {
                    // Repeats the existence check just before deleting, because the enumeration
                    // runs lazily while files are being deleted.
                    if (File.Exists(existingFile))
                    {
                        try
                        {
                            File.Delete(existingFile);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Failed to delete file: " + existingFile + " Error: " + ex, "Error");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a folder picker and returns the chosen path, or null when the dialog does not end
        /// with Ok.
        /// </summary>
        string GetPOIExportDirectoryName()
        {
            CommonOpenFileDialog d = new CommonOpenFileDialog()
            {
                Title = Resources.Title_SelectExportDirectory,
                IsFolderPicker = true,
            };

            if (CommonDialogHelper.ShowDialog(d) == CommonFileDialogResult.Ok)
            {
                return d.FileName;
            }
            return null;
        }

        /// <summary>
        /// Builds an OV2 file from a GPX export and opens the planner website in the modal browser
        /// so that the file in FilePathList can be used there. Because the method is async void,
        /// the outer try block is its only error handling.
        /// </summary>
        async void OnStartExportPOIsToTomTomDeviceCore(StartExportPOIsToDeviceMessage message)
        {
            // Clears the shared list first, so files from an earlier run are never offered again
            // if this run stops early.
            ModalBrowserView2.FilePathList = null;

            try
            {
                // This handler only ever exports the POIs carried by the message. It does not fall
                // back to the POIs collection.
                if ((message.POIs == null) || (!message.POIs.Any()))
                {
                    return;
                }

                if (!IsGpsBabelInstalled)
                {
                    // Resets the sharing flag before showing the install hint, because no export
                    // will happen.
                    IsSharingActive = false;
                    ShowGpsBabelInstallHint();
                    return;
                }

                // Check if an output directory is set otherwise get new output directory
                if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                {
                    CommonOpenFileDialog d = new CommonOpenFileDialog()
                    {
                        Title = Resources.Title_ExportPOIs,
                        Multiselect = false,
                        IsFolderPicker = true,
                        InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.POIExportDirectory)
                    };

                    if (CommonDialogHelper.ShowDialog(d) != CommonFileDialogResult.Ok)
                    {
                        return;
                    }

                    Settings.Default.POIExportDirectory = d.FileName;
                    // Unlike the GPI and ASC exports, the chosen folder is saved to the settings
                    // right away.
                    Settings.Default.Save();
                }

                // The GPX file is a temporary step named "yyyy.MM.dd-POI-Export.gpx", so a second
                // export on the same day overwrites the first.
                string outputPath = Path.Combine(Settings.Default.POIExportDirectory, DateTime.Now.ToString("yyyy.MM.dd") + "-POI-Export.gpx");

                // Create temorary GPX file to convert to OV2

                try
                {
                    // A failed GPX export is only traced. The File.Exists check below then decides
                    // whether to go on.
                    await GpxHelper.ExportPOIsToGPXFileAsync(Parent, message.POIs.ToList(), outputPath, message.POITargetDeviceType, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"ExportPOIsToGPXFileAsync failed: {ex}", "Error");
                }

                if (File.Exists(outputPath))
                {
                    // The conversion returns the OV2 path or null. The result is added only if
                    // that file really exists.
                    string ovOutputFilePath = POIHelper.ConvertGPXToOV2(Parent, outputPath);
                    if ((ovOutputFilePath != null) && File.Exists(ovOutputFilePath))
                    {
                        if (ModalBrowserView2.FilePathList == null)
                        {
                            ModalBrowserView2.FilePathList = new List<string>();
                        }

                        ModalBrowserView2.FilePathList.Add(ovOutputFilePath);
                    }
                }

                // The browser opens only when at least one OV2 file was produced. Otherwise the
                // method ends without a message.
                if ((ModalBrowserView2.FilePathList != null) && (ModalBrowserView2.FilePathList.Count > 0))
                {
                    ModalBrowserView2.NavigateTo("TomTom PLan", $"https://plan.tomtom.com");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to export the POIs to the TomTom device: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Handles clicks on shortcut pushpins whose Tag is a '|'-separated string. The first part
        /// names a type and a "GUID=" part holds the key, for example
        /// "DorsaTia.DataModel.POI|GUID=abc". The matching POI, Track or Route is loaded from DB
        /// and shown in the info popup.
        /// </summary>
        void OnShortcutMouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is Pushpin)
                {
                    // A Tag that is not a string throws an InvalidCastException. A null Tag throws
                    // when it is split. Both land in the catch block.
                    string customData = (string)((sender as Pushpin).Tag);

                    // Type.GetType returns null for a name it cannot resolve. In that case none of
                    // the three branches below match and the click does nothing.
                    var type = Type.GetType(customData.Split(['|'], System.StringSplitOptions.RemoveEmptyEntries)[0]);

                    string guid = CSVHelper.TryGetString("GUID=", customData, ['|']);

                    // A Tag without a GUID part leaves nothing to look up, so the click is
                    // ignored.
                    if (!string.IsNullOrEmpty(guid))
                    {
                        if (type == typeof(POI))
                        {
                            POI poi = DB.POIs.FirstOrDefault(p => p.GUID == guid);
                            if (poi != null)
                            {
                                InfoPopupViewModel.DisplayInfos(poi);
                            }
                        }

                        if (type == typeof(Track))
                        {
                            Track track = DB.Tracks.FirstOrDefault(t => t.GUID == guid);
                            if (track != null)
                            {
                                InfoPopupViewModel.DisplayInfos(track);
                            }
                        }

                        if (type == typeof(DataModel.Route))
                        {
                            DataModel.Route route = DB.Routes.FirstOrDefault(r => r.GUID == guid);
                            if (route != null)
                            {
                                InfoPopupViewModel.DisplayInfos(route);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the clicked element: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Closes the popup as soon as the mouse leaves it.
        /// </summary>
        private void CodePopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Popup)
            {
                (sender as Popup).IsOpen = false;
            }
        }

        /// <summary>
        /// Parent.FindResource throws when no resource has this key, so templateName must exist in
        /// the parent's resources.
        /// </summary>
        void SetTemplateToPushpin(Pushpin pushpin, string templateName)
        {
            ControlTemplate tempControlTemplate = (ControlTemplate)Parent.FindResource(templateName);
            pushpin.Template = tempControlTemplate;
        }

        /// <summary>
        /// A null message or an empty URL is ignored. Otherwise the URL opens in the modal browser,
        /// titled with the application name.
        /// </summary>
        void OnOpenWebsite(OpenWebsiteMessage message)
        {
            try
            {
                if ((message == null) || string.IsNullOrEmpty(message.Url))
                {
                    return;
                }

                ModalBrowserView2.NavigateTo(MainViewModel.ApplicationName, message.Url);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open website: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Keeps the map in step with a Street View browser. A position change moves the map and
        /// the matching pushpin, while a bearing-only update just turns the orientation indicator.
        /// </summary>
        void OnStreetviewLocationChanged(StreetviewLocationChangedMessage message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }

                // Several senders are deliberately ignored: a raw WebView2, a browser view model
                // without focus, the POI power search browser, and the browser titled "Google
                // Maps". Their navigation must not move the main map.
                if (message.Sender is WebView2)
                {
                    return;
                }

                if ((message.Sender is BrowserViewModel2) && (!(message.Sender as BrowserViewModel2).IsFocused))
                {
                    return;
                }

                if (message.Sender is ModalBrowserView2)
                {
                    if ((message.Sender as ModalBrowserView2).InstanceName == "POIPowerSearchViewModel")
                    {
                        return;
                    }

                    if ((message.Sender as ModalBrowserView2).Title == "Google Maps")
                    {
                        return;
                    }
                }

                // Check if location changed only
                if (message.Location.IsMatch(CurrentLocation))
                {
                    StreetViewOrientationViewModel.ProcessBearing((int)message.Bearing);
                    return;
                }

                // CurrentLocation is updated here, before the match tests below, because those
                // tests read CurrentLocation.
                Map.Center = message.Location;
                CurrentLocation = message.Location;

                StreetViewOrientationViewModel.ProcessBearing((int)message.Bearing);

                // A valid track takes precedence over a route. The pushpin for the active one is
                // shown only while the location lies within 0.1 of it, and is removed otherwise.
                if ((CurrentTrack != null) && CurrentTrack.IsValid)
                {
                    if (!CurrentTrack.MatchesLocation(CurrentLocation, 0.1))
                    {
                        Map.TryRemovePushpin(this.StreetViewTrackPointPushpin);
                    }
                    else
                    {
                        Map.TryAddPushPin(this.StreetViewTrackPointPushpin);
                    }
                }
                else if ((CurrentRoute != null) && (CurrentRoute.IsValid))
                {
                    if (!CurrentRoute.MatchesLocation(CurrentLocation, 0.1))
                    {
                        Map.TryRemovePushpin(this.StreetViewRoutePointPushpin);
                    }
                    else
                    {
                        Map.TryAddPushPin(this.StreetViewRoutePointPushpin);
                    }
                }

                // When a track or route pushpin is on the map, its text and position are refreshed
                // and the plain Street View pushpin is removed, so only one marker shows the
                // position.
                if (Map.ContainsPushpin(this.StreetViewTrackPointPushpin) || Map.ContainsPushpin(this.StreetViewRoutePointPushpin))
                {
                    // Update content
                    if ((CurrentTrack != null) && CurrentTrack.IsValid)
                    {
                        // The point lookup uses a wider tolerance of 0.5 than the 0.1 used to show
                        // the pushpin, so a point is usually found once the pushpin is visible.
                        var gpxPoint = GpxPointHelper.TryGetFirstMatchingTrackPoint(CurrentLocation, CurrentTrack.TrackPoints, 0.5);
                        if (gpxPoint != null)
                        {
                            // The label holds the distance from the start, plus speed and
                            // elevation only when they are positive, plus the time. For example,
                            // distance 12.345, speed 0 and elevation 520 give "12.35 km\n520 m\n"
                            // followed by the time in HH:mm.
                            this.StreetViewTrackPointPushpin.Content = $"{gpxPoint.DistanceFromStart:0.##} km\n{(gpxPoint.Speed > 0 ? $"{gpxPoint.Speed:0.##} km/h\n" : "")}{((gpxPoint.Elevation > 0) ? $"{gpxPoint.Elevation:0.##} m\n" : "")}{gpxPoint.Time?.ToString("HH:mm")}";
                        }

                        // The pushpin moves even when no track point matched, in which case it
                        // keeps its previous text.
                        this.StreetViewTrackPointPushpin.Location = message.Location;
                    }
                    else if ((CurrentRoute != null) && (CurrentRoute.IsValid))
                    {
                        var routePoint = GpxPointHelper.TryGetFirstMatchingRoutePoint(CurrentLocation, CurrentRoute.RoutePoints?.ToList(), 0.1);
                        if (routePoint != null)
                        {
                            // For a point with a calculated route, the matching point on that
                            // calculated segment is used. Its distance is totalled over the
                            // route's calculated points up to that point.
                            if (routePoint.HasCalculatedRoute)
                            {
                                var calculatedRoutePoint = GpxPointHelper.TryGetFirstMatchingRoutePoint(CurrentLocation, routePoint.CurrentCalculatedRoute.RoutePoints.ToList(), 0.1);
                                if (calculatedRoutePoint != null)
                                {
                                    double? totalDistance = GpxPointHelper.GetTotalDistance(CurrentRoute.CalculatedPoints.ToList(), calculatedRoutePoint);
                                    this.StreetViewRoutePointPushpin.Content = $"Calculated\n{(totalDistance.IsValid() ? $"{totalDistance.Value:0.##} Km\n" : "" )}{(calculatedRoutePoint.Elevation.IsValid() ? $"{calculatedRoutePoint.Elevation:0.##} m\n" : "")}{calculatedRoutePoint.Time?.ToString("HH:mm")}";
                                }
                                else
                                {
                                    // With no calculated point nearby, the label falls back to the
                                    // route point's name (at most 16 characters), its positive
                                    // elevation and its time.
                                    this.StreetViewRoutePointPushpin.Content = $"{(routePoint.Name?.MaxFirstChars(16))}\n{(routePoint.Elevation > 0 ? $"{routePoint.Elevation:0.##} m\n" : "")}{routePoint.Time?.ToString("HH:mm")}";
                                }
                            }
                            else
                            {
                                this.StreetViewRoutePointPushpin.Content = $"{(routePoint.Name?.MaxFirstChars(16))}\n{(routePoint.Elevation > 0 ? $"{routePoint.Elevation:0.##} m\n" : "")}{routePoint.Time?.ToString("HH:mm")}";
                            }
                        }
                        
                        this.StreetViewRoutePointPushpin.Location = message.Location;
                    }

                    Map.TryRemovePushpin(this.StreetViewPushpin);

                }
                else
                {
                    // The plain pushpin is moved and shown only if it already has a location.
                    // OnOpenLocationInStreetView clears that location, so after that call this
                    // branch returns without showing it.
                    if ((this.StreetViewPushpin == null) || (this.StreetViewPushpin.Location == null))
                    {
                        return;
                    }

                    this.StreetViewPushpin.Location = message.Location;
                    Map.TryAddPushPin(this.StreetViewPushpin);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OnStreetviewLocationChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Opens Street View at the given location. It clears and removes the plain pushpin, makes
        /// Street View the active view, and sets the URL that the browser binds to.
        /// </summary>
        void OnOpenLocationInStreetView(OpenLocationInStreetViewMessage message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }

                StreetViewPushpin.Location = null;

                if (Map.Children.Contains(this.StreetViewPushpin))
                {
                    Map.Children.Remove(this.StreetViewPushpin);
                }
                CurrentLocation = message.Location;

                // The hotel map and the database view are switched off before Street View is
                // switched on, so only one of these views is active.
                if (IsHotelMapActive)
                {
                    IsHotelMapActive = false;
                }

                if (IsDatabaseViewActive)
                {
                    IsDatabaseViewActive = false;
                }

                if (!IsStreetViewActive)
                {
                    IsStreetViewActive = true;
                }

                // The format uses invariant culture, so a dot is always the decimal mark. The
                // comma in the format adds group separators, which latitudes and longitudes never
                // need. For example, 48.1372 and 11.5756 become "48.137200,11.575600".
                string loaction = message.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + message.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                // The heading argument is formatted as 0, so the URL carries "cbp=11,0,0,0,0".
                StreetViewUrl = "https://maps.google.com/?cbll=" + loaction + string.Format("&cbp=11,{0},0,0,0&layer=c", 0);
                IsStreetViewUrlValid = true;
                // The change is raised here by hand. Without it, bindings to IsStreetViewUrlValid
                // would miss the new value.
                OnPropertyChanged("IsStreetViewUrlValid");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OnOpenLocationInStreetView failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Creates a POI at the location, fills in the name, address, website and coordinates from
        /// a reverse lookup, saves it, and opens the editor. The POI is returned only when the
        /// editor reports success.
        /// </summary>
        async Task<POI> CreatePOIFromLocationAsync(Location location, string name = null, string url = null)
        {
            try
            {
                // A null or invalid location creates nothing and returns null.
                if ((location == null) || (!location.IsValid()))
                {
                    return null;
                }

                POI newPoi = DB.POIs.Create();
                newPoi.GUID = System.Guid.NewGuid().ToString();

                WayPointResolver wayPointResolver = new WayPointResolver();
                PoiViewModel location2 = await wayPointResolver.TryFindPOILocationAsync(location.Latitude, location.Longitude);
                if (location2 != null)
                {
                    newPoi.Name = location2.Name;
                    newPoi.Address = location2.Address;
                    newPoi.WebSite = location2.WebSite;
                    newPoi.Latitude = location2.Location?.Latitude;
                    newPoi.Longitude = location2.Location?.Longitude;
                }

                // The clicked coordinates are kept whenever the lookup returned nothing or a
                // location that is not valid.
                if ((location2 == null) || (!location2.Location.IsValid()))
                {
                    newPoi.Latitude = location.Latitude;
                    newPoi.Longitude = location.Longitude;
                }

                DB.POIs.Add(newPoi);
                // The POI is saved before the editor opens. If EditPOI returns false, the method
                // returns null but the saved record stays in the database.
                DB.SaveChanges();

                if (this.DatabaseViewModel.EditPOI(newPoi))
                {
                    IsPOIsVisible = true;
                    // IsPOIsVisible is set before DisplayPOIsOnMap runs, so the refreshed map
                    // shows the new POI.
                    DisplayPOIsOnMap(null);
                    return newPoi;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to create POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return null;
        }

        /// <summary>
        /// Creates and saves a POI from the given fields. It returns a PoiViewModel only when the
        /// new POI was also added to the POIs collection, and returns null otherwise.
        /// </summary>
        PoiViewModel CreatePOI(string poiType, string poiCategory, Location location, string name, string address, string url, string description, string comment, bool tryFindStreetViewImage)
        {
            PoiViewModel resultModel = null;

            try
            {
                if ((location == null) || (!location.IsValid()))
                {
                    return null;
                }

                POI newPoi = DB.POIs.Create();
                newPoi.GUID = Guid.NewGuid().ToString();
                newPoi.Name = name;
                newPoi.Latitude = location.Latitude;
                newPoi.Longitude = location.Longitude;
                newPoi.Address = address;
                newPoi.WebSite = url;
                newPoi.Description = description;
                newPoi.Comment = comment;
                // The type and category managers return an existing entry or add a new one. Each
                // name passed in therefore ends up as a stored type or category.
                newPoi.POIType = Managers.POITypeManager.Current.GetItemAddIfNotExists(poiType);
                newPoi.POICategory = Managers.POICategoryManager.Current.GetItemAddIfNotExists(poiCategory);

                if (tryFindStreetViewImage)
                {
                    // The image lookup runs before the save, so anything it sets on newPoi is
                    // stored with it.
                    StreetSideImageHelper.TryFindStreetSideImageByGUID(newPoi);
                }

                DB.POIs.Add(newPoi);
                DB.SaveChanges();

                // The POI is always saved, but it is added to the collection and map only when no
                // loaded POI matches the location. A duplicate at the same location is therefore
                // saved yet returns null.
                if (!POIs.Any(p => p.Location.IsMatch(location)))
                {
                    IsPOIsVisible = true;
                    resultModel = new PoiViewModel(newPoi);
                    POIs.Add(resultModel);
                    DisplayPOIsOnMap(null);
                }

                return resultModel;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to create POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return null;
        }

        #endregion
    }
}
