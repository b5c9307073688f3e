/*
 * Notice that a list view, identified by name, gained or lost focus; HasFocus tells which.
 */
namespace DorsaTia.Messages
{
    public class ListViewFocusChangedMessage
    {

        #region Public Constructors

        public ListViewFocusChangedMessage(string listViewName, bool hasFocus)
        {
            ListViewName = listViewName;
            HasFocus = hasFocus;
        }

        #endregion Public Constructors

        #region Public Properties

        public string ListViewName { get; }
        public bool HasFocus { get; }

        #endregion Public Properties
    }
}
