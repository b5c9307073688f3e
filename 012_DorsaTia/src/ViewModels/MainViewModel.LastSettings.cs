/*
 * Restores the main window's persisted state at startup and writes it back when the window closes,
 * with Settings.Default as the store both directions share. On startup the code reapplies the
 * window placement, picks a UI zoom factor when no screen was saved, and resolves the hotel map
 * URL against the favorites. It also rebuilds routing overlays from a delimited string and
 * restores the last loaded tracks and routes, either as lightweight shells or by reading the files
 * in full. TrySaveLastSettings reverses this. Before the last-loaded list is saved, it writes
 * edited tracks and routes to cache files, so the next start finds the cached paths.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {

        /// <summary>
        /// Restore Main window position from settings
        /// </summary>
        public void RestoreMainWindowPosition()
        {
            // An empty screen name means no placement was ever saved. It also happens when
            // TrySaveLastSettings could not resolve the window's screen, so either case falls back
            // to a maximized window.
            if (string.IsNullOrEmpty(Settings.Default.MainWindowScreenName))
            {
                // no window positions for Main window were saved previously!
                // use biggest screen and maximize on it
                ShowMaximized();
            }
            else
            {
                // screen last selected
                var foundScreen = WpfScreen.GetScreenByDeviceName(Settings.Default.MainWindowScreenName);
                // A saved screen that is no longer attached returns null here and is handled by
                // the same maximized fallback.
                if (foundScreen != null)
                {
                    // For a maximized window, only the screen matters, so the saved size is
                    // ignored and just the position is anchored to that screen.
                    if (Settings.Default.MainWindowState == WindowState.Maximized)
                    {
                        // normal
                        Parent.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // Top/left are set 40 units inside the found screen's origin so that the
                        // window, and therefore its maximized state, lands on that screen rather
                        // than the primary one.
                        MainWindowTop = foundScreen.Top + 40;
                        MainWindowLeft = foundScreen.Left + 40;
                        MainWindowState = WindowState.Maximized;
                        // IsSideMenuVisible and IsFullScreen will be set based on main window size change broadcast
                    }
                    else
                    {
                        // free movable window
                        Parent.WindowStartupLocation = WindowStartupLocation.Manual;
                        // A normal window reuses the exact saved bounds with manual startup
                        // placement, so it reopens where it was closed.
                        MainWindowTop = Settings.Default.MainWindowTop;
                        MainWindowLeft = Settings.Default.MainWindowLeft;
                        MainWindowWidth = Settings.Default.MainWindowWidth;
                        MainWindowHeight = Settings.Default.MainWindowHeight;

                        // Hide Side menu panel
                        MainWindowState = WindowState.Normal;
                        // IsSideMenuVisible and IsFullScreen will be set based on main window size change broadcast
                    }

                    // These two flags are applied in both branches after the window state, and
                    // only when the saved screen was found.
                    IsFullScreen = Settings.Default.IsFullScreen;
                    IsSideMenuVisible = Settings.Default.IsSideMenuVisible;
                }
                else
                {
                    // screen not found !?
                    ShowMaximized();
                }
            }
        }

        /// <summary>
        /// Shared fallback for "no usable saved placement". Besides the view model, it also writes
        /// IsFullScreen and MainWindowState into Settings.Default. That only changes the in-memory
        /// settings, since nothing here calls Save.
        /// </summary>
        private void ShowMaximized()
        {
            // use biggest screen and maximize on it
            Parent.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Side menu visible and full screen off give a defined default layout regardless of
            // what the stale settings held.
            MainWindowState = WindowState.Maximized;
            IsSideMenuVisible = true;
            IsFullScreen = false;
            Settings.Default.IsFullScreen = false;
            Settings.Default.MainWindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Chooses a zoom factor from the logical screen size, but only on a start without a saved
        /// screen name. Later starts keep the persisted UIZoomFactor, which TrySaveLastSettings
        /// writes back.
        /// </summary>
        public void ValidateUIZoomFactor()
        {
            // Same first-start test as RestoreMainWindowPosition, so the zoom is derived exactly
            // when no window placement exists.
            if (string.IsNullOrEmpty(Settings.Default.MainWindowScreenName))
            {
                // Measures the screen that currently holds the main window, so that window must
                // already exist when this runs.
                var currentScreen = WpfScreen.GetScreenFrom(Application.Current.MainWindow);
                // Converts device pixels to WPF units using 96 DPI as the 100% baseline. Example:
                // DpiX 144 gives a scaling factor of 1.5.
                double scalingFactor = currentScreen.DpiX / 96.0;
                double width = currentScreen.DeviceBounds.Width / scalingFactor;
                double height = currentScreen.DeviceBounds.Height / scalingFactor;

                // The checks run from the largest bucket to the smallest and none of them returns
                // early, so the last matching bucket wins. Example: a 1920x1080 screen at 144 DPI
                // measures 1280x720 and matches every bucket down to the 1280x720 one, ending at
                // 0.7.
                if ((width <= 3840 && height <= 2160) ||  // 4K-Display-Fallback
                    (width <= 2160 && height <= 3840))    // Same but portrait layout
                    UIZoomFactor = 1.2;
                // Each bucket also has a portrait form with width and height swapped, so a rotated
                // screen gets the same factor.
                if ((width <= 3072 && height <= 1728) ||  // Windows-Display-Fallback-152%
                    (width <= 1728 && height <= 3072))    // Same but portrait layout
                    UIZoomFactor = 1.1;
                if ((width <= 2560 && height <= 1440) ||  // Large HD screen
                    (width <= 1440 && height <= 2560))    // Same but portrait layout
                    UIZoomFactor = 1.0;
                if ((width <= 2194 && height <= 1234) ||  // Windows-Display-Fallback-125%
                    (width <= 1234 && height <= 2194))    // Same but portrait layout
                    UIZoomFactor = 0.9;
                // A screen larger than 3840x2160 in both orientations matches no bucket and keeps
                // whatever UIZoomFactor already held, limited only by the clamp below.
                if ((width <= 1600 && height <= 900) ||   // HD+ screen
                    (width <= 900 && height <= 1600))     // Same but portrait layout
                    UIZoomFactor = 0.8;
                if ((width <= 1360 && height <= 768) ||   // Common laptop screen
                    (width <= 768 && height <= 1360))     // same but portrait layout
                    UIZoomFactor = 0.7;
                if (width <= 1280 && height <= 720 || // The typical low resolution monitor
                    (width <= 720 && height <= 1280))// same but portrait mode
                    UIZoomFactor = 0.7;
                // The smallest bucket gives 0.5, which is also the lower clamp.
                if ((width <= 800 && height <= 600) ||    // Very Small screen
                    (width <= 600 && height <= 800))      // same but portrait mode
                    UIZoomFactor = 0.5;

                // Clamps the result, including any value left from before, to the range 0.5 to
                // 2.0.
                if (UIZoomFactor > 2.0)
                    UIZoomFactor = 2.0;
                if (UIZoomFactor < 0.5)
                    UIZoomFactor = 0.5;
            }
        }

        /// <summary>
        /// Restore last used Url or Hotel Map Url
        /// </summary>
        private void RestoreHotelMapUrl()
        {
            // restore HotelMapUrl from last search
            if (!string.IsNullOrEmpty(Settings.Default.HotelSearchUrl))
            {
                // A non-empty last search URL takes precedence over the stored map URL and is also
                // copied into the HotelMapUrl setting, so both settings agree afterwards.
                Settings.Default.HotelMapUrl = Settings.Default.HotelSearchUrl;
                HotelMapUrl = Settings.Default.HotelSearchUrl;
            }
            else
            {
                // Without a search URL, the previously stored map URL is used as is.
                HotelMapUrl = Settings.Default.HotelMapUrl;
            }

            // make sure selected url exists in hotel map urls!
            if (!HotelMapsFavorites.Any(f => f.Url == HotelMapUrl))
            {
                // try to find
                // try again for current uiculture
                HotelMapUrl = HotelMapsFavorites.FirstOrDefault(f => f.UiCulture == UiCulture.CurrentCulture.ISOCode)?.Url;
                // The culture lookup yields null when no favorite has the current UI culture's ISO
                // code, so the first favorite is tried next.
                if (string.IsNullOrEmpty(HotelMapUrl))
                {
                    // With an empty favorites list, HotelMapUrl ends up null.
                    HotelMapUrl = HotelMapsFavorites.FirstOrDefault()?.Url;
                }
            }
        }

        /// <summary>
        /// https://www.gpsbabel.org/
        /// https://github.com/GPSBabel/gpsbabel
        /// https://www.gpsbabel.org/download.html
        /// https://www.gpsbabel.org/htmldoc-1.5.4/FormatGPX.html
        /// </summary>
        private string TryFindGetGpsBabelFolder()
        {
            // test last used folder
            if (!string.IsNullOrEmpty(Settings.Default.GPSBabelFolder) &&
                Directory.Exists(Settings.Default.GPSBabelFolder) && IsGpsBabelInstalled)
            {
                // The saved folder is reused only if it still exists and IsGpsBabelInstalled is
                // true. Otherwise the standard install location is probed.
                return Settings.Default.GPSBabelFolder;
            }

            // try default install location
            var progsDir = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
            // Looks for a "GPSBabel" folder under the 32-bit Program Files directory taken from
            // the environment.
            var gpsBabelDir = Path.Combine(progsDir, "GPSBabel");
            // The folder counts only if gpsbabel.exe is present in it. A bare folder is not
            // enough.
            if (Directory.Exists(gpsBabelDir) && File.Exists(Path.Combine(gpsBabelDir, "gpsbabel.exe")))
            {
                // found
                return gpsBabelDir;
            }

            // nothing found
            return null;
        }

        /// <summary>
        /// Rebuilds the overlay list from the "path;flag|path;flag|" string that
        /// GetListOfRoutingOverlays produces. File reading runs on a worker thread, and view models
        /// are created after returning to the UI context.
        /// </summary>
        private async Task TryRestoreRoutingOverlays()
        {
            try
            {
                var folder = Settings.Default.RoutingOverlayColor;
                // The list is cleared before the empty check, so an empty setting also leaves no
                // stale overlays from an earlier call.
                RoutingOverlaysViewModel.RoutingOverlays.Clear();
                if (string.IsNullOrEmpty(Settings.Default.RoutingOverlays)) return;

                // Empty entries are dropped, which absorbs the trailing '|' that
                // GetListOfRoutingOverlays always appends.
                var parts = Settings.Default.RoutingOverlays.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts != null)
                {
                        // A single stopwatch times both phases, and the build time below is
                        // derived by subtracting the read time.
                        var watch = Stopwatch.StartNew();
                    // Das Einlesen der Overlay-Routen geschieht im Hintergrund-Thread;
                    // die ViewModels entstehen danach auf dem UI-Thread.
                    var loaded = await Task.Run(() =>
                    {
                        // The worker returns plain data (route plus file path and selected flag),
                        // so that no view model is created off the UI thread.
                        var result = new List<KeyValuePair<GpxRoute, KeyValuePair<string, bool>>>();
                        foreach (var part in parts)
                        {
                            // Only the first two fields are used. An entry with fewer fields, or
                            // whose file no longer exists, is skipped silently.
                            var items = part.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (items == null || items.Length < 2) continue;
                            if (!File.Exists(items[0])) continue;

                            try
                            {
                                // Each file is read inside its own try, so one unreadable file or
                                // a flag that bool.Parse rejects only loses that entry.
                                var gpxRoute = GpxHelper.ReadRoutingOverlayRoute(items[0]);
                                if (gpxRoute != null)
                                    result.Add(new KeyValuePair<GpxRoute, KeyValuePair<string, bool>>(
                                        gpxRoute, new KeyValuePair<string, bool>(items[0], bool.Parse(items[1]))));
                            }
                            catch (Exception excp)
                            {
                                // Per-file failures are only traced, without a message box.
                                Trace.WriteLine($"TryRestoreRoutingOverlays: {items[0]} konnte nicht gelesen werden: {excp}", "Error");
                            }
                        }
                        // With ConfigureAwait(true), the continuation resumes on the captured UI
                        // context, which the collection adds below rely on.
                        return result;
                    }).ConfigureAwait(true);

                    // Read time is captured right after the worker finishes. Example: 120 ms read
                    // and 150 ms total are reported as 120 ms read and 30 ms build.
                    var readMs = watch.ElapsedMilliseconds;

                    // ViewModels auf dem UI-Thread erzeugen
                    foreach (var entry in loaded)
                    {
                        try
                        {
                            // Construction failures are caught per entry as well, so the count in
                            // the timing mark is the number actually added.
                            var newViewModel = new RoutingOverlayViewModel(entry.Key, entry.Value.Key, entry.Value.Value);
                            RoutingOverlaysViewModel.RoutingOverlays.Add(newViewModel);
                        }
                        catch (Exception excp)
                        {
                            Trace.WriteLine($"TryRestoreRoutingOverlays: {entry.Value.Key} konnte nicht erzeugt werden: {excp}", "Error");
                        }
                    }

                    watch.Stop();
                    StartupTiming.Mark($"Routing-Overlays: {RoutingOverlaysViewModel.RoutingOverlays.Count} geladen " +
                        $"(einlesen {readMs} ms im Hintergrund, aufbauen {watch.ElapsedMilliseconds - readMs} ms)");
                }
            }
            catch (Exception excp)
            {
                // Only failures outside the per-entry handlers, such as clearing the list, reach
                // this message box.
                MessageBoxEx.Show(Parent, "TryRestoreRoutingOverlays failed:\n" + excp.Message, Properties.Resources.Text_Error, messageBoxButton: MessageBoxButton.OK, messageBoxImage: MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Restores tracks and routes from the last-loaded list while IsInitializing is true. It
        /// then reapplies the saved selection and sets CurrentTrack or CurrentRoute last.
        /// </summary>
        private async Task RestoreLastLoadedTracksAndRoutes()
        {
            try
            {
                // This flag stays true for the whole restore and is reset in finally, so even a
                // failed restore leaves initialization switched off.
                IsInitializing = true;

                // Build last loaded and selected routes and Tracks from Settings
                var lastLoadedTracks = LastLoadedManager.GetLastLoadedTracksOrRoutes(GpxItemType.Track);
                var lastLoadedRoutes = LastLoadedManager.GetLastLoadedTracksOrRoutes(GpxItemType.Route);
                StartupTiming.Mark(
                    $"Liste gelesen: {lastLoadedTracks?.Count ?? 0} Tracks, {lastLoadedRoutes?.Count ?? 0} Routen");

                // -- TRACKS -----------------------------------------------------
                if (!lastLoadedTracks.IsNullOrEmpty())
                {
                    // Pro Track wird nur die Huelle angelegt; die uebrigen Dateien werden
                    // vollstaendig gelesen.
                    var remaining = RestoreTrackShells(lastLoadedTracks);

                    // Only files that could not become shells are read in full, with all of them
                    // passed as one batch.
                    if (remaining.Any())
                        await ReadAdditionalGpxFilesCoreAsync(remaining.ToArray(), GpxDataTypeEnum.Track);

                    // Example: 5 saved tracks with 2 returned as remaining are reported as 3
                    // shells and 2 fully read.
                    StartupTiming.Mark(
                        $"Tracks bereit: {lastLoadedTracks.Count - remaining.Count} als Huelle, {remaining.Count} vollstaendig gelesen");
                }

                // -- ROUTEN -----------------------------------------------------
                if (!lastLoadedRoutes.IsNullOrEmpty())
                {
                    // Routes follow the same shell-first, read-the-rest pattern, after all tracks
                    // are done.
                    var remaining = RestoreRouteShells(lastLoadedRoutes);

                    if (remaining.Any())
                        await ReadAdditionalGpxFilesCoreAsync(remaining.ToArray(), GpxDataTypeEnum.Route);

                    StartupTiming.Mark(
                        $"Routen bereit: {lastLoadedRoutes.Count - remaining.Count} als Huelle, {remaining.Count} vollstaendig gelesen");
                }

                // Auswahl-Zustand der zuletzt geladenen Tracks wiederherstellen.
                if (Tracks.Any())
                {
                    // Erst alle Tracks deselektieren (sicherer Reset auf definierten Zustand)
                    Tracks.ToList().ForEach(t => t.IsSelected = false);

                    // Saved selection is matched to loaded tracks by Identifier. This works for
                    // shells and fully read files alike, and saved entries with no loaded match
                    // are ignored.
                    var lastSelection = lastLoadedTracks.Where(t => t.IsSelected).ToList();
                    if (!lastSelection.IsNullOrEmpty())
                    {
                        var selectedTracks = Tracks.Where(t =>
                            lastSelection.Any(s => s.IsSelected && s.Identifier == t.Identifier)).ToList();
                        if (selectedTracks.Any())
                        {
                            // Routes are deselected only when at least one track will actually be
                            // selected.
                            RouteViewModel.ClearSelection(Routes);
                            foreach (var trackToSelect in selectedTracks)
                            {
                                trackToSelect.IsSelected = true;
                            }
                        }
                    }
                }

                // CurrentTrack WICHTIG AM ENDE setzen!
                if (Tracks.Any(t => t.IsSelected))
                {
                    // CurrentTrack is built from every selected track, so restoring several
                    // selected tracks yields one combined current track.
                    CurrentTrack = new CurrentTrackViewModel(Tracks.Where(t => t.IsSelected).ToList());
                }
                // Or CurrentRoute
                else if (Routes.Any())
                {
                    // Route selection is only consulted when no track ended up selected, and only
                    // the first saved selected route is restored.
                    var lastSelection = lastLoadedRoutes.FirstOrDefault(r => r.IsSelected);
                    if (lastSelection != null)
                    {
                        var selectedRoute = Routes.FirstOrDefault(r => r.Identifier == lastSelection.Identifier);
                        if (selectedRoute != null)
                        {
                            // Tracks are deselected first so the selected route is the only
                            // selection.
                            TrackViewModel.ClearSelection(Tracks);
                            selectedRoute.IsSelected = true;  // triggers CurrentRoute update
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                // Errors are traced rather than shown. Items already added stay in the lists.
                Trace.WriteLine($"MainViewModel.RestoreLastLoadedTracksAndRoutes failed: {excp}", "Error");
            }
            finally
            {
                // Die fertig restaurierte Header-Sicht ist der Referenzzustand.
                foreach (var trackHeader in Tracks.Where(t => t.IsHeaderOnly))
                    trackHeader.MarkHeaderBaseline();
                // Header baselines are marked in finally, so every header-only item already in the
                // lists gets one, even if an earlier step threw.
                foreach (var routeHeader in Routes.Where(r => r.IsHeaderOnly))
                    routeHeader.MarkHeaderBaseline();

                // Reset last, after the baselines are marked.
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Legt fuer die gespeicherten Tracks die Huelle an.
        /// Liefert die Dateien, die vollstaendig gelesen werden muessen:
        /// Lazy-Loading aus, nicht huellenfaehig oder fehlgeschlagene Huellenanlage.
        /// </summary>
        private List<string> RestoreTrackShells(List<LastLoadedGpxFile> entries)
        {
            // Holds the filenames that must be read in full. Entries with a null or empty filename
            // are dropped entirely and appear in neither list.
            var remaining = new List<string>();
            // The lazy-loading setting is read once, so it applies uniformly to the whole batch.
            var lazyLoading = Settings.Default.IsLazyLoadingEnabled;

            foreach (var entry in entries)
            {
                if (entry == null || string.IsNullOrEmpty(entry.Filename)) continue;

                // With lazy loading off, every valid entry goes to the full-read list. With it on,
                // only entries that report themselves usable for lazy loading become shells.
                if (!lazyLoading || !entry.IsUsableForLazyLoading)
                {
                    remaining.Add(entry.Filename);
                    continue;
                }

                try
                {
                    // The shell is built from the saved entry alone, without opening the GPX file.
                    Tracks.Add(new TrackViewModel(entry));
                }
                catch (Exception excp)
                {
                    // Sicherheitsnetz: scheitert die Huellenanlage, wird die Datei vollstaendig gelesen
                    Trace.WriteLine($"RestoreTrackShells: Huelle fuer '{entry.Filename}' fehlgeschlagen, wird vollstaendig gelesen: {excp}", "Error");
                    // A failed shell falls back to a full read, so the track is still restored.
                    remaining.Add(entry.Filename);
                }
            }
            // The caller subtracts this count from the entry count to report how many shells were
            // created.
            return remaining;
        }

        /// <summary>
        /// Analog zu RestoreTrackShells, fuer Routen.
        /// </summary>
        private List<string> RestoreRouteShells(List<LastLoadedGpxFile> entries)
        {
            // Same rules as RestoreTrackShells, but with route view models added to Routes.
            var remaining = new List<string>();
            var lazyLoading = Settings.Default.IsLazyLoadingEnabled;

            foreach (var entry in entries)
            {
                if (entry == null || string.IsNullOrEmpty(entry.Filename)) continue;

                if (!lazyLoading || !entry.IsUsableForLazyLoading)
                {
                    remaining.Add(entry.Filename);
                    continue;
                }

                try
                {
                    Routes.Add(new RouteViewModel(entry));
                }
                catch (Exception excp)
                {
                    Trace.WriteLine($"RestoreRouteShells: Huelle fuer '{entry.Filename}' fehlgeschlagen, wird vollstaendig gelesen: {excp}", "Error");
                    // As for tracks, a route whose shell fails is read in full instead.
                    remaining.Add(entry.Filename);
                }
            }
            return remaining;
        }

        /// <summary>
        /// Beim Schließen
        /// </summary>
        internal void TrySaveLastSettings()
        {
            // Everything runs in a single try, so an exception in any step skips all later steps,
            // including the final Settings.Default.Save.
            try
            {
                // In the FreeEdition no Pro map mode is remembered.
                Settings.Default.LastActiveProMapMode = IsFreeEdition ? null : MapMode.ToString();

                // After the first save, later starts are no longer treated as the initial startup.
                Settings.Default.IsInitialApplicationStartup = false;
                // Persisting the zoom lets ValidateUIZoomFactor's first-start calculation be
                // skipped on later starts.
                Settings.Default.UIZoomFactor = UIZoomFactor;

                // Review us!
                WindowsStoreHelper.RequestReview(Parent);

                // save states of toggle buttons
                Settings.Default.IsInstantSharingEnabledOneDrive = SettingsViewModel.IsInstantSharingEnabledOneDrive;
                // The instant-sharing flags are copied from the settings view model at close time
                // rather than when they change.
                Settings.Default.IsInstantSharingEnabledGoogleDrive = SettingsViewModel.IsInstantSharingEnabledGoogleDrive;
                Settings.Default.IsInstantSharingEnabledICloudDrive = SettingsViewModel.IsInstantSharingEnabledICloudDrive;

                // Save home location/address
                Settings.Default.HomeLocation = SettingsViewModel.HomeLocation;
                // Home address and minimum routing distance are also copied from the settings view
                // model.
                Settings.Default.HomeAddress = SettingsViewModel.HomeAddress;
                Settings.Default.RoutingMinimumDistance = SettingsViewModel.RoutingMinimumDistance;

                // Hotel Maps
                Settings.Default.IsHotelMapActive = IsHotelMapActive;
                // Both hotel settings are stored, and RestoreHotelMapUrl prefers the search URL
                // when it is non-empty. A null favorite stores null here, which restores through
                // the stored map URL instead.
                Settings.Default.HotelMapUrl = HotelMapUrl;
                Settings.Default.HotelSearchUrl = HotelMapsFavorite?.Url;

                // Map center and zoomlevel
                Settings.Default.MapCenterLatitude = Map.Center.Latitude;
                // Map center longitude and zoom level are saved alongside the latitude, so the map
                // reopens at the same view.
                Settings.Default.MapCenterLongitude = Map.Center.Longitude;
                Settings.Default.MapZoomLevel = Map.ZoomLevel;

                // Both selection strings are cleared, so they carry no selection into the next
                // start.
                Settings.Default.LastSelectedGpxTracks = string.Empty;
                Settings.Default.LastSelectedGpxRoute = string.Empty;

                // Save Main window settings
                Settings.Default.MainWindowHeight = MainWindowHeight;
                // The normal-window bounds are saved even when maximized.
                // RestoreMainWindowPosition ignores them in that case.
                Settings.Default.MainWindowWidth = MainWindowWidth;
                // Window top and left are saved together with width and height.
                Settings.Default.MainWindowTop = MainWindowTop;
                Settings.Default.MainWindowLeft = MainWindowLeft;
                // Window state decides which placement branch RestoreMainWindowPosition takes.
                Settings.Default.MainWindowState = MainWindowState;
                // Null when the window's screen cannot be determined, which makes the next start
                // take the maximized fallback.
                Settings.Default.MainWindowScreenName = WpfScreen.GetScreenFrom(Application.Current.MainWindow)?.DeviceName;
                // Map, grid splitter and browser heights are saved with the window layout.
                Settings.Default.MapHeight = MapHeight;
                Settings.Default.IsFullScreen = IsFullScreen;
                Settings.Default.IsSideMenuVisible = IsSideMenuVisible;
                // Splitter position and browser height complete the layout.
                Settings.Default.GridSplitterHeight = GridSplitterHeight;
                Settings.Default.WebBrowserHeight = WebBrowserHeight;

                // StreetView
                Settings.Default.IsStreetViewActive = IsStreetViewActive;
                // Street View URL and pushpin location are saved together with its active flag.
                Settings.Default.StreetViewUrl = StreetViewUrl;
                Settings.Default.StreetViewLocation = StreetViewPushpin.Location;
                // The Content of each pushpin is saved only if it is a string. Any other content
                // is stored as null.
                Settings.Default.WellKnownLocation = StreetViewTrackPointPushpin.Location;
                Settings.Default.WellKnownLocationText = StreetViewTrackPointPushpin.Content as string;
                // The route-point pushpin's location and text are stored the same way as the track
                // point's.
                Settings.Default.WellKnownRouteLocation = StreetViewRoutePointPushpin.Location;
                Settings.Default.WellKnownRouteLocationText = StreetViewRoutePointPushpin.Content as string;

                // Persist edits of Tracks/Routes to the local cache before
                // LastLoadedManager.SaveLastLoadedTracksAndRoutes so the cache file paths
                // are the ones that get saved.
                PersistUnsavedTracks();
                // Routes are persisted after tracks and before the last-loaded list is saved, as
                // with tracks.
                PersistUnsavedRoutes();
                // This call is the step that stores the track and route list, so it must follow
                // the two persist calls.
                LastLoadedManager.SaveLastLoadedTracksAndRoutes(this);

                // More Settings
                Settings.Default.IsTrackInfoVisible = IsTrackOrRouteInfoVisible;
                // Road mode is stored as a flag derived from the current map mode.
                Settings.Default.IsRoadModeVisible = MapMode == MapModeEnum.Road;
                Settings.Default.IsPushpinsEnabled = IsPushpinsEnabled;
                // Speed and elevation mapping flags are saved as they are.
                Settings.Default.IsSpeedMappingActive = IsSpeedMappingActive;
                Settings.Default.IsElevationMappingActive = IsElevationMappingActive;
                // Truncated through int before the uint cast. Example: 2.7 is stored as 2.
                Settings.Default.StrokeThickness = (uint)(int)StrokeThickness;
                Settings.Default.StrokeOpacity = (uint)(int)StrokeOpacity;

                // Save Routing overlay(s)
                Settings.Default.RoutingOverlays = GetListOfRoutingOverlays(RoutingOverlaysViewModel.RoutingOverlays.ToList());

                // POIs
                PoiViewModel.SavePois(POIs.ToList());
                // Stored as hidden when there are no POIs, even if the user left them visible.
                Settings.Default.IsPOIsVisible = IsPOIsVisible && POIs.Count > 0;

                // Datenbank-Sicht mit letzter Kategorie, Hoehe und Sichtbarkeit
                Settings.Default.IsDatabaseViewActive = IsDatabaseViewActive;
                // The selected category is stored as its integer value.
                Settings.Default.LastSelectedDatabaseCategory = (int)DatabaseViewModel.SelectedCategory;
                // The height is stored only while the view is active, so a hidden view keeps the
                // last saved height.
                if (IsDatabaseViewActive)
                    Settings.Default.DatabaseViewHeight = DatabaseViewModel.Height;

                // The message is sent before Save, so recipients handling it synchronously can
                // write their values into Settings.Default before it reaches disk.
                Messenger.Default.Send(new SaveSettingsRequestMessage());

                // Hashtag/Tag filter
                Settings.Default.HashTagFilter = HashTagFilter;

                // Finally save all Settings to disk
                Settings.Default.Save();

                // Garage
                RoutingOptionsViewModel.GarageViewModel.SaveVehicles();

                // Custom Routing Profiles
                RoutingOptionsViewModel.RoutingProfilesViewModel.SaveRoutingProfiles();
            }
            catch (Exception excp)
            {
                // Any failure is only traced, and the window still closes.
                Trace.WriteLine($"TrySaveLastSettings failed: {excp}", "Error");
            }
        }

        /// <summary>
        /// Produces the string that TryRestoreRoutingOverlays parses. Example: two overlays give
        /// "a.gpx;True|b.gpx;False|".
        /// </summary>
        private string GetListOfRoutingOverlays(List<RoutingOverlayViewModel> routingOverlays)
        {
            // An empty list yields an empty string, which TryRestoreRoutingOverlays treats as "no
            // overlays".
            if (routingOverlays.Count == 0)
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var pushpin in routingOverlays)
            {
                // Every entry ends with '|', and the flag is written via bool's "True"/"False"
                // text, which bool.Parse reads back.
                sb.Append($"{pushpin.Filename};{pushpin.IsSelected}|");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Jeder Track wird in eine lokale Cache-Datei geschrieben. Liegt er bereits
        /// in einer Cache-Datei, wird diese in-place aktualisiert (gleicher GUID), sodass kein
        /// Datei-Leak entsteht. Nach einem Neustart stehen die Edits so wieder zur Verfuegung.
        /// </summary>
        private void PersistUnsavedTracks()
        {
            // One try wraps the whole loop, so an exception stops the remaining tracks but not the
            // caller's later steps.
            try
            {
                foreach (var track in Tracks)
                {
                    // Eine unveraenderte Header-Gruppe (Nur-Kopf) wird nicht geschrieben,
                    // eine geaenderte erst nach dem Nachladen ihrer Punkte.
                    if (track.IsHeaderOnly)
                    {
                        // An unmodified header-only track is not written, so its existing file
                        // path is kept as is.
                        if (!track.IsHeaderModified)
                            continue;

                        // A modified header-only track must load its points before export. If
                        // loading fails, it is skipped rather than written with header data alone.
                        if (!track.EnsureHydrated())
                        {
                            Trace.WriteLine("PersistUnsavedTracks: '" + track.Name + "' liess sich nicht nachladen und wird NICHT geschrieben.", "Error");
                            continue;
                        }
                    }

                    // A missing path or a path outside the cache means a new cache file. The track
                    // is pointed at the returned path, so the last-loaded list saves the cache
                    // copy.
                    if (string.IsNullOrWhiteSpace(track.GpxSourceFilePath) ||
                        !CachedFileHelper.IsCachedFile(track.GpxSourceFilePath))
                    {
                        // No backing file yet or not a cache file -> create fresh cache file
                        track.GpxSourceFilePath = GpxHelper.ExportTrackToCacheEx(track);
                    }
                    else if (CachedFileHelper.IsCachedFile(track.GpxSourceFilePath))
                    {
                        // Already a cache-directory file -> overwrite in place (re-uses the same GUID)
                        GpxHelper.ExportTrackToCache(track);
                    }
                }
            }
            catch (Exception excp)
            {
                // The user is told about the failure because tracks after the failing one were not
                // written.
                MessageBoxEx.Show("Failed to export unsaved routes to local cache: " + excp.Message, Properties.Resources.Text_Error, messageBoxButton: MessageBoxButton.OK, messageBoxImage: MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// See <see cref="PersistUnsavedTracks"/> for the rationale.
        /// </summary>
        private void PersistUnsavedRoutes()
        {
            // Same flow as PersistUnsavedTracks, but using the route export methods.
            try
            {
                foreach (var route in Routes)
                {
                    // Analog PersistUnsavedTracks
                    if (route.IsHeaderOnly)
                    {
                        // Unmodified header-only routes are skipped.
                        if (!route.IsHeaderModified)
                            continue;

                        // Routes that fail to load their points are skipped so that a partial
                        // route is never written.
                        if (!route.EnsureHydrated())
                        {
                            Trace.WriteLine("PersistUnsavedRoutes: '" + route.Name + "' liess sich nicht nachladen und wird NICHT geschrieben.", "Error");
                            continue;
                        }
                    }

                    // Routes without a cache path get a new cache file.
                    if (string.IsNullOrWhiteSpace(route.GpxSourceFilePath) ||
                        !CachedFileHelper.IsCachedFile(route.GpxSourceFilePath))
                    {
                        // The route is repointed to the new cache file, so the last-loaded list
                        // stores that path.
                        route.GpxSourceFilePath = GpxHelper.ExportRouteToCacheEx(route);
                    }
                    else if (CachedFileHelper.IsCachedFile(route.GpxSourceFilePath))
                    {
                        // A route already in the cache is overwritten in place, keeping its cache
                        // path.
                        GpxHelper.ExportRouteToCache(route);
                    }
                }
            }
            catch (Exception excp)
            {
                // Like the track version, the message box reports that the remaining routes were
                // not written.
                MessageBoxEx.Show(Properties.Resources.Text_ExportUnsavedRoutesFailed + " " + excp.Message, Properties.Resources.Text_Error, messageBoxButton: MessageBoxButton.OK, messageBoxImage: MessageBoxImage.Hand);
            }
        }
    }
}
