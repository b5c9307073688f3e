/*
 * Code-behind for a small overlay of map buttons (home, north, zoom, heading lock, map mode) that
 * act on a CustomMap supplied through MapControl. Assigning MapControl attaches a static handler
 * to the map's TargetViewChanged event. On each view change that handler finds the first
 * TinyMapControlsView in the map's window and, if that view's heading lock is on, resets its map
 * heading to 0. A separate Heading property is pinned to 0 by its own change callback while the
 * lock is on. The map-mode handler records the chosen mode and saves it to application settings
 * only when it differs from the stored value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for TinyMapControlsView.xaml
    /// </summary>
    public partial class TinyMapControlsView : UserControl
    {
        public static readonly DependencyProperty MapControlProperty =
            DependencyProperty.Register("MapControl", typeof(CustomMap), typeof(TinyMapControlsView),
                new PropertyMetadata(null, OnMapControlPropertChanged));
        public CustomMap MapControl
        {
            get { return (CustomMap)GetValue(MapControlProperty); }
            set { SetValue(MapControlProperty, value); }
        }

        private static void OnMapControlPropertChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tinyMapControlsView = (TinyMapControlsView)d;

            // Detaching before attaching keeps a single subscription when the same map is assigned
            // again; this works because the handler is a static method, so removal matches the
            // earlier delegate.
            tinyMapControlsView.MapControl.TargetViewChanged -= Map_TargetViewChanged;
            tinyMapControlsView.MapControl.TargetViewChanged += Map_TargetViewChanged;
        }

        private static void Map_TargetViewChanged(object sender, MapEventArgs e)
        {
            var map = (Map)sender;
            // Being static, the handler has no instance, so it searches the logical tree of the
            // map's window and takes the first match; with several such views in one window, the
            // first one found decides the lock.
            var tinyMapControlsView = VisualTreeHelperEx.FindLogicalChildren<TinyMapControlsView>(Window.GetWindow(map)).OfType<TinyMapControlsView>().FirstOrDefault();
            // Checking for a nonzero heading first avoids writing 0 when the map already points
            // north.
            if ((tinyMapControlsView != null) && 
                tinyMapControlsView.IsHeadingLocked && 
                (map.Heading != 0))
            {
                tinyMapControlsView.MapControl.Heading = 0;
            }
        }

        public static readonly DependencyProperty HeadingProperty =
            DependencyProperty.Register("Heading", typeof(double), typeof(TinyMapControlsView), 
                new PropertyMetadata(0.0, OnHeadingPropertyChanged));
        public double Heading
        {
            get { return (double)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        private static void OnHeadingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tinyMapControlsView = (TinyMapControlsView)d;
            // While locked, any nonzero value is written back as 0, and the nested callback then
            // sees 0 and stops. Turning the lock on does not reset a Heading that is already
            // nonzero, because IsHeadingLocked has no change callback.
            if (tinyMapControlsView.IsHeadingLocked && (tinyMapControlsView.Heading != 0))
            {
                tinyMapControlsView.Heading = 0;
            }
        }

        public static readonly DependencyProperty IsHeadingLockedProperty =
            DependencyProperty.Register("IsHeadingLocked", typeof(bool), typeof(TinyMapControlsView), new PropertyMetadata(false));
        public bool IsHeadingLocked
        {
            get { return (bool)GetValue(IsHeadingLockedProperty); }
            set { SetValue(IsHeadingLockedProperty, value); }
        }

        /// <summary>
        /// The initial mode is HereStandard.
        /// </summary>
        private MapModeEnum MapMode { get; set; } = MapModeEnum.HereStandard;

        public TinyMapControlsView()
        {
            InitializeComponent();
        }

        private void OnSetMapMode(object sender, RoutedEventArgs e)
        {
            // Always selects HereStandard, whichever element raised the event.
            SetMapMode(MapModeEnum.HereStandard);
            MapMode = MapModeEnum.HereStandard;
        }

        private void SetMapMode(MapModeEnum roadMode)
        {
            MapMode = roadMode;

            // Comparing first avoids saving the settings when the stored integer already equals
            // the enum value.
            if (Settings.Default.LocationSearchMapMode != (int)roadMode)
            {
                Settings.Default.LocationSearchMapMode = (int)roadMode;
                Settings.Default.Save();
            }
        }

        private void OnHome(object sender, RoutedEventArgs e)
        {
            // Recenters the map on the location held by the current main view model.
            MapControl.Center = MainViewModel.Current.MyLocation;
        }

        private void OnHeadingNorth(object sender, RoutedEventArgs e)
        {
            MapControl.Heading = 0;
        }

        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            // One zoom level per click, in either direction.
            MapControl.ZoomLevel += 1;
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            MapControl.ZoomLevel -= 1;
        }

        private void OnLockHeading(object sender, MouseButtonEventArgs e)
        {
            // Toggled from a mouse button event rather than a Click, and read by both the Heading
            // callback and the static view-change handler.
            IsHeadingLocked = !IsHeadingLocked;
        }
    }
}
