/*
 * Edits a regional offer on a map that shows its north-west and south-east corners as a shaded
 * rectangle with two draggable pins. Once the MapControl has loaded, the map is built and then
 * zoomed to the region. The pointer handlers hit-test presses against the pins and then capture
 * the pointer and lock panning. On each move they turn the screen position into longitude and
 * latitude, push new bounds into the view model and redraw. Release or loss of capture ends the
 * drag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.Services.RegionalOffers;
using DorsaTia.App.ViewModels;
using Color = Mapsui.Styles.Color;

namespace DorsaTia.App.Views
{
    /// <summary>
    /// Bearbeitungsdialog für ein regionales Angebot. NW und SE lassen
    /// sich in der Karte greifen und verschieben.
    /// </summary>
    public partial class RegionalOfferEditWindow : Window
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why the handlers check
        /// it.
        /// </summary>
        private readonly RegionalOfferEditViewModel _vm;
        private Mapsui.Layers.MemoryLayer? _regionLayer;
        /// <summary>
        /// False until SetupMap succeeds, and the pointer press handler ignores input until then.
        /// </summary>
        private bool _mapReady;
        private int _dragCorner;            // 1 = NW, 2 = SE
        /// <summary>
        /// Measured in screen units around each pin's drawn position.
        /// </summary>
        private const double PinHitRadius = 22;

        public RegionalOfferEditWindow()
        {
            InitializeComponent();
        }

        public RegionalOfferEditWindow(RegionalOfferEditViewModel vm)
            : this()
        {
            _vm = vm;
            DataContext = vm;

            vm.CloseRequested = (bool ok) => Close(ok);

            MapControl.Loaded += (_, _) => SetupMap();

            // Tunnel routing lets these handlers run before the map's inner elements receive the
            // press, move and release events.
            MapControl.AddHandler(PointerPressedEvent, OnMapPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            MapControl.AddHandler(PointerMovedEvent, OnMapPointerMoved, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            MapControl.AddHandler(PointerReleasedEvent, OnMapPointerReleased, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            // Capture can be lost without a release, so the drag state is also reset here.
            MapControl.AddHandler(PointerCaptureLostEvent, (_, _) => EndDrag(), Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble);
        }

        // =============================================================
        // KARTE + ECKPFEILER
        // =============================================================

        private void SetupMap()
        {
            // Loaded can fire again when the control is reattached, and this guard keeps the
            // layers from being added twice.
            if (_mapReady) return;
            try
            {
                var map = MapControl.Map!;
                map.Layers.Add(OsmProxyTileLayer.Create("OpenStreetMap"));
                _regionLayer = new Mapsui.Layers.MemoryLayer("region")
                {
                    Features = Array.Empty<IFeature>(),
                };
                map.Layers.Add(_regionLayer);
                _mapReady = true;
                // Posted at background priority, so it runs after queued higher-priority work such
                // as layout.
                Dispatcher.UIThread.Post(() => { ZoomToRegion(); RedrawRegion(); }, DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                // On failure _mapReady stays false, so the map shows no region and the pins cannot
                // be dragged.
                DebugLog.Write($"[RegionalOffers] Karte im Bearbeitungsdialog: {ex}");
            }
        }

        /// <summary>Zoomt auf die berechnete Region zurück.</summary>
        private void ZoomToRegion()
        {
            var offer = _vm?.ModifiedOffer;
            if (offer?.NorthWest is not { IsValid: true } nw ||
                offer.SouthEast is not { IsValid: true } se) return;

            var (hx1, hy1) = SphericalMercator.FromLonLat(nw.Longitude, nw.Latitude);
            var (hx2, hy2) = SphericalMercator.FromLonLat(se.Longitude, se.Latitude);
            // Min and Max normalise the corners, so a region whose pins were dragged past each
            // other still gives a proper box.
            var box = new MRect(Math.Min(hx1, hx2), Math.Min(hy1, hy2), Math.Max(hx1, hx2), Math.Max(hy1, hy2));
            // A region 10000 wide and 4000 high in Mercator units gets a margin of 1000, giving a
            // box of 12000 by 6000.
            var margin = Math.Max(box.Width, box.Height) * 0.1;
            box = box.Grow(margin);
            MapControl.Map!.Navigator.ZoomToBox(box);
        }

        private void RedrawRegion()
        {
            if (_regionLayer is null || _vm is null) return;

            var offer = _vm.ModifiedOffer;
            if (offer.NorthWest is not { IsValid: true } nw ||
                offer.SouthEast is not { IsValid: true } se)
            {
                // Clearing the layer keeps a stale rectangle from staying on screen when a corner
                // becomes invalid.
                _regionLayer.Features = Array.Empty<IFeature>();
                _regionLayer.DataHasChanged();
                return;
            }

            var (x1, y1) = SphericalMercator.FromLonLat(nw.Longitude, nw.Latitude);
            var (x2, y2) = SphericalMercator.FromLonLat(se.Longitude, se.Latitude);

            // The ring repeats its first coordinate to close itself. The order works whichever way
            // the corners lie.
            var box = new Mapsui.Nts.GeometryFeature(new Polygon(new LinearRing(new[]
            {
                new Coordinate(x1, y1),
                new Coordinate(x2, y1),
                new Coordinate(x2, y2),
                new Coordinate(x1, y2),
                new Coordinate(x1, y1),
            })));
            box.Styles.Add(new VectorStyle
            {
                Fill = new Brush(new Color(255, 160, 122, 76)),
                Outline = new Pen(new Color(255, 0, 0, 76), 2),
            });

            _regionLayer.Features = new IFeature[]
            {
                box,
                Pin(x1, y1, "NW"),
                Pin(x2, y2, "SE"),
            };
            // Tells Mapsui that the layer's features changed, so it is rendered again.
            _regionLayer.DataHasChanged();
        }
        private static IFeature Pin(double x, double y, string text)
            => new Mapsui.Layers.PointFeature(new MPoint(x, y))
            {
                Styles =
                {
                    new ImageStyle
                    {
                        Image = PushpinRenderer.GetViaPoint(245, 125, 0, text),
                        SymbolScale = 1,
                        Offset = new Offset(0, 14),
                    },
                },
            };

        /// <summary>Welche Ecke (1 = NW, 2 = SE) liegt am Bildschirmpunkt.</summary>
        private int HitCorner(Avalonia.Point p)
        {
            double Dist(RegionalOfferLocation l)
            {
                var (mx, my) = SphericalMercator.FromLonLat(l.Longitude, l.Latitude);
                var sp = MapControl.Map!.Navigator.Viewport.WorldToScreen(mx, my);
                var dx = sp.X - p.X;
                var dy = (sp.Y - 14) - p.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
            var offer = _vm?.ModifiedOffer;
            // Only missing corners are rejected here. Validity is not checked.
            if (offer?.NorthWest is null || offer.SouthEast is null) return 0;
            var dNw = Dist(offer.NorthWest);
            var dSe = Dist(offer.SouthEast);
            // When both pins are within reach, the nearer one wins and a tie goes to NW. For
            // example, dNw 15 and dSe 10 give 2, dNw 10 and dSe 15 give 1, and distances of 30
            // give 0.
            if (dNw <= PinHitRadius && dNw <= dSe) return 1;
            if (dSe <= PinHitRadius) return 2;
            return 0;
        }

        private void OnMapPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (!_mapReady || !e.GetCurrentPoint(MapControl).Properties.IsLeftButtonPressed) return;

            var corner = HitCorner(e.GetPosition(MapControl));
            // A press away from both pins stays unhandled, so the map pans as usual.
            if (corner == 0) return;

            _dragCorner = corner;
            // Capture keeps move and release events coming to the map even when the pointer leaves
            // it, and PanLock stops the map panning under the dragged pin.
            e.Pointer.Capture(MapControl);
            e.Handled = true;
            MapControl.Map!.Navigator.PanLock = true;
        }

        private void OnMapPointerMoved(object? sender, PointerEventArgs e)
        {
            if (_dragCorner == 0 || _vm is null) return;

            var pos = e.GetPosition(MapControl);
            var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(pos.X, pos.Y);
            var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
            var location = new RegionalOfferLocation(
                Math.Clamp(lat, -85, 85), Math.Clamp(lon, -180, 180), 0);

            var offer = _vm.ModifiedOffer;
            if (_dragCorner == 1)
                _vm.UpdateBounds(location, offer.SouthEast ?? location);
            else
                _vm.UpdateBounds(offer.NorthWest ?? location, location);

            RedrawRegion();
            e.Handled = true;
        }

        private void OnMapPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (_dragCorner == 0) return;
            e.Handled = true;
            // Releasing capture raises PointerCaptureLost, whose handler also calls EndDrag.
            // Whichever call comes first resets the state, and the second one returns early.
            e.Pointer.Capture(null);
            EndDrag();
        }

        private void EndDrag()
        {
            if (_dragCorner == 0) return;
            _dragCorner = 0;
            // Posting delays the unlock until the current pointer event has finished dispatching.
            Dispatcher.UIThread.Post(() => MapControl.Map!.Navigator.PanLock = false);
        }

        // =============================================================
        // ZUSATZ-BUTTONS: Home, Norden, Zoom +/−
        // =============================================================

        private void OnHomeClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
            => ZoomToRegion();
        private void OnNorthClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Errors from the navigator are swallowed, so these buttons do nothing if the map is
            // unavailable.
            try { MapControl.Map!.Navigator.RotateTo(0); } catch { }
        }
        private void OnZoomInClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try { MapControl.Map!.Navigator.ZoomIn(); } catch { }
        }
        private void OnZoomOutClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try { MapControl.Map!.Navigator.ZoomOut(); } catch { }
        }
    }
}
