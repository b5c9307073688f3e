/*
 * Walks up the WPF visual tree to the nearest ancestor of the requested type, or returns null at
 * the root.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorsaTia.VideoPlayer.Helpers
{
    public static class UIHelper
    {
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;

            // Ancestors of other types cast to null, and the search then recurses one level up.
            T parent = parentObject as T;

            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }
    }
}
