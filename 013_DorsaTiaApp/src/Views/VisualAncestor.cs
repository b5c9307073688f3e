using Avalonia;
using Avalonia.VisualTree;

namespace DorsaTia.App.Views;

/// <summary>
/// Sucht einen Vorfahren im visuellen Baum.
/// </summary>
internal static class VisualAncestor
{
    /// <summary>
    /// The receiver may be null. The search then yields null instead of throwing.
    /// </summary>
    extension(Visual? visual)
    {
        /// <summary>Nächster Vorfahr (Elternknoten im visuellen Baum) vom Typ T; sonst <c>null</c>.</summary>
        public T? FindAncestorOfType<T>() where T : Visual
        {
            // The search starts at the parent, so the visual itself never matches, even when it is
            // of type T.
            for (Visual? element = visual?.GetVisualParent(); element is not null; element = element.GetVisualParent())
                if (element is T ancestor)
                    return ancestor;
            return null;
        }
    }
}
