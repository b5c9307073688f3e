/*
 * Scrolls a ScrollViewer by several lines by repeating its single-line scroll; a count of zero or
 * less does nothing.
 */
using System.Windows.Controls;

namespace DorsaTia.Extensions;

public static class ScrollViewerExtensions
{
    public static void LinesUp(this ScrollViewer scrollViewer, int lines)
    {
        for (var i = 0; i < lines; i++)
            scrollViewer.LineUp();
    }

    public static void LinesDown(this ScrollViewer scrollViewer, int lines)
    {
        for (var i = 0; i < lines; i++)
            scrollViewer.LineDown();
    }
}
