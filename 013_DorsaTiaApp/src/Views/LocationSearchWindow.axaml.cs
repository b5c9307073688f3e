/*
 * Hosts a map-based location picker. The constructor stores the coordinates and hands the view
 * model three callbacks (center, pin, close), so the view model can drive the map and window
 * without touching controls. Map wiring waits for MapControl.Loaded. SetupMap then adds the tile
 * and pin layers, converts map clicks from spherical mercator to lat/lon for the view model, and
 * posts the initial zoom-16 centering at background priority. Map operations catch their
 * exceptions and hand them to LogCrash instead of letting them propagate.
 */
using System;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

using Mapsui;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Extensions;

namespace DorsaTia.App.Views;

/// <summary>
/// Search-location popup. Code-behind owns:
///   - the Mapsui map (OpenStreetMap tiles, click → view model)
///   - pushpin layer for the selected position
///   - search box keystroke routing (StartSearch/AcceptResult)
///   - home button, north button
///   - drag-to-move window chrome
/// </summary>
public partial class LocationSearchWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why handlers check it before
    /// use.
    /// </summary>
    private readonly DorsaTia.App.ViewModels.LocationSearchViewModel _vm;
    private readonly double _initialLat;
    private readonly double _initialLon;
    private readonly double _homeLat;
    private readonly double _homeLon;
    /// <summary>
    /// Null until SetupMap runs, so SetPushpin calls that arrive before the map loads are silently
    /// dropped.
    /// </summary>
    private MemoryLayer _pinLayer;
    private bool _autoNorth;
    /// <summary>
    /// Set once SetupMap has added its layers, so a repeated Loaded event cannot add a second set
    /// of layers and Info handlers.
    /// </summary>
    private bool _mapReady;

    public LocationSearchWindow() { InitializeComponent(); }

    public LocationSearchWindow(
        DorsaTia.App.ViewModels.LocationSearchViewModel vm,
        double centerLat, double centerLon,
        double homeLat, double homeLon) : this()
    {
        _vm = vm;
        _initialLat = centerLat;
        _initialLon = centerLon;
        _homeLat = homeLat;
        _homeLon = homeLon;
        DataContext = vm;

        // The view model raises these delegates; they only take effect once this constructor has
        // run, not with the parameterless one.
        vm.CenterMapRequested = (lat, lon) => CenterMap(lat, lon);
        vm.SetPushpinRequested = (lat, lon) => SetPushpin(lat, lon);
        vm.CloseRequested = result => Close(result);

        // Wire map after the control has a size.
        MapControl.Loaded += (_, _) => SetupMap();

        // Selecting the whole search text lets typing replace it, and a preset query is searched
        // immediately on open.
        Opened += async (_, _) =>
        {
            SearchBox.Focus();
            SearchBox.SelectionStart = 0;
            SearchBox.SelectionEnd = SearchBox.Text?.Length ?? 0;
            if (!string.IsNullOrWhiteSpace(vm.SearchParameters))
                await vm.StartSearchWithAsync(vm.SearchParameters);
        };

        // Double-tap toggles the flag, shows it as orange (on) or white (off), and resets rotation
        // to zero.
        NorthButton.DoubleTapped += (_, _) =>
        {
            _autoNorth = !_autoNorth;
            NorthButton.Foreground = _autoNorth ? Brushes.Orange : Brushes.White;
            try { MapControl.Map.Navigator.RotateTo(0, -1); } catch { }
        };
    }

    private void SetupMap()
    {
        if (_mapReady) return;
        try
        {
            var map = MapControl.Map;

            // The tile layer is added before the pin layer, so the pin is drawn above the tiles.
            map.Layers.Add(Maps.OsmProxyTileLayer.Create("OpenStreetMap"));

            _pinLayer = new MemoryLayer("pin") { Features = Array.Empty<IFeature>() };
            map.Layers.Add(_pinLayer);

            map.Info += (_, args) =>
            {
                var worldPos = args.WorldPosition;
                if (worldPos is null) return;
                // ToLonLat yields longitude first, while OnMapClicked takes latitude first, hence
                // the explicit swap.
                var (lon, lat) = SphericalMercator.ToLonLat(worldPos.X, worldPos.Y);
                _vm?.OnMapClicked(lat, lon);
            };

            _mapReady = true;

            // Initial centering — defer to next dispatch tick so the control has
            // a real viewport size before CenterOnAndZoomTo runs.
            Dispatcher.UIThread.Post(() =>
            {
                CenterAndZoomInitially(_initialLat, _initialLon);
                SetPushpin(_initialLat, _initialLon);
            }, DispatcherPriority.Background);
        }
        catch (Exception ex)
        {
            LogCrash("SetupMap", ex);
        }
    }

    private void CenterAndZoomInitially(double lat, double lon)
    {
        try
        {
            var map = MapControl.Map;
            var (sx, sy) = SphericalMercator.FromLonLat(lon, lat);
            // Fallback when the navigator has 16 or fewer resolutions: 156543.033928 / 2^16 =
            // 156543.033928 / 65536 ≈ 2.389.
            double res = ResolutionForZoom(16);
            var resolutions = map.Navigator.Resolutions;
            // Count > 16 guarantees index 16 exists before it is read.
            if (resolutions is not null && resolutions.Count > 16)
                res = resolutions[16];
            map.Navigator.CenterOnAndZoomTo(new MPoint(sx, sy), res);
        }
        catch (Exception ex)
        {
            LogCrash("CenterAndZoomInitially", ex);
        }
    }

    private void CenterMap(double lat, double lon)
    {
        try
        {
            var (sx, sy) = SphericalMercator.FromLonLat(lon, lat);
            // Unlike the initial centering, this keeps the current zoom level.
            MapControl.Map.Navigator.CenterOn(new MPoint(sx, sy));
        }
        catch (Exception ex)
        {
            LogCrash("CenterMap", ex);
        }
    }

    private static double ResolutionForZoom(int zoomLevel)
    {
        const double equatorWidthMeters = 156543.033928;
        return equatorWidthMeters / Math.Pow(2, zoomLevel);
    }

    private static void LogCrash(string where, Exception ex)
    {
        try
        {
            var path = Path.Combine(Path.GetTempPath(), "callelin-locationsearch-crash.log");
            // Appends one timestamped line per failure; any error while writing the file is
            // swallowed, and the trace line below is written either way.
            File.AppendAllText(path, $"[{DateTime.Now:HH:mm:ss}] {where}: {ex}\n");
        }
        catch { }
        System.Diagnostics.Trace.WriteLine($"LocationSearchWindow.{where} failed: {ex}");
    }

    private void SetPushpin(double lat, double lon)
    {
        if (_pinLayer is null) return;
        try
        {
            var (sx, sy) = SphericalMercator.FromLonLat(lon, lat);
            var pin = new PointFeature(new MPoint(sx, sy));
            // Defaults to a red pin with no label; when the view model has a route point, its
            // color and number are used instead.
            int pinR = 200, pinG = 0, pinB = 0;
            string pinNumber = string.Empty;
            if (_vm?.RoutePoint is { } rp)
            {
                pinR = rp.Color.R; pinG = rp.Color.G; pinB = rp.Color.B;
                pinNumber = rp.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            pin.Styles.Add(new ImageStyle
            {
                Image = Helpers.PushpinRenderer.GetViaPoint(pinR, pinG, pinB, pinNumber),
                SymbolScale = 1.0,
                Offset = new Offset(0, 14)
            });
            // Replacing the whole feature array keeps at most one pin on the map; DataHasChanged
            // makes the layer pick up the new feature.
            _pinLayer.Features = new[] { pin };
            _pinLayer.DataHasChanged();
        }
        catch (Exception ex) { LogCrash("SetPushpin", ex); }
    }

    private void OnWindowDragPressed(object sender, PointerPressedEventArgs e)
    {
        // Only a left-button press can start a window drag.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        // Drag from anywhere in the chrome (not the buttons, not the map).
        bool fromChrome = (Equals(e.Source, RootBorder) || Equals(e.Source, RootGrid)
            || Equals(e.Source, TitlePanel)
            || (e.Source is TextBlock tb && Equals(((Avalonia.StyledElement)tb).Parent, TitlePanel)));
        // Presses on buttons, the map or the search box are excluded, so their own input still
        // works.
        if (fromChrome) BeginMoveDrag(e);
    }

    /// <summary>
    /// Marking Enter and Tab as handled stops the text box from processing them itself. Enter
    /// searches the current text, which is empty when the text is null; Tab accepts the current
    /// result.
    /// </summary>
    private async void OnSearchKeyDown(object sender, KeyEventArgs e)
    {
        if (_vm is null) return;
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            await _vm.StartSearchWithAsync(SearchBox.Text ?? string.Empty);
        }
        else if (e.Key == Key.Tab)
        {
            e.Handled = true;
            _vm.AcceptSearchResultCommand.Execute(null);
        }
    }

    /// <summary>
    /// Recenters on the home point without changing the zoom.
    /// </summary>
    private void OnHomeClick(object sender, RoutedEventArgs e) => CenterMap(_homeLat, _homeLon);

    private void OnNorthClick(object sender, RoutedEventArgs e)
    {
        try { MapControl.Map.Navigator.RotateTo(0, -1); } catch { }
    }

    private void OnZoomInClick(object sender, RoutedEventArgs e)
    {
        try { MapControl.Map.Navigator.ZoomIn(-1); } catch { }
    }

    private void OnZoomOutClick(object sender, RoutedEventArgs e)
    {
        try { MapControl.Map.Navigator.ZoomOut(-1); } catch { }
    }
}
