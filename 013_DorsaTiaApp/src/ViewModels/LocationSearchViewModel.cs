using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// ViewModel for the unified map search / create-new-route / add-way-point dialog. Geocodes
/// via <see cref="IGeocodingService"/> and, when attached to a parent route, navigates/updates
/// the route's way points, confirms one onto the route, or finishes a new-route search.
/// </summary>
public partial class LocationSearchViewModel : ViewModelBase
{
    private readonly IGeocodingService _geocoding;

    /// <summary>
    /// Fires when the view should centre and pin on a coordinate. Set by the
    /// view's code-behind.
    /// </summary>
    public Action<double, double>? CenterMapRequested { get; set; }

    /// <summary>
    /// Fires when the view should only drop a pin on a coordinate.
    /// </summary>
    public Action<double, double>? SetPushpinRequested { get; set; }

    /// <summary>
    /// Fires when the search result is accepted or the dialog is cancelled. The bool is
    /// true when the selection should be applied.
    /// </summary>
    public Action<bool>? CloseRequested { get; set; }

    [ObservableProperty]
    private bool _isCreateNewRoute;

    [ObservableProperty]
    private string _waypointLabel = $"{Loc.Instance["LocSearch_Waypoint"]}: 1";

    [ObservableProperty]
    private string _routePointDisplayText = $"{Loc.Instance["LocSearch_Waypoint"]}: 1";

    [ObservableProperty]
    private string _routePointLocationDisplayText = string.Empty;

    [ObservableProperty]
    private string _searchParameters = string.Empty;

    [ObservableProperty]
    private string _waterMarkText = string.Empty;

    [ObservableProperty]
    private LocationResult? _selectedLocation;

    [ObservableProperty]
    private bool _hasSearchResults;

    /// <summary>
    /// Route point currently being edited (null in create-new-route mode).
    /// </summary>
    public EditGpxRoutePointViewModel? RoutePoint { get; private set; }

    /// <summary>
    /// All way points of the parent route. Empty for a standalone (create-new-route) search.
    /// </summary>
    public List<EditGpxRoutePointViewModel> RoutePoints { get; private set; } = new();

    /// <summary>
    /// Way points the user modified — drives the parent's undo/redo.
    /// </summary>
    public List<EditGpxRoutePointViewModel> ModifiedRoutePoints { get; } = new();

    /// <summary>
    /// Search results. Bound by the view's left panel.
    /// </summary>
    public ObservableCollection<LocationResult> Locations { get; } = new();

    private double _currentLat;
    private double _currentLon;

    [ObservableProperty]
    private bool _isAutoSearchEnabled = true;

    public LocationSearchViewModel(IGeocodingService geocoding, double initialLat, double initialLon, ISettingsService? settings = null)
    {
        _geocoding = geocoding;
        _settings = settings;
        _currentLat = initialLat;
        _currentLon = initialLon;
        _searchParameters = FormatCoords(initialLat, initialLon);
        _routePointLocationDisplayText = FormatCoordsDisplay(initialLat, initialLon);
        // The saved preference is read once at construction, and it defaults to on when no store
        // is given or no value is stored.
        _isAutoSearchEnabled = settings != null ? settings.Get<bool>(AutoSearchSettingKey, true) : true;
        Locations.CollectionChanged += OnLocationsChanged;
    }

