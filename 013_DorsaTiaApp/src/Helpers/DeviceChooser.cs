/*
 * Shows a modal, fixed-size window listing the detected devices and returns the chosen one, or
 * null when cancelled or otherwise closed. The list holds one text line per device in input order,
 * so the selected index maps straight back to the device. Both button handlers set the shared
 * result and close the window, which ends the awaited ShowDialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// Lässt in einem kleinen Auswahlfenster eines der erkannten Geräte wählen
    /// (TomTom- oder Garmin-NAVI / Tracker, Laufuhr, Radcomputer, GPS oder sonstiges).
    /// Ergebnis null = abgebrochen.
    /// </summary>
    public static class DeviceChooser
    {
        public static async Task<DetectedDevice?> ChooseAsync(IReadOnlyList<DetectedDevice> devices, Avalonia.Controls.Window owner)
        {
            var list = new ListBox
            {
                ItemsSource = devices.Select(d => $"{d.Label}  ·  {d.Kind}  ·  {d.RootPath}").ToList(),
                SelectedIndex = 0,
                Background = Brush.Parse("#FF1A1A1A"),
                Foreground = Brushes.WhiteSmoke,
                MinHeight = 140,
            };

            DetectedDevice? result = null;
            // Declared before the buttons so their click handlers can capture it and close the
            // window that is only created further down.
            var dlg = (Window?)null;

            var ok = new Button { Content = Loc.Instance["Settings_SelectUsbDevice"], Padding = new Thickness(16, 6), Background = Brush.Parse("#FF2E2E2E"), Foreground = Brushes.WhiteSmoke };
            // The bounds check leaves result null when the list is empty or nothing is selected
            // (index -1), instead of indexing out of range.
            ok.Click += (_, _) => { if (list.SelectedIndex >= 0 && list.SelectedIndex < devices.Count) result = devices[list.SelectedIndex]; dlg?.Close(); };
            var cancel = new Button { Content = Loc.Instance["Common_Cancel"], Padding = new Thickness(16, 6), Background = Brush.Parse("#FF2E2E2E"), Foreground = Brushes.WhiteSmoke };
            cancel.Click += (_, _) => { result = null; dlg?.Close(); };

            dlg = new Window
            {
                Title = Loc.Instance["Settings_SelectDeviceTitle"],
                Width = 560,
                Height = 280,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                Background = Brush.Parse("#FF282828"),
                Content = new StackPanel
                {
                    Margin = new Thickness(16),
                    Spacing = 12,
                    Children =
                    {
                        new TextBlock { Text = Loc.Instance["Settings_SelectDeviceTitle"], Foreground = Brush.Parse("#FFFFA500"), FontSize = 16 },
                        list,
                        new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { cancel, ok } },
                    }
                }
            };

            // Returns once a handler closes the window; closing it through the title bar leaves
            // result null.
            await dlg.ShowDialog(owner);
            return result;
        }
    }
}
