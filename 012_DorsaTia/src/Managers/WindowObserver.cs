/*
 * Tracks open windows in one lazily created collection, so a window that is already shown can be
 * found and brought to the front. Add compares windows by reference, while Contains compares them
 * by type and title. Each added window gets a Closed handler that removes it from the list and
 * detaches the handler. When the IsMultipleModelessWindowsEnabled setting is on, Add does nothing,
 * Contains returns false and Refresh empties the list, which turns tracking off.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace DorsaTia.Managers
{
    public class WindowObserver
    {
        private ObservableCollection<Window> activeWindows;
        private static WindowObserver current;

        public ObservableCollection<Window> ActiveWindows
        {
            get
            {
                if (activeWindows == null)
                {
                    activeWindows = new ObservableCollection<Window>();
                }
                return activeWindows;
            }
        }
        public static WindowObserver Current
        {
            get
            {
                if (current == null)
                {
                    current = new WindowObserver();
                }
                return current;
            }
        }

        private WindowObserver()
        {
        }

        public void Add(Window window)
        {
            if (Properties.Settings.Default.IsMultipleModelessWindowsEnabled) return;

            // This check is by reference, so two distinct windows with the same type and title can
            // both be added.
            if (window != null && !ActiveWindows.Any(w => w == window))
            {
                window.Closed += Window_Closed;
                ActiveWindows.Add(window);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The lookup goes through Contains, which returns false while the multiple-windows
            // setting is on, and in that case the window stays in the list.
            if (sender is Window && Contains(sender as Window))
            {
                Remove(sender as Window);
            }
        }

        public void Remove(Window window)
        {
            if (window != null && Contains(window))
            {
                window.Closed -= Window_Closed;
                ActiveWindows.Remove(window);
            }
        }

        public bool Contains(Window window)
        {
            if (Properties.Settings.Default.IsMultipleModelessWindowsEnabled) return false;

            // Matches on type and title, so a second window of the same class with the same title
            // counts as already open.
            return window != null && ActiveWindows.Any(w => w.GetType() == window.GetType() && w.Title == window.Title);
        }

        public void ActivateWindow(Window window)
        {
            try
            {
                // Looks up by title alone, regardless of window type, and does nothing when no
                // window has that title.
                var found = Current.ActiveWindows.FirstOrDefault(w => w.Title == window.Title);
                if (found != null)
                {
                    found.Activate();
                    // Setting Topmost on and then off raises the window above the others without
                    // keeping it pinned on top.
                    found.Topmost = true;
                    found.Topmost = false;
                    found.Focus();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WindowObserver.ActivateWindow failed: {ex}", "Error");
            }
        }

        public void Refresh()
        {
            // Clears the list only when the setting is on, dropping windows that were tracked
            // before it was enabled.
            if (Properties.Settings.Default.IsMultipleModelessWindowsEnabled)
            {
                ActiveWindows.Clear();
            }
        }
    }
}
