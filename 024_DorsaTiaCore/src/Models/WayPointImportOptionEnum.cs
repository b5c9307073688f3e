/*
 * Ignore is the zero default; values run up to AskUser (4).
 */
namespace DorsaTia.Core.Models
{
    public enum WayPointImportOptionEnum
    {
        Ignore = 0,
        TreatAsPOIs = 1,
        TreatAsTracks = 2,
        TreatAsRoutes = 3,
        AskUser = 4
    }
}
