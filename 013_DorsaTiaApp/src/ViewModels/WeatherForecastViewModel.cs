/*
 * Runs the weather forecast panel for the main window's current route. It collects the route's
 * weather points, fetches a daily forecast and a place name for each one, and publishes the
 * results into RoutePointForecasts only after every point is done. While the panel is visible, it
 * listens to the main view model: a change of the current item clears the forecasts and may
 * refetch, and a route change drops removed points and fetches when new ones appear. The day count
 * and auto-update flag are read from and written to the settings store on every access. A shared
 * cancellation source lets a newer fetch replace an older one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Weather;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public sealed partial class WeatherForecastViewModel : ObservableObject
{
    /// <summary>
    /// Keys in the settings store; the two settings properties read them on every get and keep no
    /// cached copy.
    /// </summary>
    public const string SettingNumberOfDays = "WeatherForecastNumberOfDays";
    public const string SettingAutoUpdate = "IsWeatherForecasUpdateAutomaticallyEnabled";

    private readonly MainWindowViewModel _main;
    private readonly ISettingsService _settings;
    private readonly AzureMapsWeatherService _service;
    private readonly IGeocodingService? _geocoding;
    /// <summary>
    /// Token source of the newest fetch: each UpdateForecastAsync replaces it, ClearForecast
    /// cancels it, and the finally block compares against it.
    /// </summary>
    private CancellationTokenSource? _cts;

    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private bool _isFullScreen;

    /// <summary>
    /// The generated setter also calls OnSelectedDayIndexChanged, which copies the index into every
    /// forecast.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedDayDisplayText))]
    private int _selectedDayIndex;

    /// <summary>
    /// Set through the field in the constructor, so OnSelectedDaysOptionChanged does not run there;
    /// later changes write NumberOfDays.
    /// </summary>
    [ObservableProperty] private WeatherDaysOption? _selectedDaysOption;
    [ObservableProperty] private int _progressMaximum = 100;
    [ObservableProperty] private int _progressValue;
    [ObservableProperty] private bool _isBusy;

    /// <summary>Wird beim Schließen der Ansicht aufgerufen.</summary>
    public Action? CloseAction { get; set; }

    public ObservableCollection<RoutePointForecast> RoutePointForecasts { get; } = new();

    public WeatherForecastViewModel(MainWindowViewModel main, ISettingsService settings,
                                    AzureMapsWeatherService? service = null,
                                    IGeocodingService? geocoding = null)
    {
        _main = main;
        _settings = settings;
        _service = service ?? new AzureMapsWeatherService();
        _geocoding = geocoding;

        // Any add, remove or clear puts the slider back on the first day and refreshes the derived
        // properties, because they all read from the first forecast.
        RoutePointForecasts.CollectionChanged += (_, _) =>
        {
            SelectedDayIndex = 0;
            OnPropertyChanged(nameof(SliderMaximum));
            OnPropertyChanged(nameof(NumberOfForecastDays));
            OnPropertyChanged(nameof(SelectedDayDisplayText));
            OnPropertyChanged(nameof(HasForecasts));
        };

        _main.PropertyChanged += OnMainPropertyChanged;
        _main.UpdateMapRoutesRequested += OnRoutesChanged;

        NumberOfDaysOptions = new List<WeatherDaysOption>
        {
            new(1, "1 " + Loc.Instance["Wf_Day"]),
            new(5, "5 " + Loc.Instance["Wf_Days"]),
            new(10, "10 " + Loc.Instance["Wf_Days"])
        };
        // NumberOfDays only ever returns 1, 5 or 10, so this always matches one of the three
        // options.
        _selectedDaysOption = NumberOfDaysOptions.FirstOrDefault(o => o.Days == NumberOfDays);
    }

    public bool HasForecasts => RoutePointForecasts.Count > 0;

    /// <summary>
    /// Days are indexed from 0, so a 5-day forecast gives a range of 0..4; with no forecasts the
    /// maximum is 0. Only the first forecast's day count is used.
    /// </summary>
    public int SliderMaximum =>
        Math.Max(0, (RoutePointForecasts.FirstOrDefault()?.NumberOfDays ?? 0) - 1);

    public int NumberOfForecastDays => RoutePointForecasts.FirstOrDefault()?.NumberOfDays ?? 0;

    public string SelectedDayDisplayText
        => RoutePointForecasts.FirstOrDefault()?.DateDisplayText ?? string.Empty;

    public List<WeatherDaysOption> NumberOfDaysOptions { get; }

    public int NumberOfDays
    {
        // A missing stored value, or any value other than 1, 5 or 10, reads as 1.
        get => NormalizeNumberOfDays(_settings.Get<int>(SettingNumberOfDays, 1));
        set
        {
            // Unchanged values are neither written nor saved; every real change is saved at once.
            if (NumberOfDays == value) return;
            _settings.Set(SettingNumberOfDays, value);
            _settings.Save();
            OnPropertyChanged();
        }
    }

    /// <summary>Nur 1, 5 oder 10 Tage; sonst 1.</summary>
    public static int NormalizeNumberOfDays(int value) =>
        value is 1 or 5 or 10 ? value : 1;

    public bool IsUpdateAutomaticallyEnabled
    {
        get => _settings.Get<bool>(SettingAutoUpdate, false);
        set
        {
            if (IsUpdateAutomaticallyEnabled == value) return;
            _settings.Set(SettingAutoUpdate, value);
            _settings.Save();
            OnPropertyChanged();
        }
    }

    /// <summary>Metrik (Standard) oder imperial hängt von der Längeneinheit ab.</summary>
    public bool IsMetric => !string.Equals(
        _settings.Get<string>("DistanceUnit", "km"), "mi", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Acts only on CurrentItem changes while the panel is open, and clears first so that a running
    /// fetch is cancelled before an optional new one starts without being awaited.
    /// </summary>
    private void OnMainPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainWindowViewModel.CurrentItem)) return;
        if (!IsVisible) return;

        ClearForecast();
        if (IsUpdateAutomaticallyEnabled)
            _ = UpdateForecastAsync();
    }

    /// <summary>Bei jeder Änderung der Route: entfernte Punkte wegräumen,
    /// neue Punkte abrufen, solange das Fenster offen ist.</summary>
    private void OnRoutesChanged()
    {
        // Nothing is reconciled when the list is empty or a fetch is running, because that fetch
        // will publish a complete result anyway.
        if (!IsVisible || RoutePointForecasts.Count == 0 || IsBusy) return;

        try
        {
            var assigned = WeatherRoutePoints.Collect(_main.CurrentItem);

            // Entfernte Punkte weg.
            foreach (var f in RoutePointForecasts.ToList())
            {
                // Drops forecasts whose point is no longer on the route, matched with
                // SameLocation.
                if (!assigned.Any(p => SameLocation(p.Location, f.Point.Location)))
                    RoutePointForecasts.Remove(f);
            }

            // Neue, noch nicht betrachtete Punkte, sobald das Fenster offen ist.
            if (assigned.Any(p => !RoutePointForecasts.Any(f => SameLocation(p.Location, f.Point.Location))))
                _ = UpdateForecastAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Wetter] Abgleich nach Routenaenderung fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Two points are the same when both latitude and longitude differ by less than 1e-6 degrees,
    /// which absorbs floating-point rounding.
    /// </summary>
    internal static bool SameLocation(Core.Models.GeoLocation a, Core.Models.GeoLocation b)
        => Math.Abs(a.Latitude - b.Latitude) < 1e-6
           && Math.Abs(a.Longitude - b.Longitude) < 1e-6;

    public async Task UpdateForecastAsync()
    {
        var item = _main.CurrentItem;
        var points = WeatherRoutePoints.Collect(item);
        if (points.Count == 0) return;

        // Cancels the previous run: it stops at its next check and never reaches the publish step,
        // since its own token is cancelled.
        _cts?.Cancel();
        var cts = _cts = new CancellationTokenSource();
        var ct = cts.Token;

        IsBusy = true;
        ProgressMaximum = points.Count;
        ProgressValue = 0;

        // Brush, units, day count and language are captured once, so changes made during the
        // awaits cannot mix into a single run.
        var brush = item.ColorBrush;
        var metric = IsMetric;
        var days = NumberOfDays;
        var language = Loc.Instance.Culture.Name;
        var result = new List<RoutePointForecast>();

        _main.StatusText = Loc.Instance["Wf_Progress_Retrieving"];

        try
        {
            foreach (var p in points)
            {
                ct.ThrowIfCancellationRequested();
                // Progress counts a point as soon as its request starts, including points that
                // later yield no data.
                ProgressValue++;

                // Wetter und Ortsname parallel; ein nicht aufloesbarer Ort
                // darf die Vorhersage nicht verhindern.
                var forecastTask = _service.GetForecastAsync(p.Location.Latitude, p.Location.Longitude,
                                                             metric, days, language, ct);
                var regionTask = RegionAsync(p, ct);

                var response = await forecastTask;
                // Points without forecast entries are skipped and not added to the result.
                if (response?.Forecasts is not { Count: > 0 })
                    continue;

                var forecast = new RoutePointForecast(p, response, brush, metric)
                {
                    SelectedDayIndex = 0
                };
                // A null name becomes an empty string; any failure other than cancellation is only
                // logged and does not drop the forecast.
                try { forecast.Region = await regionTask ?? string.Empty; }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    DebugLog.Write("[Wetter] Region nicht aufloesbar: " + ex.Message);
                }

                result.Add(forecast);
            }

            // A run cancelled after its last request returns without touching the list or the
            // status text.
            if (ct.IsCancellationRequested) return;

            // The list is replaced in one pass, so it never shows partial results; each Add fires
            // the CollectionChanged handler.
            RoutePointForecasts.Clear();
            foreach (var f in result)
                RoutePointForecasts.Add(f);

            // Letzten Balken bis zum Ende ziehen, damit man sieht, dass wirklich
            // alle Punkte geprueft wurden (auch solche, fuer die es nichts gab).
            ProgressValue = ProgressMaximum;

            _main.StatusText = result.Count == 0 ? Loc.Instance["Wf_Error_NoData"] : string.Empty;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Abgebrochen – nichts tun.
        }
        catch (OperationCanceledException ex)
        {
            // Zeitablauf (HttpClient) statt Abbruch: dieselbe Meldung wie bei einem
            // leeren Ergebnis, aber mit Hinweis im Protokoll.
            DebugLog.Write("[Wetter] Zeitablauf beim Abruf: " + ex.Message);
            _main.StatusText = Loc.Instance["Wf_Error_NoData"];
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Wetter] UpdateForecastAsync fehlgeschlagen: " + ex);
            _main.StatusText = Loc.Instance["Wf_Error_NoData"];
        }
        finally
        {
            // Only the run that still owns _cts clears IsBusy; a run replaced by a newer one
            // leaves it set for that run. ClearForecast cancels but keeps the source, so a cleared
            // run still resets it.
            if (ReferenceEquals(_cts, cts)) IsBusy = false;
        }
    }

    /// <summary>Menschenlesbarer Ortsname: Ort - Land.</summary>
    private async Task<string?> RegionAsync(WeatherRoutePoint p, CancellationToken ct)
    {
        if (_geocoding == null) return null;

        var geo = await _geocoding.ReverseAsync(p.Location.Latitude, p.Location.Longitude, ct);
        if (geo == null) return null;

        // The city comes from Locality, or else from the first comma-separated part of
        // DisplayName.
        var city = !string.IsNullOrWhiteSpace(geo.Locality)
            ? geo.Locality
            : geo.DisplayName?.Split(',').FirstOrDefault()?.Trim();

        // FormatRegion drops the null middle part, so ("Town", null, "Country") gives "Town -
        // Country".
        return FormatRegion(city, null, geo.CountryName);
    }

    /// <summary>
    /// Blank parts are dropped and the rest are trimmed and joined with " - "; if every part is
    /// blank, the result is an empty string.
    /// </summary>
    public static string FormatRegion(params string?[] teile)
        => string.Join(" - ", teile.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t!.Trim()));

    [RelayCommand]
    private void Clear() => ClearForecast();

    private void ClearForecast()
    {
        // Cancelling here keeps a running fetch from publishing after the clear.
        _cts?.Cancel();
        ProgressValue = 0;
        RoutePointForecasts.Clear();
        OnPropertyChanged(nameof(SelectedDayDisplayText));
    }

    [RelayCommand]
    private async Task Refresh() => await UpdateForecastAsync();

    [RelayCommand]
    private void Close()
    {
        // With IsVisible false, both event handlers ignore further changes until the panel is
        // shown again.
        IsVisible = false;
        CloseAction?.Invoke();
    }

    partial void OnSelectedDayIndexChanged(int value)
    {
        foreach (var f in RoutePointForecasts)
            f.SelectedDayIndex = value;
    }

    partial void OnSelectedDaysOptionChanged(WeatherDaysOption? value)
    {
        // A null option is ignored; the new day count is saved and takes effect on the next fetch.
        if (value != null)
            NumberOfDays = value.Days;
    }
}
