/*
 * Shows Win32 common dialogs and Windows API Code Pack file dialogs while MainViewModel.Current is
 * flagged as having a dialog open. Each ShowDialog overload sets IsCommonDialogActive before
 * showing and clears it in a finally block, so the flag drops even if the dialog throws. Dialogs
 * are owned by one hidden, fully transparent window that is built on first use and then reused,
 * sized from the screen that holds the main window.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Windows.Interop;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class CommonDialogHelper
    {
        private static Window owningWindow;
        /// <summary>
        /// Built on first read and cached, so the first read has to come after
        /// Application.Current.MainWindow exists.
        /// </summary>
        public static Window OwningWindow
        {
            get
            {
                if (owningWindow == null)
                {
                    var windowInteropHelper = new WindowInteropHelper(Application.Current.MainWindow);
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
                    owningWindow = new Window();
                    owningWindow.Owner = Application.Current.MainWindow;
                    // Half the screen's width and height, offset by a quarter: a 1920x1080 screen
                    // gives Left 480, Top 270 and a 960x540 window.
                    owningWindow.Left = screen.Bounds.Width / 4;
                    owningWindow.Top = screen.Bounds.Height / 4;
                    owningWindow.Width = screen.Bounds.Width / 2;
                    owningWindow.Height = screen.Bounds.Height / 2;
                    owningWindow.WindowStyle = WindowStyle.None;
                    owningWindow.ResizeMode = ResizeMode.NoResize;
                    owningWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Zero opacity keeps the window invisible, even during the brief Show below.
                    owningWindow.Opacity = 0.0;
                    // Showing once gives the window its native handle, which a dialog owner needs;
                    // hiding it at once keeps it off the screen and the taskbar.
                    owningWindow.Show();
                    owningWindow.Hide();
                }
                return owningWindow;
            }
        }


        public static bool? ShowDialog(CommonDialog dialog)
        {
            bool? result = null;
            try
            {
                // Set before ShowDialog and cleared in finally, so the flag is true exactly while
                // the modal dialog is up.
                MainViewModel.Current.IsCommonDialogActive = true;
                result = dialog.ShowDialog(OwningWindow);
            }
            finally
            {
                MainViewModel.Current.IsCommonDialogActive = false;
            }
            return result;
        }

        public static CommonFileDialogResult ShowDialog(CommonOpenFileDialog dialog)
        {
            // Passing null makes the shared hidden window the owner.
            return ShowDialog(dialog, null);
        }

        public static CommonFileDialogResult ShowDialog(CommonOpenFileDialog dialog, Window owner)
        {
            CommonFileDialogResult result = CommonFileDialogResult.None;
            try
            {
                MainViewModel.Current.IsCommonDialogActive = true;
                // An explicit owner takes precedence; without one the hidden window is used.
                result = dialog.ShowDialog(owner != null ? owner : OwningWindow);
            }
            finally
            {
                MainViewModel.Current.IsCommonDialogActive = false;
            }
            return result;
        }

        public static CommonFileDialogResult ShowDialog(CommonSaveFileDialog dialog)
        {
            CommonFileDialogResult result = CommonFileDialogResult.None;
            try
            {
                MainViewModel.Current.IsCommonDialogActive = true;
                result = dialog.ShowDialog(OwningWindow);
            }
            finally
            {
                MainViewModel.Current.IsCommonDialogActive = false;
            }
            return result;
        }
    }
}
