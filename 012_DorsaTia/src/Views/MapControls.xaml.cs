/*
 * Provides a map overlay whose buttons do not move the map themselves but send MapControlsMessage
 * or FullScreenRequestMessage through the default messenger, tagged with ParentName so the
 * receiver can tell which map is meant. MapSizeChangedMessage is handled from construction and
 * filtered by ParentName. The map height drives compact mode and visibility.
 * MapTouchCaptureMessage is handled only after Loaded and feeds the displayed heading. Heading
 * lock and rubberband mode are dependency properties whose change callbacks copy each new value
 * into settings or the main view model, so setting either property from code or a binding has
 * those side effects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class MapControls : UserControl
    {
        #region Ctor

        /// <summary>
        /// Runs on every change of IsRubberbandModeEnabled, whether from the enable/disable
        /// handlers or a binding. The new value is copied into the shared main view model, which
        /// also holds the mode.
        /// </summary>
        static void OnIsRubberbandModeEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainViewModel.Current.IsRubberbandModeEnabled = (bool)e.NewValue;
        }

        /// <summary>
        /// Writes each new lock state into the settings object. The same path runs when OnLoaded
        /// copies the stored value back and the value actually differs from the current one.
        /// </summary>
        static void OnIsHeadingLockedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Properties.Settings.Default.IsHeadingLocked = (bool)e.NewValue;
        }

        /// <summary>
        /// The properties down to IsFullScreen have no change callback; they only hold values for
        /// bindings and the handlers below. ZoomLevel starts at 10, and Heading starts at 0
        /// degrees.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(MapControls), new PropertyMetadata(10.0d));
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(nameof(Heading), typeof(double), typeof(MapControls), new PropertyMetadata(0.0d));
        public static readonly DependencyProperty IsCompactModeActiveProperty = DependencyProperty.Register(nameof(IsCompactModeActive), typeof(bool), typeof(MapControls), new PropertyMetadata(false));
        public static readonly DependencyProperty ParentNameProperty = DependencyProperty.Register(nameof(ParentName), typeof(string), typeof(MapControls), new PropertyMetadata(null));
        public static readonly DependencyProperty MarginTopProperty = DependencyProperty.Register(nameof(MarginTop), typeof(double), typeof(MapControls), new PropertyMetadata(0.0d));
        public static readonly DependencyProperty IsZoomLockEnabledProperty = DependencyProperty.Register(nameof(IsZoomLockEnabled), typeof(bool), typeof(MapControls), new PropertyMetadata(false));
        public static readonly DependencyProperty IsZoomLockedProperty = DependencyProperty.Register(nameof(IsZoomLocked), typeof(bool), typeof(MapControls), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(MapControls), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to locked, so the heading wheel does nothing until OnLoaded replaces this with
        /// the stored setting.
        /// </summary>
        public static readonly DependencyProperty IsHeadingLockedProperty = DependencyProperty.Register(nameof(IsHeadingLocked), typeof(bool), typeof(MapControls), new PropertyMetadata(true, OnIsHeadingLockedPropertyChanged));
        public static readonly DependencyProperty IsRubberbandModeEnabledProperty = DependencyProperty.Register(nameof(IsRubberbandModeEnabled), typeof(bool), typeof(MapControls), new PropertyMetadata(false, OnIsRubberbandModeEnabledPropertyChanged));

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public double Heading
        {
            get => (double)GetValue(HeadingProperty);
            set => SetValue(HeadingProperty, value);
        }

        public bool IsCompactModeActive
        {
            get => (bool)GetValue(IsCompactModeActiveProperty);
            set => SetValue(IsCompactModeActiveProperty, value);
        }

        public string ParentName
        {
            get => (string)GetValue(ParentNameProperty);
            set => SetValue(ParentNameProperty, value);
        }

        public double MarginTop
        {
            get => (double)GetValue(MarginTopProperty);
            set => SetValue(MarginTopProperty, value);
        }

        public bool IsZoomLockEnabled
        {
            get => (bool)GetValue(IsZoomLockEnabledProperty);
            set => SetValue(IsZoomLockEnabledProperty, value);
        }

        public bool IsZoomLocked
        {
            get => (bool)GetValue(IsZoomLockedProperty);
            set => SetValue(IsZoomLockedProperty, value);
        }

        public bool IsFullScreen
        {
            get => (bool)GetValue(IsFullScreenProperty);
            set => SetValue(IsFullScreenProperty, value);
        }

        public bool IsHeadingLocked
        {
            get => (bool)GetValue(IsHeadingLockedProperty);
            set => SetValue(IsHeadingLockedProperty, value);
        }

        public bool IsRubberbandModeEnabled
        {
            get => (bool)GetValue(IsRubberbandModeEnabledProperty);
            set => SetValue(IsRubberbandModeEnabledProperty, value);
        }

        /// <summary>
        /// Size messages are subscribed here rather than in OnLoaded, so resize notifications that
        /// arrive before the control is loaded are still handled.
        /// </summary>
        public MapControls()
        {
            InitializeComponent();
            Messenger.Default.Register<MapSizeChangedMessage>(this, OnMapSizeChanged);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Example traces: a map 1200 high gives full mode and visible. A map 800 high gives
        /// compact and visible. A map 300 high gives compact and collapsed. Messages for another
        /// ParentName, or whose source is not a Map, change nothing.
        /// </summary>
        private void OnMapSizeChanged(MapSizeChangedMessage message)
        {
            if (message.ParentName != ParentName)
            {
                return;
            }

            var map = message.Args.Source as Map;
            if (map != null)
            {
                IsCompactModeActive = map.ActualHeight < 1000;

                if (map.ActualHeight < 370)
                {
                    Visibility = Visibility.Collapsed;
                }
                else
                {
                    Visibility = Visibility.Visible;
                }
            }
        }

        private void zoomIn_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.In));
        }

        private void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.Out));
        }

        /// <summary>
        /// Heading is reset locally before sending, so the compass shows north without waiting for
        /// the map to report back.
        /// </summary>
        private void buttonNorth_Click(object sender, RoutedEventArgs e)
        {
            Heading = 0.0;
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.HeadingNorth));
        }

        /// <summary>
        /// Restores the stored heading lock and passes it to the main view model when one exists.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<MapTouchCaptureMessage>(this, OnMapTouchCapture);

            IsHeadingLocked = Properties.Settings.Default.IsHeadingLocked;
            if (MainViewModel.Current != null)
            {
                MainViewModel.Current.IsMapHeadingLocked = IsHeadingLocked;
            }
        }

        /// <summary>
        /// A message without a heading is ignored. There is no ParentName check here, so any
        /// sender's heading updates this control.
        /// </summary>
        private void OnMapTouchCapture(MapTouchCaptureMessage message)
        {
            if (message.Heading != null)
            {
                Heading = message.Heading.Value;
            }
        }

        private void homeButton_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.Home));
        }

        private void OnCenterTrackOrRouteButton(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.CenterTrackOrRoute));
        }

        /// <summary>
        /// The lock state is mirrored into the settings object so it can be restored later. Unlike
        /// heading lock, no message is sent to the map.
        /// </summary>
        private void OnZoomUnlock_Click(object sender, RoutedEventArgs e)
        {
            IsZoomLocked = false;
            Properties.Settings.Default.IsZoomLocked = IsZoomLocked;
        }

        private void OnZoomLock_Click(object sender, RoutedEventArgs e)
        {
            IsZoomLocked = true;
            Properties.Settings.Default.IsZoomLocked = IsZoomLocked;
        }

        private void OnSetMapModeButton(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.ChangeMapMode));
        }

        /// <summary>
        /// Toggling the lock goes through the property callback, so the settings value is updated
        /// before the map is told which lock action applies.
        /// </summary>
        private void buttonNorth_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            IsHeadingLocked = !IsHeadingLocked;
            if (IsHeadingLocked)
            {
                Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.HeadingNorthLocked));
            }
            else
            {
                Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.HeadingNorthUnLocked));
            }
        }

        private void OnEnterFullsceenMode(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new FullScreenRequestMessage(true));
        }

        private void OnLeaveFullScreenNode(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new FullScreenRequestMessage(false));
        }

        /// <summary>
        /// Rotates in 5-degree steps and does nothing while the heading is locked. Example: 180
        /// plus one wheel step up gives 185, which wraps to -175. At -180, a step down gives -185,
        /// which wraps to 175. A heading of 187 from touch snaps to 185 before the wrap checks.
        /// </summary>
        private void buttonNorth_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsHeadingLocked)
            {
                return;
            }

            if (e.Delta > 0)
            {
                Heading += 5;
            }
            else
            {
                Heading -= 5;
            }

            // Rounds to the nearest multiple of 5, so headings received from touch that are not on
            // the grid line up again. For example, 187 / 5 = 37.4, which rounds to 37, giving 185.
            // Math.Round uses banker's rounding, so an exact half such as 1.5 goes to the even
            // value 2.
            Heading = Math.Round(Heading / 5) * 5;

            // Values beyond ±360 restart one step past zero, keeping the sign. Exactly ±185 flips
            // across the ±180 seam.
            if (Heading > 360)
            {
                Heading = 5.0;
            }
            else if (Heading < -360)
            {
                Heading = -5.0;
            }
            else if (Heading == -185.00)
            {
                Heading = 175.00;
            }
            else if (Heading == 185.00)
            {
                Heading = -175.00;
            }

            // Sends the snapped and wrapped value, the same one now held in Heading.
            Messenger.Default.Send(new MapControlsMessage(ParentName, MapControlsAction.Rotate, Heading));
        }

        /// <summary>
        /// The assignment triggers the change callback, which updates the main view model.
        /// </summary>
        private void OnEnableRubberBandMode(object sender, RoutedEventArgs e)
        {
            IsRubberbandModeEnabled = true;
        }

        private void OnDisableRubberBandMode(object sender, RoutedEventArgs e)
        {
            IsRubberbandModeEnabled = false;
        }

        #endregion
    }
}
