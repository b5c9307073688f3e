/*
 * Runs side effects for each property change of the main view model, then passes the name on to
 * the base class. Each block compares the property name with one property and then updates what
 * depends on it: it raises notifications for derived properties, pushes values into child view
 * models and helpers, saves settings, sends messenger messages, and resizes the map, splitter and
 * browser rows. Many blocks assign other properties, so one change can cascade through several
 * blocks. Exceptions from the main block are shown in an error box, and the quick-routing block
 * and the base call still run after that.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region protected methods
        /// <summary>
        /// The method is async void so it can await UpdateStreetView for clicked map locations.
        /// Callers do not wait for it, so when that await does not finish at once, the rest of the
        /// method runs later, including the base notification.
        /// </summary>
        public override async void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (propertyName == nameof(IsFreeEditionProperty))
                {
                    // Only a switch to the paid edition does anything here. The last pro map mode
                    // saved in settings is then restored, if there is one.
                    if (!IsFreeEditionProperty)
                    {
                        if (!string.IsNullOrEmpty(Settings.Default.LastActiveProMapMode))
                        {
                            // The mode is matched by comparing each enum value's name with the
                            // saved string. If no name matches, FirstOrDefault returns null and
                            // nothing is restored.
                            MapModeViewModel mvm = MapModesViewModel.Modes.FirstOrDefault(mode => mode.MapModeEnum.ToString() == Settings.Default.LastActiveProMapMode);
                            if (mvm != null)
                            {
                                if (mvm.MapModeEnum != MapMode)
                                {
                                    // The saved name is cleared only when a switch actually
                                    // happens. If the saved mode is already active, the setting is
                                    // left as it is.
                                    Settings.Default.LastActiveProMapMode = null;
                                    SetMapMode(mvm.MapModeEnum, true);
                                }
                            }
                        }
                    }
                }

                if (propertyName == nameof(CurrentRoute) || propertyName == nameof(CurrentTrack))
                {
                    // Whether alternative routes can be shown depends on both the current route
                    // and the current track, so either change re-evaluates it.
                    OnPropertyChanged(nameof(IsDisplayAlternativeRoutesEnabled));
                }

                if (propertyName == nameof(IsOfflineModeActive))
                {
                    // The resolver keeps its own copy of the offline flag, so later waypoint
                    // lookups use the new mode.
                    WayPointResolver.IsOfflineModeActive = IsOfflineModeActive;
                }

                if (propertyName == nameof(ShapingPointOption))
                {
                    OnPropertyChanged(nameof(IsShapingAvailable));
                    OnPropertyChanged(nameof(AutoShapingInfo));

                    // Without a current route, only the two notifications above are raised.
                    // Otherwise the route is reshaped in place and drawn again, so the map shows
                    // the new shaping points.
                    if (CurrentRoute != null)
                    {
                        CurrentRoute.DoAutoShaping();
                        DisplayRouteOnMap(currentRoute, true, false);
                    }
                }

                if (propertyName == nameof(IsRangeMarkerEnabled))
                {
                    UpdateRangeMarker();
                }

                if (propertyName == nameof(IsClipboardMonitorEnabled))
                {
                    SetClipboardMonitorStatus(IsClipboardMonitorEnabled);
                }

                if (propertyName == nameof(IsSharingActive))
                {
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                }

                if (propertyName == nameof(HashTagFilter))
                {
                    UpdateHashtagFilter();
                }

                if (propertyName == nameof(IsMultipleModelessWindowsEnabled))
                {
                    WindowObserver.Current.Refresh();
                }

                if (propertyName == nameof(IsProgressInfoVisible))
                {
                    // Only hiding the progress info brings the main window forward. Showing it
                    // does not.
                    if (!IsProgressInfoVisible)
                    {
                        BringMainWindowToFront();
                    }
                }

                if(propertyName == nameof(IsExternalStreetViewActive))
                {
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                }

                if (propertyName == nameof(IsFullScreen))
                {
                    // The message carries the property name and a flag. For full screen the flag
                    // is IsFullScreen itself, and TitleRowHeight is recomputed because it depends
                    // on it.
                    Messenger.Default.Send(new CollapseMessage(nameof(IsFullScreen), IsFullScreen));
                    OnPropertyChanged(nameof(TitleRowHeight));
                }

                if (propertyName == nameof(IsSideMenuVisible))
                {
                    // Unlike the full-screen message, this flag is negated. A visible side menu
                    // sends false and a hidden one sends true.
                    Messenger.Default.Send(new CollapseMessage(nameof(IsSideMenuVisible), !IsSideMenuVisible));
                }

                if (propertyName == nameof(IsMainMenuEnabled))
                {
                    OnPropertyChanged(nameof(TitleRowHeight));
                }

                if (propertyName == nameof(UIZoomFactor))
                {
                    // The zoom is applied and saved only once Parent is set. Before that, a change
                    // only updates the property. The map is refreshed before the window is
                    // rescaled, and the map elements, the mouse-action popup width and the message
                    // receivers follow after the value is saved.
                    if (Parent != null)
                    {
                        Map.ForceRefresh();
                        Parent.SetScaleFactor(Parent, UIZoomFactor);

                        Settings.Default.UIZoomFactor = UIZoomFactor;
                        Settings.Default.Save();
                        RefreshMapElements(true);
                        RouteEditor.MouseActions.OnPropertyChanged(nameof(MouseActionsViewModel.PopupWidth));
                        Messenger.Default.Send(new UIZoomFactorChangedMessage(UIZoomFactor));
                    }
                }

                if (propertyName == nameof(StreetViewUrl))
                {
                    // An invalid URL is replaced by one built from the home pushpin location, or
                    // from null when there is no home pushpin. The backing field is written, not
                    // the StreetViewUrl property.
                    if (!StreetViewUrl.IsValidStreetViewLocation())
                    {
                        streetViewUrl = StreetViewHelper.CreateURLFromLocation(HomePushpin?.Location);
                    }

                    if (IsStreetViewActive)
                    {
                        // The validity flag here means only that the URL is non-empty, and the
                        // browser receives the same URL.
                        IsStreetViewUrlValid = !string.IsNullOrEmpty(StreetViewUrl);
                        StreetViewBrowserViewModel.Url = StreetViewUrl;
                    }

                    if (IsExternalStreetViewActive)
                    {
                        // The field is sent, so the external view gets the replacement URL when
                        // one was built above.
                        Messenger.Default.Send(new StreetviewUrlChangedMessage(streetViewUrl));
                    }
                }

                if (propertyName == nameof(CurrentLocation))
                {
                    // Location and angle reach the street view only while the embedded or the
                    // external view is open. Otherwise a location change has no effect here.
                    if (IsStreetViewActive || IsExternalStreetViewActive)
                    {
                        StreetViewBrowserViewModel.CurrentLocation = CurrentLocation;
                        UpdateStreetViewAngle(CurrentLocation);
                    }
                }

                if (propertyName == nameof(LastClickedMapLocation))
                {
                    if (IsStreetViewActive || IsExternalStreetViewActive)
                    {
                        // Assigning CurrentLocation leads to the CurrentLocation block above,
                        // which forwards the location to the browser and updates the angle.
                        CurrentLocation = LastClickedMapLocation;
                    }

                    // This is the only awaited call in the method, so everything after it can run
                    // later.
                    await UpdateStreetView(LastClickedMapLocation);
                }

                if (propertyName == nameof(CurrentTrackPoint))
                {
                    UpdateStreetView(CurrentTrackPoint);

                    // The IsMatch check skips assigning CurrentLocation when it already equals the
                    // track point, so the CurrentLocation block does not run again for the same
                    // point.
                    if (CurrentTrackPoint != null && !CurrentTrackPoint.GetLocation().IsMatch(CurrentLocation))
                    {
                        CurrentLocation = CurrentTrackPoint.GetLocation();
                    }
                }

                if (propertyName == nameof(CurrentRoutePoint))
                {
                    UpdateStreetView(CurrentRoutePoint);
                }

                if (propertyName == nameof(StreetViewAngle))
                {
                    // The URL is rebuilt only for a valid location and a valid URL that already
                    // contains "&cbp=" after its first character. IndexOf returns -1 when the text
                    // is missing, and 0 when it starts the string, so both cases fail the check.
                    if (CurrentLocation != null && CurrentLocation.IsValid() && IsStreetViewUrlValid && !(string.IsNullOrEmpty(StreetViewUrl)) && StreetViewUrl.IndexOf("&cbp=") > 0)
                    {
                        // The invariant culture makes the decimal separator a dot. Latitude and
                        // longitude stay below 1000 in magnitude, so the comma in the format never
                        // produces a group separator: latitude 48.1371 becomes "48.137100".
                        string locationCommand = CurrentLocation.Latitude.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture) + "," + CurrentLocation.Longitude.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture);
                        StreetViewUrl = "https://maps.google.com/?cbll=" + locationCommand + string.Format("&cbp=11,{0},0,0,0&layer=c", StreetViewAngle);
                        IsStreetViewUrlValid = true;
                        // The validity flag gets an explicit notification here, so bindings update
                        // after the URL has been rebuilt.
                        OnPropertyChanged(nameof(IsStreetViewUrlValid));
                    }
                }

                if (propertyName == nameof(IsPOIsVisible))
                {
                    // Turning POIs on draws them. Turning them off does nothing in this method.
                    if (IsPOIsVisible)
                    {
                        DisplayPOIsOnMap();
                    }
                }

                if(propertyName == nameof(POIDisplayType))
                {
                    OnPropertyChanged(nameof(IsSimplePOIIconsEnabled));
                }

                if (propertyName == nameof(SelectedTrackSorting))
                {
                    // Choosing a new sort key keeps the current ascending or descending order.
                    UpdateTrackSorting(SelectedTrackSorting, IsTrackSortOrderAscending);
                }

                if (propertyName == nameof(SelectedRouteSorting))
                {
                    UpdateRouteSorting(SelectedRouteSorting, IsRouteSortOrderAscending);
                }

                if (propertyName == nameof(CurrentTrack))
                {
                    // A new track first runs the selection handler, then refreshes the info panel.
                    // It then notifies both validity flags, because either can depend on which
                    // item is selected, and finally rebuilds the hashtag filter.
                    OnSelectedTrackChanged(CurrentTrack);
                    TrackInfo.Refresh(CurrentTrack);
                    OnPropertyChanged(nameof(IsCurrentTrackValid));
                    OnPropertyChanged(nameof(IsCurrentRouteValid));
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                    RefreshHashTagFilter();
                }

                if (propertyName == nameof(CurrentRoute))
                {
                    OnSelectedRouteChanged(CurrentRoute);
                    // The first route point is selected, or null when there is no route or it has
                    // no points. This change runs the CurrentRoutePoint block, which updates the
                    // street view.
                    CurrentRoutePoint = CurrentRoute?.RoutePoints.FirstOrDefault() ?? null;
                    RouteInfo.Refresh(CurrentRoute);
                    OnPropertyChanged(nameof(IsCurrentTrackValid));
                    OnPropertyChanged(nameof(IsCurrentRouteValid));
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                    RefreshHashTagFilter();
                }

                if (propertyName == nameof(IsTrackEditorVisible))
                {
                    // The editor's own visibility follows the flag before the layout is
                    // recalculated.
                    TrackEditor.IsVisible = IsTrackEditorVisible;
                    UpdateEditorLayout();

                    if (IsAutoCollapseMainMenuEnabled)
                    {
                        // With auto-collapse, the side menu is shown only when the editor is
                        // closed and the window is not full screen. For example, opening the
                        // editor in a normal window sets IsSideMenuVisible to false, and that
                        // change sends a collapse message carrying true.
                        IsSideMenuVisible = !IsTrackEditorVisible && !IsFullScreen;
                    }

                    // Speed and elevation mapping are switched off on every open or close of the
                    // editor.
                    IsSpeedMappingActive = false;
                    IsElevationMappingActive = false;
                }

                if (propertyName == nameof(IsRouteEditorVisible))
                {
                    RouteEditor.IsVisible = IsRouteEditorVisible;
                    UpdateEditorLayout();

                    if (IsAutoCollapseMainMenuEnabled)
                    {
                        IsSideMenuVisible = !IsRouteEditorVisible && !IsFullScreen;
                    }

                    IsSpeedMappingActive = false;
                    IsElevationMappingActive = false;
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                }

                if (propertyName == nameof(IsTrackOrRouteInfoVisible))
                {
                    if (IsTrackOrRouteInfoVisible)
                    {
                        // The track wins over the route. It is used only when at least one track
                        // is visible, and the route is used only when at least one route is
                        // visible. The map is fitted to the chosen item, and the other info panel
                        // is hidden. Hiding the info does nothing here.
                        if (CurrentTrack != null && Tracks.Any(track => track.IsVisible))
                        {
                            SetMapBoundsToTrackOrRoute(CurrentTrack.TrackPoints);
                            OnPropertyChanged(nameof(IsCurrentTrackValid));
                            TrackInfo.IsVisible = IsTrackOrRouteInfoVisible;
                            RouteInfo.IsVisible = false;
                        }
                        else if (CurrentRoute != null && Routes.Any(route => route.IsVisible))
                        {
                            SetMapBoundsToRoute(CurrentRoute.RoutePoints.ToList());
                            OnPropertyChanged(nameof(IsCurrentRouteValid));
                            RouteInfo.IsVisible = IsTrackOrRouteInfoVisible;
                            TrackInfo.IsVisible = false;
                        }
                    }
                }

                if (propertyName == nameof(IsRenderVideoActive))
                {
                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                }

                if (propertyName == nameof(IsInspectorViewActive))
                {
                    // Closing gives the map the full star height and collapses the splitter and
                    // browser rows to zero pixels. The hotel map URL is cleared as well.
                    if (!IsInspectorViewActive)
                    {
                        HotelMapUrl = null;
                        MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        // Each chained assignment sets the panel's own flag to false and then that
                        // view model's IsVisible to the same false. The other panels are closed
                        // before the row heights are set, so the split layout below replaces any
                        // layout they set when closing.
                        StreetViewBrowserViewModel.IsVisible = IsStreetViewActive = false;
                        DatabaseViewModel.IsVisible = IsDatabaseViewActive = false;
                        CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive = false;
                        SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive = false;
                        HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive = false;

                        // Open layout: the map gets star weight of half the parent height, a
                        // 15-pixel splitter, and a fixed 640-pixel browser row.
                        MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(640, GridUnitType.Pixel);
                    }

                    InspectorViewModel.IsVisible = IsInspectorViewActive;
                }

                if (propertyName == nameof(IsHotelMapActive))
                {
                    if (!IsHotelMapActive)
                    {
                        HotelMapUrl = null;
                        MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        StreetViewBrowserViewModel.IsVisible = IsStreetViewActive = false;
                        DatabaseViewModel.IsVisible = IsDatabaseViewActive = false;
                        CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive = false;
                        SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive = false;
                        InspectorViewModel.IsVisible = IsInspectorViewActive = false;

                        MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(640, GridUnitType.Pixel);
                    }

                    HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive;
                    // The toggle message is sent both when the hotel map opens and when it closes,
                    // after the view model's visibility has been set.
                    Messenger.Default.Send(new ToggleHotelMapMessage());
                }

                if (propertyName == nameof(IsInfoSitesViewActive))
                {
                    InfoSitesBrowserViewModel.IsVisible = IsInfoSitesViewActive;
                }

                if (propertyName == nameof(IsDatabaseViewActive))
                {
                    // An undocked database view only shows its window on any change of the flag.
                    // Row heights and IsVisible are left untouched.
                    if (DatabaseViewModel.IsUndocked)
                    {
                        if (DatabaseViewModel.View is DatabaseWindowView dlv)
                        {
                            dlv.Show();
                        }
                    }
                    else
                    {
                        if (!IsDatabaseViewActive)
                        {
                            // Before collapsing, the browser row height is saved so the next open
                            // can restore it. The same setting is shared by the cache explorer and
                            // smart folders.
                            Settings.Default.DatabaseViewHeight = WebBrowserHeight.Value;
                            MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                            GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                            WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                        }
                        else
                        {
                            HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive = false;
                            StreetViewBrowserViewModel.IsVisible = IsStreetViewActive = false;
                            CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive = false;
                            SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive = false;
                            InspectorViewModel.IsVisible = IsInspectorViewActive = false;

                            // A saved height that is not valid or is zero falls back to 500.
                            if (!Settings.Default.DatabaseViewHeight.IsValid() || Settings.Default.DatabaseViewHeight == 0)
                            {
                                Settings.Default.DatabaseViewHeight = 500;
                            }

                            MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                            GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                            // Both rows use star units, so space is shared by ratio. With parent
                            // height 1000 and saved height 500, the map weight is 500* and the
                            // browser weight 500*, so they split the space left after the 15-pixel
                            // splitter equally.
                            WebBrowserHeight = new GridLength(Settings.Default.DatabaseViewHeight, GridUnitType.Star);
                        }

                        DatabaseViewModel.IsVisible = IsDatabaseViewActive;
                        // Any change that reaches the docked path marks the view as docked.
                        DatabaseViewModel.IsUndocked = false;
                    }
                }

                if (propertyName == nameof(IsCacheExplorerViewActive))
                {
                    if (!IsCacheExplorerViewActive)
                    {
                        // This mirrors the docked database block, using the same
                        // DatabaseViewHeight setting for the saved size.
                        Settings.Default.DatabaseViewHeight = WebBrowserHeight.Value;
                        MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive = false;
                        StreetViewBrowserViewModel.IsVisible = IsStreetViewActive = false;
                        DatabaseViewModel.IsVisible = IsDatabaseViewActive = false;
                        SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive = false;
                        InspectorViewModel.IsVisible = IsInspectorViewActive = false;

                        if (!Settings.Default.DatabaseViewHeight.IsValid() || Settings.Default.DatabaseViewHeight == 0)
                        {
                            Settings.Default.DatabaseViewHeight = 500;
                        }

                        MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(Settings.Default.DatabaseViewHeight, GridUnitType.Star);

                    }

                    CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive;
                }

                if (propertyName == nameof(IsSmartFoldersViewActive))
                {
                    // As with the database view, an undocked window is just shown. Unlike that
                    // block, IsUndocked is not reset on the docked path.
                    if (SmartFoldersViewModel.IsUndocked)
                    {
                        if (SmartFoldersViewModel.View is SmartFoldersWindowView sfwv)
                        {
                            sfwv.Show();
                        }
                    }
                    else
                    {
                        if (!IsSmartFoldersViewActive)
                        {
                            Settings.Default.DatabaseViewHeight = WebBrowserHeight.Value;
                            MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                            GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                            WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                        }
                        else
                        {
                            HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive = false;
                            StreetViewBrowserViewModel.IsVisible = IsStreetViewActive = false;
                            DatabaseViewModel.IsVisible = IsDatabaseViewActive = false;
                            CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive = false;
                            InspectorViewModel.IsVisible = IsInspectorViewActive = false;

                            if (!Settings.Default.DatabaseViewHeight.IsValid() || Settings.Default.DatabaseViewHeight == 0)
                            {
                                Settings.Default.DatabaseViewHeight = 500;
                            }

                            MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                            GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                            WebBrowserHeight = new GridLength(Settings.Default.DatabaseViewHeight, GridUnitType.Star);
                        }

                        SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive;
                    }
                }

                if (propertyName == nameof(IsStreetViewActive))
                {
                    // Street view collapses only when both the embedded and the external view are
                    // off, and its pushpins are removed from the map.
                    if (!IsStreetViewActive && !IsExternalStreetViewActive)
                    {
                        ClearStreetViewPushPins();
                        MapHeight = new GridLength(Parent.ActualHeight, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(0, GridUnitType.Pixel);
                        WebBrowserHeight = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        HotelSearchBrowserViewModel.IsVisible = IsHotelMapActive = false;
                        DatabaseViewModel.IsVisible = IsDatabaseViewActive = false;
                        CacheExplorerViewModel.IsVisible = IsCacheExplorerViewActive = false;
                        SmartFoldersViewModel.IsVisible = IsSmartFoldersViewActive = false;
                        InspectorViewModel.IsVisible = IsInspectorViewActive = false;

                        // If no street-view pushpin has been placed yet, navigation jumps to the
                        // start of the current track, or of the current route when no valid track
                        // applies.
                        if (IsCurrentTrackValid && StreetViewTrackPointPushpin.Location == null)
                        {
                            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.Start);
                        }
                        else if (IsCurrentRouteValid && StreetViewRoutePointPushpin.Location == null)
                        {
                            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.Start);
                        }

                        MapHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                        GridSplitterHeight = new GridLength(15, GridUnitType.Pixel);
                        // Map and browser get equal star weights of half the parent height, so
                        // they split the space around the 15-pixel splitter evenly.
                        WebBrowserHeight = new GridLength(Parent.ActualHeight / 2, GridUnitType.Star);
                        StreetViewBrowserViewModel.IsVisible = IsStreetViewActive;
                    }

                    OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                }

                if (propertyName == nameof(ActionButtonGridHeight))
                {
                    // The numeric value of the grid height is passed on, so the action buttons can
                    // be laid out for the new height.
                    UpdateActionButtons(ActionButtonGridHeight.Value, 218);
                }

                if (propertyName == nameof(IsDeviceConnected))
                {
                    SharingViewModel.IsDeviceConnected = IsDeviceConnected;
                }

                // This check runs for every property name, not only for the flags it reads.
                // Whenever a route editor exists and any listed view is active, quick routing is
                // switched off.
                if (RouteEditor != null)
                {
                    if (IsStreetViewActive
                        || IsDatabaseViewActive
                        || IsSharingActive
                        || IsHotelMapActive
                        || IsInfoSitesViewActive
                        || AnalysisViewModel.IsAnalysisActive
                        || SettingsViewModel.IsSettingsViewActive)
                    {
                        IsQuickRoutingActive = false;
                    }
                }

                // The map GUI follows a map mode change and the hash tag filter its on/off switch.
                // TrackSortMode/RouteSortMode and the clipboard track/route mode are older names of
                // the SelectedTrackSorting, SelectedRouteSorting and IsClipboardMonitorEnabled cases
                // handled above.
                if (propertyName == nameof(IsHashTagFilterActive))
                {
                    UpdateHashtagFilter();
                }

                if (propertyName == nameof(MapMode))
                {
                    SetMapMode(MapMode, false);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The method then continues with the
                // quick-routing block and the base notification.
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (propertyName == nameof(IsQuickRoutingActive))
            {
                // Opening quick routing hides both editors through their view models. Closing it
                // leaves them as they are.
                if (IsQuickRoutingActive)
                {
                    TrackEditor.IsVisible = false;
                    RouteEditor.IsVisible = false;
                }

                // The routing-options info state is notified before quick routing is updated.
                OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));
                UpdateQuickRouting();
            }


            // The base notification comes last, so its listeners see the state after all side
            // effects above. When the street-view await is pending, it is delayed until that await
            // completes.
            base.OnPropertyChanged(propertyName);
        }
        #endregion
    }
}
