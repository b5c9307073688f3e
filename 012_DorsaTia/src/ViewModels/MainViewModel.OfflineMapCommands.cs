/*
 * Runs the main window's map toolbar actions: route and track commands, the 3D map toggle, offline
 * map management, the offline coverage overlay, hillshading, the mountain pass layer, the street
 * view coverage layer and the quick offline region state. Each command is created on first access
 * and cached in a backing field, and many carry an availability lambda that disables them while
 * modes such as track animation, sharing, video rendering, info sites, analysis or settings are
 * active. Overlay toggles act on shared singletons and then raise a property change, because the
 * matching Is…Shown properties read those singletons and have no change notification of their own.
 * Secondary windows are kept to one instance: a field holds the open window, a repeat request only
 * activates it, and the window's Closed handler clears the field. Most handlers catch exceptions
 * and write them to Trace with the "Error" category.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO.Compression;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.TdmFormat;
using DorsaTia.Views;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.ViewModels;

public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
{
    /// <summary>
    /// Created on first read and cached in refreshRoute, so every binding gets the same instance.
    /// The command parameter is cast to string: null passes through as null, and any other type
    /// throws InvalidCastException inside the handler. The lambda after the handler keeps the
    /// command off while animation, sharing, video rendering, info sites, analysis or settings are
    /// active.
    /// </summary>
    public ICommand RefreshRoute
    {
        get
        {
            return refreshRoute ?? (refreshRoute = new CommandHandler(delegate(object routeId)
            {
                ExecuteRefreshRoute((string)routeId);
            }, () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// Same pattern as RefreshRoute, but the availability lambda has no
    /// AnalysisViewModel.IsAnalysisActive term, so deleting a track stays possible while analysis
    /// is active.
    /// </summary>
    public ICommand DeleteTrack
    {
        get
        {
            return deleteTrack ?? (deleteTrack = new CommandHandler(delegate(object trackId)
            {
                ExecuteDeleteTrack((string)trackId);
            }, () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    public ICommand DeleteRoute
    {
        get
        {
            return deleteRoute ?? (deleteRoute = new CommandHandler(delegate(object routeId)
            {
                ExecuteDeleteRoute((string)routeId);
            }, () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// The async lambda awaits ExecuteCreateRouteCommandAsync with a null argument. Offline mode
    /// also disables this command, which RefreshRoute and DeleteRoute do not check.
    /// </summary>
    public ICommand CreateRouteCommand
    {
        get
        {
            return createRouteCommand ?? (createRouteCommand = new CommandHandler(async delegate ()
            {
                await ExecuteCreateRouteCommandAsync(null);
            }, () => !IsOfflineModeActive && !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// The availability lambda always returns true, so no mode disables window collection.
    /// </summary>
    public ICommand CollectAllWindowsCommand
    {
        get
        {
            return collectAllWindowsCommand ?? (collectAllWindowsCommand = new CommandHandler(delegate ()
            {
                ExecuteCollectAllWindowsCommand();
            }, () => true));
        }
    }

    public ICommand OpenBrowserCommand
    {
        get
        {
            return openBrowserCommand ?? (openBrowserCommand = new CommandHandler(delegate ()
            {
                ExecuteOpenBrowserCommand();
            }, () => !IsOfflineModeActive && !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// Info sites mode is not in the lambda; ExecuteToggleMap3D switches that view off itself when
    /// it opens the 3D map.
    /// </summary>
    public ICommand ToggleMap3DCommand
    {
        get
        {
            return toggleMap3DCommand ?? (toggleMap3DCommand = new CommandHandler(delegate ()
            {
                ExecuteToggleMap3D();
            }, () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// Toggles the 3D map. Opening it first closes street view, the hotel map and info sites, so
    /// none of those three is shown beside it, then starts an asynchronous route refresh in the 3D
    /// view model.
    /// </summary>
    private void ExecuteToggleMap3D()
    {
        try
        {
            // The close path returns at once and leaves the other views as they are.
            if (IsMap3DViewActive)
            {
                IsMap3DViewActive = false;
                return;
            }
            if (IsStreetViewActive)
            {
                IsStreetViewActive = false;
            }
            if (IsHotelMapActive)
            {
                IsHotelMapActive = false;
            }
            if (IsInfoSitesViewActive)
            {
                IsInfoSitesViewActive = false;
            }
            IsMap3DViewActive = true;
            // The route refresh is not awaited here; a failure inside it is only written to Trace
            // by this delegate, and it does not reach the catch block below.
            Map3DViewModel.AktualisiereRouteAsync().FireAndForgetSafe(delegate(Exception ex)
            {
                Trace.WriteLine($"Map3DViewModel.AktualisiereRouteAsync failed: {ex}", "Error");
            });
        }
        catch (Exception ex2)
        {
            Trace.WriteLine($"MainViewModel.ExecuteToggleMap3D failed: {ex2}", "Error");
            // Unlike the other handlers in this class, a failure here is also reported to the
            // user, with a caption, an OK button and an icon passed in the object array.
            MessageBoxEx.Show("Opening the 3D map failed: " + ex2.Message, new object[3]
            {
                Resources.Text_Error,
                MessageBoxButton.OK,
                MessageBoxImage.Hand
            });
        }
    }

    public ICommand OpenTdPortalCommand
    {
        get
        {
            return openTdPortalCommand ?? (openTdPortalCommand = new CommandHandler(delegate ()
            {
                ExecuteOpenTdPortalCommand();
            }, () => !IsOfflineModeActive && !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    public ICommand CheckVersionCommand
    {
        get
        {
            return checkVersionCommand ?? (checkVersionCommand = new CommandHandler(delegate ()
            {
                ExecuteCheckVersionCommand();
            }, () => true));
        }
    }

    /// <summary>
    /// Needs a valid current route with at least two points. For example, a route with a single
    /// point leaves the command disabled.
    /// </summary>
    public ICommand OpenRouteInTdmCommand
    {
        get
        {
            return openRouteInTdmCommand ?? (openRouteInTdmCommand = new CommandHandler(delegate ()
            {
                ExecuteOpenRouteInTdmCommand();
            }, () => IsCurrentRouteValid && CurrentRoute != null && CurrentRoute.RoutePoints != null && CurrentRoute.RoutePoints.Count >= 2));
        }
    }

    /// <summary>
    /// Enabled when there is a valid track, a valid route or any POI, and neither the track editor
    /// nor the route editor is visible.
    /// </summary>
    public ICommand ShareSelectedTrackOrRoute
    {
        get
        {
            return shareSelectedTrackOrRoute ?? (shareSelectedTrackOrRoute = new CommandHandler(delegate ()
            {
                ExecuteShareSelectedTrackOrRoute();
            }, () => (IsCurrentTrackValid || IsCurrentRouteValid || HasPOIs) && !IsTrackEditorVisible && !IsRouteEditorVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// Only the route editor blocks saving; sharing and the track editor do not appear in this
    /// lambda.
    /// </summary>
    public ICommand SaveAllCommand
    {
        get
        {
            return saveAllCommand ?? (saveAllCommand = new CommandHandler(delegate ()
            {
                ExecuteSaveAllCommand();
            }, () => !IsRouteEditorVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    public ICommand CreateAiRouteCommand
    {
        get
        {
            return createAiRouteCommand ?? (createAiRouteCommand = new CommandHandler(delegate ()
            {
                ExecuteCreateAiRouteCommand();
            }, () => !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    public ICommand ShowInfosCommand
    {
        get
        {
            return showInfosCommand ?? (showInfosCommand = new CommandHandler(delegate ()
            {
                ExecuteShowInfosCommand();
            }, () => (IsCurrentTrackValid || IsCurrentRouteValid) && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    public ICommand TogglePushpinsCommand
    {
        get
        {
            return togglePushpinsCommand ?? (togglePushpinsCommand = new CommandHandler(delegate ()
            {
                ExecuteTogglePushpinsCommand();
            }, () => (IsCurrentTrackValid || IsCurrentRouteValid) && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive));
        }
    }

    /// <summary>
    /// The lambda has no settings-view term, so the command stays enabled while settings are shown.
    /// </summary>
    public ICommand ShowSettingsCommand
    {
        get
        {
            return showSettingsCommand ?? (showSettingsCommand = new CommandHandler(delegate ()
            {
                ExecuteShowSettingsCommand();
            }, () => !IsSharingActive && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive));
        }
    }

    /// <summary>
    /// Disabled once MapMode is already OfflineMap, so a repeat switch cannot be triggered from the
    /// UI.
    /// </summary>
    public ICommand UseOfflineMapCommand
    {
        get
        {
            return useOfflineMapCommand ?? (useOfflineMapCommand = new CommandHandler(delegate ()
            {
                ExecuteUseOfflineMapCommand();
            }, () => MapMode != MapModeEnum.OfflineMap));
        }
    }

    private void ExecuteUseOfflineMapCommand()
    {
        try
        {
            SetMapMode(MapModeEnum.OfflineMap, true);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteUseOfflineMapCommand failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Always enabled, including in offline mode, so regions can be managed while offline maps are
    /// in use.
    /// </summary>
    public ICommand ManageOfflineMapsCommand
    {
        get
        {
            return manageOfflineMapsCommand ?? (manageOfflineMapsCommand = new CommandHandler(delegate ()
            {
                ExecuteManageOfflineMapsCommand();
            }, () => true));
        }
    }

    private void ExecuteManageOfflineMapsCommand()
    {
        ShowOfflineMapsWindow();
    }

    /// <summary>
    /// Opens the offline maps window modelessly, or brings an already open one to the front.
    /// </summary>
    public void ShowOfflineMapsWindow(Window? owner = null)
    {
        try
        {
            // An open window is only activated and its data is not reloaded; Reload runs only when
            // a new window is built.
            if (offlineMapsWindow != null)
            {
                offlineMapsWindow!.Activate();
                return;
            }
            SettingsViewModel.OfflineMaps.Reload();
            // Without an explicit owner the main window becomes the owner. The window binds
            // directly to SettingsViewModel.OfflineMaps, so changes made in it act on the same
            // object this class reads.
            offlineMapsWindow = new OfflineMapsWindow
            {
                Owner = (owner ?? GetMainWindow()),
                DataContext = SettingsViewModel.OfflineMaps
            };
            // Clearing the field on close lets the next call build a new window instead of
            // activating a closed one.
            offlineMapsWindow!.Closed += delegate
            {
                offlineMapsWindow = null;
            };
            offlineMapsWindow!.Show();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteManageOfflineMapsCommand failed: {ex}", "Error");
        }
    }

    public ICommand ToggleOfflineCoverageCommand
    {
        get
        {
            return toggleOfflineCoverageCommand ?? (toggleOfflineCoverageCommand = new CommandHandler(delegate ()
            {
                ExecuteToggleOfflineCoverageCommand();
            }, () => true));
        }
    }

    /// <summary>
    /// Shows or hides the offline coverage overlay on the map.
    /// </summary>
    private void ExecuteToggleOfflineCoverageCommand()
    {
        try
        {
            OfflineCoverageViewer instance = OfflineCoverageViewer.Instance;
            // The three callbacks are assigned before every Toggle, so the shared viewer always
            // calls back into this view model: region clicks, the missing-parts check per region
            // id, and clicks on missing parts.
            instance.RegionClicked = OnCoverageRegionClicked;
            instance.MissingPartsQuery = (string id) => SettingsViewModel.OfflineMaps.HasMissingParts(id);
            instance.MissingPartsClicked = OnCoverageMissingPartsClicked;
            instance.Toggle(Map);
            // IsOfflineCoverageShown reads the viewer directly, so it is raised by hand after each
            // toggle.
            OnPropertyChanged("IsOfflineCoverageShown");
            // The remote catalog is requested only when the overlay has just been shown; hiding it
            // does not touch the catalog.
            if (instance.IsShown)
            {
                SettingsViewModel.OfflineMaps.EnsureRemoteCatalogAsync(false);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteToggleOfflineCoverageCommand failed: {ex}", "Error");
        }
    }

    public bool IsOfflineCoverageShown => OfflineCoverageViewer.Instance.IsShown;

    public ICommand ShowHillshadingCommand
    {
        get
        {
            return showHillshadingCommand ?? (showHillshadingCommand = new CommandHandler(delegate ()
            {
                ExecuteShowHillshadingCommand();
            }, () => true));
        }
    }

    private void ExecuteShowHillshadingCommand()
    {
        SetHillshading(enabled: true);
    }

    public ICommand HideHillshadingCommand
    {
        get
        {
            return hideHillshadingCommand ?? (hideHillshadingCommand = new CommandHandler(delegate ()
            {
                ExecuteHideHillshadingCommand();
            }, () => true));
        }
    }

    private void ExecuteHideHillshadingCommand()
    {
        SetHillshading(enabled: false);
    }

    /// <summary>
    /// Changes OfflineMaps.IsHillshadingEnabled only when the value differs, so repeated show or
    /// hide commands raise no extra IsHillshadingShown notification.
    /// </summary>
    private void SetHillshading(bool enabled)
    {
        try
        {
            OfflineMapsViewModel offlineMaps = SettingsViewModel.OfflineMaps;
            if (offlineMaps.IsHillshadingEnabled != enabled)
            {
                offlineMaps.IsHillshadingEnabled = enabled;
                OnPropertyChanged("IsHillshadingShown");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.SetHillshading failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Reads the persisted setting, not the OfflineMaps property that SetHillshading changes.
    /// </summary>
    public bool IsHillshadingShown => Settings.Default.IsOfflineHillshadingEnabled;

    /// <summary>
    /// Always updates the quick offline toggle. The tooltip and active-region notifications are
    /// raised only for a non-empty region id, so passing null or "" refreshes the toggle alone.
    /// </summary>
    private void RefreshQuickOfflineSelection(string? regionId)
    {
        try
        {
            UpdateQuickOfflineToggle();
            if (!string.IsNullOrEmpty(regionId))
            {
                OnPropertyChanged("QuickOfflineToggleTooltip");
                OnPropertyChanged("IsSelectedQuickRegionActive");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.RefreshQuickOfflineSelection failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Acts on a coverage region by its status: Downloading cancels the download, InstalledInactive
    /// activates the region, redraws the overlay and refreshes the quick selection, and
    /// NotInstalled starts a download. Any other status is ignored.
    /// </summary>
    private void OnCoverageRegionClicked(string regionId, CoverageStatus status)
    {
        try
        {
            OfflineMapsViewModel offlineMaps = SettingsViewModel.OfflineMaps;
            if (status == CoverageStatus.Downloading)
            {
                offlineMaps.CancelRegionDownload(regionId);
            }
            else if (status == CoverageStatus.InstalledInactive)
            {
                offlineMaps.ActivateRegion(regionId);
                // The redraw follows activation so the overlay shows the region's new status.
                OfflineCoverageViewer.Instance.Redraw();
                RefreshQuickOfflineSelection(regionId);
            }
            else if (status == CoverageStatus.NotInstalled)
            {
                offlineMaps.DownloadRegionFromMapAsync(regionId);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.OnCoverageRegionClicked failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Missing parts are fetched with the same download call used for a region that is not
    /// installed.
    /// </summary>
    private void OnCoverageMissingPartsClicked(string regionId)
    {
        try
        {
            SettingsViewModel.OfflineMaps.DownloadRegionFromMapAsync(regionId);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.OnCoverageMissingPartsClicked failed: {ex}", "Error");
        }
    }

    public ICommand TogglePassesCommand
    {
        get
        {
            return togglePassesCommand ?? (togglePassesCommand = new CommandHandler(delegate ()
            {
                ExecuteTogglePassesCommand();
            }, () => true));
        }
    }

    /// <summary>
    /// Shows or hides the mountain pass layer and stores the resulting visibility.
    /// </summary>
    private void ExecuteTogglePassesCommand()
    {
        try
        {
            PassLayerManager passes = PassLayerManager.Current;
            // The click handler is reassigned on each toggle, so the shared layer manager always
            // reports clicks to this view model.
            passes.PassClicked = OnPassClicked;
            if (passes.IsShown)
            {
                passes.Hide();
            }
            else
            {
                // The saved filter is applied before Show, so the layer opens already filtered.
                passes.SetFilter(PassFilterSettings.Load());
                passes.Show(Map);
            }
            // The state saved is read back from passes.IsShown after the toggle, so the stored
            // flag matches what the layer reports.
            PassFilterSettings.SaveVisible(passes.IsShown);
            OnPropertyChanged("IsPassesShown");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteTogglePassesCommand failed: {ex}", "Error");
        }
    }

    public bool IsPassesShown => PassLayerManager.Current.IsShown;

    public ICommand ManagePassesCommand
    {
        get
        {
            return managePassesCommand ?? (managePassesCommand = new CommandHandler(delegate ()
            {
                ExecuteManagePassesCommand();
            }, () => true));
        }
    }

    /// <summary>
    /// Opens the pass filter window. The pass layer is forced visible first, so changes to the
    /// filter can be seen on the map.
    /// </summary>
    private void ExecuteManagePassesCommand()
    {
        try
        {
            PassLayerManager passes = PassLayerManager.Current;
            // EnsureLoaded runs before Countries, Filter and TotalCount are read for the new view
            // model.
            passes.EnsureLoaded();
            passes.PassClicked = OnPassClicked;
            // This block also runs when the window is already open, so the layer becomes visible
            // again even when the call below only activates that window.
            if (!passes.IsShown)
            {
                passes.SetFilter(PassFilterSettings.Load());
                passes.Show(Map);
                PassFilterSettings.SaveVisible(isVisible: true);
                OnPropertyChanged("IsPassesShown");
            }
            if (passesManageView != null)
            {
                passesManageView!.Activate();
                return;
            }
            // VisibleCountProvider is bound to CountMatching, so the window can ask the layer how
            // many passes match a filter.
            PassesManageViewModel passesManageViewModel = new PassesManageViewModel(passes.Countries, passes.Filter)
            {
                TotalCount = passes.TotalCount,
                VisibleCountProvider = passes.CountMatching
            };
            // Each filter change is applied to the layer and saved at once, so the filter survives
            // a restart without a separate save step.
            passesManageViewModel.FilterChanged = delegate(Offline.Passes.PassFilter changed)
            {
                passes.SetFilter(changed);
                PassFilterSettings.Save(changed);
            };
            passesManageView = new PassesManageView
            {
                Owner = GetMainWindow(),
                DataContext = passesManageViewModel
            };
            // Clearing the field on close lets the next call build a new window instead of
            // activating a closed one.
            passesManageView!.Closed += delegate
            {
                passesManageView = null;
            };
            passesManageView!.Show();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteManagePassesCommand failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Restores the pass layer from saved settings. The filter is applied even when the layer stays
    /// hidden, and the layer is shown only if the saved visibility is true.
    /// </summary>
    private void TryRestorePasses()
    {
        try
        {
            PassLayerManager passes = PassLayerManager.Current;
            passes.PassClicked = OnPassClicked;
            passes.SetFilter(PassFilterSettings.Load());
            if (PassFilterSettings.LoadVisible())
            {
                passes.Show(Map);
                OnPropertyChanged("IsPassesShown");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.TryRestorePasses failed: {ex}", "Error");
        }
    }

    public ICommand ToggleStreetViewCoverageCommand
    {
        get
        {
            return toggleStreetViewCoverageCommand ?? (toggleStreetViewCoverageCommand = new CommandHandler(delegate ()
            {
                ExecuteToggleStreetViewCoverageCommand();
            }, () => true));
        }
    }

    /// <summary>
    /// Shows or hides the street view coverage layer and writes the new state to Settings.Default,
    /// which TryRestoreStreetViewCoverage reads.
    /// </summary>
    private void ExecuteToggleStreetViewCoverageCommand()
    {
        try
        {
            StreetViewCoverageManager current = StreetViewCoverageManager.Current;
            if (current.IsShown)
            {
                current.Hide();
            }
            else
            {
                current.Show(Map);
            }
            // The saved value is taken from current.IsShown after the toggle, not from the state
            // before it.
            Settings.Default.IsStreetViewCoverageActive = current.IsShown;
            OnPropertyChanged("IsStreetViewCoverageShown");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteToggleStreetViewCoverageCommand failed: {ex}", "Error");
        }
    }

    public bool IsStreetViewCoverageShown => StreetViewCoverageManager.Current.IsShown;

    /// <summary>
    /// Shows the coverage layer again if the saved setting says it was active. Nothing is hidden
    /// when the setting is false.
    /// </summary>
    private void TryRestoreStreetViewCoverage()
    {
        try
        {
            if (Settings.Default.IsStreetViewCoverageActive)
            {
                StreetViewCoverageManager.Current.Show(Map);
                OnPropertyChanged("IsStreetViewCoverageShown");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.TryRestoreStreetViewCoverage failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Points the street view panel at a map location and opens the panel if needed.
    /// </summary>
    private void OpenStreetViewSplitScreenAt(Location location)
    {
        try
        {
            // A null or invalid location returns without changing any view state.
            if (location == null || !location.IsValid(null, null))
            {
                return;
            }
            // The hotel map is closed so it does not stay open beside street view.
            if (IsHotelMapActive)
            {
                IsHotelMapActive = false;
            }
            // Street view is switched on only when neither the internal nor the external street
            // view is active, so an open external view is not joined by the internal one.
            if (!IsStreetViewActive && !IsExternalStreetViewActive)
            {
                IsStreetViewActive = true;
            }
            // Invariant culture always gives a point as the decimal separator with six decimals:
            // latitude 47.5 becomes "47.500000" and longitude -8.25 becomes "-8.250000", in any
            // system locale.
            string text = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
            int num = 0;
            StreetViewUrl = "https://maps.google.com/?cbll=" + text + $"&cbp=11,{num},0,0,0&layer=c";
            // The URL is set before it is marked valid, so the flag never points at an earlier
            // address.
            IsStreetViewUrlValid = true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.OpenStreetViewSplitScreenAt failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Shows a modeless dialog for a clicked pass and runs the chosen action once the dialog
    /// closes. A null pass is ignored.
    /// </summary>
    private void OnPassClicked(Offline.Passes.Pass pass)
    {
        try
        {
            if (pass != null)
            {
                // The country name comes from the layer's Countries table keyed by pass.Country,
                // with null treated as an empty key. If no entry matches, pass.CountryName is
                // used.
                string countryName = (PassLayerManager.Current.Countries.TryGetValue(pass.Country ?? string.Empty, out var country) ? country.Name : pass.CountryName);
                // The four CanExecute values are taken once, when the dialog opens, and are not
                // refreshed while it stays open.
                PassDialogViewModel viewModel = new PassDialogViewModel(pass, countryName, CreateRouteFromClickedLocationCommand.CanExecute(null), AddViaPointAtClickedLocationCommand.CanExecute(null), CreateRouteToClickedLocationCommand.CanExecute(null), ShowStreetViewCommand.CanExecute(null));
                PassDialog passDialog = new PassDialog
                {
                    Owner = GetMainWindow(),
                    DataContext = viewModel
                };
                // The action runs from the Closed event, so it reads the Result the dialog left in
                // its view model.
                passDialog.Closed += delegate
                {
                    ExecutePassAction(viewModel, pass);
                };
                passDialog.Show();
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.OnPassClicked failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Runs the action picked in the pass dialog. Close, or a null view model or pass, does
    /// nothing.
    /// </summary>
    private void ExecutePassAction(PassDialogViewModel viewModel, Offline.Passes.Pass pass)
    {
        try
        {
            if (viewModel == null || pass == null || viewModel.Result == PassDialogActionEnum.Close)
            {
                return;
            }
            // LastClickedMapLocation gets the pass latitude, longitude and elevation before the
            // switch, so it already holds the pass position when any of the commands below runs.
            LastClickedMapLocation = new Location(pass.Latitude, pass.Longitude, pass.Elevation);
            // The commands run here without a fresh CanExecute check; the dialog received the
            // values captured when it opened.
            switch (viewModel.Result)
            {
                case PassDialogActionEnum.StartNewRoute:
                    CreateRouteFromClickedLocationCommand.Execute(null);
                    break;
                case PassDialogActionEnum.IntegrateIntoRoute:
                    AddViaPointAtClickedLocationCommand.Execute(null);
                    break;
                case PassDialogActionEnum.EndRouteHere:
                    CreateRouteToClickedLocationCommand.Execute(null);
                    break;
                case PassDialogActionEnum.OpenStreetView:
                    // When street view is already active, the command is not executed again.
                    if (!IsStreetViewActive)
                    {
                        ShowStreetViewCommand.Execute(null);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecutePassAction failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Created on first read, so the getter never returns null.
    /// </summary>
    public ObservableCollection<QuickOfflineRegion> QuickOfflineRegions => quickOfflineRegions ?? (quickOfflineRegions = new ObservableCollection<QuickOfflineRegion>());

    public string SelectedQuickOfflineRegionId
    {
        get
        {
            return selectedQuickOfflineRegionId;
        }
        set
        {
            // SetProperty returns true only when the id actually changes, so reassigning the same
            // id does not recompute the download state.
            if (SetProperty(ref selectedQuickOfflineRegionId, value, "SelectedQuickOfflineRegionId"))
            {
                RefreshQuickOfflineDownloadState();
            }
        }
    }

    /// <summary>
    /// The state flags below have private setters and change only inside this class; SetProperty
    /// raises a notification only when the value differs.
    /// </summary>
    public bool IsQuickOfflineVisible
    {
        get
        {
            return isQuickOfflineVisible;
        }
        private set
        {
            SetProperty(ref isQuickOfflineVisible, value, "IsQuickOfflineVisible");
        }
    }

    public bool IsOfflineMapActive
    {
        get
        {
            return isOfflineMapActive;
        }
        private set
        {
            SetProperty(ref isOfflineMapActive, value, "IsOfflineMapActive");
        }
    }

    /// <summary>
    /// Computed on each read, so it is refreshed through RefreshQuickOfflineSelection rather than
    /// its own setter. The comparison ignores case: selected "Alps" and active "ALPS" give true. An
    /// empty selection always gives false.
    /// </summary>
    public bool IsSelectedQuickRegionActive
    {
        get
        {
            string activeRegionId = SettingsViewModel.OfflineMaps.ActiveRegionId;
            if (!string.IsNullOrEmpty(SelectedQuickOfflineRegionId))
            {
                return string.Equals(activeRegionId, SelectedQuickOfflineRegionId, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }

    public bool IsSelectedQuickRegionInstalled
    {
        get
        {
            return isSelectedQuickRegionInstalled;
        }
        private set
        {
            SetProperty(ref isSelectedQuickRegionInstalled, value, "IsSelectedQuickRegionInstalled");
        }
    }

    public bool IsSelectedQuickRegionOutdated
    {
        get
        {
            return isSelectedQuickRegionOutdated;
        }
        private set
        {
            SetProperty(ref isSelectedQuickRegionOutdated, value, "IsSelectedQuickRegionOutdated");
        }
    }

    /// <summary>
    /// Enabled only while the selected region is outdated and no quick download is running.
    /// </summary>
    public ICommand QuickOfflineUpdateCommand
    {
        get
        {
            return quickOfflineUpdateCommand ?? (quickOfflineUpdateCommand = new CommandHandler(delegate ()
            {
                ExecuteQuickOfflineUpdate();
            }, () => IsSelectedQuickRegionOutdated && !IsQuickOfflineDownloadRunning));
        }
    }

    /// <summary>
    /// Updates the selected quick offline region, then refreshes the download state and the toggle.
    /// Being async void, it has to catch its own exceptions, because no caller can await it.
    /// </summary>
    private async void ExecuteQuickOfflineUpdate()
    {
        try
        {
            // The region id is read once before the await, so a selection change during the update
            // does not change which region is updated.
            string regionId = SelectedQuickOfflineRegionId;
            if (string.IsNullOrEmpty(regionId))
            {
                return;
            }
            // ConfigureAwait(true) resumes on the captured context, so the property updates below
            // run on the UI thread.
            await SettingsViewModel.OfflineMaps.UpdateRegionAsync(regionId).ConfigureAwait(true);
            // Runs only after the update task has finished, so the refreshed flags reflect the
            // finished update; if the update throws, both refresh calls are skipped.
            RefreshQuickOfflineDownloadState();
            UpdateQuickOfflineToggle();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteQuickOfflineUpdate failed: {ex}", "Error");
        }
    }

    public bool IsSelectedQuickRegionMapMissing
    {
        get
        {
            return isSelectedQuickRegionMapMissing;
        }
        private set
        {
            SetProperty(ref isSelectedQuickRegionMapMissing, value, "IsSelectedQuickRegionMapMissing");
        }
    }

    public bool IsQuickOfflineDownloadRunning
    {
        get
        {
            return isQuickOfflineDownloadRunning;
        }
        private set
        {
            SetProperty(ref isQuickOfflineDownloadRunning, value, "IsQuickOfflineDownloadRunning");
        }
    }

    public bool IsQuickOfflineDownloadPreparing
    {
        get
        {
            return isQuickOfflineDownloadPreparing;
        }
        private set
        {
            SetProperty(ref isQuickOfflineDownloadPreparing, value, "IsQuickOfflineDownloadPreparing");
        }
    }

    public bool IsQuickOfflineDownloadVisible
    {
        get
        {
            return isQuickOfflineDownloadVisible;
        }
        private set
        {
            SetProperty(ref isQuickOfflineDownloadVisible, value, "IsQuickOfflineDownloadVisible");
        }
    }

    public bool IsQuickOfflineDownloadIndeterminate
    {
        get
        {
            return isQuickOfflineDownloadIndeterminate;
        }
        private set
        {
            SetProperty(ref isQuickOfflineDownloadIndeterminate, value, "IsQuickOfflineDownloadIndeterminate");
        }
    }
}
