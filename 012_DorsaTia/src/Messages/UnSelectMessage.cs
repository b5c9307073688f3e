/*
 * Empty signal requesting that the current selection be cleared; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class UnSelectMessage
    {
        #region Public Constructors

        public UnSelectMessage()
        {
        }

        #endregion Public Constructors
    }
}
