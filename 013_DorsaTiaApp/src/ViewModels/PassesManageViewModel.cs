/*
 * Backs the passes filter panel: checkboxes, elevation and gradient sliders, winter radio buttons
 * and a per-country checklist are turned into a PassFilter by BuildFilter, handed to the host
 * through FilterChanged, and followed by a count refresh through CountProvider. Checkbox, radio
 * and country changes apply at once, while slider changes are debounced either by a host-supplied
 * RestartDebounce or by an internal DispatcherTimer. The _suspend flag silences all of this while
 * the constructor or a bulk command sets many properties, so each bulk change ends in exactly one
 * explicit Apply. Expanded states of the panel sections are read from settings at construction and
 * written back on each toggle.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Passes;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>View-Model des Tab-Bereichs „Passes". Filterkriterien wirken live; Landesauswahl standardmaessig markiert.</summary>
public sealed partial class PassesManageViewModel : ObservableObject
{
    /// <summary>
    /// Starts true so the property setters run by the constructor (filter values and restored
    /// section states) neither trigger Apply nor write settings back; the constructor clears it as
    /// its last step.
    /// </summary>
    private bool _suspend = true; // waehrend Aufbau/Reset keine Live-Filterung
    /// <summary>
    /// Created lazily by ApplyDeferred, and only when no RestartDebounce was supplied.
    /// </summary>
    private DispatcherTimer? _applyTimer;

    public const int ApplyDelayMs = 250;

    /// <summary>
    /// Countries are sorted by display name in the current culture. The initial filter is mirrored
    /// into the UI before _suspend is cleared, so construction raises no FilterChanged.
    /// </summary>
    public PassesManageViewModel(IReadOnlyDictionary<string, PassCountry> countries, PassFilter initial, ISettingsService? settings = null)
    {
        _settings = settings;
        foreach (var c in countries.Values.OrderBy(x => x.Name, StringComparer.CurrentCulture))
        {
            // A null country set means no restriction, so every country starts checked; with
            // Countries = {"AT"} only the entry whose code the set contains starts checked.
            var m = initial.Countries == null || initial.Countries.Contains(c.Code);
            Countries.Add(new PassCountryFilterItem(c.Code, c.Name, c.Color, c.Count, m, OnCountryChanged));
        }
        ApplyFilterToUi(initial);
        RestoreSectionStates();
        _suspend = false;
    }

    /// <summary>
    /// When set, it receives Apply on each slider change and owns the delay, and the internal timer
    /// is never created.
    /// </summary>
    public Action<Action>? RestartDebounce { get; init; }
    public Action<PassFilter>? FilterChanged { get; set; }
    /// <summary>
    /// Returns visible and total pass counts for a filter; if it is null, RecomputeStats keeps the
    /// old counts and only re-raises StatsDisplay.
    /// </summary>
    public Func<PassFilter, (int Visible, int Total)>? CountProvider { get; set; }

    /// <summary>Statistik neu berechnen.</summary>
    public void RefreshStatistics() => RecomputeStats(BuildFilter());

    [ObservableProperty] private bool _winterOpen;
    [ObservableProperty] private bool _winterClosed;
    [ObservableProperty] private int _elevMin;
    [ObservableProperty] private int _gradMin;
    [ObservableProperty] private int _visibleCount;
    [ObservableProperty] private int _totalCount;

    /// <summary>
    /// Computed from ElevMin, ElevMax and GradMin, so their change handlers raise these
    /// notifications by hand.
    /// </summary>
    public string ElevMinDisplay => Einheiten.Hoehe(ElevMin);
    public string ElevMaxDisplay => Einheiten.Hoehe(ElevMax);
    public string GradMinDisplay => $"{GradMin} %";

    private const string KeyElevation = "PassesSection_Elevation";
    private const string KeyGradient = "PassesSection_Gradient";
    private const string KeySurface = "PassesSection_Surface";
    private const string KeyTraffic = "PassesSection_Traffic";
    private const string KeyCurviness = "PassesSection_Curviness";
    private const string KeyType = "PassesSection_Type";
    private const string KeyWinter = "PassesSection_Winter";
    private const string KeyCountries = "PassesSection_Countries";

    private readonly ISettingsService? _settings;
    /// <summary>
    /// Raised explicitly in RecomputeStats, because changing VisibleCount or TotalCount does not
    /// notify this computed property on its own.
    /// </summary>
    public string StatsDisplay => string.Format(Loc.Instance["Pass_StatsFormat"], VisibleCount, TotalCount);

    public ObservableCollection<PassCountryFilterItem> Countries { get; } = new();

    // Checkbox-Felder
    [ObservableProperty] private bool _surfaceAsphalt = true;
    [ObservableProperty] private bool _surfaceGravel = true;
    [ObservableProperty] private bool _surfaceUnpaved = true;
    [ObservableProperty] private bool _trafficOffRoad = true;
    [ObservableProperty] private bool _trafficVeryLow = true;
    [ObservableProperty] private bool _trafficLow = true;
    [ObservableProperty] private bool _trafficMedium = true;
    [ObservableProperty] private bool _trafficHigh = true;
    [ObservableProperty] private bool _trafficVeryHigh = true;
    [ObservableProperty] private bool _curvLow = true;
    [ObservableProperty] private bool _curvMedium = true;
    [ObservableProperty] private bool _curvHigh = true;
    [ObservableProperty] private bool _typePass = true;
    [ObservableProperty] private bool _typeWatershed = true;
    [ObservableProperty] private bool _typeCrux = true;
    [ObservableProperty] private bool _winterAll = true;
    [ObservableProperty] private int _elevMax = 3000;

    /// <summary>
    /// Each assignment fires its change handler, so callers keep _suspend set to turn those
    /// handlers into no-ops. Exactly one winter flag ends up true for each enum value, e.g. Winter
    /// = Open sets only WinterOpen. The country checklist is left untouched here.
    /// </summary>
    private void ApplyFilterToUi(PassFilter f)
    {
        SurfaceAsphalt = f.Surfaces.Contains("asphalt");
        SurfaceGravel = f.Surfaces.Contains("gravel");
        SurfaceUnpaved = f.Surfaces.Contains("unpaved");
        TrafficOffRoad = f.Traffic.Contains("off_road");
        TrafficVeryLow = f.Traffic.Contains("very_low");
        TrafficLow = f.Traffic.Contains("low");
        TrafficMedium = f.Traffic.Contains("medium");
        TrafficHigh = f.Traffic.Contains("high");
        TrafficVeryHigh = f.Traffic.Contains("very_high");
        CurvLow = f.Curviness.Contains("low");
        CurvMedium = f.Curviness.Contains("medium");
        CurvHigh = f.Curviness.Contains("high");
        TypePass = f.Types.Contains("Pass");
        TypeWatershed = f.Types.Contains("Wasserscheide");
        TypeCrux = f.Types.Contains("Knackpunkt");
        WinterAll = f.Winter == WinterFilter.All;
        WinterOpen = f.Winter == WinterFilter.Open;
        WinterClosed = f.Winter == WinterFilter.Closed;
        ElevMin = f.ElevMin;
        ElevMax = f.ElevMax;
        GradMin = f.GradMin;
    }

    /// <summary>
    /// All sets compare case-insensitively. For winter, Open wins over Closed and anything else
    /// becomes All.
    /// </summary>
    public PassFilter BuildFilter()
    {
        var f = new PassFilter
        {
            Surfaces = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            Traffic = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            Curviness = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            Types = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            ElevMin = ElevMin,
            ElevMax = ElevMax,
            GradMin = GradMin,
            Winter = WinterOpen ? WinterFilter.Open : WinterClosed ? WinterFilter.Closed : WinterFilter.All,
        };
        if (SurfaceAsphalt) f.Surfaces.Add("asphalt");
        if (SurfaceGravel) f.Surfaces.Add("gravel");
        if (SurfaceUnpaved) f.Surfaces.Add("unpaved");
        if (TrafficOffRoad) f.Traffic.Add("off_road");
        if (TrafficVeryLow) f.Traffic.Add("very_low");
        if (TrafficLow) f.Traffic.Add("low");
        if (TrafficMedium) f.Traffic.Add("medium");
        if (TrafficHigh) f.Traffic.Add("high");
        if (TrafficVeryHigh) f.Traffic.Add("very_high");
        if (CurvLow) f.Curviness.Add("low");
        if (CurvMedium) f.Curviness.Add("medium");
        if (CurvHigh) f.Curviness.Add("high");
        if (TypePass) f.Types.Add("Pass");
        if (TypeWatershed) f.Types.Add("Wasserscheide");
        if (TypeCrux) f.Types.Add("Knackpunkt");
        // Null means "no country filter", whereas an empty set (after SelectNoCountries) keeps a
        // filter that no country code is in.
        if (Countries.Count == 0)
            f.Countries = null; // keine Laender geladen -> nicht filtern
        else if (Countries.All(c => c.IsChecked))
            f.Countries = null; // nichts entfernt -> nicht naeher filtern
        else
            f.Countries = new HashSet<string>(Countries.Where(c => c.IsChecked).Select(c => c.Code), StringComparer.OrdinalIgnoreCase);
        return f;
    }

    private void OnCountryChanged() { Apply(); }

    partial void OnSurfaceAsphaltChanged(bool value) { Apply(); }
    partial void OnSurfaceGravelChanged(bool value) { Apply(); }
    partial void OnSurfaceUnpavedChanged(bool value) { Apply(); }
    partial void OnTrafficOffRoadChanged(bool value) { Apply(); }
    partial void OnTrafficVeryLowChanged(bool value) { Apply(); }
    partial void OnTrafficLowChanged(bool value) { Apply(); }
    partial void OnTrafficMediumChanged(bool value) { Apply(); }
    partial void OnTrafficHighChanged(bool value) { Apply(); }
    partial void OnTrafficVeryHighChanged(bool value) { Apply(); }
    partial void OnCurvLowChanged(bool value) { Apply(); }
    partial void OnCurvMediumChanged(bool value) { Apply(); }
    partial void OnCurvHighChanged(bool value) { Apply(); }
    partial void OnTypePassChanged(bool value) { Apply(); }
    partial void OnTypeWatershedChanged(bool value) { Apply(); }
    partial void OnTypeCruxChanged(bool value) { Apply(); }
    /// <summary>
    /// Switching radio buttons sets one flag false and another true, so reacting only to true gives
    /// one Apply per switch.
    /// </summary>
    partial void OnWinterAllChanged(bool value) { if (value) Apply(); }
    partial void OnWinterOpenChanged(bool value) { if (value) Apply(); }
    partial void OnWinterClosedChanged(bool value) { if (value) Apply(); }

    /// <summary>
    /// Raising the minimum above the maximum pushes the maximum up: with ElevMax 2000, setting
    /// ElevMin to 2500 makes ElevMax 2500, whose handler finds 2500 &lt; 2500 false, so the two
    /// handlers do not bounce. Both handlers call ApplyDeferred, and the debounce merges them into
    /// one Apply.
    /// </summary>
    partial void OnElevMinChanged(int value)
    {
        if (value > ElevMax) ElevMax = value;
        OnPropertyChanged(nameof(ElevMinDisplay));
        ApplyDeferred();
    }

    partial void OnElevMaxChanged(int value)
    {
        if (value < ElevMin) ElevMin = value;
        OnPropertyChanged(nameof(ElevMaxDisplay));
        ApplyDeferred();
    }

    partial void OnGradMinChanged(int value)
    {
        OnPropertyChanged(nameof(GradMinDisplay));
        ApplyDeferred();
    }

    /// <summary>
    /// Stop followed by Start restarts the interval, so Apply fires 250 ms after the last slider
    /// movement rather than once per step.
    /// </summary>
    private void ApplyDeferred()
    {
        if (_suspend) return;
        if (RestartDebounce is { } r) { r(Apply); return; }
        if (_applyTimer == null)
        {
            _applyTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ApplyDelayMs) };
            _applyTimer.Tick += (_, _) => Apply();
        }
        _applyTimer.Stop();
        _applyTimer.Start();
    }

    /// <summary>
    /// Stopping the timer first discards a pending slider tick when a checkbox applies immediately,
    /// and it makes each timer tick fire only once.
    /// </summary>
    private void Apply()
    {
        _applyTimer?.Stop();
        if (_suspend) return;
        var f = BuildFilter();
        FilterChanged?.Invoke(f);
        RecomputeStats(f);
    }

    private void RecomputeStats(PassFilter f)
    {
        if (CountProvider != null)
        {
            var (vis, tot) = CountProvider(f);
            VisibleCount = vis;
            TotalCount = tot;
        }
        OnPropertyChanged(nameof(StatsDisplay));
    }

    /// <summary>
    /// Restores the values of a default PassFilter and checks every country while suspended, then
    /// performs a single Apply for the whole change.
    /// </summary>
    [RelayCommand] private void Reset()
    {
        _suspend = true;
        ApplyFilterToUi(new PassFilter());
        foreach (var c in Countries) c.SetCheckedSilently(true);
        _suspend = false;
        Apply();
    }

    /// <summary>
    /// Same suspend-then-apply pattern as Reset, so checking many countries yields one filter
    /// update instead of one per country.
    /// </summary>
    [RelayCommand] private void SelectAllCountries()
    {
        _suspend = true;
        foreach (var c in Countries) c.SetCheckedSilently(true);
        _suspend = false;
        Apply();
    }

    /// <summary>
    /// Leaves an empty country set in BuildFilter, which differs from the null of the all-checked
    /// case.
    /// </summary>
    [RelayCommand] private void SelectNoCountries()
    {
        _suspend = true;
        foreach (var c in Countries) c.SetCheckedSilently(false);
        _suspend = false;
        Apply();
    }

    /// <summary>
    /// Sections default to expanded; RestoreSectionStates overrides them only when a settings
    /// service was given.
    /// </summary>
    [ObservableProperty] private bool _sectionElevationExpanded = true;
    [ObservableProperty] private bool _sectionGradientExpanded = true;
    [ObservableProperty] private bool _sectionSurfaceExpanded = true;
    [ObservableProperty] private bool _sectionTrafficExpanded = true;
    [ObservableProperty] private bool _sectionCurvinessExpanded = true;
    [ObservableProperty] private bool _sectionTypeExpanded = true;
    [ObservableProperty] private bool _sectionWinterExpanded = true;
    [ObservableProperty] private bool _sectionCountriesExpanded = true;

    partial void OnSectionElevationExpandedChanged(bool value) => PersistSection(KeyElevation, value);
    partial void OnSectionGradientExpandedChanged(bool value) => PersistSection(KeyGradient, value);
    partial void OnSectionSurfaceExpandedChanged(bool value) => PersistSection(KeySurface, value);
    partial void OnSectionTrafficExpandedChanged(bool value) => PersistSection(KeyTraffic, value);
    partial void OnSectionCurvinessExpandedChanged(bool value) => PersistSection(KeyCurviness, value);
    partial void OnSectionTypeExpandedChanged(bool value) => PersistSection(KeyType, value);
    partial void OnSectionWinterExpandedChanged(bool value) => PersistSection(KeyWinter, value);
    partial void OnSectionCountriesExpandedChanged(bool value) => PersistSection(KeyCountries, value);

    /// <summary>
    /// Missing keys fall back to true. This runs inside the constructor while _suspend is still
    /// set, so the change handlers triggered here skip PersistSection.
    /// </summary>
    private void RestoreSectionStates()
    {
        if (_settings == null) return;
        SectionElevationExpanded = _settings.Get<bool>(KeyElevation, true);
        SectionGradientExpanded = _settings.Get<bool>(KeyGradient, true);
        SectionSurfaceExpanded = _settings.Get<bool>(KeySurface, true);
        SectionTrafficExpanded = _settings.Get<bool>(KeyTraffic, true);
        SectionCurvinessExpanded = _settings.Get<bool>(KeyCurviness, true);
        SectionTypeExpanded = _settings.Get<bool>(KeyType, true);
        SectionWinterExpanded = _settings.Get<bool>(KeyWinter, true);
        SectionCountriesExpanded = _settings.Get<bool>(KeyCountries, true);
    }

    /// <summary>
    /// Every toggle writes and saves settings immediately; this is skipped during suspension and
    /// when no settings service was given.
    /// </summary>
    private void PersistSection(string key, bool value)
    {
        if (_suspend || _settings == null) return;
        _settings.Set(key, value);
        _settings.Save();
    }
}
