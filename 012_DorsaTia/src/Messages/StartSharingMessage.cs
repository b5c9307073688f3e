/*
 * Empty signal requesting that sharing start; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class StartSharingMessage
    {
        #region Public Constructors

        public StartSharingMessage()
        {
        }

        #endregion Public Constructors
    }
}
