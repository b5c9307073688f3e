/*
 * Drives the map's quick offline-region toggle, a window-level progress bar for offline tile work,
 * and a set of track and route commands. UpdateQuickOfflineToggle finds the regions that cover the
 * current view while the map is in offline mode, fills QuickOfflineRegions and resolves the
 * selection. It then calls RefreshQuickOfflineDownloadState, which derives the flags that the
 * tooltip and the toggle command read. A click cancels a running download, starts a download, or
 * activates or deactivates the region, and RegionDownloadChanged events flow back through
 * OnQuickOfflineRegionDownloadChanged once the handler is hooked. Tile progress states are moved
 * onto the dispatcher, stale ones are dropped by sequence number, and a finished bar lingers until
 * 1200 ms after it appeared.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Exceptions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.MapTileSystem;
using DorsaTia.Offline;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Quick offline toggle

        /// <summary>
        /// Fraction from 0 to 1 of the selected region's running download, for a progress bar. It
        /// is written only by RefreshQuickOfflineDownloadState, which clamps it and resets it to 0
        /// when nothing runs.
        /// </summary>
        public double QuickOfflineDownloadValue
        {
            get => quickOfflineDownloadValue;
            private set => SetProperty(ref quickOfflineDownloadValue, value);
        }

        /// <summary>
        /// Chooses the text by priority: preparing, then running, then not installed, then map part
        /// missing, then activate or deactivate. It reads flags set by
        /// RefreshQuickOfflineDownloadState, which raises the change notification for this property
        /// after every refresh. Any exception is logged and the activate text is returned.
        /// </summary>
        public string QuickOfflineToggleTooltip
        {
            get
            {
                try
                {
                    // Preparing wins over every other state, so no sizes are shown while
                    // DownloadRegionFromQuickToggleAsync has not yet returned.
                    if (IsQuickOfflineDownloadPreparing)
                    {
                        return Resources.Tooltip_QuickOfflinePreparing;
                    }

                    var offlineMaps = SettingsViewModel.OfflineMaps;
                    var regionId = SelectedQuickOfflineRegionId;

                    if (IsQuickOfflineDownloadRunning)
                    {
                        // The tooltip states what the running download means and, when known,
                        // the bytes downloaded / size.
                        var detail = QuickOfflineDownloadDetail(offlineMaps.FindRunningDownload(regionId));
                        // The detail is empty when no running item is found or its total is
                        // unknown, so only the cancel text is shown.
                        return string.IsNullOrEmpty(detail)
                            ? Resources.Tooltip_QuickOfflineCancelDownload
                            : Resources.Tooltip_QuickOfflineCancelDownload + Environment.NewLine + detail;
                    }

                    if (!IsSelectedQuickRegionInstalled)
                    {
                        // Not installed yet: clicking starts the download. `Resume` takes
                        // over when part of the region has already been downloaded.
                        var partialBytes = offlineMaps.PartialRegionSizeBytes(regionId);
                        var totalBytes = offlineMaps.ApproxRegionSizeBytes(regionId);
                        // Bytes already on disk switch the wording: 0 gives the download text, and
                        // anything above 0 gives the resume text.
                        var tooltip = partialBytes > 0
                            ? Resources.Tooltip_QuickOfflineResume
                            : Resources.Tooltip_QuickOfflineDownload;

                        // The approximate region size. Omitted when unknown.
                        if (totalBytes > 0)
                        {
                            // The size goes on a second line, for example the download text, a
                            // newline, then "~" plus the size formatted by FormatSize.
                            tooltip += Environment.NewLine + "~" + OfflineMapItemViewModel.FormatSize(totalBytes);
                        }

                        return tooltip;
                    }

                    // Only installed regions reach this check. The map-missing flag is false while
                    // the region is active, so active regions skip to the activate/deactivate
                    // branch.
                    if (IsSelectedQuickRegionMapMissing)
                    {
                        // Installed, but the map part is missing. Clicking downloads the
                        // missing part.
                        var tooltip = Resources.Tooltip_QuickOfflineDownloadMissingPart;
                        var pendingBytes = offlineMaps.PendingApproxRegionSizeBytes(regionId);
                        if (pendingBytes > 0)
                        {
                            tooltip += Environment.NewLine + "~" + OfflineMapItemViewModel.FormatSize(pendingBytes);
                        }

                        return tooltip;
                    }

                    var text = IsSelectedQuickRegionActive
                        ? Resources.Tooltip_QuickOfflineDeactivate
                        : Resources.Tooltip_QuickOfflineActivate;

                    // Routing-only regions get an additional, wrapped hint.
                    if (offlineMaps.IsRegionRoutingOnly(regionId))
                    {
                        // The hint is word-wrapped by WrapQuickOfflineHint so that long CJK or
                        // Latin text fits the tooltip width.
                        text += Environment.NewLine + WrapQuickOfflineHint(
                            OfflineRegionInfo.RoutingOnlyHint);
                    }

                    return text;
                }
                catch (Exception ex)
                {
                    // The tooltip must never throw into the binding, so failures are traced under
                    // the "Error" category and a neutral text is used instead.
                    Trace.WriteLine($"MainViewModel.QuickOfflineToggleTooltip failed: {ex}", "Error");
                    return Resources.Tooltip_QuickOfflineActivate;
                }
            }
        }

        /// <summary>
        /// Builds "downloaded / total (percent)" from the running item. It returns an empty string
        /// when there is no item or the total is 0 or negative, because a ratio against an unknown
        /// total would be meaningless.
        /// </summary>
        private static string QuickOfflineDownloadDetail(OfflineMapItemViewModel running)
        {
            if (running == null || running.TotalBytes <= 0)
            {
                return string.Empty;
            }

            var percent = FormatQuickOfflinePercent(running.ProgressPercent);
            return $"{OfflineMapItemViewModel.FormatSize(running.DownloadedBytes)} / {OfflineMapItemViewModel.FormatSize(running.TotalBytes)} ({percent})";
        }

        private static string FormatQuickOfflinePercent(double percent)
        {
            var culture = CultureInfo.CurrentCulture;
            // ProgressPercent is on a 0–100 scale while the "P0" format multiplies by 100, hence
            // the division. For example, 42.4 becomes 0.424 and is shown as a whole-number
            // percentage, 42, with the current culture's percent sign.
            return (percent / 100d).ToString("P0", culture);
        }

        /// <summary>
        /// Greedy word wrap that measures in columns, where wide characters count 2. A line breaks
        /// before a token that would pass QuickOfflineHintWidth, but never while the line is still
        /// empty, so a single token wider than the limit stays whole on its own line. A null or
        /// empty text is returned unchanged.
        /// </summary>
        private static string WrapQuickOfflineHint(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // The 16 extra characters of capacity leave room for the inserted line breaks.
            var builder = new System.Text.StringBuilder(text.Length + 16);
            var lineWidth = 0;
            foreach (var token in SplitIntoQuickOfflineHintTokens(text))
            {
                if (token == " ")
                {
                    // A space is kept only inside a line and never begins a new one.
                    if (lineWidth <= 0) continue;
                    builder.Append(' ');
                    lineWidth += 1;
                    continue;
                }

                var tokenWidth = QuickOfflineHintWidthOf(token);
                // Suppose the width were 10: "abcdef" (6) plus a space (7) plus "ghij" (4) would
                // reach 11, so the space is trimmed and "ghij" starts a new line.
                if (lineWidth > 0 && lineWidth + tokenWidth > QuickOfflineHintWidth)
                {
                    // Removes the spaces added before the break so that no wrapped line ends in
                    // blanks.
                    while (builder.Length > 0 && builder[builder.Length - 1] == ' ')
                    {
                        builder.Length -= 1;
                    }

                    builder.Append(Environment.NewLine);
                    lineWidth = 0;
                }

                builder.Append(token);
                lineWidth += tokenWidth;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Splits the text into wrap units. Each run of characters that are neither spaces nor wide
        /// becomes one token, such as a Latin word, while each space and each wide character
        /// becomes its own token, so CJK text can break between any two characters. For example,
        /// "GPS地図。" gives "GPS", "地", "図。".
        /// </summary>
        private static List<string> SplitIntoQuickOfflineHintTokens(string text)
        {
            // Closing punctuation such as full stops, commas and closing brackets. These are
            // attached to the preceding token so that they never begin a line.
            const string ClosingMarks = "。、，．！？）」』】〉》”’…—～";
            var tokens = new List<string>();
            var latin = new System.Text.StringBuilder();
            foreach (var ch in text)
            {
                if (ch == ' ' || IsWideCharacter(ch))
                {
                    if (latin.Length > 0)
                    {
                        tokens.Add(latin.ToString());
                        latin.Length = 0;
                    }

                    // A closing mark with no earlier token, at the very start of the text, becomes
                    // a token of its own.
                    if (ch != ' ' && ClosingMarks.IndexOf(ch) >= 0 && tokens.Count > 0)
                    {
                        tokens[tokens.Count - 1] += ch;
                    }
                    else
                    {
                        tokens.Add(ch.ToString());
                    }
                }
                else
                {
                    latin.Append(ch);
                }
            }

            // Flushes a Latin run that reaches the end of the text, which no space or wide
            // character closed.
            if (latin.Length > 0)
            {
                tokens.Add(latin.ToString());
            }

            return tokens;
        }

        /// <summary>
        /// Column width of a token. For example, "図。" counts 4 and "GPS" counts 3.
        /// </summary>
        private static int QuickOfflineHintWidthOf(string token)
        {
            var width = 0;
            foreach (var ch in token)
            {
                width += IsWideCharacter(ch) ? 2 : 1;
            }

            return width;
        }

        /// <summary>
        /// Tests single UTF-16 chars against fixed ranges. A surrogate pair is therefore counted as
        /// two narrow chars.
        /// </summary>
        private static bool IsWideCharacter(char c)
        {
            return (c >= 0x3000 && c <= 0x303F)        // CJK punctuation, e. g. 。、「」
                   || (c >= 0x3040 && c <= 0x30FF)     // hiragana, katakana
                   || (c >= 0x4E00 && c <= 0x9FFF)     // CJK unified ideographs
                   || (c >= 0xFF00 && c <= 0xFF60);    // fullwidth forms
        }

        /// <summary>
        /// Created lazily, once. It can run only when a region is selected and no download for it
        /// is being prepared, which stops a second click from starting a second download during
        /// preparation.
        /// </summary>
        public ICommand QuickOfflineToggleCommand => quickOfflineToggleCommand ??= new CommandHandler(
            () => ExecuteQuickOfflineToggle(),
            () => !string.IsNullOrEmpty(SelectedQuickOfflineRegionId) && !IsQuickOfflineDownloadPreparing);

        /// <summary>
        /// The order of the checks matters. A running download is cancelled first, so clicking
        /// during a download never starts another one. Then a missing region is downloaded, then a
        /// missing map part is downloaded, and only an installed, complete region is activated or
        /// deactivated. Failures are traced and swallowed.
        /// </summary>
        private void ExecuteQuickOfflineToggle()
        {
            try
            {
                var offlineMaps = SettingsViewModel.OfflineMaps;
                var regionId = SelectedQuickOfflineRegionId;
                // The selection is read again here because it may have changed since CanExecute
                // last ran.
                if (string.IsNullOrEmpty(regionId)) return;

                if (offlineMaps.IsRegionDownloading(regionId))
                {
                    offlineMaps.CancelRegionDownload(regionId);
                    return;
                }

                // Asks the offline maps directly instead of the cached
                // IsSelectedQuickRegionInstalled flag, so a stale flag cannot cause a wrong
                // action.
                if (!offlineMaps.IsRegionAvailable(regionId))
                {
                    StartQuickOfflineDownload(regionId);
                    return;
                }

                // Uses the flag from the last refresh. It is true only for installed regions that
                // are not active.
                if (IsSelectedQuickRegionMapMissing)
                {
                    StartQuickOfflineDownload(regionId);
                    return;
                }

                if (IsSelectedQuickRegionActive)
                {
                    offlineMaps.DeactivateRegion();
                }
                else
                {
                    offlineMaps.ActivateRegion(regionId);
                }

                // Activation changes IsSelectedQuickRegionActive and, with it, the map-missing
                // flag, so the derived flags and the tooltip are recomputed.
                RefreshQuickOfflineDownloadState();

                // The coverage overlay is redrawn only while it is shown, so it can reflect the
                // new active region.
                if (DorsaTia.Helpers.OfflineCoverageViewer.Instance.IsShown)
                {
                    DorsaTia.Helpers.OfflineCoverageViewer.Instance.Redraw();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteQuickOfflineToggle failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Fire-and-forget from ExecuteQuickOfflineToggle, which returns at once. Every exception
        /// is caught here, because an async void method cannot pass errors back to its caller.
        /// ConfigureAwait(true) resumes on the captured context, so the finally block updates the
        /// bound properties there.
        /// </summary>
        private async void StartQuickOfflineDownload(string regionId)
        {
            try
            {
                // The region is marked as preparing until the download call returns.
                quickOfflineDownloadPreparingRegionId = regionId;
                // The preparing id is set before the refresh, so the tooltip shows preparing and
                // CanExecute turns false before the await begins.
                RefreshQuickOfflineDownloadState();
                await SettingsViewModel.OfflineMaps.DownloadRegionFromQuickToggleAsync(regionId).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.StartQuickOfflineDownload failed: {ex}", "Error");
            }
            finally
            {
                // Cleared in finally so that a failed or cancelled download never leaves the
                // toggle stuck in preparing.
                quickOfflineDownloadPreparingRegionId = null;
                RefreshQuickOfflineDownloadState();
            }
        }

        /// <summary>
        /// Derives the toggle-local state ("installed", "preparing", "running") of
        /// the selected region from the offline maps.
        /// </summary>
        private void RefreshQuickOfflineDownloadState()
        {
            try
            {
                var selectedId = SelectedQuickOfflineRegionId;
                // With no selection, every flag and the progress value are reset and the computed
                // properties are notified, so the UI shows nothing stale.
                if (string.IsNullOrEmpty(selectedId))
                {
                    IsSelectedQuickRegionInstalled = false;
                    IsSelectedQuickRegionMapMissing = false;
                    IsSelectedQuickRegionOutdated = false;
                    IsQuickOfflineDownloadPreparing = false;
                    IsQuickOfflineDownloadRunning = false;
                    IsQuickOfflineDownloadVisible = false;
                    IsQuickOfflineDownloadIndeterminate = false;
                    QuickOfflineDownloadValue = 0d;
                    OnPropertyChanged(nameof(QuickOfflineToggleTooltip));
                    OnPropertyChanged(nameof(IsSelectedQuickRegionActive));
                    return;
                }

                var offlineMaps = SettingsViewModel.OfflineMaps;
                // Compared case-insensitively against the id stored by StartQuickOfflineDownload.
                var isPreparing = string.Equals(selectedId, quickOfflineDownloadPreparingRegionId, StringComparison.OrdinalIgnoreCase);
                var running = offlineMaps.FindRunningDownload(selectedId);
                // A running item counts only while it is busy. A finished item still returned by
                // the lookup is treated as not running.
                var isRunning = running != null && running.IsBusy;

                IsSelectedQuickRegionInstalled = offlineMaps.IsRegionAvailable(selectedId);
                // Active regions never count as missing a map part, whatever IsMapMissing reports.
                IsSelectedQuickRegionMapMissing = offlineMaps.IsMapMissing(selectedId)
                                                  && !IsSelectedQuickRegionActive;
                // Outdated is "installed but behind". Not shown while a map part is
                // missing — that state already has its own action — and not while
                // this region is busy itself.
                IsSelectedQuickRegionOutdated = IsSelectedQuickRegionInstalled
                                                && !IsSelectedQuickRegionMapMissing
                                                && !isRunning
                                                && offlineMaps.IsRegionOutdated(selectedId);
                IsQuickOfflineDownloadPreparing = isPreparing;
                IsQuickOfflineDownloadRunning = isRunning;
                IsQuickOfflineDownloadVisible = isPreparing || isRunning;
                // Preparing has no byte counts, and a running download without a known total
                // cannot show a fraction, so both show a busy animation.
                IsQuickOfflineDownloadIndeterminate = isPreparing || (isRunning && !(running.TotalBytes > 0));
                // For example, 37.5 percent gives 0.375, while an out-of-range 120 is clamped to 1
                // and a negative value to 0.
                QuickOfflineDownloadValue = isRunning
                    ? Math.Max(0d, Math.Min(1d, running.ProgressPercent / 100d))
                    : 0d;
                // These two properties are computed by getters, so they are notified explicitly
                // after the flags they depend on change.
                OnPropertyChanged(nameof(QuickOfflineToggleTooltip));
                OnPropertyChanged(nameof(IsSelectedQuickRegionActive));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.RefreshQuickOfflineDownloadState failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Handler for RegionDownloadChanged. It refreshes the badge of the first dropdown entry
        /// with that id, if any. It refreshes the toggle flags only when the id is the selected
        /// region. After the region stops downloading and is available, it rebuilds the whole
        /// toggle, because the set of covering regions may now include it.
        /// </summary>
        private void OnQuickOfflineRegionDownloadChanged(string regionId)
        {
            try
            {
                if (string.IsNullOrEmpty(regionId))
                {
                    return;
                }

                var offlineMaps = SettingsViewModel.OfflineMaps;
                foreach (var region in QuickOfflineRegions)
                {
                    if (string.Equals(region.Id, regionId, StringComparison.OrdinalIgnoreCase))
                    {
                        RefreshQuickOfflineRegionState(offlineMaps, region);
                        break;
                    }
                }

                if (string.Equals(regionId, SelectedQuickOfflineRegionId, StringComparison.OrdinalIgnoreCase))
                {
                    RefreshQuickOfflineDownloadState();
                }

                // Re-evaluate coverage for a region that is no longer downloading and
                // has become installed — otherwise the dropdown can stay empty/stale.
                if (!offlineMaps.IsRegionDownloading(regionId) && offlineMaps.IsRegionAvailable(regionId))
                {
                    UpdateQuickOfflineToggle();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnQuickOfflineRegionDownloadChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Re-evaluates whether the quick toggle should be shown and which
        /// regions it offers. Hides the whole control when the map is not in
        /// offline mode or no region covers the view. Otherwise populates the
        /// dropdown with the regions covering the view and resolves the selection.
        /// </summary>
        public void UpdateQuickOfflineToggle()
        {
            try
            {
                // The toggle needs offline map mode and a map instance. Without either, it is
                // hidden, emptied and left with no selection.
                var isOfflineActive = MapMode == MapModeEnum.OfflineMap && Map != null;
                IsOfflineMapActive = isOfflineActive;

                if (!isOfflineActive)
                {
                    IsQuickOfflineVisible = false;
                    QuickOfflineRegions.Clear();
                    SelectedQuickOfflineRegionId = null;
                    return;
                }

                var offlineMaps = SettingsViewModel.OfflineMaps;
                // Attaches the download-change handler once, so events update the badges from then
                // on.
                EnsureQuickOfflineDownloadHook(offlineMaps);

                var bounds = DorsaTia.Helpers.OfflineCoverageViewer.Instance.Bounds;
                var rect = Map.BoundingRectangle;
                var centerLon = Map.Center.Longitude;
                var centerLat = Map.Center.Latitude;

                // When the view spans the full 360 deg of longitude, push the
                // west/east bounds to -180/180 so no region is excluded.
                var viewWest = rect.West;
                var viewEast = rect.East;
                // The width of the whole world in pixels at this zoom, with 256-pixel tiles. At
                // zoom 2 that is 1024 px, so a 1280 px wide map spans 1280 / 1024 × 360 = 450°,
                // and the bounds are widened to the full range. At zoom 3 (2048 px), it spans 225°
                // and the rectangle's own bounds are kept.
                var pixelSize = 256d * Math.Pow(2d, Map.ZoomLevel);
                if (pixelSize > 0 && Map.ActualWidth > 0)
                {
                    var viewDeg = Map.ActualWidth / pixelSize * 360d;
                    if (viewDeg >= 360d)
                    {
                        viewWest = -180d;
                        viewEast = 180d;
                    }
                }

                // The regions covering the view, ordered by their display names.
                var orderedIds = OfflineQuickToggle
                    .RegionsForViewWithDownloadable(
                        bounds,
                        viewWest, rect.South, viewEast, rect.North,
                        centerLon, centerLat,
                        offlineMaps.IsRegionAvailable,
                        offlineMaps.IsRegionOfferable)
                    .OrderBy(offlineMaps.DisplayNameOf, StringComparer.CurrentCulture)
                    .ToList();

                // Rebuild the entries only when the set of offered regions changed,
                // so they are not replaced on every pan/zoom.
                var entriesChanged = orderedIds.Count != QuickOfflineRegions.Count;
                // Same count, then a position-by-position ordinal comparison of ids. An identical
                // list keeps the existing QuickOfflineRegion objects and anything bound to them.
                if (!entriesChanged)
                {
                    for (var i = 0; i < orderedIds.Count; i++)
                    {
                        if (!string.Equals(orderedIds[i], QuickOfflineRegions[i].Id, StringComparison.Ordinal))
                        {
                            entriesChanged = true;
                            break;
                        }
                    }
                }

                if (entriesChanged)
                {
                    QuickOfflineRegions.Clear();
                    foreach (var regionId in orderedIds)
                    {
                        QuickOfflineRegions.Add(
                            new QuickOfflineRegion(regionId, offlineMaps.DisplayNameOf(regionId)));
                    }
                }

                // Installed-state badges are refreshed unconditionally, whether or
                // not the coverage set changed.
                var anyUnresolved = false;
                // Every listed region gets fresh badges. anyUnresolved becomes true as soon as one
                // region is not installed.
                foreach (var region in QuickOfflineRegions)
                {
                    RefreshQuickOfflineRegionState(offlineMaps, region);
                    anyUnresolved |= !region.IsInstalled;
                }

                // Offered regions which are not installed yet: make sure the remote
                // catalog gets loaded.
                if (anyUnresolved)
                {
                    // The returned task is not awaited; the toggle goes on without waiting for the
                    // catalog.
                    offlineMaps.EnsureRemoteCatalogAsync(false);
                }

                // Resolves the selection from the ordered ids, the active region and the previous
                // selection. It is assigned before the flag refresh, so the refresh reads the new
                // id.
                var selectedRegionId = OfflineQuickToggle.ResolveSelection(
                    orderedIds, offlineMaps.ActiveRegionId, SelectedQuickOfflineRegionId);
                SelectedQuickOfflineRegionId = selectedRegionId;
                IsQuickOfflineVisible = orderedIds.Count > 0;
                RefreshQuickOfflineDownloadState();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.UpdateQuickOfflineToggle failed: {ex}", "Error");
                // On failure only the toggle's visibility is reset; the list and the selection
                // keep their previous values.
                IsQuickOfflineVisible = false;
            }
        }

        /// <summary>
        /// Sets one dropdown entry's badge. A busy download shows its percentage and returns early.
        /// An installed region shows no status. Otherwise the status is "~" plus the approximate
        /// size, or empty when the size is 0 or unknown. Null arguments do nothing.
        /// </summary>
        private void RefreshQuickOfflineRegionState(OfflineMapsViewModel offlineMaps, QuickOfflineRegion region)
        {
            if (offlineMaps == null || region == null) return;

            try
            {
                region.Name = offlineMaps.DisplayNameOf(region.Id);
                region.IsInstalled = offlineMaps.IsRegionAvailable(region.Id);

                var running = offlineMaps.FindRunningDownload(region.Id);
                if (running != null && running.IsBusy)
                {
                    region.IsDownloading = true;
                    // The region tag shows the download percentage.
                    region.StatusText = FormatQuickOfflinePercent(running.ProgressPercent);
                    return;
                }

                region.IsDownloading = false;

                if (region.IsInstalled)
                {
                    region.StatusText = string.Empty;
                    return;
                }

                // Not installed and not busy: show the approximate size if available,
                // otherwise leave blank — the tooltip also omits it.
                var size = offlineMaps.ApproxRegionSizeBytes(region.Id);
                region.StatusText = size > 0 ? "~" + OfflineMapItemViewModel.FormatSize(size) : string.Empty;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.RefreshQuickOfflineRegionState failed: {ex}", "Error");
            }
        }

        private void EnsureQuickOfflineDownloadHook(OfflineMapsViewModel offlineMaps)
        {
            // The flag makes this idempotent, so UpdateQuickOfflineToggle can call it on every
            // view change without attaching the handler twice. A null argument leaves the flag
            // false, so a later call can still hook.
            if (isQuickOfflineDownloadHooked || offlineMaps == null) return;

            offlineMaps.RegionDownloadChanged += OnQuickOfflineRegionDownloadChanged;

            isQuickOfflineDownloadHooked = true;
        }

        #endregion

        #region Offline tile progress indicator

        /// <summary>
        /// Window-level indicator for offline tile work.
        /// </summary>
        public bool IsOfflineTileProgressVisible
        {
            get => isOfflineTileProgressVisible;
            private set => SetProperty(ref isOfflineTileProgressVisible, value);
        }

        /// <summary>
        /// When true, the bar shows a busy animation and ignores OfflineTileProgressValue.
        /// </summary>
        public bool IsOfflineTileProgressIndeterminate
        {
            get => isOfflineTileProgressIndeterminate;
            private set => SetProperty(ref isOfflineTileProgressIndeterminate, value);
        }

        /// <summary>
        /// Taken from state.Value while rendering. It is set to 1 when work finishes on a visible
        /// bar and back to 0 when the bar is reset.
        /// </summary>
        public double OfflineTileProgressValue
        {
            get => offlineTileProgressValue;
            private set => SetProperty(ref offlineTileProgressValue, value);
        }

        /// <summary>
        /// Moves each state onto the application's dispatcher with BeginInvoke at DataBind
        /// priority, so it is applied asynchronously. Without a current application, the state is
        /// dropped.
        /// </summary>
        private void OnOfflineTileProgressChanged(OfflineTileProgressState state)
        {
            try
            {
                if (state == null)
                {
                    return;
                }

                var application = Application.Current;
                if (application == null)
                {
                    return;
                }

                application.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                    new Action(() =>
                    {
                        // States can be applied out of order. A state whose Sequence is not
                        // greater than the last applied one, whether older or a duplicate, is
                        // ignored so it cannot overwrite newer progress.
                        if (state.Sequence <= lastOfflineTileProgressSequence)
                        {
                            return;
                        }

                        lastOfflineTileProgressSequence = state.Sequence;
                        ApplyOfflineTileProgress(state);
                    }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnOfflineTileProgressChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// While rendering: cancels any pending hide and shows the bar with the state's values. On
        /// finish: resets the bar if it was never shown. Otherwise it shows 100 % and keeps the bar
        /// until 1200 ms after it appeared. For example, shown at 0 ms and finished at 300 ms
        /// leaves 900 ms, so the bar hides at 1200 ms, while finishing at 1500 ms hides it at once.
        /// </summary>
        private void ApplyOfflineTileProgress(OfflineTileProgressState state)
        {
            if (state.IsRendering)
            {
                CancelOfflineTileProgressHide();
                if (!IsOfflineTileProgressVisible)
                {
                    // The timestamp is taken only when the bar turns visible, so further rendering
                    // frames do not extend the linger.
                    offlineTileProgressShownAtUtc = DateTime.UtcNow;
                }

                IsOfflineTileProgressIndeterminate = state.IsIndeterminate;
                OfflineTileProgressValue = state.Value;
                IsOfflineTileProgressVisible = true;
                return;
            }

            // Finish: show 100 % briefly so quick operations never flicker. The
            // linger is measured from when the bar actually became visible.
            if (!IsOfflineTileProgressVisible)
            {
                CancelOfflineTileProgressHide();
                IsOfflineTileProgressIndeterminate = false;
                OfflineTileProgressValue = 0;
                return;
            }

            IsOfflineTileProgressIndeterminate = false;
            OfflineTileProgressValue = 1;

            var elapsedMs = (DateTime.UtcNow - offlineTileProgressShownAtUtc).TotalMilliseconds;
            var remainingMs = 1200d - elapsedMs;
            if (remainingMs <= 0)
            {
                CancelOfflineTileProgressHide();
                IsOfflineTileProgressVisible = false;
                return;
            }

            ScheduleOfflineTileProgressHide(remainingMs);
        }

        private void ScheduleOfflineTileProgressHide(double delayMs)
        {
            // Cancelling first keeps at most one timer current in offlineTileProgressHideTimer.
            CancelOfflineTileProgressHide();

            // Re-armable timer: a new "rendering" frame cancels it, and a firing
            // timer that is no longer the current one only stops itself.
            var timer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.DataBind)
            {
                Interval = TimeSpan.FromMilliseconds(delayMs),
            };
            timer.Tick += (sender, e) =>
            {
                // A timer that was replaced or cancelled, leaving the field pointing elsewhere or
                // null, only stops itself and leaves the bar alone.
                if (!ReferenceEquals(offlineTileProgressHideTimer, timer))
                {
                    timer.Stop();
                    return;
                }

                // Stops this one-shot timer and clears the field before the bar is reset.
                CancelOfflineTileProgressHide();
                IsOfflineTileProgressVisible = false;
                IsOfflineTileProgressIndeterminate = false;
                OfflineTileProgressValue = 0;
            };
            offlineTileProgressHideTimer = timer;
            timer.Start();
        }

        private void CancelOfflineTileProgressHide()
        {
            var timer = offlineTileProgressHideTimer;
            if (timer == null)
            {
                return;
            }

            // The field is cleared before stopping, so a tick of this timer that is already queued
            // sees it is no longer current.
            offlineTileProgressHideTimer = null;
            timer.Stop();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Like the other commands here, it is created lazily once through ??=. It is enabled only
        /// in the Advanced user profile mode.
        /// </summary>
        public ICommand ToggleMapControlsCommand => toggleMapControlsCommand ??= new CommandHandler(
            () => ExecuteToggleMapControlsCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced));

        private void ExecuteToggleMapControlsCommand()
        {
            // Only broadcasts the request; the recipients registered with the messenger do the
            // actual toggling.
            Messenger.Default.Send(new ToggleMapControlsMessage());
        }

        /// <summary>
        /// Enabled when at least one track or route is open and no sharing, animation, video
        /// rendering or analysis is in progress.
        /// </summary>
        public ICommand CloseAllTracksAndRoutesCommand => closeAllTracksAndRoutesCommand ??= new CommandHandler(
            () => ExecuteCloseAllTracksAndRoutesCommand(),
            () => (Tracks.Count > 0 || Routes.Count > 0) && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !AnalysisViewModel.IsAnalysisActive);

        public ICommand AddTracksCommand => addTracksCommand ??= new CommandHandler(
            () => ExecuteAddTracksCommand(),
            () => !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive);

        /// <summary>
        /// Needs exactly one selected valid track or exactly one selected valid route, with no
        /// other mode and no settings view active.
        /// </summary>
        public ICommand EditTrackOrRouteCommand => editTrackOrRouteCommand ??= new CommandHandler(
            () => ExecuteEditOrRouteTrackCommand(),
            () => ((IsCurrentTrackValid && Tracks.Count(t => t.IsSelected) == 1)
                   || (IsCurrentRouteValid && Routes.Count(r => r.IsSelected) == 1))
                  && !IsSharingActive
                  && !IsAnimateTrackActive
                  && !IsRenderVideoActive
                  && !IsInfoSitesViewActive
                  && !AnalysisViewModel.IsAnalysisActive
                  && !SettingsViewModel.IsSettingsViewActive);

        /// <summary>
        /// Counts selected entries in CurrentTrack.TrackViewModels, not in Tracks, and also
        /// requires versioning and that no valid route is current.
        /// </summary>
        public ICommand UndoTrackChangesCommand => undoTrackChangesCommand ??= new CommandHandler(
            () => ExecuteUndoTrackChangesCommand(),
            () => IsTrackVersioningEnabled && CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.TrackViewModels.Count(r => r.IsSelected) == 1
                  && !IsCurrentRouteValid
                  && !IsSharingActive
                  && !IsAnimateTrackActive
                  && !IsRenderVideoActive
                  && !IsInfoSitesViewActive
                  && !AnalysisViewModel.IsAnalysisActive
                  && !SettingsViewModel.IsSettingsViewActive);

        public void ExecuteUndoTrackChangesCommand()
        {
            // Undo is performed by whichever recipient handles UndoMessage.
            Messenger.Default.Send(new UndoMessage());
        }

        /// <summary>
        /// Uses the same conditions as undo, so both commands are enabled or disabled together.
        /// </summary>
        public ICommand RedoTrackChangesCommand => redoTrackChangesCommand ??= new CommandHandler(
            () => ExecuteRedoTrackChangesCommand(),
            () => IsTrackVersioningEnabled && CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.TrackViewModels.Count(r => r.IsSelected) == 1
                  && !IsCurrentRouteValid
                  && !IsSharingActive
                  && !IsAnimateTrackActive
                  && !IsRenderVideoActive
                  && !IsInfoSitesViewActive
                  && !AnalysisViewModel.IsAnalysisActive
                  && !SettingsViewModel.IsSettingsViewActive);

        public void ExecuteRedoTrackChangesCommand()
        {
            // Redo is performed by whichever recipient handles RedoMessage.
            Messenger.Default.Send(new RedoMessage());
        }

        /// <summary>
        /// Besides the undo conditions, without the versioning check, sharing needs online mode and
        /// a non-free edition.
        /// </summary>
        public ICommand ShareTrackCommand => shareTrackCommand ??= new CommandHandler(
            () => ExecuteShareTrackCommand(),
            () => CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.TrackViewModels.Count(r => r.IsSelected) == 1
                  && !IsCurrentRouteValid
                  && !IsSharingActive
                  && !IsAnimateTrackActive
                  && !IsRenderVideoActive
                  && !IsInfoSitesViewActive
                  && !AnalysisViewModel.IsAnalysisActive
                  && !SettingsViewModel.IsSettingsViewActive
                  && !IsOfflineModeActive
                  && !LicenseManager.Current.IsFreeEdition);

        /// <summary>
        /// Uploads the first selected track while showing a progress window fixed at 25 of 100.
        /// Progress is suspended during the upload and resumed afterwards. On success it announces
        /// changed track items. With no selected track, only the finally block runs. Being async
        /// void, every error is handled here.
        /// </summary>
        public async void ExecuteShareTrackCommand()
        {
            try
            {
                var trackViewModel = Tracks.FirstOrDefault(t => t.IsSelected);
                if (trackViewModel != null)
                {
                    ProgressInfoManager.Current.Open(View, minimum: 0, maximum: 100, value: 25, text: Resources.Progress_UploadingTrack, instanceName: nameof(ExecuteShareTrackCommand));
                    ProgressInfoManager.Current.SuspendProgress();
                    await CloudManager.Current.UploadTrackAsync(trackViewModel, "", true);
                    ProgressInfoManager.Current.ResumeProgress();
                    Messenger.Default.Send(new GpxItemsChangedMessage(GpxItemType.Track));
                }
            }
            catch (CloudAccessException ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteShareTrackCommand));
                // Cloud access errors are handled by CloudManager. Any other error shows a message
                // box with the exception text.
                CloudManager.Current.HandleException(Parent, ex);
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteShareTrackCommand));
                MessageBoxEx.Show(Parent, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The finally block closes the progress window on every path, including success.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteShareTrackCommand));
            }
        }

        /// <summary>
        /// Sharing a route needs at least two route points, where a null RoutePoints counts as
        /// zero, and no valid current track. The other conditions match track sharing.
        /// </summary>
        public ICommand ShareRouteCommand => shareRouteCommand ??= new CommandHandler(
            () => ExecuteShareRouteCommand(),
            () => CurrentRoute != null && CurrentRoute.IsValid
                  && (CurrentRoute.RoutePoints?.Count() ?? 0) >= 2
                  && !IsCurrentTrackValid
                  && !IsSharingActive
                  && !IsAnimateTrackActive
                  && !IsRenderVideoActive
                  && !IsInfoSitesViewActive
                  && !AnalysisViewModel.IsAnalysisActive
                  && !SettingsViewModel.IsSettingsViewActive
                  && !IsOfflineModeActive
                  && !LicenseManager.Current.IsFreeEdition);

        #endregion

    }
}
