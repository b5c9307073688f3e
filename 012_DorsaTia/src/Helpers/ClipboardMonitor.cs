/*
 * Keeps one lazily created monitor. Start creates a hidden window, registers it for clipboard
 * notifications and marks the monitor started. Each notification reads the clipboard once and
 * sends a single ClipboardChangedMessage through the MVVM Light default messenger. Stop
 * unregisters and disposes the window. The window belongs to the thread that calls Start, so
 * notifications are handled on that thread's dispatcher, which must keep pumping messages.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DorsaTia.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Listens to clipboard changes (WM_CLIPBOARDUPDATE on a message-only window) and sends a
    /// ClipboardChangedMessage with the copied text, file list or image.
    /// </summary>
    public class ClipboardMonitor
    {
        /// <summary>
        /// Sent to every window registered with AddClipboardFormatListener after the clipboard
        /// contents change.
        /// </summary>
        private const int WmClipboardupdate = 0x031D;
        /// <summary>
        /// HWND_MESSAGE as parent makes a message-only window: it is never shown and gets no
        /// broadcasts, but it can still receive clipboard notifications.
        /// </summary>
        private static readonly IntPtr HwndMessage = new IntPtr(-3);

        private static ClipboardMonitor instance;
        private HwndSource hwndSource;

        public static ClipboardMonitor Instance
        {
            get { return instance ?? (instance = new ClipboardMonitor()); }
        }

        public bool IsStarted { get; private set; }

        public static void Start()
        {
            Instance.StartCore();
        }

        public static void Stop()
        {
            Instance.StopCore();
        }

        private void StartCore()
        {
            if (IsStarted)
            {
                return;
            }
            var parameters = new HwndSourceParameters("DorsaTiaClipboardMonitor") { ParentWindow = HwndMessage, WindowStyle = 0 };
            hwndSource = new HwndSource(parameters);
            hwndSource.AddHook(WndProc);
            // On failure the window is disposed before throwing, so IsStarted stays false and a
            // later Start can retry from scratch.
            if (!AddClipboardFormatListener(hwndSource.Handle))
            {
                hwndSource.Dispose();
                hwndSource = null;
                // GetLastWin32Error returns the registration error only because the import
                // declares SetLastError = true.
                throw new InvalidOperationException("AddClipboardFormatListener failed: " + Marshal.GetLastWin32Error());
            }
            IsStarted = true;
        }

        private void StopCore()
        {
            if (hwndSource != null)
            {
                // Unregistered before Dispose, while the handle is still valid.
                RemoveClipboardFormatListener(hwndSource.Handle);
                hwndSource.RemoveHook(WndProc);
                hwndSource.Dispose();
                hwndSource = null;
            }
            IsStarted = false;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmClipboardupdate)
            {
                try
                {
                    // Text is checked first, then files, then images, so content offered in
                    // several formats produces only the text message.
                    if (Clipboard.ContainsText())
                    {
                        Messenger.Default.Send(new ClipboardChangedMessage(ClipboardFormat.Text, Clipboard.GetText()));
                    }
                    else if (Clipboard.ContainsFileDropList())
                    {
                        Messenger.Default.Send(new ClipboardChangedMessage(ClipboardFormat.FileDrop, Clipboard.GetFileDropList()));
                    }
                    else if (Clipboard.ContainsImage())
                    {
                        Messenger.Default.Send(new ClipboardChangedMessage(ClipboardFormat.Image, Clipboard.GetImage()));
                    }
                }
                catch (Exception ex)
                {
                    // Clipboard reads can throw while another process holds the clipboard open;
                    // the update is then dropped rather than letting the exception escape into the
                    // dispatcher.
                    System.Diagnostics.Trace.WriteLine($"ClipboardMonitor.WndProc failed: {ex}", "Error");
                }
            }
            // Zero with handled left false lets the message go on to default processing.
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
    }
}
