using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Shared layout switch for the offline sections: the "labels off" mode
    /// hides both the leading and the trailing column so the middle content
    /// sits flush with the edges.
    /// </summary>
    internal static class OfflineSectionLayout
    {
        /// <summary>
        /// Must match the widths in the section XAML so switching labels back on restores the
        /// original layout.
        /// </summary>
        internal const double LabelColumnWidth = 250;
        internal const double TrailingColumnWidth = 50;

        internal static void ApplyShowLabels(Grid grid, bool showLabels)
        {
            // Relies on the three-column label, content, trailing layout; any other grid is left
            // untouched.
            if (grid == null || grid.ColumnDefinitions.Count < 3)
                return;

            grid.ColumnDefinitions[0].Width = showLabels ? new GridLength(LabelColumnWidth) : new GridLength(0);
            grid.ColumnDefinitions[2].Width = showLabels ? new GridLength(TrailingColumnWidth) : new GridLength(0);
        }
    }
}
