/*
 * GPX is 0, and so the default; ITN is 1.
 */
namespace DorsaTia.Core.Models
{
    public enum RouteExportFileFormatEnum
    {
        GPX,
        ITN
    }
}
