/*
 * Builds and caches a map polyline that rings the current location at a chosen radius, along with
 * a context menu for hiding it and changing its colour, line width, opacity and radius. The
 * RangeMarker getter creates the polyline on first use and reads colour, width and opacity through
 * the three setting properties, which also repair out-of-range stored values. Each menu item's
 * click handler writes a user setting and then asks the main view model to reset the marker and
 * refresh the map. Reset clears the cached polyline, so the next read rebuilds it from the current
 * location and settings.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class RangeMarkerHelper
    {
        /// <summary>
        /// Cached polyline shared by all callers; null until the first read of RangeMarker, and
        /// null again after Reset.
        /// </summary>
        private static MapPolyline rangeMarker;
        public static MapPolyline RangeMarker
        {
            get
            {
                // Everything below runs only when the cache is empty, so location, radius and
                // style are captured once. Later changes to the location or the settings do not
                // move or restyle an existing polyline until Reset clears it.
                if (rangeMarker == null)
                {
                    rangeMarker = new MapPolyline
                    {
                        Name = "RangeMarker",
                        StrokeThickness = RangeMarkerWidth,
                        Stroke = new SolidColorBrush(RangeMarkerColor),
                        Opacity = RangeMarkerOpacity,
                        Locations = new LocationCollection()
                    };

                    // Steps of 2 degrees from 0 to 360 inclusive give 181 points. The last bearing
                    // equals the first, so the final point lands on the starting point and the
                    // ring closes. Each point is the destination from the current location at that
                    // bearing and the stored range distance.
                    for (int i = 0; i <= 360; i += 2)
                    {
                        var location = RoutingHelper.GetDestination(MainViewModel.Current.MyLocation, i, Properties.Settings.Default.RangeMarkerDistance);
                        rangeMarker.Locations.Add(location);
                    }

                    // Context menu
                    rangeMarker.ContextMenu = new ContextMenu();
                    // Menu order is hide, colour, width, opacity, then one entry per radius. The
                    // creator methods return null when building an item fails.
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItemHide(MainViewModel.Current));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItemColor(MainViewModel.Current));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItemWidth(MainViewModel.Current));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItemOpacity(MainViewModel.Current));
                    // Each radius entry passes the same number both as the value stored on click
                    // and in the label text, so the label and the stored distance stay in step;
                    // offering another radius means adding one more line of this form.
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 25, "25 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 50, "50 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 75, "75 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 100, "100 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 125, "125 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 150, "150 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 175, "175 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 200, "200 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 250, "250 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 300, "300 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 400, "400 " + Properties.Resources.Text_Kilometres));
                    rangeMarker.ContextMenu.Items.Add(CreateRangeMarkerContextMenuItem(MainViewModel.Current, 500, "500 " + Properties.Resources.Text_Kilometres));
                }
                return rangeMarker;
            }
        }

        /// <summary>
        /// When the stored hex string is null or empty, a fixed default is written into the
        /// settings first, so reading this property can change settings.
        /// </summary>
        public static Color RangeMarkerColor
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.RangeMarkerColorHex))
                {
                    Properties.Settings.Default.RangeMarkerColorHex = $"#FF0000";
                }
                // The stored string is parsed on every read; the resulting colour is not cached.
                return ColorHelper.FromHexString(Properties.Settings.Default.RangeMarkerColorHex);
            }
        }

        /// <summary>
        /// A stored width below 5, for example 0 or 3, is replaced with 7 and written back to the
        /// settings before it is returned; 5 and above pass through unchanged, so 11 is returned as
        /// is.
        /// </summary>
        public static double RangeMarkerWidth
        {
            get
            {
                if (Properties.Settings.Default.RangeMarkerWidth < 5)
                {
                    Properties.Settings.Default.RangeMarkerWidth = 7;
                }
                return Properties.Settings.Default.RangeMarkerWidth;
            }
        }

        /// <summary>
        /// Opacity below 0.5 counts as out of range: 0.2 becomes 1.0 and is written back, while 0.5
        /// or any higher value is returned unchanged.
        /// </summary>
        public static double RangeMarkerOpacity
        {
            get
            {
                if (Properties.Settings.Default.RangeMarkerOpacity < 0.5)
                {
                    Properties.Settings.Default.RangeMarkerOpacity = 1.0;
                }
                return Properties.Settings.Default.RangeMarkerOpacity;
            }
        }

        /// <summary>
        /// Builds the entry that turns the marker off. If any step throws, it logs and returns
        /// null, so callers must cope with a missing item.
        /// </summary>
        public static MenuItem CreateRangeMarkerContextMenuItemHide(MainViewModel mainViewModel)
        {
            try
            {
                var item = new MenuItem
                {
                    Header = Properties.Resources.MenuItem_HideRangeMarkerALTR
                };

                var icon = "\uE25B";
                // Icon and label sizes scale with the UI zoom factor: at a factor of 1.5 the icon
                // is 24 and the label text 30. The small negative top margin lifts the icon to
                // line up with the label.
                item.Icon = new TextBlock
                {
                    Text = icon,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16.0 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new System.Windows.Thickness(0, -3, 0, 0)
                };
                item.FontFamily = new FontFamily("Segoe UI");
                item.FontSize = 20.0 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                // Hiding clears the view model's enabled flag and then resets the marker. No
                // setting is changed, so colour, width, opacity and radius are kept for the next
                // time the marker is shown.
                item.Click += (s, e) =>
                {
                    mainViewModel.IsRangeMarkerEnabled = false;
                    mainViewModel.ResetRangeMarker();
                };
                return item;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RangeMarkerHelper.CreateRangeMarkerContextMenuItemHide failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Builds the entry that opens a colour picker, seeded with the view model's current marker
        /// colour.
        /// </summary>
        public static MenuItem CreateRangeMarkerContextMenuItemColor(MainViewModel mainViewModel)
        {
            try
            {
                // The null-coalescing fallback keeps the header non-null when the resource string
                // is missing.
                var item = new MenuItem
                {
                    Header = Properties.Resources.MenuItem_ChangeColor ?? ""
                };

                var icon = "\uE2B1";
                item.Icon = new TextBlock
                {
                    Text = icon,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16.0 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new System.Windows.Thickness(0, -3, 0, 0)
                };
                item.FontFamily = new FontFamily("Segoe UI");
                item.FontSize = 20.0 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                item.Click += (s, e) =>
                {
                    try
                    {
                        // The dialog is owned by the view model's parent window, so it opens
                        // modally over it.
                        var view = new ColorPickerDialogView { Owner = mainViewModel.Parent };
                        var viewModel = new ColorPickerDialogViewModel(mainViewModel.RangeMarkerColor);
                        view.DataContext = viewModel;

                        // ShowDialog returns a nullable bool, and only an explicit true applies
                        // the colour; cancelling or closing the dialog leaves the setting
                        // untouched.
                        if (view.ShowDialog() == true)
                        {
                            Color result = viewModel.Color;
                            // The colour is stored as a hex string, the same form RangeMarkerColor
                            // parses back on the next rebuild.
                            Properties.Settings.Default.RangeMarkerColorHex = ColorHelper.ToHexString(result);
                            // Reset comes before refresh because the cached polyline still holds
                            // the old brush and has to be discarded before the map redraws.
                            mainViewModel.ResetRangeMarker();
                            mainViewModel.RefreshMap();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Set range marker color failed: {ex}", "Error");
                    }
                };
                return item;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RangeMarkerHelper.CreateRangeMarkerContextMenuItemColor failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Builds the entry that steps the line width through a fixed cycle, one step per click.
        /// </summary>
        public static MenuItem CreateRangeMarkerContextMenuItemWidth(MainViewModel mainViewModel)
        {
            try
            {
                var item = new MenuItem
                {
                    Header = Properties.Resources.Text_Width ?? ""
                };

                var icon = "\uEDA8";
                item.Icon = new TextBlock
                {
                    Text = icon,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16.0 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new System.Windows.Thickness(0, -3, 0, 0)
                };
                item.FontFamily = new FontFamily("Segoe UI");
                item.FontSize = 20.0 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                item.Click += (s, e) =>
                {
                    try
                    {
                        // The cycle runs 5 to 7 to 11 and back to 5. Any other stored value, such
                        // as 9, restarts the cycle at 7, the same value RangeMarkerWidth falls
                        // back to for widths below 5.
                        if (Properties.Settings.Default.RangeMarkerWidth == 5)
                        {
                            Properties.Settings.Default.RangeMarkerWidth = 7;
                        }
                        else if (Properties.Settings.Default.RangeMarkerWidth == 7)
                        {
                            Properties.Settings.Default.RangeMarkerWidth = 11;
                        }
                        else if (Properties.Settings.Default.RangeMarkerWidth == 11)
                        {
                            Properties.Settings.Default.RangeMarkerWidth = 5;
                        }
                        else
                        {
                            Properties.Settings.Default.RangeMarkerWidth = 7;
                        }
                        // Width is read only when the polyline is built, hence the reset before
                        // redrawing.
                        mainViewModel.ResetRangeMarker();
                        mainViewModel.RefreshMap();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Set range marker color failed: {ex}", "Error");
                    }
                };
                return item;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RangeMarkerHelper.CreateRangeMarkerContextMenuItemColor failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Builds the entry that steps opacity through a fixed cycle, one step per click.
        /// </summary>
        public static MenuItem CreateRangeMarkerContextMenuItemOpacity(MainViewModel mainViewModel)
        {
            try
            {
                var item = new MenuItem
                {
                    Header = Properties.Resources.Text_Opacity ?? ""
                };

                var icon = "\uEE56";
                item.Icon = new TextBlock
                {
                    Text = icon,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16.0 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new System.Windows.Thickness(0, -3, 0, 0)
                };
                item.FontFamily = new FontFamily("Segoe UI");
                item.FontSize = 20.0 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                item.Click += (s, e) =>
                {
                    try
                    {
                        // The cycle runs 0.5 to 0.7 to 1.0 and back to 0.5, using exact
                        // comparisons against these literals. Any other value, such as 0.8, jumps
                        // to 1.0.
                        if (Properties.Settings.Default.RangeMarkerOpacity == 0.5)
                        {
                            Properties.Settings.Default.RangeMarkerOpacity = 0.7;
                        }
                        else if (Properties.Settings.Default.RangeMarkerOpacity == 0.7)
                        {
                            Properties.Settings.Default.RangeMarkerOpacity = 1.0;
                        }
                        else if (Properties.Settings.Default.RangeMarkerOpacity == 1.0)
                        {
                            Properties.Settings.Default.RangeMarkerOpacity = 0.5;
                        }
                        else
                        {
                            Properties.Settings.Default.RangeMarkerOpacity = 1.0;
                        }
                        mainViewModel.ResetRangeMarker();
                        mainViewModel.RefreshMap();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Set range marker color failed: {ex}", "Error");
                    }
                };
                return item;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RangeMarkerHelper.CreateRangeMarkerContextMenuItemOpacity failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Builds one radius entry, with the radius kept on the item's Tag and the label used as
        /// given. A null or empty label returns null instead of an item.
        /// </summary>
        public static MenuItem CreateRangeMarkerContextMenuItem(MainViewModel mainViewModel, int radius, string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                var item = new MenuItem();
                item.Header = text;

                var icon = "\uE1D9";
                item.Icon = new TextBlock
                {
                    Text = icon,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 16.0 * MainViewModel.Current.UIZoomFactor,
                    Foreground = new SolidColorBrush(ColorHelper.FromHexString("#FFA500")),
                    Margin = new System.Windows.Thickness(0, -3, 0, 0)
                };
                item.FontFamily = new FontFamily("Segoe UI");
                item.FontSize = 20.0 * MainViewModel.Current.UIZoomFactor;
                item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                // The Tag holds the radius boxed as an int, and the click handler unboxes it with
                // a cast; any other type stored there would make that cast throw inside the
                // handler's try block.
                item.Tag = radius;
                item.Click += (s, e) =>
                {
                    try
                    {
                        // Stores the radius as the new range distance. The ring points are
                        // computed from it only when the polyline is rebuilt, which is why the
                        // reset and refresh follow.
                        Properties.Settings.Default.RangeMarkerDistance = (int)item.Tag;
                        mainViewModel.ResetRangeMarker();
                        mainViewModel.RefreshMap();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Click range marker failed: {ex}", "Error");
                    }
                };
                return item;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RangeMarkerHelper.CreateRangeMarkerContextMenuItem failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Drops the cached polyline along with its context menu; the next read of RangeMarker
        /// builds a fresh one from the current location and settings.
        /// </summary>
        internal static void Reset()
        {
            rangeMarker = null;
        }
    }
}
