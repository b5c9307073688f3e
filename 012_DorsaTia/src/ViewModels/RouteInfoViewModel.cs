/*
 * Shows summary information for the current route: start, end, duration and arrival texts, file
 * name, editable name and description, hashtags, and the distance to a clicked map point. Almost
 * every trigger (route messages, the CurrentRoute setter, enabling) goes through
 * RefreshRouteInfos, which restarts a 300 ms DispatcherTimer, so a burst of changes leads to one
 * RefreshRouteInfosCore run. That run either clears the bindable properties or copies them from
 * CurrentRoute. The OnPropertyChanged override chains the dependent notifications and writes
 * edited Name and Description back to the route. Each command's can-execute check requires that
 * MainViewModel is not rendering video, and most commands just send a message carrying
 * CurrentRoute.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
  public class RouteInfoViewModel : ViewModelBase
  {
    #region Constructor

    /// <summary>
    /// The main-window constructor starts disabled, so no refresh does work until IsEnabled becomes
    /// true. Of the seven subscriptions, all except instant sharing and map clicks only schedule a
    /// debounced refresh.
    /// </summary>
    public RouteInfoViewModel(MainViewModel mainViewModel)
    {
      MainViewModel = mainViewModel;
      IsEnabled = false;
      Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
      Messenger.Default.Register<RoutingUnitChangedMessage>(this, OnRoutingUnitChanged);
      Messenger.Default.Register<RouteChangedMessage>(this, OnRouteChanged);
      Messenger.Default.Register<RoutePointItemsChangedMessage>(this, OnRoutePointItemsChanged);
      Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
      Messenger.Default.Register<InstantSharingChangedMessage>(this, OnInstantSharingChanged);
      Messenger.Default.Register<MapClickedMessage>(this, OnMapClicked);
    }

    /// <summary>
    /// The analysis constructor subscribes only to route and routing-unit changes, so this instance
    /// ignores map clicks, sharing toggles and selection changes. MainViewModel is still taken from
    /// the parent because the refresh and the commands read it.
    /// </summary>
    public RouteInfoViewModel(AnalysisViewModel analysisViewModel)
    {
      AnalysisViewModel = analysisViewModel;
      MainViewModel = AnalysisViewModel.Parent;
      IsEnabled = false;
      Messenger.Default.Register<RouteChangedMessage>(this, OnRouteChanged);
      Messenger.Default.Register<RoutingUnitChangedMessage>(this, OnRoutingUnitChanged);
    }

    #region Handler

    /// <summary>
    /// Shows the distance along the calculated points from the route start to the clicked point, in
    /// the configured routing unit. It needs at least two route points and existing calculated
    /// points. Any case that finds no usable point falls through and clears the info.
    /// </summary>
    private void OnMapClicked(MapClickedMessage message)
    {
      try
      {
        if (CurrentRoute != null)
        {
          if (CurrentRoute.RoutePoints.Count > 1 && CurrentRoute.HasCalculatedPoints)
          {
            List<GpxRoutePoint> calculatedRoutePoints = CurrentRoute.CalculatedPoints.ToList();

            var clickedRoutePoint = RoutePointHelper.TryGetFirstMatchingRoutePoint(message.Location, calculatedRoutePoints);
            // IndexOf returns -1 for a missing point, which becomes 0 here, and the first point
            // becomes 1. The check below therefore accepts only the second point onward.
            int clickedRoutePointIndex = calculatedRoutePoints.IndexOf(clickedRoutePoint) + 1;

            if (clickedRoutePoint != null && clickedRoutePointIndex > 1)
            {
              var distanceUpToClickedRoutePoint = GpxPointHelper.GetTotalDistance(calculatedRoutePoints, clickedRoutePoint);

              var factor = (Settings.Default.RoutingUnit == "mi") ? DorsaTia.Core.Helpers.TrackPunktInfo.KmInMeilen : 1; // Conversion of km to mi if needed
              distanceUpToClickedRoutePoint *= factor;
              // Math.Round uses banker's rounding to two decimals. For example, 12.3456 with unit
              // "km" gives "12.35 km".
              ClickedRoutePointInfo = $"{Math.Round(distanceUpToClickedRoutePoint, 2)} {Settings.Default.RoutingUnit}";
              // Returning here skips the clearing below, which is reserved for the cases with no
              // usable point.
              return;
            }
          }
        }

        ClickedRoutePointInfo = null;
      }
      catch (Exception ex)
      {
        // On an exception ClickedRoutePointInfo keeps whatever value it had before, and the error
        // only goes to Trace under the "Error" category.
        Trace.WriteLine($"RouteInfoViewModel.OnMapClicked failed: {ex}", "Error");
      }
    }

    private void OnInstantSharingChanged(InstantSharingChangedMessage message)
    {
      // This value gates InstantShareRouteCommand, but every RefreshRouteInfosCore run overwrites
      // it again from the OneDrive setting.
      IsInstantSharingEnabled = message.IsInstantSharingEnabled;
    }

    private void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
    {
      RefreshRouteInfos();
    }

    private void OnRoutingUnitChanged(RoutingUnitChangedMessage message)
    {
      RefreshRouteInfos();
    }

    private void OnRouteChanged(RouteChangedMessage message)
    {
      RefreshRouteInfos();
    }

    private void OnRoutePointItemsChanged(RoutePointItemsChangedMessage message)
    {
      RefreshRouteInfos();
    }

    private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
    {
      RefreshRouteInfos();
    }

    /// <summary>
    /// True only when a route with at least one point exists. It guards the write-back of Name and
    /// Description in OnPropertyChanged.
    /// </summary>
    private bool HatAnzeigbarePunkte
    {
      get => CurrentRoute != null && CurrentRoute.RoutePoints != null && CurrentRoute.RoutePoints.Count > 0;
    }

    #endregion

    #endregion

    #region Properties

    public MainViewModel MainViewModel { get; }

    private AnalysisViewModel AnalysisViewModel { get; }

    private RouteViewModel currentRoute;
    public RouteViewModel CurrentRoute
    {
      get => currentRoute;
      set => SetProperty(ref currentRoute, value);
    }

    /// <summary>
    /// Returns 0 when there is no route or no point list. It is computed on read, so it is notified
    /// explicitly whenever CurrentRoute changes.
    /// </summary>
    public int RoutePoints
    {
      get
      {
        if (CurrentRoute?.RoutePoints == null)
        {
          return 0;
        }

        return CurrentRoute.RoutePoints.Count;
      }
    }


    /// <summary>
    /// Every notification raised by name passes through here before the base call. Enabling
    /// schedules a refresh, while disabling does nothing extra. Display texts are re-notified
    /// whenever their source value changes.
    /// </summary>
    public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (propertyName == nameof(IsEnabled))
      {
        if (IsEnabled)
        {
          RefreshRouteInfos();
        }
      }

      if (propertyName == nameof(Name))
      {
        if (HatAnzeigbarePunkte)
        {
          // RefreshRouteInfosCore also sets Name from CurrentRoute, and that assignment comes back
          // through here and writes the same value to the route.
          CurrentRoute.Name = Name;
        }
      }

      if (propertyName == nameof(Description))
      {
        if (HatAnzeigbarePunkte)
        {
          CurrentRoute.Description = Description;
        }
      }

      if (propertyName == nameof(CurrentRoute))
      {
        // The refresh is debounced, but the point count is notified immediately.
        RefreshRouteInfos();
        OnPropertyChanged(nameof(RoutePoints));
      }

      if (propertyName == nameof(Start))
      {
        OnPropertyChanged(nameof(StartDisplayText));
      }

      if (propertyName == nameof(End))
      {
        OnPropertyChanged(nameof(EndDisplayText));
      }

      if (propertyName == nameof(Duration))
      {
        OnPropertyChanged(nameof(DurationDisplayText));
      }

      if (propertyName == nameof(DurationWithTraffic))
      {
        OnPropertyChanged(nameof(DurationWithTrafficDisplayText));
      }

      base.OnPropertyChanged(propertyName);
    }

    #endregion

    #region PublicProperties

    public string StartDisplayText
    {
      get
      {
        if (Start.HasValue)
        {
          return Start.Value.ToString("dd.MM.yyyy HH:mm");
        }

        // The placeholder keeps the same shape as the "dd.MM.yyyy HH:mm" format when no start is
        // known.
        return "--.--.---- --:--";
      }
    }

    public string EndDisplayText
    {
      get => TimeCalculationsHelper.GetDisplayTextFromDateTime(End, "--.--.---- --:--", false);
    }

    public string DurationDisplayText
    {
      get => TimeCalculationsHelper.GetDisplayTextFromTimeSpan(Duration, "--:--", false);
    }

    public string DurationWithTrafficDisplayText
    {
      get => TimeCalculationsHelper.GetDisplayTextFromTimeSpan(DurationWithTraffic, "--:--", false);
    }

    /// <summary>
    /// Read live from the route and never stored here, so it must be notified by hand, as the End
    /// setter and the refresh do.
    /// </summary>
    public DateTime? Arrival
    {
      get => CurrentRoute?.Arrival;
    }

    public string ArrivalDisplayText
    {
      get => TimeCalculationsHelper.GetDisplayTextFromDateTime(CurrentRoute?.Arrival, "--.--.---- --:--", false);
    }

    #endregion

    #region 'Refresh stuff'

    public void Refresh(RouteViewModel currentRoute)
    {
      CurrentRoute = currentRoute;
    }

    DispatcherTimer refreshTimer;
    /// <summary>
    /// Created lazily on the first read. A DispatcherTimer raises Tick on the dispatcher of the
    /// thread that created it, so RefreshRouteInfosCore runs there.
    /// </summary>
    public DispatcherTimer RefreshTimer
    {
      get
      {
        if (refreshTimer == null)
        {
          refreshTimer = new DispatcherTimer();
          refreshTimer.Interval = TimeSpan.FromMilliseconds(300);
          refreshTimer.Tick += RefreshTimer_Tick;
        }
        return refreshTimer;
      }
    }

    private void RefreshTimer_Tick(object sender, EventArgs e)
    {
      // Stopping first makes each burst end in a single core run instead of one run every 300 ms.
      RefreshTimer.Stop();
      RefreshRouteInfosCore();
    }

    /// <summary>
    /// Steuert das Aktualisieren der Route-Infos verzögert, erst 300ms nach dem letzten Aufruf.
    /// Damit wird verhindert, dass bei fortlaufenden Änderungen (z.B. im Zeitabstand unter 300ms) kontinuierlich nachgefragt wird,
    /// ob die Berechnung inzwischen abgeschlossen ist.
    /// Eine Berechnung stößt dann nur an, wenn eine gewisse Wartezeit um ist.
    /// </summary>
    public void RefreshRouteInfos()
    {
      // Calls at 0, 100 and 250 ms each restart the countdown, so the core runs once, at about 550
      // ms.
      if (RefreshTimer.IsEnabled)
      {
        RefreshTimer.Stop();
      }

      RefreshTimer.Start();
    }

    /// <summary>
    /// Achtung: Diese Methode bitte nicht direkt aufrufen. Nutzen Sie stattdessen `RefreshRouteInfos()`.
    /// Diese Methode wird von der `RefreshRouteInfos()` Methode beim Stop des Timers aufgerufen.
    /// </summary>
    public void RefreshRouteInfosCore()
    {
      // While either editor is calculating a route, the refresh is dropped, not postponed. Another
      // trigger is needed after the calculation ends.
      if (MainViewModel.RouteEditor.IsCalculateRouteActive || MainViewModel.Allanex.IsCalculateRouteActive)
      {
        return;
      }

      try
      {
        // This resets the sharing flag from the setting on every run, replacing any value set by
        // an InstantSharingChangedMessage.
        IsInstantSharingEnabled = Settings.Default.IsInstantSharingEnabledOneDrive;

        // For a missing route or zero points, all displayed values are cleared, the file name
        // shows the unsaved-route text, and saving is hidden.
        if (CurrentRoute == null || CurrentRoute.RoutePoints == null || CurrentRoute.RoutePoints.Count == 0)
        {
          IsVisible = false;
          Start = null;
          End = null;
          Duration = null;
          Description = null;

          Distance = string.Empty;
          MaximumSpeed = string.Empty;
          AverageSpeed = string.Empty;
          Points = string.Empty;
          FileName = Resources.Text_UnsavedRoute;

          IsSaveRouteVisible = false;
          HashTags = null;

          // Arrival and its text read from CurrentRoute, so they are notified explicitly after
          // clearing.
          OnPropertyChanged(nameof(Arrival));
          OnPropertyChanged(nameof(ArrivalDisplayText));
        }
        else
        {
          if (CurrentRoute == null)
          {
            return;
          }

          // Verhindern, dass mehrere Aufrufe gleichzeitig versuchen,
          // die Statistiken bzw. ETAs berechnen zu wollen.
          lock (CurrentRoute)
          {
            // Saving stays hidden on every early return below and becomes visible only when the
            // whole refresh completes.
            IsSaveRouteVisible = false;

            // A disabled instance stops here. Setting IsEnabled to true later schedules the
            // refresh again through OnPropertyChanged.
            if (!IsEnabled || CurrentRoute == null)
            {
              return;
            }

            // If the route reports itself invalid while the panel is visible, the values shown
            // from the previous run stay unchanged.
            if (IsVisible && CurrentRoute != null && !CurrentRoute.IsValid)
            {
              return;
            }

            // The returned task is neither awaited nor observed, so the code below, including the
            // RouteMetrics notification, runs whether or not the calculation has finished.
            CurrentRoute?.CalculateMetricsAsync();

            if (!string.IsNullOrEmpty(CurrentRoute?.GpxSourceFilePath))
            {
              // A cached GPX file shows a generic resource text instead of its path; any other
              // source file shows its full path.
              var file = CachedFileHelper.IsCachedFile(CurrentRoute.GpxSourceFilePath);
              if (file)
              {
                FileName = Resources.Text_CachedGPXRoute;
              }
              else
              {
                FileName = CurrentRoute.GpxSourceFilePath;
              }
            }
            else
            {
              FileName = Resources.Text_UnsavedRoute;
            }

            if (CurrentRoute != null)
            {
              if (CurrentRoute.RoutePoints != null)
              {
                // A null name or description becomes an empty string, so the text boxes never
                // receive null from here.
                Name = CurrentRoute.Name ?? "";
                Description = CurrentRoute.Description ?? "";
              }

              Start = CurrentRoute.Start;
              End = CurrentRoute.End;
              // Assigning the durations also re-notifies IsDurationWithTrafficVisible through both
              // setters.
              Duration = CurrentRoute.DurationWithPause;
              DurationWithTraffic = CurrentRoute.DurationWithTrafficWithPause;
              HashTags = CurrentRoute.HashTags;
            }

            OnPropertyChanged(nameof(RouteMetrics));

            OnPropertyChanged(nameof(Arrival));
            OnPropertyChanged(nameof(ArrivalDisplayText));

            IsSaveRouteVisible = true;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// For example, (3.14159, 1, "km") gives "3.1 km", and a null value gives an empty string
    /// rather than a placeholder.
    /// </summary>
    private string FormatNullableDouble(double? nullableDouble, int decimals, string unit)
    {
      if (nullableDouble.HasValue)
      {
        return $"{Math.Round(nullableDouble.Value, decimals)} {unit}";
      }

      return string.Empty;
    }

    /// <summary>
    /// If any route point lacks a calculated route, the raw point count is returned. Otherwise the
    /// sum of the calculated routes' point counts is returned. For example, three calculated points
    /// whose routes have 10, 12 and 8 points give 0 + 30 = 30.
    /// </summary>
    private int TotalWayPoints
    {
      get
      {
        if (CurrentRoute?.RoutePoints?.Count == 0)
        {
          return 0;
        }

        if (CurrentRoute.RoutePoints.Any(w => !w.HasCalculatedRoute))
        {
          return CurrentRoute.RoutePoints.Count;
        }

        return CurrentRoute.RoutePoints.Count(r => !r.HasCalculatedRoute) + CurrentRoute.RoutePoints.Where(r => r.HasCalculatedRoute).Select(r => r.CurrentCalculatedRoute).Sum(c => c.RoutePoints.Count);
      }
    }
    #endregion

    #region PublicPropertiesToBind

    public DateTime DateTimeMinimum
    {
      // Evaluated on every read and never notified, so a binding sees the time of its last read.
      get => DateTime.Now.ToLocalTime();
    }

    private bool isEnabled;
    public bool IsEnabled
    {
      get => isEnabled;
      set => SetProperty(ref isEnabled, value);
    }

    private bool isVisible;
    public bool IsVisible
    {
      get => isVisible;
      set => SetProperty(ref isVisible, value);
    }

    private bool isInstantSharingEnabled;
    public bool IsInstantSharingEnabled
    {
      get => isInstantSharingEnabled;
      set => SetProperty(ref isInstantSharingEnabled, value);
    }

    private bool isSaveRouteVisible;
    public bool IsSaveRouteVisible
    {
      get => isSaveRouteVisible;
      set => SetProperty(ref isSaveRouteVisible, value);
    }

    public bool IsDurationWithTrafficVisible
    {
      get
      {
        if (Duration != null)
        {
          if (DurationWithTraffic != null)
          {
            // True only when the two durations differ by more than one second. For example, 3600 s
            // against 3600.5 s gives false, and 3600 s against 3720 s gives true.
            return Math.Abs((Duration.Value.TotalSeconds - DurationWithTraffic.Value.TotalSeconds)) > 1;
          }
        }

        return false;
      }
    }

    private string fileName;
    public string FileName
    {
      get => fileName;
      set => SetProperty(ref fileName, value);
    }

    private string name;
    public string Name
    {
      get => name;
      set => SetProperty(ref name, value);
    }

    private string description;
    public string Description
    {
      get => description;
      set => SetProperty(ref description, value);
    }

    private DateTime? start;
    public DateTime? Start
    {
      get => start;
      set => SetProperty(ref start, value);
    }

    private DateTime? end;
    public DateTime? End
    {
      get => end;
      set
      {
        // Arrival is notified here even though it reads from CurrentRoute rather than from this
        // field.
        SetProperty(ref end, value);
        OnPropertyChanged(nameof(Arrival));
      }
    }

    private TimeSpan? duration;
    public TimeSpan? Duration
    {
      get => duration;
      set
      {
        SetProperty(ref duration, value);
        // Visibility depends on both durations, so each of the two setters notifies it.
        OnPropertyChanged(nameof(IsDurationWithTrafficVisible));
      }
    }

    private TimeSpan? durationWithTraffic;
    public TimeSpan? DurationWithTraffic
    {
      get => durationWithTraffic;
      set
      {
        SetProperty(ref durationWithTraffic, value);
        OnPropertyChanged(nameof(IsDurationWithTrafficVisible));
      }
    }

    private string distance;
    public string Distance
    {
      get => distance;
      set => SetProperty(ref distance, value);
    }

    private string averageSpeed;
    public string AverageSpeed
    {
      get => averageSpeed;
      set => SetProperty(ref averageSpeed, value);
    }

    private string maximumSpeed;
    public string MaximumSpeed
    {
      get => maximumSpeed;
      set => SetProperty(ref maximumSpeed, value);
    }

    private string points;
    public string Points
    {
      get => points;
      set => SetProperty(ref points, value);
    }

    private string clickedRoutePointInfo;
    public string ClickedRoutePointInfo
    {
      get => clickedRoutePointInfo;
      set => SetProperty(ref clickedRoutePointInfo, value);
    }

    private string hashTags;
    public string HashTags
    {
      get => hashTags;
      set => SetProperty(ref hashTags, value);
    }

    /// <summary>
    /// This passes through the route's own metrics object, and it is null when there is no route.
    /// </summary>
    public RouteMetricsViewModel RouteMetrics { get => CurrentRoute?.RouteMetrics; }

    public bool HasValidRouteMetrics { get => CurrentRoute?.RouteMetrics.IsValid ?? false; }
    #endregion

    #region Commands

    #region ShowRouteDescriptionCommand

    ICommand showRouteDescriptionCommand;
    public ICommand ShowRouteDescriptionCommand
    {
      get
      {
        // Each command is created once and cached. Its can-execute lambda reads the current state
        // each time it is queried.
        return showRouteDescriptionCommand ?? (showRouteDescriptionCommand = new CommandHandler(() => ExecuteShowRouteDescriptionCommand(), () =>
        {
          return !MainViewModel.IsRenderVideoActive && CurrentRoute != null;
        }));
      }
    }

    private void ExecuteShowRouteDescriptionCommand()
    {
      Messenger.Default.Send(new DisplayTrackOrRouteDescriptionMessage(true, CurrentRoute));
    }

    #endregion

    #region ShowItineraryItemsCommand

    ICommand showItineraryItemsCommand;
    public ICommand ShowItineraryItemsCommand
    {
      get
      {
        return showItineraryItemsCommand ?? (showItineraryItemsCommand = new CommandHandler(() => ExecuteShowItineraryItemsCommand(), () =>
        {
          return !MainViewModel.IsRenderVideoActive && CurrentRoute?.HasItineraryItems == true;
        }));
      }
    }

    private void ExecuteShowItineraryItemsCommand()
    {
      Messenger.Default.Send(new DisplayItineraryItemsMessage(true, CurrentRoute));
    }

    #endregion

    #region SaveRouteCommand

    ICommand saveRouteCommand;
    public ICommand SaveRouteCommand
    {
      get
      {
        return saveRouteCommand ?? (saveRouteCommand = new CommandHandler(() => ExecuteSaveRouteCommand(), () =>
        {
          // Only a cached route can be saved from here.
          return CurrentRoute != null && CurrentRoute.IsCachedRoute && !MainViewModel.IsRenderVideoActive;
        }));
      }
    }

    private void ExecuteSaveRouteCommand()
    {
      Messenger.Default.Send(new SaveRouteRequestedMessage(CurrentRoute));
    }

    #endregion

    #region InstantShareRouteCommand

    ICommand instantShareRouteCommand;
    public ICommand InstantShareRouteCommand
    {
      get
      {
        return instantShareRouteCommand ?? (instantShareRouteCommand = new CommandHandler(() => ExecuteInstantShareRouteCommand(), () =>
        {
          return IsInstantSharingEnabled && !MainViewModel.IsRenderVideoActive && CurrentRoute != null;
        }));
      }
    }

    private void ExecuteInstantShareRouteCommand()
    {
      Messenger.Default.Send(new InstantShareRouteMessage(CurrentRoute));
    }

    #endregion

    #region RefreshMetricsCommand

    ICommand refreshMetricsCommand;
    public ICommand RefreshMetricsCommand
    {
      get
      {
        return refreshMetricsCommand ?? (refreshMetricsCommand = new CommandHandler(() => ExecuteRefreshMetricsCommand(), () =>
        {
          return !MainViewModel.IsRenderVideoActive && CurrentRoute != null;
        }));
      }
    }

    private void ExecuteRefreshMetricsCommand()
    {
      if (CurrentRoute != null)
      {
        if (CurrentRoute.HasCalculatedPoints)
        {
          // ToList copies only the sequence, not the points, so each calculated point's Elevation
          // is actually cleared. The metrics are reset before the refresh message goes out.
          CurrentRoute.CalculatedPoints.ToList().ForEach(p => p.Elevation = null);
        }

        CurrentRoute.RouteMetrics.Reset();

        Messenger.Default.Send(new RefreshRouteMetricsMessage(CurrentRoute));
      }
    }

    #endregion

    #region CloseCommand

    ICommand closeCommand;
    public ICommand CloseCommand
    {
      get
      {
        return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () =>
        {
          return !MainViewModel.IsRenderVideoActive;
        }));
      }
    }

    private void ExecuteCloseCommand()
    {
      // Closing reuses the main view model's ShowInfosCommand and silently does nothing when that
      // command cannot execute.
      if (MainViewModel.ShowInfosCommand.CanExecute(null))
      {
        MainViewModel.ShowInfosCommand.Execute(null);
      }
    }

    #endregion

    #region OpenInspectorCommand

    ICommand openInspectorCommand;
    public ICommand OpenInspectorCommand
    {
      get
      {
        return openInspectorCommand ?? (openInspectorCommand = new CommandHandler(() => ExecuteOpenInspectorCommand(), () =>
        {
          return !MainViewModel.IsRenderVideoActive && CurrentRoute != null && CurrentRoute.HasRouteMetrics;
        }));
      }
    }

    private void ExecuteOpenInspectorCommand()
    {
      try
      {
        // Failures while toggling the inspector are only traced, so the command never throws into
        // the UI.
        MainViewModel.ToggleInspector();
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"RouteInfoViewModel.ExecuteOpenInspectorCommand failed: {ex}", "Error");
      }
    }

    #endregion

    #endregion
  }
}
