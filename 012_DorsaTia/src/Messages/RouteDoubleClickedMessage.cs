/*
 * Empty signal that a route was double-clicked; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class RouteDoubleClickedMessage
    {
        #region Public Constructors

        public RouteDoubleClickedMessage()
        {
        }

        #endregion Public Constructors
    }
}
