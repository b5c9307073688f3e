namespace DorsaTia.Core.Models
{
    public enum POIExportProcedureEnum
    {
        GPXToFileSystem,
        GPSBabelToGarminDevice,
        GPSBabelToTomTomDevice,
        POILoaderToHdOrGarminDevice,
        ASCToFileSystem,
        GPIToHdOrGarminDevice,
    }
}
