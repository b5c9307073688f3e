/*
 * Empty signal that a route was exported to a device; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class RouteExportedToDeviceMessage
    {
        #region Public Constructors

        public RouteExportedToDeviceMessage()
        {
        }

        #endregion Public Constructors
    }
}
