/*
 * Records and restores where WPF windows sit, keeping one saved placement per combination of
 * monitor layout, window type name and persistence name. A lazily created single instance builds a
 * display signature from the connected screens when it is constructed. Open reads saved placements
 * from a JSON file into the in-memory list and Close writes the whole list back, each doing so
 * once per open/close cycle. RestoreWindowPosition applies a matching placement or registers a new
 * one through SetWindowPosition, while UpdateWindowPosition refreshes an existing one. Errors in
 * the placement and file methods are written to the trace rather than thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class WindowPositionManager
    {
        /// <summary>
        /// Backing list, created on first read of WindowPositions so callers never see null.
        /// </summary>
        private List<WindowPosition> windowPositions = null;
        private static WindowPositionManager current = null;

        /// <summary>
        /// Filled only by Open, so it stays null until Open has run; the constructor does not use
        /// it.
        /// </summary>
        public List<WpfScreen> Screens { get; private set; } = null;
        /// <summary>
        /// Signature of the monitor layout, built once in the constructor. Entries match only when
        /// their Displays equals this string exactly, so any change in screen names, order, primary
        /// screen or DPI makes earlier entries stop matching. They still stay in the list and are
        /// written back to the file.
        /// </summary>
        public string Displays { get; private set; } = null;
        /// <summary>
        /// Guards Open and Close so that the file is read or written only once per cycle.
        /// </summary>
        public bool IsOpen { get; private set; } = false;

        public List<WindowPosition> WindowPositions
        {
            get
            {
                if (windowPositions == null)
                {
                    windowPositions = new List<WindowPosition>();
                }
                return windowPositions;
            }
        }

        /// <summary>
        /// Created on first access without locking. Because the constructor reads the screens, the
        /// signature reflects the screens present at that moment.
        /// </summary>
        public static WindowPositionManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new WindowPositionManager();
                }
                return current;
            }
        }

        private WindowPositionManager()
        {
            // Get the current display list
            List<WpfScreen> screens = WpfScreen.AllScreens().ToList();
            // Example: a primary screen D1 and a secondary D2, both at 96 DPI, give
            // "Primary:D1-DpiX:96-DpiY:96;Secondary:D2-DpiX:96-DpiY:96". With no screens, Displays
            // stays null.
            foreach (WpfScreen screen in screens)
            {
                if (screen.IsPrimary)
                {
                    Displays += $"Primary:{screen.DeviceName}-DpiX:{screen.DpiX}-DpiY:{screen.DpiY}";
                }
                else
                {
                    Displays += $"Secondary:{screen.DeviceName}-DpiX:{screen.DpiX}-DpiY:{screen.DpiY}";
                }
                // The separator is added only between entries, so the string carries no trailing
                // ";".
                if (!screens.IsLast(screen)) Displays += ";";
            }
        }

        /// <summary>
        /// Set the window position on first open
        /// </summary>
        /// <param name="window">The main window ot get the position of</param>
        public void SetWindowPosition(Window window, bool? isFullScreen = null)
        {
            try
            {
                // UpdateWindowPosition does not check this setting, so it can still refresh
                // entries that already exist.
                if (!Properties.Settings.Default.IsWindowPositionManagerEnabled) return;

                // The DataContext is preferred when it implements IWindowPersistance, and the
                // window itself is used otherwise. If neither implements it, persistance is null
                // and nothing is recorded.
                IWindowPersistance persistance = window.DataContext is IWindowPersistance ? window.DataContext as IWindowPersistance : window as IWindowPersistance;
                // A placement is recorded only when all four window values pass IsValid.
                if (persistance != null && window != null && window.Top.IsValid() && window.Left.IsValid() && window.ActualWidth.IsValid() && window.ActualHeight.IsValid())
                {
                    string typeName = window.GetType().FullName;
                    string persistanceName = persistance.PersistanceName;
                    // A new entry is added only for a non-empty persistence name that has no entry
                    // yet under this display, type and name key. This means a second window with
                    // the same key reuses the first entry.
                    if (!string.IsNullOrEmpty(persistanceName) && !WindowPositions.Any(w => w.Displays == Displays && w.PersistanceName == persistanceName && w.TypeName == typeName))
                    {
                        WindowPositions.Add(new WindowPosition(window, Displays, typeName, persistanceName, isFullScreen));
                    }

                    // This is null only when the persistence name is empty and no stored entry
                    // carries an empty name.
                    WindowPosition windowPosition = WindowPositions.FirstOrDefault(w => w.Displays == Displays && w.PersistanceName == persistanceName && w.TypeName == typeName);
                    if (windowPosition != null)
                    {
                        windowPosition.Window = window;
                        // If the caller gave no full-screen flag, the value stored in the entry is
                        // used.
                        if (!isFullScreen.HasValue) isFullScreen = windowPosition.IsFullScreen;
                        if (isFullScreen.GetValueOrDefault())
                        {
                            // UpdateWindowPosition finds the entry that now exists and calls
                            // Update on it, so it does not call back into this method and the
                            // mutual calls end here.
                            UpdateWindowPosition(window, isFullScreen);
                        }

                        // If the saved device is no longer connected, the window keeps its
                        // position and SetFullScreen is skipped.
                        WpfScreen wpfScreen = WpfScreen.GetScreenByDeviceName(windowPosition.DeviceName);
                        if (wpfScreen != null)
                        {
                            window.Top = wpfScreen.Top;
                            window.Left = wpfScreen.Left;
                            windowPosition.SetFullScreen(isFullScreen, wpfScreen);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionManager.SetWindowPosition failed: {ex}", "Error");
            }
        }

        public void UpdateWindowPosition(Window window, bool? isFullScreen)
        {
            try
            {
                // Hidden windows are ignored, so a placement is never taken from a window that is
                // not shown.
                if (window != null && window.IsVisible)
                {
                    IWindowPersistance persistance = window.DataContext is IWindowPersistance ? window.DataContext as IWindowPersistance : window as IWindowPersistance;
                    string typeName = window.GetType().FullName;
                    string persistanceName = persistance.PersistanceName;
                    // The match uses the same three-part key as SetWindowPosition. Any followed by
                    // First scans the list twice but picks the earliest matching entry.
                    if (Current.WindowPositions.Any(p => p.Displays == Displays && p.TypeName == typeName && p.PersistanceName == persistanceName))
                    {
                        Current.WindowPositions.First(p => p.Displays == Displays && p.TypeName == typeName && p.PersistanceName == persistanceName).Update(window, Displays, typeName, persistanceName, isFullScreen);
                    }
                    else
                    {
                        // With no entry yet, SetWindowPosition creates one from the window's
                        // current placement if the persistence name is non-empty.
                        SetWindowPosition(window, isFullScreen);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionManager.UpdateWindowPosition failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Restore the main window position
        /// </summary>
        /// <param name="window">The main window to restore the position to</param>
        public void RestoreWindowPosition(Window window)
        {
            try
            {
                if (!Properties.Settings.Default.IsWindowPositionManagerEnabled) return;

                if (window != null)
                {
                    IWindowPersistance persistance = window.DataContext is IWindowPersistance ? window.DataContext as IWindowPersistance : window as IWindowPersistance;
                    string typeName = window.GetType().FullName;
                    string persistanceName = persistance.PersistanceName;
                    if (Current.WindowPositions.Any(p => p.Displays == Displays && p.TypeName == typeName && p.PersistanceName == persistanceName))
                    {
                        WindowPosition windowPosition = Current.WindowPositions.First(p => p.Displays == Displays && p.TypeName == typeName && p.PersistanceName == persistanceName);
                        // The stored WindowState is applied first. For a non-full-screen entry
                        // whose screen is found, the dispatched steps below later set it back to
                        // Normal.
                        window.WindowStartupLocation = WindowStartupLocation.Manual;
                        window.WindowState = windowPosition.WindowState;
                        if (!windowPosition.IsFullScreen)
                        {
                            WpfScreen screen = WpfScreen.GetScreenByDeviceName(windowPosition.DeviceName);
                            if (screen != null)
                            {
                                // The three Invoke calls run one after another on the main
                                // window's dispatcher. They apply the stored bounds, then maximize
                                // the window on the saved screen 10 pixels inside its device
                                // bounds, then return it to Normal with the stored bounds. The
                                // window therefore ends in Normal state at the stored bounds.
                                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                                {
                                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                                    window.WindowState = WindowState.Normal;
                                    // For a snapped entry the bounds are shrunk by one pixel on
                                    // every side. For example, a stored 100, 200, 800 x 600
                                    // becomes Top 101, Left 201, Width 798, Height 598.
                                    if (windowPosition.IsSnapped)
                                    {
                                        window.Top = windowPosition.WindowTop + 1;
                                        window.Left = windowPosition.WindowLeft + 1;
                                        window.Width = windowPosition.WindowWidth - 2;
                                        window.Height = windowPosition.WindowHeight - 2;
                                    }
                                    else
                                    {
                                        window.Top = windowPosition.WindowTop;
                                        window.Left = windowPosition.WindowLeft;
                                        window.Width = windowPosition.WindowWidth;
                                        window.Height = windowPosition.WindowHeight;
                                    }
                                }));
                                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                                {
                                    window.Top = screen.DeviceBounds.Top + 10;
                                    window.Left = screen.DeviceBounds.Left + 10;
                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    window.WindowState = WindowState.Maximized;
                                }));
                                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                                {
                                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                                    window.WindowState = WindowState.Normal;
                                    if (windowPosition.IsSnapped)
                                    {
                                        window.Top = windowPosition.WindowTop + 1;
                                        window.Left = windowPosition.WindowLeft + 1;
                                        window.Width = windowPosition.WindowWidth - 2;
                                        window.Height = windowPosition.WindowHeight - 2;
                                    }
                                    else
                                    {
                                        window.Top = windowPosition.WindowTop;
                                        window.Left = windowPosition.WindowLeft;
                                        window.Width = windowPosition.WindowWidth;
                                        window.Height = windowPosition.WindowHeight;
                                    }
                                }));
                            }
                            else
                            {
                                // When the saved screen is missing, the stored bounds are applied
                                // directly on the current thread, without the snapped inset.
                                window.Top = windowPosition.WindowTop;
                                window.Left = windowPosition.WindowLeft;
                                window.Width = windowPosition.WindowWidth;
                                window.Height = windowPosition.WindowHeight;
                            }
                        }
                        else if (windowPosition.IsFullScreen)
                        {
                            WpfScreen screen = WpfScreen.GetScreenByDeviceName(windowPosition.DeviceName);
                            if (screen != null)
                            {
                                // The window is first placed 10 pixels inside the screen's device
                                // bounds and then moved with MoveWindow. For a screen at 0, 0
                                // sized 1920 x 1080, the call is MoveWindow(1, 1, 1919, 1079).
                                window.Top = screen.DeviceBounds.Top + 10;
                                window.Left = screen.DeviceBounds.Left + 10;
                                window.MoveWindow(screen.Left + 1, screen.Top + 1, screen.Width - 1, screen.Height - 1);
                            }
                        }
                    }
                    else
                    {
                        // No saved entry for this window yet: its current placement is registered
                        // instead of restoring anything.
                        Current.SetWindowPosition(window);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionManager.RestoreWindowPosition failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Remove window position by name
        /// </summary>
        public void RemoveWindowPosition(string windowName)
        {
            try
            {
                // This is a substring match on either name across every display layout. An empty
                // string matches all entries, and a null name throws inside Contains, which is
                // then traced. ToList takes a copy, so entries can be removed from the live list
                // while the copy is looped over.
                List<WindowPosition> windowPositions = WindowPositions.Where(w => w.TypeName.Contains(windowName) || w.PersistanceName.Contains(windowName)).ToList();
                if (windowPositions.Any())
                {
                    foreach (WindowPosition windowPosition in windowPositions)
                    {
                        WindowPositions.Remove(windowPosition);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionManager.RemoveWindowPosition failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Remove window position
        /// </summary>
        internal void RemoveWindowPosition(WindowPosition windowPosition)
        {
            // Matches with ==, so only an entry equal to the given object by that operator is
            // removed.
            WindowPosition foundWindowPosition = WindowPositions.FirstOrDefault(w => w == windowPosition);
            if (foundWindowPosition != null)
            {
                WindowPositions.Remove(foundWindowPosition);
            }
        }

        /// <summary>
        /// Set the screens
        /// Read the previous window positions
        /// </summary>
        public void Open()
        {
            if (!IsOpen)
            {
                // The screen list is captured once per open cycle and is not refreshed when
                // monitors change later.
                Screens = WpfScreen.AllScreens().ToList();
                // Entries read from the file are appended after any already in memory. Lookups use
                // First, so an in-memory entry wins over a file entry with the same key.
                ReadWindowPositions();
                IsOpen = true;
            }
        }

        /// <summary>
        /// Write out all the window positions
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                // Every entry is saved, including those for display layouts that are not current.
                WriteWindowPositions();
                IsOpen = false;
            }
        }

        /// <summary>
        /// Write the window positions file
        /// </summary>
        private void WriteWindowPositions()
        {
            try
            {
                string filename = PathHelper.GetWindowPositionsFilename();
                // The list is serialized as indented JSON, and any existing file is deleted before
                // the new text is written.
                string json = JsonConvert.SerializeObject(WindowPositions, Formatting.Indented);
                if (File.Exists(filename)) File.Delete(filename);
                File.WriteAllText(filename, json);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionsManager.WriteWindowPositions failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Read the window positions file
        /// </summary>
        private void ReadWindowPositions()
        {
            try
            {
                string filename = PathHelper.GetWindowPositionsFilename();
                if (File.Exists(filename))
                {
                    List<WindowPosition> windowPositions = JsonConvert.DeserializeObject<List<WindowPosition>>(File.ReadAllText(filename));
                    // A file that deserializes to null or to an empty list adds nothing.
                    if (windowPositions != null && windowPositions.Any())
                    {
                        WindowPositions.AddRange(windowPositions);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionsManager.ReadWindowPositions failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Center all windows owned by the parent window over it
        /// </summary>
        /// <param name="parentWindow">The owner of the windows to center</param>
        public void CollectChildWindows(Window parentWindow)
        {
            try
            {
                if (parentWindow == null) return;
                // The owned windows are copied into a list first, so centering works on a fixed
                // set of windows.
                List<Window> ownedWindows = parentWindow.OwnedWindows.OfType<Window>().ToList();
                if (ownedWindows.Any())
                {
                    foreach (Window ownedWindow in ownedWindows)
                    {
                        // Each owned window is passed to CenterOwner in turn. With no owned
                        // windows, nothing happens.
                        ownedWindow.CenterOwner();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"WindowPositionsManager.CollectChildWindows failed: {ex}", "Error");
            }
        }
    }
}
