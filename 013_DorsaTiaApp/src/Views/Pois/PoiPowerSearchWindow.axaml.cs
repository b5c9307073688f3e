/*
 * Shows a POI search window whose map lets the view model read the visible area, redraw result
 * pins and recenter, while the window handles map taps, zoom buttons and width changes. The
 * constructor that takes the view model hands it delegates bound to the map methods here. The map
 * itself is built only after the map control has loaded, and _mapReady then gates every navigator
 * call. Result pins are projected to spherical Mercator and also kept in _nadeln, so a tap can be
 * matched back to a result in screen pixels. A width threshold, divided by the UI scale, hides the
 * label column in compact layouts.
 */
namespace DorsaTia.App.Views.Pois;

using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Mapsui.Extensions;

partial class PoiPowerSearchWindow:Avalonia.Controls.Window,DorsaTia.App.Services.IWindowPersistance
{public string PersistanceName=>"POIPowerSearchView";public bool IstVollbild {get=>GetValue(IstVollbildProperty); set=>SetValue(IstVollbildProperty,value);}

    /// <summary>
    /// Null when only the parameterless constructor runs; route, pin, fit, lookup and tap handling
    /// then return without acting.
    /// </summary>
    private readonly DorsaTia.App.ViewModels.Pois.PoiPowerSearchViewModel? _vm;
    private Mapsui.Layers.MemoryLayer? _routeLayer;
    private Mapsui.Layers.MemoryLayer? _poiLayer;
    /// <summary>
    /// Set only after SetupMap has added all layers; while false, map methods return early and the
    /// main-map extent is just stored.
    /// </summary>
    private bool _mapReady;
    /// <summary>
    /// Holds an extent that arrived before the map was ready, so the end of SetupMap can apply it
    /// instead of fitting to content.
    /// </summary>
    private Mapsui.MRect? _ausschnittDerHauptkarte;
    /// <summary>
    /// Read only inside SetupMap, which runs once, so it must be set before the map control loads;
    /// null selects the proxy OpenStreetMap layer.
    /// </summary>
    private BruTile.ITileSource? _kachelquelle;
    /// <summary>
    /// Compared against the window width divided by the UI scale, not against raw pixels.
    /// </summary>
    private const double KompaktAbBreite=760;
    private const double BeschriftungsSpalteBreite=150;

    private void OnFullScreen(object sender,Avalonia.Interactivity.RoutedEventArgs e) => WindowState=Avalonia.Controls.WindowState.Maximized;
    private void OnQuitFullScreen(object sender,Avalonia.Interactivity.RoutedEventArgs e) => WindowState=Avalonia.Controls.WindowState.Normal;

    public static readonly Avalonia.StyledProperty<bool>IstVollbildProperty=
        Avalonia.AvaloniaProperty.Register<PoiPowerSearchWindow,bool>(nameof(IstVollbild));
    /// <summary>
    /// Each entry pairs a pin's Mercator X and Y with its result; it is rebuilt in step with the
    /// pin layer, so hit testing matches exactly what is drawn.
    /// </summary>
    private readonly System.Collections.Generic.List<(double Lon,double Lat,DorsaTia.App.ViewModels.Pois.PowerSearchResultViewModel Treffer)> _nadeln=new();public PoiPowerSearchWindow()
    {
        InitializeComponent();
        DorsaTia.App.Services.WindowPositionManager.Current.Attach(this);
        AktualisiereKompaktModus();
        // Scale changes and opening are posted to run later on the UI thread rather than
        // recomputing inline.
        DorsaTia.App.Services.UiScaleProvider.Instance.PropertyChanged += (_,_) => Avalonia.Threading.Dispatcher.UIThread.Post(AktualisiereKompaktModus);
        Opened += (_,_) => Avalonia.Threading.Dispatcher.UIThread.Post(AktualisiereKompaktModus);
        PropertyChanged += (_,e) =>
        {
            if(e.Property==Avalonia.Layout.Layoutable.WidthProperty || e.Property==Avalonia.Visual.BoundsProperty) AktualisiereKompaktModus();
            // Keeps IstVollbild in sync with the maximized state whatever caused the change, not
            // only OnFullScreen.
            if(e.Property==Avalonia.Controls.Window.WindowStateProperty) IstVollbild=WindowState==Avalonia.Controls.WindowState.Maximized;
        };
    }
    public PoiPowerSearchWindow(DorsaTia.App.ViewModels.Pois.PoiPowerSearchViewModel vm):this()
    {
        _vm=vm;DataContext=vm;
        vm.CloseRequested+=Close;
        // These delegates let the view model query bounds, ask for a pin redraw, recenter the map
        // and open the lookup editor without knowing the window type.
        vm.MapBoundsProvider=GetMapBounds;
        vm.MapRefreshRequested=RefreshPoiLayer;
        vm.MapCenterRequested=CenterMap;
        vm.EditLookupsAsync=ShowLookupEditorAsync;
        vm.ProErklaerungAnzeigen=name=>DorsaTia.App.Helpers.MessageBox.ShowAsync(
            this,
            string.Format(DorsaTia.App.Localization.Loc.Instance["Poi_Ps_ProOnlyText"],name),
            DorsaTia.App.Localization.Loc.Instance["Poi_Ps_ProOnlyTitle"],
            DorsaTia.App.Helpers.MessageBoxIcon.Information);
        // If SetupMap throws, _mapReady stays false, so a later Loaded event tries the setup
        // again.
        RegionMap.Loaded+=(_,_)=>{SetupMap();};
    }

