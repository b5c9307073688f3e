/*
 * Wraps one weather route point and its forecast response as a bindable view model that shows one
 * day of that forecast at a time. Setting SelectedDayIndex raises change notifications for the
 * day-dependent display properties, and each of them re-reads the chosen entry on demand rather
 * than caching it. The static formatters turn dates, temperatures, distances and coordinates into
 * display strings and need no instance.
 */
using System;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Weather;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One route point with its location string and forecast data
/// </summary>
public sealed partial class RoutePointForecast : ObservableObject
{
    /// <summary>
    /// Fixed at construction, so the distance unit of an instance never changes afterwards.
    /// </summary>
    private readonly bool _metric;

    /// <summary>
    /// An index past the end of Forecasts, or a null list, makes Forecast null, so the dependent
    /// texts become empty.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Forecast))]
    [NotifyPropertyChangedFor(nameof(DateDisplayText))]
    [NotifyPropertyChangedFor(nameof(TemperatureMin))]
    [NotifyPropertyChangedFor(nameof(TemperatureMax))]
    [NotifyPropertyChangedFor(nameof(SummaryDisplayText))]
    [NotifyPropertyChangedFor(nameof(Icon))]
    [NotifyPropertyChangedFor(nameof(IconUri))]
    private int _selectedDayIndex = 0;

    public RoutePointForecast(WeatherRoutePoint point, WeatherForecastResponse response, IBrush colorBrush, bool metric)
    {
        Point = point;
        Response = response;
        ColorBrush = colorBrush;
        _metric = metric;
    }

    public WeatherRoutePoint Point { get; }
    public WeatherForecastResponse Response { get; }
    public IBrush ColorBrush { get; }

    /// <summary>
    /// Place name from the source, falling back to the coordinate pair when the
    /// source has no name for this point
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Point.Name) ? FormatLocation(Point.Location) : Point.Name;

    public string DistanceFromStartDisplayText => FormatDistance(Point.DistanceFromStartKm, _metric);

    public int NumberOfDays => Response.Forecasts?.Count ?? 0;

    [ObservableProperty]
    private string _region = string.Empty;

    /// <summary>
    /// ElementAtOrDefault returns null instead of throwing for an out-of-range index.
    /// </summary>
    public WeatherDailyForecast? Forecast => Response.Forecasts?.ElementAtOrDefault(SelectedDayIndex);
    public string IconUri => WeatherIcons.UriFor(Forecast?.Day?.IconCode);
    public Bitmap? Icon => WeatherIcons.BitmapFor(Forecast?.Day?.IconCode);
    public string DateDisplayText => FormatDate(Forecast?.Date);
    public string TemperatureMin => FormatTemperature(Forecast?.Temperature?.Minimum);
    public string TemperatureMax => FormatTemperature(Forecast?.Temperature?.Maximum);
    /// <summary>
    /// Taken from the whole response, so it is the same whichever day is selected.
    /// </summary>
    public string SummaryDisplayText => Response.Summary?.Phrase ?? string.Empty;

    /// <summary>
    /// Standard .NET date format followed by the weekday name
    /// </summary>
    public static string FormatDate(DateTimeOffset? date)
    {
        if (!date.HasValue) return string.Empty;
        var day = date.Value.Date;
        return day.ToString("d", System.Globalization.CultureInfo.CurrentCulture)
            + " - " + WeekdayName(day.DayOfWeek);
    }

    /// <summary>
    /// The key uses the enum name, such as "Wf_Weekday_Monday", whatever the current culture.
    /// </summary>
    public static string WeekdayName(DayOfWeek day) => Loc.Instance["Wf_Weekday_" + day.ToString()];

    public static string FormatTemperature(WeatherUnitValue? value)
    {
        if (value?.Value is null) return string.Empty;
        // Any unit other than "C", ignoring case, including a null unit, is shown as Fahrenheit.
        var unit = string.Equals(value.Unit, "C", StringComparison.OrdinalIgnoreCase) ? "\u00B0C" : "\u00B0F";
        // The "0.#" format drops a zero fraction, so 21.0 shows as "21" and 21.46 as "21.5".
        return value.Value.Value.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture) + unit;
    }

    /// <summary>
    /// Formats a distance which is always in km internally, shown in the unit
    /// system the user has chosen
    /// </summary>
    public static string FormatDistance(double km, bool metric)
    {
        if (metric) return Einheiten.Zahl(km, 1) + " km";
        // Multiplies by miles per kilometre, so 10 km becomes about 6.21 before rounding to one
        // decimal.
        return Einheiten.Zahl(km * 0.621371192237334, 1) + " mi";
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal mark so the comma separator stays unambiguous,
    /// e.g. 48.137154 gives "48.1372".
    /// </summary>
    public static string FormatLocation(GeoLocation loc)
        => loc.Latitude.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)
            + ", " + loc.Longitude.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
}
