/*
 * Brings a WPF window to the front through Win32 calls. ActivateWindow compares the thread owning
 * the current foreground window with the thread owning the target window. When they differ it
 * joins their input queues around SetForegroundWindow, since Windows may refuse to hand the
 * foreground to a thread that does not share input with the foreground one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DorsaTia.Helpers
{
    public static class WindowUitilities
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        public static void ActivateWindow(Window window)
        {
            try
            {
                if (window?.IsVisible == true)
                {
                    var helper = new WindowInteropHelper(window);
                    var intPtr = helper.EnsureHandle();

                    // GetWindowThreadProcessId returns a thread id; passing IntPtr.Zero skips its
                    // process id output.
                    var foregroundThreadProcessId = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
                    var currentThreadProcessId = GetWindowThreadProcessId(intPtr, IntPtr.Zero);

                    if (foregroundThreadProcessId != currentThreadProcessId)
                    {
                        // Attach, set, then detach: the detach must follow so the two threads'
                        // input stays separate afterwards.
                        AttachThreadInput(foregroundThreadProcessId, currentThreadProcessId, true);
                        SetForegroundWindow(intPtr);
                        AttachThreadInput(foregroundThreadProcessId, currentThreadProcessId, false);
                    }
                    else
                    {
                        SetForegroundWindow(intPtr);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowUitilities.ActivateWindow failed: {ex}", "Error");
            }
        }
    }
}
