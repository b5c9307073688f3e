/*
 * Holds the main window's view state as observable properties that the CommunityToolkit source
 * generator completes from these partial declarations. Each change raises PropertyChanged, so
 * bound views update. Several flags also raise notifications for derived bottom-panel properties,
 * or make commands re-check CanExecute, so dependent UI and buttons follow the change.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using Mapsui;
using NetTopologySuite.Geometries;
using DorsaTia.App.Controls;
using MediaDevice = MediaDevices.MediaDevice;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// When the editor opens or closes, MergeCheckedTracksCommand re-checks CanExecute, so the
    /// merge button's enabled state follows the flag. Without this attribute the button would keep
    /// its old state until something else re-queried it.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MergeCheckedTracksCommand))]
    public partial bool IsEditorOpen { get; set; }

    
    [ObservableProperty]
    public partial bool IsSettingsVisible { get; set; }

    // Settings overlay ViewModel
    [ObservableProperty]
    public partial SettingsViewModel SettingsVm { get; set; }
    
    [ObservableProperty]
    public partial bool IsTrackSelected { get; set; }

    [ObservableProperty]
    public partial bool IsRouteSelected { get; set; }

    [ObservableProperty]
    public partial bool IsShowAllRoutesActive { get; set; }

    [ObservableProperty]
    public partial RouteItemViewModel? PreviewItem { get; set; }

    

    
    /// <summary>
    /// A change here re-evaluates the bottom panel's visibility and height limits. It also
    /// refreshes both inspector commands, so opening and hiding stay in step with the flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(OpenInspectorViewCommand))]
    [NotifyCanExecuteChangedFor(nameof(HideInspectorViewCommand))]
    public partial bool IsInspectorViewActive { get; set; }

    /// <summary>
    /// ProfileIndex and MaxProfileIndex are separate values. Setting one raises no notification for
    /// the other, and nothing here keeps the index within the maximum.
    /// </summary>
    [ObservableProperty]
    public partial int ProfileIndex { get; set; }

    [ObservableProperty]
    public partial int MaxProfileIndex { get; set; }
    
    /// <summary>
    /// Like the other view flags, this one drives the bottom-panel properties. It also refreshes
    /// SearchLocationInDatabaseCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(SearchLocationInDatabaseCommand))]
    public partial bool IsDatabaseViewActive { get; set; }
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    public partial bool IsSmartFoldersViewActive { get; set; }
    
    /// <summary>
    /// Refreshes OpenInspectorViewCommand but not HideInspectorViewCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBottomPanelVisible))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMinHeight))]
    [NotifyPropertyChangedFor(nameof(BottomPanelMaxHeight))]
    [NotifyCanExecuteChangedFor(nameof(OpenInspectorViewCommand))]
    public partial bool IsCacheExplorerViewActive { get; set; }
    
    /// <summary>
    /// From here to the end, each flag raises only its own PropertyChanged, with no derived
    /// properties or commands attached.
    /// </summary>
    [ObservableProperty]
    public partial bool IsPoiLiveViewVisible { get; set; }


    [ObservableProperty]
    public partial bool UseSmallPoiIcons { get; set; }

    [ObservableProperty]
    public partial string? HashTagFilter { get; set; }
    
    [ObservableProperty]
    public partial bool IsSelectedQuickRegionOutdated { get; set; }
    
    
    [ObservableProperty]
    public partial bool IsZoomLocked { get; set; }
    
    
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
}
