/*
 * Drives a place search panel: each query goes to the geocoding service and, when a database is
 * open, also to a POI query, and the results become SearchResultItem rows in Items. Typing into
 * SearchParameter starts a 500 ms debounced search, while StartSearch and
 * SetParameterAndSearchAsync run one at once. A shared CancellationTokenSource lets a newer
 * keystroke or an empty value cancel a pending search. The row commands hand a chosen location to
 * MainWindowViewModel for centering, routing, via points or POI creation, and these close the
 * panel through CloseAction unless it is pinned, a state kept in settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.App.ViewModels.Pois;
using System.Collections.Generic;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One row of the result list, built either from a geocoding result or from a stored POI; both
/// constructors fill Name, Address, Type and Location so the view can treat the two sources alike.
/// </summary>
public sealed class SearchResultItem
{
    public GeocodingResult Source { get; }

    public POI Poi { get; }

    public SearchResultItem(GeocodingResult source)
    {
        Source = source;
        // DisplayName is split at commas and blank parts are dropped, e.g. "Hauptstraße 5, 12345
        // Berlin, Germany" gives Name "Hauptstraße 5" and Address "12345 Berlin, Germany". If no
        // non-empty part remains, Name falls back to the raw DisplayName and Address stays empty.
        var parts = source.DisplayName
                          .Split(',', StringSplitOptions.RemoveEmptyEntries)
                          .Select(p => p.Trim())
                          .Where(p => p.Length > 0)
                          .ToArray();
        Name = parts.Length > 0 ? parts[0] : source.DisplayName;
        Address = parts.Length > 1 ? string.Join(", ", parts.Skip(1)) : string.Empty;
        Type = source.Type;
        Location = source.Location;
    }

    public SearchResultItem(POI poi)
    {
        // The Latitude!.Value and Longitude!.Value reads below rely on this check; a POI without a
        // coordinate cannot become a row.
        if (!poi.HasLocation)
            throw new ArgumentException("POI ohne Koordinate", nameof(poi));

        Poi = poi;
        Name = poi.Name ?? string.Empty;
        Address = poi.Address ?? string.Empty;
        Type = poi.POIType?.Name ?? string.Empty;
        Location = new GeoLocation(poi.Latitude!.Value, poi.Longitude!.Value, null);
    }

    public string Name { get; }

    public string Address { get; }

    public string Type { get; }

    public GeoLocation Location { get; }

    public bool HasPoi => Poi != null;

    /// <summary>
    /// A POI whose type is in BewohnteOrte counts as a populated place, not as a POI, so exactly
    /// one of IsPoi, IsPopulatedPlace and IsAddress is true for any row; HasPoi stays true for such
    /// a row, so ShowPoiOnMap still accepts it.
    /// </summary>
    public bool IsPoi => Poi != null && !IsPopulatedPlace;

    /// <summary>
    /// Treffer für einen bewohnten Ort (Stadt, Dorf, Weiler usw.) aus der
    /// Geokodierung — kein POI (siehe GraphHopperSearchService: BewohnteOrte).
    /// </summary>
    public bool IsPopulatedPlace => BewohnteOrte.Contains(Type ?? string.Empty);

    public bool IsAddress => !IsPoi && !IsPopulatedPlace;

    /// <summary>
    /// Five fixed decimals in invariant culture, e.g. 52.5 and 13.4 become "52.50000   13.40000"
    /// whatever the UI culture is.
    /// </summary>
    public string FormattedLocation => Location.Latitude.ToString("0.00000", CultureInfo.InvariantCulture)
                                        + "   " + Location.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);

    /// <summary>
    /// Case-insensitive, so a type of "City" matches as well as "city".
    /// </summary>
    private static readonly HashSet<string> BewohnteOrte = new(StringComparer.OrdinalIgnoreCase)
    {
        "city", "town", "village", "hamlet", "municipality", "borough",
        "suburb", "quarter", "neighbourhood", "isolated_dwelling", "administrative", "populatedplace"
    };
}

public partial class SearchResultViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _main;
    private readonly IGeocodingService _geocoding;
    private readonly ISettingsService _settings;
    /// <summary>
    /// Backing field so the setter can refresh CreatePoiAtLocationCommand, whose CanExecute depends
    /// on whether a handler is set.
    /// </summary>
    private Func<GeoLocation, Task>? _createPoiRequested;

    public Action? CloseAction { get; set; }

    public Action<string>? GoogleSearchRequested { get; set; }

    public Func<GeoLocation, Task>? CreatePoiRequested
    {
        get => _createPoiRequested;
        set
        {
            _createPoiRequested = value;
            CreatePoiAtLocationCommand.NotifyCanExecuteChanged();
        }
    }
    public ObservableCollection<SearchResultItem> Items { get; } = new();

    [ObservableProperty] private SearchResultItem? _selectedItem;
    [ObservableProperty] private string _searchParameter = string.Empty;
    [ObservableProperty] private bool _hasSearched;
    [ObservableProperty] private bool _isFullScreen;
    /// <summary>
    /// Loaded from settings in the constructor and changed only through IsPinned, which persists
    /// every change.
    /// </summary>
    private bool _isPinned;
    /// <summary>
    /// True only while SetParameterAndSearchAsync assigns SearchParameter, so the change handler
    /// skips the debounced search.
    /// </summary>
    private bool _suppressDebounce;
    /// <summary>
    /// Replaced on every debounced search; cancelling it stops both the pending delay and the
    /// RunSearchAsync call that received its token.
    /// </summary>
    private CancellationTokenSource? _debounceCts;

    public SearchResultViewModel(MainWindowViewModel main, IGeocodingService geocoding,
                                 ISettingsService settings)
    {
        _main = main;
        _geocoding = geocoding;
        _settings = settings;
        _isPinned = settings.Get<bool>("SearchResultViewIsPinned", false);
        // The via-point and append commands depend on the selected route, so their CanExecute is
        // refreshed whenever the route selection changes.
        _main.RoutesList.SelectionChanged += OnRouteSelectionChanged;
    }

    private void OnRouteSelectionChanged()
    {
        AddViaPointCommand.NotifyCanExecuteChanged();
        RouteToLocationCommand.NotifyCanExecuteChanged();
    }

    public bool IsPinned
    {
        get => _isPinned;
        set
        {
            // SetProperty returns false for an unchanged value, so settings are saved only on a
            // real change; both pin commands are refreshed because their CanExecute reads this
            // flag.
            if (SetProperty(ref _isPinned, value))
            {
                _settings.Set<bool>("SearchResultViewIsPinned", value);
                _settings.Save();
                PinWindowCommand.NotifyCanExecuteChanged();
                UnPinWindowCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Each call cancels the previous token, so typing "Ber" then "Berl" within 500 ms runs only
    /// the search for "Berl". The token also goes into RunSearchAsync, so a later keystroke can
    /// abort a search already running; the resulting cancellation exceptions are swallowed here.
    /// </summary>
    private async void DebouncedSearch(string query)
    {
        try
        {
            _debounceCts?.Cancel();
            _debounceCts = new CancellationTokenSource();
            var ct = _debounceCts.Token;
            await Task.Delay(500, ct);
            // A cancel can arrive after the delay has already completed without throwing; this
            // check keeps a stale search from starting then.
            if (!ct.IsCancellationRequested)
                await RunSearchAsync(query, ct);
        }
        catch (TaskCanceledException) { }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Setzt den Suchparameter programmatisch und führt die Suche sofort aus.
    /// Die Debounce-Logik wird dabei unterdrückt.
    /// </summary>
    public async Task SetParameterAndSearchAsync(string query)
    {
        // The generated setter calls OnSearchParameterChanged synchronously, so the flag can be
        // reset right after the assignment. An empty query still clears Items there, because that
        // branch runs before the flag is checked.
        _suppressDebounce = true;
        SearchParameter = query;
        _suppressDebounce = false;
        await RunSearchAsync(query);
    }

    public async Task RunSearchAsync(string query, CancellationToken ct = default)
    {
        try
        {
            // Items is cleared before any await, so a blank query or a failed lookup leaves an
            // empty list; the finally block still sets HasSearched so the view can tell "nothing
            // found" from "not searched yet".
            Items.Clear();
            if (string.IsNullOrWhiteSpace(query))
                return;

            var geocoding = await _geocoding.SearchAsync(query, ct);

            // Passende POIs zusätzlich aus der Datenbank: der Geokodierungsdienst
            // kennt unsere gespeicherten POIs nicht, daher die lokale Suche ergänzen.
            IReadOnlyList<POI> pois = Array.Empty<POI>();
            var database = _main.Database;
            // Without an open database only geocoding results are shown. A failing POI query is
            // logged and the search goes on with an empty POI list, keeping the geocoding results.
            if (database != null)
            {
                try
                {
                    // PoiWhereKlausel yields a filter text and its parameters, which are passed
                    // unchanged to Pois.Query.
                    var (where, parameters) = SearchTrefferZusammenfuehrung.PoiWhereKlausel(query);
                    // Sortierung im SQL, nicht in LINQ to Objects.
                    pois = database.Pois.Query(where, parameters, "Name COLLATE NOCASE");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("SearchResultViewModel: POI-Suche in der Datenbank fehlgeschlagen: " + ex.Message);
                }
            }

            // Items receives whatever sequence Zusammenfuehren builds from both lists, in that
            // order.
            foreach (var item in SearchTrefferZusammenfuehrung.Zusammenfuehren(geocoding, pois))
                Items.Add(item);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Trace.WriteLine("SearchResultViewModel.RunSearch failed: " + ex.Message);
        }
        finally
        {
            HasSearched = true;
        }
    }

    private void CloseIfNotPinned()
    {
        if (!IsPinned)
            CloseAction?.Invoke();
    }

    /// <summary>
    /// Picking a row centers the map on it; selecting the row that is already selected raises no
    /// change and does nothing here.
    /// </summary>
    partial void OnSelectedItemChanged(SearchResultItem? value)
    {
        if (value != null)
            ShowWaypoint(value);
    }

    [RelayCommand]
    private void ClearSearch()
    {
        // When SearchParameter is already empty its change handler does not run, so Items is
        // cleared explicitly as well.
        SearchParameter = string.Empty;
        Items.Clear();
    }

    partial void OnSearchParameterChanged(string value)
    {
        // An empty value clears immediately without debouncing and cancels a pending debounced
        // search so it cannot repopulate Items.
        if (string.IsNullOrEmpty(value))
        {
            _debounceCts?.Cancel();
            Items.Clear();
            return;
        }

        if (_suppressDebounce) return;
        DebouncedSearch(value);
    }

    [RelayCommand]
    private async Task StartSearch()
    {
        // Cancels a pending debounced search so it cannot replace these results later.
        // RunSearchAsync gets no token here, so this search itself cannot be cancelled.
        _debounceCts?.Cancel();
        await RunSearchAsync(SearchParameter);
    }

    [RelayCommand]
    private void StartGoogleSearch()
    {
        CloseIfNotPinned();
        GoogleSearchRequested?.Invoke(SearchParameter);
    }

    [RelayCommand(CanExecute = nameof(CanCreatePoi))]
    private async Task CreatePoiAtLocation(SearchResultItem? item)
    {
        // Re-checks the handler because CreatePoiRequested may have been cleared after CanExecute
        // was evaluated.
        if (item == null || CreatePoiRequested == null) return;
        CloseIfNotPinned();
        // Zooms closer (13) than the other row actions (10) before handing the location to the
        // handler.
        _main.RequestCenterAndZoom(item.Location, 13);
        await CreatePoiRequested(item.Location);
    }

    private bool CanCreatePoi() => CreatePoiRequested != null;

    [RelayCommand]
    private void ShowPoiOnMap(SearchResultItem? item)
    {
        // Only rows built from a stored POI qualify; geocoding rows have no Poi.
        if (item?.Poi == null) return;
        CloseIfNotPinned();
        _main.RequestCenterAndZoom(item.Location, 13);
        // The map is centered even without a database; only the POI layer steps are skipped then.
        if (_main.Database == null) return;

        _main.ArePoisVisibleOnMap = true;
        // Reuses the POI's existing map item if there is one; otherwise the POI is added to the
        // map and the first created item is taken.
        var poiItem = _main.FindPoiOnMap(item.Poi)
                      ?? _main.AddPoisToMap(new[] { item.Poi }).FirstOrDefault();
        _main.SelectPoiOnMap(poiItem);
    }

    [RelayCommand]
    private void Close() => CloseAction?.Invoke();

    private bool CanPin() => !IsPinned;

    [RelayCommand(CanExecute = nameof(CanPin))]
    private void PinWindow() => IsPinned = true;

    private bool CanUnpin() => IsPinned;

    [RelayCommand(CanExecute = nameof(CanUnpin))]
    private void UnPinWindow() => IsPinned = false;

    [RelayCommand]
    private void CenterOnResult(SearchResultItem? item)
    {
        if (item != null)
            ShowWaypoint(item);
    }

    /// <summary>
    /// Shared by row selection and CenterOnResult.
    /// </summary>
    private void ShowWaypoint(SearchResultItem item)
    {
        _main.RequestCenterAndZoom(item.Location, 10);
        CloseIfNotPinned();
    }

    [RelayCommand]
    private async Task StartRouteFromLocation(SearchResultItem? item)
    {
        if (item == null) return;
        // The panel closes before the route work is awaited, and the map is centered only once
        // that work has finished.
        CloseIfNotPinned();
        await _main.StartRouteHereAsync(item.Location);
        _main.RequestCenterAndZoom(item.Location, 10);
    }

    [RelayCommand(CanExecute = nameof(CanAddViaPoint))]
    private async Task AddViaPoint(SearchResultItem? item)
    {
        if (item == null) return;
        CloseIfNotPinned();
        await _main.InsertViaPointAtNearestSegmentAsync(item.Location, item.Name);
        _main.RequestCenterAndZoom(item.Location, 10);
    }

    private bool CanAddViaPoint()
    {
        var route = _main.RoutesList.SelectedItem;
        // A via point needs at least two real waypoints, e.g. a route with only a start point
        // (Count 1) disables the command; no selected route disables it as well.
        return route != null && !(route.RealWaypointFullIndices.Count < 2);
    }

    [RelayCommand(CanExecute = nameof(CanRouteToLocation))]
    private async Task RouteToLocation(SearchResultItem? item)
    {
        if (item == null) return;
        CloseIfNotPinned();
        await _main.AppendPointToCurrentRouteAsync(item.Location, item.Name);
        _main.RequestCenterAndZoom(item.Location, 10);
    }

    private bool CanRouteToLocation() => true;

    [RelayCommand]
    private void OpenStreetView(SearchResultItem? item)
    {
        if (item == null) return;
        // Invariant culture keeps a dot as decimal separator; under a German culture 48.1 would
        // become "48,1" and clash with the comma between latitude and longitude in the URL.
        var lat = item.Location.Latitude.ToString(CultureInfo.InvariantCulture);
        var lon = item.Location.Longitude.ToString(CultureInfo.InvariantCulture);
        OpenUrl($"https://www.google.com/maps/@?api=1&map_action=pano&viewpoint={lat},{lon}");
    }

    /// <summary>
    /// Picks the launcher by OS: on Windows UseShellExecute lets a URL open in its default handler,
    /// macOS uses open and other systems xdg-open. A launch failure is only written to Trace.
    /// </summary>
    internal static void OpenUrl(string url)
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                Process.Start("open", url);
            else
                Process.Start("xdg-open", url);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("OpenUrl failed: " + ex.Message);
        }
    }
}
