/*
 * Notice that a tree view item changed, carrying the view model of that item.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class TreeViewItemChangedMessage
    {
        #region Public Constructors

        public TreeViewItemChangedMessage(TreeViewItemViewModel item)
        {
            Item = item;
        }

        #endregion Public Constructors

        #region Public Properties

        public TreeViewItemViewModel Item { get; }

        #endregion Public Properties
    }
}
