using System.Windows;
using System.Windows.Media;

namespace DorsaTia.Controls.Helpers
{
    public static class UIHelper
    {
        /// <summary>
        /// Walks up the visual tree from child, skipping child itself, and returns the nearest
        /// ancestor of type T, or null at the root.
        /// </summary>
        public static T? FindVisualParent<T>(DependencyObject child)
            where T : DependencyObject // Constrain T to be a DependencyObject
        {
            // Get the parent of the child using the static VisualTreeHelper method
            DependencyObject? parentObject = VisualTreeHelper.GetParent(child);

            // If we've reached the top of the visual tree, return null
            if (parentObject == null)
            {
                return default(T);
            }

            // If the parent is of the desired type, return it
            if (parentObject is T p_Match)
            {
                return p_Match;
            }
            // Else, continue the recursive search with the parent's parent
            else
            {
                // Recursion depth equals the distance to the match, so very deep trees add one
                // stack frame per level.
                return UIHelper.FindVisualParent<T>(parentObject);
            }
        }
    }
}
