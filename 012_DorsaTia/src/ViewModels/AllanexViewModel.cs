/*
 * Holds the settings and commands behind the Allanex feature, which adds stops to a route. Its
 * options are read from and written to Settings.Default: some setters save at once, others only
 * change the value in memory. The static helpers turn the level setting and the route's
 * start-to-end distance into a stop count and a search distance, using a per-level lookup table.
 * The create and run commands check the license and the route's distance, mark the model busy,
 * open a progress window and await RoutingHelper.CreateAllanexRoute. Messenger messages registered
 * in the constructor can enable the feature, run it or open the options dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	public class AllanexViewModel : ViewModelBase
	{
		#region Constants

		/// <summary>
		/// Public name constant for the feature; nothing in this class reads it.
		/// </summary>
		public const string Allanex = "ALLANEX";

		#endregion // Constants

		#region Constants

		/// <summary>
		/// The Allanex Minimum distance (in km)
		/// </summary>
		public const double AllanexMinimumDistance = 25.0;

		/// <summary>
		/// The Allanex Maximum distance (in km)
		/// </summary>
		public const double AllanexMaximumDistance = 900.0;

		/// <summary>
		/// Get the allanex level items
		/// </summary>
		private static List<AllanexLevelItem> allanexLevelItems;
		/// <summary>
		/// Built on first access and then cached in a static field, so every instance shares one
		/// list.
		/// </summary>
		public static List<AllanexLevelItem> AllanexLevelItems
		{
			get
			{
				if (allanexLevelItems == null)
				{
					// Rows are grouped by level and sorted by ascending distance within each
					// group; GetNumberOfAllanexStops depends on that order. The 0.0 row with 0
					// stops covers routes shorter than the minimum distance.
					allanexLevelItems = new List<AllanexLevelItem>
					{
						new AllanexLevelItem(1, 0.0, 0),
						new AllanexLevelItem(1, AllanexMinimumDistance, 1),
						new AllanexLevelItem(1, 50.0, 2),
						new AllanexLevelItem(1, 100.0, 2),
						new AllanexLevelItem(1, 250.0, 2),
						new AllanexLevelItem(1, 500.0, 3),

						new AllanexLevelItem(2, 0.0, 0),
						new AllanexLevelItem(2, AllanexMinimumDistance, 1),
						new AllanexLevelItem(2, 50.0, 2),
						new AllanexLevelItem(2, 100.0, 2),
						new AllanexLevelItem(2, 250.0, 3),
						new AllanexLevelItem(2, 500.0, 4),

						new AllanexLevelItem(3, 0.0, 0),
						new AllanexLevelItem(3, AllanexMinimumDistance, 2),
						new AllanexLevelItem(3, 50.0, 3),
						new AllanexLevelItem(3, 100.0, 4),
						new AllanexLevelItem(3, 250.0, 4),
						new AllanexLevelItem(3, 500.0, 5),

						new AllanexLevelItem(4, 0.0, 0),
						new AllanexLevelItem(4, AllanexMinimumDistance, 2),
						new AllanexLevelItem(4, 50.0, 4),
						new AllanexLevelItem(4, 100.0, 4),
						new AllanexLevelItem(4, 250.0, 5),
						new AllanexLevelItem(4, 500.0, 6),

						new AllanexLevelItem(5, 0.0, 0),
						new AllanexLevelItem(5, AllanexMinimumDistance, 3),
						new AllanexLevelItem(5, 50.0, 4),
						new AllanexLevelItem(5, 100.0, 5),
						new AllanexLevelItem(5, 250.0, 8),
						new AllanexLevelItem(5, 500.0, 10),
					};
				}

				return allanexLevelItems;
			}
		}

		/// <summary>
		/// Get the Kakimeter-Level
		/// </summary>
		public static int GetKakimeterLevel()
		{
			// Clamps the stored level into 1..5 and writes the clamped value back to the setting.
			// For example, a stored 0 becomes 1 and a stored 7 becomes 5. Every caller therefore
			// sees a level that matches a group in AllanexLevelItems.
			if (Settings.Default.KakimeterLevel <= 1)
			{
				Settings.Default.KakimeterLevel = 1;
			}

			if (Settings.Default.KakimeterLevel > 5)
			{
				Settings.Default.KakimeterLevel = 5;
			}

			return Settings.Default.KakimeterLevel;
		}

		/// <summary>
		/// Get the number of stopps
		/// </summary>
		public static int GetNumberOfAllanexStops(RouteViewModel routeViewModel)
		{
			try
			{
				// Picks the last table row for the current level whose distance is strictly below
				// the route distance; this relies on the ascending order within each level group.
				// At level 3, a 120 distance matches the 0.0, 25, 50 and 100 rows, so the 100 row
				// gives 4 stops. At level 1, a distance of exactly 25 only passes the 0.0 row, so
				// the result is 0.
				var level = GetKakimeterLevel();
				var distance = routeViewModel.StartPoint.GetDistanceFrom(routeViewModel.EndPoint);
				// If no row qualifies, for example when the distance is 0 or negative, Last
				// throws. The exception is caught below, like a null route or null points would
				// be, and the method falls back to 1.
				var item = AllanexLevelItems.Where(i => i.AllanexLevel == level && distance > i.RouteDistance).Last();
				return item.NumberOfStopps;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"AllanexViewModel.GetNumberOfAllanexStops failed: {ex}", "Error");
			}

			// Reached only after an exception has been logged.
			return 1;
		}

		/// <summary>
		/// Get the POI-Distance
		/// </summary>
		public static double GetPOIDistance(double routeDistance)
		{
			// Grows linearly with the route distance and scales with the clamped level. A 300
			// distance at level 2 gives (10 + 3) * 2 = 26. A 0 distance still gives 10 per level.
			return (10.0 + (routeDistance / 100.0)) * GetKakimeterLevel();
		}

		/// <summary>
		/// Get the current POI-Type
		/// </summary>
		public static int GetPOITypeId()
		{
			// Returns 0 when the saved type name doesn't resolve to a POI type in the manager.
			var poiTypeId = 0;
			var poiType = POITypeManager.Current.GetItem(Settings.Default.AllanexPOIType);
			if (poiType != null)
			{
				poiTypeId = poiType.Id;
			}

			return poiTypeId;
		}

		#endregion // Constants

		#region Constructors 

		/// <summary>
		/// Create a new AllanexViewModel instance
		/// </summary>
		public AllanexViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
			// Reading the saved flag through the property setter also writes it back and saves the
			// settings during construction.
			IsAllanexEnabled = Settings.Default.IsAllanexEnabled;

			// Registers this instance as the recipient for the three messages, so the handlers
			// below run whenever another part of the program sends one.
			Messenger.Default.Register<EnableAllanexMessage>(this, OnEnableAllanex);
			Messenger.Default.Register<RunAllanexMessage>(this, OnRunAllanex);
			Messenger.Default.Register<ShowAllanexOptionsMessage>(this, OnShowAllanexOptions);
		}

		#endregion // Constructors 

		#region Properties

		/// <summary>
		/// Get the MainViewModel
		/// </summary>
		public MainViewModel MainViewModel { get; }

		/// <summary>
		/// Is Allanex enabled?
		/// </summary>
		private bool isAllanexEnabled;
		public bool IsAllanexEnabled
		{
			get { return isAllanexEnabled; }
			set
			{
				// The setting is written and saved on every assignment, even if the value hasn't
				// changed. This is how the flag survives a restart.
				SetProperty(ref isAllanexEnabled, value);
				Settings.Default.IsAllanexEnabled = value;
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// Get the Allanex waypoint types
		/// </summary>
		private Dictionary<AllanexWaypointTypeEnum, string> allanexWaypointTypes;
		public Dictionary<AllanexWaypointTypeEnum, string> AllanexWaypointTypes
		{
			get
			{
				if (allanexWaypointTypes == null)
				{
					// Maps each waypoint type to its localized label, for a selector in the
					// options view. Built once per instance.
					allanexWaypointTypes = new Dictionary<AllanexWaypointTypeEnum, string>
					{
						{ AllanexWaypointTypeEnum.POIsAndRoutingOverlays, Resources.ALLANEX_POIsAndRoutingOverlays },
						{ AllanexWaypointTypeEnum.POIs, Resources.ALLANEX_POIsOnly },
						{ AllanexWaypointTypeEnum.RoutingOverlays, Resources.ALLANEX_RoutingOverlaysOnly }
					};
				}

				return allanexWaypointTypes;
			}
		}

		/// <summary>
		/// Get the Allanex waypoint type
		/// </summary>
		public AllanexWaypointTypeEnum AllanexWaypointType
		{
			// Stored as an int in settings and cast back to the enum. The setter only raises a
			// change notification when the stored value differs.
			get { return (AllanexWaypointTypeEnum) Settings.Default.AllanexWaypointType; }
			set
			{
				if (Settings.Default.AllanexWaypointType != (int) value)
				{
					Settings.Default.AllanexWaypointType = (int) value;
					OnPropertyChanged(nameof(AllanexWaypointType));
				}
			}
		}

		/// <summary>
		/// Get the Allanex windingness levels
		/// </summary>
		private Dictionary<RoutingPreferenceEnum, string> allanexWindingnessLevels;
		public Dictionary<RoutingPreferenceEnum, string> AllanexWindingnessLevels
		{
			get
			{
				if (allanexWindingnessLevels == null)
				{
					// The three windingness choices offered for Allanex, each with its localized
					// label.
					allanexWindingnessLevels = new Dictionary<RoutingPreferenceEnum, string>
					{
						{ RoutingPreferenceEnum.WindingnessLow, Resources.Routing_PreferenceWindingnessLow },
						{ RoutingPreferenceEnum.WindingnessNormal, Resources.Routing_PreferenceWindingnessNormal },
						{ RoutingPreferenceEnum.WindingnessHigh, Resources.Routing_PreferenceWindingnessHigh }
					};
				}

				return allanexWindingnessLevels;
			}
		}

		/// <summary>
		/// Get the current windingness
		/// </summary>
		public RoutingPreferenceEnum AllanexWindingnessLevel
		{
			get
			{
				// Any stored value outside the three offered choices is replaced by WindingnessLow
				// before being returned, so a selector bound to AllanexWindingnessLevels always
				// finds a match.
				if (Settings.Default.AllanexWindingnessLevel != (int) RoutingPreferenceEnum.WindingnessLow &&
				    Settings.Default.AllanexWindingnessLevel != (int) RoutingPreferenceEnum.WindingnessNormal &&
				    Settings.Default.AllanexWindingnessLevel != (int) RoutingPreferenceEnum.WindingnessHigh)
				{
					Settings.Default.AllanexWindingnessLevel = (int) RoutingPreferenceEnum.WindingnessLow;
				}

				return (RoutingPreferenceEnum) Settings.Default.AllanexWindingnessLevel;
			}
			set
			{
				if (Settings.Default.AllanexWindingnessLevel != (int) value)
				{
					Settings.Default.AllanexWindingnessLevel = (int) value;
					OnPropertyChanged(nameof(AllanexWindingnessLevel));
				}
			}
		}

		/// <summary>
		/// Is calculate route?
		/// </summary>
		private bool isCalculateRouteActive;
		/// <summary>
		/// Set while a route is being created and cleared in the finally blocks of both commands.
		/// </summary>
		public bool IsCalculateRouteActive
		{
			get { return isCalculateRouteActive; }
			set { SetProperty(ref isCalculateRouteActive, value); }
		}

		/// <summary>
		/// Get the POI-Types
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<POIType> POITypes => POITypeManager.Current.Items;

		/// <summary>
		/// Get the POI-Type
		/// </summary>
		private POIType poiType;
		public POIType POIType
		{
			get
			{
				// Resolved lazily, and only once the POI type manager is open. Until then the
				// getter returns null and tries again on the next read. It first looks up the
				// saved name and otherwise takes the first available type. It is null only if the
				// list is empty.
				if (poiType == null && POITypeManager.Current.IsOpen)
				{
					// try to convert it first
					poiType = POITypeManager.Current.Items.FirstOrDefault(t => t.Name == Settings.Default.AllanexPOIType);
					if (poiType == null)
					{
						poiType = POITypeManager.Current.Items.FirstOrDefault();
					}
				}
				return poiType;
			}
			set
			{
				// Also notifies HasPOIType. An empty or null type name leaves the saved setting
				// untouched.
				SetProperty(ref poiType, value);
				OnPropertyChanged(nameof(HasPOIType));
				if (!string.IsNullOrEmpty(poiType?.Name))
				{
					Settings.Default.AllanexPOIType = poiType.Name;
					Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Has POI-Type?
		/// </summary>
		public bool HasPOIType => POIType != null;

		/// <summary>
		/// Get/set the kakimeter level
		/// </summary>
		public int KakimeterLevel
		{
			// Reading goes through the clamping helper, so a value outside 1..5 set here is
			// clamped and written back the next time it is read.
			get { return GetKakimeterLevel(); }
			set
			{
				Settings.Default.KakimeterLevel = value;
				OnPropertyChanged(nameof(KakimeterLevel));
			}
		}

		/// <summary>
		/// Get/set displaying the Allanex when calculated
		/// </summary>
		public bool AllanexDisplayMap
		{
			get { return Settings.Default.AllanexDisplayMap; }
			set
			{
				if (Settings.Default.AllanexDisplayMap != value)
				{
					Settings.Default.AllanexDisplayMap = value;
					OnPropertyChanged(nameof(AllanexDisplayMap));
				}
			}
		}

		/// <summary>
		/// Try to avoid u-turns?
		/// </summary>
		public bool AllanexTryAvoidUTurns
		{
			get { return Settings.Default.AllanexTryAvoidUTurns; }
			set
			{
				if (Settings.Default.AllanexTryAvoidUTurns != value)
				{
					Settings.Default.AllanexTryAvoidUTurns = value;
					OnPropertyChanged(nameof(AllanexTryAvoidUTurns));
				}
			}
		}

		#endregion // Properties

		#region Commands

		/// <summary>
		/// Gets the ShowAllanexCommand command.
		/// </summary>
		private ICommand showAllanexCommand;
		public ICommand ShowAllanexCommand
		{
			get
			{
				// The command is created on first access. It can run only in the Expert profile,
				// online, and while Allanex is still disabled.
				return showAllanexCommand ??
				       (showAllanexCommand = new CommandHandler(() => ExecuteShowAllanexCommand(), () =>
					       UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
					       !MainViewModel.IsOfflineModeActive && !IsAllanexEnabled));
			}
		}
		private void ExecuteShowAllanexCommand()
		{
			// The setter saves the setting, which also turns off this command's CanExecute
			// condition.
			IsAllanexEnabled = true;
		}

		/// <summary>
		/// Gets the HideAllanexCommand command.
		/// </summary>
		private ICommand hideAllanexCommand;
		public ICommand HideAllanexCommand
		{
			get
			{
				// Always executable; it turns the feature off and saves that choice.
				return hideAllanexCommand ??
				       (hideAllanexCommand = new CommandHandler(() => ExecuteHideAllanexCommand(),
					       () => true));
			}
		}
		private void ExecuteHideAllanexCommand()
		{
			IsAllanexEnabled = false;
		}

		/// <summary>
		/// Gets the ShowAllanexOptionsCommand command.
		/// </summary>
		private ICommand showAllanexOptionsCommand;
		public ICommand ShowAllanexOptionsCommand
		{
			get
			{
				return showAllanexOptionsCommand ??
				       (showAllanexOptionsCommand = new CommandHandler(() => ExecuteShowAllanexOptionsCommand(),
					       () => true));
			}
		}
		private void ExecuteShowAllanexOptionsCommand()
		{
			try
			{
				// The options dialog is bound to this same instance, so edits made there go
				// straight to the properties above. The call blocks until the dialog closes.
				var view = new AllanexOptionsView
				{
					Owner = MainViewModel.Parent,
					DataContext = this
				};
				view.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show($"Failed to show the Allanex options: {ex.Message}", Resources.Text_Error,
				                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Gets the CreateAllanexCommand command.
		/// </summary>
		private ICommand createAllanexRouteCommand;
		public ICommand CreateAllanexRouteCommand
		{
			get
			{
				// Needs Expert mode, online mode and a valid current route with at least one
				// point. It is blocked while a track is loaded, or while the multi-track info, the
				// track editor, animation, video rendering or the info-sites view is active.
				return createAllanexRouteCommand ??
				       (createAllanexRouteCommand = new CommandHandler(() => ExecuteCreateAllanexRouteCommand(), () =>
					       UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
					       !MainViewModel.IsOfflineModeActive && MainViewModel.IsCurrentRouteValid &&
					       MainViewModel.CurrentRoute.RoutePoints.Count >= 1 &&
					       !MainViewModel.IsCurrentTrackValid && !MainViewModel.IsMultiTrackInfoVisible &&
					       !MainViewModel.IsTrackEditorVisible && !MainViewModel.IsAnimateTrackActive && !MainViewModel.IsRenderVideoActive && !MainViewModel.IsInfoSitesViewActive));
			}
		}
		private async void ExecuteCreateAllanexRouteCommand()
		{
			try
			{
				// Free editions first show the upgrade prompt; the command stops if that prompt
				// returns false.
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				// check
				if (MainViewModel.CurrentRoute != null && MainViewModel.CurrentRoute.RoutePoints.Count == 1)
				{
					// add the last clicked location
					if (MainViewModel.LastClickedMapLocation.IsValid())
					{
						MainViewModel.CurrentRoute.AddRoutePointFromLocation(MainViewModel.LastClickedMapLocation);
					}
				}

				// check route distance
				if (!RoutingHelper.EnsureRouteFitsALLANEXMinMaxDistance(MainViewModel.CurrentRoute))
				{
					return;
				}

				IsCalculateRouteActive = true;

				// Fixed progress range of 10 steps. The run command adds the stop count on top of
				// this.
				var progressMax = 10;
				ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, progressMax, 1,
				                                 $"{Resources.Progress_AllanexIsWorkingForYou}...", true, "ExecuteCreateAllanexRouteCommand");

				// Runs with false as the last argument; the run command passes true.
				await RoutingHelper.CreateAllanexRoute(MainViewModel, MainViewModel.CurrentRoute, false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"MainViewModel.ExecuteCreateAllanexRouteCommand failed: {ex}", "Error");
				MessageBoxEx.Show($"Failed to create the POI-Route: {ex.Message}");
			}
			finally
			{
				// Runs on every exit from the try, including failures, so the progress window is
				// closed and the busy flag cleared.
				ProgressInfoManager.Current.Close(false, "ExecuteCreateAllanexRouteCommand");
				IsCalculateRouteActive = false;
			}
		}

		/// <summary>
		/// Gets the RunAllanexCommand command.
		/// </summary>
		private ICommand runAllanexCommand;
		public ICommand RunAllanexCommand
		{
			get
			{
				return runAllanexCommand ??
				       (runAllanexCommand = new CommandHandler(() => ExecuteRunAllanexCommand(), () => true));
			}
		}
		private async void ExecuteRunAllanexCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				RouteViewModel routeViewModel = null;
				// A loaded track takes priority. It is converted into a route before being
				// checked, and otherwise the current route is used as is.
				if (MainViewModel.IsCurrentTrackValid)
				{
					routeViewModel = RoutingHelper.ConvertTrackToRoute(MainViewModel.CurrentTrack, 0, 29);
				}
				else if (MainViewModel.CurrentRoute != null)
				{
					routeViewModel = MainViewModel.CurrentRoute;
				}

				if (routeViewModel != null)
				{
					// check route
					try
					{
						if (!RoutingHelper.EnsureRouteFitsALLANEXMinMaxDistance(routeViewModel))
						{
							return;
						}

						// set busy
						IsCalculateRouteActive = true;

						// The stop count only widens the progress range. For example, 4 stops give
						// a maximum of 14.
						var count = GetNumberOfAllanexStops(routeViewModel);
						
						var progressMax = 10 + count;
						ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, progressMax, 1,
						                                 $"{Resources.Progress_AllanexIsWorkingForYou}...", true, "ExecuteRunAllanexCommand");

						await RoutingHelper.CreateAllanexRoute(MainViewModel, routeViewModel, true);
					}
					catch (Exception ex)
					{
						// Errors from the route check or the creation are only logged here, with
						// no message shown. The outer catch handles failures from the license
						// check and the dialog.
						Trace.WriteLine($"AllanexViewModel.ExecuteRunAllanexCommand failed: {ex}", "Error");
					}
					finally
					{
						ProgressInfoManager.Current.Close(false, "ExecuteRunAllanexCommand");
						IsCalculateRouteActive = false;
					}
				}
				else
				{
					// nothing to run
					var view = new AllanexOptionsView
					{
						Owner = MainViewModel.Parent,
						DataContext = this
					};
					view.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show($"Failed to run Allanex: {ex.Message}", Resources.Text_Error,
				                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Gets the EditPOITypeCommand command.
		/// </summary>
		private ICommand editPOITypeCommand;
		public ICommand EditPOITypeCommand
		{
			get
			{
				return editPOITypeCommand ??
				       (editPOITypeCommand = new CommandHandler(() => ExecuteEditPOITypeCommand(), () => true));
			}
		}
		private void ExecuteEditPOITypeCommand()
		{
			try
			{
				// Opens the POI type editor with a new view model; the null argument is passed as
				// is.
				var view = new POITypeEditView
				{
					Owner = View,
					DataContext = new POITypeEditViewModel(MainViewModel.Current, null)
				};
				view.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show($"Failed to edit the POI-Type: {ex.Message}", Resources.Text_Error,
				                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Gets the ShowPOIListCommand command.
		/// </summary>
		private ICommand showPOIListCommand;
		public ICommand ShowPOIListCommand
		{
			get
			{
				return showPOIListCommand ??
				       (showPOIListCommand = new CommandHandler(() => ExecuteShowPOIListCommand(), () => true));
			}
		}
		private void ExecuteShowPOIListCommand()
		{
			try
			{
				// Lists the entries of the currently resolved POI type, which may be null if no
				// type is available.
				var view = new KakListEditorView();
				var viewmodel = new KakListEditorViewModel(MainViewModel, POIType);
				view.DataContext = viewmodel;
				view.Owner = View;
				view.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show($"Failed to list Allanexs brain...: {ex.Message}", Resources.Text_Error,
				                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		#endregion // Commands

		#region Messages

		/// <summary>
		/// Handle the EnableAllanexMessage
		/// </summary>
		private void OnEnableAllanex(EnableAllanexMessage message)
		{
			// The setting is saved through the property setter.
			IsAllanexEnabled = message.IsAllanexEnabled;
		}

		/// <summary>
		/// Handle the RunAllanexMessage
		/// </summary>
		private void OnRunAllanex(RunAllanexMessage message)
		{
			// While the feature is disabled, the first run message only enables it and returns. A
			// later message then runs it.
			if (!IsAllanexEnabled)
			{
				IsAllanexEnabled = true;
				return;
			}

			// Runs the same path as RunAllanexCommand, including its license prompt and its
			// fallback to the options dialog.
			ExecuteRunAllanexCommand();
		}

		/// <summary>
		/// Handle the ShowAllanexOptionsMessage
		/// </summary>
		private void OnShowAllanexOptions(ShowAllanexOptionsMessage message)
		{
			// Same as ShowAllanexOptionsCommand, including its error message box.
			ExecuteShowAllanexOptionsCommand();
		}

		#endregion // Messages
	}
}
