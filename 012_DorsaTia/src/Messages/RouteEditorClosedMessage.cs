/*
 * Empty signal that the route editor was closed; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class RouteEditorClosedMessage
    {
        #region Public Constructors

        public RouteEditorClosedMessage()
        {
        }

        #endregion Public Constructors
    }
}