    /// <summary>
    /// Called when <see cref="Locations"/> changes — keeps
    /// <see cref="HasSearchResults"/> in lockstep.
    /// </summary>
    private void OnLocationsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // This runs on every collection change, including each Add during a search, so
        // HasSearchResults turns true as soon as the first result arrives.
        HasSearchResults = Locations.Count > 0;
    }

    /// <summary>
    /// Dialog heading and sub-heading shown by the shell, picked from the mode.
    /// </summary>
    public string Title => Loc.Instance[IsCreateNewRoute ? "LocSearch_TitleNewRoute" : "LocSearch_TitleSearch"];

    public string Subtitle => Loc.Instance[IsCreateNewRoute ? "LocSearch_SubtitleNewRoute" : "LocSearch_SubtitleSearch"];

    /// <summary>
    /// Attaches this dialog to a parent route so its way points can be listed, navigated and
    /// updated. Passing null <paramref name="routePoints"/> detaches it, returning to
    /// create-new-route mode.
    /// </summary>
    public void AttachRoute(IReadOnlyList<EditGpxRoutePointViewModel>? routePoints, EditGpxRoutePointViewModel? current, string? searchParameters = null)
    {
        // A copy is taken, so later changes to the caller's list do not affect navigation here.
        RoutePoints = routePoints == null
                ? new List<EditGpxRoutePointViewModel>()
                : new List<EditGpxRoutePointViewModel>(routePoints);
        RoutePoint = current;
        // RoutePoints is a plain property with no change notification, so CanNavigateRoutePoints
        // and both command states are refreshed by hand.
        OnPropertyChanged(nameof(CanNavigateRoutePoints));
        PreviousRoutePointCommand.NotifyCanExecuteChanged();
        NextRoutePointCommand.NotifyCanExecuteChanged();
        ProcessRoutePoint(current, searchParameters);
    }

    // Matches default way-point names of the form "Word: ...". A user-typed name is any other
    // non-empty string and takes precedence over coordinates in the preview label / search box.
    private static readonly Regex DefaultWayPointNameRegEx = new("[a-zA-Z]*: ", RegexOptions.Compiled);

    private void ProcessRoutePoint(EditGpxRoutePointViewModel? point, string? searchParameters = null)
    {
        if (point == null)
        {
            return;
        }

        WaypointLabel = $"{Loc.Instance["LocSearch_Waypoint"]}: {point.Number}";
        _currentLat = point.Latitude;
        _currentLon = point.Longitude;

        RoutePointDisplayText = string.IsNullOrEmpty(point.Name) || DefaultWayPointNameRegEx.IsMatch(point.Name)
            ? WaypointLabel
            : (WaypointLabel + " - " + point.Name);

        // "/" is one of the reserved characters, so it is stripped here. A name containing it
        // would otherwise fill the search box with text that HasValidationErrors rejects.
        if (RoutePointDisplayText.Contains('/'))
        {
            RoutePointDisplayText = RoutePointDisplayText.Replace("/", "");
        }

        RoutePointLocationDisplayText = FormatCoordsDisplay(point.Latitude, point.Longitude);

        // Seed the search box from a real (user-typed) way-point name when searchParameters
        // isn't supplied explicitly.
        if (!string.IsNullOrEmpty(searchParameters))
        {
            SearchParameters = searchParameters;
        }
        else if (!string.IsNullOrEmpty(point.Name) && !DefaultWayPointNameRegEx.IsMatch(point.Name))
        {
            SearchParameters = point.Name;
        }
        else
        {
            SearchParameters = FormatCoords(point.Latitude, point.Longitude);
        }

        // This check applies to all three sources of the search text, including an explicit
        // searchParameters argument.
        if (SearchParameters.Contains('/'))
        {
            SearchParameters = SearchParameters.Replace("/", "");
        }

        CenterAndPin(point.Latitude, point.Longitude);
    }

    private void RefreshRoutePointTexts()
    {
        // This uses the selected result's name without the default-name check that
        // ProcessRoutePointTextsOnly applies.
        RoutePointDisplayText = SelectedLocation != null
            ? WaypointLabel + " - " + SelectedLocation.Name
            : WaypointLabel;
        RoutePointLocationDisplayText = FormatCoordsDisplay(SelectedLocation?.Latitude ?? _currentLat, SelectedLocation?.Longitude ?? _currentLon);
    }

    public bool CanNavigateRoutePoints => RoutePoints.Count > 1;

    public bool HasValidationErrors =>
        !string.IsNullOrEmpty(SearchParameters) &&
        SearchParameters.Any(c => ReservedCharacters.Contains(c));

    /// <summary>
    /// Called from the view's map-click handler. Searches the clicked coordinates when
    /// auto-search is on; otherwise moves the current way point there.
    /// </summary>
    public async void OnMapClicked(double lat, double lon)
    {
        // Clearing Locations first raises OnLocationsChanged, which resets HasSearchResults before
        // the new search starts.
        Locations.Clear();
        SelectedLocation = null;
        _currentLat = lat;
        _currentLon = lon;
        SetPushpinRequested?.Invoke(lat, lon);
        // The coordinates are written in the "lat, lon" form that RunSearchAsync recognises as
        // coordinates, so a click always takes the reverse-geocoding path.
        SearchParameters = FormatCoords(lat, lon);

        if (IsAutoSearchEnabled)
        {
            await RunSearchAsync();
        }
        else
        {
            // With auto-search off, a click moves the way point at once and records it in
            // ModifiedRoutePoints, with no name change.
            UpdateModifiedRoutePoint(lat, lon);
        }
    }

    private bool CanSearch() => !string.IsNullOrWhiteSpace(SearchParameters);

    [RelayCommand(CanExecute = nameof(CanSearch))]
    private Task StartSearch() => RunSearchAsync();

    /// <summary>
    /// Runs a search for a supplied query string — used to seed/auto-run the freeform
    /// new-route search with text the caller already has on hand.
    /// </summary>
    public Task StartSearchWithAsync(string searchParameters)
    {
        SearchParameters = searchParameters;
        return RunSearchAsync();
    }

    private async Task RunSearchAsync()
    {
        try
        {
            // A query holding any reserved character, or only whitespace, returns before Locations
            // is cleared, so the previous results and selection stay on screen.
            if (HasValidationErrors || string.IsNullOrWhiteSpace(SearchParameters))
            {
                return;
            }

            Locations.Clear();
            var trimmed = SearchParameters.Trim();

            // No letters + a comma → treat as "lat, lon" (matches what OnMapClicked passes).
            var looksLikeCoords = !trimmed.Any(char.IsLetter) && trimmed.Contains(',');
            if (looksLikeCoords)
            {
                var parts = trimmed.Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 &&
                    double.TryParse(parts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var lat) &&
                    double.TryParse(parts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var lon))
                {
                    var result = await _geocoding.ReverseAsync(lat, lon);
                    if (result != null)
                    {
                        Locations.Add(new LocationResult(result.DisplayName, result.Location.Latitude, result.Location.Longitude));
                    }
                    else
                    {
                        Locations.Add(new LocationResult(Loc.Instance["Text_UnknownAddress"], lat, lon));
                    }
                }
            }
            else
            {
                var results = await _geocoding.SearchAsync(trimmed);
                foreach (var r in results)
                {
                    Locations.Add(new LocationResult(r.DisplayName, r.Location.Latitude, r.Location.Longitude));
                }

                // If the text search came back empty, fall back to reverse-geocoding the
                // current position so the user always sees at least something.
                if (Locations.Count == 0)
                {
                    // The fallback uses _currentLat/_currentLon, the last clicked, selected or
                    // way-point position, not anything parsed from the text.
                    var fallback = await _geocoding.ReverseAsync(_currentLat, _currentLon);
                    if (fallback != null)
                    {
                        Locations.Add(new LocationResult(fallback.DisplayName, fallback.Location.Latitude, fallback.Location.Longitude));
                    }
                }

                // A second empty check covers a fallback that returned null, so a text search
                // always ends with at least one entry.
                if (Locations.Count == 0)
                {
                    Locations.Add(new LocationResult(Loc.Instance["Text_UnknownAddress"], _currentLat, _currentLon));
                }
            }

            if (Locations.Count > 0)
            {
                // Setting SelectedLocation runs OnSelectedLocationChanged, which also centres and
                // pins the map and overwrites _currentLat/_currentLon. The CenterAndPin on the
                // next line repeats that for the same point.
                SelectedLocation = Locations[0];
                CenterAndPin(Locations[0].Latitude, Locations[0].Longitude);
            }
        }
        catch (Exception ex)
        {
            // Any geocoding failure is only traced. Results added before the exception stay in
            // Locations, and SelectedLocation is left unchanged.
            System.Diagnostics.Trace.WriteLine($"LocationSearchViewModel.RunSearch failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchParameters = string.Empty;
        Locations.Clear();
        SelectedLocation = null;
        HasSearchResults = false;
        CenterAndPin(_currentLat, _currentLon);
    }

    /// <summary>
    /// Flies the map to a result without changing the underlying way point — gives the user
    /// a way to compare a result with the original point before committing to
    /// "Update way point" / "Confirm way point".
    /// </summary>
    [RelayCommand]
    private void CenterOnResult(LocationResult? location)
    {
        if (location == null)
        {
            return;
        }

        SelectedLocation = location;
        CenterAndPin(location.Latitude, location.Longitude);
    }

    /// <summary>
    /// "Update way point" — overwrite the way point's name and position with the chosen
    /// result without closing the dialog, then centre the map on the result so the user can
    /// see what they just set. Standalone (create-new-route) searches have no way point to
    /// update.
    /// </summary>
    [RelayCommand]
    private void UpdateWaypoint(LocationResult? location)
    {
        if (location == null)
        {
            return;
        }

        SelectedLocation = location;
        _currentLat = location.Latitude;
        _currentLon = location.Longitude;
        ApplyToRoutePoint(location);
        CenterAndPin(location.Latitude, location.Longitude);
    }

    /// <summary>
    /// "Confirm way point" — apply the chosen result to the way point and close the dialog.
    /// Centring is unnecessary here because the dialog is about to close, but we still
    /// route through <see cref="ApplyToRoutePoint"/> so the parent's undo tracking is correct.
    /// </summary>
    [RelayCommand]
    private void ConfirmWaypoint(LocationResult? location)
    {
        if (location == null)
        {
            return;
        }

        SelectedLocation = location;
        _currentLat = location.Latitude;
        _currentLon = location.Longitude;
        ApplyToRoutePoint(location);
        CloseRequested?.Invoke(true);
    }

    [RelayCommand]
    private void AcceptSearchResult()
    {
        if (Locations.Count == 0)
        {
            return;
        }

        SelectedLocation ??= Locations[0];
        ApplyToRoutePoint(SelectedLocation);
        CloseRequested?.Invoke(true);
    }

    [RelayCommand(CanExecute = nameof(CanNavigateRoutePoints))]
    private async Task PreviousRoutePoint()
    {
        // If RoutePoint is not in RoutePoints, IndexOf returns -1 and navigation does nothing.
        var index = RoutePoint == null ? -1 : RoutePoints.IndexOf(RoutePoint);
        // index <= 0: no point ordering, or already at the first point.
        if (index <= 0)
        {
            return;
        }

        await GoToRoutePointAsync(RoutePoints[index - 1]);
    }

    [RelayCommand(CanExecute = nameof(CanNavigateRoutePoints))]
    private async Task NextRoutePoint()
    {
        var index = RoutePoint == null ? -1 : RoutePoints.IndexOf(RoutePoint);
        // At the last point, index + 1 equals Count, and the command returns without wrapping
        // round.
        if (index < 0 || index + 1 >= RoutePoints.Count)
        {
            return;
        }

        await GoToRoutePointAsync(RoutePoints[index + 1]);
    }

    private async Task GoToRoutePointAsync(EditGpxRoutePointViewModel point)
    {
        // Old results are cleared before ProcessRoutePoint sets new search text, so results from
        // the previous point never remain beside the new point's label.
        Locations.Clear();
        RoutePoint = point;
        ProcessRoutePoint(point);

        if (IsAutoSearchEnabled)
        {
            await RunSearchAsync();
        }
    }

    [RelayCommand]
    private void CloseDialog()
    {
        if (RoutePoints.Count > 0)
        {
            // With no edits made, closing applies a suggestion, which itself adds the point to
            // ModifiedRoutePoints. Once edits exist, only the last current coordinates are written
            // back, and the name is kept.
            if (RoutePoint != null && ModifiedRoutePoints.Count == 0)
            {
                // Nothing manually edited — snap to the selected, else the first, suggestion.
                var selected = SelectedLocation ?? Locations.FirstOrDefault();
                if (selected != null)
                {
                    ApplyToRoutePoint(selected);
                }
            }
            else if (RoutePoint != null)
            {
                RoutePoint.Latitude = _currentLat;
                RoutePoint.Longitude = _currentLon;
                ProcessRoutePointTextsOnly();
            }
        }
        else
        {
            // In create-new-route mode RoutePoint is null, so ApplyToRoutePoint does nothing here.
            // The outcome is carried by SelectedLocation and the Result* properties.
            SelectedLocation ??= Locations.FirstOrDefault();
            if (SelectedLocation != null)
            {
                _currentLat = SelectedLocation.Latitude;
                _currentLon = SelectedLocation.Longitude;
                ApplyToRoutePoint(SelectedLocation);
            }
        }

        CloseRequested?.Invoke(true);
    }

    [RelayCommand]
    private void CancelDialog()
    {
        CloseRequested?.Invoke(false);
    }

    /// <summary>
    /// Latitude the caller should adopt when the dialog closes with "apply selected result" —
    /// the selected suggestion if any, otherwise the current coordinates.
    /// </summary>
    public double ResultLatitude => SelectedLocation?.Latitude ?? _currentLat;
    public double ResultLongitude => SelectedLocation?.Longitude ?? _currentLon;
    /// <summary>
    /// With no selection, the name falls back to the six-decimal coordinate text, for example
    /// "48.137154, 11.576124".
    /// </summary>
    public string ResultName => SelectedLocation?.Name ?? FormatCoords(_currentLat, _currentLon);
    public GeoLocation ResultLocation => new(ResultLatitude, ResultLongitude);

    partial void OnIsCreateNewRouteChanged(bool value)
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Subtitle));
    }

    partial void OnWaypointLabelChanged(string value) => RefreshRoutePointTexts();

    partial void OnSearchParametersChanged(string value)
    {
        StartSearchCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(HasValidationErrors));

        // An empty query also clears the results. ClearSearch therefore empties Locations twice,
        // which is harmless.
        if (string.IsNullOrEmpty(value))
        {
            // The leading space is part of the watermark text as shown.
            WaterMarkText = " " + Loc.Instance["LocSearch_Watermark"];
            Locations.Clear();
        }
        else
        {
            WaterMarkText = string.Empty;
        }
    }

    partial void OnSelectedLocationChanged(LocationResult? value)
    {
        if (value != null)
        {
            // Selecting a result moves the current position. Later fallbacks, CloseDialog and the
            // Result* values all use the selected point, not the original way point.
            _currentLat = value.Latitude;
            _currentLon = value.Longitude;
            CenterAndPin(value.Latitude, value.Longitude);
        }

        RefreshRoutePointTexts();
    }

    partial void OnIsAutoSearchEnabledChanged(bool value)
    {
        // Without a settings store the toggle still changes, but only for this dialog instance.
        if (_settings == null)
        {
            return;
        }

        _settings.Set(AutoSearchSettingKey, value);
        _settings.Save();
    }

    private const string AutoSearchSettingKey = "IsLocationAutoSearchEnabled";

    // Characters that block a search; "/" is stripped from way-point names in
    // ProcessRoutePoint.
    private const string ReservedCharacters = "!*;:@&=+$/?%#";

    /// <summary>
    /// Optional settings store — passing one in the constructor enables persisting the
    /// auto-search toggle; without it the value lives for the dialog session only.
    /// </summary>
    private readonly ISettingsService? _settings;

    private void ApplyToRoutePoint(LocationResult location)
    {
        if (RoutePoint == null || location == null)
        {
            return;
        }

        RoutePoint.Name = location.Name;
        // The name is written both to the view model and to its underlying RoutePoint.
        RoutePoint.RoutePoint.Name = location.Name;
        RoutePoint.Latitude = location.Latitude;
        RoutePoint.Longitude = location.Longitude;

        // Each point is listed at most once, however many times it is updated.
        if (!ModifiedRoutePoints.Contains(RoutePoint))
        {
            ModifiedRoutePoints.Add(RoutePoint);
        }

        ProcessRoutePointTextsOnly();
    }

    /// <summary>
    /// Applies a manually edited lat/long pair to the way point and tracks it for undo.
    /// </summary>
    private void UpdateModifiedRoutePoint(double lat, double lon)
    {
        if (RoutePoint == null)
        {
            return;
        }

        RoutePoint.Latitude = lat;
        RoutePoint.Longitude = lon;

        if (!ModifiedRoutePoints.Contains(RoutePoint))
        {
            ModifiedRoutePoints.Add(RoutePoint);
        }

        RoutePointLocationDisplayText = FormatCoordsDisplay(lat, lon);
    }

    private void ProcessRoutePointTextsOnly()
    {
        if (RoutePoint == null)
        {
            return;
        }

        RoutePointDisplayText = string.IsNullOrEmpty(RoutePoint.Name) || DefaultWayPointNameRegEx.IsMatch(RoutePoint.Name)
            ? (WaypointLabel)
            : (WaypointLabel + " - " + RoutePoint.Name);
        RoutePointLocationDisplayText = FormatCoordsDisplay(RoutePoint.Latitude, RoutePoint.Longitude);
    }

    private void CenterAndPin(double lat, double lon)
    {
        CenterMapRequested?.Invoke(lat, lon);
        SetPushpinRequested?.Invoke(lat, lon);
    }

    /// <summary>
    /// Six decimals, invariant culture, and ", " as the separator, for example (1.5, 2) becomes
    /// "1.500000, 2.000000". RunSearchAsync parses this exact form.
    /// </summary>
    private static string FormatCoords(double lat, double lon) =>
        lat.ToString("0.000000", CultureInfo.InvariantCulture) + ", " + lon.ToString("0.000000", CultureInfo.InvariantCulture);

    /// <summary>
    /// Five decimals separated by three spaces, for display only. With no comma it would not be
    /// read as coordinates if it were used as a query.
    /// </summary>
    private static string FormatCoordsDisplay(double lat, double lon) =>
        lat.ToString("0.00000", CultureInfo.InvariantCulture) + "   " + lon.ToString("0.00000", CultureInfo.InvariantCulture);
}
