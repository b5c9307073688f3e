/*
 * Empty signal that a track was double-clicked; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class TrackDoubleClickedMessage
    {
        #region Public Constructors

        public TrackDoubleClickedMessage()
        {
        }

        #endregion Public Constructors
    }
}
