using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Models;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Mapper;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using RegionalOffers = DorsaTia.App.Services.RegionalOffers;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>All track points of the given item as a flat list (empty without a track).</summary>
    public IReadOnlyList<GpxPoint> TrackPunkteVon(RouteItemViewModel item)
    {
        var seg = item?.SourceTrack;
        if (seg is null) return [];
        return seg.Segments.SelectMany(s => s.TrackPoints).Cast<GpxPoint>().ToList();
    }

    public IReadOnlyList<GpxPoint> AktuelleTrackPunkte() => TrackPunkteVon(CurrentItem);

    /// <summary>Calculates the elevation bands from the elevations of the current track.</summary>
    public void AktualisiereHoehenbaender()
    {
        var track = CurrentItem?.SourceTrack;
        var elevations = track == null
            ? Array.Empty<double?>()
            : track.Segments.SelectMany(seg => seg.TrackPoints).Select(p => p.Elevation);

        var items = ElevationDeltaBands.Berechne(elevations, IsAbsoluteElevationMappingEnabled);
        ElevationDeltas.Clear();
        foreach (var item in items)
            ElevationDeltas.Add(item);
        // The legend has eight text slots, LegendeText0 to LegendeText7, and all are refreshed
        // after the bands change.
        for (var i = 0; i < 8; i++)
            OnPropertyChanged($"LegendeText{i}");
    }

    private void MeldeEinfaerbungsAnzeigen()
    {
        OnPropertyChanged(nameof(IstEinfaerbungAktiv));
        OnPropertyChanged(nameof(IstHoehenLegendeSichtbar));
        OnPropertyChanged(nameof(IstTempoLegendeSichtbar));
        OnPropertyChanged(nameof(IstMappingLegendeSichtbar));
        OnPropertyChanged(nameof(IstLegendeAbsolutKnopfSichtbar));
        OnPropertyChanged(nameof(IstLegendeRelativKnopfSichtbar));
        // Always notify all legend texts.
        for (var i = 0; i < 8; i++)
            OnPropertyChanged($"LegendeText{i}");
        MeldeSammelinfo();
        ToggleElevationMappingCommand.NotifyCanExecuteChanged();
        ToggleSpeedMappingCommand.NotifyCanExecuteChanged();
        EnableAbsoluteMappingCommand.NotifyCanExecuteChanged();
        EnableRelativeMappingCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Called when the selection changes in the route list (from view code-behind).</summary>
    public void MeldeEinfaerbungNachAuswahlwechsel()
    {
        // Selection changes that occur before InitializeMapping are ignored, so the stored
        // settings are not overwritten by early selection events.
        if (!_mappingInitialized) return;
        // Colouring is switched off when the new selection has no track, but it is not switched
        // back on when a track is selected again.
        if (CurrentItem?.SourceTrack is null) SchalteEinfaerbungenAus();
        AktualisiereHoehenbaender();
        MeldeEinfaerbungsAnzeigen();
    }

    /// <summary>Turns off elevation and speed coloring.</summary>
    public void SchalteEinfaerbungenAus()
    {
        IsElevationMappingActive = false;
        IsSpeedMappingActive = false;
    }

    private void InitializeMapping()
    {
        // Runs once; the backing fields are set directly so property setters do not write the
        // loaded values back to settings.
        if (_mappingInitialized) return;
        _mappingInitialized = true;
        _isAbsoluteElevationMappingEnabled = _settings.Get(AbsoluteElevationMappingKey, true);
        // Colouring from settings is restored only when there is a current track.
        _isElevationMappingActive = _settings.Get(ElevationMappingActiveKey, false) && CurrentItem?.SourceTrack != null;
        _isSpeedMappingActive = _settings.Get(SpeedMappingActiveKey, false) && CurrentItem?.SourceTrack != null;
        // Elevation and speed colouring are mutually exclusive; elevation wins if both were stored
        // as active.
        if (_isElevationMappingActive) _isSpeedMappingActive = false;
        AktualisiereHoehenbaender();
        MeldeEinfaerbungsAnzeigen();
    }


    // ==================== MENU CONDITIONS ====================

    /// <summary>Offline mode of the map, short form for the menu bindings.</summary>
    private bool Offline => Map.IsOfflineModeActive;

    /// <summary>Number of route points of the current route (0 without a current route).</summary>
    private int RoutenPunkteDerAktuellenRoute => AktuelleRoute?.SourceRoute?.RoutePoints.Count ?? 0;
    public bool IstExperte => Experte;

    public bool KannSpeichern => !IsEditorOpen || AktuelleRoute is null;
    public bool KannAllesSchliessen => TrackList.Items.Count > 0 || RoutesList.Items.Count > 0;

    public bool KannAuswahlTeilen => (CurrentItem is not null || HasPoisOnMap) && !IsEditorOpen;

    public bool KannTrackOderRouteBearbeiten => (EinzelnerTrack is not null || AktuelleRoute is not null) && IsEditorOpeningAllowed;

    /// <summary>
    /// True when at least one instant-sharing provider is enabled.
    /// </summary>
    public bool IsCloudSharingProviderEnabled =>
        IsInstantSharingEnabledOneDrive ||
        IsInstantSharingEnabledGoogleDrive ||
        IsInstantSharingEnabledICloudDrive;

    public bool KannExpertOnline => Experte && !Offline;

    public bool KannTrackTeilen => !IsFreeEditionProperty && EinzelnerTrack is not null && AktuelleRoute is null && !Offline;

    public bool KannRouteTeilen => !IsFreeEditionProperty && RoutenPunkteDerAktuellenRoute >= 2 && !Offline;

    public bool KannHoehenBerechnen => Experte && !Offline && CurrentItem is not null;

    /// <summary>
    /// Only items that actually carry a track count, and more than one is required.
    /// </summary>
    public bool KannAlleTracksInDb => Fortgeschritten && TrackList.Items.Count(t => t.SourceTrack is not null) > 1;

    public bool KannAlleRoutenInDb => Fortgeschritten && RoutesList.Items.Count > 1;

    /// <summary>
    /// Merging routes is blocked while a valid track is current.
    /// </summary>
    public bool KannRoutenZusammenfuehren => Experte && RoutesList.Items.Count > 1 && !IsCurrentTrackValid;

    public bool KannReisetageAufteilen => Experte && !Offline && (AktuelleRoute?.Points.Count ?? 0) > 0;

    public bool KannRouteHierTeilen => Experte && !Offline && TrackList.SelectedItem is null && RoutenPunkteDerAktuellenRoute > 1 && !IsTrackEditorVisible && !QuickRouting.IsActive;

    public bool KannAnschlussrouteErstellen => Experte && !Offline && RoutenPunkteDerAktuellenRoute >= 2 && !IsTrackEditorVisible;

    public bool KannRouteVerfeinern => Experte && RoutenPunkteDerAktuellenRoute > 1 && !QuickRouting.IsActive;

    public bool KannTrackBearbeiten => Fortgeschritten && EinzelnerTrack is not null && IsEditorOpeningAllowed && !IsEditorOpen;

    public bool KannRouteBearbeiten => Fortgeschritten && AktuelleRoute is not null && !IsCurrentTrackValid && IsEditorOpeningAllowed && !IsEditorOpen;

    public bool KannRouteneditorSchliessen => Experte && IsEditorOpen;

    public bool KannAlleRoutenAusserDieserLoeschen => Fortgeschritten && RoutesList.Items.Count > 1 && RoutesList.SelectedItem is not null;

    public bool KannPoisVerwenden => HasPoisOnMap && ArePoisVisibleOnMap;

    public bool KannPoisEntlangRouteFinden => IsRouteSelected && !IsTrackSelected;

    /// <summary>
    /// Round trip: always possible online; offline only with an available Valhalla offline instance. Not during quick routing.
    /// </summary>
    public bool KannRundtourErzeugen => (!Offline || Routing.Providers.Any(p => p.Name == "ValhallaOffline" && p.IsAvailable)) && !QuickRouting.IsActive;

    // Database conditions: an available database is required.
    public bool KannTrackZurDb => Experte && IsDatabaseAvailable;
    public bool KannRouteZurDb => Fortgeschritten && IsDatabaseAvailable;
    public bool KannAlleTracksZurDb => KannAlleTracksInDb && IsDatabaseAvailable;
    public bool KannAlleRoutenZurDb => KannAlleRoutenInDb && IsDatabaseAvailable;
    public bool KannPoiSnapshotZeile => KannPoisVerwenden && IsDatabaseAvailable;

    /// <summary>
    /// Notifies the menu bindings that the Kann* conditions may have changed. On the first call it subscribes to offline mode, profile mode and list changes.
    /// </summary>
    public void MeldeMenueBedingungen()
    {
        // Subscribing happens only on the first call; later calls just raise the notifications.
        if (!_menueBedingungenAbonniert)
        {
            _menueBedingungenAbonniert = true;
            Map.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(Map.IsOfflineModeActive))
                    return;
                // Calling this from within the handler is safe because the subscription guard is
                // already set.
                MeldeMenueBedingungen();
                ToggleElevationCommand.NotifyCanExecuteChanged();
            };
            // Expert and advanced conditions follow the user profile mode.
            UserProfileService.Instance.ModeChanged += _ => MeldeMenueBedingungen();
            TrackList.Items.CollectionChanged += OnMenueListeGeaendert;
            RoutesList.Items.CollectionChanged += OnMenueListeGeaendert;
        }
        // MenueBedingungsNamen must list every Kann* property the menu binds to; missing names
        // will not refresh.
        foreach (var name in MenueBedingungsNamen)
            OnPropertyChanged(name);
    }

    private void OnMenueListeGeaendert(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        MeldeMenueBedingungen();
    }


    // ==================== MULTI-SELECTION INFO ====================

    /// <summary>All currently selected tracks, for the multi-selection info panel.</summary>
    public IReadOnlyList<RouteItemViewModel> MultiTrackInfoItems =>
        TrackList.Items.Where(t => t.IsSelected).ToList();

    /// <summary>Display condition of the multi-selection info panel: more than one selected track, no map coloring active and the map tall enough (<see cref="IstKarteHochGenugFuerSammelinfo"/>).</summary>
    public bool IsMultiTrackInfoVisible =>
        TrackList.Items.Count(t => t.IsSelected) > 1 && !IsSpeedMappingActive && !IsElevationMappingActive && IstKarteHochGenugFuerSammelinfo;

    /// <summary>Whether the map is tall enough for the multi-selection info panel. Set by the main window.</summary>
    public bool IstKarteHochGenugFuerSammelinfo
    {
        get => _istKarteHochGenugFuerSammelinfo;
        set
        {
            if (_istKarteHochGenugFuerSammelinfo == value) return;
            _istKarteHochGenugFuerSammelinfo = value;
            OnPropertyChanged();
            MeldeSammelinfo();
        }
    }

    private void MeldeSammelinfo()
    {
        OnPropertyChanged(nameof(MultiTrackInfoItems));
        OnPropertyChanged(nameof(IsMultiTrackInfoVisible));
    }


    // ==================== LOADED POIS ====================

    /// <summary>The shared settings service for POI settings.</summary>
    public ISettingsService PoiSettings => _settings;

    /// <summary>Number of loaded POIs already taken (for TakeNewLoadedWayPoints).</summary>
    public int LoadedPoisTaken => _loadedPoisTaken;

    /// <summary>
    /// Loaded POIs added since the last call.
    /// If the list shrank in the meantime, the counter starts over and the whole list is returned once.
    /// </summary>
    public List<GpxWayPoint> TakeNewLoadedWayPoints()
    {
        // If the list shrank (for example it was cleared and refilled), the counter is reset so
        // the whole list is returned again. Otherwise Skip would silently drop new entries.
        if (LoadedPois.Count < _loadedPoisTaken)
            _loadedPoisTaken = 0;
        // Returning early leaves the counter unchanged when there is nothing new.
        if (LoadedPois.Count == _loadedPoisTaken) return [];
        var result = LoadedPois.Skip(_loadedPoisTaken).ToList();
        // The counter is set to the count read at this moment; each entry is handed out only once
        // until the list shrinks.
        _loadedPoisTaken = LoadedPois.Count;
        return result;
    }


    // ==================== AGENT API ====================

    /// <summary>Map center: middle of the current map bounds if available, otherwise the map's center setting.</summary>
    public GeoLocation MapCenterLocation =>
        MapBoundsProvider?.Invoke() is { } bounds
            ? new GeoLocation((bounds.South + bounds.North) / 2, (bounds.West + bounds.East) / 2)
            : new GeoLocation(Map.CenterLatitude, Map.CenterLongitude);

    /// <summary>Current map bounds, if the map provides them.</summary>
    public GeoBounds? CurrentMapBounds => MapBoundsProvider?.Invoke();

    /// <summary>Points of the current item as GeoLocation.</summary>
    public IReadOnlyList<GeoLocation> CurrentLinePoints =>
        CurrentItem?.Points ?? [];

    /// <summary>POI entities displayed on the map.</summary>
    public List<POI> PoisOnMapEntities() => PoisOnMap.Select(p => p.Poi).ToList();

    /// <summary>
    /// Creates waypoints as a new track (suite action).
    /// </summary>
    public RouteItemViewModel? AddWayPointsAsTrack(IReadOnlyList<GpxWayPoint> wps)
    {
        // A track needs at least two points; a route accepts a single point.
        if (wps.Count < 2) return null;

        var track = new GpxTrack { Name = Loc.Instance["Suite_Waypoints"] + " " + Einheiten.DatumZeit(DateTime.Now) };
        var seg = new GpxTrackSegment();
        foreach (var wp in wps)
            seg.TrackPoints.Add(new GpxTrackPoint
            {
                Latitude = wp.Latitude, Longitude = wp.Longitude,
                Elevation = wp.Elevation, Time = wp.Time
            });
        track.Segments.Add(seg);

        // The new track is selected right away so it becomes the current item.
        var newItem = new RouteItemViewModel(track) { ColorHex = NextTrackColor() };
        TrackList.Items.Add(newItem);
        TrackList.SelectedItem = newItem;
        RefreshTotalStats();
        return newItem;
    }

    /// <summary>
    /// Creates the waypoints as a new route (suite action, 1 point possible).
    /// </summary>
    public RouteItemViewModel? AddWayPointsAsRoute(IReadOnlyList<GpxWayPoint> wps)
    {
        if (wps.Count < 1) return null;

        var route = new GpxRoute { Name = Loc.Instance["Suite_Waypoints"] + " " + Einheiten.DatumZeit(DateTime.Now) };
        foreach (var wp in wps)
            route.RoutePoints.Add(new GpxRoutePoint
            {
                Latitude = wp.Latitude, Longitude = wp.Longitude, Elevation = wp.Elevation,
                Name = wp.Name, IsViaPoint = true, PoiGuid = wp.PoiGuid
            });

        var item = new RouteItemViewModel(route) { ColorHex = NextRouteColor() };
        RoutesList.Items.Add(item);
        RoutesList.SelectedItem = item;
        // The map is refreshed for routes only; the track path relies on the selection change.
        UpdateMapRoutesRequested?.Invoke();
        RefreshTotalStats();
        return item;
    }

    /// <summary>
    /// Selects a POI on the map and deselects all others.
    /// </summary>
    public void SelectPoiOnMap(PoiItemViewModel item)
    {
        foreach (var other in PoisOnMap)
            if (other != item && other.IsSelected) other.IsSelected = false;
        if (item is not null) item.IsSelected = true;
    }

    // ==================== REGIONAL OFFERS ====================

    /// <summary>Current offer banner state; set by <see cref="PublishRegionalOffer"/>.</summary>
    public RegionalOffers.RegionalOffer? RegionalOffer
    {
        get => _regionalOffer;
        private set
        {
            // ReferenceEquals is used, so publishing an equal but different offer instance still
            // raises change notifications.
            if (ReferenceEquals(_regionalOffer, value)) return;
            _regionalOffer = value;
            OnPropertyChanged();               // RegionalOffer
            OnPropertyChanged(nameof(HasRegionalOffer));
            OnPropertyChanged(nameof(RegionalOfferText));
        }
    }

    /// <summary>Whether the offer banner is displayed (IsVisible binding).</summary>
    public bool HasRegionalOffer => RegionalOffer is not null;

    /// <summary>Banner text of the currently displayed offer (empty without an offer).</summary>
    public string RegionalOfferText => RegionalOffer?.Description ?? "";

    /// <summary>Overall offer switch from the settings; effectively off in offline mode.</summary>
    public bool IsRegionalOffersEnabled
    {
        // The getter combines offline mode with the setting, but the setter compares and stores
        // only the raw setting, so in offline mode setting true can be a no-op for the displayed
        // value.
        get => !Map.IsOfflineModeActive && _settings.Get(RegionalOffersEnabledKey, true);
        set
        {
            if (_settings.Get(RegionalOffersEnabledKey, true) == value) return;
            _settings.Set(RegionalOffersEnabledKey, value);
            // The settings key doubles as the property name; bindings must therefore use a
            // property whose name equals RegionalOffersEnabledKey.
            OnPropertyChanged(RegionalOffersEnabledKey);
        }
    }

    /// <summary>
    /// Wires regional offers: publishes the offer again when <see cref="CurrentItem"/> or the offers change, follows the settings view model and the offline mode, and starts loading the offers.
    /// </summary>
    public void WireRegionaleAngebote()
    {
        // Wiring must happen once; subscribing again would publish and load offers several times
        // per event.
        if (_regionalOffersWired) return;
        _regionalOffersWired = true;       // Guard
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CurrentItem))
                PublishRegionalOffer();
            else if (e.PropertyName == nameof(SettingsVm))
                HaengeRegionalOffersAnSettingsVm();
        };
        Map.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(Map.IsOfflineModeActive))
                return;
            OnPropertyChanged(RegionalOffersEnabledKey);
            if (!Map.IsOfflineModeActive)
                StartRegionalOffersLoad();   // back online
        };
        // Offers may change on a worker thread; publish on the UI thread.
        RegionalOffers.RegionalOffersService.Current.OffersChanged += (_, _) =>
            Dispatcher.UIThread.Post(PublishRegionalOffer);
        HaengeRegionalOffersAnSettingsVm();
        StartRegionalOffersLoad(); // load the offers right away
    }

    /// <summary>Follows the current settings view model to react to changes of the offers switch.</summary>
    private void HaengeRegionalOffersAnSettingsVm()
    {
        // Only the current settings view model stays subscribed; the previous one is detached
        // first so it does not leak or raise duplicate notifications.
        if (ReferenceEquals(_regionalOffersSettingsVm, SettingsVm)) return;
        if (_regionalOffersSettingsVm is not null)
            _regionalOffersSettingsVm.PropertyChanged -= OnRegionalOffersSettingChanged;
        _regionalOffersSettingsVm = SettingsVm;
        if (_regionalOffersSettingsVm is not null)
            _regionalOffersSettingsVm.PropertyChanged += OnRegionalOffersSettingChanged;
    }

    private void OnRegionalOffersSettingChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == RegionalOffersEnabledKey)
            OnPropertyChanged(RegionalOffersEnabledKey);
    }

    private void StartRegionalOffersLoad()
    {
        // The offline flag is read on the calling thread before Task.Run, so the worker does not
        // touch Map.
        var offline = Map.IsOfflineModeActive;
        // The load runs in the background on purpose and is not awaited; its result arrives
        // through OffersChanged.
        _ = Task.Run(() => RegionalOffers.RegionalOffersService.Current.OpenAsync(offline));
    }

    /// <summary>Publishes the offer matching the reference point of the current item, once the offers are loaded and no progress is shown.</summary>
    public void PublishRegionalOffer()
    {
        try
        {
            var service = RegionalOffers.RegionalOffersService.Current;
            if (!service.IsOpen)
                return;
            // While a progress dialog is open, the current banner is left untouched rather than
            // cleared.
            if (ProgressInfoManager.Current.IsOpen)
            {
                return;
            }
            var referenz = RegionalOffers.RegionalOfferLogic.ReferencePoint(
                CurrentItem?.Points?.Select(p => (p.Latitude, p.Longitude)).ToList());
            // Without a reference point, for example when the current item has no points, the
            // banner is cleared.
            RegionalOffer = referenz is { } punkt
                ? service.FindMatchingOffer(Models.UiCulture.CurrentCulture.ISOCode, punkt.Item1, punkt.Item2)
                : null;
        }
        catch (Exception e)
        {
            // Any failure only logs and keeps the previous banner; publishing must never break
            // selection changes.
            DebugLog.Write("[RegionalOffers] PublishRegionalOffer failed: " + e.Message); // best effort
        }
    }


    /// <summary>
    /// Splits the selected route at the given point into two routes
    /// (suite action from the point context menu).
    /// </summary>
    public bool SplitCurrentRouteAt(GeoLocation location)
    {
        var item = RoutesList.SelectedItem;
        var route = item?.SourceRoute;
        // A route needs at least three points so that each part keeps at least two after splitting
        // at an inner point.
        if (item is null || route is null || route.RoutePoints.Count < 3) return false;
        var index = RouteSurgery.FindSplitIndex(route, location);
        if (index is null) return false;
        var parts = RouteSurgery.SplitAt(route, index.Value);
        if (parts is null) return false;
        var itemPos = RoutesList.Items.IndexOf(item);
        var first = new RouteItemViewModel(parts.Value.Item1) { ColorHex = NextRouteColor() };
        // Math.Max guards against IndexOf returning -1; in that case the parts go to the front of
        // the list.
        RoutesList.Items.Insert(Math.Max(0, itemPos), first);
        var second = new RouteItemViewModel(parts.Value.Item2) { ColorHex = NextRouteColor() };
        RoutesList.Items.Insert(Math.Max(0, itemPos) + 1, second);
        // The original is removed only after both parts are inserted, so itemPos stays valid for
        // the second insert.
        RoutesList.Items.Remove(item);
        // The second part becomes the selection, which replaces the removed item as SelectedItem.
        RoutesList.SelectedItem = second;
        UpdateMapRoutesRequested?.Invoke();
        StatusText = string.Format(Loc.Instance["Rt_Status_RouteSplit"], first.Name, second.Name);
        return true;
    }

    /// <summary>
    /// The track to be split: none with two or more checked tracks,
    /// otherwise the selected track or else the single checked one. Only items with a track qualify.
    /// </summary>
    private RouteItemViewModel? ZuTeilenderTrack
    {
        get
        {
            var checkedTracks = CheckedTracks;
            if (checkedTracks.Count >= 2) return null;
            var item = TrackList.SelectedItem ?? checkedTracks.FirstOrDefault();
            return item?.SourceTrack is not null ? item : null;
        }
    }

    /// <summary>Enabled condition of the track split entry: expert mode, one splittable track with more than one point, no selected route, no track editor, not in quick routing.</summary>
    public bool KannTrackHierTeilen
    {
        get
        {
            // All conditions must hold: expert mode, exactly one splittable track with at least
            // two points, no selected route, no visible track editor and no quick routing. With
            // two or more checked tracks ZuTeilenderTrack is null, so the entry stays disabled.
            if (Experte && ZuTeilenderTrack is { } item && item.Points.Count > 1 && RoutesList.SelectedItem is null && !IsTrackEditorVisible && !QuickRouting.IsActive)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Splits the selected track at the given point into two new tracks
    /// (suite action from the point context menu).
    /// </summary>
    public bool SplitCurrentTrackAt(GeoLocation location)
    {
        var item = ZuTeilenderTrack;
        var track = item?.SourceTrack;
        if (item is null || track is null) return false;
        var count = TrackSurgery.FlatPoints(track).Count;
        if (count < 2) return false;
        // The split point is searched within a limit of 500 passed to FindSplitIndex. A null
        // result means no suitable point was found, and the track stays unchanged.
        var index = TrackSurgery.FindSplitIndex(track, location, 500d);
        if (index is null) return false;
        // Only very long tracks get a progress dialog. Its range is 0 to 5 and the steps reported
        // are 1 to 4; for example, a track of 20,001 points shows progress and one of 20,000 does
        // not.
        var progress = count > 20_000
            ? ProgressInfoManager.Current.Open(Loc.Instance["Rt_Progress_SplittingTrack"], 0, 5, 1)
            : null;
        try
        {
            if (progress is not null) ProgressInfoManager.Current.Report(1, progress);
            var parts = TrackSurgery.SplitAt(track, index.Value);
            if (parts is null) return false;
            if (progress is not null) ProgressInfoManager.Current.Report(2, progress);
            // Every existing track is unchecked first, so that after the split only the second
            // part is checked and selected.
            foreach (var other in TrackList.Items)
                other.IsSelected = false;
            var first = new RouteItemViewModel(parts.Value.Item1) { ColorHex = NextTrackColor() };
            // Both parts are appended at the end of the list; the original track item stays in the
            // list.
            TrackList.Items.Add(first);
            if (progress is not null) ProgressInfoManager.Current.Report(3, progress);
            var second = new RouteItemViewModel(parts.Value.Item2) { ColorHex = NextTrackColor() };
            TrackList.Items.Add(second);
            if (progress is not null) ProgressInfoManager.Current.Report(4, progress);
            second.IsSelected = true;
            TrackList.SelectedItem = second;
            RefreshTotalStats();
            UpdateMapRoutesRequested?.Invoke();
            StatusText = string.Format(Loc.Instance["Rt_Status_TrackSplit"], first.Name, second.Name);
            return true;
        }
        finally
        {
            // Closing in finally covers every early return and exception, including SplitAt
            // returning null, so the progress dialog never stays open.
            if (progress is not null) ProgressInfoManager.Current.Close(progress);
        }
    }
}
