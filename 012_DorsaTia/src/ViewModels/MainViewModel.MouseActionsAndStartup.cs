/*
 * Handles the main view model's map actions and the restore of the last session at startup.
 * Messages and mouse actions delete selected tracks or routes, refresh the database view, add
 * POIs, zoom, clear calculated routes and open the location search dialog. Startup file arguments
 * go to GPX, vCard, message or photo import, chosen by file extension. TryRestoreLastSettings
 * copies Settings.Default into view state in a set order: flags, layout, loaded tracks and routes,
 * then the map display that depends on selection. Its finally block clears the init flags, sets
 * the map mode and sends a completion message even when the restore fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using Task = System.Threading.Tasks.Task;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Deletes every selected track if any track is selected. Otherwise it deletes a route only
        /// when exactly one route is selected. Exceptions are written to the trace as errors and do
        /// not propagate to the message sender.
        /// </summary>
        private void OnDeleteRouteOrTrack(DeleteRouteOrTrackMessage message)
        {
            try
            {
                if (Tracks?.Any(t => t.IsSelected) == true)
                {
                    // ToList takes a snapshot of the GUIDs, so the delete loop does not depend on
                    // any change the deletes make to Tracks.
                    var guids = Tracks.Where(t => t.IsSelected).Select(t => t.GUID).ToList();
                    if (guids.Any())
                    {
                        foreach (var guid in guids)
                        {
                            ExecuteDeleteTrack(guid);
                        }
                    }
                    // Returning here means selected routes are left alone whenever at least one
                    // track was selected in the same call.
                    return;
                }

                // The count must be exactly 1, so nothing is deleted when two or more routes are
                // selected, or none.
                if (Routes?.Count(r => r.IsSelected) == 1)
                {
                    var guids = Routes.Where(t => t.IsSelected).Select(t => t.GUID).ToList();
                    if (guids.Any())
                    {
                        foreach (var guid in guids)
                        {
                            ExecuteDeleteRoute(guid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnDeleteRouteOrTrack failed: {ex}", "Error");
            }
        }

        private void OnRefreshDatabaseView(RefreshDatabaseViewMessage message)
        {
            // Refreshes only while the database view is active or undocked. The icon, type and
            // category managers are refreshed first, so the view reloads against their current
            // data.
            if (IsDatabaseViewActive || DatabaseViewModel.IsUndocked)
            {
                POIIconManager.Current.Refresh();
                POITypeManager.Current.Refresh();
                POICategoryManager.Current.Refresh();

                DatabaseViewModel.RefreshView();
            }
        }

        private void ShowTrackVersions()
        {
            // Each call flips the flag, so two calls in a row bring the panel back to its first
            // state; ShowRouteVersions below works the same way for routes.
            IsTrackVersionsViewVisible = !IsTrackVersionsViewVisible;
        }

        private void ShowRouteVersions()
        {
            IsRouteVersionsViewVisible = !IsRouteVersionsViewVisible;
        }

        private void UpdateQuickRouting()
        {
            // Keeps the popup and QuickRoutingManager in step with IsQuickRoutingActive; on
            // opening, the manager gets this view model.
            if (IsQuickRoutingActive)
            {
                QuickRoutingPopupViewModel.IsOpen = true;
                QuickRoutingManager.Current.Open(this);
            }
            else
            {
                QuickRoutingPopupViewModel.IsOpen = false;
                QuickRoutingManager.Current.Close();
            }
        }

        private void OnMapTouchCapture(MapTouchCaptureMessage message)
        {
        }

        private async Task MouseActionAddPOIAsync(RouteMouseActionMessage message)
        {
            // Creates a POI at the clicked map location and passes null for the two optional
            // arguments.
            await CreatePOIFromLocationAsync(message.Location, null, null);
        }

        private async Task MouseActionAddPOIFromRoutePointAsync(RouteMouseActionMessage message)
        {
            // Does nothing unless the current route is valid. FirstOrDefault takes the first point
            // in list order that is in range, not the nearest one. CurrentRoutePoint is used as a
            // fallback only while it still belongs to CurrentRoute.RoutePoints, so a point left
            // over from another route is never used.
            if (CurrentRoute.IsValid)
            {
                // Zuerst: versuche, den nächstgelegenen Routenpunkt im 100-m-Umkreis zu finden.
                var routePoint =
                    CurrentRoute.RoutePoints.FirstOrDefault(p => p.IsInRange(message.Location, 0.1))
                    ?? ((CurrentRoutePoint != null && CurrentRoute.RoutePoints.Contains(CurrentRoutePoint)) ? CurrentRoutePoint : null);

                if (routePoint != null)
                {
                    var wayPointResolver = new WayPointResolver();

                    // Turns POI display on before the POI is created.
                    IsPOIsVisible = true;

                    var streetViewUrl = StreetViewHelper.CreateURLFromLocation(routePoint.Location);
                    // A failed address lookup is allowed: with a null result, the country and
                    // description passed below are null and the POI is still created.
                    var address = await wayPointResolver.TryFindAddressAsync(routePoint.Location);
                    // An unnamed point numbered 3 on a route called "Alps" gives the name "Alps
                    // #3".
                    var name = !string.IsNullOrEmpty(routePoint.Name)
                        ? routePoint.Name
                        : $"{CurrentRoute.Name} #{routePoint.Number}";
                    var description = address?.FormattedAddress;
                    // The POI gets the "Routing" category and copies the description and comment
                    // of the underlying GPX route point, with a Street View image lookup
                    // requested.
                    var poi = CreatePOI(
                        "Routing",
                        address?.CountryRegion,
                        routePoint.Location,
                        name,
                        description,
                        streetViewUrl,
                        routePoint.RoutePoint?.Description,
                        routePoint.RoutePoint?.Comment,
                        tryFindStreetViewImage: true);

                    // The link from the route point to the POI's GUID is written only when
                    // CreatePOI returned a POI.
                    if (poi != null)
                    {
                        // Verknüpfung: Routenpunkt → POI
                        routePoint.RoutePoint.PoiGuid = poi.GUID;
                    }
                }
                else
                {
                    // When no point qualifies, no POI is created and only a trace warning is
                    // written.
                    Trace.WriteLine($"MouseActionAddPOIFromRoutePoint: kein Routenpunkt im Umkreis von 100 m um {message.Location?.Latitude}, {message.Location?.Longitude} und kein CurrentRoutePoint - POI nicht erstellt.", "Warning");
                }
            }
        }

        private async Task MouseActionCreateRouteAsync(RouteMouseActionMessage message)
        {
            await ExecuteCreateRouteCommandAsync(message.Location);
        }

        private void MouseActionZoomIn(RouteMouseActionMessage message)
        {
            // Centers on the click and jumps to a fixed zoom of 15. MouseActionZoomOut uses 10, so
            // both set an absolute zoom level rather than a step.
            Map.Center = message.Location;
            Map.ZoomLevel = 15d;
        }

        private void MouseActionZoomOut(RouteMouseActionMessage message)
        {
            Map.Center = message.Location;
            Map.ZoomLevel = 10d;
        }

        private void MouseActionClearCalculatedRoutes()
        {
            // Does nothing when there is no current route or it has no points. Otherwise it clears
            // calculated routes on every point that has them, redraws the route, and raises
            // CanCreateRoutingOverlay so bound UI checks again whether an overlay can be made.
            if (CurrentRoute != null)
            {
                if (CurrentRoute.RoutePoints.Count > 0)
                {
                    foreach (var routePoint in CurrentRoute.RoutePoints.Where(p => p.HasCalculatedRoutes))
                    {
                        routePoint.ClearCalculatedRoutes();
                    }

                    DisplayRouteOnMap(CurrentRoute);

                    CurrentRoute.OnPropertyChanged(nameof(CurrentRoute.CanCreateRoutingOverlay));
                }
            }
        }

        private void OpenLocationSearchDialog()
        {
            try
            {
                // Works only for a valid current route with at least one selected point. When
                // several points are selected, First picks the earliest one in list order.
                if (CurrentRoute != null && CurrentRoute.IsValid)
                {
                    if (CurrentRoute.RoutePoints.Any(p => p.IsSelected))
                    {
                        var view = new LocationSearchView();
                        view.Owner = Parent;
                        var routePoint = CurrentRoute.RoutePoints.First(p => p.IsSelected);

                        view.DataContext = new LocationSearchViewModel(view.locationSearchMap, routePoint, null, null);
                        view.ShowDialog();
                        // ShowDialog is modal, so ModifiedRoutePoints is read only after the
                        // dialog has closed.
                        if (view.DataContext.ModifiedRoutePoints.Count > 0)
                        {
                            foreach (var modifiedRoutePoint in view.DataContext.ModifiedRoutePoints)
                            {
                                // For each modified point, the calculated routes of the point
                                // before it are cleared. The whole route is then queued for
                                // recalculation once, not once per modified point.
                                var previousRoutePoint = CurrentRoute.RoutePoints.GetPrevious(modifiedRoutePoint);
                                if (previousRoutePoint != null && previousRoutePoint.HasCalculatedRoute)
                                {
                                    previousRoutePoint.ClearCalculatedRoutes();
                                }
                            }

                            RoutingManager.Current.CalculateRouteQueued(CurrentRoute, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the dialog, is shown to the user in a message box
                // owned by Parent.
                MessageBoxEx.Show(Parent, $"Location search failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the route point picked in the dialog, which runs in create-new-route mode. It
        /// returns null when the dialog is cancelled or an exception occurs.
        /// </summary>
        private EditGpxRoutePointViewModel CreateInitialPointOfNewRoute(Location initialLocation)
        {
            try
            {
                var view = new LocationSearchView();
                view.Owner = Parent;
                var routePoint = new EditGpxRoutePointViewModel(initialLocation);
                // When the current route already has points, the search starts from its last point
                // instead of initialLocation.
                if (CurrentRoute?.RoutePoints?.Count >= 1)
                {
                    var lastRoutePoint = CurrentRoute.RoutePoints.LastOrDefault();
                    if (lastRoutePoint != null)
                    {
                        routePoint = new EditGpxRoutePointViewModel(lastRoutePoint.Location);
                    }
                }

                var viewModel = new LocationSearchViewModel(view.locationSearchMap, routePoint, null, null);
                viewModel.IsCreateNewRoute = true;
                view.DataContext = viewModel;
                var result = view.ShowDialog();
                // ShowDialog returns a bool?, and only an explicit true counts: false or null
                // falls through to the null return.
                if (result == true)
                {
                    return viewModel.RoutePoint;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, $"Location search failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        private void OnTaskFinished(TaskFinishedMessage obj)
        {
            // Makes WPF run the CanExecute checks of its commands again, because a finished
            // background task raises no input event that would trigger this on its own.
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnTrackPointsChanged(TrackPointItemsChangedMessage message)
        {
            // Applies the item change to the current track and redraws it; there is no null check
            // on CurrentTrack here.
            CurrentTrack.UpdateTrackPoints(message);

            DisplayTrackOnMap(CurrentTrack);
        }

        private void OnRoutePointsChanged(RoutePointItemsChangedMessage message)
        {
            try
            {
                // Syncs CurrentRoutePoint with the route's selected point; it becomes null when
                // there is no current route. The redraw centers the map only when the message asks
                // for it.
                CurrentRoutePoint = CurrentRoute?.SelectedRoutePoint;
                DisplayRouteOnMap(CurrentRoute, message.SetMapCenter);


                if (CurrentRoute != null)
                {
                    OnPropertyChanged(nameof(HasCalculatedPoints));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnRoutePointsChanged failed: {ex}", "Error");
            }
        }

        internal bool TryOpenStartupArguments()
        {
            // Returns false in every case; opening the files is handled by
            // TryOpenStartupArgumentsAsync.
            return false;
        }

        /// <summary>
        /// Picks one import kind by priority: GPX, then vCard, then message files, then photos.
        /// With "a.gpx" and "b.jpg" as arguments, only a.gpx is read. Extensions are matched
        /// case-insensitively through ToLower. The presence check uses filenames, but the files
        /// imported are the matching entries of StartupHelper.StartupArguments. As async void, the
        /// caller cannot await it or catch its exceptions.
        /// </summary>
        internal async void TryOpenStartupArgumentsAsync(string[] filenames)
        {
            if (filenames != null && filenames.Any(a => a.ToLower().EndsWith(".gpx")))
            {
                await ReadAdditionalGpxFilesCoreAsync(StartupHelper.StartupArguments.Where(a =>
                        a.ToLower().EndsWith(".gpx"))
                    .ToArray(), GpxDataTypeEnum.Undefined);
            }
            else if (filenames != null && filenames.Any(a => a.ToLower().EndsWith(".vcf")))
            {
                ImportVCardsAsync(StartupHelper.StartupArguments.Where(a =>
                    a.ToLower().EndsWith(".vcf")).ToArray());
            }
            else if (filenames != null && filenames.Any(a => a.ToLower().EndsWith(".msg")))
            {
                ImportMsgFilesAsync(StartupHelper.StartupArguments.Where(a =>
                    a.ToLower().EndsWith(".msg")).ToArray());
            }
            else
            {
                // Also reached when no argument has one of the three extensions; ImportPhotos
                // filters out the image files itself.
                ImportPhotos(filenames);
            }
        }

        internal void ImportPhotos(string[] filenames)
        {
            List<string> supportedPictureFormats = new List<string>()
            {
                ".jpg", ".jpeg", ".heic",
                ".bmp", ".png"
            };

            // Path.GetExtension keeps the dot and is lowercased, so "IMG_01.JPG" yields ".jpg" and
            // matches, while a name with no extension yields an empty string and is dropped.
            var image_filenames = filenames.Where(a => supportedPictureFormats.Contains(Path.GetExtension(a)?.ToLowerInvariant())).ToArray();
            if (image_filenames != null && image_filenames.Any())
            {
                // The photos are read into DB before DisplayPhotosPOIOnMap looks their POIs up
                // there by name.
                ImageHelper.ReadPhotosAsync(image_filenames, DB).SyncResult();

                DisplayPhotosPOIOnMap(image_filenames);
            }
        }

        /// <summary>
        /// Looks up each photo's POI in DB by its bare file name, so "photos\a.jpg" is matched as
        /// "a.jpg". A view model and pushpin are added only when no shown POI has that name, so
        /// importing the same photo again adds no second pin. Errors are traced without a category.
        /// </summary>
        private void DisplayPhotosPOIOnMap(string[] filenames)
        {
            try
            {
                foreach (var filename in filenames)
                {
                    var name = Path.GetFileName(filename);
                    var poi = DB.POIs.FirstOrDefault(p => p.Name == name);
                    if (poi != null && !POIs.Any(p => p.Name == poi.Name))
                    {
                        var poiViewModel = new PoiViewModel(poi);

                        POIs.Add(poiViewModel);

                        Map.TryAddPushPin(poiViewModel.Pushpin);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DisplayPhotoPOIOnMap failed: {ex}");
            }
        }

        /// <summary>
        /// Liefert die "Neuerungen"-URL anhand der aktuell eingestellten UI-Sprache.
        /// </summary>
        private static string GetWhatsNewUrl()
        {
            // Picks the page for six specific UI cultures; any other culture value gets the
            // default English page.
            switch (Settings.Default.CurrentUICulture)
            {
                case "de-DE":
                    return "https://www.tour-planner.example/version-8x/";

                case "fr-FR":
                    return "https://www.tour-planner.example/fr/version-8x-2/";

                case "es-ES":
                    return "https://www.tour-planner.example/es/version-8-x-2/";

                case "it-IT":
                    return "https://www.tour-planner.example/it/version-8-x-3/";

                case "pt-PT":
                    return "https://www.tour-planner.example/pt/version-8-x-4/";

                case "nl-NL":
                    return "https://www.tour-planner.example/nl/version-8-x-5/";

                default:
                    return "https://www.tour-planner.example/en/version-8-x/";
            }
        }

        /// <summary>
        /// Öffnet die (sprachabhängige) Internet-Seite mit den letzten Neuerungen.
        /// </summary>
        private static void OpenWhatsNewPage()
        {
            var url = GetWhatsNewUrl();
            try
            {
                // Passes the URL to Process.Start; a failure is only traced as a warning and not
                // shown to the user.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OpenWhatsNewPage failed for '{url}': {ex}", "Warning");
            }
        }

        /// <summary>
        /// Restores the last session's state into this view model. It is async void, so callers
        /// cannot await it, and everything in it runs under IsInitializing.
        /// </summary>
        internal async void TryRestoreLastSettings()
        {
            try
            {
                StartupTiming.Mark("TryRestoreLastSettings: Beginn");
                // Flagge sofort hochsetzen, damit nachkommende PropertyChanged-Events (z. B. von
                // vorbereitenden Context-Service-Aufrufen) nicht bereits in OnPropertyChanged landen.
                IsInitializing = true;

                // Only on the initial startup, and only if the auto-settings file exists, the
                // What's New page opens and those settings are imported before any other value
                // below is read from Settings.Default.
                if (Settings.Default.IsInitialApplicationStartup)
                {
                    if(File.Exists(PathHelper.GetAutoSettingsFilename()))
                    {
                        // Einmalig beim ersten Programmstart nach einer (Major-/Minor-)Aktualisierung
                        // die "Neuerungen"-Info-Seite im Browser zeigen, anschließend die letzten
                        // gültigen Einstellungen (*.tmf) wiederherstellen.
                        OpenWhatsNewPage();
                        SettingsHelper.ImportSettingsCore(this, PathHelper.GetAutoSettingsFilename());
                    }
                }

                StartupTiming.Measure("DeviceManager.Open", () => DeviceManager.Current.Open());

                UIZoomFactor = Settings.Default.UIZoomFactor;
                // Zoom factors outside 0.5 to 2.0 are reset: a stored 2.5 becomes 1.0, while 0.5
                // and 2.0 are kept.
                if (UIZoomFactor < 0.5 || UIZoomFactor > 2.0)
                {
                    UIZoomFactor = 1.0; // "Reset"
                }
                ValidateUIZoomFactor();
                // Die Verbindungen der Start-Route(n) sollen nicht berechnet werden, deshalb kurz den Modus ausschalten
                var isConnectedRoutesEnabled = Settings.Default.IsConnectedRoutesEnabled;
                // The user's value is saved in isConnectedRoutesEnabled and written back near the
                // end of the try block.
                Settings.Default.IsConnectedRoutesEnabled = false;

                // A skip factor below 1 is raised to 1, so a stored 0 becomes 1.
                if (Settings.Default.VideoAnimationSkipFactor < 1)
                {
                    Settings.Default.VideoAnimationSkipFactor = 1;
                }

                // The default animation symbol is set only when the icon file exists in the Icons
                // folder under the application base directory.
                if (string.IsNullOrEmpty(Settings.Default.CurrentAnimationSymbol))
                {
                    var filename = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons"), "No Symbol.png");
                    if (File.Exists(filename))
                    {
                        Settings.Default.CurrentAnimationSymbol = filename;
                    }
                }

                SettingsViewModel.IsInstantSharingEnabledOneDrive = Settings.Default.IsInstantSharingEnabledOneDrive;
                SettingsViewModel.IsInstantSharingEnabledGoogleDrive = Settings.Default.IsInstantSharingEnabledGoogleDrive;
                SettingsViewModel.InstantSharingLocationGoogleDrive = Settings.Default.InstantSharingLocationGoogleDrive;
                SettingsViewModel.IsInstantSharingEnabledICloudDrive = Settings.Default.IsInstantSharingEnabledICloudDrive;

                SettingsViewModel.IsLocationServicesEnabled = Settings.Default.IsLocationServicesEnabled;
                SettingsViewModel.HomeLocation = Settings.Default.HomeLocation;
                SettingsViewModel.HomeAddress = Settings.Default.HomeAddress;
                // The home location is parsed from its formatted string into the field myLocation,
                // not through the MyLocation property, and the home pushpin then reads it back
                // through MyLocation.
                if (!string.IsNullOrEmpty(SettingsViewModel.HomeLocation))
                {
                    myLocation = LocationHelper.FromFormattedString(Settings.Default.HomeLocation);
                    HomePushpin.Location = MyLocation;
                }

                // The GPSBabel folder is looked up with TryFindGetGpsBabelFolder rather than read
                // from Settings.
                SettingsViewModel.GPSBabelFolder = TryFindGetGpsBabelFolder();
                SettingsViewModel.RoutingMinimumDistance = Settings.Default.RoutingMinimumDistance;
                IsPushpinsEnabled = Settings.Default.IsPushpinsEnabled;
                IsPOIsVisible = Settings.Default.IsPOIsVisible;
                IsSpeedMappingActive = Settings.Default.IsSpeedMappingActive;
                IsElevationMappingActive = Settings.Default.IsElevationMappingActive;
                // An invalid stored POI search distance is replaced with 10.
                if (!Settings.Default.POISearchDistance.IsValid())
                {
                    Settings.Default.POISearchDistance = 10d;
                }

                // GridLength.Auto in settings means no saved value. For the map height, the
                // fallback is the parent window height minus 35 in star units, so an 800-high
                // window gives 765*.
                if(Settings.Default.ActionButtonGridHeight != GridLength.Auto)
                {
                    ActionButtonGridHeight = Settings.Default.ActionButtonGridHeight;
                }
                
                if (Settings.Default.MapHeight != GridLength.Auto)
                {
                    MapHeight = Settings.Default.MapHeight;
                }
                else
                {
                    MapHeight = new GridLength(Parent.ActualHeight - 35, GridUnitType.Star);
                }

                if (Settings.Default.GridSplitterHeight != GridLength.Auto)
                {
                    GridSplitterHeight = Settings.Default.GridSplitterHeight;
                }
                else
                {
                    // With no saved splitter height, the splitter is set to 0 pixels.
                    GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                }

                // ToEnum is given Thin and Solid as fallbacks for the stored thickness and
                // opacity.
                StrokeThickness = Settings.Default.StrokeThickness.ToEnum(StrokeThicknessEnum.Thin);
                StrokeOpacity = Settings.Default.StrokeOpacity.ToEnum(StrokeOpacityEnum.Solid);

                StartupTiming.Mark("vor RestoreLastLoadedTracksAndRoutes");
                // Awaited so that tracks and routes are loaded before the Street View, overlay and
                // selection steps below, which read Tracks and Routes.
                await RestoreLastLoadedTracksAndRoutes();
                StartupTiming.Mark("nach RestoreLastLoadedTracksAndRoutes");

                IsStreetViewActive = Settings.Default.IsStreetViewActive;
                StreetViewTrackPointPushpin.Location = Settings.Default.WellKnownLocation;
                StreetViewTrackPointPushpin.Content = Settings.Default.WellKnownLocationText;
                StreetViewRoutePointPushpin.Location = Settings.Default.WellKnownRouteLocation;
                StreetViewRoutePointPushpin.Content = Settings.Default.WellKnownRouteLocationText;
                StreetViewPushpin.Location = Settings.Default.StreetViewLocation;
                StreetViewUrl = Settings.Default.StreetViewUrl;
                IsStreetViewUrlValid = StreetViewUrl != Settings.Default.InitialBrowserUrl;

                RestoreHotelMapUrl();
                IsHotelMapActive = Settings.Default.IsHotelMapActive;

                await TryRestoreRoutingOverlays();

                // Selected tracks take precedence, and all of them are combined into one
                // CurrentTrackViewModel. Otherwise the first selected route becomes current and is
                // handed to the route editor. With nothing selected, the saved map view is used,
                // where a zoom of 0 counts as unsaved and a center is applied only when both
                // latitude and longitude are non-zero.
                if (Tracks.Any(t => t.IsSelected))
                {
                    CurrentTrack = new CurrentTrackViewModel(Tracks.Where(t => t.IsSelected).ToList());
                    DisplayTrackOnMap(CurrentTrack, true);
                }
                else if(Routes.Any(r => r.IsSelected))
                {
                    CurrentRoute = Routes.First(r => r.IsSelected);
                    RouteEditor.Route = CurrentRoute;
                    DisplayRouteOnMap(CurrentRoute, true);
                }
                else
                {
                    if (Settings.Default.MapZoomLevel != 0)
                    {
                        Map.ZoomLevel = Settings.Default.MapZoomLevel;
                    }

                    if (Settings.Default.MapCenterLatitude != 0 && Settings.Default.MapCenterLongitude != 0)
                    {
                        Map.Center = new Location(Settings.Default.MapCenterLatitude, Settings.Default.MapCenterLongitude);
                        Map.ZoomLevel = Settings.Default.MapZoomLevel;
                    }
                }

                IsTrackOrRouteInfoVisible = Settings.Default.IsTrackInfoVisible;
                // When the info panels are turned off, any visible track or route info is hidden
                // and both panels are disabled below.
                if (!IsTrackOrRouteInfoVisible)
                {
                    if (TrackInfo.IsVisible || RouteInfo.IsVisible)
                    {
                        TrackInfo.IsVisible = false;
                        RouteInfo.IsVisible = false;
                    }
                }

                TrackInfo.IsEnabled = IsTrackOrRouteInfoVisible;
                RouteInfo.IsEnabled = IsTrackOrRouteInfoVisible;
                IsDatabaseViewActive = Settings.Default.IsDatabaseViewActive;
                // The stored integer is cast directly to DatabaseCategoryEnum.
                DatabaseViewModel.SelectedCategory =
                    (DatabaseCategoryEnum)Settings.Default.LastSelectedDatabaseCategory;
                SharingViewModel.IsOverlayEditingEnabled = Settings.Default.IsOverlayEditingEnabled;
                // POIs are always read into the collection, but are drawn on the map only when
                // IsPOIsVisible was restored as true.
                PoiViewModel.ReadPois(Parent, POIs);

                // Gespeicherte POIs auf der Karte anzeigen, wenn beim letzten Programmende sichtbar.
                if (IsPOIsVisible)
                {
                    DisplayPOIsOnMap(null);
                }

                // Speed and elevation mapping stay on only if they were saved as on and a valid
                // current track was restored.
                IsSpeedMappingActive = IsSpeedMappingActive && CurrentTrack != null && CurrentTrack.IsValid;
                IsElevationMappingActive = IsElevationMappingActive && CurrentTrack != null && CurrentTrack.IsValid;
                IsZoomLocked = Settings.Default.IsZoomLocked;
                HashTagFilter = Settings.Default.HashTagFilter;

                // Puts back the user's connected-routes setting. IsInitializing stays true around
                // the two automatic-routing notifications so their handlers still see the
                // initializing state, and is cleared right after.
                Settings.Default.IsConnectedRoutesEnabled = isConnectedRoutesEnabled;
                IsInitializing = true;
                OnPropertyChanged(nameof(IsAutomaticRoutingEnabled));
                SettingsViewModel.OnPropertyChanged(nameof(SettingsViewModel.IsAutomaticRoutingEnabled));
                IsInitializing = false;

                // Sicherstellen, dass die Karte sichtbar ist (also nicht zu 100.00%... dunkel)
                Map.EnsureMapIsVisible();
            }
            catch (Exception ex)
            {
                // A failure leaves the restore partly done and is only traced; the finally block
                // still runs.
                Trace.WriteLine($"TryRestoreLastSettings failed: {ex}");
            }
            finally
            {
                // Both flags are cleared in finally, so property change handling resumes even
                // after an exception.
                IsPropertyChangedSuspended = false;
                IsInitializing = false;

                // WICHTIG: Ansicht (Karten/Satellit) IMMER wiederherstellen, auch wenn oben eine
                // Exception aufgetreten ist. Erst als letzter Schritt, nachdem alle View-/UI-
                // Elemente bereits korrekt initialisiert sind.
                try
                {
                    // The map mode is set in its own try so a failure there cannot stop the
                    // completion message below; the stored integer is cast to MapModeEnum.
                    var mode = (MapModeEnum)Settings.Default.MapMode;
                    SetMapMode(mode, true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"TryRestoreLastSettings -> SetMapMode failed: {ex}");
                }

                // Menüstatus in der MainWindow synchronisieren
                Messenger.Default.Send(new RestoreSettingsCompleteMessage());

                // Raised last, after the init flags are cleared, so bindings to
                // IsFreeEditionProperty update.
                OnPropertyChanged(nameof(IsFreeEditionProperty));
            }
        }
    }
}
