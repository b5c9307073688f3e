/*
 * Empty signal requesting an undo; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class UndoMessage
    {
        #region Public Constructors

        public UndoMessage()
        {
        }

        #endregion Public Constructors
    }
}
