namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// File formats the POI import (<see cref="PoiImportViewModel"/>) reads.
/// </summary>
public enum PoiImportFileType
{
    GPX,
    CSV,
    GeoJSON,
    KML,
    KMZ,
    KAK,
    GPI
}
