using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Pois;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views;

/// <summary>
/// Liste der ALLANEX-POIs (KAK) eines POI-Typs: Karte und Liste, Filter nach Kategorie,
/// KAK-Dateien importieren und die gezeigten POIs löschen.
/// </summary>
public partial class KakListEditorWindow : Window
{
    private readonly KakListEditorViewModel? _vm;
    private readonly MainWindowViewModel? _main;
    private readonly GeoLocation? _heimat;
    private MemoryLayer? _poiLayer;
    private bool _mapReady;

    public KakListEditorWindow()
    {
        InitializeComponent();
    }

    /// <param name="vm">Die Liste.</param>
    /// <param name="main">Hauptfenster-ViewModel für den Import; ohne es bleibt der Import aus.</param>
    /// <param name="heimat">Heimatort als Kartenmitte, wenn die Liste leer ist.</param>
    public KakListEditorWindow(KakListEditorViewModel vm, MainWindowViewModel? main, GeoLocation? heimat) : this()
    {
        _vm = vm;
        _main = main;
        _heimat = heimat;
        DataContext = vm;

        vm.PickKakFilesAsync = PickKakFilesAsync;
        vm.RunImportAsync = RunImportAsync;
        vm.ConfirmAsync = (frage, titel) => MessageBox.ConfirmAsync(this, frage, titel, MessageBoxIcon.Question);
        vm.ShowErrorAsync = text => MessageBox.ShowAsync(this, text, Loc.Instance["R2K_Text_Error"], MessageBoxIcon.Error);
        vm.FilteredPois.CollectionChanged += (_, _) => RedrawPois();

        MapControl.Loaded += (_, _) => SetupMap();
    }

    private async Task<IReadOnlyList<string>?> PickKakFilesAsync()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Instance["Poi_Title_OpenALLANEXPOIsInKAKFormat"],
            AllowMultiple = true,
            FileTypeFilter = new[] { new FilePickerFileType("ALLANEX POIs") { Patterns = new[] { "*.kak" } } }
        });
        return files?.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p)).Select(p => p!).ToList();
    }

    /// <summary>
    /// Öffnet den POI-Import für die KAK-Dateien mit dem Listentyp als Vorgabe; gibt den im
    /// Import gewählten Typ und die Kategorie zurück, wenn etwas importiert wurde.
    /// </summary>
    private async Task<KakImportErgebnis?> RunImportAsync(IReadOnlyList<string> files, string? poiTyp)
    {
        if (_main is null) return null;
        var importVm = new PoiImportViewModel(_main, files, PoiImportFileType.KAK, poiTyp);
        await new PoiImportWindow(importVm).ShowDialog(this);
        _main.RemovePreviewPoisFromMap();
        if (importVm.ImportedCount == 0 || importVm.SelectedTypeName is null) return null;
        return new KakImportErgebnis(importVm.SelectedTypeName, importVm.SelectedCategoryName ?? string.Empty);
    }

    private void SetupMap()
    {
        // Loaded can fire again after re-attaching; the layers are added once.
        if (_mapReady) return;
        try
        {
            var map = MapControl.Map!;
            map.Layers.Add(OsmProxyTileLayer.Create("OpenStreetMap"));
            _poiLayer = new MemoryLayer("kak") { Features = Array.Empty<IFeature>() };
            map.Layers.Add(_poiLayer);
            _mapReady = true;
            // Posted so the viewport has its final size before zooming.
            Dispatcher.UIThread.Post(() => { RedrawPois(); ZoomToPois(); }, DispatcherPriority.Background);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorWindow: Karte: {ex}");
        }
    }

    private IEnumerable<MPoint> PoiPunkte()
        => (_vm?.FilteredPois ?? Enumerable.Empty<KakPoiEintrag>())
            .Where(e => e.Poi.Latitude.HasValue && e.Poi.Longitude.HasValue)
            .Select(e =>
            {
                var (x, y) = SphericalMercator.FromLonLat(e.Poi.Longitude!.Value, e.Poi.Latitude!.Value);
                return new MPoint(x, y);
            });

    private void RedrawPois()
    {
        if (_poiLayer is null) return;
        _poiLayer.Features = PoiPunkte()
            .Select(p => (IFeature)new PointFeature(p)
            {
                Styles = { new ImageStyle { Image = PushpinRenderer.GetViaPoint(245, 125, 0), SymbolScale = 1, Offset = new Offset(0, 14) } },
            })
            .ToList();
        _poiLayer.DataHasChanged();
    }

    /// <summary>Zoomt auf die gezeigten POIs, ohne POIs auf den Heimatort.</summary>
    private void ZoomToPois()
    {
        var map = MapControl.Map;
        if (map is null) return;
        var punkte = PoiPunkte().ToList();
        if (punkte.Count > 0)
        {
            var box = new MRect(punkte.Min(p => p.X), punkte.Min(p => p.Y), punkte.Max(p => p.X), punkte.Max(p => p.Y));
            // 10 % of the longer side around the box, at least 1 km, so a single POI is not zoomed
            // in to the tile limit.
            box = box.Grow(Math.Max(1000, Math.Max(box.Width, box.Height) * 0.1));
            map.Navigator.ZoomToBox(box);
        }
        else if (_heimat is not null)
        {
            var (x, y) = SphericalMercator.FromLonLat(_heimat.Longitude, _heimat.Latitude);
            map.Navigator.CenterOn(new MPoint(x, y));
        }
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
