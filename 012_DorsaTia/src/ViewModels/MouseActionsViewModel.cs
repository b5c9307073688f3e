/*
 * Backs the popup that appears after a click on the map: it decides which map and route actions a
 * left or right click offers, and hands the chosen action on. Each command is built lazily from an
 * execute body and a predicate that reads live state: the shared MainViewModel, the user profile
 * level and the two click flags. Most execute bodies only broadcast a RouteMouseActionMessage
 * carrying the last clicked map location, so the actual work happens in whatever receives that
 * message. Setting IsOpen to true formats the clicked coordinates, looking up elevation where it
 * can, and starts a five second timer whose tick closes the popup; the pointer entering the popup
 * stops that timer. IsLeftClick and IsRightClick are set from outside, since this class only ever
 * clears them, and almost every predicate tests one of them.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Elevation;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.ViewModels;

public class MouseActionsViewModel : ViewModelBase, IScalablePopup, IPopupCommandProvider, IPopupProvider
{
	private bool  remainOpen;
	/// <summary>
	/// Created on first access through ClosePopupTimer, so the Tick handler is attached exactly
	/// once for the life of this view model.
	/// </summary>
	private DispatcherTimer closePopupTimer;


    /// <summary>
    /// keep the popup open only for a few seconds
    /// </summary>
    public DispatcherTimer ClosePopupTimer
    {
	    get
	    {
		    // Lazy creation means nothing is allocated for a popup that never opens, and repeated
		    // reads all return the same timer.
		    if (closePopupTimer == null)
		    {
			    closePopupTimer = new DispatcherTimer();
			    closePopupTimer.Interval = TimeSpan.FromSeconds(5);
			    closePopupTimer.Tick += ClosePopupTimer_Tick;
		    }
		    return closePopupTimer;
	    }
    }

	/// <summary>
	/// A DispatcherTimer keeps firing once per interval until it is stopped, so the handler stops
	/// it before it closes the popup; otherwise it would keep setting IsOpen to false every five
	/// seconds.
	/// </summary>
	private void ClosePopupTimer_Tick(object? sender, EventArgs e)
	{
		ClosePopupTimer.Stop();
		IsOpen = false;

	}


    /// <summary>
    /// Raises the <see cref="E:PropertyChanged" /> event.
    /// </summary>
    /// <param name="propertyName">The property name which has changed; if the parameter is a valid propertyname
    /// then the OnPropertyChanged is only raised if the value of the property has changed</param>
    public override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The IsOpen branch runs whenever a change notification for IsOpen comes through this
        // override, before listeners are told about it.
        if (propertyName == nameof(IsOpen))
        {
	        // Raised on both opening and closing so that anything bound to SelectedRoutePoint
	        // re-reads the route's current selection, which may have changed since the last time
	        // the popup was shown.
	        OnPropertyChanged(nameof(SelectedRoutePoint));
	        if (IsOpen)
	        {
		        // Validity is worked out once per opening and stored, so the copy command's
		        // predicate and the bound views see the same answer until the next opening. A
		        // click away from the map leaves it false.
		        IsLocationValid = Location != null && Location.Latitude.IsValid() && Location.Longitude.IsValid();
		        if (IsLocationValid)
                {
                    // Elevation is only looked up when the elevation data is configured as valid;
                    // otherwise the text has just two coordinates.
                    if( Elevation.ElevationDataConfiguration.IsElevationDataValid    )
                    {
				        // An altitude of exactly 0 is treated as unknown, so a point that really
				        // lies at sea level triggers a lookup every time the popup opens.
				        if (Location.Altitude == 0)
				        {
					        //try to get altitude
					        var elevation = ElevationService.Instance.TryGetElevationSmart(Location.Latitude, Location.Longitude);
					        // When no elevation is found, LocationDisplayText shows latitude and
					        // longitude only.
					        if (elevation != null)
					        {
						        // This writes into the Location object held by
						        // MainViewModel.LastClickedMapLocation, so a second opening on the
						        // same click finds a non-zero altitude and skips the lookup.
						        Location.Altitude = (double)elevation;
						        // Coordinates are rounded to six decimals and altitude to one,
						        // with invariant culture so the separator is always a dot, e.g.
						        // 47.1234567, 8.6543211 and 523.46 become "47.123457, 8.654321,
						        // 523.5m".
						        LocationDisplayText = Math.Round(Location.Latitude, 6).ToString(CultureInfo.InvariantCulture)
						                              + ", " + Math.Round(Location.Longitude, 6).ToString(CultureInfo.InvariantCulture)
						                              + ", " + Math.Round(Location.Altitude, 1).ToString(CultureInfo.InvariantCulture) + "m";
					        }
					        else
					        {
						        LocationDisplayText = Math.Round(Location.Latitude, 6).ToString(CultureInfo.InvariantCulture)
						                              + ", " + Math.Round(Location.Longitude, 6).ToString(CultureInfo.InvariantCulture);
					        }

				        }
				        else
				        {
					        // An altitude already present, whether from an earlier lookup or from
					        // the click itself, is shown without another lookup.
					        LocationDisplayText = Math.Round(Location.Latitude, 6).ToString(CultureInfo.InvariantCulture)
					                              + ", " + Math.Round(Location.Longitude, 6).ToString(CultureInfo.InvariantCulture)
					                              + ", " + Math.Round(Location.Altitude, 1).ToString(CultureInfo.InvariantCulture) + "m";

				        }
                    }
                    else
                    {
				        // Without valid elevation data the stored altitude is ignored, even when
				        // it is non-zero.
				        LocationDisplayText = Math.Round(Location.Latitude, 6).ToString(CultureInfo.InvariantCulture)
				                              + ", " + Math.Round(Location.Longitude, 6).ToString(CultureInfo.InvariantCulture);
                    }
		        }
		        else
		        {
			        // Empty text rather than null keeps the display and the clipboard command from
			        // showing a stale location from an earlier click.
			        LocationDisplayText = string.Empty;
		        }
		        // Started only after the text is set, so the five seconds count from the moment
		        // the popup is filled in.
		        ClosePopupTimer.Start();

	        }
	        else
	        {
		        // The click flags are cleared only when the timer was still running. A close from
		        // the timer tick stops it first, and so does the mouse entering the popup, so in
		        // those cases the flags keep their values.
		        if (ClosePopupTimer.IsEnabled)
		        {
			        ClosePopupTimer.Stop();
			        IsLeftClick = false;
			        IsRightClick = false;
		        }

	        }

        }

	    // Listeners are notified only after the derived state above has been updated, so they read
	    // consistent values.
	    base.OnPropertyChanged(propertyName);
    }

    /// <summary>
     /// a remainOpen value value.
     /// </summary>
    public bool RemainOpen
    {
	    get { return remainOpen; }
	    set { SetProperty(ref remainOpen, value); }
    }

    /// <summary>
    /// Nothing is released here; the timer stays attached to this instance.
    /// </summary>
    public void CleanUp()
    {
	    //nothing to do here
    }

    public MainViewModel MainViewModel { get; }

    /// <summary>
    /// Every command predicate dereferences this instance, and Location is read from it on each
    /// access.
    /// </summary>
    public MouseActionsViewModel(MainViewModel mainViewModel)
    {
	    MainViewModel = mainViewModel;
    }

	#region IsOpen Property

	/// <summary>
	/// a IsOpen value value.
	/// </summary>
	private bool isOpen;
	/// <summary>
	/// Setting this opens or closes the popup; the timer and display logic run in the
	/// OnPropertyChanged override.
	/// </summary>
	public bool IsOpen
	{
		get { return this.isOpen; }
		set { this.SetProperty(ref this.isOpen, value); }
	}

	#endregion

	#region IsLeftClick Property
	/// <summary>
	/// If the last click was a left click.
	/// otherwise we assume it was a right click.
	/// </summary>
	private bool isLeftClick;
	/// <summary>
	/// Set from outside when the popup opens; the left-click commands test this flag.
	/// </summary>
	public bool  IsLeftClick
	{
		get { return this.isLeftClick; }
		set { this.SetProperty(ref this.isLeftClick, value); }
	}
	#endregion

	#region IsRightClick Property

	/// <summary>
	/// True if user right clicked.
	/// Right clicking is performs different actions on UI
	/// </summary>
	private bool  isRightClick;
	/// <summary>
	/// The right-click commands test this flag. It is cleared together with IsLeftClick when the
	/// popup closes while its timer is still running.
	/// </summary>
	public bool  IsRightClick
	{
		get { return this.isRightClick; }
		set { this.SetProperty(ref this.isRightClick, value); }
	}
	#endregion

	#region IsLocationValid Property
	/// <summary>
	/// True if click location is valid.
	/// A user may right click away from the map and then the location would be invalid
	/// </summary>
	private bool isLocationValid;
	/// <summary>
	/// Written only in the IsOpen branch, and read by the copy command's predicate.
	/// </summary>
	public bool IsLocationValid
	{
		get { return this.isLocationValid; }
		set { this.SetProperty(ref this.isLocationValid, value); }
	}
	#endregion

	#region LocationDisplayText Property

	/// <summary>
	/// A formatted location string to enable the user to copy the location to the clipboard.
	/// </summary>
	private string? locationDisplayText;
	/// <summary>
	/// Doubles as the clipboard payload, so the copied text is exactly what the popup shows.
	/// </summary>
	public string? LocationDisplayText
	{
		get { return locationDisplayText; }
		set { SetProperty(ref locationDisplayText, value); }
	}


	#endregion

	#region PopupWidth Property
    /// <summary>
    /// Scaling of popup.
    /// </summary>
    public void UpdateScaling()
    {
	    // Only raises the change notification so bindings re-read PopupWidth; no new width is
	    // calculated here.
	    OnPropertyChanged(nameof(PopupWidth));
    }
    /// <summary>
     /// popupWidth value.
     /// </summary>
    private double popupWidth;
    /// <summary>
    /// Stored as given; nothing in this class computes it.
    /// </summary>
    public double  PopupWidth
    {
	    get { return this.popupWidth; }
	    set { SetProperty(ref this.popupWidth, value); }
    }


	#endregion

	#region StreetViewPopupCommand Property

	private ICommand? openStreetViewPopupCommand;

	/// <summary>
	/// Sends a message to open the street view popup.
	/// </summary>
	public ICommand? OpenStreetViewPopupCommand
	{
		get
		{
			// Offered for a left click when online and not rendering video, and only at the Expert
			// profile level.
			return openStreetViewPopupCommand ??= new CommandHandler(() => ExecuteOpenStreetViewPopupCommand(), () =>
             {
                  return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive   && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert);
                                                                        
             });
		}
	}

	private void ExecuteOpenStreetViewPopupCommand()
	{
		try
		{
			// Any exception raised while the message is delivered is traced instead of being
			// passed to the UI.
			Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.StreetViewPopup, Location));
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteOpenStreetViewPopupCommand failed: {e} ", "Error");
		}
	}


    #endregion

	#region AddPOICommand Property


	private ICommand? addPOICommand;

	/// <summary>
	/// Returns the Command.
	/// </summary>
	public ICommand? AddPOICommand
	{
		get
		{
			// Same gate as street view but at the Advanced level instead of Expert.
			return addPOICommand ??= new CommandHandler(() => ExecuteAddPOICommand(), () =>
			{
				return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced);

			});
		}
	}

	private void ExecuteAddPOICommand()
	{
		try
		{
			Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.AddPOI, Location));
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteAddPOICommand failed: {e} ", "Error");
		}
	}


    #endregion

	#region StartPOISearchCommand Property

	private ICommand? startPOISearchCommand;

	/// <summary>
	/// Gets the <see cref="StartPOISearchCommand"/> value.
	/// </summary>
	public ICommand? StartPOISearchCommand
	{
		get
		{
			return startPOISearchCommand ??= new CommandHandler(() => ExecuteStartPOISearchCommand(), () =>
			{
				return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced);

			});
		}
	}

	private void ExecuteStartPOISearchCommand()
	{
		// Unlike most commands here, this calls MainViewModel directly instead of broadcasting a
		// message, and it does not use the click location.
		MainViewModel.StartPOISearch();
	}

    #endregion

	#region CreatePOIFromRoutePointCommand Property

	private ICommand? createPOIFromRoutePointCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? CreatePOIFromRoutePointCommand
	{
		get
		{
			return createPOIFromRoutePointCommand ??= new CommandHandler(() => ExecuteCreatePOIFromRoutePointCommand(), () =>
			{
                // A right-click command that needs a valid clicked location and a route with at
                // least one point; IsNullOrEmpty also covers a missing point list.
                return IsRightClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive && Location != null && Location.IsValid() && MainViewModel.CurrentRoute != null && !MainViewModel.CurrentRoute.RoutePoints.IsNullOrEmpty();
            });
		}
	}

	private void ExecuteCreatePOIFromRoutePointCommand()
	{
		// Prefers the location of the route's current point and falls back to the clicked location
		// when there is no current point.
		var poiLocation = MainViewModel?.CurrentRoutePoint?.Location ?? Location;
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.CreatePOIFromRoutePoint, poiLocation));
	}




    #endregion

	#region CreateRouteCommand Property

	private ICommand? createRouteCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? CreateRouteCommand
	{
		get
		{
			return createRouteCommand ??= new CommandHandler(() => ExecuteCreateRouteCommand(), () =>
			{
				// Only offered when neither a valid route nor a valid track is loaded and the
				// route editor is hidden, i.e. for starting a route from scratch.
				return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && !MainViewModel.IsCurrentRouteValid && !MainViewModel.IsCurrentTrackValid && !MainViewModel.IsRouteEditorVisible;
			});
		}
	}

	private void ExecuteCreateRouteCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.CreateRoute, Location));
	}



    #endregion

	#region EditCommand Property

	private ICommand? editCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? EditCommand
	{
		get
		{
			return editCommand ??= new CommandHandler(() => ExecuteEditCommand(), () =>
			{
				// Unlike CreateRoute, this has no offline check, so editing stays available
				// offline.
				return IsLeftClick && !MainViewModel.IsRenderVideoActive && MainViewModel.IsCurrentRouteValid &&  !MainViewModel.IsCurrentTrackValid && !MainViewModel.IsRouteEditorVisible;
			});
		}
	}

	private void ExecuteEditCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Edit, Location));
	}


    #endregion

	#region ReverseCommand Property

	private ICommand? reverseCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? ReverseCommand
	{
		get
		{
			// The extended property pattern fails when CurrentRoute is null as well as when it has
			// fewer than two points, so no separate null check is needed; reversing needs at least
			// two points.
			return reverseCommand ??= new CommandHandler(() => ExecuteReverseCommand(), 
				() => IsLeftClick && !MainViewModel.IsRenderVideoActive && MainViewModel.IsCurrentRouteValid  && MainViewModel is   { CurrentRoute.RoutePoints.Count: >= 2, IsCurrentTrackValid: false });
		}
	}

	private void ExecuteReverseCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Reverse, Location));

	}


    #endregion

	#region AddCommand Property

	private ICommand? addCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? AddCommand
	{
		get
		{
			return addCommand ??= new CommandHandler(() => ExecuteAddCommand(), () =>
			{
				// && binds tighter than ||, so this is enabled when the route editor is visible,
				// or else when a valid route and no valid track are loaded.
				return IsLeftClick &&  !MainViewModel.IsRenderVideoActive && ( MainViewModel.RouteEditor.IsVisible ||  !MainViewModel.IsCurrentTrackValid && MainViewModel.IsCurrentRouteValid);
			});
		}
	}

	private void ExecuteAddCommand()
	{
		try
		{
			Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Add, Location));
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteAddPOICommand failed: {e} ", "Error");
		}
	}


    #endregion

	#region MoveCommand Property

	private ICommand? moveCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? MoveCommand
	{
		get
		{
			// Needs exactly one selected point; for example a route with three points of which two
			// are selected is rejected by the Count(p => p.IsSelected) == 1 test.
			return moveCommand ??= new CommandHandler(() => ExecuteMoveCommand(), 
				() => IsLeftClick && !MainViewModel.IsRenderVideoActive && MainViewModel is { IsCurrentRouteValid: true, CurrentRoute.RoutePoints.Count: >= 1, IsCurrentTrackValid: false }&& MainViewModel.CurrentRoute.RoutePoints.Count(p => p.IsSelected) == 1);
		}
	}

	private void ExecuteMoveCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Move, Location));

	}

    #endregion

	#region InsertCommand Property
	private ICommand? insertCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? InsertCommand
	{
		get
		{
			return insertCommand ??= new CommandHandler(() => ExecuteInsertCommand(), () =>
			{
				// Insert requires at least two route points, one more than Move, plus exactly one
				// selected point.
				return IsLeftClick && !MainViewModel.IsRenderVideoActive && MainViewModel is { IsCurrentRouteValid: true, CurrentRoute.RoutePoints.Count: >= 2, IsCurrentTrackValid: false }&& MainViewModel.CurrentRoute.RoutePoints.Count(p => p.IsSelected) == 1;
			});
		}
	}

	private void ExecuteInsertCommand()
	{
	    Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Insert, Location));
	}


    #endregion

	#region ViaPointCommand Property

	private ICommand? viaPointCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? ViaPointCommand
	{
		get
		{
			// Requires a valid route of at least two points but, unlike Move and Insert, no
			// selected point.
			return viaPointCommand ??= new CommandHandler(() => ExecuteViaPointCommand(), 
				() => IsLeftClick && !MainViewModel.IsRenderVideoActive 
				                  && MainViewModel is { IsCurrentRouteValid: true, 
				                                        CurrentRoute.RoutePoints.Count: >= 2, 
				                                        IsCurrentTrackValid: false });
		}
	}

	private void ExecuteViaPointCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.ViaPoint, Location));
	}


    #endregion

	#region PauseCommand Property

	private ICommand? pauseCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? PauseCommand
	{
		get
		{
			return pauseCommand ??= new CommandHandler(() => ExecutePauseCommand(), () =>
			{
				// IsEdge != true also passes when SelectedRoutePoint is null; together with the
				// single-selection test this offers a pause on any inner point, as the trailing
				// comment says.
				return IsRightClick && !MainViewModel.IsRenderVideoActive && MainViewModel is { IsCurrentTrackValid: false, IsCurrentRouteValid: true }
				                    && MainViewModel.CurrentRoute?.RoutePoints.Count(p => p.IsSelected) == 1
				                    && MainViewModel.CurrentRoute?.SelectedRoutePoint?.IsEdge != true; //Pause can be added to route, viaPoint or shapingPoint
			});
		}
	}

	private void ExecutePauseCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Pause, Location));
		// The pause is applied elsewhere by the message receiver; raising this afterwards makes
		// bindings re-read the selected point.
		OnPropertyChanged(nameof(SelectedRoutePoint));
	}

    #endregion

	#region ResetPauseCommand

	private ICommand? resetPauseCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? ResetPauseCommand
	{
		get
		{
			return resetPauseCommand ??= new CommandHandler(() => ExecuteResetPauseCommand(), () =>
			{
				// Same gate as PauseCommand, plus the selected point must already have a pause; a
				// null point fails the HasPause == true test.
				return IsRightClick && !MainViewModel.IsRenderVideoActive && MainViewModel is { IsCurrentTrackValid: false, IsCurrentRouteValid: true }
				                    && MainViewModel.CurrentRoute?.RoutePoints.Count(p => p.IsSelected) == 1
				                    && (MainViewModel.CurrentRoute?.SelectedRoutePoint?.IsEdge != true && MainViewModel.CurrentRoute?.SelectedRoutePoint?.HasPause == true);
			});
		}
	}

	private void ExecuteResetPauseCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.ResetPause, Location));
	}

    #endregion

	#region RoutePointColorCommand Property

	private ICommand? routePointColorCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? RoutePointColorCommand
	{
		get
		{
			// The execute body does nothing, so only the enabled state matters: right click,
			// custom route point colors switched on in settings, a valid route and a non-null
			// current route point.
			return routePointColorCommand ??= new CommandHandler(() => { }, () => Properties.Settings.Default.IsCustomRoutePointColorsEnabled && IsRightClick  && !MainViewModel.IsRenderVideoActive  && !MainViewModel.IsCurrentTrackValid
				&& MainViewModel is { IsCurrentRouteValid: true, CurrentRoutePoint: { } });
		}
	}



    #endregion

	#region SetViaPointCommand

	private ICommand? setViaPointCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? SetViaPointCommand
	{
		get
		{
			return setViaPointCommand ??= new CommandHandler(() => ExecuteSetViaPointCommand(), () =>
			{
				// The selected point must be neither first nor last and not already a via point,
				// and manual shaping must be enabled; the pattern binds routePoints once so both
				// LINQ tests use the same list.
				return IsRightClick && !MainViewModel.IsRenderVideoActive  && MainViewModel.IsManualShapingEnabled && MainViewModel.IsCurrentRouteValid
				                    && MainViewModel.CurrentRoute is { RoutePoints: { } routePoints }
				                    && routePoints.Count(p => p.IsSelected) == 1 && routePoints.FirstOrDefault(point => point.IsSelected && point.IsFirst != true && point.IsLast != true && point.IsViaPoint == false) != null
				                    && !MainViewModel.IsCurrentTrackValid;

			});
		}
	}

	private void ExecuteSetViaPointCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.SetViaPoint, Location));
	}



    #endregion

	#region SetShapingPointCommand

	private ICommand? setShapingPointCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? SetShapingPointCommand
	{
		get
		{
			return setShapingPointCommand ??= new CommandHandler(() => ExecuteSetShapingPointCommand(), () =>
			{
				// Mirror of SetViaPointCommand: the single selected inner point must not already
				// be a shaping point.
				return IsRightClick && !MainViewModel.IsRenderVideoActive  && MainViewModel.IsManualShapingEnabled && MainViewModel.IsCurrentRouteValid
                                                                           && MainViewModel.CurrentRoute is { RoutePoints: { } routePoints}
                                                                           && routePoints.Count(p => p.IsSelected) == 1 && routePoints.FirstOrDefault(point => point.IsSelected && point.IsFirst != true && point.IsLast != true && point.IsShapingPoint == false) != null
                                                                           && !MainViewModel.IsCurrentTrackValid;

			});
		}
	}

	private void ExecuteSetShapingPointCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.SetShapingPoint, Location));
	}



    #endregion

	#region DeleteCommand Property

	private ICommand? deleteCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? DeleteCommand
	{
		get
		{
			return deleteCommand ??= new CommandHandler(() => ExecuteDeleteCommand(), () =>
			{
				// Needs a right click on a valid location and exactly one selected point of a
				// valid route while no valid track is loaded.
				return IsRightClick   && Location != null && Location.IsValid()&&   !MainViewModel.IsRenderVideoActive &&  MainViewModel is { IsCurrentRouteValid: true, CurrentRoute: { } } 
				       &&  MainViewModel.CurrentRoute.RoutePoints.Count(p => p.IsSelected) == 1 && !MainViewModel.IsCurrentTrackValid;
			});
		}
	}

	private void ExecuteDeleteCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Delete, Location));
	}



    #endregion

	#region UnSelectCommand

	private ICommand? unSelectCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? UnSelectCommand
	{
		get
		{
			// Enabled as soon as either a track or a route exists, valid or not.
			return unSelectCommand ??= new CommandHandler(() => ExecuteUnSelectCommand(), 
				() => IsLeftClick && !MainViewModel.IsRenderVideoActive && (MainViewModel.CurrentTrack != null || MainViewModel.CurrentRoute != null));
		}
	}

	private void ExecuteUnSelectCommand()
	{
		// Sent without a location because unselecting does not depend on where the click was.
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.UnSelect));
	}

    #endregion

	#region GetWikipediaInfosCommand

	private ICommand? getWikipediaInfosCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? GetWikipediaInfosCommand
	{
		get
		{
			// The async lambda only awaits the helper; exceptions are caught inside the method, so
			// none escape through the handler.
			return getWikipediaInfosCommand ??= new CommandHandler( async () => await ExecuteGetWikipediaInfosCommand(), () => !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive && IsLeftClick && Location != null && Location.IsValid() && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert));
		}
	}

	private async Task ExecuteGetWikipediaInfosCommand()
	{
		try
		{
         // The popup closes before the lookup is awaited, so it does not stay on screen while the
         // request runs.
         IsOpen = false;
        await WikipediaHelper.TryGetWikipediaInfosAsync(Location.Latitude, Location.Longitude);
      
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteGetWikipediaInfosCommand failed: {e}", "Error");
		}
	}


    #endregion

	#region GetTripAdvisorInfosCommand

	private ICommand? getTripAdvisorInfosCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? GetTripAdvisorInfosCommand
	{
		get
		{
			// Same gate as the Wikipedia command: online, not rendering, left click on a valid
			// location, Expert profile.
			return getTripAdvisorInfosCommand ??= new CommandHandler(async () => await ExecuteGetTripAdvisorInfosCommand(), () => !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && IsLeftClick && Location != null && Location.IsValid()  && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert));
		}
	}

	private async Task ExecuteGetTripAdvisorInfosCommand()
	{
		try
		{
			IsOpen = false;
			// Coordinates are read from the current clicked location after the popup has closed;
			// Location is independent of IsOpen.
			await TripAdvisorHelper.TryGetInfosAsync(Location.Latitude, Location.Longitude);
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteGetTripAdvisorInfosCommand failed: {e}", "Error");
		}
	}

    #endregion

	#region GetAtTravelTippsCommand

	private ICommand? getAtTravelTippsCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? GetAiTravelTippsCommand
	{
		get
		{
			// Unlike the Wikipedia and TripAdvisor commands, this one has no user profile
			// requirement.
			return getAtTravelTippsCommand ??= new CommandHandler(() => ExecuteGetAiTravelTippsCommand(), 
				() => !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && IsLeftClick && Location != null && Location.IsValid()
				                                      );
		}
	}

	private void ExecuteGetAiTravelTippsCommand()
	{
		try
		{
			IsOpen = false;

            // The AI manager is opened only when it is not open already, so a second request
            // reuses the same window before showing the new location.
            if (!AIManager.Current.IsOpen)
			{
				AIManager.Current.Open(MainViewModel);
			}
            AIManager.Current.ShowLocationInfo(Location.Latitude, Location.Longitude);

		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.GetAiTravelTippsCommand failed: {e}", "Error");
		}
	}


    #endregion

	#region InsertPictureCommand

	private ICommand? insertPictureCommand;

	/// <summary>
	/// Gets the command.
	/// It works with or without a track or route loaded.
	/// </summary>
	public ICommand? InsertPictureCommand
	{
		get
		{
			// The track and route clause is true for every combination of null and non-null, so
			// only the click type, offline mode and video rendering decide.
			return insertPictureCommand ??= new CommandHandler(() => ExecuteInsertPictureCommand(), () 
				=> IsLeftClick
				   && !MainViewModel.IsOfflineModeActive
				   && !MainViewModel.IsRenderVideoActive && ((MainViewModel.CurrentTrack != null || MainViewModel.CurrentRoute != null )|| (MainViewModel.CurrentTrack == null && MainViewModel.CurrentRoute == null )));
		}
	}

	private void ExecuteInsertPictureCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.InsertPicture, Location));
	}



    #endregion

	#region StopRenderVideoCommand

	private ICommand? stopRenderVideoCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? StopRenderVideoCommand
	{
		get
		{
			return stopRenderVideoCommand ??= new CommandHandler(() => ExecuteStopRenderVideoCommand(), () =>
			{
				// The only command that is enabled during video rendering, and it ignores the
				// click type and location.
				return MainViewModel.IsRenderVideoActive; 
			});
		}
	}

	private void ExecuteStopRenderVideoCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.StopRenderVideo));
	}



    #endregion

	#region  SearchCommand

	private ICommand? searchCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? SearchCommand
	{
		get
		{
			return searchCommand ??= new CommandHandler(() => ExecuteSearchCommand(), () =>
			{
				// Search needs a valid route with exactly one selected point, no valid track,
				// online mode and the Advanced profile.
				return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive  && MainViewModel is { IsCurrentRouteValid: true, CurrentRoute: { } }
				                   && MainViewModel.CurrentRoute.RoutePoints.Count(p => p.IsSelected) == 1 && !MainViewModel.IsCurrentTrackValid && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced);
			});
		}
	}

	private void ExecuteSearchCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Search, Location));
	}

    #endregion

	#region CalculateCommand Property

	private ICommand? calculateCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? CalculateCommand
	{
		get
		{
			return calculateCommand ??= new CommandHandler(()=> ExecuteCalculateCommand(), () =>
			{
				// CurrentRoute?.RoutePoints.Count >= 2 is false when CurrentRoute is null, because
				// a null count compared with 2 gives false.
				return IsLeftClick && !MainViewModel.IsOfflineModeActive && !MainViewModel.IsRenderVideoActive && MainViewModel.IsCurrentRouteValid
				                   && MainViewModel.CurrentRoute?.RoutePoints.Count >=2 && !MainViewModel.IsCurrentTrackValid  && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced);
            });
		}
	}

	private void ExecuteCalculateCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Calculate, Location));
	}

    #endregion

	#region DeleteCalculatedRoutesCommand Property

	private ICommand? deleteCalculatedRoutesCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? DeleteCalculatedRoutesCommand
	{
		get
		{
			return deleteCalculatedRoutesCommand ??= new CommandHandler(() => ExecuteDeleteCalculatedRoutesCommand(), () =>
			{
				// A null route gives a null count, and null > 0 is false. There is no offline
				// check, so removing calculated routes works offline, while calculating them does
				// not.
				return IsLeftClick && !MainViewModel.IsRenderVideoActive && MainViewModel.IsCurrentRouteValid  && MainViewModel.CurrentRoute?.RoutePoints.Count(p => p.HasCalculatedRoute) > 0 && !MainViewModel.IsCurrentTrackValid
                                   && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced);
            });
		}
	}

	private void ExecuteDeleteCalculatedRoutesCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.DeleteCalculatedRoutes, Location));
	}


    #endregion

	#region ZoomInCommand Property

	private ICommand? zoomInCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? ZoomInCommand
	{
		get
		{
			// Zooming needs only a left click, no video rendering and the Advanced profile; the
			// receiver gets the clicked location.
			return zoomInCommand ??= new CommandHandler(() => ExecuteZoomInCommand(), () => IsLeftClick && !MainViewModel.IsRenderVideoActive  && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced));
		}
	}

	private void ExecuteZoomInCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.ZoomIn, Location));
	}


    #endregion

	#region ZoomOutCommand Property

	private ICommand? zoomOutCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? ZoomOutCommand
	{
		get
		{
			return zoomOutCommand ??= new CommandHandler(() => ExecuteZoomOutCommand(), () => IsLeftClick && !MainViewModel.IsRenderVideoActive && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced));
		}
	}

	private void ExecuteZoomOutCommand()
	{
		Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.ZoomOut, Location));

	}


    #endregion

	#region CopyLocationToClipboardCommand Property

	private ICommand? copyLocationToClipboardCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? CopyLocationToClipboardCommand
	{
		get
		{
			return copyLocationToClipboardCommand ??= new CommandHandler(() => ExecuteCopyLocationToClipboardCommand(), 
				() =>
                {
                     // Relies on IsLocationValid as computed when the popup last opened, not on a
                     // fresh check of the location.
                     return !MainViewModel.IsRenderVideoActive && IsLocationValid;
           });
		}
	}

	private void ExecuteCopyLocationToClipboardCommand()
	{
		try
		{
			// Clipboard access can throw, for example when another process holds the clipboard, so
			// the catch below traces the failure instead of crashing.
			if(Location!=null)
				Clipboard.SetData(DataFormats.Text, LocationDisplayText);
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.CopyLocationToClipboardCommand failed: {e} ", "Error");
		}
	}



	#endregion

	#region MouseEnterCommand Property

	private ICommand? mouseEnterCommand;

	/// <summary>
	/// Gets the command.
	/// </summary>
	public ICommand? MouseEnterCommand
	{
		get
		{
			// Always enabled; the argument is cast to MouseEventArgs, but the handler does not use
			// it.
			return mouseEnterCommand ??= new CommandHandler((object args) => ExecuteMouseEnterCommand((MouseEventArgs)args), () => true );
		}
	}

	private void ExecuteMouseEnterCommand(MouseEventArgs args)
	{
		try
		{
			// Stops the auto-close timer while the pointer is over the popup; nothing here
			// restarts it, so the popup then stays until IsOpen is set to false in another way.
			if (ClosePopupTimer.IsEnabled)
			{
				ClosePopupTimer.Stop();
			}
		}
		catch (Exception e)
		{
			Trace.WriteLine($"MouseActionsViewModel.ExecuteMouseEnterCommand failed: {e} ", "Error");
		}
	}

	#endregion

	/// <summary>
	/// The location where the user clicked on the map.
	/// We are using the latest value always.
	/// </summary>
	private Location? Location => MainViewModel.LastClickedMapLocation;

    /// <summary>
    /// Returns the current selected RoutePointViewModel (if any)
    /// </summary>
    public EditGpxRoutePointViewModel? SelectedRoutePoint => MainViewModel?.CurrentRoute?.SelectedRoutePoint;
}
