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
        // Von 012 benutzt (wie GPSBabelToGarminDevice: braucht ein verbundenes Geraet und GPSBabel); hinten angefuegt.
        GPXUploadedToDevice,
    }
}
