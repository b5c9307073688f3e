/*
 * Empty signal requesting that the track be reloaded; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class ReloadTrackMessage
    {
        #region Public Constructors

        public ReloadTrackMessage()
        {
        }

        #endregion Public Constructors
    }
}
