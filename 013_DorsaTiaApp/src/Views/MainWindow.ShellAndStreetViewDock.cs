/*
 * Part of MainWindow that turns keyboard shortcuts and start-page actions into calls to the same
 * handlers the menu uses. It also draws track breaks as a map layer, copies GPX files to and from
 * the enabled sharing folders, and runs the street view that is docked in the bottom row of the
 * map grid. The dock, the hotel search and the bottom panel all share that row. The bottom panel
 * wins over the other two, and the hotel search wins over street view when sizing the row. Open
 * and close set _streetViewActive first, then UpdateBottomDockChrome sizes the row, and a
 * debounced timer saves the height. _streetViewCoupling stops route-point changes and map clicks
 * from triggering each other while the view is being moved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views
{
    public partial class MainWindow
    {
        // ------------------------------------------------------------------
        // Shell-Einstieg: die Tasten rufen dieselben Methoden auf wie die
        // Menüpunkte.
        // ------------------------------------------------------------------

        /// <summary>Bearbeiten der aktuell gewählten Route bzw. des Tracks.</summary>
        internal void ShellEditCurrent()
        {
            // Without a view model none of these actions has anything to work on, so the call does
            // nothing.
            if (_vm == null) return;
            // A selected route takes precedence over a selected track; if neither is selected the
            // call does nothing.
            if (_vm.IsRouteSelected) OnEditRouteClick(this, new RoutedEventArgs());
            else if (_vm.IsTrackSelected) OnEditTrackClick(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Each Shell entry passes the window as sender and a fresh RoutedEventArgs, so the handler
        /// runs exactly as it does for a menu click.
        /// </summary>
        internal void ShellNewRoute() => OnCreateNewRouteClick(this, new RoutedEventArgs());

        internal void ShellMapMode() => OnSelectMapClick(this, new RoutedEventArgs());

        /// <summary>Streckenanalyse öffnen.</summary>
        internal void ShellAnalysis() => OnShowAnalysisClick(this, new RoutedEventArgs());

        /// <summary>Straßenansicht zum Kartenmittelpunkt.</summary>
        internal void ShellStreetView() => ToggleStreetViewDock(CurrentMapCenter());

        internal void ShellInfoSites() => OnInfoSitesClick(this, new RoutedEventArgs());

        internal void ShellWelcomePage() => OnEditionsAndCostsClick(this, new RoutedEventArgs());

        /// <summary>
        /// The menu item and the shortcut share ShellCycleShaping, so both step through the modes
        /// in the same order.
        /// </summary>
        private void OnCycleShapingMenuClick(object? sender, RoutedEventArgs e) => ShellCycleShaping();

        internal void ShellCycleShaping()
        {
            if (_vm == null) return;
            // The next mode comes from ShapingPunktRegel.NaechsterModus applied to the current
            // mode, so the cycle order is defined entirely by that rule.
            _vm.SetAutoShapingCommand.Execute(
                ShapingPunktRegel.NaechsterModus(_vm.ShapingMode));
        }

        /// <summary>
        /// Toggle: dieselben Befehle wie der Menüpunkt
        /// „POI auf der Karte anzeigen / verbergen".
        /// </summary>
        internal void ShellTogglePois()
        {
            if (_vm == null) return;
            // The current visibility picks the command, so each call flips the state: visible POIs
            // get hidden, hidden ones get shown.
            if (_vm.ArePoisVisibleOnMap)
                _vm.HidePoisOnMapCommand.Execute(null);
            else
                _vm.ShowPoisOnMapCommand.Execute(null);
        }

        internal void ShellHelp() => OnOpenStartPageClick(this, new RoutedEventArgs());

        internal void ShellFeedback() => OnFeedbackClick(this, new RoutedEventArgs());

        internal async Task ShellChangeLanguageAsync()
        {
            try
            {
                // GetRequiredService throws if the settings service is missing; the catch below
                // only logs that case.
                var settings = App.Services.GetRequiredService<ISettingsService>();
                // The dialog starts from the culture that is active right now.
                var vm = new ChangeLanguageViewModel(settings, Loc.Instance.Culture.Name);
                var dlg = new Views.ChangeLanguageDialog(vm);
                // A false result (cancel or close) returns without a restart, so the language
                // stays as it is.
                if (!await dlg.ShowDialog<bool>(this))
                    return;
                // The restart reason carries the chosen code, so the log shows which language
                // triggered the restart.
                Helpers.Neustart.Anwendung(
                    "Sprachwechsel auf " + vm.Gewaehlt.Code);
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or the restart is only logged; the caller sees a
                // completed task.
                DebugLog.Write("[Shell] Sprachwechsel: " + ex.Message);
            }
        }

        // ------------------------------------------------------------------
        // Pausen (Stops) des aktuellen Tracks auf der Karte
        // ------------------------------------------------------------------

        private void AddBreaksLayer(Map map)
        {
            // A null view model makes the comparison false, so no layer is added when there is no
            // view model or breaks are switched off.
            if (_vm?.AreBreaksVisible != true) return;
            try
            {
                var breaks = _vm.CurrentTrackBreaks();
                // With no breaks, no layer is added at all, so nothing named Breaks appears on the
                // map.
                if (breaks.Count == 0) return;
                var features = new List<IFeature>();
                foreach (var b in breaks)
                {
                    // Break positions are in longitude and latitude; the map uses spherical
                    // Mercator metres, so each point is converted first.
                    var (mx, my) = SphericalMercator.FromLonLat(b.Longitude, b.Latitude);
                    var f = new GeometryFeature();
                    f.Geometry = new NetTopologySuite.Geometries.Point(mx, my);
                    // Each break is drawn as an orange dot with a white outline, scaled down to
                    // 0.6.
                    f.Styles.Add(new SymbolStyle
                    {
                        SymbolType = SymbolType.Ellipse,
                        Fill = new Brush(new Color(255, 165, 0)),
                        Outline = new Pen(Mapsui.Styles.Color.White, 2),
                        SymbolScale = 0.6,
                    });
                    // The label shows the break length in whole minutes, rounded by the "0"
                    // format, e.g. 12.6 minutes prints as 13; it is shifted 18 units vertically
                    // from the dot.
                    f.Styles.Add(new LabelStyle
                    {
                        Text = $"{b.TotalMinutes:0}",
                        ForeColor = Mapsui.Styles.Color.White,
                        BackColor = new Brush(new Color(48, 48, 48, 200)),
                        Offset = new Offset(0, -18),
                    });
                    features.Add(f);
                }
                // The layer style is null, so only each feature's own symbol and label styles are
                // drawn.
                map.Layers.Add(new MemoryLayer
                {
                    Name = "Breaks",
                    Features = features,
                    Style = null,
                });
            }
            catch (Exception ex) { DebugLog.Write("[Shell] Pausen zeichnen: " + ex.Message); }
        }

        internal void ShellTogglePoiLiveView() =>
            OnTogglePoiLiveViewClick(this, new RoutedEventArgs());

        /// <summary>
        /// true opens the route version list, false the track version list.
        /// </summary>
        internal void ShellToggleVersions(bool routen)
        {
            if (routen)
                OnRouteVersionsClick(this, new RoutedEventArgs());
            else
                OnTrackVersionsClick(this, new RoutedEventArgs());
        }

        /// <summary>
        /// true uploads the current route, false the current track.
        /// </summary>
        internal void ShellShareListItem(bool routen)
        {
            if (routen)
                OnUploadRouteToCloudClick(this, new RoutedEventArgs());
            else
                OnUploadTrackToCloudClick(this, new RoutedEventArgs());
        }

        /// <summary>Lädt alle GPX-Dateien aus den aktivierten Freigabeordnern.</summary>
        internal void ShellInstantSharingImport()
        {
            // Loading needs the view model, so nothing is imported without it.
            if (_vm == null) return;
            try
            {
                var settings = App.Services.GetRequiredService<ISettingsService>();
                var count = 0;
                // Folders come from the settings; a folder that no longer exists on disk is
                // skipped.
                foreach (var folder in
                    CloudDrivePaths.EnabledSharingFolders(settings))
                {
                    if (!Directory.Exists(folder)) continue;
                    // GetFiles with only a pattern searches the top level, so GPX files in
                    // subfolders are not loaded.
                    foreach (var f in Directory.GetFiles(folder, "*.gpx"))
                    {
                        _vm.LoadGpxFromFile(f);
                        // The count records files handed to LoadGpxFromFile; an exception from any
                        // file jumps to the catch, so the remaining files and the status update
                        // are skipped.
                        count++;
                    }
                }
                // The status bar shows the number handed over, e.g. "3 GPX".
                _vm.StatusText = $"{count} GPX";
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Shell] Sofortfreigabe-Import: " + ex.Message);
            }
        }

        /// <summary>Schreibt den aktuellen Eintrag als GPX in alle aktivierten Freigabeordner.</summary>
        internal void ShellInstantSharingExport()
        {
            if (_vm == null) return;
            var item = _vm.CurrentItem;
            // Without a current route or track there is nothing to write.
            if (item == null) return;
            try
            {
                var settings = App.Services.GetRequiredService<ISettingsService>();
                var folders = CloudDrivePaths.EnabledSharingFolders(settings);
                var count = 0;
                // Characters not allowed in file names split the name, and the pieces are joined
                // with underscores, e.g. "A/B:C" becomes "A_B_C".
                var name = string.Join("_",
                    item.Name.Split(Path.GetInvalidFileNameChars()));
                foreach (var folder in folders)
                {
                    if (!Directory.Exists(folder)) continue;
                    // File.Create overwrites an existing file of the same name in each folder.
                    using var stream = File.Create(
                        Path.Combine(folder, name + ".gpx"));
                    using var writer = new GpxWriter(stream);
                    // A source route is written in preference to a source track; the file is
                    // created and counted even if the item has neither.
                    if (item.SourceRoute != null) writer.WriteRoute(item.SourceRoute);
                    else if (item.SourceTrack != null) writer.WriteTrack(item.SourceTrack);
                    count++;
                }
                // The count is the number of folders a file was created in, e.g. "2 GPX".
                _vm.StatusText = $"{count} GPX";
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Shell] Sofortfreigabe-Export: " + ex.Message);
            }
        }

        internal void ShellBrowseSharingFolder(string? pfadSchluessel)
        {
            // A null or empty key is ignored, so the handler never sees an empty Tag.
            if (string.IsNullOrEmpty(pfadSchluessel)) return;
            // A temporary Button carries the key in its Tag and is passed as the sender, in place
            // of a real button click.
            var btn = new Button { Tag = pfadSchluessel };
            OnSharingBrowseClick(btn, new RoutedEventArgs());
        }

        /// <summary>
        /// Returns null when the control's top level is not a MainWindow, for example when the
        /// control is not attached to a window.
        /// </summary>
        internal static MainWindow? ShellOwner(Control c) => TopLevel.GetTopLevel(c) as MainWindow;

        /// <summary>Öffnet das 3D-Kartenfenster.</summary>
        internal void ShellShow3DMap()
        {
            OnShow3DMapClick(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Exposes KannKarte3DOeffnen to callers outside the window.
        /// </summary>
        internal bool ShellKannKarte3DOeffnen => KannKarte3DOeffnen();

        /// <summary>
        /// Steht der Beschriftungshaken im geöffneten 3D-Fenster?
        /// <c>null</c> bedeutet, es steht gerade kein 3D-Fenster offen.
        /// </summary>
        internal bool? ShellKarte3DBeschriftung =>
            _karte3D?.LabelsButton?.IsChecked == true ? true
            : (_karte3D?.LabelsButton == null ? null : false);

        /// <summary>Schaltet die Beschriftung im geöffneten 3D-Fenster (wenn keins offen: ignoriert).</summary>
        internal void ShellSetzeKarte3DBeschriftung(bool sichtbar)
        {
            // When no 3D window or no labels button exists, the request is dropped.
            var schalter = _karte3D?.LabelsButton;
            if (schalter != null)
                schalter.IsChecked = sichtbar;
        }

        /// <summary>
        /// The start page entries forward to the same click handlers as the window's own buttons.
        /// </summary>
        internal void StartseiteGoogleEarth()
            => OnGoogleEarthClick(this, new RoutedEventArgs());

        internal void StartseiteGoogleMaps()
            => OnGoogleMapsClick(this, new RoutedEventArgs());

        internal void StartseiteGeoCaching()
            => OnGeoCachingClick(this, new RoutedEventArgs());

        internal void StartseiteTerrain3D()
            => OnTerrain3DClick(this, new RoutedEventArgs());

        internal void StartseiteTdCloud()
            => OnTdCloudClick(this, new RoutedEventArgs());

        internal void ShellJumpStart()
            => OnJumpstartVideosClick(this, new RoutedEventArgs());

        /// <summary>
        /// The pegman layer is created on first access and bound to the map that is set on
        /// MapControl at that moment.
        /// </summary>
        private DorsaTia.App.Services.StreetViewPegmanLayer Pegman =>
            _streetViewPegman ??= new Services.StreetViewPegmanLayer(MapControl.Map);

        /// <summary>
        /// Yields null when no service provider is set or no settings service is registered; every
        /// caller checks for null before saving or loading.
        /// </summary>
        private static ISettingsService? StreetViewSettings => App.Services?.GetService<ISettingsService>();
        /// <summary>Ist die angedockte Straßenansicht gerade offen?</summary>
        internal bool IsStreetViewDockOpen => _streetViewActive;

        /// <summary>
        /// Aktiv gilt die Straßenansicht, sobald sie im Dock arbeitet oder ihr eigenes
        /// Fenster sichtbar ist.
        /// </summary>
        private void AktualisiereStreetViewZustand()
        {
            if (_vm == null) return;
            // The view counts as active while it is docked or while its floating window is
            // visible.
            _vm.IsStreetViewActive =
                _streetViewActive
                || (_streetViewWindow is { IsVisible: true });
        }

        // ------------------------------------------------------------------
        // Untere Leiste: Straßenansicht als Dock am unteren Fensterrand
        // ------------------------------------------------------------------

        private void OnStreetViewDockAttached(object? sender, VisualTreeAttachmentEventArgs e)
        {
            // The dock can be attached to the visual tree more than once; the flag ensures events
            // are subscribed only once, so handlers never fire twice.
            if (_streetViewWired) return;
            _streetViewWired = true;
            try
            {
                // If the dock is missing, the dereference throws and the catch below logs the
                // failed wiring.
                var dock = StreetViewDock!;
                dock.CloseRequested += CloseStreetViewDock;
                dock.UndockRequested += OnStreetViewUndockRequested;
                // The async POI and route calls are started and their tasks discarded, so the
                // dock's event returns at once.
                dock.CreatePoiRequested += loc => _ = CreatePoiAtAsync(loc);
                dock.StartRouteHereRequested += loc => _vm?.StartNewRouteAt(loc);
                dock.ViaPointRequested += loc => _ = _vm?.InsertViaPointAtNearestSegmentAsync(loc);
                dock.RouteToHereRequested += loc => _ = _vm?.AppendPointToCurrentRouteAsync(loc);
                dock.CenterMapRequested += CenterMapOnStreetViewLocation;
                dock.LiveFixChanged += OnStreetViewLiveFixChanged;

                // The orientation control and this window share one view model, so committed
                // bearings arrive in OnStreetViewBearingCommitted.
                if (StreetViewOrientation != null)
                    StreetViewOrientation.DataContext = _streetViewOrientationVm;
                _streetViewOrientationVm.BearingCommitted += OnStreetViewBearingCommitted;

                // The saved height is loaded before the chrome update, so a restored dock opens at
                // the last used size.
                var settings = StreetViewSettings;
                if (settings != null)
                    _streetViewHeight = StreetViewDockSettings.LoadHeight(settings);

                if (_vm != null)
                {
                    // Koppelung an den aktuellen Routenpunkt
                    _vm.RouteEditor.CurrentRoutePointChanged += OnStreetViewRoutePointChanged;
                    // Only IsBottomPanelVisible is acted on; see
                    // OnStreetViewRelevantVmPropertyChanged.
                    _vm.PropertyChanged += OnStreetViewRelevantVmPropertyChanged;
                }

                // The height hook is installed before the row is first sized, so later splitter
                // drags are recorded.
                HookStreetViewRowHeight();
                UpdateBottomDockChrome();
                // The dock is reopened only if it was active when the app last closed and the
                // bottom panel is not using the row.
                if (settings != null && StreetViewDockSettings.LoadActive(settings))
                {
                    // Erst nach dem Layoutlauf öffnen, damit die Kartenzeile schon gemessen ist.
                    if (_vm?.IsBottomPanelVisible != true)
                        Dispatcher.UIThread.Post(
                            () => OpenStreetViewDock(null),
                            DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                // The whole exception, including its stack, is logged; the dock then stays
                // unwired.
                DebugLog.Write($"[StreetView] Verdrahtung fehlgeschlagen: {ex}");
            }
        }

        private void OnStreetViewRelevantVmPropertyChanged(
            object? sender, PropertyChangedEventArgs e)
        {
            // Every other view model property is ignored here.
            if (e.PropertyName != nameof(MainWindowViewModel.IsBottomPanelVisible))
                return;
            // Die untere Leiste hat Vorrang vor Straßenansicht und Hotelsuche.
            if (_vm?.IsBottomPanelVisible == true && (_streetViewActive || _hotelAktiv))
            {
                // Closing the street view and the hotel search gives the row to the bottom panel;
                // CloseStreetViewDock updates the chrome itself.
                if (_streetViewActive)
                    CloseStreetViewDock();
                if (_hotelAktiv)
                    SchliesseHotelsuche();
                return;
            }

            // In all other cases, such as the bottom panel closing, only the row and the
            // visibilities are refreshed.
            UpdateBottomDockChrome();
        }

        /// <summary>
        /// Opening the street view "window" actually opens the dock.
        /// </summary>
        private void OpenStreetViewWindow(GeoLocation loc) => OpenStreetViewDock(loc);

        /// <summary>
        /// The floating window is opened first and then positioned at the given screen point, if it
        /// exists.
        /// </summary>
        internal void OpenStreetViewPopup(GeoLocation loc, PixelPoint bei)
        {
            OpenStreetViewFloatingWindow(loc);
            _streetViewWindow?.ZeigeAm(bei);
        }

        internal void OpenStreetViewDock(GeoLocation? loc, double heading = 0)
        {
            if (StreetViewDock == null) return;
            // The bottom panel and the hotel search share the row with the dock, so both are
            // closed before it opens.
            if (_vm is { IsBottomPanelVisible: true })
                _vm.HideBottomPanel();
            if (_hotelAktiv)
                SchliesseHotelsuche();
            // The flag must be set before the state update and the chrome update, since both read
            // it.
            _streetViewActive = true;
            AktualisiereStreetViewZustand();
            // The orientation overlay is shown before the margin is computed, because the margin
            // depends on its visibility.
            _streetViewOrientationVm.IsVisible = true;
            UpdateRoutingCapsuleMargin();
            NavigateStreetViewTo(loc, heading);
            UpdateBottomDockChrome();
            var settings = StreetViewSettings;
            // Saving true makes OnStreetViewDockAttached reopen the dock on the next start.
            if (settings != null)
                StreetViewDockSettings.SaveActive(settings, true);
        }

        private void UpdateRoutingCapsuleMargin()
        {
            if (MapOverlayRoutingInfoBar == null)
                return;
            // The routing bar is lifted to 64 pixels while the orientation overlay is visible, and
            // sits at 5 otherwise.
            var bottom = _streetViewOrientationVm.IsVisible ? 64 : 5;
            MapOverlayRoutingInfoBar.Margin = new Thickness(0, 0, 0, bottom);
        }

        internal void CloseStreetViewDock()
        {
            // If the dock is already closed the call does nothing, so repeated close requests
            // change nothing.
            if (!_streetViewActive) return;
            // The flag is cleared first, so the row height hook ignores the collapse that follows.
            _streetViewActive = false;
            AktualisiereStreetViewZustand();
            // The height is captured while the row still has its dock size; UpdateBottomDockChrome
            // below collapses it to zero.
            RememberStreetViewHeight();
            Pegman.Remove();
            MapControl.RefreshGraphics();
            _streetViewOrientationVm.IsVisible = false;
            UpdateRoutingCapsuleMargin();
            _streetViewOrientationVm.Clear();
            _streetViewCurrentLocation = null;
            UpdateBottomDockChrome();
            var settings = StreetViewSettings;
            if (settings == null) return;
            // The pending deferred save is stopped and the height written at once, so the timer
            // cannot save again afterwards.
            _streetViewSaveTimer?.Stop();
            StreetViewDockSettings.SaveHeight(settings, _streetViewHeight);
            StreetViewDockSettings.SaveActive(settings, false);
        }

        internal void ToggleStreetViewDock(GeoLocation loc)
        {
            // Closes when active and opens at the given location otherwise.
            if (_streetViewActive)
                CloseStreetViewDock();
            else
                OpenStreetViewDock(loc);
            // Beim Bearbeiten einer Route auf den ausgewählten Routenpunkt ausrichten.
            if (_vm?.RouteEditor.Route?.SelectedRoutePoint is { } punkt)
                OnStreetViewRoutePointChanged(punkt);
        }

        /// <summary>Schließt das Dock und öffnet die Ansicht am selben Ort als eigenes Fenster.</summary>
        private void OnStreetViewUndockRequested()
        {
            // The location is read from the dock before closing; with no location the dock just
            // closes and no window opens.
            var loc = StreetViewDock?.Vm.Location;
            CloseStreetViewDock();
            if (loc != null)
                OpenStreetViewFloatingWindow(loc);
        }

        /// <summary>
        /// Klappt die untere Leiste ein/zu: die Docks sitzen in der letzten
        /// Zeile des Kartenbereichs und sind bei geschlossener Leiste ausgeblendet.
        /// </summary>
        private void UpdateBottomDockChrome()
        {
            var rows = MapAreaGrid?.RowDefinitions;
            // The dock row is index 2, so grids with fewer than three rows are left alone.
            if (rows == null || rows.Count <= 2) return;
            var bottomVisible = _vm?.IsBottomPanelVisible == true;
            // The splitter is shown whenever anything occupies the bottom row.
            var active = bottomVisible || _streetViewActive || _hotelAktiv;
            if (MapBottomSplitter != null)
                MapBottomSplitter.IsVisible = active;
            if (StreetViewDock != null)
                StreetViewDock.IsVisible = _streetViewActive;
            if (HotelDock != null)
                HotelDock.IsVisible = _hotelAktiv;
            // The menu state is refreshed on every call, including when the bottom panel keeps the
            // row.
            UpdateStreetViewMenuState();

            if (bottomVisible) return;             // die untere Leiste haelt die Row
            // Hotel search takes precedence over street view when both flags are set.
            var bottomRow = rows[2];
            // Hotelsuche und Straßenansicht teilen sich die Zeile.
            if (_hotelAktiv)
            {
                bottomRow.MaxHeight = 2400;
                bottomRow.MinHeight = 120;
                // The stored hotel height is clamped and set as a fixed pixel height, with the row
                // allowed between 120 and 2400.
                bottomRow.Height = new GridLength(
                    StreetViewDockSettings.ClampHeight(_hotelHoehe),
                    GridUnitType.Pixel);
            }
            else if (_streetViewActive)
            {
                bottomRow.MaxHeight = 2400;
                bottomRow.MinHeight = 120;
                // Same limits as for the hotel search, using the height remembered from the
                // splitter.
                bottomRow.Height = new GridLength(
                    StreetViewDockSettings.ClampHeight(_streetViewHeight),
                    GridUnitType.Pixel);
            }
            else
            {
                // With nothing docked the row collapses to zero, so the map fills the area.
                bottomRow.MinHeight = 0;
                bottomRow.Height = new GridLength(0, GridUnitType.Pixel);
                bottomRow.MaxHeight = 0;
            }
            // The grid is measured and arranged again so the new row limits take effect.
            MapAreaGrid.InvalidateMeasure();
            MapAreaGrid.InvalidateArrange();
        }

        private void HookStreetViewRowHeight()
        {
            var rows = MapAreaGrid?.RowDefinitions;
            if (rows == null || rows.Count <= 2) return;
            // Height changes come from splitter drags and from UpdateBottomDockChrome; both pass
            // through this handler.
            rows[2].PropertyChanged += (_, args) =>
            {
                if (args.Property != RowDefinition.HeightProperty) return;
                if (!_streetViewActive) return;     // Hotel-Dock stellt eigene Höhen ein
                RememberStreetViewHeight();
            };
        }

        /// <summary>
        /// Merkt die per Splitter gezogene Zeilenhöhe und plant das Speichern ein.
        /// </summary>
        private void RememberStreetViewHeight()
        {
            var rows = MapAreaGrid?.RowDefinitions;
            if (rows == null || rows.Count <= 2) return;
            var height = rows[2].Height;
            // Star and Auto heights and anything under the 120 minimum, such as the zero of a
            // collapse, are not remembered.
            if (!height.IsAbsolute || height.Value < 120)
                return;
            // Changes under half a pixel, e.g. 300.3 against 300, do not restart the save timer.
            if (Math.Abs(height.Value - _streetViewHeight) < 0.5)
                return;
            _streetViewHeight = height.Value;
            ScheduleStreetViewHeightSave();
        }

        /// <summary>
        /// Debounced save: the timer is created once, and each call restarts its 1-second interval,
        /// so the height is written only after a second without changes.
        /// </summary>
        private void ScheduleStreetViewHeightSave()
        {
            if (_streetViewSaveTimer == null)
            {
                _streetViewSaveTimer = new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = TimeSpan.FromSeconds(1),
                };
                _streetViewSaveTimer.Tick += (_, _) =>
                {
                    // The timer stops itself in Tick, so each scheduled save runs only once.
                    _streetViewSaveTimer.Stop();
                    var settings = StreetViewSettings;
                    if (settings != null)
                        StreetViewDockSettings.SaveHeight(settings, _streetViewHeight);
                };
            }
            _streetViewSaveTimer.Stop();
            _streetViewSaveTimer.Start();
        }

        /// <summary>
        /// Richtet die Ansicht auf den neuen Routenpunkt aus; der Kurs folgt der Route.
        /// </summary>
        private void OnStreetViewRoutePointChanged(EditGpxRoutePointViewModel? point)
        {
            // The coupling flag blocks re-entry while a navigation started by coupling is still
            // running.
            if (!_streetViewActive || point == null || _streetViewCoupling)
                return;
            _streetViewCoupling = true;
            try
            {
                var punkte = _vm?.RouteEditor.Route?.RoutePoints;
                if (punkte == null)
                {
                    // Without a route point list there is no neighbour to take a direction from,
                    // so the view uses heading 0.
                    NavigateStreetViewTo(new GeoLocation(point.Latitude, point.Longitude));
                    return;
                }
                var index = punkte.IndexOf(point);
                var liste = punkte.Select(p => new GeoLocation(p.Latitude, p.Longitude)).ToList();
                // A point not found in the list gives index -1 and heading 0; otherwise the
                // heading follows the route at that index.
                var kurs = index >= 0 ? StreetViewUrlBuilder.HeadingAlongRoute(liste, index) : 0;
                NavigateStreetViewTo(new GeoLocation(point.Latitude, point.Longitude), kurs);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[StreetView] Kopplung an den Routenpunkt fehlgeschlagen: " + ex.Message);
            }
            finally { _streetViewCoupling = false; }
        }

        /// <summary>
        /// Führt die Ansicht dem Kartenklick nach. Liegt das Ziel am Klickort selbst,
        /// wird bei fehlender Abdeckung die nächste Abdeckung gesucht
        /// (siehe <c>WeicheAufAbdeckungAusAsync</c>).
        /// </summary>
        internal void OnMapClickedUpdateStreetView(GeoLocation ort)
        {
            // Clicks are ignored while the dock is closed or while a coupled navigation is
            // running.
            if (!_streetViewActive || _streetViewCoupling) return;
            try
            {
                // The target is chosen from the click point, the track points and the route
                // points; null means the click leads to no view change.
                var anfahrt = StreetViewKlickZiel.Bestimme(ort, TrackPunkteFuerStreetView(), RoutenPunkteFuerStreetView());
                if (anfahrt == null)
                    return;
                // If the location and the heading are both unchanged, navigating again is skipped.
                if (IsSameStreetViewLocation(_streetViewCurrentLocation, anfahrt.Ort)
                    && StreetViewDock?.Vm.Heading == anfahrt.Kurs)
                {
                    return;                        // dieselbe Stelle und derselbe Blick
                }
                // The flag is set around navigation so events raised by it do not loop back into
                // the coupling handlers.
                _streetViewCoupling = true;
                try { NavigateStreetViewTo(anfahrt.Ort, anfahrt.Kurs); }
                finally { _streetViewCoupling = false; }
                // Only targets taken from the click point itself get the coverage fallback, and
                // that search runs without being awaited.
                if (anfahrt.Quelle == StreetViewKlickQuelle.Klickort)
                    _ = WeicheAufAbdeckungAusAsync(anfahrt.Ort);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[StreetView] Kartenklick konnte die Sicht nicht nachfuehren: " + ex.Message);
            }
        }

        /// <summary>
        /// Am geklickten Ort gibt es keine Bilder: dann auf die nächste Abdeckung im
        /// Umkreis springen und von dort zur Klickstelle blicken.
        /// </summary>
        private async Task WeicheAufAbdeckungAusAsync(GeoLocation ort)
        {
            // A newer click cancels the previous search; only the latest click can move the view.
            _umkreisSuche?.Cancel();
            var abbruch = new CancellationTokenSource();
            _umkreisSuche = abbruch;
            try
            {
                // The free edition skips the fallback entirely; the finally block still releases
                // the token.
                if (LicenseGate.IsFreeEdition)
                    return;
                _streetViewCoverageHitTest ??= new StreetViewCoverageHitTest();
                // If the hit test finds imagery at the click point, the view already there is
                // kept.
                if (await _streetViewCoverageHitTest.HitTestAsync(
                        ort.Latitude, ort.Longitude, 14, abbruch.Token))
                    return;                         // an der Klickstelle gibt es Bilder
                var treffer = await _streetViewCoverageHitTest.NaechsterAbdeckungsPunktAsync(
                    ort.Latitude, ort.Longitude, abbruch.Token);
                // A result that arrives after a newer click cancelled this search is discarded.
                if (treffer == null || abbruch.IsCancellationRequested)
                    return;
                if (!_streetViewActive)
                    return;                         // zwischenzeitlich geschlossen worden
                var ziel = new GeoLocation(treffer.Breite, treffer.Laenge);
                // The bearing runs from the found coverage point toward the click point, so the
                // view looks at the spot that was clicked.
                var kurs = BearingHelper.DegreeBearing(
                    treffer.Breite, treffer.Laenge, ort.Latitude, ort.Longitude);
                DebugLog.Write($"[StreetView] Keine Bilder an der Klickstelle - naechste Abdeckung "
                    + $"{treffer.EntfernungMeter:0} m entfernt.");
                NavigateStreetViewTo(ziel, kurs);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[StreetView] Umkreissuche fehlgeschlagen: " + ex.Message);
            }
            finally
            {
                // The field is cleared only if it still holds this search, so a newer search's
                // token is not dropped; this token is always disposed.
                if (_umkreisSuche == abbruch)
                    _umkreisSuche = null;
                abbruch.Dispose();
            }
        }
    }
}
