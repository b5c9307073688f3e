using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Prop = DorsaTia.Properties.Resources;
using DorsaTia.CustomControls;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Manages the offline-coverage overlay on a map. Shows a bounding frame + a clickable label
    /// per known offline region, coloured by its state (installed, active, downloading or
    /// missing). Clicking an actionable label raises <see cref="RegionClicked"/>.
    /// Redraw is explicit; the download state is pushed in through <see cref="SetDownloading"/>
    /// and <see cref="Attach"/>.
    /// </summary>
    public sealed class OfflineCoverageViewer
    {
        private static OfflineCoverageViewer instance;
        public static OfflineCoverageViewer Instance => instance ?? (instance = new OfflineCoverageViewer());

        private MapLayer frameLayer;
        private MapLayer labelLayer;
        private CustomMap currentMap;

        public bool IsShown { get; private set; }

        /// <summary>Fired when the user clicks a region box (activate installed, download missing,
        /// or a running download).</summary>
        public Action<string, CoverageStatus> RegionClicked { get; set; }

        /// <summary>Whether a region has parts that aren't installed yet — drives the
        /// "missing part" box under an installed or active region. Null = no part info,
        /// no missing-part box.</summary>
        public Func<string, bool> MissingPartsQuery { get; set; }

        /// <summary>Fired when the user clicks the missing-part box.</summary>
        public Action<string> MissingPartsClicked { get; set; }

        private bool HasMissingParts(string regionId)
        {
            try
            {
                var query = MissingPartsQuery;
                return query != null && query(regionId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineCoverageViewer.HasMissingParts failed: {ex}", "Warning");
                return false;
            }
        }

        /// <summary>Every known region's frame, independent of where the viewer is drawn.</summary>
        public IReadOnlyDictionary<string, RegionBounds> Bounds => OfflineRegionInfo.Bounds;

        /// <summary>Toggles the offline-region overlay. No-op for a null map (e.g. before the page loaded).</summary>
        public void Toggle(CustomMap map)
        {
            if (IsShown) Hide();
            else Show(map);
        }

        public void Show(CustomMap map)
        {
            try
            {
                if (map == null) return;

                // Clears any earlier overlay and its messenger registration first, so a repeated
                // Show never leaves two pairs of layers or a double registration.
                Hide();
                currentMap = map;
                // Two layers instead of one so every frame sits below every label; frames are
                // added first, so labels are drawn over frames of overlapping regions.
                frameLayer = new MapLayer();
                labelLayer = new MapLayer();
                map.Children.Add(frameLayer);
                map.Children.Add(labelLayer);

                // Listen for map mode switches so the overlay rises back above new tile layers.
                Messenger.Default.Register<MapModeChangedMessage>(this, OnMapModeChanged);
                Redraw();
                // Set only after Redraw returns; if anything above throws, IsShown stays false and
                // Toggle will call Show again.
                IsShown = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineCoverageViewer.Show failed: {ex}", "Error");
            }
        }

        /// <summary>Moves the overlay above the current tile layers. Call after anything that may
        /// have loaded tiles on top of it since Show — switching map modes in particular.</summary>
        public void BringToFront()
        {
            try
            {
                // Called from the messenger as well as directly, so it must tolerate a hidden
                // viewer whose layers are already null.
                if (!IsShown || currentMap == null || frameLayer == null || labelLayer == null) return;
                // Children list order determines z-order; re-adding moves to the top.
                currentMap.Children.Remove(frameLayer); currentMap.Children.Remove(labelLayer);
                currentMap.Children.Add(frameLayer); currentMap.Children.Add(labelLayer);
            }
            catch (Exception ex) { Trace.WriteLine($"OfflineCoverageViewer.BringToFront failed: {ex}", "Error"); }
        }

        /// <summary>Keeps the overlay above every tile layer without touching it when nothing
        /// needs to change. Unlike <see cref="BringToFront"/>, this leaves the overlay's own place
        /// in the child list alone when it's already above all the tiles — only a real reorder
        /// or a missing overlay layer triggers a Remove/re-Add.</summary>
        public void EnsureVisible()
        {
            try
            {
                if (!IsShown || currentMap == null || frameLayer == null || labelLayer == null) return;

                // IndexOf is -1 for a layer taken off the map by someone else, such as a map mode
                // switch that cleared the children.
                bool missing = currentMap.Children.IndexOf(frameLayer) < 0 || currentMap.Children.IndexOf(labelLayer) < 0;
                if (missing || !IsAboveTileLayers(frameLayer) || !IsAboveTileLayers(labelLayer))
                {
                    BringToFront();
                    // A missing layer may also have lost its content, so it is refilled after
                    // being put back; a layer that only sank below a tile layer keeps its
                    // children.
                    if (missing) Redraw();
                }
            }
            catch (Exception ex) { Trace.WriteLine($"OfflineCoverageViewer.EnsureVisible failed: {ex}", "Error"); }
        }

        private bool IsAboveTileLayers(MapLayer layer)
        {
            var index = currentMap.Children.IndexOf(layer);
            if (index < 0) return false;
            // Only MapTileLayer children count as covering; other layers above the overlay, such
            // as pins or routes, are left in place.
            for (var i = index + 1; i < currentMap.Children.Count; i++)
                if (currentMap.Children[i] is MapTileLayer) return false;
            return true;
        }

        private void OnMapModeChanged(MapModeChangedMessage message)
        {
            EnsureVisible();
        }

        public void Hide()
        {
            try
            {
                // Unregistering before removing the layers means a mode switch arriving mid-Hide
                // cannot put half-removed layers back.
                Messenger.Default.Unregister<MapModeChangedMessage>(this);
                if (currentMap != null)
                {
                    if (frameLayer != null) currentMap.Children.Remove(frameLayer);
                    if (labelLayer != null) currentMap.Children.Remove(labelLayer);
                }
                // currentMap is kept so a later Show on the same map still starts with Hide; only
                // the layers are dropped.
                frameLayer = null;
                labelLayer = null;
                IsShown = false;
            }
            catch (Exception ex) { Trace.WriteLine($"OfflineCoverageViewer.Hide failed: {ex}", "Error"); }
        }

        // =====================================================================
        //  State push. Each of these redraws if the viewer is up.
        // =====================================================================

        /// <summary>Which regions are currently being downloaded. Pushed by the map page as its
        /// download set changes; also clears the per-region progress feed when one stops.</summary>
        public void SetDownloading(string regionId, bool isDownloading)
        {
            // The sets compare ordinal ignore-case, so "AT" and "at" address the same region.
            if (string.IsNullOrEmpty(regionId)) return;

            if (isDownloading)
            {
                downloading.Add(regionId);
            }
            else
            {
                downloading.Remove(regionId);
                // Stopping a download also unhooks its view-model, so no progress events from a
                // finished item reach the viewer.
                Detach(regionId);
            }

            if (IsShown) Redraw();
        }

        /// <summary>Attaches a region's view-model so the viewer picks up download progress for it
        /// — the "NN %" text the label box shows while that region's download runs.</summary>
        public void Attach(string regionId, OfflineMapItemViewModel item)
        {
            if (string.IsNullOrEmpty(regionId) || item == null) return;

            // Re-attaching the same region first unhooks the old item; without it the handler
            // would be subscribed twice and each progress tick would redraw twice.
            Detach(regionId);
            running[regionId] = item;
            item.PropertyChanged += OnDownloadProgressChanged;
            if (IsShown) Redraw();
        }

        private void Detach(string regionId)
        {
            OfflineMapItemViewModel item;
            if (running.TryGetValue(regionId, out item))
            {
                item.PropertyChanged -= OnDownloadProgressChanged;
                running.Remove(regionId);
            }
        }

        /// <summary>Repaints the download labels as progress moves. Not a full Redraw: the region
        /// frames and anchors stay as they are.</summary>
        private void OnDownloadProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the view-model are ignored so unrelated bindings don't
            // cause label rebuilds.
            if (e.PropertyName != "ProgressPercent" && e.PropertyName != "StatusText" && e.PropertyName != "IsBusy") return;

            // A download that stopped is noticed here rather than waiting for a SetDownloading call.
            var item = sender as OfflineMapItemViewModel;
            // When IsBusy turns false this goes through SetDownloading, which also detaches the
            // item and does a full Redraw instead of a labels-only one.
            if (item != null && !item.IsBusy) { SetDownloading(item.Id, false); return; }

            if (IsShown) RedrawLabels();
        }

        /// <summary>Rebuilds the overlay from the current bounds, catalog and download states.</summary>
        public void Redraw()
        {
            try
            {
                // Redraw before Show, or after Hide, finds null layers and does nothing; pushed
                // state is still kept for the next Show.
                if (frameLayer == null || labelLayer == null) return;

                frameLayer.Children.Clear();
                labelLayer.Children.Clear();
                // Anchors are rebuilt with the labels, so RedrawLabels always works on the same
                // set of regions the last full Redraw drew.
                labelAnchors.Clear();

                var configuration = OfflineMapsConfiguration.Load();
                var activeRegionId = configuration?.ActiveRegionId;
                var installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (configuration?.Regions != null)
                {
                    foreach (var region in configuration.Regions.Where(r => r.IsInstalled))
                        installed.Add(region.Id);
                }

                // Largest area first: smaller regions nested inside bigger ones are added later,
                // so their frames and labels land on top and stay clickable.
                foreach (var pair in Bounds.OrderByDescending(p => p.Value.Area))
                {
                    var status = OfflineCoverageBounds.Resolve(
                        installed.Contains(pair.Key),
                        string.Equals(activeRegionId, pair.Key, StringComparison.OrdinalIgnoreCase),
                        downloading.Contains(pair.Key));
                    var anchor = new Location(pair.Value.LabelLat, pair.Value.LabelLon);
                    labelAnchors[pair.Key] = anchor;

                    frameLayer.Children.Add(CreateFrame(pair.Value, status));
                    labelLayer.Children.Add(CreateLabel(pair.Key, anchor, status, HasMissingParts(pair.Key)));
                }
            }
            catch (Exception ex) { Trace.WriteLine($"OfflineCoverageViewer.Redraw failed: {ex}", "Error"); }
        }

        /// <summary>The download-state half of a redraw, for when only progress moved — leaves the
        /// region frames and anchors alone.</summary>
        private void RedrawLabels()
        {
            try
            {
                // Nothing built yet: a full redraw is what establishes the anchors to reuse.
                if (labelLayer == null || labelAnchors.Count == 0) { Redraw(); return; }

                var configuration = OfflineMapsConfiguration.Load();
                var activeRegionId = configuration?.ActiveRegionId;
                var installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (configuration?.Regions != null)
                {
                    foreach (var region in configuration.Regions.Where(r => r.IsInstalled))
                        installed.Add(region.Id);
                }

                // Only labels are rebuilt; the frame colours keep the status of the last full
                // Redraw until the next one.
                labelLayer.Children.Clear();
                // Iterates the saved anchors rather than Bounds, so a region added since the last
                // Redraw only appears after a full Redraw.
                foreach (var pair in labelAnchors)
                {
                    var status = OfflineCoverageBounds.Resolve(
                        installed.Contains(pair.Key),
                        string.Equals(activeRegionId, pair.Key, StringComparison.OrdinalIgnoreCase),
                        downloading.Contains(pair.Key));
                    labelLayer.Children.Add(CreateLabel(pair.Key, pair.Value, status, HasMissingParts(pair.Key)));
                }
            }
            catch (Exception ex) { Trace.WriteLine($"OfflineCoverageViewer.RedrawLabels failed: {ex}", "Error"); }
        }


        private static Color ParseColor(string hex)
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        private static MapPolygon CreateFrame(RegionBounds b, CoverageStatus status)
        {
            // Frozen brushes can't change and can be shared across threads, which WPF renders more
            // cheaply.
            var brush = new SolidColorBrush(ParseColor(OfflineCoverageBounds.FrameColorHex(status))); brush.Freeze();
            var locations = new LocationCollection
            {
                new Location(b.MaxLat, b.MinLon), new Location(b.MaxLat, b.MaxLon),
                new Location(b.MinLat, b.MaxLon), new Location(b.MinLat, b.MinLon)
            };
            // The active region gets a 4 px frame instead of 2 px so it stands out among the
            // overlapping frames.
            return new MapPolygon { Locations = locations, Stroke = brush, StrokeThickness = status == CoverageStatus.Active ? 4 : 2, Fill = null };
        }

        private readonly Dictionary<string, OfflineMapItemViewModel> running = new Dictionary<string, OfflineMapItemViewModel>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> downloading = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Location> labelAnchors = new Dictionary<string, Location>(StringComparer.OrdinalIgnoreCase);

        private string DownloadActionText(string regionId)
        {
            OfflineMapItemViewModel item;
            // With no running item, or one that is no longer busy, the label shows the
            // catalog-loading text rather than a stale percentage.
            if (!running.TryGetValue(regionId, out item) || item == null || !item.IsBusy) return Prop.OfflineMaps_LoadingCatalog;
            // Example: ProgressPercent 42.6 with StatusText "Extracting" gives "Extracting 43 % –
            // " followed by the cancel text.
            var percent = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:F0} %", item.ProgressPercent);
            var status = string.IsNullOrEmpty(item.StatusText) ? percent : item.StatusText + " " + percent;
            return status + " – " + Prop.OfflineMaps_CancelDownload;
        }

        private UIElement CreateLabel(string regionId, Location anchor, CoverageStatus status, bool hasMissingParts)
        {
            var color = ParseColor(OfflineCoverageBounds.FrameColorHex(status));
            // A running download stays clickable, so its label can be used to cancel it.
            var isDownloading = status == CoverageStatus.Downloading;
            // The status passed to RegionClicked tells the handler which of activate, download or
            // cancel was meant.
            var actionable = OfflineCoverageBounds.IsActionable(status) || isDownloading;
            var action = status == CoverageStatus.Active ? "● " + Prop.OfflineMaps_ActiveRegion
                       : status == CoverageStatus.InstalledInactive ? Prop.OfflineMaps_Activate
                       : isDownloading ? DownloadActionText(regionId)
                       : Prop.OfflineMaps_Download;
            var regionName = OfflineRegionInfo.DisplayNameOf(regionId);
            var block = new TextBlock
            {
                Text = regionName + " – " + action,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(Color.FromArgb(200, color.R, color.G, color.B)),
                FontWeight = actionable ? FontWeights.Bold : FontWeights.Normal,
                FontSize = 14,
                Padding = new Thickness(6, 2, 6, 2),
                Cursor = actionable ? Cursors.Hand : Cursors.Arrow,
                ToolTip = regionName + Environment.NewLine + Prop.Routing_OfflineOutsideRegion_BoxHint
            };

            if (actionable)
            {
                block.MouseLeftButtonDown += (s, e) =>
                {
                    // Marks the click handled so the map doesn't also treat it as a click on the
                    // map below.
                    e.Handled = true;
                    RegionClicked?.Invoke(regionId, status);
                };
            }

            // The missing-part line is only offered for regions that are installed or active;
            // missing and downloading regions never get it.
            var showMissingBox = hasMissingParts
                && (status == CoverageStatus.InstalledInactive || status == CoverageStatus.Active);
            if (!showMissingBox)
            {
                MapLayer.SetPosition(block, anchor); MapLayer.SetPositionOrigin(block, PositionOrigin.TopLeft);
                return block;
            }

            // Grey second line: this region has parts that aren't installed yet — clicking
            // raises MissingPartsClicked for it.
            var missingColor = ParseColor("#5A5A5A");
            var missingBlock = new TextBlock
            {
                Text = "↓ " + Prop.OfflineMaps_DownloadMissingPart,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(Color.FromArgb(200, missingColor.R, missingColor.G, missingColor.B)),
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Padding = new Thickness(6, 2, 6, 2),
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 1, 0, 0),
                ToolTip = regionName + Environment.NewLine + Prop.Tooltip_QuickOfflineDownloadMissingPart
            };
            missingBlock.MouseLeftButtonDown += (s, e) => { e.Handled = true; MissingPartsClicked?.Invoke(regionId); };

            // A two-line column: the label keeps its own width (never widened by the
            // missing-part line), the grey box sits under its left edge.
            var column = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
            // Left alignment stops the StackPanel from stretching the label to the width of the
            // grey line.
            block.HorizontalAlignment = HorizontalAlignment.Left;
            column.Children.Add(block);
            column.Children.Add(missingBlock);
            MapLayer.SetPosition(column, anchor); MapLayer.SetPositionOrigin(column, PositionOrigin.TopLeft);
            return column;
        }
    }
}
