/*
 * Handles editing and display state for the main window: it recalculates, clears and reorders the
 * computed route points between user waypoints of the selected route, keeps the UI zoom level,
 * switches the route overview and archive or cloud previews, and opens or closes the track and
 * route editors as the selection changes. Route edits share one pattern: remove the points whose
 * Source is "calc" inside an index range, call RebuildFromSource so RealWaypointFullIndices
 * matches the changed collection, have the selected routing provider fill the gaps, then refresh
 * elevation and ask the map to redraw. The flags _isResettingCheckboxes and
 * _stummeUebersichtsflagge are set around property changes so their change handlers skip work.
 * _editorLoadedItem remembers which item the open editor shows.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Elevation;
using DorsaTia.TdmFormat;
using DorsaTia.Core.Routing;
using DorsaTia.Valhalla;
using DorsaTia.Api.Valhalla;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Chains to the main constructor with a JSON settings service whose file is in the system temp
    /// directory, plus a geocoding service.
    /// </summary>
    public MainWindowViewModel()
        : this(new JsonSettingsService(Path.Combine(Path.GetTempPath(), "callelin-settings.json")),
               new NominatimGeocodingService())
    {
    }

    /// <summary>
    /// Computed from the percentage, so 150 gives 1.5 and the text "150%"; neither is stored, which
    /// is why NotifyZoomChanged must raise their change events.
    /// </summary>
    public double UiScale => UiZoomPercent / 100.0;
    public string UiZoomText => $"{UiZoomPercent}%";
    /// <summary>
    /// Must run after every change of UiZoomPercent: it raises change events for both derived
    /// properties, pushes the new factor into the shared UiScaleProvider and writes the percentage
    /// to the settings.
    /// </summary>
    private void NotifyZoomChanged()
    {
        OnPropertyChanged(nameof(UiScale));
        OnPropertyChanged(nameof(UiZoomText));
        UiScaleProvider.Instance.Scale = UiScale;
        // Persist immediately.
        _settings.Set("UiZoomPercent", UiZoomPercent);
    }
    [RelayCommand]
    private void UiZoomIn() { if (UiZoomPercent < 200) UiZoomPercent += 10; NotifyZoomChanged(); }
    [RelayCommand]
    private void UiZoomOut() { if (UiZoomPercent > 50) UiZoomPercent -= 10; NotifyZoomChanged(); }
    [RelayCommand]
    private void UiZoomReset() { UiZoomPercent = 100; NotifyZoomChanged(); }

    /// <summary>Recalculates a number of consecutive user waypoint segments, starting at
    /// the given user waypoint, with the selected routing provider.</summary>
    public async Task RecalculateSegmentRangeAsync(int userWaypointIndex, int anzahl)
    {
        // Works only on the selected route; a missing route or provider just sets a status message
        // and returns.
        RouteItemViewModel? item = RoutesList.SelectedItem;
        if (item?.SourceRoute == null) { StatusText = Loc.Instance["Mvm_NoRouteSelected"]; return; }
        IRoutingProvider? provider = Routing.SelectedProvider;
        if (provider == null) { StatusText = Loc.Instance["Mvm_NoProviderConfigured"]; return; }

        // n counts the user waypoints, so there are n-1 segments between them.
        int n = item.RealWaypointFullIndices.Count;
        // The start must leave at least one following waypoint. The count is then clamped to the
        // segments that remain: with n=5, start 2 and anzahl 4, Math.Min(4, 5-1-2) gives 2
        // segments, from waypoint 2 to waypoint 4.
        if (userWaypointIndex < 0 || userWaypointIndex >= n - 1 || anzahl < 1) return;
        anzahl = Math.Min(anzahl, n - 1 - userWaypointIndex);

        // If either check returns true, nothing is changed. The second check receives the anzahl+1
        // full indices of the involved waypoints and the function that gives per-point options.
        if (ProSperreGreift(provider)) return;
        if (WegpunktGrenzeGreift(provider, item.SourceRoute.RoutePoints,
                item.RealWaypointFullIndices.Skip(userWaypointIndex).Take(anzahl + 1).ToList(),
                OptionenFuerAbschnitt))
            return;

        // For the offline provider, the coordinates of every involved waypoint go to
        // EnsureOfflineRouteCoverageAsync. Its callback re-runs this method for the same range
        // with copies of the captured values, but only while the route is still in the list. A
        // false result ends this call without touching any points.
        if (provider is ValhallaOfflineRoutingProvider)
        {
            List<(double lon, double lat)> auftragKoords = new();
            for (int j = userWaypointIndex; j <= userWaypointIndex + anzahl; j++)
            {
                GpxRoutePoint wp = item.SourceRoute.RoutePoints[item.RealWaypointFullIndices[j]];
                auftragKoords.Add((wp.Longitude, wp.Latitude));
            }
            RouteItemViewModel checkedItem = item;
            int ersterAuftrag = userWaypointIndex;
            int anzahlAuftrag = anzahl;
            if (!await EnsureOfflineRouteCoverageAsync(auftragKoords,
                    () => RoutesList.Items.Contains(checkedItem)
                        ? (RoutesList.SelectedItem = checkedItem, RecalculateSegmentRangeAsync(ersterAuftrag, anzahlAuftrag)).Item2
                        : Task.CompletedTask))
                return;
        }
        GpxPointCollection<GpxRoutePoint> routePoints = item.SourceRoute.RoutePoints;

        // Delete calc points between the first and last selected user point.
        int abschnittStart = item.RealWaypointFullIndices[userWaypointIndex];
        int abschnittEnde = item.RealWaypointFullIndices[userWaypointIndex + anzahl];
        for (int i = abschnittEnde - 1; i > abschnittStart; i--)
        {
            if (string.Equals(routePoints[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
                routePoints.RemoveAt(i);
        }
        // Removals shift positions, so RealWaypointFullIndices must be rebuilt before punktIndices
        // is read from it on the next lines.
        item.RebuildFromSource();

        // Anzahl+1 Punktindizes, z.B. [A,B,C] für Anzahl=2.
        List<int> punktIndices = item.RealWaypointFullIndices.Skip(userWaypointIndex).Take(anzahl + 1).ToList();
        // Per-segment options: each segment uses the options of its own start point.
        List<RoutingOptions> perSegment = punktIndices.Take(anzahl)
            .Select(i => OptionenFuerAbschnitt(routePoints[i])).ToList();

        // The progress entry is opened with a single step; its key is needed to close it in the
        // finally block.
        ProgressInfoManager blockStatusLimiter = ProgressInfoManager.Current;
        string aktuallerstatus = blockStatusLimiter.Open(
            string.Format(Loc.Instance["Mvm_SegmentProgress"], userWaypointIndex + 1, n - 1, provider.DisplayName),
            0, 1, 0, "RecalculateSegmentRangeAsync");
        try
        {
            // A single segment goes to RecalcSegmentAsync. Larger ranges use the batch call with
            // per-segment options and no progress callback.
            if (anzahl == 1)
                await RecalcSegmentAsync(routePoints, item, punktIndices[0], punktIndices[1], provider, perSegment[0]);
            else
                await RecalcSegmentsAsync(routePoints, item, punktIndices, provider, perSegment, null);
        }
        catch (Exception ex)
        {
            // Routing errors become status text and are not rethrown, so the finally block still
            // runs.
            StatusText = RoutingFehlerMelden(ex, false);
        }
        finally
        {
            // These steps run whether or not routing failed: close the progress entry, refresh
            // elevation for the partly or fully recalculated route, then redraw.
            await blockStatusLimiter.CloseAsync(aktuallerstatus);
            await RefreshRouteElevationAsync(item);
            UpdateMapRoutesRequested?.Invoke(); // Map shows the final route, even after an exception
        }
    }

    /// <summary>Deletes all segment calc points between user waypoint #N and N+1
    /// (shortest route instead of the last recalculated segment route).</summary>
    public void ClearSegmentCalcPoints(int userWaypointIndex)
    {
        // Same range logic as RecalculateSegmentRangeAsync, but for exactly one segment and with
        // no provider. After the removal, the segment is drawn as the direct line between its two
        // waypoints.
        RouteItemViewModel? item = RoutesList.SelectedItem;
        if (item?.SourceRoute == null) return;
        int n = item.RealWaypointFullIndices.Count;
        if (userWaypointIndex < 0 || userWaypointIndex >= n - 1) return;
        GpxPointCollection<GpxRoutePoint> routePoints = item.SourceRoute.RoutePoints;
        int abschnittStart = item.RealWaypointFullIndices[userWaypointIndex];
        int abschnittEnde = item.RealWaypointFullIndices[userWaypointIndex + 1];
        for (int i = abschnittEnde - 1; i > abschnittStart; i--)
            if (string.Equals(routePoints[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
                routePoints.RemoveAt(i);
        item.RebuildFromSource();
        UpdateMapRoutesRequested?.Invoke();
    }

    /// <summary>Swaps the order of two route points (user waypoints) and recalculates
    /// the affected segments with the selected provider.</summary>
    public async Task MoveRoutePointOrderAsync(int userWaypointIndex, int delta)
    {
        RouteItemViewModel? item = RoutesList.SelectedItem;
        if (item?.SourceRoute == null) return;
        int n = item.RealWaypointFullIndices.Count;
        // delta can be negative; the target must also be a valid waypoint index, or nothing
        // happens.
        int ziel = userWaypointIndex + delta;
        if (userWaypointIndex < 0 || userWaypointIndex >= n || ziel < 0 || ziel >= n) return;

        int a = Math.Min(userWaypointIndex, ziel);
        int b = Math.Max(userWaypointIndex, ziel);
        GpxPointCollection<GpxRoutePoint> routePoints = item.SourceRoute.RoutePoints;
        // Computed points are cleared from the waypoint before a (or a itself at the start) up to
        // just before the waypoint after b. Example: n=5, a=2, b=3 removes calc points between
        // full[1] and full[4]-1, which covers segments 1–2, 2–3 and 3–4.
        int bereichStart = a > 0 ? item.RealWaypointFullIndices[a - 1] : item.RealWaypointFullIndices[a];
        int bereichEnde = (b < n - 1 ? item.RealWaypointFullIndices[b + 1] : item.RealWaypointFullIndices[b]) - 1;
        for (int i = bereichEnde; i > bereichStart; i--)
            if (string.Equals(routePoints[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
                routePoints.RemoveAt(i);
        item.RebuildFromSource();

        // The indices are read again after the rebuild, because the removals above moved the
        // waypoints. Only the two points at a and b trade places.
        int posA = item.RealWaypointFullIndices[a];
        int posB = item.RealWaypointFullIndices[b];
        (routePoints[posA], routePoints[posB]) = (routePoints[posB], routePoints[posA]);
        // A second rebuild is needed because the waypoint order changed. The map is updated at
        // once, so the new order shows even if no provider is set.
        item.RebuildFromSource();
        UpdateMapRoutesRequested?.Invoke();

        IRoutingProvider? provider = Routing.SelectedProvider;
        // Without a provider the swapped points stay joined by straight lines, and only a status
        // message is shown.
        if (provider == null)
        {
            StatusText = Loc.Instance["Mvm_NoProviderStraightLine"];
            return;
        }
        if (ProSperreGreift(provider)) return;

        ProgressInfoManager blockStatusLimiter = ProgressInfoManager.Current;
        // One step for the a–b segment plus one for each neighbour segment that exists: with a=2,
        // b=3 and n=5 that gives 3.
        int bekannteSchritte = 1 + (a > 0 ? 1 : 0) + (b < n - 1 ? 1 : 0);
        string aktuallerstatus = blockStatusLimiter.Open(Loc.Instance["Mvm_RecalcRoute"], 0, bekannteSchritte, 0, "MoveRoutePointOrderAsync");
        try
        {
            // All segments share one set of options from the routing settings, unlike
            // RecalculateSegmentRangeAsync, which uses the options of each segment's start point.
            RoutingOptions options = Routing.BuildRoutingOptions();
            // The waypoints before a and after b are added only when they exist, so betroffene
            // holds 2 to 4 indices and betroffene.Count-1 segments.
            List<int> betroffene = new(4);
            if (a > 0) betroffene.Add(item.RealWaypointFullIndices[a - 1]);
            betroffene.Add(item.RealWaypointFullIndices[a]);
            betroffene.Add(item.RealWaypointFullIndices[b]);
            if (b < n - 1) betroffene.Add(item.RealWaypointFullIndices[b + 1]);

            // Reports step 1 up front; the callback then reports (done, total) as the batch
            // proceeds.
            blockStatusLimiter.Report(Loc.Instance["Mvm_NewSegment"], 1, bekannteSchritte, aktuallerstatus);
            await RecalcSegmentsAsync(routePoints, item, betroffene, provider,
                Enumerable.Repeat(options, betroffene.Count - 1).ToList(),
                (fertig, alle) => { blockStatusLimiter.Report(Loc.Instance["Mvm_NewSegment"], fertig, alle, aktuallerstatus); });
        }
        catch (Exception ex)
        {
            StatusText = RoutingFehlerMelden(ex, false);
        }
        finally
        {
            await blockStatusLimiter.CloseAsync(aktuallerstatus);
            await RefreshRouteElevationAsync(item);
            UpdateMapRoutesRequested?.Invoke();
        }
    }

    /// <summary>Wegpunktpositions-/Routengeometrie-Änderung im eingebetteten Editor:
    /// nur Stats + Kartendarstellung neu berechnen –
    /// bewusst KEIN automatisches Neuberechnen der Punktfolgen.</summary>
    public void NotifyRouteGeometryChanged()
    {
        // Only rebuilds statistics and redraws; computed points are left as they are.
        RoutesList.SelectedItem?.RebuildFromSource();
        UpdateMapRoutesRequested?.Invoke();
    }

    [RelayCommand]
    private void ClearAllCalculatedRoutes()
    {
        RouteItemViewModel? item = RoutesList.SelectedItem;
        if (item?.SourceRoute == null)
        {
            StatusText = Loc.Instance["Mvm_NoRouteSelected"];
            return;
        }
        // The count of removed points goes into the status message; zero is reported too.
        int entfernt = ClearAllCalcPointsCore(item);
        UpdateMapRoutesRequested?.Invoke();
        StatusText = string.Format(Loc.Instance["Mvm_CalcPointsCleared"], entfernt);
    }

    /// <summary>Removes all calc points from the route (shortest route) – without
    /// any UI output.</summary>
    private static int ClearAllCalcPointsCore(RouteItemViewModel item)
    {
        if (item.SourceRoute == null) return 0;
        GpxPointCollection<GpxRoutePoint> routePoints = item.SourceRoute.RoutePoints;
        int entfernt = 0;
        // Scans backwards over the whole route so each RemoveAt leaves the indices still to visit
        // unchanged. An empty route returns 0 but is still rebuilt.
        for (int i = routePoints.Count - 1; i >= 0; i--)
        {
            if (string.Equals(routePoints[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
            {
                routePoints.RemoveAt(i);
                entfernt++;
            }
        }
        item.RebuildFromSource();
        return entfernt;
    }
    /// <summary>
    /// Requires every condition passed to Routenuebersicht.KannZeigen, and is false while an
    /// animation or video render is active.
    /// </summary>
    public bool KannRoutenuebersichtZeigen => Routenuebersicht.KannZeigen(
        UserProfileService.Instance.IsEnabled(UserProfileMode.Expert),
        RoutesList.Items.Count, TrackList.SelectedItem != null || TrackList.Items.Any(t => t.IsSelected),
        IsEditorOpen, IsDatabaseViewActive, QuickRouting.IsActive)
        && !IsAnimationActive
        && !IsRenderVideoActive;

    /// <summary>
    /// Enabled only through KannRoutenuebersichtZeigen.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannRoutenuebersichtZeigen))]
    private void ShowRouteOverview()
    {
        // Silent: the toggle's changed code must not fire ShowAllRoutesChanged here;
        // it is raised once at the end.
        _stummeUebersichtsflagge = true;
        // The flag is reset in finally, so a throwing setter cannot leave change handling switched
        // off.
        try { IsShowAllRoutesActive = true; } finally { _stummeUebersichtsflagge = false; }
        // Uncheck all routes without the per-checkbox handling.
        _isResettingCheckboxes = true;
        try { foreach (RouteItemViewModel r in RoutesList.Items) r.IsSelected = false; }
        finally { _isResettingCheckboxes = false; }
        // Runs after the checkbox reset so nothing stays highlighted; ShowAllRoutesChanged is
        // raised only after all these state changes.
        RoutesList.SelectedItem = null;
        ShowAllRoutesChanged?.Invoke();
    }

    /// <summary>Ends the route overview silently: resets the state without
    /// raising ShowAllRoutesChanged.</summary>
    public void BeendeRoutenuebersichtStumm()
    {
        // Does nothing when the overview is already off, so no property change fires.
        if (!IsShowAllRoutesActive) return;
        _stummeUebersichtsflagge = true;
        try { IsShowAllRoutesActive = false; }
        finally { _stummeUebersichtsflagge = false; }
    }
    public event Action? ShowAllRoutesChanged;
    public bool IsPreviewVisible => PreviewItem != null;
    public string PreviewSummary => PreviewItem != null
        ? string.Format(Loc.Instance["Mvm_PreviewSummary"], PreviewItem.DurationText, PreviewItem.DistanceText, PreviewItem.PointCount)
        : "";

    /// <summary>
    /// An item that cannot be previewed clears the preview, the same as null.
    /// </summary>
    public void SetPreview(ArchiveItemViewModel? item)
    {
        // NULL clears the preview only.
        if (item == null || !item.IsPreviewable)
        {
            PreviewItem = null;
            return;
        }
        // While previewing a storage item, no track/route remains selected:
        // neither checkboxes nor selection remain highlighted – the preview item gets its own color (below).
        ClearTrackAndRouteSelections();
        // A track takes precedence over a route. Both get the same red colour, which sets them
        // apart from the cleared selections.
        if (item.SourceTrack != null)
            PreviewItem = new RouteItemViewModel(item.SourceTrack)
            {
                SourceFileName = Path.GetFileName(item.FullPath),
                SourceFilePath = item.FullPath,
                ColorHex = "#FFE53935"
            };
        else if (item.SourceRoute != null)
            PreviewItem = new RouteItemViewModel(item.SourceRoute)
            {
                SourceFileName = Path.GetFileName(item.FullPath),
                SourceFilePath = item.FullPath,
                ColorHex = "#FFE53935"
            };
    }

    /// <summary>Preview from the cloud – without a local file.</summary>
    public void SetCloudPreview(GpxTrack? track = null, GpxRoute? route = null, string? fileName = null)
    {
        // A track takes precedence. The route! on the else branch holds because the first line
        // returned when both were null.
        if (track == null && route == null) { PreviewItem = null; return; }
        // While previewing a cloud track/route, do not leave a selected track/route behind.
        ClearTrackAndRouteSelections();
        if (track != null)
            PreviewItem = new RouteItemViewModel(track) { SourceFileName = fileName ?? "", ColorHex = "#FFE53935" };
        else
            PreviewItem = new RouteItemViewModel(route!) { SourceFileName = fileName ?? "", ColorHex = "#FFE53935" };
    }

    /// <summary>Deselects all selected tracks and routes (checkboxes + selection highlighting, incl.
    /// the aggregate visibility), e.g. after a storage preview that does not register any track/route.</summary>
    private void ClearTrackAndRouteSelections()
    {
        // The flag makes per-item selection handlers skip work during the bulk reset. SelectedItem
        // is only assigned when it is set.
        _isResettingCheckboxes = true;
        try
        {
            foreach (RouteItemViewModel t in TrackList.Items) t.IsSelected = false;
            foreach (RouteItemViewModel r in RoutesList.Items) r.IsSelected = false;
            if (TrackList.SelectedItem != null) TrackList.SelectedItem = null;
            if (RoutesList.SelectedItem != null) RoutesList.SelectedItem = null;
        }
        finally { _isResettingCheckboxes = false; }
        // Runs after the flag is cleared, so the aggregate visibility is recalculated once for the
        // final state.
        InvalidateAggregate();
    }

    /// <summary>
    /// The info view is hidden while any preview is shown, even if an item is selected.
    /// </summary>
    public bool IsInfoViewVisible => CurrentItem != null && IsTrackOrRouteInfoVisible && PreviewItem == null;
    public string CurrentEditorHeader => CurrentItem != null
        ? string.Format(Loc.Instance["Mvm_EditItemHeader"], CurrentItem.Type, CurrentItem.Name)
        : Loc.Instance["Mvm_NoItemSelected"];
    public void OpenEditor()
    {
        // Loading runs only when IsEditorOpeningAllowed is true; LadeEditorInhalt itself has no
        // such gate.
        if (!IsEditorOpeningAllowed) return;
        LadeEditorInhalt();
    }

    /// <summary>Loads editor content for CurrentItem.</summary>
    private void LadeEditorInhalt()
    {
        if (CurrentItem == null) return;
        IsEditorOpen = true;
        // UpdateSelectionState compares this reference with CurrentItem to decide whether a new
        // selection must reload the editor.
        _editorLoadedItem = CurrentItem;
        IsSpeedMappingActive = false;
        // A track is checked first. An item with neither a track nor a route leaves the editor
        // open with both panels hidden.
        if (CurrentItem.SourceTrack != null)
        {
            TrackEditor.LoadTrack(CurrentItem.SourceTrack);
            TrackEditor.IsVisible = true;
            RouteEditor.IsVisible = false;
        }
        else if (CurrentItem.SourceRoute != null)
        {
            RouteEditor.LoadRoute(CurrentItem.SourceRoute);
            RouteEditor.IsVisible = true;
            TrackEditor.IsVisible = false;
        }
        else
        {
            TrackEditor.IsVisible = false;
            RouteEditor.IsVisible = false;
        }
        OnPropertyChanged(nameof(CurrentItem));
        OnPropertyChanged(nameof(CurrentEditorHeader));
        OnPropertyChanged(nameof(IsTrackEditorVisible));
        OnPropertyChanged(nameof(IsRouteEditorVisible));
        MeldeWegpunktVerschieben();
    }

    public void CloseEditor()
    {
        // If undocked: close via the window.
        if (IsEditorUndocked && AbgedocktenEditorSchliessenAngefordert != null)
        { AbgedocktenEditorSchliessenAngefordert(); return; }
        // No window to close: dock back silently.
        if (IsEditorUndocked) IsEditorUndocked = false;
        CloseEditorCore();
    }

    /// <summary>Actually closes and removes the content (embedded or after detached closing).</summary>
    private void CloseEditorCore()
    {
        // A version is recorded for the loaded item only if the editor was open; the state is
        // reset afterwards, so a second close records nothing.
        if (IsEditorOpen)
            RecordVersion(_editorLoadedItem, null, false);
        IsEditorOpen = false;
        _editorLoadedItem = null;
        TrackEditor.IsVisible = false;
        RouteEditor.IsVisible = false;
        OnPropertyChanged(nameof(IsTrackEditorVisible));
        OnPropertyChanged(nameof(IsRouteEditorVisible));
        MeldeWegpunktVerschieben();
    }

    /// <summary>
    /// Both depend on IsEditorOpen and CurrentItem, so they must be raised again whenever either
    /// changes.
    /// </summary>
    public bool IsTrackEditorVisible => IsEditorOpen && CurrentItem?.SourceTrack != null;
    public bool IsRouteEditorVisible => IsEditorOpen && CurrentItem?.SourceRoute != null;
    /// <summary>
    /// Width limits for the editor column: 470–700 with the embedded editor shown, otherwise 0; the
    /// right area needs at least 530 with the editor and 200 without.
    /// </summary>
    public double EditorColumnMinWidth => IsEmbeddedEditorVisible ? 470 : 0;
    public double EditorColumnMaxWidth => IsEmbeddedEditorVisible ? 700 : 0;
    public double RightAreaMinWidth => IsEmbeddedEditorVisible ? 530 : 200;
    /// <summary>
    /// Called after a unit setting change: each item re-raises its display properties, and the
    /// profile position text is refreshed.
    /// </summary>
    public void MeldeEinheitGeaendert()
    {
        foreach (RouteItemViewModel item in AllItems)
            item.MeldeAnzeigeNeu();
        OnPropertyChanged(nameof(ProfilePositionText));
    }

    /// <summary>Current unit setting (km/mi) – for track list column headers etc.; kept up to date via
    /// notification on change.</summary>
    public string DistanceUnit => _settings.Get("DistanceUnit", "km") ?? "km";
    public bool IsShapingAvailable => true;
    /// <summary>
    /// A new dictionary is built on each read, so the texts follow the current localization.
    /// </summary>
    public Dictionary<ShapingPointOptionEnum, string> ShapingPointOptionsShort => new()
    {
        { ShapingPointOptionEnum.Disabled,    Loc.Instance["AbR3Pix_ShapingOff"] },
        { ShapingPointOptionEnum.Auto,   Loc.Instance["AbR3Pix_ShapingAuto"] },
        { ShapingPointOptionEnum.Manual, Loc.Instance["AbR3Pix_ShapingManual"] },
    };

    /// <summary>
    /// True only for a selected route with no selected track, and only when that route reports
    /// IstRundtour.
    /// </summary>
    public bool AktuelleRouteIstRundtour => TrackList.SelectedItem == null && RoutesList.SelectedItem?.SourceRoute != null && RoutesList.SelectedItem.IstRundtour;

    /// <summary>Updates the selection flags and dependent properties after a selection change.</summary>
    private void UpdateSelectionState()
    {
        IsTrackSelected = TrackList.SelectedItem != null;
        IsRouteSelected = RoutesList.SelectedItem != null;
        OnPropertyChanged(nameof(AktuelleRouteIstRundtour));
        // Speed mapping applies only to tracks and is switched off for any other selection.
        if (CurrentItem?.SourceTrack == null) IsSpeedMappingActive = false;

        OnPropertyChanged(nameof(CurrentItem));
        OnPropertyChanged(nameof(CurrentEditorHeader));
        OnPropertyChanged(nameof(IsInfoViewVisible));
        OnPropertyChanged(nameof(CanClipPoints));
        MeldeKontextmenueKommandos();
        MeldeEinfaerbungNachAuswahlwechsel();

        // An undocked editor follows the selection itself, so the open and close logic below is
        // skipped.
        if (IsEditorUndocked)
        {
            // The undocked editor follows the selection.
            AbgedocktenEditorNachfuehren();
            return;
        }
        // With nothing selected an open editor is closed. A different selected item reloads the
        // editor through OpenEditor, which is still subject to IsEditorOpeningAllowed.
        if (CurrentItem == null)
        { if (IsEditorOpen) CloseEditorCore(); }
        else
        {
            if (IsEditorOpen && !ReferenceEquals(CurrentItem, _editorLoadedItem))
            { OpenEditor(); return; }
            OnPropertyChanged(nameof(IsTrackEditorVisible));
            OnPropertyChanged(nameof(IsRouteEditorVisible));
        }
    }
    /// <summary>Formatted version number from the assembly (short version without revision).</summary>
    public string AppVersion
    {
        get
        {
            Version? v = Assembly.GetExecutingAssembly().GetName().Version;
            return v != null ? $"{v.Major}.{v.Minor}.{v.Build}" : "";
        }
    }
}
