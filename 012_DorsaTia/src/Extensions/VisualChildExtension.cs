/*
 * Searches the WPF visual tree below an element through VisualTreeHelper, depth first, checking
 * each child before its own descendants and before later siblings. Matches go by type, or by exact
 * type plus Name, and the single-result searches return null when nothing matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DorsaTia.Extensions
{
    public static class VisualChildExtension
    {
        /// <summary>
        /// A lazy iterator: the tree is walked only as the caller enumerates, and matching elements
        /// are still descended into, so nested matches are all yielded.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static childItem FindVisualChild<childItem>(DependencyObject obj)
    where childItem : DependencyObject
        {
            // Returns the first item the iterator yields, which stops the walk there.
            foreach (var child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }

            return null;
        }

        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // A child that is a T is returned at once; otherwise its whole subtree is searched
                // before the next sibling.
                var result = (child as T) ?? GetChildOfType<T>(child);
                {
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        public static DependencyObject FindChildByName(this DependencyObject reference, string childName, System.Type childType)
        {
            DependencyObject ret = null;
            if (reference != null)
            {
                int children = VisualTreeHelper.GetChildrenCount(reference);
                for (int i = 0; i < children; i++)
                {
                    var current = VisualTreeHelper.GetChild(reference, i);
                    // Runtime types are compared exactly, so subclasses of childType do not match.
                    // Only nodes of another type are descended into, so a node of the matching
                    // type with the wrong Name ends that branch.
                    if (current.GetType() != childType)
                    {
                        ret = FindChildByName(current, childName, childType);
                        if (ret != null)
                        {
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = current as FrameworkElement;
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            ret = current;
                            break;
                        }
                    }
                    else {
                        // With a null or empty childName, the first node of childType found is
                        // returned.
                        ret = current;
                        break;
                    }
                }
            }

            return ret;
        }


    }
}
