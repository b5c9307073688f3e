/*
 * Handles property-change reactions and user commands for the main window's map, editor and route
 * list. The generated On…Changed hooks store settings under fixed keys and re-announce dependent
 * properties so bindings refresh. Commands mostly check for an active _shell or CurrentItem, then
 * pass the work to Kern helpers or to callbacks run through DialoginformationVerschickenL. The
 * point commands share equilibrationService.PointToBeAligned as the current position. Setting
 * ProfileIndex passes the matching point on through ElevationPositionChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Mapsui;
using Mapsui.Animations;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using Mapsui.UI.Avalonia;
using Mapsui.Utilities;
using NetTopologySuite.Geometries;
using SkiaSharp;
using DorsaTia.App.Services;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Analysis;
using DorsaTia.Core.Import;
using DorsaTia.Core.Interfaces;
using DorsaTia.Core.Models;
using DorsaTia.Data.Helper;
using DorsaTia.Core.Services;
using DorsaTia.Data.Models;
using DorsaTia.Elevation;
using DorsaTia.GarminExport;
using DorsaTia.GPIWriterReader;
using DorsaTia.TdmFormat;
using DorsaTia.Valhalla;
using SKPaint = SkiaSharp.SKPaint;
using SKRect = SkiaSharp.SKRect;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private Bitmap? _sharingImage;
    [ObservableProperty]
    private bool _isTrackVersionsViewVisible;
    [ObservableProperty]
    private bool _isRouteVersionsViewVisible;
    /// <summary>
    /// Changing this flag also raises IsMainMenuEnabled and re-evaluates whether
    /// StopRenderVideoCommand can run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMainMenuEnabled))]
    [NotifyCanExecuteChangedFor(nameof(StopRenderVideoCommand))]
    private bool _isRenderVideoActive;

    /// <summary>
    /// The flag is stored on every change. Only when the profile becomes visible during quick
    /// routing is the quick-route profile rebuilt. That call is not awaited here, so the setter
    /// returns before the rebuild finishes.
    /// </summary>
    partial void OnIsElevationVisibleChanged(bool value)
    {
        _settings.Set("IsElevationVisible", value);
        if (value && QuickRouting.IsActive)
        {
            UpdateQuickRouteElevationProfileAsync();
        }
    }

    /// <summary>
    /// IsInfoViewVisible is re-announced before the new value is stored, so views bound to it
    /// re-read it on each toggle.
    /// </summary>
    partial void OnIsTrackOrRouteInfoVisibleChanged(bool value)
    {
        OnPropertyChanged("IsInfoViewVisible");
        _settings.Set("IsTrackOrRouteInfoVisible", value);
    }

    /// <summary>
    /// Each of these one-line hooks writes the new value under a key equal to the property name.
    /// Unlike the heading-lock hook, none of them calls _settings.Save.
    /// </summary>
    partial void OnRoutingPointsMaximumChanged(int value) => _settings.Set("RoutingPointsMaximum", value);

    partial void OnTrackConversionWayPointNumberChanged(int value) => _settings.Set("TrackConversionWayPointNumber", value);

    partial void OnRoutingMinimumDistanceChanged(double value) => _settings.Set("RoutingMinimumDistance", value);

    partial void OnStrokeThicknessChanged(int value) => _settings.Set("StrokeThickness", value);

    partial void OnStrokeOpacityChanged(int value) => _settings.Set("StrokeOpacity", value);

    /// <summary>
    /// SchalteEinfaerbungenAus runs only when the editor opens. The layout and visibility
    /// notifications below are raised for both opening and closing.
    /// </summary>
    partial void OnIsEditorOpenChanged(bool value)
    {
        if (value)
        {
            SchalteEinfaerbungenAus();
        }

        OnPropertyChanged("EditorColumnMinWidth");
        OnPropertyChanged("EditorColumnMaxWidth");
        OnPropertyChanged("RightAreaMinWidth");
        OnPropertyChanged("IsTrackEditorVisible");
        OnPropertyChanged("IsRouteEditorVisible");
        OnPropertyChanged("IsEditorClosed");
        MeldeKontextmenueKommandos();
        MeldeWegpunktVerschieben();
        MeldeKontextmenueKommandos();
    }

    /// <summary>
    /// This runs on every open or close of the settings panel, whatever the value. It re-announces
    /// the sharing flags for each drive and calls ShapingModusGeaendert.
    /// </summary>
    partial void OnIsSettingsVisibleChanged(bool value)
    {
        MeldeEinfaerbungsAnzeigen();
        MeldeSynchronisationsOrdner();
        OnPropertyChanged("IsInstantSharingEnabled");
        OnPropertyChanged("IsInstantSharingEnabledOneDrive");
        OnPropertyChanged("IsInstantSharingEnabledGoogleDrive");
        OnPropertyChanged("IsInstantSharingEnabledICloudDrive");
        ShapingModusGeaendert();
    }

    /// <summary>
    /// MeldeEinfaerbungsAnzeigen runs before the mute check, so displays refresh even when
    /// _stummeUebersichtsflagge suppresses the ShowAllRoutesChanged event.
    /// </summary>
    partial void OnIsShowAllRoutesActiveChanged(bool value)
    {
        MeldeEinfaerbungsAnzeigen();
        if (_stummeUebersichtsflagge)
        {
            return;
        }

        ShowAllRoutesChanged?.Invoke();
    }

    partial void OnPreviewItemChanged(RouteItemViewModel? value)
    {
        OnPropertyChanged("IsPreviewVisible");
        OnPropertyChanged("PreviewSummary");
        OnPropertyChanged("IsInfoViewVisible");
    }

    /// <summary>
    /// Only activation is handled. Turning the inspector on switches off the database, smart-folder
    /// and cache-explorer views, so the inspector replaces whichever of them was open.
    /// </summary>
    partial void OnIsInspectorViewActiveChanged(bool value)
    {
        if (!value)
        {
            return;
        }

        ArchivAusDemBodenbereichRaeumen();
        IsDatabaseViewActive = false;
        IsSmartFoldersViewActive = false;
        IsCacheExplorerViewActive = false;
    }

    partial void OnProfileIndexChanged(int value)
    {
        OnPropertyChanged("ProfilePositionText");
        // During quick routing the index refers to the quick-route profile points; otherwise it
        // refers to the current item's points.
        List<GeoLocation>? points = QuickRouting.IsActive ? _quickProfilePoints : CurrentItem?.Points;
        // An index outside the list, such as -1 or Count, sends null rather than throwing.
        // Listeners therefore get null when no point matches.
        ElevationPositionChanged?.Invoke(points != null && value >= 0 && value < points.Count ? points[value] : null);
    }

    partial void OnIsDatabaseViewActiveChanged(bool value) => MeldeKontextmenueKommandos();

    partial void OnArePoisVisibleOnMapChanged(bool value)
    {
        RequestPoiLayerRefresh();
        MeldeKontextmenueKommandos();
    }

    partial void OnUseSmallPoiIconsChanged(bool value) => RequestPoiLayerRefresh();

    partial void OnHashTagFilterChanged(string value)
    {
        OnPropertyChanged("IsHashTagFilterActive");
        SyncShellHashTagSelection(value);
        UpdateHashtagFilter();
    }

    /// <summary>
    /// The heading lock is saved at once, not just set, so it is persisted immediately.
    /// </summary>
    partial void OnIsHeadingLockedChanged(bool value)
    {
        _settings.Set(HeadingLockedKey, value);
        _settings.Save();
    }

    /// <summary>
    /// The PropertyChanged handler is attached only once, guarded by _teilenAbonniert. After that,
    /// while sharing is active, a change to the selection or CurrentItem re-announces the three
    /// document availability flags. The handler stays attached after sharing is turned off and then
    /// just returns.
    /// </summary>
    partial void OnIsSharingActiveChanged(bool value)
    {
        if (!_teilenAbonniert)
        {
            _teilenAbonniert = true;
            PropertyChanged += (object? _, PropertyChangedEventArgs e) =>
            {
                if (!IsSharingActive)
                {
                    return;
                }

                if (e.PropertyName is "IsTrackSelected" or "IsRouteSelected" or "CurrentItem")
                {
                    OnPropertyChanged("KannDocxErzeugen");
                    OnPropertyChanged("KannKiDocxErzeugen");
                    OnPropertyChanged("KannXlsxErzeugen");
                }
            };
        }

        // MeldeTeilen runs only when sharing is turned on.
        if (value)
        {
            MeldeTeilen();
        }
    }

    partial void OnIsRenderVideoActiveChanged(bool value)
    {
        MeldeVideoKommando();
        MeldeAnimationKommando();
        MeldeSynchronisationsOrdner();
        OnPropertyChanged("KannRoutenuebersichtZeigen");
    }

    [RelayCommand]
    private void TogglePushpins()
    {
        if (_shell == null)
        {
            return;
        }

        string platz = _shell.IsRouteShapingPushpinActive ? "RouteShaping_PushpinLock" : "Pushpin_First";
        // If route-shaping pushpin mode is active, the click only leaves that mode and
        // IsPushpinActive keeps its value. Otherwise IsPushpinActive is inverted. Example: shaping
        // on and pushpin off gives pushpin off, shaping off, and the logged label
        // RouteShaping_PushpinLock.
        _shell.IsPushpinActive = _shell.IsRouteShapingPushpinActive ? _shell.IsPushpinActive : !_shell.IsPushpinActive;
        _shell.IsRouteShapingPushpinActive = false;
        SchreibeKompassLogZeile($"[INFO] [Fadenkreuz] {{Click:{platz}->`{_shell.IsPushpinActive}`}}");
        NudgeMapRefresh();
    }
    [RelayCommand]
    private void ToggleBreaks()
    {
        if (_shell == null)
        {
            return;
        }

        // Both pushpin modes are cleared before IsBreakAllowed flips, so break mode never starts
        // with a pushpin mode still active.
        _shell.IsPushpinActive = false;
        _shell.IsRouteShapingPushpinActive = false;
        _shell.IsBreakAllowed = !_shell.IsBreakAllowed;
        SchreibeKompassLogZeile($"[INFO] [Routing] {{Click:Break_First->`{_shell.IsBreakAllowed}`}}");
        NudgeMapRefresh();
    }
    [RelayCommand]
    private void ConvertBreaksToPois()
    {
        if (_shell is not { CurrentItem: not null })
        {
            return;
        }

        List<GeoLocation> points = _shell.CurrentItem.Points;
        // The count is taken before the dialog opens and appears in its text. When the count is
        // zero, a warning is shown and no dialog opens.
        int count = points.Count(p => p.IsBreak);

        if (count == 0)
        {
            _notificationService.Show("No break points found.", "Break Points", SystemIcon.Warning, NotificationPosition.BottomRight);
            return;
        }

        ResultDialog confirmDialog = new ResultDialog()
            .AddText($"Convert {count} break point{(count == 1 ? "" : "s")} to Stopover POIs?")
            .AddCheckbox("QUIET_BREAK_TO_POI", "Silent break to AudioDevice POI", false)
            .AddCheckbox("PASS_BREAK_TO_POI", "Passing break to AudioDevice POI", false)
            .AddButton("CANCEL", "Cancel", isCancel: true)
            .AddButton("OK", "Convert", isDefault: true);

        SchreibeKompassLogZeile($"[INFO] [Aktion] {{BreaksToPOIs:Anfrage:Wegpunkte->`{count}`}}");
        // Only the "OK" result converts. Cancel or an empty result leaves the points untouched.
        // The checkbox values are read inside the callback, after the user has set them.
        DialoginformationVerschickenL(confirmDialog, (result) =>
        {
            if (result.HasValue && result == "OK")
            {
                // The spread copies the current point list into a new list before the conversion,
                // so the undo entry keeps the order and membership the list had beforehand.
                List<GeoLocation> allPoints = [.. _shell.CurrentItem.Points];

                bool isPipeSilent = confirmDialog.GetCheckboxValue("QUIET_BREAK_TO_POI");
                bool isPipeStopOver = confirmDialog.GetCheckboxValue("PASS_BREAK_TO_POI");

                // The undo type follows the item kind: tracks map to TrackPoints, routes to
                // RoutePoints, anything else to Unknown. The entry is pushed before
                // ConvertBreaksToPoisKern changes the points.
                _undo.Push(new BreakConversionOperation(
                    _shell.CurrentItem.Title,
                    _shell.CurrentItem.IsTrack
                        ? CollectionRedoType.TrackPoints
                        : _shell.CurrentItem.IsRoute
                            ? CollectionRedoType.RoutePoints
                            : CollectionRedoType.Unknown,
                    allPoints,
                    SelectedPoi,
                    isPipeSilent,
                    isPipeStopOver));
                ConvertBreaksToPoisKern(true, pipeSilent: isPipeSilent, pipeStopOver: isPipeStopOver);
            }
        }, false);
    }
    [RelayCommand]
    private void JumpToPrev()
    {
        if (_shell?.CurrentItem is null || _shell.CurrentItem.Points.Count == 0)
        {
            return;
        }

        var pts = _shell.CurrentItem.Points;
        // The search starts from the NumberInRouting of the point being aligned, or 0 if none is
        // set.
        int pos = equilibrationService.PointToBeAligned?.NumberInRouting ?? 0;
        // Up to five points with lower routing numbers are taken, nearest first.
        var candidate = pts.Where(p => p.NumberInRouting < pos)
                           .OrderByDescending(p => p.NumberInRouting)
                           .Take(5).ToList();
        // The nearest non-break point among those five is chosen, or the nearest point if all five
        // are breaks. Example: at position 10 with 9 a break and 8 not, the target is 8.
        GeoLocation? target = candidate.FirstOrDefault(p => !p.IsBreak) ?? candidate.FirstOrDefault();
        // ProfileIndex needs a list index, which can differ from NumberInRouting, so the target is
        // located with IndexOf.
        int idx = target != null ? pts.IndexOf(target) : -1;
        if (idx < 0)
        {
            return;
        }

        ProfileIndex = idx;
        BeginAlignByPoint(target!);
    }
    [RelayCommand]
    private void JumpToNext()
    {
        if (_shell?.CurrentItem is null || _shell.CurrentItem.Points.Count == 0)
        {
            return;
        }

        var pts = _shell.CurrentItem.Points;
        // This mirrors JumpToPrev with higher routing numbers in ascending order. No candidate
        // above the current position means no jump.
        int pos = equilibrationService.PointToBeAligned?.NumberInRouting ?? 0;
        var candidate = pts.Where(p => p.NumberInRouting > pos)
                           .OrderBy(p => p.NumberInRouting)
                           .Take(5).ToList();
        GeoLocation? target = candidate.FirstOrDefault(p => !p.IsBreak) ?? candidate.FirstOrDefault();
        int idx = target != null ? pts.IndexOf(target) : -1;
        if (idx < 0)
        {
            return;
        }

        ProfileIndex = idx;
        BeginAlignByPoint(target!);
    }
    [RelayCommand]
    private void ClipPoints()
    {
        if (_shell is not { CurrentItem: not null })
        {
            return;
        }

        CreateOverlayFromItemKern();
    }
    [RelayCommand(CanExecute = nameof(KannAnimieren))]
    private void ToggleTrackAnimation()
    {
        // The command's CanExecute already checks KannAnimieren. This check also covers direct
        // calls, and the CurrentItem! below relies on it.
        if (!KannAnimieren)
        {
            return;
        }

        RouteItemViewModel zielpunkt = CurrentItem!;

        // Stopping halts the timer, runs the cleanup, restores the localized "Animate" caption and
        // re-evaluates AnimationCommand.
        if (IsAnimationActive)
        {
            IsAnimationActive = false;
            _animationTimer?.Stop();
            AufraeumenNachAnimation();
            ToggleAnimationText = Loc.Tx("Animate");
            AnimationCommand.NotifyCanExecuteChanged();
        }
        else
        {
            // Before a start, playing and open TTS is stopped and the time-mode toggle flag is
            // reset. The animation is built by Geoanimation.Bereitmachen, and its points are
            // passed on to SoundAlsEndevonAnimationSpielen.
            AllenTTSPlayStoppenUndAufraeumen();
            AktuellesTtsSchliessen();
            _umschaltungAufZeitmodusGetoggelt = false;
            IsAnimationActive = true;
            zielpunkt.IconTheme = EnumPOITextRcmdColor.BlackOnTransparent;
            _aktuelleAnimation = Geoanimation.Bereitmachen(zielpunkt, _shapingModus, ObereSchichtStufe);
            VorbereitungenFuerAnimation();
            SoundAlsEndevonAnimationSpielen(_aktuelleAnimation.Points);

            // The button caption is replaced only when the prepared animation supplies a non-empty
            // one. Otherwise the current text stays.
            if (_aktuelleAnimation.ButtonCaption != "")
            {
                ToggleAnimationText = _aktuelleAnimation.ButtonCaption;
                AnimationCommand.NotifyCanExecuteChanged();
            }
        }
    }

    [RelayCommand]
    private void ManageLicense() => IsLicenseDialogOpen = true;

    /// <summary>
    /// Togglet die Track- oder Routen-Info.
    /// </summary>
    [RelayCommand]
    private void ToggleTrackOrRouteInfo()
    {
        IsTrackOrRouteInfoVisible = !IsTrackOrRouteInfoVisible;
    }

    [RelayCommand]
    private void CycleShapingPointSize()
    {
        // Cycles the level through 1 → 0 → -1 → 1, setting Klein, Gross and Mittel diameters in
        // turn. Any negative level goes to 1 and any level above 0 goes to 0.
        if (ShapingPointSizeLevel < 0)
        {
            ShapingPointSizeLevel = 1;
            HandleCircleDiameter = PixelspeicherDot.Klein;
        }
        else if (ShapingPointSizeLevel == 0)
        {
            ShapingPointSizeLevel = -1;
            HandleCircleDiameter = PixelspeicherDot.Mittel;
        }
        else
        {
            ShapingPointSizeLevel = 0;
            HandleCircleDiameter = PixelspeicherDot.Gross;
        }

        // The shaping cache is invalidated so that shaping handles are recomputed at the new
        // diameter before the map refresh.
        equilibrationService.InvalidateShapingCacheUndCacheErgebnis();
        NudgeMapRefresh();
    }
    [RelayCommand]
    private void SetAutoShaping(string mode)
    {
        // Unknown modes do nothing. Both shortcode modes pass their mode string through unchanged.
        switch (mode)
        {
            case "Roads":
                CreateShapingForRoadsKern();
                break;
            case "SC Name" or "SC Full":
                CreateShapingForShortcodesKern(mode, null);
                break;
        }
    }
    [RelayCommand] private void CloseSettings() => IsSettingsVisible = false;
    [RelayCommand]
    private void RefreshItem(object? parameter)
    {
        // The parameter must be a Grid whose DataContext is a route item; other sources are
        // ignored. The item is selected first, if needed, before the map update.
        if (parameter is not Grid { DataContext: RouteItemViewModel item })
        {
            return;
        }

        if (!item.IsSelected)
        {
            item.IsSelected = true;
        }

        UpdateRoutingToMapWindow(true, item, true, true);
    }
    [RelayCommand]
    private void DeleteTrack(object? parameter)
    {
        // The pattern needs a menu item and its parent both bound to route items, and the parent
        // must be a context menu opened over a Grid. Any other sender is ignored.
        if (parameter is not MenuItem
            {
                DataContext: RouteItemViewModel targetItem,
                Parent.DataContext: RouteItemViewModel menuItem,
                Parent: ContextMenu { PlacementTarget: Grid gridItem }
            })
        {
            return;
        }

        // When the menu item's own item differs from its parent's, the parent's item is deleted.
        RouteItemViewModel item = targetItem == null || targetItem != menuItem
            ? menuItem
            : targetItem;

        // With Ctrl held, deletion runs without a question. Otherwise the item is stored in
        // TrackToBeRemoved for the confirmation flow. Neither task is awaited.
        if (_ctrlGedrueckt)
        {
            _ = DeleteTrackOhneNutzeranfrageKern(item);
        }
        else
        {
            TrackToBeRemoved = item;
            _ = DeleteCurrentItemAfterQuestionKern();
        }
    }
    [RelayCommand] private void FitItemToView(RouteItemViewModel? item) => ZoomToItemKern(item);
    [RelayCommand]
    private async Task DeleteRoutePoint(int? index)
    {
        // Commands bound per row pass a nullable index. A missing index or one outside the point
        // list is ignored.
        if (index is not int i || CurrentItem == null || i < 0 || i >= CurrentItem.Points.Count)
        {
            return;
        }

        GeoLocation target = CurrentItem.Points[i];
        // A break point is turned into a POI instead of being removed, and the graphics refresh is
        // started without waiting. Other points are removed, and the command awaits that removal.
        if (target.IsBreak)
        {
            ConvertSingleBreakToPoiKern(i);
            _ = MapsuiDisplayView?.RefreshGraphicsAsync();
        }
        else
        {
            await RemoveSinglePointFromRouteKern(i);
        }
    }
    [RelayCommand]
    private void ToggleViaShapingPoint(int? index)
    {
        if (index is not int i || CurrentItem == null || i < 0 || i >= CurrentItem.Points.Count)
        {
            return;
        }

        GeoLocation target = CurrentItem.Points[i];
        // The shaping flag is inverted. Setting it clears the via-waypoint flag, and the POI flag
        // is cleared in both cases.
        target.IsShapingPoint = !target.IsShapingPoint;
        if (target.IsShapingPoint)
        {
            target.IsViaPointWaypoint = false;
        }
        target.IsPOI = false;

        SchreibeKompassLogZeile($"[INFO] [{P("IDS_P_DRAW_VIAPOINTS")}] {{Click:Command:{CurrentItem.ItemModus.ToLower()}:{(target.IsShapingPoint ? "Set" : "Removed")}:points->`{i}:{target.Latitude}/{target.Longitude}`}}");
        // The toggled point becomes the aligned point, so JumpToPrev and JumpToNext continue from
        // it.
        equilibrationService.PointToBeAligned = target;
        SofortDieKarteNeuZeichnen(true, false);
    }
    [RelayCommand]
    private void BeginMoveRoutePoint(int? index)
    {
        if (index is not int i || CurrentItem == null || i < 0 || i >= CurrentItem.Points.Count)
        {
            return;
        }

        GeoLocation target = CurrentItem.Points[i];
        // The point is set as aligned before alignment starts, which also moves the reference for
        // prev/next navigation.
        equilibrationService.PointToBeAligned = target;
        BeginAlignByPoint(target);
    }
    [RelayCommand]
    private async Task CalculateCurrentRoute()
    {
        if (CurrentItem is null || !CurrentItem.IsRoute)
        {
            return;
        }

        // The map is redrawn first. Task.Delay(1) then hands control back before the calculation
        // is queued in the dialog callback, which stores the result and redraws again.
        SofortDieKarteNeuZeichnen(true, false);
        await Task.Delay(1);
        DialoginformationVerschickenL(null, _ =>
        {
            RechneAktuelleRouteSammelnUndSpeichern();
            SofortDieKarteNeuZeichnen(true, false);
        });
    }

    [RelayCommand]
    private void ClearAllCalculatedRoutes()
    {
        // Each calculated route is switched to the opposite mode of its current ItemModus.
        foreach (RouteItemViewModel? element in _shell.GetAlleRouten().Where(x => x.IsGerechnet))
        {
            element!.ItemModus = UnsereClipboardCommand.TurnModusIntoOpposite(element!.ItemModus);

            // Nur den Geometrie-Cache invalidieren — Blue-POI-/Point-Clipping-Caches
            // sind davon nicht betroffen und müssen nicht neu aufgebaut werden.
            element!.InvalidateCache();
        }

        // The shaping cache is invalidated once, after all routes have changed.
        equilibrationService.InvalidateShapingCacheUndCacheErgebnis();
    }
    [RelayCommand(CanExecute = nameof(KannRoutenuebersichtZeigen))]
    private void ShowRouteOverview()
    {
        // This toggles the overview. Turning it off needs no cleanup.
        if (IsShowAllRoutesActive)
        {
            IsShowAllRoutesActive = false;
        }
        else
        {
            // Alle Routen schließen, die noch NEU (nicht gerechnet) sind — sie
            // ergeben kein Routenmodell und verstopfen die Listbox mit Geisterzeilen.
            foreach (var route in _shell.GetAlleRouten().Where(r => !r.IsGerechnet && r.RoutingMode == "NEW").ToList())
            {
                _shell.Routes.Remove(route);
            }

            // Die Routenübersicht selbst nicht als Geisterzeile behalten.
            foreach (var item in _shell.AllItems.Where(i => i.ItemModus == UnsereClipboardCommand.OverviewItemMode).ToList())
            {
                _shell.Items.Remove(item);
            }

            // The flag is set only after the cleanup, so listeners of ShowAllRoutesChanged see the
            // trimmed lists.
            IsShowAllRoutesActive = true;
            ShowAllRoutesCommand.NotifyCanExecuteChanged();
            ShowAllRoutesChanged?.Invoke();
        }
    }
    [RelayCommand] private void UiZoomIn() => ChangeUiZoomKern(+_uiZoomStep);
    [RelayCommand] private void UiZoomOut() => ChangeUiZoomKern(-_uiZoomStep);
    /// <summary>
    /// A reset passes 0 to ChangeUiZoomKern, while the other two pass ±_uiZoomStep.
    /// </summary>
    [RelayCommand] private void UiZoomReset() => ChangeUiZoomKern(0);
    [RelayCommand]
    private async Task CreateRoutingOverlayFromItem(RouteItemViewModel? itemViewModel)
    {
        // Only route items are accepted. The map comes from MapsuiDisplayView, which must exist at
        // this point.
        if (itemViewModel is null || !itemViewModel.IsRoute)
        {
            return;
        }

        await CreateRoutingOverlayFromItemAsync(itemViewModel, MapsuiDisplayView!.Map);
    }

    /// <summary>
    /// Wandelt alle Tracks zu neuen Routen um.
    /// Jeder Track wird direkt als Route initialisiert (CreateOverlayFromItemKern).
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannAlleTracksInRoutenWandeln))]
    private void ConvertAllTracksToRoutes()
    {
        // The tracks are ordered by point count, largest first, so the largest track becomes the
        // current item.
        List<RouteItemViewModel> tracks = _shell.Items
            .Where(x => x.IsTrack)
            .OrderByDescending(y => y.Points.Count)
            .ToList();

        // The undo group spans every conversion, so one undo step reverts the whole batch. With no
        // tracks, the group is still opened and closed and the map is redrawn.
        _undo.StartGroup(RouteSyncUndoType.TrackToRoute);

        switch (tracks.Count)
        {
            case 1:
            {
                _shell.CurrentItem = tracks[0];
                CreateOverlayFromItemKern(tracks[0]);
                break;
            }

            case > 1:
            {
                _shell.CurrentItem = tracks[0];
                // With several tracks, the first one is titled from the count: 2 tracks give
                // "1/2", 3 give "1-3/3". Each track is then converted with sequence numbers 1..N
                // in size order.
                tracks[0].Title = tracks.Count == 2 ? "1/2" : $"1-{tracks.Count}/{tracks.Count}";

                int sequence = 1;
                foreach (RouteItemViewModel track in tracks)
                {
                    CreateOverlayFromItemKern(track, isMassTransit: true, groupSequenceNumber: sequence++);
                }

                break;
            }
        }

        SofortDieKarteNeuZeichnen(true, false);
        _undo.EndGroup();
        UnsereClipboardCommand.NotifyAllCanExecuteChanged();
    }
    [RelayCommand(CanExecute = nameof(KannTrackInRouteWandeln))]
    private void ConvertTrackToRoute() => ConvertTrackToRouteKern(_trackToConvert);

    [RelayCommand(CanExecute = nameof(KannTracksZusammenfuehren))]
    private void MergeCheckedTracks()
    {
        // Tracks are merged in order of PartsCount, largest first.
        List<RouteItemViewModel> tracksToMerge = _shell.Items
            .Where(x => x is { Visit: true, IsTrack: true })
            .OrderByDescending(y => y.PartsCount)
            .ToList();

        foreach (RouteItemViewModel element in tracksToMerge)
        {
            element.Visit = true;
        }

        // The Visit flags are cleared only after a successful merge. On failure the tracks stay
        // checked.
        if (MergeCheckedTracksKern(tracksToMerge))
        {
            foreach (RouteItemViewModel element in tracksToMerge)
            {
                element.Visit = false;
            }

            MergeCheckedTracksCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(KannKopieren))]
    private void CopyCurrent()
    {
        // Nothing is copied when the previewed item is the item itself.
        if (PreviewedItemIsItItselfAnyways)
        {
            return;
        }

        // The copy command is picked by the selection mode and runs only if that command can
        // execute. Other modes copy nothing.
        switch (_shell.ItemSelectionMode)
        {
            case EnumSelectionMode.Preview when UnsereClipboardCommand.CopyItemCommand.CanExecute(null):
                UnsereClipboardCommand.CopyItemCommand.Execute(null);
                break;
            case EnumSelectionMode.CheckedTracks when UnsereClipboardCommand.CopyCheckedTracksCommand.CanExecute(null):
                UnsereClipboardCommand.CopyCheckedTracksCommand.Execute(null);
                break;
        }
    }
    [RelayCommand(CanExecute = nameof(KannRouteInTrackWandeln))]
    private async Task ConvertRouteToTrack()
    {
        // The conversion runs in the dialog callback, so this command's task does not wait for it
        // to finish.
        DialoginformationVerschickenL(null, async _ =>
        {
            await BerechneUndKonvertiereDieRouteSofort(CurrentItem!);
        });
    }

    [RelayCommand(CanExecute = nameof(KannAlleRoutenInTracksWandeln))]
    private async Task ConvertAllRoutesToTracks()
    {
        SofortDieKarteNeuZeichnen(true, false);
        List<RouteItemViewModel> routenListe = _shell.GetAlleRouten();

        // Routen nach Anzahl der Punkte sortieren, die größten zuerst.
        routenListe.Sort((x, y) => y.Points.Count.CompareTo(x.Points.Count));
        foreach (RouteItemViewModel route in routenListe)
        {
            DialoginformationVerschickenL(null, async _ =>
            {
                await BerechneUndKonvertiereDieRouteSofort(route!);
            });
        }
    }
}
