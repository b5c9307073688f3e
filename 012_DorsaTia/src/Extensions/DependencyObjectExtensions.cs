/*
 * Searches a WPF element tree for a related element of a given type. FindParentOfType climbs
 * visual parents, and FindChild goes depth-first through GetChildObjects; both stop at the first
 * match and return null when none is found. GetChildObjects reads logical children for framework
 * and content elements and visual children for anything else.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DorsaTia.Extensions;

public static class DependencyObjectExtensions
{
    /// <summary>
    /// Starts at the parent, so the child itself is never returned even if it is a T. Recursion
    /// ends at the visual root, where GetParent returns null.
    /// </summary>
    public static T FindParentOfType<T>(this DependencyObject child) where T : DependencyObject
    {
        //Go up the tree
        var parentObject = VisualTreeHelper.GetParent(child);

        //Check if we have found the parent
        if (parentObject is T parent)
        {
            return parent;
        }
        return parentObject == null ? null : FindParentOfType<T>(parentObject);
    }

    public static T FindChild<T>(this DependencyObject source) where T : DependencyObject
    {
        if (source != null)
            foreach (var child in source.GetChildObjects())
            {
                //child isn't null
                if (child is T sourceType)
                    return sourceType;

                var foundChild = FindChild<T>(child);
                if (foundChild != null)
                    return foundChild;
            }
        return null;
    }

    public static IEnumerable<DependencyObject> GetChildObjects(this DependencyObject parent)
    {
        if (parent == null) yield break;

        if (parent is ContentElement or FrameworkElement)
        {
            // Logical children can include content that is not a DependencyObject, such as
            // strings, hence the type filter.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
                if (child is DependencyObject)
                    yield return (DependencyObject)child;
        }
        else
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }
        }
    }
}
