/*
 * Manages elevation data and the profile view, restores and saves last-loaded GPX files and window
 * geometry, and wires up the database and the POI markers on the map. Elevation values are written
 * into the GpxPoint objects of the selected track or route. The item then rebuilds its points with
 * RebuildFromSource, and the profile is reset through ElevationProfile.SetData, MaxProfileIndex
 * and ProfileIndex. The quick-route profile uses a version counter, so that only the newest of
 * several overlapping async runs updates the view. POI markers live in PoisOnMap, and every change
 * to it goes through OnPoisOnMapChanged, which raises notifications and requests a layer rebuild.
 * Until InitializeDatabase has run, Database and the view models that depend on it stay null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.CacheExplorer;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.ViewModels.SmartFolders;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    #region Properties

    /// <summary>Info-Ansicht aus dem Hauptbereich lösen.</summary>
    [RelayCommand] private void UndockInspectorView() { IsInspectorViewActive = false; }

    // Aktuelle Position im Höhenprofil für Sync mit Karte
    public event Action<GeoLocation?>? ElevationPositionChanged;

    /// <summary>Titel der Info-/Qr-Ansicht (Tab- und Panel-Kopf).</summary>
    public string InspectorTitle => QuickRouting.IsActive
        ? DorsaTia.App.Localization.Loc.Instance["Qr_Title"]
        : (CurrentItem is null
            ? DorsaTia.App.Localization.Loc.Instance["MapBtn_Inspector"]
            : $"{CurrentItem.Name} ({CurrentItem.Type})");

    /// <summary>
    /// Berechnet das Höhenprofil zur Quick-Route aus der Routing-Geometrie (alle Tages-
    /// Etappen). Bei abgeschalteter Höhenleiste entfällt die Berechnung.
    /// Die Höhe kommt per Elevation-API; bei Ausfall bleibt das Profil ohne Höhen.
    /// </summary>
    public async Task UpdateQuickRouteElevationProfileAsync()
    {
        // Every call takes a new version number, including calls that return early, so any run
        // still waiting on the elevation service becomes stale. If call A gets 5 and call B gets
        // 6, A's check after its await sees 5 != 6 and leaves B's profile alone.
        int version = ++_quickProfileVersion;
        OnPropertyChanged(nameof(InspectorTitle));

        // Ohne Quick-Route → das Profil der ausgewählten Track-/Route-Einträge.
        if (!QuickRouting.IsActive)
        {
            // Drops the quick-route point list, because the profile now shows the selected item
            // instead of the route.
            _quickProfilePoints = null;
            if (CurrentItem is { } item)
            {
                ElevationProfile.SetData(item.Points);
                // The highest valid profile index; Math.Max keeps it at 0 for an empty point list,
                // where Count - 1 would be -1.
                MaxProfileIndex = Math.Max(0, item.Points.Count - 1);
            }
            else
            {
                ElevationProfile.Clear();
                MaxProfileIndex = 0;
            }
            ProfileIndex = 0;
            OnPropertyChanged(nameof(ProfilePositionText));
            return;
        }

        // When the bar is hidden, the profile keeps its old data, but the version bump above has
        // already invalidated any pending run.
        if (!IsElevationVisible) return;   // Leiste aus: keine Anzeige, kein API-Aufruf

        // Geometrie aller Etappen aneinanderhängen (Nahtpunkte entfallen)
        var geometry = new List<GeoLocation>();
        // The first non-empty segment adds all of its points; each later segment skips its first
        // point, which repeats the end of the previous one. Segments [A,B,C] and [C,D] give
        // [A,B,C,D].
        foreach (var day in QuickRouting.Segments)
            for (int i = geometry.Count > 0 ? 1 : 0; i < day.Count; i++)
                geometry.Add(day[i]);

        // One point or none cannot form a profile, so the profile is cleared and the map marker is
        // told there is no position.
        if (geometry.Count < 2)
        {
            _quickProfilePoints = null;
            ElevationProfile.Clear();
            MaxProfileIndex = 0;
            ProfileIndex = 0;
            ElevationPositionChanged?.Invoke(null);
            OnPropertyChanged(nameof(ProfilePositionText));
            return;
        }

        // Creates bare points with only latitude and longitude, so the elevation service can fill
        // in Elevation. Index i here matches index i in geometry, which the pairing loop below
        // relies on.
        var gpxPoints = geometry.Select(g => (DorsaTia.Core.Gpx.GpxPoint)new DorsaTia.Core.Gpx.GpxRoutePoint
        {
            Latitude = g.Latitude, Longitude = g.Longitude
        }).ToList();

        // If the whole lookup fails, the exception is swallowed and the points keep a null
        // Elevation. The profile is then still built, just without heights.
        try
        {
            await Elevation.FillElevationAsync(gpxPoints);
        }
        catch { /* volle Höhen-Chain ausgefallen → Profil ohne Höhen lassen */ }

        // Compared after the await, so a newer call that started during the lookup wins and this
        // result is thrown away.
        if (version != _quickProfileVersion) return;   // überholt (Undo/neuer Stand)

        // Joins the original coordinates with the elevations that were filled in, by index;
        // Elevation stays null wherever the lookup gave nothing.
        var pts = new List<GeoLocation>(gpxPoints.Count);
        for (int i = 0; i < gpxPoints.Count; i++)
            pts.Add(new GeoLocation(geometry[i].Latitude, geometry[i].Longitude, gpxPoints[i].Elevation));

        _quickProfilePoints = pts;
        ElevationProfile.SetData(pts);
        MaxProfileIndex = Math.Max(0, pts.Count - 1);
        ProfileIndex = 0;     // Abfrage-Position mit dem neuen Profil neu beginnen
        OnPropertyChanged(nameof(ProfilePositionText));
    }

    /// <summary>Anzeige der aktuell abgefragten Profil-Position.</summary>
    public string ProfilePositionText
    {
        get
        {
            // Reads the point from the profile's own list and not from CurrentItem, so it also
            // works for the quick-route profile.
            var pts = ElevationProfile.Points;
            // Out-of-range indexes give an empty text, for example ProfileIndex 0 on a cleared
            // profile.
            if (ProfileIndex < 0 || ProfileIndex >= pts.Count) return "";
            var p = pts[ProfileIndex];
            return $"{Einheiten.Distanz(p.DistanceKm, 2)} · {Einheiten.Hoehe(p.ElevationM, 0)}";
        }
    }

    /// <summary>
    /// Fills elevation into the current track or route and returns the number of points that
    /// FillElevationAsync reports. It returns 0 when nothing is selected or there are no source
    /// points. Exceptions and cancellation from the service are passed on to the caller, but the
    /// progress display is always closed.
    /// </summary>
    public async Task<int> CalculateElevationForCurrentAsync(CancellationToken ct = default)
    {
        var item = CurrentItem;
        IReadOnlyList<GpxPoint>? sourcePoints = GetSourcePoints(item);
        if (sourcePoints == null || sourcePoints.Count == 0) return 0;

        var token = ProgressInfoManager.Current.Open(
            DorsaTia.App.Localization.Loc.Instance["Elev_Calculating"], 0, 100, 0,
            instanceName: nameof(CalculateElevationForCurrentAsync));
        int count;
        try
        {
            count = await Elevation.FillElevationAsync(sourcePoints, ct);
        }
        finally
        {
            ProgressInfoManager.Current.Close(nameof(CalculateElevationForCurrentAsync));
        }
        // The item is rebuilt only when at least one point got a value. item is not null here,
        // because GetSourcePoints returns null for a null item.
        if (count > 0)
        {
            item!.RebuildFromSource();
            RefreshAfterElevationChange(item);
            if (TrackEditor.IsVisible) TrackEditor.ReloadTrack();   // Bearbeiten mit der neuen Höhe
            IsElevationVisible = true;   // Höhenprofil zeigen
        }
        return count;
    }

    /// <summary>
    /// Clears the elevation on every source point. GetSourcePoints returns a new list, but it holds
    /// the item's own point objects, so these writes change the loaded track or route itself.
    /// </summary>
    public void RemoveElevationForCurrent()
    {
        var item = CurrentItem;
        IReadOnlyList<GpxPoint>? sourcePoints = GetSourcePoints(item);
        if (sourcePoints == null || sourcePoints.Count == 0) return;

        foreach (var pt in sourcePoints)
            pt.Elevation = null;

        item!.RebuildFromSource();
        RefreshAfterElevationChange(item);
        if (TrackEditor.IsVisible) TrackEditor.ReloadTrack();   // Bearbeiten ohne Höhe
    }

    /// <summary>
    /// Pushes the rebuilt points to the profile, restarts the profile position at the first point,
    /// and moves the map marker there (or to null if there are no points). It then refreshes the
    /// bindings that depend on the item and asks for the map routes to be redrawn. Callers must run
    /// RebuildFromSource first, or item.Points still holds the old values.
    /// </summary>
    private void RefreshAfterElevationChange(RouteItemViewModel item)
    {
        ElevationProfile.SetData(item.Points);
        MaxProfileIndex = Math.Max(0, item.Points.Count - 1);
        ProfileIndex = 0;
        ElevationPositionChanged?.Invoke(item.Points.Count > 0 ? item.Points[0] : null);
        OnPropertyChanged(nameof(CurrentItem));
        OnPropertyChanged(nameof(InspectorTitle));
        OnPropertyChanged(nameof(ProfilePositionText));
        UpdateMapRoutesRequested?.Invoke();
    }

    /// <summary>
    /// A route wins over a track when both are set. Track segments are flattened in order into a
    /// single list. The list is new, but its elements are the source objects themselves.
    /// </summary>
    private static IReadOnlyList<GpxPoint>? GetSourcePoints(RouteItemViewModel? item)
    {
        if (item == null) return null;
        if (item.SourceRoute != null)
            return item.SourceRoute.RoutePoints.Cast<GpxPoint>().ToList();
        if (item.SourceTrack != null)
            return item.SourceTrack.Segments.SelectMany(s => s.TrackPoints).Cast<GpxPoint>().ToList();
        return null;
    }

    /// <summary>
    /// True when any point has no elevation, or when no point has a nonzero one. So [null,100] and
    /// [0,0] both need loading, while [100,120] does not. An empty list would also return true, but
    /// callers filter those out first.
    /// </summary>
    private static bool NeedsElevation(IReadOnlyList<GpxPoint> pts) =>
        pts.Any(p => !p.Elevation.HasValue) || !pts.Any(p => p.Elevation is not (null or 0));

    /// <summary>
    /// Runs as async void, so callers do not wait for it and cannot see its errors. It does nothing
    /// in offline mode or when the AutoCalculateElevation setting, which defaults to true, is off.
    /// </summary>
    private async void AutoLoadElevationAsync(List<RouteItemViewModel> newItems)
    {
        if (newItems.Count == 0) return;
        // Höhen-Autoload aus (z. B. Offline-Modus: keine API-/Internetzugriffe).
        if (DorsaTia.Core.Services.AzureMapsRoadNameResolver.IsOfflineModeActive) return;
        if (!_settings.Get<bool>("AutoCalculateElevation", true)) return;

        var pointListsToFill = new List<IReadOnlyList<GpxPoint>>();
        // Several items can share one track or route, so each source is collected only once and
        // its points are not filled twice.
        var sources = new HashSet<object>();   // gleiche Track/Route nur einmal

        foreach (var item in newItems)
        {
            // The duplicate key is the track first and then the route. The points themselves come
            // from GetSourcePoints.
            var source = (object?)item.SourceTrack ?? item.SourceRoute;
            if (source is null || !sources.Add(source)) continue;
            var pts = GetSourcePoints(item);
            if (pts != null && pts.Count > 0 && NeedsElevation(pts))
                pointListsToFill.Add(pts);
        }

        if (pointListsToFill.Count == 0) return;

        try
        {
            var token = ProgressInfoManager.Current.Open(
                DorsaTia.App.Localization.Loc.Instance["Elev_Calculating"], 0, 100, 0,
                instanceName: nameof(AutoLoadElevationAsync));
            foreach (var pts in pointListsToFill)
            {
                // Cancellation is checked only between lists, so a list that is already being
                // filled runs to the end.
                if (ProgressInfoManager.Current.IsCancellationRequested) break;
                // The loop sits inside the try, so an exception on one list skips all the lists
                // after it. The items are still rebuilt below with whatever was filled.
                await Elevation.FillElevationAsync(pts);
            }
        }
        catch { }
        finally
        {
            ProgressInfoManager.Current.Close(nameof(AutoLoadElevationAsync));
        }

        // Rebuilds every item, not just the new ones, from a snapshot of AllItems. The new items
        // share their sources with these entries.
        foreach (var item in AllItems.ToList())
            item.RebuildFromSource();

        // Only the profile data and its upper bound are refreshed here; ProfileIndex keeps its
        // value.
        var current = CurrentItem;
        if (current != null)
        {
            ElevationProfile.SetData(current.Points);
            MaxProfileIndex = Math.Max(0, current.Points.Count - 1);
            OnPropertyChanged(nameof(ProfilePositionText));
        }

        RefreshTotalStats();
    }

    public void SaveSettings() => _settings.Save();

    /// <summary>
    /// Speichert die zuletzt geladenen Dateien, die Archiv-Auswahl und die Einstellungen.
    /// </summary>
    public void TrySaveLastSettings()
    {
        // An item counts as selected if it is the selected entry in either the track list or the
        // route list. Any failure is only written to the trace and is not thrown.
        try
        {
            DorsaTia.App.Services.LastLoadedManager.Save(
                TrackList.Items,
                RoutesList.Items,
                item => item == TrackList.SelectedItem || item == RoutesList.SelectedItem);
            Archive.SaveSelection();
            _settings.Save();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"TrySaveLastSettings failed: {ex}");
        }
    }

    /// <summary>
    /// Reloads the stored entries one by one, restores which track and route were selected, and
    /// reports progress. Errors are written to the trace and not thrown.
    /// </summary>
    public async Task TryRestoreLastSettingsAsync()
    {
        try
        {
            var entries = DorsaTia.App.Services.LastLoadedManager.GetAll();
            if (entries.Count == 0) return;

            var progress = ProgressInfoManager.Current;
            string token = progress.Open(
                string.Format(Loc.Instance["Mvm_LoadingGpxFiles"], entries.Count),
                0, entries.Count, 0, instanceName: nameof(TryRestoreLastSettingsAsync));
            try
            {
            for (int i = 0; i < entries.Count; i++)
            {
                if (progress.IsCancellationRequested) break;

                var entry = entries[i];
                // A cached copy is used when it still exists; otherwise the original file is used.
                // An entry with neither file is skipped without a progress report.
                string pathToLoad = !string.IsNullOrEmpty(entry.CachedFilename) && File.Exists(entry.CachedFilename)
                    ? entry.CachedFilename
                    : entry.Filename;
                if (string.IsNullOrEmpty(pathToLoad) || !File.Exists(pathToLoad))
                    continue;

                progress.Report(string.Format(Loc.Instance["Mvm_LoadingFile"],
                    Path.GetFileName(entry.Filename)), i + 1, entries.Count, token);
                // Minimaler Sleep vor der schweren GPX-Analyse-Operation —
                // garantiert dass Avalonia ein Frame rendern kann und der
                // Dialog sichtbar wird.
                await Task.Delay(200);
                // Items that LoadGpxFromFile appends sit at indexes from these counts up. That is
                // how only the new items get the original file name, even when they were loaded
                // from the cached copy.
                int tracksBefore = TrackList.Items.Count;
                int routesBefore = RoutesList.Items.Count;

                LoadGpxFromFile(pathToLoad);

                // SourceFilePath für neu geladene Items auf das Original-Filename setzen
                for (int j = tracksBefore; j < TrackList.Items.Count; j++)
                    TrackList.Items[j].SourceFilePath = entry.Filename;
                // Same as for tracks, for the routes that this file added.
                for (int j = routesBefore; j < RoutesList.Items.Count; j++)
                    RoutesList.Items[j].SourceFilePath = entry.Filename;
            }

            // Ausgewählten Track selektieren
            var selectedTrack = entries.FirstOrDefault(e => e.Type == DorsaTia.Data.GpxItemType.Track && e.IsSelected);
            // The selection is restored by name, and the first track with that name wins.
            if (selectedTrack != null)
            {
                var trackToSelect = System.Linq.Enumerable.FirstOrDefault(
                    TrackList.Items, t => t.Name == selectedTrack.Name);
                if (trackToSelect != null)
                    TrackList.SelectedItem = trackToSelect;
            }

            // Ausgewählte Route selektieren
            var selectedRoute = entries.FirstOrDefault(e => e.Type == DorsaTia.Data.GpxItemType.Route && e.IsSelected);
            if (selectedRoute != null)
            {
                // The route selection is restored the same way: the first route whose name
                // matches.
                var routeToSelect = System.Linq.Enumerable.FirstOrDefault(
                    RoutesList.Items, r => r.Name == selectedRoute.Name);
                if (routeToSelect != null)
                    RoutesList.SelectedItem = routeToSelect;
            }

            // The message shows the number of stored entries, counting the ones that were skipped
            // or left out after a cancel.
            StatusText = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_GpxEntriesRestored"], entries.Count);
            }
            finally
            {
                // Runs after a cancel break or an exception too, so the progress dialog does not
                // stay open.
                await progress.CloseAsync(token);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"TryRestoreLastSettingsAsync failed: {ex}");
        }
    }

    // === Fenster-Geometrie ===

    public (double? X, double? Y, double? Width, double? Height, int WindowState) GetSavedWindowState()
    {
        // Reads the keys written by SaveWindowState; WindowState is stored as a plain int.
        return (
            _settings.Get<double?>("WindowX"),
            _settings.Get<double?>("WindowY"),
            _settings.Get<double?>("WindowWidth"),
            _settings.Get<double?>("WindowHeight"),
            _settings.Get<int>("WindowState")
        );
    }

    /// <summary>
    /// Only updates the settings in memory; they are written out when SaveSettings or
    /// TrySaveLastSettings calls _settings.Save.
    /// </summary>
    public void SaveWindowState(double x, double y, double width, double height, int windowState)
    {
        _settings.Set("WindowX", x);
        _settings.Set("WindowY", y);
        _settings.Set("WindowWidth", width);
        _settings.Set("WindowHeight", height);
        _settings.Set("WindowState", windowState);
    }
    #endregion
    #region Datenbank
    /// <summary>Geoeffnete Datenbank; null solange keine initialisiert ist.</summary>
    public TdDatabase? Database { get; private set; }
    public bool IsDatabaseAvailable => Database is not null;
    public DatabaseViewModel? DatabaseVm { get; private set; }
    public SmartFoldersViewModel? SmartFoldersVm { get; private set; }
    public CacheExplorerViewModel? CacheExplorerVm { get; private set; }
    public PoiLiveViewModel? PoiLive { get; private set; }

    /// <summary>Soll-Zustand der POI-Schicht geaendert — Schicht neu aufbauen.</summary>
    public event Action? PoiLayerRefreshRequested;

    /// <summary>
    /// The handlers rebuild the POI layer; with no subscriber, nothing happens.
    /// </summary>
    public void RequestPoiLayerRefresh() => PoiLayerRefreshRequested?.Invoke();

    /// <summary>Karte auf einen Punkt zentrieren (Filter-Treffer im POI-Dialog).</summary>
    public event Action<double, double, int?>? CenterMapRequested;
    public void CenterMapAt(double lat, double lon, int? zoomLevel = null)
        => CenterMapRequested?.Invoke(lat, lon, zoomLevel);

    /// <summary>Sichtbarer Kartenausschnitt in WGS84 (Dialog "suche im Kartenausschnitt"); Anbieter vom Hauptfenster.</summary>
    public Func<DorsaTia.Data.Repositories.GeoBounds?>? MapBoundsProvider { get; set; }

    public DorsaTia.App.Services.Database.GpxDatabaseService? GpxDatabase { get; private set; }

    /// <summary>POI-Dialog bearbeiten (im Hauptfenster verdrahtet); null wo nicht (Headless).</summary>
    public Func<DorsaTia.Data.Entities.POI, Task<bool>>? EditPoiHandler { get; set; }

    /// <summary>Nach geändertem POI die markierten POIs neu einzeichnen.</summary>
    public async Task<bool> RequestEditPoiAsync(DorsaTia.Data.Entities.POI poi)
    {
        // Without a wired-up handler (headless), nothing is edited and the result is false. A true
        // result from the dialog refreshes the map markers from the database.
        if (EditPoiHandler is null) return false;
        bool geaendert = await EditPoiHandler(poi);
        if (geaendert)
            RefreshPoisOnMapFromDatabase();
        return geaendert;
    }

    /// <summary>POI-Import: übergebene Dateien importieren.
    /// <c>null</c> öffnet vorher die Auswahl.</summary>
    public Func<IReadOnlyList<string>?, Task>? ImportPoisHandler { get; set; }
    /// <summary>
    /// If no handler is set, a completed task is returned, so callers can always await the result.
    /// </summary>
    public Task RequestImportPoisAsync(IReadOnlyList<string>? files = null)
        => ImportPoisHandler?.Invoke(files) ?? Task.CompletedTask;

    /// <summary>POI-Export: Dialog mit fester Vorauswahl der übergebenen POIs.</summary>
    public Func<IReadOnlyList<DorsaTia.Data.Entities.POI>, Task>? ExportPoisHandler { get; set; }
    public Task RequestExportPoisAsync(IReadOnlyList<DorsaTia.Data.Entities.POI> pois)
        => ExportPoisHandler?.Invoke(pois) ?? Task.CompletedTask;

    /// <summary>Hash-Tag-Verwaltung: Dialog zu einem Objekt bzw. mehreren (Sammelbearbeitung).</summary>
    public Func<DorsaTia.Data.GpxItemType, IReadOnlyList<int>, Task>? ManageHashTagsHandler { get; set; }
    public Task RequestManageHashTagsAsync(DorsaTia.Data.GpxItemType type, IReadOnlyList<int> ids)
        => ManageHashTagsHandler?.Invoke(type, ids) ?? Task.CompletedTask;

    /// <summary>Karteneintrag in der Datenbank (Aktion im Kartenmarker): Datenbank einreihen + Objekt darin markieren.</summary>
    public Action<DorsaTia.Data.GpxItemType, IReadOnlyList<int>>? SelectInDatabaseHandler { get; set; }

    /// <summary>Markierung in der Datenbankansicht — aus "Datenbank zeigen/markieren" und der Tag-Verwaltung.</summary>
    public void RequestSelectInDatabase(DorsaTia.Data.GpxItemType type, IReadOnlyList<int> ids)
    {
        // The database view is shown first, and then the handler marks the requested objects.
        ShowDatabaseView();
        SelectInDatabaseHandler?.Invoke(type, ids);
    }

    /// <summary>Karteneintrag-Aktion im Kartenmarker: Datenbank einreihen + nach einem Hash-Tag filtern.</summary>
    public Action<string>? FilterDatabaseByHashTagHandler { get; set; }
    public void RequestFilterDatabaseByHashTag(string hashTag)
    {
        // Like RequestSelectInDatabase: show the view first, then apply the hashtag filter.
        ShowDatabaseView();
        FilterDatabaseByHashTagHandler?.Invoke(hashTag);
    }

    /// <summary>
    /// Übernimmt die geöffnete Datenbank und legt die davon abhängigen Ansichten an.
    /// </summary>
    public void InitializeDatabase(DorsaTia.Data.TdDatabase db)
    {
        // Database is set before the view models are created, because each one gets this view
        // model passed in.
        Database = db;
        // POI-Typen für Suchquellen sicherstellen.
        var angelegte = DorsaTia.App.Services.Pois.PoiQuellenTypen.Sicherstellen(db);
        // Logs only when the check really created missing POI types.
        if (angelegte.Count > 0)
            DorsaTia.App.Services.DebugLog.Write("POI-Typen fuer Suchquellen angelegt: " + string.Join(", ", angelegte));
        GpxDatabase = new DorsaTia.App.Services.Database.GpxDatabaseService(db);
        DatabaseVm = new DatabaseViewModel(this);
        SmartFoldersVm = new SmartFoldersViewModel(this);
        CacheExplorerVm = new CacheExplorerViewModel(this);
        PoiLive = new PoiLiveViewModel(this);
        // From here on, every change to PoisOnMap runs OnPoisOnMapChanged.
        PoisOnMap.CollectionChanged += OnPoisOnMapChanged;
        // Notifications are raised last, once all the dependent properties are set.
        OnPropertyChanged(nameof(IsDatabaseAvailable));
        OnPropertyChanged(nameof(DatabaseVm));
        OnPropertyChanged(nameof(SmartFoldersVm));
        OnPropertyChanged(nameof(CacheExplorerVm));
        OnPropertyChanged(nameof(PoiLive));
    }
    #endregion

    #region POIs

    /// <summary>
    /// Keeps the POI bindings, the toggle command, the map layer and the context menu commands in
    /// step with PoisOnMap.
    /// </summary>
    private void OnPoisOnMapChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasPoisOnMap));
        TogglePoisOnMapCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(PoisOnMapCount));
        OnPropertyChanged(nameof(HasPois));
        RequestPoiLayerRefresh();   // POI-Schicht neu aufbauen
        MeldeKontextmenueKommandos();
    }

    public bool HasPoisOnMap => PoisOnMap.Count > 0;
    public int PoisOnMapCount => PoisOnMap.Count;
    public bool HasPois
    {
        get
        {
            if (PoisOnMap.Count > 0) return true;
            // The database count is cached here; null means not known yet. The cache lasts until
            // InvalidateHasPois. With no database, the comparison on the null count gives false,
            // and a failed query also counts as false.
            if (_hasPoisInDatabase is { } cached) return cached;
            try { _hasPoisInDatabase = Database?.Pois.Count() > 0; }
            catch { _hasPoisInDatabase = false; }
            return _hasPoisInDatabase.Value;
        }
    }

    public void InvalidateHasPois()
    {
        _hasPoisInDatabase = null;
        OnPropertyChanged(nameof(HasPois));
    }

    /// <summary>
    /// Adds only POIs that have a location and are not on the map yet, and returns just the markers
    /// it created. A POI already shown as a preview becomes a normal marker when it is added again
    /// without isPreview. Each marker added to PoisOnMap triggers OnPoisOnMapChanged.
    /// </summary>
    public List<PoiItemViewModel> AddPoisToMap(IEnumerable<DorsaTia.Data.Entities.POI> pois, bool isPreview = false)
    {
        var added = new List<PoiItemViewModel>();
        foreach (var poi in pois)
        {
            if (!poi.HasLocation) continue;

            // Matched by database Id when Id > 0, otherwise by GUID ignoring case, so POIs that
            // are not saved yet are also found.
            var existing = FindPoiOnMap(poi);
            if (existing != null)
            {
                // Bereits markiert: bestätigtes Hinzufügen beendet den Vorschau-Status.
                if (!isPreview)
                    existing.IsPreviewItem = false;
                continue;
            }

            var item = new PoiItemViewModel(poi) { IsPreviewItem = isPreview };
            PoisOnMap.Add(item);
            added.Add(item);
        }
        return added;
    }

    /// <summary>
    /// Findet einen auf der Karte markierten POI — per Datenbank-Id, ersatzweise per GUID. Basis
    /// für das gezielte Aktualisieren markierter POIs,
    /// ohne die ganze Schicht abzuräumen.
    /// </summary>
    public PoiItemViewModel? FindPoiOnMap(DorsaTia.Data.Entities.POI poi)
        => PoisOnMap.FirstOrDefault(p => (poi.Id > 0 && p.Poi.Id == poi.Id)
            || (!string.IsNullOrEmpty(poi.GUID) && string.Equals(p.Poi.GUID, poi.GUID, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Markierten POI per Datenbank-Id finden (z. B. aus dem Karteneintrags-Menü).</summary>
    public PoiItemViewModel? FindPoiOnMap(int poiId)
        => poiId > 0 ? PoisOnMap.FirstOrDefault(p => p.Poi.Id == poiId) : null;

    /// <summary>
    /// A snapshot is taken first, so items can also be a query over PoisOnMap without breaking the
    /// enumeration while markers are removed.
    /// </summary>
    public void RemovePoisFromMap(IEnumerable<PoiItemViewModel> items)
    {
        foreach (var item in items.ToList())
            PoisOnMap.Remove(item);
    }

    public void RemovePoiFromMap(int poiId)
    {
        // Ids of 0 or less never match, because FindPoiOnMap(int) returns null for them.
        if (FindPoiOnMap(poiId) is { } item)
            PoisOnMap.Remove(item); // Karte/Layer ziehen via OnPoisOnMapChanged nach

    }

    /// <summary>Alle Vorschau-POIs von der Karte entfernen.</summary>
    public void RemovePreviewPoisFromMap()
    {
        // Works on a snapshot, because removing markers changes the collection being filtered.
        foreach (var item in PoisOnMap.Where(p => p.IsPreviewItem).ToList())
            PoisOnMap.Remove(item);
    }

    /// <summary>Alle POIs von der Karte entfernen.</summary>
    public void ClearPoisOnMap() => PoisOnMap.Clear();

    /// <summary>
    /// Datenbank-POIs auf der Karte mit ihren jetzigen Werten nachladen (nach "bestätigen"
    /// in der POI-Ansicht soll die Karte den neuen Status zeigen, ohne die Karte zu verlassen).
    /// Die Ids werden gesammelt geladen und die Marker aktualisiert;
    /// von der Datenbank verschwundene POIs verlassen die Karte.
    /// </summary>
    public void RefreshPoisOnMapFromDatabase()
    {
        // Loads all marker Ids in one GetByIds call instead of one query per POI.
        if (Database is null) return;
        var ids = PoisOnMap.Where(p => p.IsInDatabase).Select(p => p.Poi.Id).ToList();
        if (ids.Count == 0) return;
        var frische = Database.Pois.GetByIds(ids).ToDictionary(p => p.Id);
        // Works on a snapshot, because markers for POIs that were deleted are removed inside the
        // loop.
        foreach (var item in PoisOnMap.ToList())
        {
            if (!item.IsInDatabase) continue;
            if (frische.TryGetValue(item.Poi.Id, out var dbPoi))
                item.RefreshFromEntity(dbPoi);
            else
                PoisOnMap.Remove(item);   // OnPoisOnMapChanged zeichnet die Schicht neu
        }
        // Needed after the in-place updates, because RefreshFromEntity does not change the
        // collection, so OnPoisOnMapChanged would not fire for those markers.
        RequestPoiLayerRefresh();   // Schicht mit den neuen Icons neu aufbauen
    }
    #endregion
}
