/*
 * Lists every visual descendant of an element depth-first, each child before its own descendants.
 * The root itself is not included, and only the visual tree is used, never the logical one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DorsaTia.Extensions;

public static class VisualTreeEnumeration
{
    public static IEnumerable<DependencyObject> Descendents(this DependencyObject root)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; ++i)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            yield return child;
            foreach (DependencyObject sub in child.Descendents())
                yield return sub;
        }
    }
}
