/*
 * Runs a weather forecast window for the current route. It fetches forecasts for points along the
 * route, holds one RoutePointForeast per point, and keeps every point on the same selected day.
 * Route selection and route calculation messages trigger refreshes or clears while the window is
 * visible, and progress messages drive the progress bar values. UpdateForecastAsync is the fetch
 * path: it opens the window, reads the route's regions, queries the weather helper and replaces
 * the collection through Update. The day count and the automatic update flag live in application
 * settings, and the window position is persisted when the window closes or the application shuts
 * down.
 */
using FontAwesome.WPF;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DorsaTia.Contracts;
using DorsaTia.Controls;
using DorsaTia.Extensions;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class WeatherForecastViewModel : ViewModelBase, IWindowPersistance
    {
        public Action CloseAction { get; set; }

        /// <summary>
        /// Shared by all instances and by RoutePointForeast.IconPath; the list is built on the
        /// first read of Icons.
        /// </summary>
        private static List<WeatherIcon> icons;

        public static List<WeatherIcon> Icons
        {
            get
            {
                // Each entry pairs a weather icon code with an image file name, looked up by code
                // in RoutePointForeast.IconPath.
                if (icons == null)
                {
                    // https://developer.accuweather.com/weather-icons
                    icons = new List<WeatherIcon>
                    {
                        new WeatherIcon(  1, true,  false, "sunny-i.png"),
                        new WeatherIcon(  2, true,  false, "mostly-sunny.png"),
                        new WeatherIcon(  3, true,  false, "partly-sunny.png"),
                        new WeatherIcon(  4, true,  false, "intermittent-clouds.png"),
                        new WeatherIcon(  5, true,  false, "hazy-sunshine.png"),
                        new WeatherIcon(  6, true,  false, "mostly-cloudy.png"),
                        new WeatherIcon(  7, true,  true,  "cloudy-I.png"),
                        new WeatherIcon(  8, true,  true,  "dreary-overcast.png"),
                        new WeatherIcon( 11, true,  true,  "fog-i.png"),
                        new WeatherIcon( 12, true,  true,  "showers-i.png"),
                        new WeatherIcon( 13, true,  false, "mostly-cloudy-showers.png"),
                        new WeatherIcon( 14, true,  false, "partly-sunny-showers.png"),
                        new WeatherIcon( 15, true,  true,  "tstorms-i.png"),
                        new WeatherIcon( 16, true,  false, "mostly-cloudy-tstorms.png"),
                        new WeatherIcon( 17, true,  false, "partly-sunny-tstorms.png"),
                        new WeatherIcon( 18, true,  true,  "rain-i.png"),
                        new WeatherIcon( 19, true,  true,  "flurries-i.png"),
                        new WeatherIcon( 20, true,  false, "mostly-cloudy-flurries.png"),
                        new WeatherIcon( 21, true,  false, "partly-sunny-flurries.png"),
                        new WeatherIcon( 22, true,  true,  "snow-i.png"),
                        new WeatherIcon( 23, true,  false, "mostly-cloudy-snow.png"),
                        new WeatherIcon( 24, true,  true,  "ice-i.png"),
                        new WeatherIcon( 25, true,  true,  "sleet-i.png"),
                        new WeatherIcon( 26, true,  true,  "freezing-rain.png"),
                        new WeatherIcon( 29, true,  true,  "rain-snow.png"),
                        new WeatherIcon( 30, true,  true,  "hot-i.png"),
                        new WeatherIcon( 31, true,  true,  "cold-i.png"),
                        new WeatherIcon( 32, true,  true,  "windy-i.png"),
                        new WeatherIcon( 33, false, false, "clear-night.png"),
                        new WeatherIcon( 34, false, false, "mostly-clear-night.png"),
                        new WeatherIcon( 35, false, false, "partly-cloudy-night.png"),
                        new WeatherIcon( 36, false, false, "intermittent-clouds.png"),
                        new WeatherIcon( 37, false, false, "hazy-moonlight.png"),
                        new WeatherIcon( 38, false, false, "mostly-cloudy-night.png"),
                        new WeatherIcon( 39, false, false, "partly-cloudy-showers-night.png"),
                        new WeatherIcon( 40, false, false, "mostly-cloudy-showers-night.png"),
                        new WeatherIcon( 41, false, false, "partly-cloudy-tstorms-night.png"),
                        new WeatherIcon( 42, false, false, "mostly-cloudy-tstorms-night.png"),
                        new WeatherIcon( 43, false, false, "mostly-cloudy-flurries-night.png"),
                        new WeatherIcon( 44, false, false, "mostly-cloudy-snow-night.png"),
                    };
                }
                return icons;
            }
        }

        #region Properties

        /// <summary>
        /// Uses the window title as the persistence name, which is null when no view is attached.
        /// </summary>
        string IWindowPersistance.PersistanceName => View?.Title;

        private MainViewModel MainViewModel { get; }

        int progressMaximum;
        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set { SetProperty(ref progressMaximum, value); }
        }

        int progressValue;
        public int ProgressValue
        {
            get { return progressValue; }
            set { SetProperty(ref progressValue, value); }
        }

        /// <summary>
        /// Setting it shows or closes the view through OnPropertyChanged, and the route message
        /// handlers check it before doing any work.
        /// </summary>
        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        ObservableCollection<RoutePointForeast> routePointForecasts;
        public ObservableCollection<RoutePointForeast> RoutePointForecasts
        {
            get
            {
                if (routePointForecasts == null)
                {
                    routePointForecasts = new ObservableCollection<RoutePointForeast>();
                    // The handler is attached once, when the collection is first created, so each
                    // later change to the collection resets the selected day.
                    routePointForecasts.CollectionChanged += RoutePointForecasts_CollectionChanged;
                }
                return routePointForecasts;
            }
        }

        private void RoutePointForecasts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An index chosen for an earlier set of forecasts could exceed the new list, so any
            // change returns to the first day.
            SelectedDayIndex = 0;
        }

        private int selectedDayIndex;
        public int SelectedDayIndex
        {
            get { return selectedDayIndex; }
            set { SetProperty(ref selectedDayIndex, value); }
        }

        private Dictionary<int, string> numberOfDaysList;
        /// <summary>
        /// Keys are the day counts offered for selection and values are their localized labels; for
        /// example, 5 maps to "5 " plus the plural day text.
        /// </summary>
        public Dictionary<int, string> NumberOfDaysList
        {
            get
            {
                if (numberOfDaysList == null)
                {
                    numberOfDaysList = new Dictionary<int, string>
                    {
                        { 1, "1 " + Resources.Text_Day },
                        { 5, "5 " + Resources.Text_Days },
                        { 10, "10 " + Resources.Text_Days },
                    };
                }
                return numberOfDaysList;
            }
        }

        public int NumberOfDays
        {
            get
            {
                // Initialize to a safe value
                if (Settings.Default.WeatherForecastNumberOfDays < 1 || Settings.Default.WeatherForecastNumberOfDays > 10)
                {
                    // A stored value outside 1 to 10, for example 0 or 15, is replaced by 3 and
                    // written back to the settings before it is returned.
                    Settings.Default.WeatherForecastNumberOfDays = 3;
                }

                return Settings.Default.WeatherForecastNumberOfDays;
            }
            set
            {
                // The setting is written and notified only on an actual change;
                // UpdateForecastAsync reads this value when it requests forecasts.
                if (Settings.Default.WeatherForecastNumberOfDays != value)
                {
                    Settings.Default.WeatherForecastNumberOfDays = value;
                    OnPropertyChanged(nameof(NumberOfDays));
                }
            }
        }

        public bool IsUpdateAutomaticallyEnabled
        {
            // OnSelectedRouteChanged reads this flag to decide whether a route switch fetches new
            // forecasts right away.
            get { return Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled; }
            set
            {
                if (Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled != value)
                {
                    Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled = value;
                    OnPropertyChanged(nameof(IsUpdateAutomaticallyEnabled));
                }
            }
        }

        /// <summary>
        /// The highest selectable day index, taken from the first point's response: five forecasts
        /// give 4. With no points, the null count makes the subtraction null and the result 0.
        /// </summary>
        public int SliderMaximum => RoutePointForecasts.FirstOrDefault()?.ServiceResponse?.Forecasts?.Count() - 1 ?? 0;

        /// <summary>
        /// Read from the first point only; 0 when there are no points or no forecast list.
        /// </summary>
        public int NumberOfForecastDays => RoutePointForecasts.FirstOrDefault()?.ServiceResponse?.Forecasts?.Count() ?? 0;

        /// <summary>
        /// Date text of the first point's selected day; RefreshSelectedDay gives every point that
        /// same index.
        /// </summary>
        public string SelectedDayDisplayText => RoutePointForecasts.FirstOrDefault()?.DateDisplayText ?? string.Empty;

        #endregion

        public WeatherForecastViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // Register local messages
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
            // Route selection, route calculation status and progress messages feed the handlers
            // below, with this instance as recipient.
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<ProgressMessage>(this, OnProgress);
            Messenger.Default.Register<CalculateRouteProgressMessage>(this, OnCalculateRouteProgress);
        }

        /// <summary>
        /// Does nothing while the window is hidden. A successful calculation fetches forecasts
        /// again, and every other status clears them. Because the handler is async void, the catch
        /// logs any failure of the awaited fetch instead of letting it escape.
        /// </summary>
        private async void OnCalculateRouteProgress(CalculateRouteProgressMessage message)
        {
            try
            {
                if (IsVisible == false)
                    return;

                switch (message.Status)
                {
                    case Messages.CalculateRouteStatus.Success:
                        await UpdateForecastAsync();
                        break;

                    case Messages.CalculateRouteStatus.Undefined:
                    case Messages.CalculateRouteStatus.Active:
                    case Messages.CalculateRouteStatus.WithErrors:
                    case Messages.CalculateRouteStatus.Failed:
                        ClearForcast();
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.OnCalculateRouteProgress failed: {ex}", "Error");
            }
        }

        private void OnProgress(ProgressMessage message)
        {
            try
            {
                // A completed message forces a full bar of 100 out of 100, whatever its own
                // Maximum and Value hold.
                if (message.IsCompleted)
                {
                    ProgressMaximum = 100;
                    ProgressValue = 100;
                }
                else
                {
                    ProgressMaximum = message.Maximum;
                    ProgressValue = message.Value;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.OnProgress failed: {ex}", "Error");
            }
        }

        private async void OnRoutePointMoved(RoutePointMovedMessage message)
        {
            try
            {
                if (RoutePointForecasts.FirstOrDefault(p => p.RoutePointViewModel == message.RoutePoint) != null)
                {
                    await UpdateForecastAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.OnRoutePointMoved failed: {ex}", "Error");
            }
        }

        private void OnRoutePointDeleted(RoutePointDeletedMessage message)
        {
            try
            {
                var item = RoutePointForecasts.FirstOrDefault(p => p.RoutePointViewModel.Location.IsMatch(message.Location));
                if (item != null)
                    RoutePointForecasts.Remove(item);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.OnRoutePointDeleted failed: {ex}", "Error");
            }
        }

        private async void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            try
            {
                // Ignored while hidden. Otherwise the previous route's forecasts are dropped and
                // progress is reset, and new forecasts are fetched only when automatic updates are
                // on.
                if (IsVisible)
                {
                    RoutePointForecasts.Clear();
                    ProgressValue = 0;

                    if (IsUpdateAutomaticallyEnabled)
                    {
                        await UpdateForecastAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.OnSelectedRouteChanged failed: {ex}", "Error");
            }
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            PersistWindowPosition();
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // RefreshSelectedDay must run first, because SelectedDayDisplayText reads the first
            // point's date, which follows that point's own index.
            if (propertyName == nameof(SelectedDayIndex))
            {
                RefreshSelectedDay(SelectedDayIndex);
                OnPropertyChanged(nameof(SelectedDayDisplayText));
            }

            if (propertyName == nameof(IsVisible))
            {
                // Checking View.IsVisible skips showing or closing when the view is already in the
                // requested state, so the position is not restored or persisted twice.
                if (IsVisible && View.IsVisible == false)
                {
                    RestoreWindowPosition();
                    View.Show();
                }
                else if (IsVisible == false && View.IsVisible)
                {
                    PersistWindowPosition();
                    View.Close();
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Pushes the shared index into each point so all of them show the same day; each point
        /// then raises its own dependent notifications.
        /// </summary>
        private void RefreshSelectedDay(int selectedDayIndex)
        {
            if (RoutePointForecasts.IsNullOrEmpty() == false)
            {
                foreach (var forecast in RoutePointForecasts)
                {
                    forecast.SelectedDayIndex = selectedDayIndex;
                }
            }
        }

        /// <summary>
        /// Replaces the whole set; the clear resets SelectedDayIndex to 0 through the collection
        /// handler.
        /// </summary>
        public void Update(List<RoutePointForeast> forecasts)
        {
            // Clear data in case no route or some error occured
            RoutePointForecasts.Clear();

            RoutePointForecasts.AddRange(forecasts);
            // Raising SelectedDayIndex explicitly runs RefreshSelectedDay for the new items even
            // when the index was already 0. The slider range and day text are then updated.
            RefreshView();
        }

        private void RefreshView()
        {
            OnPropertyChanged(nameof(SelectedDayIndex));
            OnPropertyChanged(nameof(SliderMaximum));
            OnPropertyChanged(nameof(NumberOfForecastDays));
            OnPropertyChanged(nameof(SelectedDayDisplayText));
        }

        public async Task UpdateForecastAsync()
        {
            try
            {
                // Open window to provide feedback
                IsVisible = true;

                // Invoke returns the Task of the async lambda, and awaiting it lets exceptions
                // raised inside the lambda reach the catch below.
                await View.Dispatcher.Invoke(async () =>
                {
                    // Nothing changes when the route is missing or invalid; the regions are read
                    // before the helper is asked for forecasts covering NumberOfDays days.
                    if (MainViewModel.CurrentRoute?.IsValid == true)
                    {
                        await MainViewModel.CurrentRoute.ReadRegionsAsync();

                        var forecasts = await AzureMapsWeatherHelper.GetWeatherAlongRoute(MainViewModel, MainViewModel.CurrentRoute, NumberOfDays);
                        // A null or empty result leaves the forecasts already shown in place.
                        if ((forecasts != null) && forecasts.IsNullOrEmpty() == false)
                        {
                            Update(forecasts);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WeatherForecastViewModel.UpdateForecast failed: {ex}", "Error");
            }
        }

        #region ICommand's

        ICommand clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                // Created on first access and reused afterwards; it can always execute.
                return clearCommand ?? (clearCommand =
                    new CommandHandler(() => ExecuteClearCommand(), () => { return true; }));
            }
        }

        private void ExecuteClearCommand()
        {
            ClearForcast();
        }

        private void ClearForcast()
        {
            // Clears progress and points; the collection handler resets the selected day, and the
            // day text is raised again because it reads the first point.
            ProgressValue = 0;
            RoutePointForecasts.Clear();
            OnPropertyChanged(nameof(SelectedDayDisplayText));
        }

        ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                // A manual refresh runs the same fetch as automatic updates, whatever
                // IsUpdateAutomaticallyEnabled holds.
                return refreshCommand ?? (refreshCommand =
                    new CommandHandler(() => ExecuteRefreshCommand(), () => { return true; }));
            }
        }

        private async void ExecuteRefreshCommand()
        {
            await UpdateForecastAsync();
        }

        ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand =
                    new CommandHandler(() => ExecuteCloseCommand(), () => { return true; }));
            }
        }

        private void ExecuteCloseCommand()
        {
            // Setting IsVisible to false persists the window position and closes the view before
            // CloseAction runs.
            IsVisible = false;
            CloseAction.Invoke();
        }

        #endregion
    }
}
