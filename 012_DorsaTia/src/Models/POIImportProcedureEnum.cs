namespace DorsaTia.Models
{
    /// <summary>
    /// How POI files are read on import (stored in the settings as int).
    /// </summary>
    public enum POIImportProcedureEnum
    {
        BuiltInGpiReader,
        GPSBabel
    }
}
