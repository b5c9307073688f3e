/*
 * Wraps the weather service response for one route or track point and exposes the selected day's
 * forecast as display text, an icon and temperatures. Every per-day property reads through
 * Forecast, which indexes the response's forecast list with SelectedDayIndex. The
 * OnPropertyChanged override re-raises notifications for all dependent properties when that index
 * changes. Missing values mostly yield an empty string, null or zero.
 */
using System.Linq;
using System.Collections.Generic;

namespace DorsaTia.ViewModels
{
    using System;
    using System.Runtime.CompilerServices;
    using DorsaTia.AzureMaps.Api.WeatherForecastRespose;
    using DorsaTia.Properties;

    public class RoutePointForeast : ViewModelBase
    {
        public EditGpxTrackPointViewModel TrackPointViewModel { get; }
        public EditGpxRoutePointViewModel RoutePointViewModel { get; }

        public ServiceResponse ServiceResponse { get; set; }

        /// <summary>
        /// Backing field of SelectedDayIndex; writing it directly bypasses SetProperty, so no
        /// notifications are raised.
        /// </summary>
        public int selectedDayIndex = 0;

        /// <summary>
        /// Maps each DayOfWeek to its localized weekday name; DateDisplayText appends the matching
        /// name to the date.
        /// </summary>
        public Dictionary<DayOfWeek, string> DaysOfWeek = new Dictionary<DayOfWeek, string>
        {
            { DayOfWeek.Monday, Resources.Weekday_Monday },
            { DayOfWeek.Tuesday, Resources.Weekday_Tuesday },
            { DayOfWeek.Wednesday, Resources.Weekday_Wednesday },
            { DayOfWeek.Thursday, Resources.Weekday_Thursday },
            { DayOfWeek.Friday, Resources.Weekday_Friday },
            { DayOfWeek.Saturday, Resources.Weekday_Saturday },
            { DayOfWeek.Sunday, Resources.Weekday_Sunday },
        };

        /// <summary>
        /// Each constructor sets only one of TrackPointViewModel or RoutePointViewModel, and the
        /// other stays null.
        /// </summary>
        public RoutePointForeast(EditGpxTrackPointViewModel trackPointViewModel, ServiceResponse serviceResponse)
        {
            TrackPointViewModel = trackPointViewModel;
            ServiceResponse = serviceResponse;
        }

        public RoutePointForeast(EditGpxRoutePointViewModel routePointViewModel, ServiceResponse serviceResponse)
        {
            RoutePointViewModel = routePointViewModel;
            ServiceResponse = serviceResponse;
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // All per-day properties derive from Forecast, so a new index makes them stale; each
            // nested call re-enters this method with another name and only reaches the base.
            if (propertyName == nameof(SelectedDayIndex))
            {
                OnPropertyChanged(nameof(NumberOfDays));
                OnPropertyChanged(nameof(DateDisplayText));
                OnPropertyChanged(nameof(Summary));
                OnPropertyChanged(nameof(TemperatureMin));
                OnPropertyChanged(nameof(TemperatureMax));
                OnPropertyChanged(nameof(SummaryDisplayText));
                OnPropertyChanged(nameof(IconPath));
            }

            base.OnPropertyChanged(propertyName);
        }

        public int SelectedDayIndex
        {
            get { return selectedDayIndex; }
            set { SetProperty(ref selectedDayIndex, value); }
        }

        public int NumberOfDays => ServiceResponse?.Forecasts?.Count ?? 0;

        /// <summary>
        /// Null when the selected day has no icon code; otherwise the code is matched against the
        /// static icon table and that entry's path becomes a Uri.
        /// </summary>
        public Uri IconPath => (Forecast?.Day?.IconCode == null) ? null : new Uri(WeatherForecastViewModel.Icons.FirstOrDefault(p => p.IconCode == Forecast.Day.IconCode)?.PathName);

        public string DateDisplayText
        {
            get
            {
                if (Forecast == null)
                    return string.Empty;

                DateTime? date = Forecast?.Date;
                if (date.HasValue == false)
                    return string.Empty;

                // A forecast dated on a Monday yields the culture's short date, then " - ", then
                // the localized Monday name.
                return date.Value.ToShortDateString() + " - " + DaysOfWeek.FirstOrDefault(d => d.Key == date.Value.DayOfWeek).Value;
            }
        }

        public string TemperatureMin
        {
            get
            {
                if (Forecast?.Temperature?.Minimum?.Value != null)
                {
                    // A unit of "C" gives for example "12°C"; any other unit gets a bare "F"
                    // suffix, as in "54F".
                    string postfix = Forecast.Temperature.Minimum.Unit == "C" ? "°C" : "F"; // Hardcoded while uncertain how to format
                    return string.Format("{0}{1}", Forecast.Temperature.Minimum.Value, postfix);
                }
                return string.Empty;
            }
        }

        public string TemperatureMax
        {
            get
            {
                if (Forecast?.Temperature?.Maximum?.Value != null)
                {
                    string postfix = Forecast.Temperature.Maximum.Unit == "C" ? "°C" : "F"; // Hardcoded while uncertain how to format
                    return string.Format("{0}{1}", Forecast.Temperature.Maximum.Value, postfix);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Comes from the response-level summary, so it stays the same whatever day is selected.
        /// </summary>
        public string SummaryDisplayText => ServiceResponse?.Summary?.Phrase;

        public Summary Summary => ServiceResponse?.Summary;

        /// <summary>
        /// ElementAtOrDefault returns null for an index beyond the list, for example index 7 with
        /// five forecasts, so the dependent properties fall back to empty values.
        /// </summary>
        public Forecast Forecast => ServiceResponse?.Forecasts?.ElementAtOrDefault(SelectedDayIndex) ?? null;

    }
}
