/*
 * Searches WPF element trees. Upward, it walks visual parents to find an ancestor of a given type
 * or an enclosing Popup. Downward, it searches logical or visual children for matches by type. The
 * searches return the first hit or null, except FindLogicalChildren, which lazily yields every
 * match in depth-first order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DorsaTia.Helpers
{
    public static class VisualTreeHelperEx
    {
        public static Visual FindAncestor(Visual child, Type typeAncestor)
        {
            // The search starts at the parent, so child itself is never returned; instances of
            // types derived from typeAncestor also match.
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            // Check if this is the end of the tree
            while (parent != null && !typeAncestor.IsInstanceOfType(parent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            // Null when the root is reached without a match, or when the match is not a Visual.
            return parent as Visual;
        }

        public static IEnumerable<T> FindLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                foreach (var c in LogicalTreeHelper.GetChildren(depObj))
                {
                    // Logical children can be plain content such as strings; those are skipped
                    // together with anything beneath them.
                    if (c is DependencyObject)
                    {
                        DependencyObject child = (DependencyObject)c;
                        if (child is T)
                        {
                            yield return (T)child;
                        }

                        // A match is yielded before its own descendants, and the search also
                        // continues inside matches, so nested matches are all returned.
                        foreach (T childOfChild in FindLogicalChildren<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        public static Popup TryFindParentPopup(DependencyObject dependencyObject)
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);
                parent != null;
                parent = VisualTreeHelper.GetParent(parent))
            {
                // Popup content sits in its own visual tree, whose root's logical parent is the
                // Popup, so each visual ancestor's logical parent is tested.
                DependencyObject parentOfParent = LogicalTreeHelper.GetParent(parent);
                Popup popup = parentOfParent as Popup;
                if (popup != null)
                {
                    return popup;
                }
            }
            return null;
        }

        public static DependencyObject FindControlInVisualTree(DependencyObject obj, string controlName)
        {
            // Compares the full type name from GetType().ToString(), such as
            // System.Windows.Controls.TextBox, not the element's Name; each node is tested before
            // its children.
            if (obj.GetType().ToString().Equals(controlName))
            {
                return obj;
            }

            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var subObj = FindControlInVisualTree(VisualTreeHelper.GetChild(obj, i), controlName);
                if (subObj != null)
                {
                    return subObj;
                }
            }

            return null;
        }
    }
}
