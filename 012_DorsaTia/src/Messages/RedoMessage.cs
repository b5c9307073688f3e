/*
 * Empty signal requesting a redo; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class RedoMessage
    {
        #region Public Constructors

        public RedoMessage()
        {
        }

        #endregion Public Constructors
    }
}
