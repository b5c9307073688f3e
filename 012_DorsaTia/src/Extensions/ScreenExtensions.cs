/*
 * Reads a Windows Forms screen's DPI through Win32. A point just inside the screen's top-left
 * corner selects the monitor, or the nearest monitor if none contains it, and that monitor's DPI
 * of the requested type fills dpiX and dpiY.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DorsaTia.Extensions;

public static class ScreenExtensions
{
    public static void GetDpi(this Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
    {
        var point = new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
        var hmonitor = MonitorFromPoint(point, 2);//MONITOR_DEFAULTTONEAREST = 2
        GetDpiForMonitor(hmonitor, dpiType, out dpiX, out dpiY);
    }

    [DllImport("User32.dll")]
    private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

    [DllImport("Shcore.dll")]
    private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);
}
