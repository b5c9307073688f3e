/*
 * Exposes the main window's map, navigation, view, AI, weather and help actions as ICommand
 * properties on the partial MainViewModel. Each getter builds a Commands.CommandHandler on first
 * access with ??= and caches it in a backing field, so every binding gets the same instance. The
 * handler pairs an execute delegate with a can-execute predicate. Many predicates repeat one guard
 * that disables the action while sharing, track animation, video rendering, the info sites view,
 * analysis or settings is active, so those modes shut out each other's tools. Most execute methods
 * forward to managers, helpers, dialogs or the Messenger, and most catch exceptions and write them
 * to Trace under the "Error" category.
 */
using DeepL;


using GalaSoft.MvvmLight.Messaging;


using DorsaTia.Core.Gpx;

using MediaDevices;

using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Wpf;

using Newtonsoft.Json;


using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime;
using System.Threading.Tasks;
using System.Timers;
using System.Transactions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using DorsaTia.Extensions;




namespace DorsaTia.ViewModels
{
		/// <summary>
		/// MainViewModel
		/// </summary>
		public partial class MainViewModel : ViewModelBase, DorsaTia.Contracts.IPopupCommandProvider, DorsaTia.Contracts.IPopupProvider
		{
				#region some commands

				/// <summary>
				/// Enabled by a valid current track or by any route in Routes whose IsSelected is
				/// set, so a selected route alone is enough here, unlike the jump to start and end
				/// commands.
				/// </summary>
				public ICommand CenterTrackOnMapCommand
				{
						get { return centerTrackOnMapCommand ??= new Commands.CommandHandler(
								() => ExecuteCenterRouteOrTrackOnMapCommand(),
								() => (IsCurrentTrackValid || Routes.Any(r => r.IsSelected)) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				/// <summary>
				/// Only a valid current track enables this; a valid route alone does not, unlike
				/// the previous and next commands.
				/// </summary>
				public ICommand JumpToStartCommand
				{
						get { return jumpToStartCommand ??= new Commands.CommandHandler(
								() => ExecuteJumpToStartCommand(), 
								() => IsCurrentTrackValid &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				/// <summary>
				/// Uses the same predicate as JumpToStartCommand; change both together so start and
				/// end stay enabled under the same conditions.
				/// </summary>
				public ICommand JumpToEndCommand
				{
						get { return jumpToEndCommand ??= new Commands.CommandHandler(
								() => ExecuteJumpToEndCommand(), 
								() => IsCurrentTrackValid &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				/// <summary>
				/// Accepts either a valid track or a valid route, so stepping works on routes as
				/// well as tracks.
				/// </summary>
				public ICommand JumpToPrevCommand
				{
						get { return jumpToPrevCommand ??= new Commands.CommandHandler(
								() => ExecuteJumpToPrevCommand(),
								() => (IsCurrentTrackValid || IsCurrentRouteValid) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				/// <summary>
				/// Same predicate as JumpToPrevCommand, so previous and next are always enabled
				/// together.
				/// </summary>
				public ICommand JumpToNextCommand
				{
						get { return jumpToNextCommand ??= new Commands.CommandHandler(
								() => ExecuteJumpToNextCommand(),
								() => (IsCurrentTrackValid || IsCurrentRouteValid) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				/// <summary>
				/// Adds an offline check to the shared guard: map modes cannot be toggled while
				/// offline mode is active.
				/// </summary>
				public ICommand ToggleMapModeCommand
				{
						get { return toggleMapModeCommand ??= new Commands.CommandHandler(
								() => ExecuteToggleMapModeCommand(),
								() => !IsOfflineModeActive && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand SetMapModeCommand
				{
						// The command parameter must be a boxed MapModeEnum, because the lambda
						// unboxes it before ExecuteSetMapModeCommand and its try block run. Only
						// offline mode disables this command; the shared mode guard is not
						// applied.
						get { return setMapModeCommand ??= new Commands.CommandHandler(
								mapModeEnum => ExecuteSetMapModeCommand((MapModeEnum)mapModeEnum),
								() => !IsOfflineModeActive); }
				}

				/// <summary>
				/// Class method implementing the setting of new global map mode.
				/// </summary>
				private void ExecuteSetMapModeCommand(MapModeEnum mapModeEnum)
				{
						try
						{
								// The mode is not set on the map here; it is broadcast through the
								// MvvmLight Messenger as a MapControlsMessage carrying Map.Name,
								// and the map control that receives it applies the change.
								Messenger.Default.Send(new Messages.MapControlsMessage(Map.Name, MapControlsAction.ChangeMapMode, mapModeEnum));
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MapControls.ExecuteSetRoadModeCommand failed: {0}", ex), "Error");
						}
				}

				/// <summary>
				/// True only when some entry in MapModesViewModel.Modes has exactly this display
				/// name (ordinal, case-sensitive) and is enabled; an unknown name or a matching but
				/// disabled mode returns false.
				/// </summary>
				public bool IsMapModeEnabled(string displayName) => MapModesViewModel.Modes.Any(m => m.DisplayName == displayName && m.IsEnabled);

				public ICommand ManageMapsCommand
				{
						get { return manageMapsCommand ??= new Commands.CommandHandler(
								() => ExecuteManageMapsCommand(),
								() => !IsOfflineModeActive); }
				}

				private void ExecuteManageMapsCommand()
				{
						try
						{
								// The map management work is done by MapModesViewModel; any
								// exception it throws is logged below and not rethrown.
								MapModesViewModel.ManageMaps();
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MapControls.ExecuteManageMapsCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand ToggleStrokeThicknessCommand
				{
						// Enabled for a valid track or a valid route, combined with the shared
						// mode guard.
						get { return toggleStrokeThicknessCommand ??= new Commands.CommandHandler(
								() => ExecuteToggleStrokeThicknessCommand(),
								() => (IsCurrentTrackValid || IsCurrentRouteValid) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand ToggleStrokeOpacityCommand
				{
						// Same predicate as the stroke thickness command, so both style toggles
						// switch on and off together.
						get { return toggleStrokeOpacityCommand ??= new Commands.CommandHandler(
								() => ExecuteToggleStrokeOpacityCommand(),
								() => (IsCurrentTrackValid || IsCurrentRouteValid) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand DisplaySpeedMappingCommand
				{
						// Requires a valid track; a route alone does not enable speed mapping.
						get { return displaySpeedMappingCommand ??= new Commands.CommandHandler(
								() => ExecuteDisplaySpeedMappingCommand(),
								() => IsCurrentTrackValid &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand DisplayElevationMappingCommand
				{
						// Same predicate as DisplaySpeedMappingCommand; elevation colouring also
						// needs a valid track.
						get { return displayElevationMappingCommand ??= new Commands.CommandHandler(
								() => ExecuteDisplayElevationMappingCommand(),
								() => IsCurrentTrackValid &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand DisplayTrackPreviewCommand
				{
						// Runs the track animation. It is enabled either for a valid track while
						// analysis is off, or for a valid route with calculated points while
						// online, so analysis blocks only the track branch. The database view,
						// street view and track editor also disable it.
						get { return displayTrackPreviewCommand ??= new Commands.CommandHandler(
								() => ExecuteAnimateTrackCommand(), 
								() => ((IsCurrentTrackValid && !AnalysisViewModel.IsAnalysisActive) || (IsCurrentRouteValid && CurrentRoute.HasCalculatedPoints && !IsOfflineModeActive)) &&
											!IsAnimateTrackActive && !IsDatabaseViewActive && !IsStreetViewActive && !IsInfoSitesViewActive &&
											!IsTrackEditorVisible && !IsSharingActive && !IsRenderVideoActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand ToggleBreaksCommand
				{
						// The null check on CurrentTrack short-circuits before HasBreaks is read.
						// Unlike most commands here, an active analysis does not disable it.
						get { return toggleBreaksCommand ??= new Commands.CommandHandler(
								() => ExecuteToggleBreaksCommand(),
								() => CurrentTrack != null && CurrentTrack.HasBreaks &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand ConvertBreaksToPOIsCommand
				{
						// Same predicate as ToggleBreaksCommand: a current track that has breaks.
						get { return convertBreaksToPOIsCommand ??= new Commands.CommandHandler(
								async () => await ExecuteConvertBreaksToPOIsCommand(),
								() => CurrentTrack != null && CurrentTrack.HasBreaks &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand TogglePOIsCommand
				{
						// Enabled only when HasPOIs is true, together with the shared guard
						// without the analysis check.
						get { return toggelPOIsCommand ??= new Commands.CommandHandler(
								() => ExecuteTogglePOIsCommand(),
								() => HasPOIs &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand StreetViewCommand
				{
						// Needs the Advanced user profile. The clause (!IsOfflineModeActive &&
						// !IsStreetViewActive || IsStreetViewActive) lets an open street view be
						// used even offline but requires online mode to open one. External street
						// view and quick routing also disable it.
						get { return streetViewCommand ??= new Commands.CommandHandler(
								() => ExecuteStreetViewCommand(),
								() => Managers.UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && (!IsOfflineModeActive && !IsStreetViewActive || IsStreetViewActive) &&
											!IsSharingActive && !IsExternalStreetViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && 
											!IsInfoSitesViewActive && !IsQuickRoutingActive && !IsQuickRoutingActive && 
											!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand ShowStreetViewCommand
				{
						// Same predicate as StreetViewCommand, so it is also enabled while street
						// view is already active. All three street view commands call
						// ExecuteStreetViewCommand and differ only in when they are enabled.
						get { return showStreetViewCommand ??= new Commands.CommandHandler(
								() => ExecuteStreetViewCommand(),
						    () => Managers.UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && (!IsOfflineModeActive && !IsStreetViewActive || IsStreetViewActive) &&
						          !IsExternalStreetViewActive && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive &&
						          !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsQuickRoutingActive && 
						          !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand HideStreetViewCommand
				{
						// Enabled only while street view is active, and it has no profile or
						// offline check, so an open street view can be closed in any profile or
						// connection state.
						get { return hideStreetViewCommand ??= new Commands.CommandHandler(
									() => ExecuteStreetViewCommand(),
									() => IsStreetViewActive &&
												!IsExternalStreetViewActive && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive &&
												!IsInfoSitesViewActive && !IsQuickRoutingActive && !IsQuickRoutingActive && 
												!AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand AnalysisCommand
				{
						// The analysis flag is not part of this guard, so the command stays
						// enabled while analysis is active.
						get { return analysisCommand ??= new Commands.CommandHandler(
								async () => await ExecuteAnalysisCommand(),
								() => (IsCurrentTrackValid || IsCurrentRouteValid) &&
											!IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
											!SettingsViewModel.IsSettingsViewActive); }
				}

				public ICommand RenderVideoCommand
				{
						// A route qualifies only once it has calculated points. The database view,
						// street view, track editor and analysis also disable rendering.
						get { return renderVideoCommand ??= new Commands.CommandHandler(
								() => ExecuteRenderVideoCommand(),
								() => (IsCurrentTrackValid ||
											(IsCurrentRouteValid && CurrentRoute.HasCalculatedPoints)) &&
											!IsAnimateTrackActive && !IsDatabaseViewActive && !IsStreetViewActive && !IsInfoSitesViewActive &&
											!IsTrackEditorVisible && !IsSharingActive &&
											!SettingsViewModel.IsSettingsViewActive && !AnalysisViewModel.IsAnalysisActive); }
				}

				public ICommand ChangeLanguageCommand
				{
						// Only track animation disables language changes.
						get { return changeLanguageCommand ??= new Commands.CommandHandler(
								() => ExecuteChangeLanguageCommand(),
								() => !IsAnimateTrackActive); }
				}

				/// <summary>
				/// Shows the language dialog modally; ShowDialog blocks until the user closes it.
				/// </summary>
				private void ExecuteChangeLanguageCommand()
				{
						// Leaves the info sites view before the modal dialog opens.
						if (IsInfoSitesViewActive)
								IsInfoSitesViewActive = false;

						// Owner = Parent keeps the dialog centred on and above the main window.
						new Views.ChangeLanguageDialog
						{
								Owner = Parent
						}.ShowDialog();
				}

				public ICommand HelpCommand
				{
						// Like the other help commands, disabled only during track animation.
						get { return helpCommand ??= new Commands.CommandHandler(
								() => ExecuteHelpCommand(),
								() => !IsAnimateTrackActive); }
				}

				private void ExecuteHelpCommand()
				{
						// Opens the start page dialog on Parent; the second argument is passed as
						// true.
						StartPageDialogViewModel.ShowDialog(Parent, true);
				}

				public ICommand OpenOfflineHelpCommand
				{
						get { return openOfflineHelpCommand ??= new Commands.CommandHandler(
								() => ExecuteOpenOfflineHelpCommand(),
								() => !IsAnimateTrackActive); }
				}

				private void ExecuteOpenOfflineHelpCommand()
				{
						// Opens the locally installed help at its "index" topic.
						Managers.HelpManager.DisplayLocalHelp("index");
				}

				public ICommand FeedbackCommand
				{
						get { return feedbackCommand ??= new Commands.CommandHandler(
								() => ExecuteFeedbackCommand(),
								() => !IsAnimateTrackActive); }
				}

				private void ExecuteFeedbackCommand()
				{
						// Passes a fixed web address to DisplayHelpTopic instead of a local topic
						// name.
						Managers.HelpManager.DisplayHelpTopic("https://www.product-site.example/#kontakt");
				}

				public ICommand EnableQuickRoutingCommand
				{
						// Enabled only while quick routing is off; DisableQuickRoutingCommand has
						// the opposite predicate, so exactly one of the two is enabled at any
						// time.
						get { return enableQuickRoutingCommand ??= new Commands.CommandHandler(
								() => ExecuteEnableQuickRoutingCommand(),
								() => !IsQuickRoutingActive); }
				}

				private void ExecuteEnableQuickRoutingCommand()
				{
						// Sets the flag that StreetViewCommand and its show and hide variants also
						// check, so enabling quick routing disables them.
						IsQuickRoutingActive = true;
				}

				public ICommand DisableQuickRoutingCommand
				{
						// Enabled only while quick routing is on.
						get { return disableQuickRoutingCommand ??= new Commands.CommandHandler(
								() => ExecuteDisableQuickRoutingCommand(),
								() => IsQuickRoutingActive); }
				}

				private void ExecuteDisableQuickRoutingCommand()
				{
						IsQuickRoutingActive = false;
				}

				public ICommand TravelTimeSplittingCommand
				{
						// Requires the Expert profile, online mode and a valid current route with
						// calculated points.
						get { return travelTimeSplittingCommand ??= new Commands.CommandHandler(
								async () => await ExecuteTravelTimeSplittingCommand(),
								() => Managers.UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsOfflineModeActive &&
											IsCurrentRouteValid && CurrentRoute.HasCalculatedPoints &&
											!IsSharingActive && !IsInfoSitesViewActive); }
				}

				private async Task ExecuteTravelTimeSplittingCommand()
				{
						try
						{
								// The dialog's view model is built on the current route, and its
								// SplittedRoutes are read after the dialog closes.
								TraveldayOptionsViewModel viewModel = new(CurrentRoute);
								Models.TravelDayOption travelDayOption;
								var dialogSuccess = TraveldayOptionsViewModel.ShowDialog(viewModel);
								// A false result from the dialog cancels the command without
								// splitting.
								if (dialogSuccess == false)
										return;

								// Looks up a predefined option by the saved index.
								// ElementAtOrDefault returns null for an out-of-range index (for
								// example 7 when there are five values), and that sends the flow
								// to the custom split below.
								travelDayOption = Models.TravelDayOption.Values.ElementAtOrDefault(Properties.Settings.Default.TravelTimeOptionIndex);
								// A predefined option is used only when it was found and custom
								// splitting is turned off; in every other case the routes from the
								// dialog are used.
								if ((travelDayOption != null) && !Properties.Settings.Default.IsCustomSplittingEnabled)
								{
										await Helpers.TravelDayHelper.SplitRoute(this, CurrentRoute, travelDayOption);
										return;
								}

								// ToList copies the dialog's SplittedRoutes into a list before
								// they are passed to the splitter.
								await Helpers.TravelDayHelper.SplitRoute(this, CurrentRoute, viewModel.SplittedRoutes.ToList());
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("TravelTimeSplittingCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand CreateAiTrackDescriptionCommand
				{
						// Needs a non-free edition, online mode and no video rendering. The track
						// must be valid, have exactly one TrackViewModel (a null collection makes
						// ?.Count == 1 false) and not be a multiple track.
						get { return createAiTrackDescriptionCommand ??= new Commands.CommandHandler(
								() => ExecuteCreateAiTrackDescriptionCommand(),
								() => !Managers.LicenseManager.Current.IsFreeEdition && !Current.IsOfflineModeActive && !IsRenderVideoActive &&
								      (CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.TrackViewModels?.Count  == 1) &&
								      !CurrentTrack.IsMultipleTrack); }
				}

				private void ExecuteCreateAiTrackDescriptionCommand()
				{
						try
						{
								// Repeats the null and single-view-model checks so a direct
								// Execute call returns silently; the First() call below depends on
								// exactly one view model.
								if ((CurrentTrack == null) || (CurrentTrack.TrackViewModels?.Count != 1))
										return;
								// The AI manager is opened only if it is not open yet; later
								// requests reuse the open instance.
								if (!Helpers.AIManager.Current.IsOpen)
										Helpers.AIManager.Current.Open(this);
								Helpers.AIManager.Current.GetAiTrackDescription(CurrentTrack.TrackViewModels.First());
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MainViewModel.ExecuteCreateAiTrackDescriptionCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand CreateAiRouteDescriptionCommand
				{
						// Needs a non-free edition, online mode, no video rendering and a current
						// route whose calculation is valid.
						get { return createAiRouteDescriptionCommand ??= new Commands.CommandHandler(
								async () => await ExecuteCreateAiRouteDescriptionCommand(),
								() => !Managers.LicenseManager.Current.IsFreeEdition && !Current.IsOfflineModeActive && !IsRenderVideoActive && CurrentRoute != null && CurrentRoute.IsCalculationValid); }
				}

				private async Task ExecuteCreateAiRouteDescriptionCommand()
				{
						try
						{
								if (CurrentRoute == null)
										return;
								if (!Helpers.AIManager.Current.IsOpen)
										Helpers.AIManager.Current.Open(this);
								// Awaited inside the try, so failures in the asynchronous request
								// are also caught and logged.
								await Helpers.AIManager.Current.GetAiRouteDescriptionAsync(CurrentRoute);
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MainViewModel.ExecuteCreateAiRouteDescriptionCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand GetWeatherAlongRouteCommand
				{
						// Deliberately has no route or track condition; the execute method handles
						// the case where neither exists.
						get { return getWeatherAlongRouteCommand ??= new Commands.CommandHandler(
								async () => await ExecuteGetWeatherAlongRouteCommand(),
								() => !Current.IsOfflineModeActive && !IsRenderVideoActive); }
				}

				private async Task ExecuteGetWeatherAlongRouteCommand()
				{
						try
						{
								// With no route and no track, the weather map opens if its command
								// can run (online). Otherwise the user is asked to select a route.
								if ((CurrentRoute == null) && (CurrentTrack == null))
								{
										if (ShowWeatherMapCommand.CanExecute(null))
												ShowWeatherMapCommand.Execute(null);
										else
												Views.MessageDialog.Show(Properties.Resources.Text_PleaseSelectARoute);
										return;
								}

								// Otherwise the forecast along the current route or track is
								// refreshed.
								await WeatherForecast.UpdateForecastAsync();
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MainViewModel.ExecuteGetWeatherAlongRouteCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand GetAIWeatherCommand
				{
						// Requires a current route with at least two route points; a null
						// RoutePoints makes ?.Count >= 2 false.
						get { return getAIWeatherCommand ??= new Commands.CommandHandler(
								async () => await ExecuteGetAIWeatherCommand(),
								() => !Managers.LicenseManager.Current.IsFreeEdition && !Current.IsOfflineModeActive && !IsRenderVideoActive && 
											CurrentRoute != null && CurrentRoute.RoutePoints?.Count >= 2); }
				}

				private async Task ExecuteGetAIWeatherCommand()
				{
						try
						{
								// Shows a message and stops when there is neither a current route
								// nor a current track.
								if ((CurrentRoute == null) && (CurrentTrack == null))
								{
										Views.MessageDialog.Show(Properties.Resources.Text_PleaseSelectARoute);
										return;
								}

								// The forecast request is built from CurrentRoute, with Parent
								// passed along with this view model.
								var aiResponse = await Helpers.AIManager.CreateAiWeatherForecastAsync(this, Parent, CurrentRoute);
								// A null or empty response adds nothing to the AI list.
								if (!string.IsNullOrEmpty(aiResponse))
								{
										var aiItem = new AIItemViewModel(CurrentRoute.Name, null,
																										 AIInfoViewModel.LocalizedCategoryRegionalWeather,
																										 aiResponse);
										if (aiItem != null)
										{
												// Where the item goes depends on the list's sort
												// order: it is appended at the end when ascending
												// and inserted at index 0 otherwise, so it sits
												// where the newest entries belong. The list then
												// scrolls to it.
												if (Helpers.AIManager.Current.AIViewModel.SortOrderAscending)
														Helpers.AIManager.Current.AIViewModel.AIItems.Add(aiItem);
												else
														Helpers.AIManager.Current.AIViewModel.AIItems.Insert(0, aiItem);
												Helpers.AIManager.Current.AIViewModel.ScrollToItemAction();
										}
								}
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MainViewModel.ExecuteGetWeatherAIWeatherCommand failed: {0}", ex), "Error");
						}
				}

				public ICommand CopyLocationToClipboardCommand
				{
						// Enabled only when the last clicked map location is valid and no video is
						// being rendered.
						get { return copyLocationToClipboardCommand ??= new Commands.CommandHandler(
								() => ExecuteCopyLocationToClipboardCommand(),
								() => !IsRenderVideoActive && LastClickedMapLocation.IsValid()); }
				}

				private void ExecuteCopyLocationToClipboardCommand()
				{
						try
						{
								if (CurrentLocation != null)
								{
										// The clipboard gets the formatted text of the last
										// clicked location, and the same string is shown as the
										// notification details.
										Clipboard.SetData(DataFormats.Text, LastClickedMapLocation.ToFormattedString());
										var notification = new Notifications.Model.RoutingNotification()
										{
												Title = Properties.Resources.Text_CurrentLocation,
												Message = Properties.Resources.Hint_CopyToClipboardSuccess,
												Details = LastClickedMapLocation.ToFormattedString()
										};
										// Confirms the copy with a notification window that uses
										// InteractionNotificationConfiguration.
										InteractionNotification.ShowNotificationWindow(notification, InteractionNotificationConfiguration);
								}
						}
						catch (Exception ex)
						{
								Trace.WriteLine(string.Format("MainViewModel.CopyLocationToClipboardCommand failed: {0} ", ex), "Error");
						}
				}

				public ICommand ShowWeatherMapCommand
				{
						// Only offline mode disables the weather map;
						// ExecuteGetWeatherAlongRouteCommand also runs it as a fallback.
						get { return showWeatherMapCommand ??= new Commands.CommandHandler(
								() => ExecuteShowWeatherMapCommand(),
								() => !IsOfflineModeActive); }
				}

				private void ExecuteShowWeatherMapCommand()
				{
						try
						{
								// The weather window is modeless (Show, not ShowDialog) and owned
								// by Parent. Errors here are shown in a message box instead of
								// being traced.
								var view = new Views.WeatherView
								{
										Owner = Parent,
								};
								var viewModel = new WeatherViewModel(this);
								view.DataContext = viewModel;
								view.Show();
						}
						catch (Exception ex)
						{
								CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
				}

				public ICommand ShowAlongTrackOrRouteCommand
				{
						// Needs a non-free edition, online mode and no video rendering, plus
						// either a route with a valid calculation or a track with a distance
						// greater than zero.
						get { return showAlongTrackOrRouteCommand ??= new Commands.CommandHandler(
								() => ExecuteShowAlongTrackOrRouteCommand(),
								() => !Managers.LicenseManager.Current.IsFreeEdition && !Current.IsOfflineModeActive && !IsRenderVideoActive && 
											(CurrentRoute != null && CurrentRoute.IsCalculationValid || 
											 CurrentTrack != null && CurrentTrack.Distance > 0)); }
				}

				private void ExecuteShowAlongTrackOrRouteCommand()
				{
						try
						{
								// A current track takes precedence over the current route when
								// both exist.
								Contracts.IInfoProvider route = (CurrentTrack != null) ? CurrentTrack : CurrentRoute;
						}
						catch (Exception ex)
						{
								CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
				}

				public ICommand ManagePOIsCommand
				{
						// Enabled only when HasPOIs is true; none of the mode flags disable it.
						get { return managePOIsCommand ??= new Commands.CommandHandler(
								() => ExecuteManagePOIsCommand(),
								() => HasPOIs); }
				}

				#endregion
		}
}
