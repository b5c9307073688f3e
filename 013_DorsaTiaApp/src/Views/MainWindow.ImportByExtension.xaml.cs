/*
 * Routes map material to an importer by the lowercased extension of the first path, and every path
 * is handled by the branch chosen for that first one. CSV, GPI, KAK and GeoJSON go to the POI
 * import. KML and KMZ load their tracks and then open the POI import only when a placemark is
 * present. GPX files are loaded into the view model and added to the recent-files menu, and ROV
 * files become routing overlays. .gz files, photos and contacts go to their own readers. Other
 * extensions do nothing, and any exception is logged and shown in an error message box.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    async Task LiesKartenmaterial(IReadOnlyList<string> pfade)
    {
        // pfade needs at least one entry. For example, "Tour.GPX" becomes ".gpx".
        string endung = Path.GetExtension(pfade[0]).ToLowerInvariant();
        try
        {
            switch (endung)
            {
                case ".csv":
                    await OpenPoiImportAsync(pfade, PoiImportFileType.CSV);
                    break;
                case ".gpi":
                    await OpenPoiImportAsync(pfade, PoiImportFileType.GPI);
                    break;
                case ".kml":
                    LiesKmlTracks(pfade);
                    if (Services.Import.KmlTrackReader.ContainsPlacemark(pfade)) await OpenPoiImportAsync(pfade, PoiImportFileType.KML);
                    break;
                // KMZ like KML: its tracks, then the POI import when a placemark is found.
                case ".kmz":
                    LiesKmlTracks(pfade);
                    if (Services.Import.KmlTrackReader.ContainsPlacemark(pfade)) await OpenPoiImportAsync(pfade, PoiImportFileType.KMZ);
                    break;
                case ".kak":
                    await OpenPoiImportAsync(pfade, PoiImportFileType.KAK);
                    break;
                case ".json":
                    await OpenPoiImportAsync(pfade, PoiImportFileType.GeoJSON);
                    break;
                case ".gpx":
                    foreach (string pfad in pfade)
                    {
                        // If _vm is null, the GPX files are skipped, but the recent-files menu is
                        // still refreshed.
                        _vm?.LoadGpxFromFile(pfad);
                        _vm?.AddRecentFile(pfad);
                    }
                    UpdateRecentFilesMenu();
                    break;
                case ".rov":
                    foreach (string pfad in pfade)
                        RoutingOverlays.Add(pfad, RoutingOverlayLayerManager.ReadRoute);
                    // The overlay layer is refreshed once, after all routes are added, not once
                    // per file.
                    RefreshRoutingOverlayLayer();
                    break;
                case ".gz":
                    await LiesBimmerRoutenAsync(pfade);
                    break;
                case ".jpg":
                case ".jpeg":
                case ".heic":
                    await LiesFotosAsync(pfade);
                    break;
                case ".msg":
                case ".vcf":
                    await LiesKontakteAsync(pfade);
                    break;
            }
        }
        catch (System.Exception ex)
        {
            // endung is computed before the try, so the log names the extension whose import
            // failed.
            DebugLog.Write($"Hinzufuegen ({endung}) fehlgeschlagen: {ex}");
            await Helpers.MessageBox.ShowAsync(this, ex.Message, "DorsaTia",
                Helpers.MessageBoxIcon.Error);
        }
    }
}
