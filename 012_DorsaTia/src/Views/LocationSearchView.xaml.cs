/*
 * Dialog window that hosts a location search map and connects it to a LocationSearchViewModel. On
 * construction it applies the saved UI zoom factor, subscribes to map control messages through the
 * MVVM Light default messenger, and refits itself to the screen on load and whenever display
 * settings change. When the view model raises its close or cancel request, the window sets
 * DialogResult to true or false and closes, so the caller of ShowDialog gets the outcome. Becoming
 * visible starts a search, and map control messages addressed to this map zoom, reorient or
 * recenter it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class LocationSearchView : Window
    {
        public new LocationSearchViewModel DataContext
        {
            get => (LocationSearchViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public LocationSearchView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

            // The messenger delivers each MapControlsMessage to every registered recipient, so
            // OnZoomMap filters by map name.
            Messenger.Default.Register<MapControlsMessage>(this, OnZoomMap);
            // SystemEvents is static and keeps a reference to this handler; removing it on Closed
            // stops a closed window from being kept alive and refitted.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Removing before adding leaves exactly one subscription per handler even if the
                // same view model is assigned again.
                DataContext.OnRequestClose -= DataContext_OnRequestClose;
                DataContext.OnRequestClose += DataContext_OnRequestClose;

                DataContext.OnRequestCancel -= DataContext_OnRequestCancel;
                DataContext.OnRequestCancel += DataContext_OnRequestCancel;
            }
        }

        void DataContext_OnRequestClose(object sender, EventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            DialogResult = true;
            Close();
        }

        void DataContext_OnRequestCancel(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A search runs only when the window is visible, a view model is attached and its
            // SearchParameters is non-empty; text already typed in the box wins over those
            // parameters, so a box holding "Paris" with parameters "London" searches for Paris.
            if (IsVisible && DataContext != null && !string.IsNullOrEmpty(DataContext.SearchParameters))
            {
                if (!string.IsNullOrEmpty(textBoxSearchCriteria.Text))
                {
                    DataContext.ExecuteStartLocationSearchExCommand(textBoxSearchCriteria.Text);
                }
                else
                {
                    DataContext.ExecuteStartLocationSearchExCommand(DataContext.SearchParameters);
                }
            }
        }

        private void OnMapSizeChanged(object sender, SizeChangedEventArgs args)
        {
            try
            {
                // Any failure here, including a sender that is not a Map, is written to the trace
                // as an error instead of escaping the event.
                var map = sender as Map;
                Messenger.Default.Send(new MapSizeChangedMessage(map.Name, args));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("LocationSearchView.OnMapSizeChanged failed: {0}", ex), "Error");
            }
        }

        private void OnZoomMap(MapControlsMessage message)
        {
            if (message.ParentName != locationSearchMap.Name)
            {
                return;
            }

            try
            {
                double zoomLevel = locationSearchMap.ZoomLevel;
                // Zoom moves in steps of 0.5: In applies only below 21, so 20.8 becomes 21.3 and
                // then stops; Out applies only above 4.5, so 5.0 becomes 4.5 and stops, while 4.7
                // would drop to 4.2.
                if (message.ActionName == MapControlsAction.In)
                {
                    if (zoomLevel < 21)
                    {
                        zoomLevel += 0.5;
                        locationSearchMap.ZoomLevel = zoomLevel;
                    }
                }
                else if (message.ActionName == MapControlsAction.Out)
                {
                    if (zoomLevel > 4.5)
                    {
                        zoomLevel -= 0.5;
                        locationSearchMap.ZoomLevel = zoomLevel;
                    }
                }
                else if (message.ActionName == MapControlsAction.HeadingNorth)
                {
                    locationSearchMap.Heading = 0;
                }
                else if (message.ActionName == MapControlsAction.Home)
                {
                    // Recenters on the main view model's MyLocation only when it is set and passes
                    // IsValid; otherwise the map is left as it is.
                    if (MainViewModel.Current.MyLocation != null)
                    {
                        if (MainViewModel.Current.MyLocation.IsValid())
                        {
                            locationSearchMap.Center = MainViewModel.Current.MyLocation;
                        }
                    }
                }
                else if (message.ActionName == MapControlsAction.CenterTrackOrRoute)
                {
                    if (DataContext?.CurrentLocation != null)
                    {
                        locationSearchMap.Center = DataContext.CurrentLocation;
                    }
                }
                else
                {
                    // Unknown actions throw and are caught below, ending as a trace error rather
                    // than a crash.
                    throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("LocationSearchView.OnZoomMap failed: {0}", ex), "Error");
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the press lands on the window element named "this" itself, so
            // presses on child controls still reach those controls.
            if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }
    }
}
