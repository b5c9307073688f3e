/*
 * Holds one GUID string, taken from the constructor's export-settings parameter.
 */
using System.ComponentModel.Design.Serialization;

namespace DorsaTia.Messages
{
    public class ExportRouteRequestMessage
    {
        public string GUID { get; set; }
        public ExportRouteRequestMessage(string exportRouteSettingsGUID)
        {
            GUID = exportRouteSettingsGUID;
        }
    }
}
