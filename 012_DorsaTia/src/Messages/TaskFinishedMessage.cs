/*
 * Empty signal that a task finished; it does not say which task.
 */
namespace DorsaTia.Messages
{
    public class TaskFinishedMessage
    {
        #region Public Constructors

        public TaskFinishedMessage()
        {
        }

        #endregion Public Constructors
    }
}
