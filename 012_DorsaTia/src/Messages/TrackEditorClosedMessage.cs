/*
 * Empty signal that the track editor was closed; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class TrackEditorClosedMessage
    {
        #region Public Constructors

        public TrackEditorClosedMessage()
        {
        }

        #endregion Public Constructors
    }
}
