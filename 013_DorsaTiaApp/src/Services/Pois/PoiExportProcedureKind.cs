namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Procedure of the POI export.
/// </summary>
public enum PoiExportProcedureKind
{
    /// <summary>GPX POI export</summary>
    Gpx,

    /// <summary>CSV POI export</summary>
    Csv,

    /// <summary>GPI POI export</summary>
    Gpi,

    /// <summary>ASC POI export</summary>
    Asc
}
