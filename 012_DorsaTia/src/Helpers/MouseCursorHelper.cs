/*
 * Shows or hides the mouse cursor through the Win32 ShowCursor display counter.
 */
using System.Runtime.InteropServices;

namespace DorsaTia.Helpers;

public class MouseCursorHelper
{
    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool bShow);

    public static void ShowMouseCursor(bool bShow)
    {
        ShowCursor(bShow);
    }
}
