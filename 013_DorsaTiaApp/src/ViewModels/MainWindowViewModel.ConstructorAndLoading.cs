/*
 * Sets up the main window's view model: the constructor creates the child view models (map, track
 * and route lists, archive, search, elevation, routing, quick routing, both editors), copies
 * persisted settings into backing fields and subscribes to the children's events. Selection in the
 * track list and the route list is kept exclusive. Picking in one list clears the other list, the
 * preview item and a previewable archive selection. The `_isResettingCheckboxes` flag stops the
 * item and list handlers from reacting to the checkbox changes those same handlers make. GPX data,
 * read from a stream or handed in already parsed, becomes `RouteItemViewModel` entries with
 * palette colours, may be auto-selected, and then triggers total-stat refresh and elevation
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Mapper;
using DorsaTia.Core.Services;
using DorsaTia.Elevation;

namespace DorsaTia.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        private bool _arePushpinsVisible = true;
        private bool _areBreaksVisible = true;

        /// <summary>
        /// Starts at -1, a value no list index can take, so no point counts as current until
        /// something sets it.
        /// </summary>
        public int CurrentPointIndex { get; private set; } = -1;
        [ObservableProperty]
        private string _statusText = Localization.Loc.Instance["Mvm_Ready"];
        [ObservableProperty]
        private bool _isTrackOrRouteInfoVisible = true;
        [ObservableProperty]
        private bool _canShowSurfaceTiles = true;
        [ObservableProperty]
        private PushpinRenderer.ShapingSize _shapingPointSize = PushpinRenderer.ShapingSize.Full;

        /// <summary>
        /// These initial values match the defaults the constructor passes to `settings.Get`. The
        /// constructor then overwrites the backing fields directly, so a missing setting leaves
        /// exactly these values in place.
        /// </summary>
        [ObservableProperty]
        private int _routingPointsMaximum = 29;

        [ObservableProperty]
        private int _trackConversionWayPointNumber = 29;

        [ObservableProperty]
        private double _routingMinimumDistance = 1.0;

        [ObservableProperty]
        private int _strokeThickness = 4;

        [ObservableProperty]
        private int _strokeOpacity = 100;

        [ObservableProperty]
        private DorsaTia.Core.Models.ShapingPointOptionEnum _shapingPointOption = DorsaTia.Core.Models.ShapingPointOptionEnum.Auto;

        /// <summary>
        /// The constructor replaces this with the stored percentage clamped to 50..200.
        /// </summary>
        [ObservableProperty]
        private int _uiZoomPercent = 100;

        public string PlatformText
        {
            // Built once when the object is created, from the runtime's OS and framework
            // descriptions.
            get; } = $"{RuntimeInformation.OSDescription} | {RuntimeInformation.FrameworkDescription}";

        /// <summary>
        /// Case-insensitive, so two spellings of the same path that differ only in letter case
        /// count once. Only `LoadGpxFromFile` adds to it; loads from a bare stream or from
        /// `FuegeGelesenesHinzu` leave it unchanged.
        /// </summary>
        private readonly HashSet<string> _loadedFilePaths = new(StringComparer.OrdinalIgnoreCase);
        public IReadOnlyCollection<string> LoadedFilePaths => _loadedFilePaths;
        /// <summary>
        /// Every waypoint that `LoadGpxFromStream` reads is appended here, across all files.
        /// `CloseAllItems` does not clear it.
        /// </summary>
        public List<GpxWayPoint> LoadedPois { get; } = new();

        [ObservableProperty]
        private bool _isDarkTheme = true;

        public ObservableCollection<PoiItemViewModel> PoisOnMap { get; } = new();

        [ObservableProperty]
        private bool _arePoisVisibleOnMap = true;

        [ObservableProperty]
        private bool _isMapControlsVisible = true;

        [ObservableProperty]
        private bool _isHeadingLocked = true;

        public RoutingAvoidsViewModel OverlayAvoids { get; } = new();

        private bool _isAbsoluteElevationMappingEnabled = true; // Höhenanzeige absolut/relativ

        public ObservableCollection<DorsaTia.Core.Mapper.ElevationDeltaItem> ElevationDeltas { get; } = new();
        private bool _istKarteHochGenugFuerSammelinfo = true;
        private bool _isMainMenuVisible = true;
        private string _statusRoutingProvider = "";
        private string _statusTravelMode = "";
        private string _statusOptimization = "";
        private string _statusPreference = "";
        private bool _istKarteHochGenugFuerLeisten = true;
        private string _statusAltitudeText = "";

        private double _actionButtonGridHeight = 120;
        private int _actionButtonGridRows = 3;
        private int _actionButtonGridColumns = 6;
        private double _actionButtonHeight = 38;
        private double _actionButtonFontSize = 18;

        public ObservableCollection<string> ShellHashTags { get; } = new();
        private DateTime _ffmpegGeprueftUm = DateTime.MinValue;

        /// <summary>
        /// Every child view model is created before any event subscription below, because each
        /// subscription dereferences one of them.
        /// </summary>
        public MainWindowViewModel(ISettingsService settings, IGeocodingService geocoding)
        {
            _settings = settings;
            _geocoding = geocoding;
            // Track time-zone correction defaults to on when the setting has never been stored.
            TrackTimeZoneDisplay.IsEnabled = settings.Get<bool>("IsTrackTimeZoneCorrectionEnabled", true);
            Map = new MapViewModel(settings);
            // Both lists are built with the same four column keys, so tracks and routes expose the
            // same sort and display columns.
            TrackList = new ItemListViewModel<RouteItemViewModel>("Name", "Distance", "Elevation", "Points");
            RoutesList = new ItemListViewModel<RouteItemViewModel>("Name", "Distance", "Elevation", "Points");
            Archive = new ArchiveViewModel(settings);
            BeobachteArchivPlatz();
            Search = new SearchViewModel(this, geocoding, settings);
            ElevationProfile = new ElevationProfileViewModel();
            Elevation = new ElevationCalculator(new ElevationService());
            Routing = new RoutingViewModel();
            QuickRouting = new QuickRoutingViewModel(this, settings);
            InitialisiereVerbundeneRouten();

            // The returned task is discarded, so the event handler does not wait for the
            // quick-route profile update to finish.
            QuickRouting.Changed += () => { _ = UpdateQuickRouteElevationProfileAsync(); };
            QuickRouting.PropertyChanged += (_, e) =>
            {
                // Only a change of `IsActive` refreshes the profile and the context-menu commands;
                // every other quick-routing property change is ignored here.
                if (e.PropertyName != nameof(QuickRoutingViewModel.IsActive))
                {
                    return;
                }
                _ = UpdateQuickRouteElevationProfileAsync();
                MeldeKontextmenueKommandos();
            };
            // Startwerte der "Oeffnen"-Schalter vom gelesenen Modus ableiten.
            SyncOpenSettingsFromMapToggles();
            TrackEditor = new TrackEditorViewModel();
            // Any map-route update also re-raises `AktuelleRouteIstRundtour`, so bindings re-read
            // it whenever the drawn routes change.
            UpdateMapRoutesRequested += () => OnPropertyChanged(nameof(AktuelleRouteIstRundtour));
            RouteEditor = new RouteEditorViewModel(this);
            RouteEditor.CloseRequested += () => CloseEditor();
            // The embedded editor's visibility and the undock switch follow the editor's state.
            PropertyChanged += (_, e) => EditorAbdockenMelden(e.PropertyName);
            // `FitToViewTarget` is set before `FitToViewRequested` is raised, so the listener
            // reads the current item as its target. Without a current item nothing happens.
            RouteEditor.FitToRouteRequested += () =>
            {
                if (CurrentItem is null)
                {
                    return;
                }

                FitToViewTarget = CurrentItem;
                FitToViewRequested?.Invoke();
            };
            // Auswahl im Trackpunkt-Editor (Liste/Map)
            TrackEditor.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(TrackEditorViewModel.HasSelectedTrackPoint))
                {
                    MeldeWegpunktVerschieben();
                }
            };
            // Three sources move the waypoint marker: a track-point selection, a route-point
            // change, and a change of the editor's route or visibility.
            RouteEditor.CurrentRoutePointChanged += (_) => MeldeWegpunktVerschieben();
            // Änderung der aktuellen Route oder der Sichtbarkeit -> Punkt nachziehen
            RouteEditor.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(RouteEditorViewModel.Route) || e.PropertyName == nameof(RouteEditorViewModel.IsVisible))
                {
                    MeldeWegpunktVerschieben();
                }
            };
            TrackEditor.ClosedRequested += () => CloseEditor();
            // An item built from a track has its derived data rebuilt from `SourceTrack` and its
            // elevation-dependent state refreshed. In any other case the map is only asked to
            // redraw its routes.
            TrackEditor.Changed += () =>
            {
                if (CurrentItem is not null && CurrentItem.SourceTrack is not null)
                {
                    CurrentItem.RebuildFromSource();
                    RefreshAfterElevationChange(CurrentItem);
                }
                else
                {
                    UpdateMapRoutesRequested?.Invoke();
                }
            };
            TrackEditor.CenterRequested += () =>
            {
                if (CurrentItem is null)
                {
                    return;
                }

                FitToViewTarget = CurrentItem;
                FitToViewRequested?.Invoke();
            };
            // Map clicks reach the track editor only while it is visible; otherwise the click is
            // dropped here.
            Map.MapClicked += loc =>
            {
                if (!TrackEditor.IsVisible)
                {
                    return;
                }

                TrackEditor.HandleMapClick(loc);
            };
            // All the work is posted to the UI thread, so the notifications and the map refresh
            // run there whichever thread raised the licence event. A failure in `Map.RefreshModes`
            // is written to the trace instead of being thrown.
            ProFeatures.ProStateChanged += (_, _) => Dispatcher.UIThread.Post(() =>
            {
                OnPropertyChanged(nameof(IsFreeEditionProperty));
                PruefeProfilKartenFallback();
                try { Map.RefreshModes(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Map.RefreshModes nach Lizenzwechsel: " + ex.Message, "Error"); }
            });
            // A language change re-raises `ShapingPointOptionsShort`, so the option labels are
            // read again in the new language.
            Loc.Instance.PropertyChanged += (_, _) =>
                OnPropertyChanged(nameof(ShapingPointOptionsShort));
            // Out-of-range stored values are pulled to the nearest limit: 250 becomes 200, and 20
            // becomes 50.
            _uiZoomPercent = Math.Clamp(settings.Get<int>("UiZoomPercent", 100), 50, 200);
            // The stored number is clamped to 0..3 before the cast, so no value outside those four
            // enum slots reaches the field.
            _shapingPointSize = (PushpinRenderer.ShapingSize)Math.Clamp(settings.Get<int>("ShapingPointSize", 3), 0, 3);
            _isElevationVisible = settings.Get<bool>("IsElevationVisible", false);
            _isTrackOrRouteInfoVisible = settings.Get<bool>("IsTrackOrRouteInfoVisible", false);
            _isHeadingLocked = settings.Get<bool>(HeadingLockedKey, true);
            _routingPointsMaximum = settings.Get<int>("RoutingPointsMaximum", 29);
            _trackConversionWayPointNumber = settings.Get<int>("TrackConversionWayPointNumber", 29);
            _routingMinimumDistance = settings.Get<double>("RoutingMinimumDistance", 1.0);
            _strokeThickness = settings.Get<int>("StrokeThickness", 4);
            _strokeOpacity = settings.Get<int>("StrokeOpacity", 100);
            // The fields above are assigned directly, so no generated change notification fires
            // for them. `UiScale` and `UiZoomText` are therefore raised by hand before `UiScale`
            // is pushed to the provider.
            OnPropertyChanged(nameof(UiScale));
            OnPropertyChanged(nameof(UiZoomText));
            // App-weite UI-Skalierung treibt den Provider an.
            UiScaleProvider.Instance.Scale = UiScale;
            // Returns at once while checkboxes are being reset, so the selection changes made
            // during the reset do not start another selection pass.
            TrackList.SelectionChanged += () =>
            {
                if (_isResettingCheckboxes)
                {
                    return;
                }

                // Die Track-Sammlung ist die einzige Anzeige – wird ein Track ausgewählt,
                // muss die andere Liste geleert sein und die Vorschau-Hülle mit.
                if (TrackList.SelectedItem is not null)
                {
                    if (RoutesList.SelectedItem is not null)
                    {
                        RoutesList.SelectedItem = null;
                    }

                    if (PreviewItem is not null)
                    {
                        PreviewItem = null;
                    }

                    if (Archive.SelectedItem is { IsPreviewable: true })
                    {
                        Archive.SelectedItem = null;
                    }

                    // All checkboxes are cleared first. The chosen track is then re-checked with
                    // the flag raised, so `OnTrackItemPropertyChanged` skips clearing the routes
                    // and calling `UpdateSelectionState`; both are covered by this handler.
                    ResetAllCheckboxes();
                    _isResettingCheckboxes = true;
                    TrackList.SelectedItem.IsSelected = true;
                    _isResettingCheckboxes = false;
                }

                // This also runs when the selection became null, so deselecting clears the map and
                // the elevation profile.
                OnItemSelected(TrackList.SelectedItem);
                UpdateSelectionState();
            };

            RoutesList.SelectionChanged += () =>
            {
                if (_isResettingCheckboxes)
                {
                    return;
                }

                // Mirrors the track-list handler: choosing a route clears the track selection, the
                // preview item and a previewable archive selection, then re-checks only this
                // route.
                if (RoutesList.SelectedItem is not null)
                {
                    if (TrackList.SelectedItem is not null)
                    {
                        TrackList.SelectedItem = null;
                    }

                    if (PreviewItem is not null)
                    {
                        PreviewItem = null;
                    }

                    if (Archive.SelectedItem is { IsPreviewable: true })
                    {
                        Archive.SelectedItem = null;
                    }

                    ResetAllCheckboxes();
                    _isResettingCheckboxes = true;
                    RoutesList.SelectedItem.IsSelected = true;
                    _isResettingCheckboxes = false;
                }

                OnItemSelected(RoutesList.SelectedItem);
                UpdateSelectionState();
            };

            // Per-item `PropertyChanged` handlers are attached to added items and detached from
            // removed ones, so a removed track no longer drives the checkbox logic.
            TrackList.Items.CollectionChanged += (_, args) =>
            {
                if (args.NewItems is not null)
                {
                    foreach (var item in args.NewItems.OfType<RouteItemViewModel>())
                    {
                        item.PropertyChanged += OnTrackItemPropertyChanged;
                    }
                }

                if (args.OldItems is not null)
                {
                    foreach (var item in args.OldItems.OfType<RouteItemViewModel>())
                    {
                        item.PropertyChanged -= OnTrackItemPropertyChanged;
                    }
                }
                InvalidateAggregate();
                UpdateSelectionState();
                OnPropertyChanged(nameof(AreAllTracksSelected));
                OnPropertyChanged(nameof(AreNotAllTracksSelected));
            };

            RoutesList.Items.CollectionChanged += (_, args) =>
            {
                if (args.NewItems is not null)
                {
                    foreach (var item in args.NewItems.OfType<RouteItemViewModel>())
                    {
                        item.PropertyChanged += OnRouteItemPropertyChanged;
                    }
                }

                if (args.OldItems is not null)
                {
                    foreach (var item in args.OldItems.OfType<RouteItemViewModel>())
                    {
                        item.PropertyChanged -= OnRouteItemPropertyChanged;
                    }
                }
                // The all-routes overview is ended without notice once one or no routes remain,
                // since there is nothing left to compare.
                if (IsShowAllRoutesActive && RoutesList.Items.Count <= 1)
                {
                    BeendeRoutenuebersichtStumm();
                }
                UpdateSelectionState();
            };

            Routing.RouteCalculated += (result) =>
            {
                // The distance is converted from metres to kilometres for the name, so 12500 m is
                // passed to `Einheiten.Distanz` as 12.5. Each result point's altitude becomes the
                // route point's elevation.
                var gpx = new GpxRoute { Name = DorsaTia.App.Localization.Loc.Instance["Suite_CalculatedRoute"] + " (" + Einheiten.Distanz(result.DistanceMeters / 1000.0) + ")" };
                foreach (var p in result.Points)
                {
                    gpx.RoutePoints.Add(new GpxRoutePoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude });
                }
                gpx.Warnings.AddRange(result.Warnings);
                var item = new RouteItemViewModel(gpx)
                {
                    ColorHex = NextRouteColor()
                };
                RoutesList.Items.Add(item);
                // The calculated route is appended with the next route colour and selected at
                // once.
                RoutesList.SelectedItem = item;
                StatusText = Routing.RoutingStatus;

                // The caution notice is shown only when the result carries warnings and a handler
                // is attached to `HinweisAnzeigen`.
                if (result.Warnings.Count > 0)
                {
                    var loc = DorsaTia.App.Localization.Loc.Instance;
                    HinweisAnzeigen?.Invoke(loc["Db_Text_Caution"], loc["Rt_Text_CalculateRouteCompleted"],
                        loc["Rt_Text_CheckWarnings"]);
                }
            };

            // Profilwechsel -> Kontextmenue sofort neu rechnen.
            UserProfileService.Instance.PropertyChanged += (_, _) => MeldeKontextmenueKommandos();
            Map.PropertyChanged += (_, e) =>
            {
                // Of all map property changes, only the offline-mode switch refreshes the
                // context-menu commands.
                if (e.PropertyName == nameof(MapViewModel.IsOfflineModeActive))
                {
                    MeldeKontextmenueKommandos();
                }
            };

        }

        /// <summary>Clears all IsSelected flags without triggering SelectionChanged.</summary>
        private void ResetAllCheckboxes()
        {
            // The flag is cleared in `finally`, so an exception thrown by an item's property
            // handler cannot leave selection handling switched off. `InvalidateAggregate` runs
            // once afterwards instead of once per item.
            _isResettingCheckboxes = true;
            try
            {
                foreach (var item in TrackList.Items)
                {
                    item.IsSelected = false;
                }

                foreach (var item in RoutesList.Items)
                {
                    item.IsSelected = false;
                }
            }
            finally
            {
                _isResettingCheckboxes = false;
            }
            InvalidateAggregate();
        }

        /// <summary>Schließt alles: beendet offene Editor, leert beide Listen, räumt GPX-Overlays auf.</summary>
        public void CloseAllItems()
        {
            // Any open editor is closed first, while its item still exists. Selections are nulled
            // before the lists are cleared, so no selection refers to a removed item.
            if (IsEditorOpen)
            {
                CloseEditorCore();
            }
            TrackList.SelectedItem = null;
            RoutesList.SelectedItem = null;
            ResetAllCheckboxes();
            TrackList.Items.Clear();
            RoutesList.Items.Clear();
            // After the lists are emptied, linked routes are forced off, all derived counts and
            // flags are re-announced, and the map is asked to redraw.
            VerbundeneRoutenZwangsAus();
            InvalidateAggregate();
            UpdateSelectionState();
            RefreshTotalStats();
            OnPropertyChanged(nameof(AreAllTracksSelected));
            OnPropertyChanged(nameof(AreNotAllTracksSelected));
            OnPropertyChanged(nameof(AreAllRoutesSelected));

            UpdateMapRoutesRequested?.Invoke();

            StatusText = DorsaTia.App.Localization.Loc.Instance["Mvm_Ready"];
        }

        /// <summary>
        /// Several tracks may stay checked together, but a checked track unchecks every route and
        /// clears the route selection. The aggregate and the all-selected flags are refreshed even
        /// during a reset. `UpdateSelectionState` is left to the caller in that case.
        /// </summary>
        private void OnTrackItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(RouteItemViewModel.IsSelected))
            {
                return;
            }
            // Gegenseitiges Leeren nur, wenn nicht gerade zurückgesetzt wird.
            if (!_isResettingCheckboxes && sender is RouteItemViewModel { IsSelected: true } eingaenger)
            {
                // The flag is raised while the routes are unchecked, so
                // `OnRouteItemPropertyChanged` ignores those changes.
                _isResettingCheckboxes = true;
                try
                {
                    foreach (var routenEintrag in RoutesList.Items)
                    {
                        routenEintrag.IsSelected = false;
                    }
                    if (RoutesList.SelectedItem is not null)
                    {
                        RoutesList.SelectedItem = null;
                    }
                }
                finally
                {
                    _isResettingCheckboxes = false;
                }
            }
            InvalidateAggregate();
            OnPropertyChanged(nameof(AreAllTracksSelected));
            OnPropertyChanged(nameof(AreNotAllTracksSelected));
            if (!_isResettingCheckboxes)
            {
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// Keeps at most one route checked. If routes A and B exist and A is checked, checking B
        /// unchecks A and every track, then makes B the list's selected item. Unchecking the
        /// selected route clears `RoutesList.SelectedItem`.
        /// </summary>
        private void OnRouteItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_isResettingCheckboxes)
            {
                return;
            }
            if (e.PropertyName != nameof(RouteItemViewModel.IsSelected))
            {
                return;
            }
            // An unchecked sender only matters when it is the list's current selection; other
            // unchecked routes change nothing.
            if (sender is not RouteItemViewModel { IsSelected: true } selectedRoute)
            {
                if (ReferenceEquals(RoutesList.SelectedItem, sender))
                {
                    RoutesList.SelectedItem = null;
                }
                return;
            }
            // Die Routen-Sammlung ist die einzige Anzeige – alle anderen Routen UND
            // der gesamte Track-Bestand sind abzuwählen, nur die gewählte bleibt
            // sichtbar.
            _isResettingCheckboxes = true;
            try
            {
                foreach (var other in RoutesList.Items)
                {
                    if (other != selectedRoute)
                    {
                        other.IsSelected = false;
                    }
                }

                foreach (var track in TrackList.Items)
                {
                    track.IsSelected = false;
                }
            }
            finally
            {
                _isResettingCheckboxes = false;
            }
            RoutesList.SelectedItem = selectedRoute;
            OnPropertyChanged(nameof(AreAllRoutesSelected));
        }

        /// <summary>
        /// Shows one item on the map and in the profile, or clears both when given null.
        /// `ElevationPositionChanged` then receives null so listeners drop their cursor.
        /// </summary>
        private void OnItemSelected(RouteItemViewModel? item)
        {
            if (item is null)
            {
                Map.ClearRoute();
                ElevationProfile.Clear();

                // Profilliste leeren und Cursor reset
                MaxProfileIndex = 0;
                ProfileIndex = 0;
                ElevationPositionChanged?.Invoke(null);
                OnPropertyChanged(nameof(InspectorTitle));
                StatusText = DorsaTia.App.Localization.Loc.Instance["Mvm_Ready"];
                return;
            }

            Map.SetRoute(item.Points, item.Waypoints);
            ElevationProfile.SetData(item.Points);

            // Neue Profilindex-Obergrenze und Reset zu 0
            MaxProfileIndex = Math.Max(0, item.Points.Count - 1);
            ProfileIndex = 0;
            OnPropertyChanged(nameof(InspectorTitle));
            OnPropertyChanged(nameof(ProfilePositionText));

            if (item.Points.Count > 0)
            {
                // Zur Mitte der Strecke springen
                int middle = item.Points.Count / 2;
                Map.CenterOnLocationCommand.Execute(item.Points[middle]);
            }

            StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_ItemSelectedSummary"], item.Name, item.DistanceText, item.ElevationText);
        }

        /// <summary>
        /// A missing file returns without touching `StatusText`.
        /// </summary>
        public void LoadGpxFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                using var stream = File.OpenRead(path);
                // `LoadGpxFromStream` catches its own parse errors, reports them in `StatusText`
                // and returns normally. So the path is recorded in that case too, and this catch
                // only sees failures from opening the file.
                LoadGpxFromStream(stream, Path.GetFileName(path), path);
                _loadedFilePaths.Add(path);
            }
            catch (Exception ex)
            {
                StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_ErrorLoading"], Path.GetFileName(path), ex.Message);
            }
        }

        public void LoadGpxFromStream(Stream stream, string fileName, string? fullPath = null)
        {
            // The colour index is the list's count before the add, so the n-th entry of each list
            // gets palette colour n. Tracks and routes are counted separately. A track added to a
            // list holding 2 tracks gets colour 2.
            string ColorAt(int idx) => RouteColorPalette.GetColorHex(idx);

            try
            {
                using var reader = new GpxReader(stream);
                var routes = new List<GpxRoute>();
                var tracks = new List<GpxTrack>();
                string? creator = null;

                // Each metadata block overwrites `creator`, so the last one read applies to every
                // item. Waypoints go straight into `LoadedPois`, so any read before a later parse
                // error stay there.
                while (reader.Read())
                {
                    switch (reader.ObjectType)
                    {
                        case GpxObjectType.Metadata:
                            creator = reader.Attributes?.Creator;
                            break;

                        case GpxObjectType.Route:
                            routes.Add(reader.Route);
                            break;

                        case GpxObjectType.Track:
                            tracks.Add(reader.Track);
                            break;

                        case GpxObjectType.WayPoint:
                            if (reader.WayPoint is not null)
                            {
                                LoadedPois.Add(reader.WayPoint);
                            }
                            break;
                    }
                }

                var added = new List<RouteItemViewModel>();
                var addedTracks = new List<RouteItemViewModel>();
                var addedRoutes = new List<RouteItemViewModel>();

                // Routes are added before tracks. Each add raises the list's `CollectionChanged`,
                // which attaches that item's property handler.
                foreach (var r in routes)
                {
                    var vm = new RouteItemViewModel(r)
                    {
                        ColorHex = ColorAt(RoutesList.Items.Count),
                        GpxCreator = creator ?? "",
                        SourceFileName = fileName,
                        SourceFilePath = fullPath ?? ""
                    };
                    RoutesList.Items.Add(vm);
                    added.Add(vm);
                    addedRoutes.Add(vm);
                }

                foreach (var t in tracks)
                {
                    var vm = new RouteItemViewModel(t)
                    {
                        ColorHex = ColorAt(TrackList.Items.Count),
                        GpxCreator = creator ?? "",
                        SourceFileName = fileName,
                        SourceFilePath = fullPath ?? ""
                    };
                    TrackList.Items.Add(vm);
                    added.Add(vm);
                    addedTracks.Add(vm);
                }

                // Nur setzen, wenn weder Track noch Route ausgewählt ist und keine
                // Routenübersicht aktiv ist
                if (!IsShowAllRoutesActive && TrackList.SelectedItem is null && RoutesList.SelectedItem is null)
                {
                    if (addedTracks.Count > 0)
                    {
                        TrackList.SelectedItem = addedTracks[0];
                    }
                    else if (addedRoutes.Count > 0)
                    {
                        RoutesList.SelectedItem = addedRoutes[0];
                    }
                }

                // The status reports the counts of routes and tracks; waypoints are not counted.
                StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_Loaded"], fileName, routes.Count, tracks.Count);
                RefreshTotalStats();
                // The elevation load receives every new item, routes first and then tracks.
                AutoLoadElevationAsync(added);
            }
            catch (Exception ex)
            {
                StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_ErrorLoading"], fileName, ex.Message);
            }
        }

        /// <summary>
        /// Takes already parsed tracks and routes through the same add, colour and auto-select
        /// steps as `LoadGpxFromStream`. No creator or full path is set and `LoadedPois` is not
        /// touched. When both lists are empty, nothing changes, not even the status.
        /// </summary>
        public void FuegeGelesenesHinzu(
            IReadOnlyList<GpxTrack> tracks,
            IReadOnlyList<GpxRoute> routen,
            string quellDatei)
        {
            string ColorAt(int idx) => RouteColorPalette.GetColorHex(idx);

            if (tracks.Count == 0 && routen.Count == 0)
            {
                return;
            }

            var added = new List<RouteItemViewModel>();
            var addedTracks = new List<RouteItemViewModel>();
            var addedRoutes = new List<RouteItemViewModel>();

            foreach (var r in routen)
            {
                var vm = new RouteItemViewModel(r)
                {
                    ColorHex = ColorAt(RoutesList.Items.Count),
                    SourceFileName = quellDatei
                };
                RoutesList.Items.Add(vm);
                added.Add(vm);
                addedRoutes.Add(vm);
            }

            foreach (var t in tracks)
            {
                var vm = new RouteItemViewModel(t)
                {
                    ColorHex = ColorAt(TrackList.Items.Count),
                    SourceFileName = quellDatei
                };
                TrackList.Items.Add(vm);
                added.Add(vm);
                addedTracks.Add(vm);
            }

            if (!IsShowAllRoutesActive && TrackList.SelectedItem is null && RoutesList.SelectedItem is null)
            {
                if (addedTracks.Count > 0)
                {
                    TrackList.SelectedItem = addedTracks[0];
                }
                else if (addedRoutes.Count > 0)
                {
                    RoutesList.SelectedItem = addedRoutes[0];
                }
            }

            StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_Loaded"], quellDatei, routen.Count, tracks.Count);
            RefreshTotalStats();
            AutoLoadElevationAsync(added);
        }

        /// <summary>
        /// While no handler is attached, `CreateRoutingOverlayFromItem` does nothing.
        /// </summary>
        public Func<RouteItemViewModel, Task>? RoutingOverlayAusEintragHandler { get; set; }

        /// <summary>
        /// Eintrag → Routing-Overlay über den eingehängten Handler.
        /// </summary>
        [RelayCommand]
        private async Task CreateRoutingOverlayFromItem(RouteItemViewModel? item)
        {
            if (item is null || RoutingOverlayAusEintragHandler is null)
            {
                return;
            }
            await RoutingOverlayAusEintragHandler(item);
        }

        public string TotalStatsText
        {
            get
            {
                // Recomputed on every read from `AllItems`; an empty set gives an empty string.
                // Two items of 10.5 km and 20 km pass a distance of 30.5 to
                // `Einheiten.DistanzWert`.
                var items = AllItems.ToList();
                if (items.Count == 0)
                {
                    return "";
                }

                double dist = items.Sum(i => i.DistanceKm);
                double elev = items.Sum(i => i.ElevationGainM);
                string template = DorsaTia.App.Localization.Loc.Instance["Mvm_TotalStats"];
                return string.Format(template, items.Count,
                    Einheiten.DistanzWert(dist), Einheiten.HoeheWert(elev),
                    Einheiten.DistanzEinheit, Einheiten.HoehenEinheit);
            }
        }

        /// <summary>
        /// Only raises the notification; the text itself is recomputed when the binding reads it.
        /// </summary>
        public void RefreshTotalStats() => OnPropertyChanged(nameof(TotalStatsText));

        [RelayCommand]
        private async Task CalculateRoute()
        {
            // The map's route points are copied into a list before the check, and that copy is
            // handed to the routing command. At least two points are required; with fewer, only a
            // prompt is shown.
            var points = Map.RoutePoints.ToList();
            if (points.Count < 2)
            {
                StatusText = DorsaTia.App.Localization.Loc.Instance["Mvm_PlaceTwoWaypoints"];
                return;
            }

            await Routing.CalculateRouteCommand.ExecuteAsync(points);
            // Success and failure alike: the routing status reaches the status bar.
            StatusText = Routing.RoutingStatus;
        }
    }
}