    private async System.Threading.Tasks.Task ShowLookupEditorAsync(DorsaTia.App.ViewModels.Database.PoiLookupKind kind)
    {
        var db=_vm?.Main.Database;
        if(db==null) return;
        await DorsaTia.App.Views.Database.DatabaseDialogs.ShowLookupEditorAsync(this,db,kind);
    }
    internal void SetzeKachelquelle(BruTile.ITileSource? quelle)
    {
        _kachelquelle=quelle;
    }
    internal void UebernimmAusschnittDerHauptkarte(Mapsui.MRect ausschnitt)
    {
        // Null or zero-sized extents are ignored; before the map is ready the extent is stored and
        // applied at the end of SetupMap.
        if(ausschnitt==null || ausschnitt.Width<=0 || ausschnitt.Height<=0) return;
        _ausschnittDerHauptkarte=ausschnitt;
        if(!_mapReady) return;
        try
        {
            RegionMap.Map.Navigator.ZoomToBox(ausschnitt,
                Mapsui.MBoxFit.Fit,
                -1);
            KarteAuffrischen();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.UebernimmAusschnittDerHauptkarte failed: "+ex.Message);
        }
    }

    private void SetupMap()
    {
        if(_mapReady) return;
        try
        {
            var map=RegionMap.Map;
            var baseLayer=_kachelquelle==null
                ? DorsaTia.App.Maps.OsmProxyTileLayer.Create("OpenStreetMap",1)
                : new Mapsui.Tiling.Layers.TileLayer(_kachelquelle) {Name="Basiskarte"};
            map.Layers.Add(baseLayer);

            // Base-layer data changes are posted to the UI thread, so tiles show up once they have
            // loaded.
            baseLayer.DataChanged+=(_,_)=>Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    RegionMap.RefreshGraphics();
                }
                catch
                {
                }
            });
            // Both layers start empty so that DrawRoute and RefreshPoiLayer can replace their
            // features later; the pin layer is added after the route layer.
            _routeLayer=new Mapsui.Layers.MemoryLayer("route") {Features=Array.Empty<Mapsui.IFeature>()};
            _poiLayer=new Mapsui.Layers.MemoryLayer("pois") {Features=Array.Empty<Mapsui.IFeature>()};
            map.Layers.Add(_routeLayer);
            map.Layers.Add(_poiLayer);
            // Checks for an existing scale bar so the map never shows two of them.
            if(!map.Widgets.Any(w => w is Mapsui.Widgets.ScaleBar.ScaleBarWidget))
            {
                map.Widgets.Add(new Mapsui.Widgets.ScaleBar.ScaleBarWidget(map) {
                    TextAlignment=Mapsui.Widgets.Alignment.Center,
                    HorizontalAlignment=Mapsui.Widgets.HorizontalAlignment.Right,
                    VerticalAlignment=Mapsui.Widgets.VerticalAlignment.Bottom,
                    Margin=new Mapsui.MRect(10,22,10,22),
                    TextColor=new Mapsui.Styles.Color(40,40,40,255),
                    Halo=new Mapsui.Styles.Color(255,255,255,200),
                    Font=new Mapsui.Styles.Font {Size=12,Bold=true}
                });
            }
            // Tap handling matches the tap against _nadeln through OnKarteAngeklickt.
            map.Info+=OnKarteAngeklickt;
            // Must be set before the posted work runs, because CenterMap, FitToContent and
            // UebernimmAusschnittDerHauptkarte all check it.
            _mapReady=true;
            // Deferred at Background priority; a stored main-map extent takes precedence over
            // fitting the view to the route and results.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                DrawRoute();
                RefreshPoiLayer();
                if(_ausschnittDerHauptkarte!=null)
                    UebernimmAusschnittDerHauptkarte(_ausschnittDerHauptkarte);
                else
                    FitToContent();
                KarteAuffrischen();
            },Avalonia.Threading.DispatcherPriority.Background);
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write($"PoiPowerSearchWindow.SetupMap failed: {ex}");
        }
    }

    private void DrawRoute()
    {
        if(_routeLayer==null || _vm==null) return;
        try
        {
            var route=_vm.Main.CurrentLinePoints;
            // Fewer than two points cannot form a line, so any old route is cleared instead.
            if(route.Count<2) {_routeLayer.Features=Array.Empty<Mapsui.IFeature>();return;}
            var coords=route.Select(p=>{var (x,y)=Mapsui.Projections.SphericalMercator.FromLonLat(p.Longitude,p.Latitude);return new NetTopologySuite.Geometries.Coordinate(x,y);}).ToArray();
            var feature=new Mapsui.Nts.GeometryFeature{Geometry=new NetTopologySuite.Geometries.LineString(coords)};
            feature.Styles.Add(new Mapsui.Styles.VectorStyle{Line=new Mapsui.Styles.Pen(Mapsui.Styles.Color.FromString("#FFFF00FF"),3)});
            _routeLayer.Features=new Mapsui.IFeature[] {feature};
            _routeLayer.DataHasChanged();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.DrawRoute failed: "+ex.Message);
        }
    }

    private void RefreshPoiLayer()
    {
        if(_poiLayer==null || _vm==null) return;
        try
        {
            var features=new System.Collections.Generic.List<Mapsui.IFeature>();
            // Cleared and refilled in the same loop as the features, so results without a location
            // appear in neither.
            _nadeln.Clear();
            foreach(var r in _vm.Results)
            {
                if(r.Item.HasLocation)
                {
                    var (x,y)=Mapsui.Projections.SphericalMercator.FromLonLat(r.Item.Longitude,r.Item.Latitude);
                    var feature=new Mapsui.Layers.PointFeature(new Mapsui.MPoint(x,y));
                    feature.Styles.Add(new Mapsui.Styles.ImageStyle{
                        Image=DorsaTia.App.Helpers.PushpinRenderer.GetPowerSearchPoi(r.IsFallbackItem),
                        SymbolScale=0.8
                    });
                    features.Add(feature);
                    _nadeln.Add((x,y,r));
                }
            }
            _poiLayer.Features=features;
            _poiLayer.DataHasChanged();
            KarteAuffrischen();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.RefreshPoiLayer failed: "+ex.Message);
        }
    }
    private void KarteAuffrischen()
    {
        try
        {
            RegionMap.RefreshData();
            RegionMap.RefreshGraphics();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.KarteAuffrischen failed: "+ex.Message);
        }
    }
    private DorsaTia.Data.Repositories.GeoBounds? GetMapBounds()
    {
        try
        {
            if(!_mapReady) return null;
            var viewport=RegionMap.Map.Navigator.Viewport;
            // A zero-sized viewport, as before the first layout, yields null rather than a
            // degenerate box.
            if(viewport.Width<=0 || viewport.Height<=0) return null;
            var extent=viewport.ToExtent();
            var (minLon,minLat)=Mapsui.Projections.SphericalMercator.ToLonLat(extent.MinX,extent.MinY);
            var (maxLon,maxLat)=Mapsui.Projections.SphericalMercator.ToLonLat(extent.MaxX,extent.MaxY);
            // Min and max are taken again after unprojecting, and GeoBounds receives min latitude,
            // min longitude, max latitude, max longitude in that order.
            return new DorsaTia.Data.Repositories.GeoBounds(
                Math.Min(minLat,maxLat),
                Math.Min(minLon,maxLon),
                Math.Max(minLat,maxLat),
                Math.Max(minLon,maxLon));
        }
        catch { return null; }
    }
    private void CenterMap(double lat,double lon)
    {
        try
        {
            if(!_mapReady) return;
            // CenterMap takes latitude first, but FromLonLat expects longitude first.
            var (x,y)=Mapsui.Projections.SphericalMercator.FromLonLat(lon,lat);
            RegionMap.Map.Navigator.CenterOn(new Mapsui.MPoint(x,y));
            KarteAuffrischen();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.CenterMap failed: "+ex.Message);
        }
    }
    private void FitToContent()
    {
        try
        {
            if(!_mapReady || _vm==null) return;
            // Copies the route so that appending results does not alter Main.CurrentLinePoints.
            var points=new System.Collections.Generic.List<DorsaTia.Core.Models.GeoLocation>(_vm.Main.CurrentLinePoints);
            points.AddRange(_vm.Results.Where(r=>r.Item.HasLocation).Select(r=>new DorsaTia.Core.Models.GeoLocation(r.Item.Latitude,r.Item.Longitude)));
            // With no route and no located results, the map centers on the main window's map
            // center.
            if(points.Count==0) {CenterMap(_vm.Main.MapCenterLocation.Latitude,_vm.Main.MapCenterLocation.Longitude);return;}
            double minX=double.MaxValue,minY=double.MaxValue,maxX=double.MinValue,maxY=double.MinValue;
            foreach(var p in points)
            {
                var (x,y)=Mapsui.Projections.SphericalMercator.FromLonLat(p.Longitude,p.Latitude);
                minX=Math.Min(minX,x);maxX=Math.Max(maxX,x);
                minY=Math.Min(minY,y);maxY=Math.Max(maxY,y);
            }
            // A box under one Mercator unit in both axes, such as a single pin, falls back to
            // centering on the first point.
            if(maxX-minX<1 && maxY-minY<1) {CenterMap(points[0].Latitude,points[0].Longitude);return;}
            // Adds 8 % of the longer side on every edge; a 10,000 by 4,000 box gains 800 per side
            // and becomes 11,600 by 5,600.
            var margin=Math.Max(maxX-minX,maxY-minY)*0.08;
            RegionMap.Map.Navigator.ZoomToBox(new Mapsui.MRect(minX-margin,minY-margin,maxX+margin,maxY+margin));
            KarteAuffrischen();
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.FitToContent failed: "+ex.Message);
        }
    }
    private void OnFitClick(object? sender,Avalonia.Interactivity.RoutedEventArgs e)=>FitToContent();
    private void OnHomeClick(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            var einstellungen=(DataContext as DorsaTia.App.ViewModels.Pois.PoiPowerSearchViewModel)?.Einstellungen;
            // NaN is the default, so a missing setting shows up as NaN.
            double lat=einstellungen?.Get("HomeLatitude",double.NaN) ?? double.NaN;
            double lon=einstellungen?.Get("HomeLongitude",double.NaN) ?? double.NaN;
            // If either coordinate is missing, both are replaced by the fixed fallback pair.
            if(double.IsNaN(lat) || double.IsNaN(lon)) {lat=48.14;lon=11.58;}
            CenterMap(lat,lon);
        }
        catch(Exception ex){ DorsaTia.App.Services.DebugLog.Write("PoiPowerSearch.Home failed: "+ex.Message); }
    }
    private void OnNorthClick(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Rotation 0 puts north up again.
        try{RegionMap.Map.Navigator.RotateTo(0);KarteAuffrischen();}catch{}
    }
    private void OnEnterMapFullScreen(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
        =>SetzeKartenVollbild(true);
    private void OnLeaveMapFullScreen(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
        =>SetzeKartenVollbild(false);
    private void SetzeKartenVollbild(bool an)
    {
        var vm=DataContext as DorsaTia.App.ViewModels.Pois.PoiPowerSearchViewModel;
        if(vm==null) return;
        vm.IsMapFullScreen=an;
        var hostKarte=this.FindControl<Avalonia.Controls.Panel>("RegionMapHost");
        if(hostKarte==null) return;
        // Spanning eight grid rows with a raised ZIndex lets the map host cover the neighbouring
        // rows; leaving full screen resets both values.
        Avalonia.Controls.Grid.SetRowSpan(hostKarte,an?8:1);
        hostKarte.ZIndex=an?1:0;
    }
    private void OnZoomInClick(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
    {
        try{RegionMap.Map.Navigator.ZoomIn();KarteAuffrischen();}catch{}
    }
    private void OnZoomOutClick(object? sender,Avalonia.Interactivity.RoutedEventArgs e)
    {
        try{RegionMap.Map.Navigator.ZoomOut();KarteAuffrischen();}catch{}
    }
    private void AktualisiereKompaktModus()
    {
        var grid=ContentGrid;
        if(grid==null || grid.ColumnDefinitions.Count<1) return;
        // Uses the zoom of the DialogChrome inside the window when there is one, otherwise the
        // global UI scale.
        var skalierung=this.GetVisualDescendants().OfType<DorsaTia.App.Controls.DialogChrome>().FirstOrDefault()?.EffektiverZoom
            ?? DorsaTia.App.Services.UiScaleProvider.Instance.Scale;
        // Guards the division below against zero or negative scales.
        if(skalierung<=0) skalierung=1;
        // Example: a width of 900 at scale 1.25 gives 720, which is below 760, so the column
        // becomes 0; at scale 1 it stays 150.
        var sollBreite=Width/skalierung<KompaktAbBreite ? 0 : BeschriftungsSpalteBreite;
        // Assigns only on a real change, since this runs on every width or bounds change.
        if(Math.Abs(grid.ColumnDefinitions[0].Width.Value-sollBreite)>0.01)
            grid.ColumnDefinitions[0].Width=new Avalonia.Controls.GridLength(sollBreite);
    }
    private void OnKarteAngeklickt(object? sender,Mapsui.MapInfoEventArgs e)
    {
        if(_vm==null || e.WorldPosition==null) return;
        try
        {
            var treffer=NadelUnter(e.WorldPosition.X,e.WorldPosition.Y);
            // A tap that hits no pin closes any open result details.
            if(treffer==null) {_vm.SchliesseTrefferDetails();return;}
            ZeigePopupAnDerNadel(treffer);
            _vm.ZeigeTrefferDetails(treffer);
        }
        catch(Exception ex)
        {
            DorsaTia.App.Services.DebugLog.Write("PoiPowerSearchWindow.OnKarteAngeklickt failed: "+ex.Message);
        }
    }
    private DorsaTia.App.ViewModels.Pois.PowerSearchResultViewModel? NadelUnter(double weltX,double weltY)
    {
        // Der Tap kommt als Welt-Koordinate, verglichen wird aber in Pixeln;
        // innerhalb von 18px gilt die naechste Nadel als getroffen.
        var viewport=RegionMap.Map.Navigator.Viewport;
        // The tap and every pin go through the same viewport conversion, so the 18 px radius holds
        // at any zoom.
        var fingerAufKarte=viewport.WorldToScreen(weltX,weltY);
        DorsaTia.App.ViewModels.Pois.PowerSearchResultViewModel? ergebnis=null;
        double besterAbstand=double.MaxValue;
        foreach(var (x,y,treffer) in _nadeln)
        {
            var nadelAufKarte=viewport.WorldToScreen(x,y);
            var dx=nadelAufKarte.X-fingerAufKarte.X;
            var dy=nadelAufKarte.Y-fingerAufKarte.Y;
            var abstand=Math.Sqrt(dx*dx+dy*dy);
            // Pins farther than 18 px away are skipped and the nearest remaining one wins; with
            // pins at 5 px and 12 px the 5 px pin is chosen, and a tie keeps the earlier pin.
            if(abstand>18) continue;
            if(abstand<besterAbstand){besterAbstand=abstand;ergebnis=treffer;}
        }
        return ergebnis;
    }
    private void ZeigePopupAnDerNadel(DorsaTia.App.ViewModels.Pois.PowerSearchResultViewModel treffer)
    {
        var popup=this.FindControl<Avalonia.Controls.Primitives.Popup>("TrefferPopup");
        var host=this.FindControl<Avalonia.Controls.Panel>("RegionMapHost");
        if(popup==null || host==null) return;
        // Projects the item's own location the same way RefreshPoiLayer does, so the popup lines
        // up with the drawn pin.
        var (x,y)=Mapsui.Projections.SphericalMercator.FromLonLat(treffer.Item.Longitude,treffer.Item.Latitude);
        var screen=RegionMap.Map.Navigator.Viewport.WorldToScreen(x,y);
        // Popup ueber dem Host-Panel; Offset des Bildschirmpunkts.
        popup.PlacementTarget=host;
        popup.Placement=Avalonia.Controls.PlacementMode.LeftEdgeAlignedTop;
        popup.HorizontalOffset=screen.X;
        // Shifts the popup 18 px below the pin's screen point so it does not cover the pin.
        popup.VerticalOffset=screen.Y+18;
    }
}
