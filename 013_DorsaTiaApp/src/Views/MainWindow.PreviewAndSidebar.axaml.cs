/*
 * Draws the map overlays for a route preview, for the selected track-edit points and for the route
 * being edited. Each overlay is a Mapsui MemoryLayer that is found again by name, so every update
 * removes the old layer before adding a new one. Longitude/latitude points are projected to
 * spherical Mercator before NetTopologySuite geometries are built from them. After fitting the
 * view, the preview path starts a short timer that keeps redrawing the map. Other handlers export
 * the chosen route or track to GPX, start a USB device import, and show or hide the sidebar and
 * title bar, storing both flags in the settings service and restoring them at startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Tiling.Layers;
using Mapsui.Tiling.Rendering;
using Mapsui.Styles;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private void UpdatePreviewOverlay()
    {
        var swTotal = System.Diagnostics.Stopwatch.StartNew();
        // Each variable holds the total elapsed time at its checkpoint. The log derives each phase
        // by subtraction; for example, mercator is msMercator minus msHideLayers.
        long msRemoveOld = 0, msHideLayers = 0, msMercator = 0, msLineLayer = 0, msPins = 0, msZoom = 0;
        // Remove previous preview layers
        {
            var map = MapControl.Map;
            // ToList takes a snapshot so the layer collection is not changed while it is being
            // enumerated. The prefix matches both Preview_Line and Preview_StartEnd.
            foreach (var layer in map.Layers.Where(l => l.Name?.StartsWith("Preview_") == true).ToList())
                map.Layers.Remove(layer);
        }
        msRemoveOld = swTotal.ElapsedMilliseconds;

        var preview = _vm?.PreviewItem;
        // A LineString needs at least two coordinates, so a preview with zero or one point is
        // treated as no preview at all.
        var hasPreview = preview != null && preview.Points.Count >= 2;
        int ptCount = preview?.Points.Count ?? 0;

        // Hide stale edit/search overlay layers during preview
        foreach (var layer in MapControl.Map.Layers)
        {
            // These layers are only disabled, not removed, so they come back as soon as the
            // preview is cleared.
            if (layer.Name is "Waypoints" or "StartEnd")
                layer.Enabled = !hasPreview;
        }
        msHideLayers = swTotal.ElapsedMilliseconds;

        if (!hasPreview || preview == null)
        {
            // The old preview layers are already gone, so this redraw shows the map without any
            // preview.
            MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
            DebugLog.Write($"[Perf] PreviewOverlay (no preview): rm-old={msRemoveOld}ms, hide-layers={msHideLayers-msRemoveOld}ms, total={swTotal.ElapsedMilliseconds}ms");
            return;
        }

        // Compute bbox in EPSG:3857
        var coords = new (double X, double Y)[preview.Points.Count];
        // These hold projected EPSG:3857 metres (X and Y), not degrees.
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        // One pass projects each point and widens the bounding box. For example, points at
        // longitude 0 and 1 on the equator give X values of 0 and about 111319 m, so the box is
        // about 111 km wide.
        for (int i = 0; i < preview.Points.Count; i++)
        {
            var p = preview.Points[i];
            coords[i] = SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
            if (coords[i].X < minX) minX = coords[i].X;
            if (coords[i].Y < minY) minY = coords[i].Y;
            if (coords[i].X > maxX) maxX = coords[i].X;
            if (coords[i].Y > maxY) maxY = coords[i].Y;
        }
        msMercator = swTotal.ElapsedMilliseconds;

        // Route line
        var lineCoords = new Coordinate[coords.Length];
        for (int i = 0; i < coords.Length; i++)
            lineCoords[i] = new Coordinate(coords[i].X, coords[i].Y);

        // The line is styled solid red, 5 px wide and fully opaque, so it stands out over the map
        // tiles.
        var lineFeature = new GeometryFeature(new LineString(lineCoords));
        lineFeature.Styles.Add(new VectorStyle
        {
            Line = new Pen(new Mapsui.Styles.Color(229, 57, 53, 255), 5) { PenStyle = PenStyle.Solid },
            Opacity = 1f
        });

        // With Style set to null the layer adds no default style, and only the feature's own
        // VectorStyle is drawn.
        MapControl.Map.Layers.Add(new MemoryLayer
        {
            Name = "Preview_Line",
            Features = new[] { lineFeature },
            Style = null
        });
        msLineLayer = swTotal.ElapsedMilliseconds;

        // Start/End pins
        if (preview.SourceTrack != null)
        {
            // Pins are drawn only for previews built from a track. coords[0] is the first point
            // and coords[^1] is the last.
            var features = new List<IFeature>();
            var startFeature = new GeometryFeature(new Point(coords[0].X, coords[0].Y));
            startFeature.Styles.Add(new ImageStyle
            {
                Image = PushpinRenderer.GetStartPushpin("S"),
                SymbolScale = 1.0,
                Offset = new Mapsui.Styles.Offset(16, SystemknopfLuft)
            });
            features.Add(startFeature);
            var stopFeature = new GeometryFeature(new Point(coords[^1].X, coords[^1].Y));
            stopFeature.Styles.Add(new ImageStyle
            {
                Image = PushpinRenderer.GetStopPushpin("E"),
                SymbolScale = 1.0,
                Offset = new Mapsui.Styles.Offset(-16, SystemknopfLuft)
            });
            features.Add(stopFeature);
            MapControl.Map.Layers.Add(new MemoryLayer
            {
                Name = "Preview_StartEnd",
                Features = features,
                Style = null
            });
        }
        msPins = swTotal.ElapsedMilliseconds;

        // The box uses the projected metre values, so it matches the map's coordinate system
        // directly.
        var bbox = new Mapsui.MRect(minX, minY, maxX, maxY);
        FitMapToBox(bbox, 0);
        MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
        MapControl.InvalidateVisual();
        // The refresh and invalidate above request one redraw. The pump then keeps redrawing for a
        // while so that the zoomed view settles fully.
        StartPreviewRenderPump();

        msZoom = swTotal.ElapsedMilliseconds;
        DebugLog.Write($"[Perf] PreviewOverlay {ptCount}pt: rm-old={msRemoveOld}ms, hide-layers={msHideLayers-msRemoveOld}ms, mercator={msMercator-msHideLayers}ms, line-layer={msLineLayer-msMercator}ms, pushpins={msPins-msLineLayer}ms, zoom+refresh={msZoom-msPins}ms, TOTAL={msZoom}ms");
        // The timings also go to the status bar, so they can be seen without opening the debug
        // log.
        if (_vm != null) _vm.StatusText = $"Preview {ptCount} Pkt: total={msZoom}ms (zoom={msZoom-msPins}ms, mercator={msMercator-msHideLayers}ms)";

    }

    /// <summary>
    /// Replaces the TrackEditPins layer with one pin per selected track point. If _vm is null, the
    /// old layer is removed without a redraw. If nothing is selected, the map is redrawn without
    /// pins.
    /// </summary>
    private void UpdateTrackEditPins()
    {
        var map = MapControl.Map;
        foreach (var layer in map.Layers.Where(l => l.Name == "TrackEditPins").ToList())
            map.Layers.Remove(layer);

        if (_vm == null) return;
        // The selection is copied once, so the count and the loop below work on the same set of
        // points.
        var selected = _vm.TrackEditor.TrackPoints.Where(p => p.IsSelected).ToList();
        if (selected.Count == 0)
        {
            MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
            MapControl.InvalidateVisual();
            return;
        }

        var features = new List<IFeature>(selected.Count);
        for (int i = 0; i < selected.Count; i++)
        {
            var gp = selected[i].TrackPoint;
            var (x, y) = SphericalMercator.FromLonLat(gp.Longitude, gp.Latitude);
            var feature = new GeometryFeature(new Point(x, y));
            // These orange pins are drawn at scale 0.75, smaller than the 1.0 used for the other
            // pins.
            feature.Styles.Add(new ImageStyle
            {
                Image = PushpinRenderer.GetViaPoint(255, 130, 30),
                SymbolScale = 0.75,
                Offset = new Mapsui.Styles.Offset(0, SystemknopfLuft)
            });
            features.Add(feature);
        }

        MapControl.Map.Layers.Add(new MemoryLayer
        {
            Name = "TrackEditPins",
            Features = features,
            Style = null
        });
        MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
        MapControl.InvalidateVisual();
    }

    /// <summary>
    /// Each call moves the deadline to 1500 ms from now, but only one timer exists at a time.
    /// Repeated calls therefore extend the running pump instead of stacking timers. At 16 ms per
    /// tick, an unextended run gives roughly 94 redraws.
    /// </summary>
    private void StartPreviewRenderPump()
    {
        _previewPumpUntil = DateTime.UtcNow.AddMilliseconds(1500);
        if (_previewRenderPump != null) return;
        _previewRenderPump = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        _previewRenderPump.Tick += (_, _) =>
        {
            // Exceptions from a redraw are swallowed, so the deadline check below still runs and
            // the timer still stops.
            try { MapControl.Map.Refresh(Mapsui.ChangeType.Continuous); MapControl.InvalidateVisual(); } catch {}
            if (DateTime.UtcNow >= _previewPumpUntil)
            {
                _previewRenderPump?.Stop();
                // Clearing the field lets the next StartPreviewRenderPump create a new timer.
                _previewRenderPump = null;
            }
        };
        _previewRenderPump.Start();
    }

    /// <summary>
    /// Rebuilds the edit-route overlay from _vm.Map.RoutePoints. It draws a dashed orange line when
    /// there are at least two points, plus numbered pins when the policy allows for that point
    /// count. With no points, the old layers are removed and the method returns without
    /// RefreshGraphics.
    /// </summary>
    private void UpdateEditRoute()
    {
        var map = MapControl.Map;
        // Remove old edit route layer
        foreach (var layer in map.Layers.Where(l => l.Name is "EditRoute" or "EditRoutePoints").ToList())
            map.Layers.Remove(layer);

        var pts = _vm?.Map.RoutePoints;
        if (pts == null || pts.Count == 0) return;

        // Draw route line
        if (pts.Count >= 2)
        {
            var lineCoords = pts.Select(p =>
            {
                var (x, y) = SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
                return new Coordinate(x, y);
            }).ToArray();
            var lineFeature = new GeometryFeature(new LineString(lineCoords));
            lineFeature.Styles.Add(new VectorStyle
            {
                Line = new Pen(new Mapsui.Styles.Color(255, 131, 0, 255), 3)
                {
                    PenStyle = PenStyle.Dash
                }
            });
            map.Layers.Add(new MemoryLayer
            {
                Name = "EditRoute",
                Features = [lineFeature],
                Style = null
            });
        }

        // Draw numbered points (only if few enough)
        if (RoutePinDisplayPolicy.ShouldDrawNumberedPins(pts.Count))
        {
            // The zero-based index picks the palette colour, and the label uses idx + 1, so the
            // first point shows "1". The pin size falls back to Full when _vm is null.
            var pointFeatures = pts.Select((p, idx) =>
            {
                var (x, y) = SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
                var feature = new GeometryFeature(new Point(x, y));
                var (r, g, b) = DorsaTia.Core.Helpers.RouteColorPalette.GetColor(idx);
                feature.Styles.Add(new ImageStyle
                {
                    Image = PushpinRenderer.GetShapingPoint(r, g, b, (idx + 1).ToString(), _vm?.ShapingPointSize ?? PushpinRenderer.ShapingSize.Full),
                    SymbolScale = 1.0,
                    Offset = new Mapsui.Styles.Offset(0, SystemknopfLuft)
                });
                return (IFeature)feature;
            }).ToList();
            map.Layers.Add(new MemoryLayer
            {
                Name = "EditRoutePoints",
                Features = pointFeatures,
                Style = null
            });
        }
        // This redraw covers both layers added above and the removal of the old ones.
        MapControl.RefreshGraphics();
    }

    private async void OnOpenGpxClick(object? sender, RoutedEventArgs e)
    {
        await HinzufuegenAsync();
    }

    /// <summary>
    /// The export writes SourceRoute when it is set and falls back to SourceTrack otherwise. With
    /// no target item, it only sets a status message.
    /// </summary>
    private async void OnExportGpxClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelectedForExport"];
            return;
        }

        var storageProvider = this.StorageProvider;
        var options = new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportGpx"],
            DefaultExtension = "gpx",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Localization.Loc.Instance["Mw_GpxFilesType"])
                {
                    Patterns = new[] { "*.gpx" }
                }
            }
        };

        // The picker returns null when the dialog is cancelled, and nothing is written in that
        // case.
        var file = await storageProvider.SaveFilePickerAsync(options);
        if (file is null) return;
        try
        {
            // Both using declarations are disposed when the try block ends, the writer before the
            // stream, in reverse order of declaration.
            await using var stream = await file.OpenWriteAsync();
            using var writer = new GpxWriter(stream);
            if (item.SourceRoute != null) writer.WriteRoute(item.SourceRoute);
            else if (item.SourceTrack != null) writer.WriteTrack(item.SourceTrack);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_Exported"], file.Name);
        }
        catch (Exception ex)
        {
            // Errors from opening or writing the file are shown in the status bar instead of being
            // thrown.
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ExportError"], ex.Message);
        }
    }

    #region Seitenmenü ein-/ausblenden

    /// <summary>Klick auf den Kopf-Hamburger: Seitenmenü voll aus-/einblenden.</summary>
    private void OnToggleSidebarClick(object? sender, RoutedEventArgs e)
    {
        SetSidebarVisible(!_sidebarVisible);
    }

    internal void ToggleSidebar() => SetSidebarVisible(!_sidebarVisible);

    /// <summary>
    /// Applies one visibility state to the panel, splitter, first grid column, collapse control,
    /// toggle button colour and settings gear, then stores it unless persist is false.
    /// </summary>
    private void SetSidebarVisible(bool visible, bool persist = true)
    {
        _sidebarVisible = visible;
        var panel = this.FindControl<Grid>("SidebarPanel");
        var splitter = this.FindControl<GridSplitter>("SidebarSplitter");
        var grid = this.FindControl<Grid>("MainContentGrid");
        if (panel != null) panel.IsVisible = visible;
        if (splitter != null) splitter.IsVisible = visible;
        if (grid != null && grid.ColumnDefinitions.Count > 0)
        {
            // MinWidth 0 verriegelt die Breite nicht – Anim/Drag regeln (kein Klemmen beim Spalt).
            grid.ColumnDefinitions[0].MinWidth = visible ? 240 : 0;
            // When hidden, the column gets an absolute width of 0. When shown, it gets a star
            // width from SeitenspaltenBreite.
            grid.ColumnDefinitions[0].Width = visible
                ? new GridLength(SeitenspaltenBreite(), GridUnitType.Star)
                : new GridLength(0d);

            // SetSidebarVisible runs on every toggle, and this flag attaches the DragCompleted
            // handler only once. Without it, each toggle would add another handler.
            if (splitter != null && !_seitenspaltenSplitterVerdrahtet)
            {
                _seitenspaltenSplitterVerdrahtet = true;
                splitter.DragCompleted += (_, _) =>
                {
                    if (grid.ColumnDefinitions.Count > 0)
                    {
                        // The 240 minimum set when the sidebar is shown is lifted again once the
                        // user finishes dragging the splitter.
                        grid.ColumnDefinitions[0].MinWidth = 0;
                        CollapseMainMenu?.RecalcExpandedWidth();
                    }
                }
            ;
            }
        }
        if (CollapseMainMenu != null)
            CollapseMainMenu.IsCollapsed = !visible;

        // Zurück-Pfeil im Kopf: orange wenn eingeklappt.
        if (SideMenuToggleButton != null)
            SideMenuToggleButton.Foreground = new Avalonia.Media.SolidColorBrush(
                visible
                    ? Avalonia.Media.Color.Parse("#FFFFFFFF")
                    : Avalonia.Media.Color.Parse("#FFFFA500"));

        // The gear host is visible only while the sidebar is hidden, so the settings entry is
        // still reachable then.
        if (SettingsGearHost != null)
            SettingsGearHost.IsVisible = !visible;

        if (persist)
        {
            // If reading or saving settings fails, the error is ignored. The visibility has
            // already been applied either way.
            try
            {
                var svc = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
                svc.Set("SidebarVisible", visible);
                svc.Save();
            }
            catch { }
        }
    }

    /// <summary>
    /// Restores the sidebar from settings, defaulting to visible. Because this call uses persist
    /// true, the restored value is saved back.
    /// </summary>
    private void ApplySidebarState()
    {
        try
        {
            var svc = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
            SetSidebarVisible(svc.Get("SidebarVisible", true));
        }
        catch { }
        // This repeats the collapse state, so it is set even when the settings lookup above threw.
        if (CollapseMainMenu != null) CollapseMainMenu.IsCollapsed = !_sidebarVisible;
        // The title bar is restored here as well, so one startup call restores both pieces of
        // layout state.
        ApplyTitleBarHiddenState();
    }

    private void OnSidebarCollapseToggled(object? sender, bool collapsed)
    {
        SetSidebarVisible(!collapsed);
    }

    private void OnTitleBarCollapseToggled(object? sender, bool collapsed)
    {
        SetTitleBarHidden(collapsed);
    }

    /// <summary>Titelleiste (Logo, gelbe Quadrate, Menü, Buttons) ein-/ausblenden.</summary>
    private void SetTitleBarHidden(bool hidden, bool persist = true)
    {
        // The flag and CollapseTitleBar are updated even in quick-routing mode. Only the
        // visibility of the two bars is left unchanged there.
        _titleBarHidden = hidden;
        // Im Bearbeiten-Modus bleibt die Titelleiste immer sichtbar.
        if (_vm?.QuickRouting.IsActive != true)
        {
            if (TitleBarBorder != null) TitleBarBorder.IsVisible = !hidden;
            if (MenuBarGrid != null) MenuBarGrid.IsVisible = !hidden;
        }
        if (CollapseTitleBar != null) CollapseTitleBar.IsCollapsed = hidden;

        if (persist)
        {
            try
            {
                var svc = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
                svc.Set("TitleBarHidden", hidden);
                svc.Save();
            }
            catch { }
        }
    }

    private void ApplyTitleBarHiddenState()
    {
        try
        {
            var svc = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
            // persist is false, so restoring at startup does not write the same value straight
            // back.
            SetTitleBarHidden(svc.Get("TitleBarHidden", false), persist: false);
        }
        catch { }
    }
    #endregion
    /// <summary>
    /// Runs the same handler as the menu click, with new event arguments.
    /// </summary>
    internal void StarteUsbImport() => OnUsbImportClick(this, new RoutedEventArgs());

    /// <summary>
    /// Both services are optional here, because GetService returns null when one is not registered,
    /// and the import then does nothing. It runs only if the dialog returns true and a device and
    /// folder were chosen.
    /// </summary>
    private async void OnUsbImportClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        var L = Localization.Loc.Instance;
        var transfer = App.Services?.GetService<DorsaTia.Core.Services.IDeviceFileTransfer>();
        var detection = App.Services?.GetService<DorsaTia.Core.Services.IDeviceDetectionService>();
        if (transfer == null || detection == null) return;

        List<DorsaTia.Core.Services.DetectedDevice> devices;
        try
        {
            // Task.Run keeps device detection off the UI thread. The ToList inside it makes the
            // enumeration run there too, not later on the UI thread.
            devices = await Task.Run(() => detection.DetectConnectedDevices().ToList());
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, string.Format(L["UsbImport_Failed"], ex.Message), L["Menu_UsbImport"], MessageBoxIcon.Error);
            return;
        }
        if (devices.Count == 0)
        {
            await MessageBox.ShowAsync(this, L["Settings_NoDeviceFound"], L["Menu_UsbImport"], MessageBoxIcon.Information);
            return;
        }

        var picker = new UsbSelectDeviceWindow();
        // A cancelled dialog, a missing device or an empty folder ends the import without a
        // message.
        if (!await picker.ShowDialog<bool>(this) || picker.SelectedDevice == null || string.IsNullOrEmpty(picker.SelectedFolder))
            return;

        await ImportGpxFromDeviceAsync(picker.SelectedDevice, picker.SelectedFolder, transfer);
    }
}
