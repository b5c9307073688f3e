namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// POI export procedure offered by <see cref="PoiExportViewModel"/>; stored as an int in the
/// setting "POIExportProcedure" (0 = GPX).
/// </summary>
public enum PoiExportProcedure
{
    GPXToFileSystem,
    ASCToFileSystem,
    GPIToHdOrGarminDevice
}
