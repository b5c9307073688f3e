/*
 * Runs the start-page assistant's topic commands. Each command opens a modal launch dialog with a
 * list of choices, waits for the user to pick one, then hands the pick to the shared
 * MainViewModel.Current instance, to a messenger message or to another dialog. Most branches call
 * CloseAction before handing over, so the assistant is gone before the next view appears. Every
 * handler wraps its work in a try/catch that writes any exception to Trace, so a failing branch
 * ends that command quietly instead of reaching the caller. Apart from the cached commands and
 * CloseAction, the class keeps no state of its own.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Services;
using DorsaTia.Views;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Extensions;
using System.Device.Location;
using System.Windows.Controls;

namespace DorsaTia.ViewModels
{
  /// <summary>
  /// View model behind the assistant page. Its commands are built lazily and always enabled, and
  /// every choice is dispatched from inside the matching Execute method.
  /// </summary>
  public class StartPageAssistantViewModel : ViewModelBase
  {
    #region fields
    /// <summary>
    /// Each command field stays null until its property is first read. From then on the same
    /// instance is returned, so every binding shares one command object.
    /// </summary>
    private ICommand gettingStartedCommand;
    private ICommand showVideoIndexCommand;
    private ICommand importTracksCommand;
    private ICommand planRoutesCommand;
    private ICommand findLocationsCommand;
    private ICommand createVideosCommand;
    private ICommand tomTomCalimotoMRACommand;
    private ICommand shareAdventuresCommand;
    #endregion fields

    #region properties

    /// <summary>
    /// Callback that closes the assistant, set by whoever hosts it. Handlers call Invoke on it
    /// without a null check. If it is unset, that call throws, the handler's catch logs the error,
    /// and the rest of that branch does not run.
    /// </summary>
    public Action CloseAction { get; set; }

    #endregion properties

    #region Commands

    public ICommand GettingStartedCommand
    {
      get
      {
        // On first read this builds a CommandHandler that wraps the execute method. Its
        // can-execute lambda returns true, so the command is never disabled.
        return gettingStartedCommand ?? (gettingStartedCommand = new CommandHandler(() => ExecuteGettingStartedCommand(), () => true));
      }
    }

    /// <summary>
    /// executes GettingStartedCommand
    /// </summary>
    private void ExecuteGettingStartedCommand()
    {
      try
      {
        // A new launch window is built for each run of the command, so no dialog state carries
        // over between runs.
        var window = new StartPageLaunchView();
        // The launch dialog lists these entries in this order. DefineLocation has no branch of its
        // own below; it is served by the home-location search at the end of this method.
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_LicenseAgreement, Action = StartPageActionEnum.OpenEula, IsDefault = true },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Label_UserProfile, Action = StartPageActionEnum.ManageUserProfiles, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_AddLicense, Action = StartPageActionEnum.OpenManageLicenseView, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_QuickRouting, Action = StartPageActionEnum.QuickRouting, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_DefineLocation, Action = StartPageActionEnum.DefineLocation, IsDefault = true },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_OpenSettings, Action = StartPageActionEnum.OpenGeneralSettings, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.MenuItem_OpenStreetView, Action = StartPageActionEnum.OpenGoogleStreetView, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_NavigationDevices, Action = StartPageActionEnum.OpenDeviceSelection, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.MenuItem_OpenDatabaseView, Action = StartPageActionEnum.OpenDatabaseView, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.MenuItem_ShowCacheExplorer, Action = StartPageActionEnum.OpenCacheExplorer, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.MenuItem_ShowSmartFolders, Action = StartPageActionEnum.OpenSmartFolders, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.MenuItem_ShowHotelMap, Action = StartPageActionEnum.OpenHotelBrowser, IsDefault = false },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.StartPageShortcutsView_KeyboardShortcuts, Action = StartPageActionEnum.OpenShortCuts, IsDefault = false },
        };

        // The launch view model gets the main view model, a title, a help page link and the action
        // list. After the dialog closes, only its SelectedAction is read.
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_HowToGetStarted, "https://www.tour-planner.example/erste-schritte", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        // ShowDialog blocks until the launch window closes, so every check below runs only after
        // the user has made a choice or dismissed the window.
        window.ShowDialog();

        // With no selection, nothing is done and the assistant stays open.
        if (dataContext.SelectedAction == null)
          return;

        // Each branch below ends with a return once it has handled its action. A selection that
        // reaches the end without returning falls through to the location search.
        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenEula)
        {
          // The assistant is closed first, so the license dialog opens over the main window alone.
          // The true flag is passed on as given.
          CloseAction.Invoke();
          EulaViewModel.ShowDialog(MainViewModel.GetMainWindow(), MainViewModel.Current, true);
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.ManageUserProfiles)
        {
          CloseAction.Invoke();
          // Settings are not opened directly. The UserProfile section is requested through a
          // messenger broadcast, and whichever object has registered for OpenSettingsMessage acts
          // on it.
          Messenger.Default.Send(new OpenSettingsMessage(SettingsActiveSectionEnum.UserProfile));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.QuickRouting)
        {
          CloseAction.Invoke();
          // Quick routing only needs a flag set on the main view model. No dialog is opened from
          // here.
          MainViewModel.Current.IsQuickRoutingActive = true;
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenManageLicenseView)
        {
          // This branch does not call CloseAction, so the assistant stays open behind the license
          // view.
          MainViewModel.Current.SettingsViewModel.ExecuteManageLicenseInternal();
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenGeneralSettings)
        {
          CloseAction.Invoke();
          Messenger.Default.Send(new OpenSettingsMessage(SettingsActiveSectionEnum.GeneralSettings));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenGoogleStreetView)
        {
          // The street-view setup runs only when the command can execute. Otherwise this branch
          // does nothing, and control moves on to the checks below.
          if (MainViewModel.Current.StreetViewCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.StreetViewCommand.Execute(null);
            // The same fixed coordinates feed the last clicked location, the pushpin, the map
            // centre and the street-view URL below, so they have to be changed together to stay
            // consistent.
            var location = new Microsoft.Maps.MapControl.WPF.Location(48.8620944, 2.2885869);
            MainViewModel.Current.LastClickedMapLocation = location;
            MainViewModel.Current.StreetViewPushpin.Location = location;
            // The angle 133 matches the heading written in the URL below.
            MainViewModel.Current.StreetViewAngle = 133;
            MainViewModel.Current.Map.Center = location;
            MainViewModel.Current.Map.ZoomLevel = 16;
            // The pushpin gets its location before it is added to the map.
            MainViewModel.Current.Map.TryAddPushPin(MainViewModel.Current.StreetViewPushpin);
            MainViewModel.Current.StreetViewUrl = @"https://www.google.com/maps/@48.8620944,2.2885869,2a,75y,133.05h,89.58t/data=!3m6!1e1!3m4!1svnPPxEyT9gPub46yvm45hQ!2e0!7i13312!8i6656?entry=ttu";
            return;
          }
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenDatabaseView)
        {
          // Like the other main-window commands, the database view opens only when its command
          // allows it. The assistant is closed only in that case.
          if (MainViewModel.Current.OpenDatabaseViewCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.OpenDatabaseViewCommand.Execute(null);
            return;
          }
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenDeviceSelection)
        {
          // The device selector is owned by this view model's View rather than the main window.
          // The assistant is not closed, so it is still there when the selector returns.
          DeviceSelectorViewModel.ShowDialog(View, MainViewModel.Current, true);
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenCacheExplorer)
        {
          // Same pattern as the database view: check CanExecute, close the assistant, then
          // execute.
          if (MainViewModel.Current.OpenCacheExplorerViewCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.OpenCacheExplorerViewCommand.Execute(null);
            return;
          }
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenSmartFolders)
        {
          // Smart folders follow the same pattern: the assistant closes only if the command can
          // run.
          if (MainViewModel.Current.OpenSmartFolderViewCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.OpenSmartFolderViewCommand.Execute(null);
            return;
          }
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenHotelBrowser)
        {
          // The hotel map opens through its main-window command, again only when CanExecute allows
          // it.
          if (MainViewModel.Current.ShowHotelMapCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.ShowHotelMapCommand.Execute(null);
            return;
          }
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenShortCuts)
        {
          // The shortcuts page opens in the modal browser without closing the assistant. The flag
          // arguments and the trailing key are passed through unchanged.
          ModalBrowserView2.NavigateTo("https://www.tour-planner.example/tastaturbefehle", false, false, true, "OpenShortCuts");
          return;
        }

        // Any selection that did not return above ends up here, including DefineLocation. A fresh,
        // empty route point with index 1, the current home location and red as its colour serves
        // as the value the search dialog works on.
        var routePoint = new EditGpxRoutePointViewModel(new DorsaTia.Core.Gpx.GpxRoutePoint(), 1, MainViewModel.Current.SettingsViewModel.HomeLocation, System.Windows.Media.Color.FromRgb(255, 0, 0));
        var dialog = new LocationSearchView();
        dialog.Owner = View;
        // The search view model gets the dialog's own map control, the route point, null and the
        // current home location as its starting point.
        dialog.DataContext = new LocationSearchViewModel(dialog.locationSearchMap, routePoint, null, MainViewModel.Current.SettingsViewModel.HomeLocation);
        var result = dialog.ShowDialog();
        // ShowDialog returns a nullable bool, and only an explicit true counts as confirmation.
        // Cancelling or closing the window leaves the home settings as they were.
        if (result == true && dialog.DataContext.SelectedLocation != null)
        {
          // Both values are cleared only once a selection exists. Confirming the dialog with no
          // location selected leaves the saved home address and location untouched.
          MainViewModel.Current.SettingsViewModel.HomeAddress = null;
          MainViewModel.Current.SettingsViewModel.HomeLocation = null;

          if (dialog.DataContext.SelectedLocation != null)
          {
            MainViewModel.Current.SettingsViewModel.HomeAddress = dialog.DataContext.SelectedLocation.Name;
            // The code takes Coordinates index 0 as latitude and index 1 as longitude, so swapping
            // them would move the saved home location.
            var lat = dialog.DataContext.SelectedLocation.Point.Coordinates[0];
            var lon = dialog.DataContext.SelectedLocation.Point.Coordinates[1];
            // Each coordinate is formatted with the invariant culture, at least two integer digits
            // and seven decimals, joined by a comma and a space. For example, lat 47.5 and lon
            // 8.25 become "47.5000000, 08.2500000", with the longitude padded by the leading zero.
            MainViewModel.Current.SettingsViewModel.HomeLocation = lat.ToString("0,0.0000000", CultureInfo.InvariantCulture) + ", " + lon.ToString("0,0.0000000", CultureInfo.InvariantCulture);
            // Receivers get the address, the formatted text and a Location built from the
            // unrounded doubles. They can use the exact values rather than parsing the
            // seven-decimal string.
            Messenger.Default.Send(new UpdateHomeLocationMessage(MainViewModel.Current.SettingsViewModel.HomeAddress, MainViewModel.Current.SettingsViewModel.HomeLocation, new Microsoft.Maps.MapControl.WPF.Location(lat, lon)));
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from this dialog flow, including a null CloseAction, ends up here and is
        // only written to the trace output.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.Refresh failed: {0}", ex), "Error");
      }
    }

    public ICommand ShowVideoIndexCommand
    {
      get
      {
        return showVideoIndexCommand ?? (showVideoIndexCommand = new CommandHandler(() => ExecuteShowVideoIndexCommand(), () => true));
      }
    }

    /// <summary>
    /// executes ShowVideoIndexCommand
    /// </summary>
    private void ExecuteShowVideoIndexCommand()
    {
      try
      {
        // The tutorial assistant uses the same launch-dialog flow with three choices. Watching
        // online is the entry marked as the default.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_WatchOnline, Action = StartPageActionEnum.WatchOnline, IsDefault = true },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_JumpStart, Action = StartPageActionEnum.JumpStart },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_VideoSettings, Action = StartPageActionEnum.OpenSettingsVideo },
        };

        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_WatchTutorials, "https://www.tour-planner.example/2023/05/31/video-index", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenSettingsVideo)
        {
          // Here the settings message is sent before the assistant closes, the reverse of the
          // order in the getting-started handler.
          Messenger.Default.Send(new OpenSettingsMessage(SettingsActiveSectionEnum.RenderVideo));
          CloseAction.Invoke();
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.WatchOnline)
        {
          // Process.Start with a URL opens it with the system's default handler. The assistant
          // closes afterwards. No return follows, but the next check cannot match this action.
          Process.Start(@"https://www.youtube.com/playlist?list=PLCHXlteO_A6WqxE8ww3deSR10sHQ9-9pb");
          CloseAction.Invoke();
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.JumpStart)
        {
          // The jump-start dialog is shown modally over the main window with the flag set to
          // false. The assistant closes only after that dialog returns.
          JumpStartViewModel.ShowDialog(MainViewModel.GetMainWindow(), false);
          CloseAction.Invoke();
        }
      }
      catch (Exception ex)
      {
        // Failures from the video index flow, including Process.Start errors, are only traced.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecuteShowVideoIndexCommand failed: {0}", ex), "Error");
      }
    }

    public ICommand ImportTracksCommand
    {
      get
      {
        return importTracksCommand ?? (importTracksCommand = new CommandHandler(() => ExecuteImportTracksCommand(), () => true));
      }
    }

    /// <summary>
    /// executes ImportTracksCommand
    /// </summary>
    private void ExecuteImportTracksCommand()
    {
      try
      {
        // The import assistant offers USB import as the default, plus adding a track file and the
        // import/export settings.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_USBImport, Action = StartPageActionEnum.ImportViaUSB, IsDefault = true },          
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_AddTrack, Action = StartPageActionEnum.ImportGPXFile },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_OpenSettings, Action = StartPageActionEnum.OpenSettingsRouting },
        };

        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Label_ImportExport, "https://www.tour-planner.example/gpx-dateien-importieren", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        // This branch has no return, but the later checks compare against other enum values, so no
        // second action runs.
        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenSettingsRouting)
        {
          Messenger.Default.Send(new OpenSettingsMessage(SettingsActiveSectionEnum.ImportExport));
          CloseAction.Invoke();
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.ImportViaUSB)
        {
          // If the USB import cannot execute, nothing happens and the assistant stays open.
          if (MainViewModel.Current.ImportTracksViaUSB.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.ImportTracksViaUSB.Execute(null);
          }
          
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.ImportGPXFile)
        {
          // Adding tracks follows the same rule: the assistant closes only when the command can
          // execute.
          if (MainViewModel.Current.AddTracksCommand.CanExecute(null))
          {
            CloseAction.Invoke();
            MainViewModel.Current.AddTracksCommand.Execute(null);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors from the import commands are traced and otherwise dropped.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ImportTracksCommand failed: {0}", ex), "Error");
      }
    }

    public ICommand PlanRoutesCommand
    {
      get
      {
        return planRoutesCommand ?? (planRoutesCommand = new CommandHandler(() => ExecutePlanRoutesCommand(), () => true));
      }
    }

    /// <summary>
    /// executes PlanRoutesCommand
    /// </summary>
    private void ExecutePlanRoutesCommand()
    {
      try
      {
        // The route-planning assistant lists only settings and device selection. No entry is
        // marked as the default.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_OpenSettings, Action = StartPageActionEnum.OpenSettingsRouting },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_NavigationDevices, Action = StartPageActionEnum.OpenDeviceSelection },
        };
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_PlanRoutes, "https://www.tour-planner.example/routen-planen", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenDeviceSelection)
        {
          // Device selection returns without closing the assistant, as in the other handlers that
          // offer it.
          DeviceSelectorViewModel.ShowDialog(View, MainViewModel.Current, true);
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenSettingsRouting)
        {
          // The assistant closes before the routing-settings section is requested by message.
          CloseAction.Invoke();
          Messenger.Default.Send(new OpenSettingsMessage(SettingsActiveSectionEnum.Routing));
        }
      }
      catch (Exception ex)
      {
        // Failures are written to the trace output and the command simply ends.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecutePlanRoutesCommand failed: {0}", ex), "Error");
      }
    }

    public ICommand FindLocationsCommand
    {
      get
      {
        return findLocationsCommand ?? (findLocationsCommand = new CommandHandler(() => ExecuteFindLocationsCommand(), () => true));
      }
    }

    /// <summary>
    /// executes FindLocationsCommand
    /// </summary>
    private void ExecuteFindLocationsCommand()
    {
      try
      {
        // The location-finding assistant lists three external sites by fixed display text and a 3D
        // terrain viewer by resource text.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = "Google Earth", Action = StartPageActionEnum.OpenGoogleEarth },
          new StartPageActionViewModel() { DisplayName = "Google Maps", Action = StartPageActionEnum.OpenGoogleMaps },
          new StartPageActionViewModel() { DisplayName = "geocaching.com", Action = StartPageActionEnum.OpenGeoCaching },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_3DTerrainViewer, Action = StartPageActionEnum.Open3DTerrainViewer },
        };
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_FindLocations, "https://www.tour-planner.example/locations-finden", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        // CloseAction runs for every non-null selection before dispatch. The assistant is gone
        // even if the chosen helper throws afterwards.
        CloseAction.Invoke();

        // Each external site opens through a static helper call. The return ends the chain once
        // one helper has run.
        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenGoogleEarth)
        {
          GoogleEarthHelper.OpenGoogleEarth();          
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenGoogleMaps)
        {
          GoogleMapsHelper.OpenGoogleMaps();
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenGeoCaching)
        {
          GeoCachingHelper.OpenGeoCaching();
          return;
        }
        if (dataContext.SelectedAction.Action == StartPageActionEnum.Open3DTerrainViewer)
        {
          // The terrain viewer opens through a static call on its view model and needs no state
          // from here.
          Terrain3DViewModel.Open3DTerrainViewer();
        }
      }
      catch (Exception ex)
      {
        // Helper failures land here and are only traced.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecuteFindLocationsCommand failed: {0}", ex), "Error");
      }
    }

    public ICommand CreateVideosCommand
    {
      get
      {
        return createVideosCommand ?? (createVideosCommand = new CommandHandler(() => ExecuteCreateVideosCommand(), () => true));
      }
    }

    /// <summary>
    /// executes CreateVideosCommand
    /// </summary>
    private void ExecuteCreateVideosCommand()
    {
      try
      {
        // The video assistant offers a single choice, the video options.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Title_VideoOptions, Action = StartPageActionEnum.OpenVideoOptions },
        };
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_CreateVideos, "https://www.tour-planner.example/videos-erstellen", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        // The assistant closes before CanExecute is checked. If rendering cannot execute, it
        // closes and nothing else opens.
        CloseAction.Invoke();

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenVideoOptions)
        {
          if (MainViewModel.Current.RenderVideoCommand.CanExecute(null))
          {
            // The render command runs with a null parameter, as the other main-window commands do.
            MainViewModel.Current.RenderVideoCommand.Execute(null);
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from the render command is traced only.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecuteCreateVideosCommand failed: {0}", ex), "Error");
      }
    }

    public ICommand TomTomCalimotoMRACommand
    {
      get
      {
        return tomTomCalimotoMRACommand ?? (tomTomCalimotoMRACommand = new CommandHandler(() => ExecuteTomTomCalimotoMRACommand(), () => true));
      }
    }

    /// <summary>
    /// executes TomTomCalimotoMRACommand
    /// </summary>
    private void ExecuteTomTomCalimotoMRACommand()
    {
      try
      {
        // Display names here are fixed strings rather than resources. Each one maps through its
        // enum value to a host name in the branches below, so the order of this list does not
        // affect which site is chosen.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = "OpenStreetMap", Action = StartPageActionEnum.OpenOpenStreetMap },
          new StartPageActionViewModel() { DisplayName = "TomTom Plan", Action = StartPageActionEnum.OpenTomTomPlan },
          new StartPageActionViewModel() { DisplayName = "Calimoto", Action = StartPageActionEnum.OpenCalimoto },
          new StartPageActionViewModel() { DisplayName = "MyRoute-app", Action = StartPageActionEnum.OpenMRA },
          new StartPageActionViewModel() { DisplayName = "Kurviger", Action = StartPageActionEnum.OpenKurviger },
          new StartPageActionViewModel() { DisplayName = "Komoot", Action = StartPageActionEnum.OpenKomoot },
          new StartPageActionViewModel() { DisplayName = "ADAC", Action = StartPageActionEnum.OpenADAC },
          new StartPageActionViewModel() { DisplayName = "ROUTE YOU", Action = StartPageActionEnum.OpenRouteYou },
          new StartPageActionViewModel() { DisplayName = "Wikiloc", Action = StartPageActionEnum.OpenWikiLoc },
          new StartPageActionViewModel() { DisplayName = "Overpass Turbo", Action = StartPageActionEnum.OpenOverpassTurbo },
        };
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, "TomTom - Calimoto - MRA", "https://www.tour-planner.example/tomtom-calimoto-mra", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        // As in the location assistant, the assistant closes for any selection before the matching
        // branch runs.
        CloseAction.Invoke();

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenTomTomPlan)
        {
          // Each branch only broadcasts a SelectedInfoSiteChangedMessage carrying a host name.
          // Whatever listens for that message decides how the site is shown.
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("plan.tomtom.com"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenCalimoto)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("calimoto.com"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenMRA)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.myrouteapp.com"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenOverpassTurbo)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("overpass-turbo.eu"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenKurviger)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.kurviger.de"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenKomoot)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.komoot.de"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenADAC)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("maps.adac.de"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenRouteYou)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.routeyou.com"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenWikiLoc)
        {
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.wikiloc.com"));
          return;
        }

        if (dataContext.SelectedAction.Action == StartPageActionEnum.OpenOpenStreetMap)
        {
          // The first entry in the list is checked last. The order of the branches does not
          // matter, because each enum value matches exactly one branch.
          Messenger.Default.Send(new SelectedInfoSiteChangedMessage("www.openstreetmap.org"));
          return;
        }

      }
      catch (Exception ex)
      {
        // Messenger failures are traced and otherwise ignored.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecuteTomTomCalimotoMRACommand failed: {0}", ex), "Error");
      }
    }

    public ICommand ShareAdventuresCommand
    {
      get
      {
        return shareAdventuresCommand ?? (shareAdventuresCommand = new CommandHandler(() => ExecuteShareAdventuresCommand(), () => true));
      }
    }

    /// <summary>
    /// executes ShareAdventuresCommand
    /// </summary>
    private void ExecuteShareAdventuresCommand()
    {
      try
      {
        // The sharing assistant offers the license view, device selection and online management.
        var window = new StartPageLaunchView();
        var actions = new List<StartPageActionViewModel>
        {
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_AddLicense, Action = StartPageActionEnum.OpenManageLicenseView },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_NavigationDevices, Action = StartPageActionEnum.OpenDeviceSelection },
          new StartPageActionViewModel() { DisplayName = Properties.Resources.Text_OpenCloudServices, Action = StartPageActionEnum.OpenOnlineManagement },
        };
        var dataContext = new StartPageLaunchViewModel(MainViewModel.Current, Properties.Resources.Text_ShareAdventures, "https://www.tour-planner.example/abenteuer-teilen", actions);
        window.Owner = MainViewModel.GetMainWindow();
        window.DataContext = dataContext;
        window.ShowDialog();

        if (dataContext.SelectedAction == null)
          return;

        // A switch replaces the if chain here. A selection that matches no case does nothing.
        switch (dataContext.SelectedAction.Action)
        {
          case StartPageActionEnum.OpenManageLicenseView:
            {
              // Unlike the same choice in the getting-started assistant, this path closes the
              // assistant before opening the license view.
              CloseAction.Invoke();
              MainViewModel.Current.SettingsViewModel.ExecuteManageLicenseInternal();
              break;
            }

          case StartPageActionEnum.OpenDeviceSelection:
            {
              // The device selector opens over this view and the assistant stays open.
              DeviceSelectorViewModel.ShowDialog(View, MainViewModel.Current, true);
              break;
            }

          case StartPageActionEnum.OpenOnlineManagement:
            {
              // In the free edition, a Yes/No message box is shown instead of online management.
              // Only Yes opens the product help page, and the assistant stays open either way.
              if (LicenseManager.Current.IsFreeEdition)
              {
                var messageResult = MessageBoxEx.Show(MainViewModel.GetMainWindow(), Properties.Resources.Error_CloudServicesNotAvailable,
                                                                                      Properties.Resources.Text_ProLicense,
                                                                                      MessageBoxButton.YesNo,
                                                                                      MessageBoxImage.Asterisk);
                if (messageResult == MessageBoxResult.Yes)
                  HelpManager.DisplayHelpTopic("https://www.tour-planner.example/produkt/pro-edition");                
              }
              else
                if (MainViewModel.Current.IsOnlineManagementEnabled)
                {
                  CloseAction.Invoke();
                  OnlineManagementViewModel.Show();
                }

              break;
            }
        }

       
      }
      catch (Exception ex)
      {
        // Message box, license and online management failures all end here as trace output.
        Trace.WriteLine(string.Format("StartPageAssistantViewModel.ExecuteShareAdventuresCommand failed: {0}", ex), "Error");
      }
    }

    #endregion Commands
  }
}
