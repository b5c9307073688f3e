/*
 * Collects the parameters for a round trip in a dialog: start point, heading, average distance,
 * transport mode, dead-end removal and whether the offline or the GraphHopper engine computes it.
 * The constructor fills most choices from saved settings and may start a background reverse
 * geocode to name the start point. The view supplies the PickLocation, ShowStreetView and
 * CloseRequested callbacks. Commit writes the choices back to settings and closes with true, and
 * Cancel closes with false. Clearing the start name also clears the coordinates, which disables
 * Commit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// ViewModel for the GraphHopper round trip parameters dialog.
/// </summary>
public partial class RoundTripParametersViewModel : ViewModelBase
{
    private readonly IGeocodingService _geocoding;
    private readonly ISettingsService _settings;

    [ObservableProperty]
    private string _startLocationName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StartLocationDisplayText))]
    private GeoLocation? _startLocation;

    [ObservableProperty] private HeadingOption _heading;
    [ObservableProperty] private DistanceOption _averageDistance;
    [ObservableProperty] private TransportOption _transportationMode;
    [ObservableProperty] private bool _removeDeadEnds;

    /// <summary>Callback to verify/select the location. Returns (name, geoLocation) or null.</summary>
    public Func<string, GeoLocation?, Task<(string Name, GeoLocation Location)?>>? PickLocation { get; set; }

    /// <summary>
    /// The start point is chosen in this order: the passed location, then the saved round trip
    /// coordinates (only when both keys exist), then the home coordinates. Other lists and
    /// selections are filled after that, and the engine default is computed last.
    /// </summary>
    public RoundTripParametersViewModel(IGeocodingService geocoding, ISettingsService settings,
        GeoLocation? startLocation, bool istOffline = false, bool offlineAlgorithmusVerfuegbar = false)
    {
        _geocoding = geocoding;
        _settings = settings;
        // These two flags must be set before the engine default at the end of the constructor,
        // because IsGraphHopperAllowed reads IstOffline. For example, offline with local data
        // selects the offline engine. Offline without data selects GraphHopper, so Commit stays
        // disabled.
        IstOffline = istOffline;
        OfflineAlgorithmusVerfuegbar = offlineAlgorithmusVerfuegbar;

        if (startLocation != null)
        {
            StartLocation = startLocation;
            // Fire-and-forget: ResolveStartNameAsync catches its own exceptions. It only fills the
            // name if the name is still empty when the lookup returns.
            _ = ResolveStartNameAsync(startLocation);
        }
        else if (_settings.Contains("RoundtripStartLat") && _settings.Contains("RoundtripStartLon"))
        {
            // The 0.0 defaults are not reached here, because both keys were checked with Contains.
            StartLocation = new GeoLocation(
                _settings.Get("RoundtripStartLat", 0.0),
                _settings.Get("RoundtripStartLon", 0.0));
            var name = _settings.Get("RoundtripStartLocationName", "") ?? "";
            if (!string.IsNullOrEmpty(name))
                StartLocationName = name;
            else
                _ = ResolveStartNameAsync(StartLocation);
        }
        else
        {
            // Default: HomeLocation
            var lat = _settings.Get("HomeLatitude", 48.14);
            var lon = _settings.Get("HomeLongitude", 11.58);
            StartLocation = new GeoLocation(lat, lon);
            // Prefer showing the saved address line 1
            var addr1 = _settings.Get("HomeAddressLine1", "") ?? "";
            if (!string.IsNullOrEmpty(addr1))
                StartLocationName = addr1;
            else
                _ = ResolveStartNameAsync(StartLocation);
        }

        // Heading
        var savedAngle = _settings.Get("RoundtripHeading", 0);
        // HeadingList is a property initializer, so it is already filled here. A saved angle that
        // is not one of the eight steps, such as 30, falls back to north at index 0.
        Heading = HeadingList.Find(h => h.Angle == savedAngle) ?? HeadingList[0];

        // DistanceList
        DistanceList = BuildDistanceList();

        // Average distance: default from settings
        var distKm = _settings.Get("RoundtripAverageDistance", 100);
        // Index 6 of the kilometre values is 100 (10, 15, 20, 25, 50, 75, 100). This fallback
        // depends on the order in BuildDistanceList.
        AverageDistance = DistanceList.Find(d => d.Km == distKm) ?? DistanceList[6]; // default 100 km

        // TransportationModes
        TransportationModes = new List<TransportOption>
        {
            new("car", Loc.Instance["GraphHopperTransportMode_CarOrMotorcycle"]),
            new("car_avoid_motorway", Loc.Instance["GraphHopperTransportMode_CarOrMotorcycleAvoidHighways"]),
            new("car_avoid_ferry", Loc.Instance["GraphHopperTransportMode_CarOrMotorcycleAvoidFerries"]),
            new("car_avoid_toll", Loc.Instance["GraphHopperTransportMode_CarOrMotorcycleAvoidTolls"]),
            new("small_truck", Loc.Instance["GraphHopperTransportMode_SmallTruckOrCruiser"]),
            new("truck", Loc.Instance["GraphHopperTransportMode_TruckOrCruiser"]),
            new("scooter", Loc.Instance["GraphHopperTransportMode_ScooterOrMotorcycle"]),
            new("foot", Loc.Instance["GraphHopperTransportMode_Walking"]),
            new("hike", Loc.Instance["GraphHopperTransportMode_Hiking"]),
            new("bike", Loc.Instance["GraphHopperTransportMode_Bicycle"]),
            new("mtb", Loc.Instance["GraphHopperTransportMode_MountainBicycle"]),
            new("racingbike", Loc.Instance["GraphHopperTransportMode_RacingBicycle"]),
        };

        // Transportation mode: default from settings
        var savedMode = _settings.Get("RoundtripTransportationMode", "car") ?? "car";
        // An unknown saved key falls back to the first entry, "car".
        TransportationMode = TransportationModes.Find(t => t.Key == savedMode)
            ?? TransportationModes[0];

        // RemoveDeadEnds: default from settings
        RemoveDeadEnds = _settings.Get("RoundtripRemoveDeadEnds", false);

        // Engine selection: offline vs GraphHopper
        Engines = new List<RoundTripEngineItem>
        {
            new(true,  Loc.Instance["AbDlg_RtEngineOffline"], false),
            new(false, Loc.Instance["AbDlg_RtEngineGraphHopper"], LicenseGate.IsFreeEdition)
        };
        // Default: offline only if an offline data set is available and GraphHopper is not allowed.
        UseOfflineAlgorithm = OfflineAlgorithmusVerfuegbar && !IsGraphHopperAllowed;
    }

    /// <summary>
    /// Formats with invariant culture and seven decimals. For example, 48.14 and 11.58 give
    /// "48.1400000,11.5800000". It is refreshed whenever StartLocation changes, and a null location
    /// gives an empty string.
    /// </summary>
    public string StartLocationDisplayText
    {
        get
        {
            if (StartLocation == null) return "";
            return StartLocation.Latitude.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture)
                + "," + StartLocation.Longitude.ToString("0.0000000", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    // ---- Lists ----

    public List<HeadingOption> HeadingList { get; } = new()
    {
        new(0,   Loc.Instance["Bearing_North"]),
        new(45,  Loc.Instance["Bearing_NorthEast"]),
        new(90,  Loc.Instance["Bearing_East"]),
        new(135, Loc.Instance["Bearing_SouthEast"]),
        new(180, Loc.Instance["Bearing_South"]),
        new(225, Loc.Instance["Bearing_SouthWest"]),
        new(270, Loc.Instance["Bearing_West"]),
        new(315, Loc.Instance["Bearing_NorthWest"]),
    };

    /// <summary>
    /// Built once in the constructor, so the unit shown in the labels is fixed for the life of this
    /// view model.
    /// </summary>
    public List<DistanceOption> DistanceList { get; }

    private static List<DistanceOption> BuildDistanceList()
    {
        // Km always keeps the kilometre value that is saved to settings. Only the label uses the
        // value from DistanzWert, formatted with no decimals, plus the unit text.
        bool mi = Einheiten.Meilen;
        var einheit = Loc.Instance[mi ? "Rt_Text_Miles" : "Text_Kilometres"];
        // 100 must stay at index 6 for the constructor fallback.
        int[] kmValues = { 10, 15, 20, 25, 50, 75, 100, 150, 200, 250, 300, 350, 400, 450, 500 };
        var list = new List<DistanceOption>(kmValues.Length);
        foreach (var km in kmValues)
            list.Add(new DistanceOption(km, $"{Einheiten.DistanzWert(km, mi):0} {einheit}"));
        return list;
    }

    public List<TransportOption> TransportationModes { get; }

    // ---- Commands ----

    private bool CanVerifyLocation() => !string.IsNullOrEmpty(StartLocationName);

    /// <summary>
    /// CanExecute is re-evaluated from OnStartLocationNameChanged, so the command is enabled only
    /// while a name is entered.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanVerifyLocation))]
    private async Task VerifyLocationAsync()
    {
        try
        {
            // Without a picker callback the command does nothing.
            if (PickLocation == null) return;
            var result = await PickLocation(StartLocationName, StartLocation);
            if (result != null)
            {
                // The location is set before the name. If the picker returned an empty name, the
                // name change handler would clear this location again.
                StartLocation = result.Value.Location;
                StartLocationName = result.Value.Name;
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the dialog stays open.
            Trace.WriteLine($"RoundTripParametersViewModel.VerifyLocation failed: {ex}", "Error");
        }
    }

    [RelayCommand]
    private async Task UseMyLocationAsync()
    {
        try
        {
            // Prefer the formatted address line 1
            var addr1 = _settings.Get("HomeAddressLine1", "") ?? "";
            if (!string.IsNullOrEmpty(addr1))
            {
                // If geocoding finds nothing, StartLocation keeps its previous value while the
                // name shows the address.
                StartLocationName = addr1;
                // Try to geocode it to set StartLocation
                var results = await _geocoding.SearchAsync(addr1);
                if (results.Count > 0)
                    StartLocation = results[0].Location;
                return;
            }

            // Fallback: HomeLocation as lat/lon
            StartLocationName = "";
            // The empty name above has already cleared StartLocation through the change handler.
            // It is restored here, and the empty name lets ResolveStartNameAsync fill in a name.
            var lat = _settings.Get("HomeLatitude", 48.14);
            var lon = _settings.Get("HomeLongitude", 11.58);
            StartLocation = new GeoLocation(lat, lon);
            // Awaited here, unlike in the constructor, so lookup errors reach the catch below.
            await ResolveStartNameAsync(StartLocation);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoundTripParametersViewModel.UseMyLocation failed: {ex}", "Error");
        }
    }

    /// <summary>Callback: show street view for the given location.</summary>
    public Action<string, GeoLocation?>? ShowStreetView { get; set; }

    /// <summary>
    /// Does nothing when there is no start location or no callback is set.
    /// </summary>
    [RelayCommand]
    private void ShowStreetViewExecute()
    {
        if (StartLocation != null)
            ShowStreetView?.Invoke(StartLocationName, StartLocation);
    }

    // ---- Engine Selection (Offline vs GraphHopper) ----

    /// <summary>Is the application running offline (network access disabled)?</summary>
    public bool IstOffline { get; }

    /// <summary>Is an offline route dataset available and usable?</summary>
    public bool OfflineAlgorithmusVerfuegbar { get; }

    /// <summary>Free edition: the GraphHopper engine is not available.</summary>
    public bool IsFreeEdition => !ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.GraphHopper);

    /// <summary>True when the GraphHopper engine is selected in the free edition (shows the Pro watermark).</summary>
    public bool ZeigeProWasserzeichen => !UseOfflineAlgorithm && IsFreeEdition;

    public System.Collections.Generic.List<RoundTripEngineItem> Engines { get; }

    /// <summary>GraphHopper engine allowed: online AND Pro edition.</summary>
    public bool IsGraphHopperAllowed => !IstOffline && !IsFreeEdition;

    /// <summary>
    /// Derived from UseOfflineAlgorithm rather than stored. A null set is ignored, and changes are
    /// announced through the attributes on _useOfflineAlgorithm.
    /// </summary>
    public RoundTripEngineItem? SelectedEngine
    {
        get => Engines.Find(e => e.IsOffline == UseOfflineAlgorithm);
        set { if (value != null) UseOfflineAlgorithm = value.IsOffline; }
    }

    /// <summary>True when the offline engine is selected but no offline data is available (shows info notice).</summary>
    public bool ShowOfflineNoDataHint => UseOfflineAlgorithm && !OfflineAlgorithmusVerfuegbar;

    /// <summary>
    /// One flag drives the watermark, the no-data hint, the engine selection and whether Commit is
    /// enabled, so changing it must raise all of them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeProWasserzeichen))]
    [NotifyPropertyChangedFor(nameof(ShowOfflineNoDataHint))]
    [NotifyPropertyChangedFor(nameof(SelectedEngine))]
    [NotifyCanExecuteChangedFor(nameof(CommitCommand))]
    private bool _useOfflineAlgorithm;

    // ---- Commit ----

    private bool CanCommit()
    {
        // The offline engine needs local data and a start point. GraphHopper needs to be
        // online and in the Pro edition, and also needs a start point.
        if (UseOfflineAlgorithm)
            return OfflineAlgorithmusVerfuegbar && StartLocation != null;
        // For example, the GraphHopper engine in the free edition returns false even with a start
        // point. Online in the Pro edition with a start point, it returns true.
        return IsGraphHopperAllowed && StartLocation != null;
    }

    /// <summary>
    /// Distance is saved as kilometres and the transport mode as its key, matching how the
    /// constructor reads them back. The engine choice is not written.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCommit))]
    private void Commit()
    {
        // Save to settings
        if (StartLocation != null)
        {
            _settings.Set("RoundtripStartLat", StartLocation.Latitude);
            _settings.Set("RoundtripStartLon", StartLocation.Longitude);
        }
        _settings.Set("RoundtripStartLocationName", StartLocationName);
        _settings.Set("RoundtripHeading", Heading.Angle);
        _settings.Set("RoundtripAverageDistance", AverageDistance.Km);
        _settings.Set("RoundtripTransportationMode", TransportationMode.Key);
        _settings.Set("RoundtripRemoveDeadEnds", RemoveDeadEnds);
        // Save runs once after all values are set.
        _settings.Save();

        // True tells the view the parameters were accepted. Cancel passes false.
        CloseRequested?.Invoke(true);
    }

    public Action<bool>? CloseRequested { get; set; }

    [RelayCommand]
    private void Cancel()
    {
        CloseRequested?.Invoke(false);
    }

    // ---- Helpers ----

    partial void OnStartLocationNameChanged(string value)
    {
        // Clearing the name also drops the coordinates. That disables Commit for both engines,
        // which need a StartLocation.
        if (string.IsNullOrEmpty(value))
            StartLocation = null;
        // The Verify command's enabled state depends on the name being non-empty.
        VerifyLocationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Also covers the clearing done by OnStartLocationNameChanged.
    /// </summary>
    partial void OnStartLocationChanged(GeoLocation? value)
    {
        // Commit depends on StartLocation for both engines.
        CommitCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Reverse-geocodes the coordinates into a display name.
    /// </summary>
    private async Task ResolveStartNameAsync(GeoLocation location)
    {
        try
        {
            var result = await _geocoding.ReverseAsync(location.Latitude, location.Longitude);
            // The name is only filled if it is still empty. A name typed or picked while the
            // lookup ran is kept, and a null result leaves it unchanged.
            if (result != null && String.IsNullOrEmpty(StartLocationName))
                StartLocationName = result.DisplayName;
        }
        catch (System.Exception ex) 
        { 
            // Lookup errors are only logged, and the name stays as it was.
            Trace.WriteLine($"RoundTripParametersViewModel.ResolveStartName failed: {ex}", "Error");
        }
    }
}
