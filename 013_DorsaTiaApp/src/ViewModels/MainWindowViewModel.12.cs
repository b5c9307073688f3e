using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Dialogs;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data.Services;
using DorsaTia.TdmFormat.App;
using Mapsui;
using NetTopologySuite.Geometries;
using DorsaTia.App.Controls;
using DorsaTia.App.Controls.ViewModels;
using Valhalla;
using Track = DorsaTia.Core.Models.Track;
using Group = DorsaTia.Core.Models.Group;
using MediaDevice = MediaDevices.MediaDevice;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MergeCheckedTracksCommand))]
    public partial bool IsEditorOpen { get; set; }

    /// <summary>
    /// This repeats what the NotifyCanExecuteChangedFor attribute already raises, so the command is
    /// refreshed twice per change.
    /// </summary>
    partial void OnIsEditorOpenChanged(bool value) => MergeCheckedTracksCommand.NotifyCanExecuteChanged();

    
    [ObservableProperty]
    public partial bool IsSettingsVisible { get; set; }

    /// <summary>
    /// Closing the overlay is the point where settings are saved; opening it writes nothing.
    /// </summary>
    partial void OnIsSettingsVisibleChanged(bool value)
    {
        if (!value)
        {
            // Save settings when closing the settings overlay
            SettingsStore.Save(SettingsVm.BuildSettings());
        }
    }

    // Settings overlay ViewModel
    [ObservableProperty]
    public partial SettingsViewModel SettingsVm { get; set; }
    
    [ObservableProperty]
    public partial bool IsTrackSelected { get; set; }

    [ObservableProperty]
    public partial bool IsRouteSelected { get; set; }

    [ObservableProperty]
    public partial bool IsShowAllRoutesActive { get; set; }

    partial void OnIsShowAllRoutesActiveChanged(bool value) => ShowAllRoutes(value);

    [ObservableProperty]
    public partial RouteItemViewModel? PreviewItem { get; set; }

    /// <summary>
    /// Setting a preview replaces the current selection with that single item and zooms to it;
    /// clearing it drops unsaved preview routes from the cache and restores the map bounds.
    /// </summary>
    partial void OnPreviewItemChanged(RouteItemViewModel? value)
    {
        if (value != null)
        {
            ClearSelection();
            value.IsSelected = true;
            
            // Previewing a track turns off show-all-routes; previewing a route leaves it on.
            if (value.IsTrack && IsShowAllRoutesActive)
            {
                // The setter triggers OnIsShowAllRoutesActiveChanged, which hides the routes, so
                // there is no direct call here.
                IsShowAllRoutesActive = false;
                // ShowAllRoutes(false) will be called by OnIsShowAllRoutesActiveChanged
            }

            TracksDataGridViewModel.RemovePreviewRow();

            // Fit to view if it's a track or route
            if (value.IsTrack && value.Track != null)
            {
                FitTracksOnMap(new List<Track> { value.Track });
            }
            else if (!value.IsTrack && value.Route != null)
            {
                FitRoutesOnMap(new List<Route> { value.Route });
                // The route is already fitted on the map; its shapes load asynchronously and are
                // not awaited, so the preview returns before they arrive.
                _ = OnRouteShapesRequired(value.Route);
            }
            
            _ = UpdateSelectionStateAsync();
        }
        else
        {
             TracksDataGridViewModel.RemovePreviewRow();

             // When preview clears, ensure bottom panel state is no longer in preview mode.
             if (IsInspectorViewActive && !CachedRoutes.Any() && IsTrackSelected)
             {
                 // Only the local parameter is reassigned; PreviewItem itself stays null. It is
                 // used just to decide whether any cached track is left.
                 value = CachedTracks.FirstOrDefault();

                 if (value == null)
                 {
                     _ = ClearPreviewAsync();
                 }
             }
             
             // Remove preview route from cache
             var previewGeojsons = CachedRoutes.Where(r => r.Route != null && SelectedItems.All(s => r.Route.ServerRouteId != s.ServerRouteId)).ToList();
             foreach (var geojson in previewGeojsons)
             {
                 CachedRoutes.Remove(geojson);
             }
             // Anchors are recomputed after removal so markers of the dropped preview routes do
             // not linger.
             UpdateSelectedRouteAnchors();

             // Restore map bounds to selection or all tracks
             ExecuteFitToViewLogic(false);
        }
    }

    [ObservableProperty]
    public partial DorsaTia.Core.Models.ShapingPointOptionEnum ShapingPointOption { get; set; } = DorsaTia.Core.Models.ShapingPointOptionEnum.Shuffled;
    
    [ObservableProperty]
    public partial int UiZoomPercent { get; set; } = 100;

    [ObservableProperty]
    public partial bool IsDarkTheme { get; set; }
    
    /// <summary>
    /// Each bottom panel view flag notifies the panel visibility and height bounds, because these
    /// are derived from the active views.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(OpenInspectorViewCommand))]
    [NotifyCanExecuteChangedFor(nameof(HideInspectorViewCommand))]
    public partial bool IsInspectorViewActive { get; set; }

    /// <summary>
    /// Switching the inspector on or off changes which selection state is shown, so it is rebuilt
    /// without awaiting.
    /// </summary>
    partial void OnIsInspectorViewActiveChanged(bool value)
    {
        _ = UpdateSelectionStateAsync();
        OpenInspectorViewCommand.NotifyCanExecuteChanged();
        HideInspectorViewCommand.NotifyCanExecuteChanged();
    }

    [ObservableProperty]
    public partial int ProfileIndex { get; set; }

    partial void OnProfileIndexChanged(int value) => SwitchProfileCommand.NotifyCanExecuteChanged();

    [ObservableProperty]
    public partial int MaxProfileIndex { get; set; }
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(SearchLocationInDatabaseCommand))]
    public partial bool IsDatabaseViewActive { get; set; }

    partial void OnIsDatabaseViewActiveChanged(bool value)
    {
        SearchLocationInDatabaseCommand.NotifyCanExecuteChanged();
    }
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    public partial bool IsSmartFoldersViewActive { get; set; }
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(OpenInspectorViewCommand))]
    public partial bool IsCacheExplorerViewActive { get; set; }
    
    [ObservableProperty]
    public partial bool IsPoiLiveViewVisible { get; set; }

    [ObservableProperty]
    public partial bool ArePoisVisibleOnMap { get; set; }
    
    partial void OnArePoisVisibleOnMapChanged(bool value) => _ = UpdatePoisVisibilityAsync();

    [ObservableProperty]
    public partial bool UseSmallPoiIcons { get; set; }
    
    partial void OnUseSmallPoiIconsChanged(bool value) => _ = UpdatePoisVisibilityAsync();

    [ObservableProperty]
    public partial string? HashTagFilter { get; set; }

    /// <summary>
    /// One filter drives both POIs, filtered asynchronously, and the track and route lists,
    /// filtered synchronously.
    /// </summary>
    partial void OnHashTagFilterChanged(string? value)
    {
        _ = FilterPoisAsync();
        RefilterTracksAndRoutes();
    }
    
    [ObservableProperty]
    public partial bool IsSelectedQuickRegionOutdated { get; set; }
    
    [ObservableProperty]
    public partial bool IsMapControlsVisible { get; set; } = true;
    
    [ObservableProperty]
    public partial bool IsZoomLocked { get; set; }
    
    [ObservableProperty]
    public partial bool IsHeadingLocked { get; set; }

    /// <summary>
    /// Unlocking also resets rotation so the map returns to a north-up view instead of keeping the
    /// last locked heading.
    /// </summary>
    partial void OnIsHeadingLockedChanged(bool value)
    {
        MapControl.LockHeading = value;
        if (!value)
        {
            MapControl.ResetRotation();
        }
    }
    
    [ObservableProperty]
    public partial double MapHeading { get; set; }

    [ObservableProperty]
    public partial bool IsRubberbandModeEnabled { get; set; }
    
    [ObservableProperty]
    public partial bool IsStreetViewActive { get; set; }
    
    [ObservableProperty]
    public partial bool IsMeasureDistancesVisible { get; set; }
    
    [ObservableProperty]
    public partial bool IsMap3DWindowOpen { get; set; }
    
    [ObservableProperty]
    public partial bool IsSharingActive { get; set; }

    partial void OnIsSharingActiveChanged(bool value)
    {
    }
}
