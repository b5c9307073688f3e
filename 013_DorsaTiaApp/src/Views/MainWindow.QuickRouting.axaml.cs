/*
 * Provides the main window's handlers for several map and archive actions. It imports GPX files
 * into the selected archive folder, deletes archive items, and switches the theme and the route
 * editor. It also runs the quick-routing mode, which goes full screen, has a draggable popup, and
 * draws its lines and numbered pins as map layers. Finally, it hit-tests clicks against the
 * selected route to insert or pick route points. The quick-routing handlers share saved window
 * state and drag fields, so entering quick routing must come before leaving it. Otherwise the
 * restore step reads values that were never saved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private async void OnArchiveImportRequested()
    {
        if (_vm is null) return;

        // The import target is the selected item if it is a folder; otherwise it is the archive
        // root. A selected file therefore imports into the root, not into that file's folder.
        string? target = _vm.Archive.SelectedItem?.IsFolder == true
            ? _vm.Archive.SelectedItem.FullPath
            : _vm.Archive.RootPath;

        if (string.IsNullOrEmpty(target) || !System.IO.Directory.Exists(target))
        {
            await Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Mw_SelectTargetFolder"],
                Localization.Loc.Instance["Mw_ImportTitle"],
                MessageBoxIcon.Warning);
            return;
        }

        var provider = StorageProvider;
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Localization.Loc.Instance["Mw_ImportGpxFiles"],
            AllowMultiple = true,
            FileTypeFilter =
            [
                new FilePickerFileType(Localization.Loc.Instance["Mw_GpxFileType"])
                {
                    Patterns = ["*.gpx"]
                }
            ]
        });

        // A cancelled picker returns an empty list, which ends the import here with no message.
        if (files.Count == 0) return;

        int copied = 0;
        foreach (var f in files)
        {
            // Picked items without a local file-system path give null here and are skipped
            // silently, as are paths that no longer exist.
            var src = f.TryGetLocalPath();
            if (string.IsNullOrEmpty(src) || !System.IO.File.Exists(src)) continue;
            try
            {
                var dst = System.IO.Path.Combine(target, System.IO.Path.GetFileName(src));
                // Only an existing file with the same name triggers a prompt. Declining skips that
                // file, and the loop carries on with the rest.
                if (System.IO.File.Exists(dst))
                {
                    var overwrite = await Helpers.MessageBox.ConfirmAsync(this,
                        string.Format(Localization.Loc.Instance["Mw_FileExistsOverwrite"], System.IO.Path.GetFileName(dst)),
                        Localization.Loc.Instance["Mw_ImportTitle"], MessageBoxIcon.Warning);
                    if (!overwrite) continue;
                }
                // Overwriting is allowed here because any existing target was either confirmed
                // above or absent.
                System.IO.File.Copy(src, dst, overwrite: true);
                copied++;
            }
            catch (Exception ex)
            {
                // Each failure is reported in its own dialog, and the loop moves on. One
                // unreadable file does not stop the others from being copied.
                await Helpers.MessageBox.ShowAsync(this,
                    string.Format(Localization.Loc.Instance["Mw_ImportError"], ex.Message),
                    Localization.Loc.Instance["Mw_ErrorTitle"], MessageBoxIcon.Error);
            }
        }

        // The archive view is refreshed only if at least one file was copied. Imports that are
        // cancelled or fail completely leave the list as it is.
        if (copied > 0)
            _vm.Archive.RefreshCommand.Execute(null);
    }

    private async void OnArchiveDeleteSelectedRequested()
    {
        if (_vm is null) return;

        var sel = _vm.Archive.SelectedItem;
        if (sel is null)
        {
            await Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Mw_SelectItemToDelete"],
                Localization.Loc.Instance["Mw_DeleteTitle"], MessageBoxIcon.Warning);
            return;
        }

        var confirmed = await Helpers.MessageBox.ConfirmAsync(this,
            sel.IsFolder ? string.Format(Localization.Loc.Instance["Mw_ConfirmDeleteFolder"], sel.Name) : string.Format(Localization.Loc.Instance["Mw_ConfirmDeleteFile"], sel.Name),
            Localization.Loc.Instance["Mw_ConfirmDeleteTitle"],
            MessageBoxIcon.Warning);
        if (!confirmed) return;

        try
        {
            // Folders are deleted recursively with all their contents, after the single
            // confirmation above.
            if (sel.IsFolder)
                System.IO.Directory.Delete(sel.FullPath, recursive: true);
            else
                System.IO.File.Delete(sel.FullPath);

            // The selection is cleared before the refresh because the selected item no longer
            // exists on disk. If the delete throws, this step is skipped and the selection stays.
            _vm.Archive.SelectedItem = null;
            _vm.Archive.RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            await Helpers.MessageBox.ShowAsync(this,
                string.Format(Localization.Loc.Instance["Mw_DeleteError"], ex.Message),
                Localization.Loc.Instance["Mw_ErrorTitle"], MessageBoxIcon.Error);
        }
    }

    private void OnUiZoomResetClick(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        _vm?.UiZoomResetCommand.Execute(null);
    }

    private void OnCoordinateFormatClick(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        _vm?.Map.CycleCoordinateFormatCommand.Execute(null);
    }

    private void ApplyTheme()
    {
        if (_vm == null || Application.Current == null) return;
        // Sets the application-wide theme variant, so every window follows it, not just this one.
        Application.Current.RequestedThemeVariant = _vm.IsDarkTheme
            ? ThemeVariant.Dark
            : ThemeVariant.Light;
    }

    private void OnListItemDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        if (_vm == null) return;
        // When editor opening is not allowed, double-tapping does nothing, even if the editor is
        // already open.
        if (!_vm.IsEditorOpeningAllowed) return;

        if (_vm.IsEditorOpen)
            _vm.CloseEditor();
        else
            _vm.OpenEditor();
    }

    private void OnCloseEditorClick(object? sender, RoutedEventArgs e)
    {
        _vm?.CloseEditor();
    }

    private void UpdateQuickRoutingWindowState(bool isOpen)
    {
        if (isOpen)
        {
            // Saves the sidebar visibility and window state before hiding the chrome, so that
            // closing quick routing can restore them.
            _qrSavedSidebarVisible = _sidebarVisible;
            _qrSavedWindowState    = WindowState;

            SetSidebarVisible(false);
            TitleBarBorder.IsVisible = false;
            MenuBarGrid.IsVisible    = false;

            WindowState = WindowState.FullScreen;
        }
        else
        {
            // On close, the title bar and menu follow the separate _titleBarHidden setting rather
            // than a saved value, because opening always forced them hidden.
            WindowState = _qrSavedWindowState;
            TitleBarBorder.IsVisible = !_titleBarHidden;
            MenuBarGrid.IsVisible    = !_titleBarHidden;
            SetSidebarVisible(_qrSavedSidebarVisible);
        }
    }

    private void OnQuickRoutingClick(object? sender, RoutedEventArgs e)
        => _vm?.QuickRouting.Open();

    private async void OnQuickRoutingCloseClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // The view model gets a confirm callback that shows a warning dialog on this window. This
        // lets it ask the user before closing without holding a reference to the view.
        await _vm.QuickRouting.CloseAsync((msg, title) =>
            Helpers.MessageBox.ConfirmAsync(this, msg, title, Helpers.MessageBoxIcon.Warning));
    }

    private void OnQuickRoutingToggleAutoClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        _vm.QuickRouting.IsAutomaticRoutingEnabled = !_vm.QuickRouting.IsAutomaticRoutingEnabled;
    }

    private void OnQuickRoutingPopupPointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Only a left-button press starts a drag, so other buttons fall through.
        if (!e.GetCurrentPoint(QuickRoutingPopupLayer).Properties.IsLeftButtonPressed) return;

        var pos    = e.GetPosition(QuickRoutingPopupLayer);
        var left   = Canvas.GetLeft(QuickRoutingPopup);
        var top    = Canvas.GetTop(QuickRoutingPopup);
        // Stores where the popup was grabbed, relative to its top-left corner. For example, a
        // press at (120, 80) on a popup at (100, 50) gives an offset of (20, 30), so the popup
        // moves with the pointer without jumping.
        _qrPopupDragOffset = new Point(pos.X - left, pos.Y - top);
        _qrPopupDragging   = true;
        e.Handled = true;
    }

    private void OnQuickRoutingPopupPointerMoved(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        if (!_qrPopupDragging) return;

        var pos = e.GetPosition(QuickRoutingPopupLayer);
        // Math.Max(0, …) stops the popup from moving past the layer's left and top edges. For
        // example, pointer X 10 with offset 20 gives -10, which is clamped to 0.
        Canvas.SetLeft(QuickRoutingPopup, Math.Max(0, pos.X - _qrPopupDragOffset.X));
        Canvas.SetTop(QuickRoutingPopup,  Math.Max(0, pos.Y - _qrPopupDragOffset.Y));
        // Marks the move as handled so that bubbling handlers which ignore handled events, such as
        // map panning underneath, do not react to it.
        e.Handled = true;
    }

    private void OnQuickRoutingPopupPointerReleased(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
    {
        _qrPopupDragging = false;
    }

    private void UpdateQuickRouteLayers()
    {
        var map = MapControl.Map;

        // Alte Schnellroutierung-Layer entfernen
        foreach (var layer in map.Layers
            .Where(l => l.Name is "QuickRouteLines" or "QuickRoutePins")
            .ToList())
            map.Layers.Remove(layer);

        var qr = _vm?.QuickRouting;
        // With no points, the method only refreshes, so the removal above also clears the map when
        // quick routing has been emptied.
        if (qr == null || qr.Points.Count == 0)
        {
            MapControl.RefreshGraphics();
            return;
        }

        // The stroke width is limited to 1–8 pixels. For example, a thickness of 12 draws at 8,
        // and 0 draws at 1.
        int lineWidth = Math.Clamp(_vm!.StrokeThickness, 1, 8);

        // Liniensegmente
        var lineFeatures = new List<Mapsui.IFeature>();
        for (int i = 0; i < qr.Segments.Count; i++)
        {
            var seg = qr.Segments[i];
            // Segments with fewer than two points are skipped because a LineString cannot be built
            // from a single coordinate.
            if (seg.Count < 2) continue;

            var coords = seg.Select(p =>
            {
                // Coordinates are projected from longitude/latitude into spherical Mercator, which
                // is the coordinate system the map layers use.
                var (x, y) = Mapsui.Projections.SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
                return new NetTopologySuite.Geometries.Coordinate(x, y);
            }).ToArray();

            // Each segment's color comes from the palette by its index, and each pin uses the same
            // palette by point index. Segment i and pin i therefore share a color.
            var (r, g, b) = Core.Helpers.RouteColorPalette.GetColor(i);
            var line = new Mapsui.Nts.GeometryFeature(
                new NetTopologySuite.Geometries.LineString(coords));
            line.Styles.Add(new Mapsui.Styles.VectorStyle
            {
                Line = new Mapsui.Styles.Pen(new Mapsui.Styles.Color(r, g, b, 255), lineWidth)
            });
            lineFeatures.Add(line);
        }

        // The lines layer is added only when at least one segment produced a feature. The pins
        // layer below is always added.
        if (lineFeatures.Count > 0)
        {
            map.Layers.Add(new Mapsui.Layers.MemoryLayer
            {
                Name     = "QuickRouteLines",
                Features = lineFeatures,
                Style    = null
            });
        }

        // Pins als Point-Features im Layer — werden während des Ziehens übersprungen
        var pinFeatures = qr.Points
            .Select((p, idx) =>
            {
                // The pin currently being dragged is left out, so it is not drawn twice while the
                // drag shows it elsewhere.
                if (_dragQuickPointIndex == idx) return null;
                var (x, y) = Mapsui.Projections.SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
                var feature = new Mapsui.Nts.GeometryFeature(
                    new NetTopologySuite.Geometries.Point(x, y));
                var (r, g, b) = Core.Helpers.RouteColorPalette.GetColor(idx);
                feature.Styles.Add(new Mapsui.Styles.ImageStyle
                {
                    Image  = Helpers.PushpinRenderer.GetShapingPoint(r, g, b, (idx + 1).ToString(), _vm?.ShapingPointSize ?? Helpers.PushpinRenderer.ShapingSize.Full),
                    SymbolScale  = 1.0,
                    Offset = new Mapsui.Styles.Offset(0, SystemknopfLuft)
                });
                return (Mapsui.IFeature?)feature;
            })
            .Where(f => f != null)
            .Cast<Mapsui.IFeature>()
            .ToList();

        map.Layers.Add(new Mapsui.Layers.MemoryLayer
        {
            Name     = "QuickRoutePins",
            Features = pinFeatures,
            Style    = null
        });

        MapControl.RefreshGraphics();
    }

    private async void OnExportRouteDialogClick(object? sender, RoutedEventArgs e)
    {
        var route = _vm?.RoutesList.SelectedItem;
        if (route is null)
        {
            // Without a selected route, only a status message is set and no dialog opens.
            if (_vm is not null)
                _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelectedDe"];
            return;
        }

        var profileStore = App.Services?.GetService<Core.Export.ExportProfileStore>();
        var detector = App.Services?.GetService<Core.Services.IDeviceDetectionService>();
        var transfer = App.Services?.GetService<Core.Services.IDeviceFileTransfer>();
        var settings = App.Services?.GetService<Core.Services.ISettingsService>();
        // If any of the four services cannot be resolved, the export dialog is not shown, and no
        // message tells the user.
        if (profileStore is null || detector is null || transfer is null || settings is null)
            return;

        var expVm = new ExportRouteOptionsViewModel(profileStore.Profiles);
        var win = new ExportRouteWindow(expVm, route, settings, detector, transfer);
        // The export window opens as a modal dialog owned by this window. Awaiting it keeps this
        // handler pending until the dialog closes.
        await win.ShowDialog(this);
    }

    private void OnQuitClick(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Wenn auf eine Strecke der ausgewählten Route geklickt wird,
    /// wird dort eine neue Durchgangspunkt-Position eingefügt.
    /// Gibt den Index dieses neuen Durchgangspunkts zurück, oder null falls
    /// keine Route ausgewählt oder nicht auf der Strecke geklickt wurde.
    /// </summary>
    private int? InsertRoutePointAtClickIfOnLine(Point screenPos, double threshold = 12.0)
    {
        if (_vm is null) return null;
        var vm = _vm.RoutesList.SelectedItem;
        if (vm?.SourceRoute is null || vm.Points.Count < 2) return null;

        int bestSegment = -1;
        // Starting bestDist at the threshold means only segments closer than 12 pixels can win.
        // With no segment that close, bestSegment stays -1.
        double bestDist = threshold;

        for (int i = 0; i < vm.Points.Count - 1; i++)
        {
            var (ax, ay) = Mapsui.Projections.SphericalMercator.FromLonLat(
                vm.Points[i].Longitude, vm.Points[i].Latitude);
            var (bx, by) = Mapsui.Projections.SphericalMercator.FromLonLat(
                vm.Points[i + 1].Longitude, vm.Points[i + 1].Latitude);

            // Both segment ends are converted to screen pixels, so the distance test and threshold
            // work in pixels whatever the zoom level.
            var sa = Mapsui.Extensions.ViewportExtensions.WorldToScreen(
                 MapControl.Map.Navigator.Viewport, ax, ay);
            var sb = Mapsui.Extensions.ViewportExtensions.WorldToScreen(
                MapControl.Map.Navigator.Viewport, bx, by);
            var a = new Point(sa.X, sa.Y);
            var b = new Point(sb.X, sb.Y);

            double d = SegmentDistance(screenPos.X, screenPos.Y, a.X, a.Y, b.X, b.Y);
            // Strict less-than keeps the first of two equally close segments.
            if (d < bestDist)
            {
                bestDist = d;
                bestSegment = i;
            }
        }

        if (bestSegment < 0) return null;

        // Einfügen nach Segment bestSegment = vor Punkt bestSegment+1
        var worldPt = Mapsui.Extensions.ViewportExtensions.ScreenToWorld(
            MapControl.Map.Navigator.Viewport, screenPos.X, screenPos.Y);
        var (lon, lat) = Mapsui.Projections.SphericalMercator.ToLonLat(worldPt.X, worldPt.Y);

        // For example, a nearest segment of 2, running between points 2 and 3, gives insertion
        // index 3. The new point then lands between them. The index found over Points is used
        // directly in SourceRoute.RoutePoints.
        int insertionIndex = bestSegment + 1;

        // POI-Liste auf Nähe prüfen (500m)

        bool hitsKnownPoi = _vm.LoadedPois.Any(p =>
            new GeoLocation(lat, lon).DistanceTo(new GeoLocation(p.Latitude, p.Longitude)) <= 500);
        // The point type comes from the current shaping mode plus whether a loaded POI lies within
        // 500 metres of the clicked spot.
        var punktArt = Core.Helpers.ShapingPunktRegel.Bestimme(
            _vm.ShapingMode,
            Core.Helpers.ShapingPunktRegel.GummibandErzeugtViaPunkt(_vm.ShapingMode, poiInDerNaehe: hitsKnownPoi));
        var newPoint = new Core.Gpx.GpxRoutePoint
        {
            Latitude  = lat,
            Longitude = lon,
            IsViaPoint         = punktArt.IstViaPunkt,
            IsShapingPoint     = punktArt.IstShapingPunkt,
            PauseInMinutes     = punktArt.PauseInMinuten
        };

        vm.SourceRoute.RoutePoints.Insert(insertionIndex, newPoint);
        // The view model's derived lists are rebuilt from the changed source route so that
        // RealWaypointFullIndices includes the new point.
        vm.RebuildFromSource();

        // This maps the full-route index to a position among real waypoints. It gives -1 if the
        // new point is not one of them, and then the method returns null.
        int realIndex = vm.RealWaypointFullIndices.IndexOf(insertionIndex);
        _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_NewRoutePointInserted"], realIndex + 1);
        return realIndex >= 0 ? realIndex : null;
    }

    /// <summary>Distanz eines Punkts zu einer Strecke (line segment).</summary>
    private static double SegmentDistance(
        double px, double py,
        double ax, double ay, double bx, double by)
    {
        double dx = bx - ax, dy = by - ay;
        double lenSq = dx * dx + dy * dy;
        // A segment with near-zero length is treated as a single point, which avoids dividing by
        // lenSq.
        if (lenSq < 1e-9)
            return Math.Sqrt((px - ax) * (px - ax) + (py - ay) * (py - ay));

        // t is the projection of the point onto the segment as a fraction of its length. Clamping
        // t to 0–1 keeps the nearest point on the segment. For example, point (5,5) against
        // (0,0)–(10,0) gives t=0.5, so the distance is 5. Point (15,3) gives t=1.5, which clamps
        // to 1, so the distance is √34≈5.83.
        double t = ((px - ax) * dx + (py - ay) * dy) / lenSq;
        t = Math.Clamp(t, 0, 1);
        double cx = ax + t * dx, cy = ay + t * dy;
        return Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
    }

    /// <summary>
    /// Prüft, ob der Screenpunkt in der Nähe eines echten Wegpunkts der ausgewählten Route liegt
    /// (inkl. des senkrechten Pin-Versatzes um SystemknopfLuft).
    /// Gibt den Index in RealWaypoints zurück, oder null.
    /// </summary>
    private int? HitTestRoutePoint(Point screenPos, double threshold = 35.0)
    {
        var route = _vm?.RoutesList.SelectedItem;
        if (route?.SourceRoute is null || route.RealWaypoints.Count == 0) return null;

        // Only waypoints closer than 35 pixels count. The nearest one wins, and on a tie the lower
        // index is kept.
        int? bestIndex = null;
        double bestDist = threshold;

        for (int i = 0; i < route.RealWaypoints.Count; i++)
        {
            var wp = route.RealWaypoints[i];
            var (wpX, wpY) = Mapsui.Projections.SphericalMercator.FromLonLat(
                wp.Longitude, wp.Latitude);

            var wpScreen = Mapsui.Extensions.ViewportExtensions.WorldToScreen(
                MapControl.Map.Navigator.Viewport, wpX, wpY);

            // Die Hit-Zone des Pins wird um den Pin-Versatz nach oben verschoben.
            double pinY = wpScreen.Y - SystemknopfLuft;

            // The distance is measured to the shifted pin position, not to the waypoint's own
            // screen point.
            double dx = wpScreen.X - screenPos.X;
            double dy = pinY - screenPos.Y;
            double dist = Math.Sqrt(dx * dx + dy * dy);

            if (dist < bestDist)
            {
                bestDist = dist;
                bestIndex = i;
            }
        }

        return bestIndex;
    }

    private void OnMapPointerCaptureLost(object? sender, Avalonia.Input.PointerCaptureLostEventArgs e)
    {
        // This only acts when an append click was in progress. It ends that click and undoes the
        // navigator locks that were set for it.
        if (!_appendClickInProgress) return;

        _appendClickInProgress = false;
        MapControl.Map.Navigator.PanLock = false;
        MapControl.Map.Navigator.ZoomLock = false;
        // Rotation stays locked if heading lock is on, so losing capture does not unlock a
        // rotation the user had locked.
        MapControl.Map.Navigator.RotationLock = _vm?.IsHeadingLocked ?? false;
    }
}
