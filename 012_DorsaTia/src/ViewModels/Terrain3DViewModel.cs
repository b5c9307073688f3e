/*
 * Shows the main map's current view as a 3D terrain page in a separate window, and keeps that page
 * in step with the main map. Map moves arrive through the messenger or the constructor and land in
 * MapCenter and MapZoom. A change to either restarts a 300 ms timer, so a burst of moves causes
 * only one rebuild. The rebuild exports the current track or route as GPX when there is one, fills
 * an HTML template with the position, an altitude looked up from the zoom, the API key and the
 * display toggles, and publishes the result in Terrain3DHTML. The toggles are read from and
 * written to the application settings.
 */
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Servers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.ViewModels
{
    public class Terrain3DViewModel : ViewModelBase, IWindowPersistance
    {
        #region Fields

        /// <summary>
        /// Built on first access to AltitudeMap and then shared by every instance.
        /// </summary>
        private static Dictionary<int, string> altitudeMap;
        /// <summary>
        /// Created on first access through RefreshTimer, so it exists only once something asks for
        /// a refresh.
        /// </summary>
        private DispatcherTimer refreshTimer;

        private Location mapCenter;
        private double mapZoom;
        private string terrain3DHTML;

        private ICommand getCesiumAccessTokenCommand;
        private ICommand manualSyncCommand;

        private ICommand closeCommand;

        #endregion

        #region Overwrites

        /// <summary>
        /// The window title serves as the persistence key, so it is null until a view is attached.
        /// </summary>
        string IWindowPersistance.PersistanceName => View?.Title;

        /// <summary>
        /// Creates the view with the main window as its owner, attaches a new view model for
        /// MainViewModel.Current and shows the window without blocking. Any failure while building
        /// or showing it goes to an error message box rather than to the caller.
        /// </summary>
        public static void Open3DTerrainViewer()
        {
            try
            {
                var view = new Views.Terrain3DView()
                {
                    Owner = MainViewModel.GetMainWindow()
                };

                var vm = new Terrain3DViewModel(MainViewModel.Current);
                view.DataContext = vm;

                view.Show();
            }
            catch (Exception ex)
            {
                CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Maps an integer zoom level (0 to 22) to the altitude string that goes into the template.
        /// Higher zoom gives a lower value, and levels 0 to 3 and 20 to 22 share one value each.
        /// RefreshCore truncates the zoom before the lookup, so 12.7 reads key 12 and gets "20000".
        /// </summary>
        public static Dictionary<int, string> AltitudeMap
        {
            get
            {
                if (altitudeMap == null)
                {
                    altitudeMap = new Dictionary<int, string>
                {
                    { 0, "10000000" },      // Zoom Level 0
                    { 1, "10000000" },      // Zoom Level 1
                    { 2, "10000000" },      // Zoom Level 2
                    { 3, "10000000" },      // Zoom Level 3
                    { 4, "6000000" },       // Zoom Level 4
                    { 5, "3000000" },       // Zoom Level 5
                    { 6, "1000000" },       // Zoom Level 6
                    { 7, "500000" },        // Zoom Level 7
                    { 8, "250000" },        // Zoom Level 8

                    { 9, "150000" },        // Zoom Level 9
                    { 10, "100000" },       // Zoom Level 10
                    { 11, "50000" },        // Zoom Level 11
                    { 12, "20000" },        // Zoom Level 12
                    { 13, "6500" },         // Zoom Level 13

                    { 14, "5000" },         // Zoom Level 14
                    { 15, "4000" },         // Zoom Level 15
                    { 16, "3000" },         // Zoom Level 16
                    { 17, "1250" },         // Zoom Level 17
                    { 18, "700" },          // Zoom Level 18
                    { 19, "500" },          // Zoom Level 19
                    { 20, "330" },          // Zoom Level 20
                    { 21, "330" },          // Zoom Level 21
                    { 22, "330" },          // Zoom Level 22
                };
                }

                return altitudeMap;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Setting the properties instead of the fields raises OnPropertyChanged, so a MapZoom
        /// change here can already schedule a refresh when sync is enabled.
        /// </summary>
        public Terrain3DViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            MapCenter = this.MainViewModel.Map.Center;
            MapZoom = this.MainViewModel.Map.ZoomLevel;

            RegisterEvents();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Register events.
        /// </summary>
        private void RegisterEvents()
        {
            // The subscription stays active until ExecuteCloseCommand unregisters it.
            Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMainMapViewChanged);
        }

        /// <summary>
        /// Unregister events.
        /// </summary>
        private void UnregisterEvents()
        {
            Messenger.Default.Unregister<MainMapViewChangedMessage>(this);
        }

        /// <summary>
        /// Both assignments go through the setters, and the debounce timer merges them into a
        /// single rebuild.
        /// </summary>
        private void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            MapCenter = message.Center;
            MapZoom = message.ZoomLevel;
        }

        public override void OnViewChanged(Window view)
        {
            if (view != null)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// A MapZoom change always reaches Refresh, and a MapCenter change only does so once a view
        /// is attached. Refresh still returns early when sync is off.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (View != null && propertyName == nameof(MapCenter) || propertyName == nameof(MapZoom))
            {
                this.Refresh();
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Provides access to the MainViewModel.
        /// </summary>
        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// Lazily creates the debounce timer. Refresh restarts it on every call, and the first tick
        /// stops it and rebuilds the page. For example, three moves 100 ms apart produce one
        /// rebuild 300 ms after the last move.
        /// </summary>
        public DispatcherTimer RefreshTimer
        {
            get
            {
                if (refreshTimer == null)
                {
                    refreshTimer = new DispatcherTimer();
                    refreshTimer.Interval = TimeSpan.FromMilliseconds(300);
                    refreshTimer.Tick += RefreshTimer_Tick;
                }
                return refreshTimer;
            }
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each start fire exactly once.
            this.RefreshTimer.Stop();

            // Reads the current properties, not the values from when the timer started, so the
            // last move wins.
            RefreshCore(MapCenter, MapZoom);
        }

        /// <summary>
        /// When sync is off, nothing is scheduled and the page keeps its last content until a
        /// manual sync.
        /// </summary>
        public void Refresh()
        {
            if (!IsSyncEnabled)
            {
                return;
            }

            if (this.RefreshTimer.IsEnabled)
            {
                this.RefreshTimer.Stop();
            }

            this.RefreshTimer.Start();
        }

        /// <summary>
        /// Declared async void, so callers can't await it and a later call may finish before an
        /// earlier one. Every failure is caught and traced, which leaves Terrain3DHTML unchanged.
        /// </summary>
        private async void RefreshCore(Location center, double zoomLevel)
        {
            try
            {
                Uri gpxFileUri = null;

                if (this.MainViewModel.CurrentTrack != null || this.MainViewModel.CurrentRoute != null)
                {
                    // Always passes null in, so the result is either an exported file's URI or
                    // null.
                    gpxFileUri = await ExportCurrentTrackOrRouteAsync(gpxFileUri);
                }

                var templateFilePath = Path.Combine(PathHelper.GetAssetsFolder(), "3D-Terrain-Template.html");

                // If the template is missing, nothing is replaced and the previous HTML stays in
                // place.
                if (File.Exists(templateFilePath))
                {
                    // The invariant culture keeps a decimal point whatever the user's locale. For
                    // example, 47.123456 becomes "47.12346".
                    var latitude = center.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    var longitude = center.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    // If the zoom is outside 0 to 22, FirstOrDefault returns a default pair whose
                    // value is null, and "100000" is used instead.
                    var altitude = AltitudeMap.FirstOrDefault(i => i.Key == (int)zoomLevel).Value ?? "100000";

                    var html = File.ReadAllText(templateFilePath);
                    html = html.Replace("{ LATITUDE }", latitude);
                    html = html.Replace("{ LONGITUDE }", longitude);
                    html = html.Replace("{ ALTITUDE }", altitude);
                    // Wrapped in single quotes so that it is inserted as a string literal in the
                    // page's script.
                    html = html.Replace("{ APIKEY }", "'" + ApiKeyManager.Current.ApiKeyCesium + "'");

                    // bool.ToString gives "True" or "False", and lowering it gives the script
                    // literals "true" and "false".
                    html = html.Replace("{ IsShowLabelsEnabled }", IsShowLabelsEnabled.ToString().ToLower());
                    html = html.Replace("{ IsShowBuildingsEnabled }", IsShowBuildingsEnabled.ToString().ToLower());
                    html = html.Replace("{ IsShowFogEnabled }", IsShowFogEnabled.ToString().ToLower());
                    html = html.Replace("{ IsShowWaterEnabled }", IsShowWaterEnabled.ToString().ToLower());
                    html = html.Replace("{ IsLightningEnabled }", IsLightningEnabled.ToString().ToLower());

                    if (gpxFileUri != null)
                    {
                        html = html.Replace("{ IsOpenGpxFileEnabled }", "true");
                        // The URI is quoted like the API key so it becomes a string literal.
                        html = html.Replace("{ GpxFileUri }", "'" + gpxFileUri.AbsoluteUri + "'");
                    }
                    else
                    {
                        html = html.Replace("{ IsOpenGpxFileEnabled }", "false");
                        // An empty quoted string keeps the placeholder's script valid when there
                        // is no file to load.
                        html = html.Replace("{ GpxFileUri }", "''");
                    }

                    Terrain3DHTML = html;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Terrain3DViewModel.Refresh failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Starts the local HTTP server, then writes a GPX file into the Terrain3D folder and
        /// returns a localhost URI made from the file's name. A current track wins over a current
        /// route, and a route is first converted to a track. The GUID in the name gives every
        /// refresh a new file. The input value is returned unchanged if no file was written, and
        /// null is returned if anything throws.
        /// </summary>
        private async Task<Uri> ExportCurrentTrackOrRouteAsync(Uri gpxFileUri)
        {
            try
            {
                Servers.HttpServer.Current.Open();

                if (this.MainViewModel.CurrentTrack != null)
                {
                    var genericFilename = $"Track-{Guid.NewGuid().ToString()}.gpx";
                    var exportedFilePath = GpxHelper.ExportTrack(this.MainViewModel.CurrentTrack, Path.Combine(PathHelper.GetTerrain3DFolder(), genericFilename));

                    if (File.Exists(exportedFilePath))
                    {
                        gpxFileUri = new Uri("http://localhost/" + Path.GetFileName(exportedFilePath));
                    }
                }
                else if (this.MainViewModel.CurrentRoute != null)
                {
                    var genericFilename = $"Route-{Guid.NewGuid().ToString()}.gpx";
                    var track = await RoutingHelper.ConvertRouteToTrackAsync(this.MainViewModel.CurrentRoute);
                    var exportedFilePath = GpxHelper.ExportTrack(track, Path.Combine(PathHelper.GetTerrain3DFolder(), genericFilename));

                    if (File.Exists(exportedFilePath))
                    {
                        gpxFileUri = new Uri("http://localhost/" + Path.GetFileName(exportedFilePath));
                    }
                }

                return gpxFileUri;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Terrain3DViewModel.ExportCurrentTrackOrRoute failed: {0}", ex), "Error");

                return null;
            }
        }

        /// <summary>
        /// Setting this property is what triggers the debounced refresh through OnPropertyChanged.
        /// </summary>
        public Location MapCenter
        {
            get { return mapCenter; }
            set { SetProperty(ref mapCenter, value); }
        }

        public double MapZoom
        {
            get => mapZoom;
            set => SetProperty(ref mapZoom, value);
        }

        /// <summary>
        /// The view binds to this string; each rebuild replaces it completely.
        /// </summary>
        public string Terrain3DHTML
        {
            get => terrain3DHTML;
            set => SetProperty(ref terrain3DHTML, value);
        }

        /// <summary>
        /// Writes straight through to the settings and raises a change only when the value really
        /// differs. Turning sync off makes Refresh a no-op, but ManualSyncCommand still works.
        /// </summary>
        public bool IsSyncEnabled
        {
            get => Settings.Default.Terrain3DIsSyncEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsSyncEnabled != value)
                {
                    Settings.Default.Terrain3DIsSyncEnabled = value;
                    OnPropertyChanged(nameof(IsSyncEnabled));
                }
            }
        }

        /// <summary>
        /// Like the other display toggles below, changing this does not rebuild the page by itself.
        /// The new value is only used in the next refresh.
        /// </summary>
        public bool IsShowBuildingsEnabled
        {
            get => Settings.Default.Terrain3DIsShowBuildingsEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsShowBuildingsEnabled != value)
                {
                    Settings.Default.Terrain3DIsShowBuildingsEnabled = value;
                    OnPropertyChanged(nameof(IsShowBuildingsEnabled));
                }
            }
        }

        public bool IsShowFogEnabled
        {
            get => Settings.Default.Terrain3DIsShowFogEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsShowFogEnabled != value)
                {
                    Settings.Default.Terrain3DIsShowFogEnabled = value;
                    OnPropertyChanged(nameof(IsShowFogEnabled));
                }
            }
        }

        public bool IsShowWaterEnabled
        {
            get => Settings.Default.Terrain3DIsShowWaterEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsShowWaterEnabled != value)
                {
                    Settings.Default.Terrain3DIsShowWaterEnabled = value;
                    OnPropertyChanged(nameof(IsShowWaterEnabled));
                }
            }
        }

        public bool IsLightningEnabled
        {
            get => Settings.Default.Terrain3DIsLightningEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsLightningEnabled != value)
                {
                    Settings.Default.Terrain3DIsLightningEnabled = value;
                    OnPropertyChanged(nameof(IsLightningEnabled));
                }
            }
        }

        public bool IsShowLabelsEnabled
        {
            get => Settings.Default.Terrain3DIsShowLabelsEnabled;
            set
            {
                if (Settings.Default.Terrain3DIsShowLabelsEnabled != value)
                {
                    Settings.Default.Terrain3DIsShowLabelsEnabled = value;
                    OnPropertyChanged(nameof(IsShowLabelsEnabled));
                }
            }
        }

        #endregion

        #region ICommand & RelayCommand

        public ICommand GetCesiumAccessTokenCommand => getCesiumAccessTokenCommand ?? (getCesiumAccessTokenCommand = new CommandHandler(() => ExecuteGetCesiumAccessTokenCommand(), () => true));

        private void ExecuteGetCesiumAccessTokenCommand()
        {
            // Opens the Cesium website through the shell, normally in the default browser, where a
            // Cesium access token can be obtained.
            Process.Start("https://www.cesium.com");
        }

        public ICommand ManualSyncCommand => manualSyncCommand ?? (manualSyncCommand = new CommandHandler(() => ExecuteManualSyncCommand(), () => true));

        private void ExecuteManualSyncCommand()
        {
            // Bypasses both the IsSyncEnabled check and the timer, so the rebuild starts at once
            // even when sync is off.
            RefreshCore(MapCenter, MapZoom);
        }

        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));

        private void ExecuteCloseCommand()
        {
            // Unsubscribes before closing, so no message arrives for a window that is closing.
            // CloseAction must have been set by the view beforehand.
            UnregisterEvents();
            CloseAction.Invoke();
        }

        #endregion
    }
}
