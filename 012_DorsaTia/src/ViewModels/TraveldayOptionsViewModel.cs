/*
 * Backs the modal dialog that splits a route into travel days. It shows the route's summary and a
 * preview of the split. Settings.Default persists the user's choices: travel-time option, average
 * speed and custom splitting values. Every relevant property change is funnelled through the
 * OnPropertyChanged override into UpdatePreview. UpdatePreview writes the static StartDate. It
 * then either fills SplittedRoutes from the custom distances via TravelDayHelper, or computes the
 * day count and the end of the last day. The caller must set StartSplittingAction, which
 * StartSplittingCommand runs, and it may open the dialog through ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Core.Gpx;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	public class TraveldayOptionsViewModel : ViewModelBase, IPopupCommandProvider
	{
		#region Fields

		/// <summary>
		/// Nullable start of the first travel day; when it is null, UpdatePreview clears both
		/// preview texts and computes nothing.
		/// </summary>
		private DateTime? currentStartTime;
		private string routeDisplayText;
		private string routeDisplayTextTime;
		private string previewDisplayText;
		private string previewDisplayTextUnits;
		private ObservableCollection<SplittedRoutePreview> splittedRoutes;
        private bool isCustomSplittingValid;

        private TravelDayOption travelTimeOption;
		/// <summary>
		/// Values of zero or less mean the speed has not been read from the settings yet, so the
		/// AverageDrivingSpeed getter loads it lazily.
		/// </summary>
		private int averageDrivingSpeed;

		private ICommand startSplittingCommand;
		private ICommand openOnlineHelpCommand;

		#endregion

		#region Properties

		/// <summary>
		/// Static, so it holds the start time of the most recent UpdatePreview call from whichever
		/// instance ran it last, and it is readable without an instance.
		/// </summary>
		public static DateTime? StartDate { get; private set; }

        /// <summary>
        /// Blocks until the dialog closes, with the main window as owner and the given view model
        /// as DataContext, then returns the dialog result.
        /// </summary>
        public static bool? ShowDialog(TraveldayOptionsViewModel viewModel)
        {
	        return new TraveldayOptionsView { Owner = MainViewModel.GetMainWindow(), DataContext = viewModel }.ShowDialog();
        }

        /// <summary>
        /// Must be set before the start command runs, because ExecuteStartSplittingCommand invokes
        /// it without a null check.
        /// </summary>
        public Action StartSplittingAction { get; set; }

        public RouteViewModel Route { get; set; }

        public string StartDisplayText
        {
	        get
	        {
				if (Route.Start == null)
					return "--.--.---- --:--";

				return Route.Start.Value.ToString("dd.MM.yyyy HH:mm");
			}
        }

		public string EndDisplayText
        {
	        get
	        {
				return TimeCalculationsHelper.GetDisplayTextFromDateTime(Route.End, "--.--.---- --:--", false);
			}
        }

		public string DurationDisplayText
        {
	        get
	        {
				return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(Route.Duration, "--:--", false);
			}
        }

		public string DurationWithTrafficDisplayText
        {
	        get
	        {
				return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(Route.DurationWithTraffic, "--:--", false);
			}
        }
		#endregion

		#region Constructors

		/// <summary>
		/// Route is assigned first because every display-text property read below dereferences it.
		/// </summary>
		public TraveldayOptionsViewModel(RouteViewModel route)
		{
			Route = route;

            if (MainViewModel.IsMilesEnabled)
            {
				// The distance is converted to miles and then truncated by the int cast, so 123.9
				// shows as 123.
				RouteDisplayText = string.Format("{0} - {1} {2} - {3} {4}",
					Route.Name,
					(int)route.Distance.KilometresToMiles(),
					Resources.Text_Miles,
					route.CalculatedPoints.Count(),
					Resources.Text_Points);
			}
            else
            {
	            RouteDisplayText = string.Format("{0} - {1} {2} - {3} {4}",
		            Route.Name,
		            (int)Route.Distance,
		            Resources.Text_Kilometres,
		            route.CalculatedPoints.Count(),
		            Resources.Text_Points);
			}

			RouteDisplayTextTime = StartDisplayText + " - " + EndDisplayText + " - " + DurationWithTrafficDisplayText;

			if (route.RoutePoints.Count(p => p.CurrentCalculatedRoute == null) > 1)
			{
				// We need to re-calculate the current route
				// because the user has already changed the destinations (without waypoins)
				RoutingManager.Current.CalculateRouteQueued(route, true);
			}

			if (route.Start != null)
            {
				// The date's midnight plus 33 hours is 09:00 on the following day, so a route
				// starting 14.05 at 16:30 gets a default start of 15.05 at 09:00.
				CurrentStartTime = route.Start.Value.Date.AddHours(33);
			}
			else
            {
				CurrentStartTime = DateTime.Today.AddHours(33);
			}

			// Called explicitly so the preview exists right after construction, whether or not
			// setting CurrentStartTime already triggered one.
			UpdatePreview();
        }
		#endregion

        #region Methods

        /// <summary>
        /// Once a view is attached, the persisted custom values are re-validated so
        /// IsCustomSplittingValid matches them before the user edits anything; a null view is
        /// ignored.
        /// </summary>
        public override void OnViewChanged(Window view)
		{
			if (view != null)
            {
				if (IsCustomSplittingEnabled)
				{
					ValidateCustomSplittingValues(CustomSplittingValues);
				}
			}
		}

        /// <summary>
        /// Four of the watched properties recompute the preview directly, while
        /// CustomSplittingValues goes through validation, which itself ends in UpdatePreview; the
        /// base notification is raised only after that work is done.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(TravelTimeOption))
            {
                UpdatePreview();
			}

            if (propertyName == nameof(AverageDrivingSpeed))
            {
                UpdatePreview();
			}

            if (propertyName == nameof(CurrentStartTime))
            {
                UpdatePreview();
			}

            if (propertyName == nameof(IsCustomSplittingEnabled))
            {
                UpdatePreview();
			}

			if (propertyName == nameof(CustomSplittingValues))
            {
				ValidateCustomSplittingValues(CustomSplittingValues);
			}

			base.OnPropertyChanged(propertyName);
        }

		/// <summary>
		/// In effect a split is valid only when the parsed distances sum to more than zero and at
		/// most the route distance. For example, "100, 200" on a 450 km route gives a total of 300
		/// and is valid, while "300;200" gives 500 and is invalid.
		/// </summary>
		private void ValidateCustomSplittingValues(string customSplittingValues)
        {
			var numberOfSplittings = GetNumberOfCustomSplittingValues(customSplittingValues);
			var customSplittingTotalDistance = GetCustomSplittingTotalDistance(customSplittingValues);

			if (customSplittingTotalDistance <= 0 || customSplittingTotalDistance > Route.Distance)
			{
				IsCustomSplittingValid = false;
			}
			else if (numberOfSplittings == 1)
			{
				// Allow one splitting of at most the whole route distance
				IsCustomSplittingValid = customSplittingTotalDistance <= Route.Distance;
			}
			else if (numberOfSplittings > 1)
			{
				// Allow multiple splittings of at most the whole route distance
				IsCustomSplittingValid = customSplittingTotalDistance <= Route.Distance;
			}

			UpdatePreview();
		}

        /// <summary>
        /// Splits on commas, semicolons, spaces, pipes and colons, and drops tokens that are not
        /// integers or are not positive. For example, "120; 80 x -5" yields 120 and 80, summing to
        /// 200. An integer overflow in Sum throws, is caught and logged, and the method returns 0.
        /// </summary>
        private double GetCustomSplittingTotalDistance(string customSplittingValues)
        {
	        if (string.IsNullOrEmpty(customSplittingValues))
		        return 0;

	        try
	        {
		        var customSplittingValuesList = CustomSplittingValues
			        .Split(new[] { ',', ';', ' ', '|', ':' }, StringSplitOptions.RemoveEmptyEntries)
			        .Select(s => int.TryParse(s, out var v) ? v : -1)
			        .Where(v => v > 0)
			        .ToList();

				if (customSplittingValuesList.Any())
					return customSplittingValuesList.Sum();
	        }
	        catch (Exception exception)
	        {
		        Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(GetCustomSplittingTotalDistance)} failed: {exception}", "Error");
	        }

	        return 0;
		}

        /// <summary>
        /// Uses the same tokenising and filtering as the total, so "120; 80 x -5" counts 2; an
        /// empty input, or one with no positive integers, counts 0.
        /// </summary>
        private int GetNumberOfCustomSplittingValues(string customSplittingValues)
        {
	        if (string.IsNullOrEmpty(customSplittingValues))
		        return 0;

	        try
	        {
		        return CustomSplittingValues
			        .Split(new[] { ',', ';', ' ', '|', ':' }, StringSplitOptions.RemoveEmptyEntries)
			        .Select(s => int.TryParse(s, out var v) ? v : -1)
			        .Where(v => v > 0)
			        .ToList()
			        .Count;
	        }
	        catch (Exception exception)
	        {
		        Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(GetNumberOfCustomSplittingValues)} failed: {exception}", "Error");
	        }

	        return 0;
		}

        private void UpdatePreview()
        {
			// The static StartDate is refreshed first so it tracks CurrentStartTime even when the
			// preview is then cleared.
			StartDate = CurrentStartTime;

	        if (StartDate == null)
	        {
		         PreviewDisplayText = string.Empty;
		         PreviewDisplayTextUnits = string.Empty;

		         return;
	        }

	        if (IsCustomSplittingEnabled)
	        {
		        // Custom splitting
		        TravelDayHelper.CalculateSplittedRoutes(Route, CurrentStartTime, CustomSplittingValues, SplittedRoutes);
	        }
	        else
	        {
		        // Use the user selected velocity and splitting option
		        var numberOfTravelDays = TravelDayHelper.CalculateNumberOfTravelDays(Route, TravelTimeOption, AverageDrivingSpeed);
		        var dailyHours = TravelTimeOption.GetDailyHours(AverageDrivingSpeed);
		        var dailyHoursDisplayText = TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(dailyHours.Value));
		        var dailyDistanceDisplayText = TravelTimeOption.GetDailyDistanceDisplayText(AverageDrivingSpeed);
		        // The last day starts numberOfTravelDays - 1 days after the start and ends after
		        // the daily hours. For example, a start of 15.05 09:00 with 3 days of 8 hours ends
		        // on 17.05 at 17:00.
		        var lastDayEnd = StartDate.Value.AddDays(numberOfTravelDays - 1).AddHours(dailyHours.Value);

		        PreviewDisplayText = string.Format("{0} {1} - {2} - {3}", numberOfTravelDays, Resources.Text_Days, StartDate.Value, lastDayEnd);
		        PreviewDisplayTextUnits = dailyDistanceDisplayText + " - " + dailyHoursDisplayText;
	        }
        }

        #endregion

        #region Properties

        public DateTime? CurrentStartTime
        {
	        get => currentStartTime;
	        set => SetProperty(ref currentStartTime, value);
        }

        public string RouteDisplayText
		{
			get => routeDisplayText;
			set => SetProperty(ref routeDisplayText, value);
		}

		public string RouteDisplayTextTime
		{
			get => routeDisplayTextTime;
			set => SetProperty(ref routeDisplayTextTime, value);
		}

		public string PreviewDisplayText
		{
			get => previewDisplayText;
			set => SetProperty(ref previewDisplayText, value);
		}

		public string PreviewDisplayTextUnits
		{
			get => previewDisplayTextUnits;
			set => SetProperty(ref previewDisplayTextUnits, value);
		}

        /// <summary>
        /// Stored directly in Settings.Default without calling Save. The equality check stops
        /// redundant notifications and preview rebuilds.
        /// </summary>
        public bool IsCustomSplittingEnabled
        {
	        get => Settings.Default.IsCustomSplittingEnabled;
	        set
	        {
		        if (Settings.Default.IsCustomSplittingEnabled == value) return;

		        Settings.Default.IsCustomSplittingEnabled = value;
		        
		        OnPropertyChanged();
	        }
        }

        /// <summary>
        /// Same storage as IsCustomSplittingEnabled; each real change triggers validation through
        /// OnPropertyChanged.
        /// </summary>
        public string CustomSplittingValues
        {
	        get => Settings.Default.CustomSplittingValues;
	        set
	        {
		        if (Settings.Default.CustomSplittingValues == value) return;

		        Settings.Default.CustomSplittingValues = value;
		        
		        OnPropertyChanged();
	        }
        }

        /// <summary>
        /// Created once and then reused, so the view's binding and TravelDayHelper always work on
        /// the same collection instance.
        /// </summary>
        public ObservableCollection<SplittedRoutePreview> SplittedRoutes => splittedRoutes ?? (splittedRoutes = new ObservableCollection<SplittedRoutePreview>());

        public bool IsCustomSplittingValid
        {
	        get => isCustomSplittingValid;
			set => SetProperty(ref isCustomSplittingValid, value);
		}

		public List<TravelDayOption> TravelTimeOptions => TravelDayOption.Values;

		/// <summary>
		/// The getter resolves the stored index against TravelDayOption.Values. If the index is out
		/// of range, the exception is caught and the first option is returned, or null when the
		/// list is empty.
		/// </summary>
		public TravelDayOption TravelTimeOption
		{
			get
			{
				try
				{
					return TravelDayOption.Values[Settings.Default.TravelTimeOptionIndex];
				}
				catch (Exception exception)
				{
					Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(TravelTimeOption)}.Get failed: {exception}", "Error");
				}

				return TravelTimeOptions.FirstOrDefault();
			}
			set
			{
				try
				{
					travelTimeOption = value;

					// IndexOf gives -1 for a value that is not in Values, so the getter then falls
					// back to the first option; Save persists the index immediately.
					Settings.Default.TravelTimeOptionIndex = TravelDayOption.Values.IndexOf(travelTimeOption);
					Settings.Default.Save();

					OnPropertyChanged();
				}
				catch (Exception exception)
				{
					Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(TravelTimeOption)}.Set failed: {exception}", "Error");
				}
			}
		}

        /// <summary>
        /// Chosen on every read from the current unit setting, so the list follows a switch between
        /// miles and kilometres.
        /// </summary>
        public ObservableDictionary<int, string> AverageSpeedList
        {
	        get
	        {
		        if (MainViewModel.IsMilesEnabled)
			        return AverageSpeed.ItemsMiles;
               
		        return AverageSpeed.ItemsKilometres;
			}
        }

		public int AverageDrivingSpeed
		{
			get
			{
				try
				{
					if (averageDrivingSpeed <= 0)
					{
						// A missing or non-positive stored speed is replaced by 50 and saved, so
						// later reads and the preview always get a positive speed.
						if (Settings.Default.AverageDrivingSpeed <= 0)
						{
							Settings.Default.AverageDrivingSpeed = 50;
							Settings.Default.Save();
						}

						averageDrivingSpeed = (int)Settings.Default.AverageDrivingSpeed;
					}

					return averageDrivingSpeed;
				}
				catch (Exception exception)
				{
					Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(AverageDrivingSpeed)}.Get failed: {exception}", "Error");
				}

				return 50;
			}
			set
			{
				try
				{
					// The new speed is cached in the field and also written to the settings and
					// saved, so other instances that load the setting see it.
					SetProperty(ref averageDrivingSpeed, value);

					Settings.Default.AverageDrivingSpeed = averageDrivingSpeed;
					Settings.Default.Save();

					OnPropertyChanged();
				}
				catch (Exception exception)
				{
					Trace.WriteLine($"{nameof(TraveldayOptionsViewModel)}.{nameof(AverageDrivingSpeed)}.Set failed: {exception}", "Error");
				}
			}
		}

        /// <summary>
        /// Cached after first use. It can execute only when the route has more than one point and
        /// exactly one point lacks a calculated route; the constructor queues a recalculation when
        /// more than one point lacks one.
        /// </summary>
        public ICommand StartSplittingCommand => startSplittingCommand ?? (startSplittingCommand = new CommandHandler(() => ExecuteStartSplittingCommand(), () =>
			{
				return Route.RoutePoints.Count > 1 && Route.RoutePoints.Count(p => p.CurrentCalculatedRoute == null) == 1;
			}));

        private void ExecuteStartSplittingCommand()
        {
	        StartSplittingAction.Invoke();
        }

		/// <summary>
		/// Always executable; it only opens the help topic for travel-day splitting.
		/// </summary>
		public ICommand OpenOnlineHelpCommand => openOnlineHelpCommand ?? (openOnlineHelpCommand = new CommandHandler(() => ExecuteOpenOnlineHelpCommand(), () =>
        {
	        return true;
        }));

        private void ExecuteOpenOnlineHelpCommand()
        {
	        // Show link in default web browser
	        HelpManager.DisplayHelpTopic(@"https://www.help-site.example/travelday-splitting");
        }

		#endregion
	}
}
