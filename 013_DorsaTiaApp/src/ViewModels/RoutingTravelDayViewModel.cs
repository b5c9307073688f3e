/*
 * Backs the dialog that splits a calculated route into travel days, either into equal daily stages
 * derived from a time option and an average speed, or into custom stage lengths typed by the user.
 * The constructor reads every choice from the settings service and then builds a first preview.
 * Each later change to a bound property goes through a generated change handler that writes the
 * setting, saves at once and calls UpdatePreview. UpdatePreview refills SplittedRoutes, the
 * summary texts and ResultTargetsKm, then refreshes CanStart so the start command enables or
 * disables. The dialog receives the result through CloseRequested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Routing;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Aufteilung einer Route in Tagesetappen (TravelDay).
/// </summary>
public partial class RoutingTravelDayViewModel : ViewModelBase
{
    public const string OnlineHelpUrl = "https://help.routeplanner.example/travelday-splitting";

    /// <summary>Standard-Index der Reisezeit-Option.</summary>
    public const int DefaultTravelTimeOptionIndex = 19;

    private readonly ISettingsService _settings;
    private readonly GpxRoute _route;
    /// <summary>
    /// True only while the constructor sets up its values, so that UpdatePreview does nothing until
    /// the instance is fully set up.
    /// </summary>
    private bool _suspendPreview;

    [ObservableProperty]
    private TravelDayOption _travelTimeOption;

    [ObservableProperty]
    private int _averageDrivingSpeed;

    [ObservableProperty]
    private bool _isCustomSplittingEnabled;

    [ObservableProperty]
    private DateTime _startDate;

    /// <summary>Vom Dialog gesetzt; <c>true</c> = split starten, <c>false</c> = abbrechen.</summary>
    public Action<bool>? CloseRequested { get; set; }

    /// <summary>Gesamtdistanz in km (Grundlage der Berechnung, unabhängig von der Einheit).</summary>
    public double TotalKm { get; }

    public bool IsMilesEnabled { get; }

    /// <summary>
    /// Route length in the unit shown to the user; it is used only to count days against the daily
    /// distance, which is also in that unit.
    /// </summary>
    private double TotalInUnit => IsMilesEnabled
        ? StringExtensions.KilometresToMiles(TotalKm)
        : TotalKm;

    public List<TravelDayOption> TravelTimeOptions { get; }
    public IReadOnlyList<AverageSpeedItem> AverageSpeedItems { get; }

    /// <summary>
    /// Fertige Liste für die Auto-/Rad-/Motorrad-/Rennwagen-Matrix. Der Key ist die
    /// Geschwindigkeit in km/h; die Anzeige erfolgt in der gewählten Einheit.
    /// </summary>
    private static IReadOnlyList<AverageSpeedItem> BaueTempoListe(bool meilen)
    {
        // Every label is fetched from the localisation instance when the list is built, so it
        // follows the current language at that moment.
        static string L(string k) => Localization.Loc.Instance[k];

        string einheit = meilen ? L("Rt_Speed_Mph") : L("Rt_Speed_Kmh");
        string Z(int v, string art, string wer) => $"{v} {einheit} ({art}: {wer})";
        // In miles mode the label shows the mph figure, but the key is converted to km/h, so keys
        // stay in km/h in both lists.
        AverageSpeedItem M(int mph, string art, string wer) =>
            new(Einheiten.MphAlsKmh(mph), Z(mph, art, wer));

        string wandern = L("Rt_Speed_Hiking");
        string rad = L("Rt_Speed_Bicycle");
        string moto = L("Rt_Speed_Motorbike");
        string renn = L("Rt_Speed_GrandPrix");

        if (meilen)
        {
            // The entry with key 0 is the automatic choice; RechenTempo falls back to 50 km/h when
            // it is selected.
            return new List<AverageSpeedItem>
            {
                new(0, L("Rt_Speed_Auto")),
                M(1, wandern, L("Rt_Speed_Shopping")),
                M(2, wandern, L("Rt_Speed_Slow")),
                M(3, wandern, L("Rt_Speed_Relaxed")),
                M(5, wandern, L("Rt_Speed_Standard")),
                M(6, wandern, L("Rt_Speed_Advanced")),
                M(7, wandern, "Luis Trenker"),
                M(8, wandern, "Reinhold Messner"),
                M(9, wandern, "Usain Bolt"),
                M(10, rad, L("Rt_Speed_Relaxed")),
                M(11, rad, L("Rt_Speed_Standard")),
                M(12, rad, L("Rt_Speed_Fast")),
                M(15, rad, L("Rt_Speed_Faster")),
                M(19, rad, "Lars Ulrich"),
                M(20, rad, "Lance Armstrong"),
                M(28, moto, "Peter Fonda"),
                M(30, moto, "John Doe"),
                M(33, moto, "Ben Quick"),
                M(35, moto, "Rocky Rhodes"),
                M(38, moto, "Steve McQueen"),
                M(40, moto, "Sonny Crockett"),
                M(45, moto, "Paul Walker"),
                M(50, moto, "Evel Knievel"),
                M(55, renn, "James Bond"),
                M(60, renn, "Walter Röhrl"),
                M(65, renn, "Valentino Rossi"),
                M(70, renn, "Michael Schumacher"),
            };
        }

        return new List<AverageSpeedItem>
        {
            new(0, L("Rt_Speed_Auto")),
            new(1, Z(1, wandern, L("Rt_Speed_Shopping"))),
            new(2, Z(2, wandern, L("Rt_Speed_Slow"))),
            new(3, Z(3, wandern, L("Rt_Speed_Relaxed"))),
            new(5, Z(5, wandern, L("Rt_Speed_Standard"))),
            new(6, Z(6, wandern, L("Rt_Speed_Advanced"))),
            new(7, Z(7, wandern, "Luis Trenker")),
            new(8, Z(8, wandern, "Reinhold Messner")),
            new(9, Z(9, wandern, "Usain Bolt")),
            new(10, Z(10, rad, L("Rt_Speed_Relaxed"))),
            new(15, Z(15, rad, L("Rt_Speed_Standard"))),
            new(20, Z(20, rad, L("Rt_Speed_Fast"))),
            new(25, Z(25, rad, L("Rt_Speed_Faster"))),
            new(30, Z(30, rad, "Lars Ulrich")),
            new(35, Z(35, rad, "Lance Armstrong")),
            new(45, Z(45, moto, "Peter Fonda")),
            new(50, Z(50, moto, "John Doe")),
            new(55, Z(55, moto, "Ben Quick")),
            new(60, Z(60, moto, "Rocky Rhodes")),
            new(65, Z(65, moto, "Steve McQueen")),
            new(70, Z(70, moto, "Sonny Crockett")),
            new(75, Z(75, moto, "Paul Walker")),
            new(80, Z(80, moto, "Evel Knievel")),
            new(85, Z(85, renn, "James Bond")),
            new(90, Z(90, renn, "Walter Röhrl")),
            new(95, Z(95, renn, "Valentino Rossi")),
            new(100, Z(100, renn, "Michael Schumacher")),
        };
    }

    /// <summary>
    /// Zero is the automatic entry, so any non-positive speed is replaced by 50 km/h for the
    /// calculation.
    /// </summary>
    private int RechenTempo => AverageDrivingSpeed > 0 ? AverageDrivingSpeed : 50;

    public double EffectiveAverageSpeedKmh => RechenTempo;

    /// <summary>
    /// The speed is converted to mph in miles mode, because the travel time option computes its
    /// daily distance in the displayed unit.
    /// </summary>
    private double TempoInEinheit => IsMilesEnabled
        ? StringExtensions.KilometresToMiles(RechenTempo)
        : RechenTempo;

    public ObservableCollection<TravelDayPreview> SplittedRoutes { get; } = new();

    [ObservableProperty]
    public partial string RouteDisplayText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string RouteDisplayTextTime { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PreviewDisplayText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PreviewDisplayTextUnits { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsCustomSplittingValid { get; set; }

    [ObservableProperty]
    private string _customSplittingValues = string.Empty;

    /// <summary>
    /// Rebuilt on every preview pass; both branches compute these targets against TotalKm.
    /// </summary>
    public List<double> ResultTargetsKm { get; private set; } = new();

    public RoutingTravelDayViewModel(GpxRoute route, ISettingsService settings)
    {
        _route = route;
        _settings = settings;
        TotalKm = RouteSurgery.TotalKilometres(route);
        IsMilesEnabled = string.Equals(
            settings.Get<string>("DistanceUnit", "km"), "mi", StringComparison.OrdinalIgnoreCase);
        TravelTimeOptions = TravelDaySplitter.BuildOptions(IsMilesEnabled);
        AverageSpeedItems = BaueTempoListe(IsMilesEnabled);

        // The constructor writes the backing fields directly, so the generated change handlers,
        // which would save settings and refresh the preview, do not run here.
        _suspendPreview = true;
        _averageDrivingSpeed = settings.Get<int>("AverageDrivingSpeed", 50);
        // AverageDrivingSpeed is replaced by a value computed from the list keys;
        // SelectedAverageSpeedItem only finds an entry when the speed equals one of those keys.
        _averageDrivingSpeed = Einheiten.NaechsterTempoWert(AverageSpeedItems.Select(e => e.Key), _averageDrivingSpeed);

        int savedIndex = settings.Get<int>("TravelTimeOptionIndex", DefaultTravelTimeOptionIndex);
        if (savedIndex < 0 || savedIndex >= TravelTimeOptions.Count)
        {
            // A stored index outside the list falls back to the option with a maximum distance of
            // 350; if none has it, FindIndex returns -1 and Math.Max below picks the first option.
            savedIndex = TravelTimeOptions.FindIndex(o => o.MaxDistance == 350);
        }
        _travelTimeOption = TravelTimeOptions[Math.Max(0, savedIndex)];

        _isCustomSplittingEnabled = settings.Get<bool>("IsCustomSplittingEnabled", false);
        _customSplittingValues = settings.Get<string>("CustomSplittingValues", "300,150,300") ?? string.Empty;
        // The date of the first timed point at midnight plus 33 hours gives 09:00 on the following
        // day, or tomorrow 09:00 when no point carries a time.
        _startDate = (RouteStart()?.Date ?? DateTime.Today).AddHours(33);

        _suspendPreview = false;

        // The distance is truncated by the int cast, so 412.9 km shows as 412.
        RouteDisplayText = IsMilesEnabled
            ? $"{route.Name} - {(int)StringExtensions.KilometresToMiles(TotalKm)} {Loc.Instance["Rt_Text_Miles"]} - {route.RoutePoints.Count} {Loc.Instance["Rt_Text_Points"]}"
            : $"{route.Name} - {(int)TotalKm} {Loc.Instance["Rt_Text_Kilometres"]} - {route.RoutePoints.Count} {Loc.Instance["Rt_Text_Points"]}";
        RouteDisplayTextTime = $"{StartDisplayText} - {EndDisplayText} - {DurationDisplayText}";

        UpdatePreview();
    }

    private DateTime? RouteStart() =>
        _route.RoutePoints.FirstOrDefault(p => p.Time.HasValue)?.Time;

    private TimeSpan? RouteDuration()
    {
        DateTime? start = RouteStart();
        DateTime? end = _route.RoutePoints.LastOrDefault(p => p.Time.HasValue)?.Time;
        // Yields null unless both a first and a last timed point exist and the end lies strictly
        // after the start.
        return start.HasValue && end.HasValue && end > start ? end.Value - start.Value : null;
    }

    public string StartDisplayText => Einheiten.DatumZeit(RouteStart() ?? DateTime.Now);

    public string EndDisplayText
    {
        get
        {
            TimeSpan? duration = RouteDuration();
            return duration == null
                ? Einheiten.LeereDatumZeit
                : Einheiten.DatumZeit((RouteStart() ?? DateTime.Now).Add(duration.Value));
        }
    }

    public string DurationDisplayText => RouteDuration() is { } d ? ZeitText(d) : "--:--";

    /// <summary>
    /// Zero gives an empty string, under a minute gives seconds, and under an hour gives minutes
    /// only. Longer spans get an optional day count with singular or plural word, then hh:mm, with
    /// the hours word added only when the hour part is nonzero; 1 day 2 h 5 min gives "1 Day 02:05
    /// Hours" in localized words.
    /// </summary>
    public static string ZeitText(TimeSpan timeSpan)
    {
        if (timeSpan.TotalMilliseconds == 0)
        {
            return string.Empty;
        }

        if (timeSpan.TotalDays < 1 && timeSpan.TotalHours < 1 && timeSpan.TotalMinutes < 1)
        {
            return $"{timeSpan.TotalSeconds} sec";
        }

        if (timeSpan.Days < 1 && timeSpan.Hours < 1)
        {
            return $"{timeSpan.Minutes} {Loc.Instance["Rt_Text_Minutes"]}";
        }

        var sb = new System.Text.StringBuilder();
        if (timeSpan.Days >= 1 && timeSpan.Days < 2)
        {
            sb.Append($"{timeSpan.Days} {Loc.Instance["Rt_Text_Day"]} ");
        }
        else if (timeSpan.Days >= 2)
        {
            sb.Append($"{timeSpan.Days} {Loc.Instance["Rt_Text_Days"]} ");
        }

        if (timeSpan.TotalMinutes > 0)
        {
            sb.Append($"{timeSpan.Hours:00}:{timeSpan.Minutes:00}");
            if (timeSpan.Hours > 0)
            {
                sb.Append($" {Loc.Instance["Rt_Text_Hours"]}");
            }
        }

        return sb.ToString();
    }

    public AverageSpeedItem? SelectedAverageSpeedItem
    {
        get => AverageSpeedItems.FirstOrDefault(e => e.Key == AverageDrivingSpeed);
        set
        {
            // A null selection, as a list control may send when it clears, is ignored so the speed
            // keeps its value.
            if (value != null)
            {
                AverageDrivingSpeed = value.Key;
            }
        }
    }

    public bool IsAutomaticSplittingEnabled => !IsCustomSplittingEnabled;

    /// <summary>
    /// Also the CanExecute of StartSplittingCommand; the automatic branch always sets the validity
    /// flag to true, so there only the route check matters.
    /// </summary>
    public bool CanStart => IsRouteCalculated(_route) && IsCustomSplittingValid;

    /// <summary>
    /// Eine geladene GPX-Datei ist noch keine Route. Erst eine berechnete Route
    /// besitzt Streckenpunkte zwischen jedem Wegpunkt.
    /// </summary>
    public static bool IsRouteCalculated(GpxRoute route)
    {
        if (route.RoutePoints.Count < 2)
        {
            return false;
        }

        List<int> waypointIndices = RouteSurgery.RealWaypointIndices(route);
        if (waypointIndices.Count < 2)
        {
            return false;
        }

        // Consecutive waypoint indices must differ by at least 2, meaning at least one route point
        // between each pair; indices 0, 3, 5 pass, while 0, 1 fails.
        for (int i = 1; i < waypointIndices.Count; i++)
        {
            if (waypointIndices[i] - waypointIndices[i - 1] < 2)
            {
                return false;
            }
        }

        return true;
    }

    private void UpdatePreview()
    {
        if (_suspendPreview)
        {
            return;
        }
        // Any exception is written to the trace and not rethrown, so a failure leaves the preview
        // as far as it had got.
        try
        {
            SplittedRoutes.Clear();

            if (IsCustomSplittingEnabled)
            {
                List<double> values = TravelDaySplitter.ParseSplitValues(CustomSplittingValues);
                double sum = values.Sum();
                // Valid needs at least one value and a positive sum not above the route length in
                // km; the default 300,150,300 sums to 750 and is invalid on a 700 km route.
                IsCustomSplittingValid = values.Count > 0 && sum > 0 && sum <= TotalKm;
                ResultTargetsKm = TravelDaySplitter.ToCumulativeTargets(values, TotalKm);

                PreviewDisplayText = string.Empty;
                PreviewDisplayTextUnits = string.Empty;
                foreach (TravelDayPreview preview in TravelDaySplitter.BuildCustomPreview(values, TotalKm, StartDate, EffectiveAverageSpeedKmh, _route.Name ?? string.Empty))
                {
                    SplittedRoutes.Add(preview);
                }
            }
            else
            {
                IsCustomSplittingValid = true;

                // The daily distance is in the displayed unit and is converted back to km for the
                // equal split targets.
                double maxDaily = TravelTimeOption.DailyDistance(TempoInEinheit);
                double maxKmPerSegment = IsMilesEnabled ? StringExtensions.MilesToKilometres(maxDaily) : maxDaily;
                ResultTargetsKm = TravelDaySplitter.EqualTargets(TotalKm, maxKmPerSegment);

                // Days are rounded up: 820 km with 350 km a day gives ceil(2.34) = 3 days; a zero
                // daily distance gives 0 days instead of a division by zero.
                int days = maxDaily > 0 ? (int)Math.Ceiling(TotalInUnit / maxDaily) : 0;
                TimeSpan durationPerDay = TravelTimeOption.DailyHours(TempoInEinheit);
                // The finish lies on the last day at the start time plus one day's driving time;
                // three days of seven hours from 09:00 end at 16:00 on the third day.
                DateTime finish = StartDate.AddDays(days - 1).Add(durationPerDay);
                PreviewDisplayText = $"{days} {Loc.Instance["Rt_Text_Days"]} - {StartDate.ToString(System.Globalization.CultureInfo.CurrentCulture)} - {finish.ToString(System.Globalization.CultureInfo.CurrentCulture)}";
                PreviewDisplayTextUnits = $"{TravelTimeOption.DailyDistanceDisplayText(TempoInEinheit)} - {ZeitText(durationPerDay)}";
            }

            // CanStart is computed, so both the property and the command are notified explicitly
            // for the start button to update.
            OnPropertyChanged(nameof(CanStart));
            StartSplittingCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"RoutingTravelDayViewModel.UpdatePreview failed: {ex}", "Error");
        }
    }

    [RelayCommand(CanExecute = nameof(CanStart))]
    private void StartSplitting() => CloseRequested?.Invoke(true);

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(false);

    [RelayCommand]
    private void OpenOnlineHelp() => StartPageActionRunner.OpenUrl(OnlineHelpUrl);

    partial void OnTravelTimeOptionChanged(TravelDayOption? value)
    {
        if (value == null)
        {
            return;
        }
        _settings.Set("TravelTimeOptionIndex", TravelTimeOptions.IndexOf(value));
        _settings.Save();
        UpdatePreview();
    }

    /// <summary>
    /// SelectedAverageSpeedItem is derived from this speed, so its change is raised as well to keep
    /// the list selection in step.
    /// </summary>
    partial void OnAverageDrivingSpeedChanged(int value)
    {
        _settings.Set("AverageDrivingSpeed", value);
        _settings.Save();
        OnPropertyChanged(nameof(SelectedAverageSpeedItem));
        UpdatePreview();
    }

    partial void OnIsCustomSplittingEnabledChanged(bool value)
    {
        _settings.Set("IsCustomSplittingEnabled", value);
        _settings.Save();
        OnPropertyChanged(nameof(IsAutomaticSplittingEnabled));
        UpdatePreview();
    }

    partial void OnCustomSplittingValuesChanged(string value)
    {
        _settings.Set("CustomSplittingValues", value ?? string.Empty);
        _settings.Save();
        UpdatePreview();
    }

    /// <summary>
    /// The start date is not written to the settings; it only refreshes the preview.
    /// </summary>
    partial void OnStartDateChanged(DateTime value) => UpdatePreview();
}
