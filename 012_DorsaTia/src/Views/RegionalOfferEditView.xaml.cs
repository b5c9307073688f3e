using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaktionslogik für RegionalOfferEditView.xaml
    /// </summary>
    public partial class RegionalOfferEditView : Window
    {
        /// <summary>
        /// Hides the inherited DataContext with a typed cast; a view model of another type throws
        /// InvalidCastException on read.
        /// </summary>
        public RegionalOfferEditViewModel DataContext
        {
            get { return (RegionalOfferEditViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionalOfferEditView"/> class.
        /// </summary>
        public RegionalOfferEditView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            // Every map sends zoom messages through the shared messenger, so OnZoomMap filters
            // them by the map name.
            Messenger.Default.Register<MapControlsMessage>(this, OnZoomMap);

            // handle screen size change
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) =>
            {
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                Messenger.Default.Unregister(this);
            };
        }

        /// <summary>
        /// Handles the DisplaySettingsChanged event of the SystemEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// Raised when the tool window is loaded.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// Called when [data context changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event may fire with null when the context is cleared, so nothing is wired then.
            if (DataContext != null)
            {
                DataContext.View = this;
                // Removing before adding keeps exactly one subscription when the same view model
                // is assigned again.
                DataContext.OnRequestClose -= DataContext_OnRequestClose;
                DataContext.OnRequestClose += DataContext_OnRequestClose;
                DataContext.OnRequestCancel -= DataContext_OnRequestCancel;
                DataContext.OnRequestCancel += DataContext_OnRequestCancel;
            }
        }

        /// <summary>
        /// Handles the OnRequestClose event of the DataContext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DataContext_OnRequestClose(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal window by itself; outside ShowDialog this
            // assignment throws InvalidOperationException.
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles the OnRequestCancel event of the DataContext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DataContext_OnRequestCancel(object sender, EventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void OnZoomMap(MapControlsMessage message)
        {
            // Messages addressed to other maps are ignored.
            if (message.ParentName != customMap.Name)
            {
                return;
            }

            try
            {
                var zoomLevel = customMap.ZoomLevel;
                switch (message.ActionName)
                {
                    case MapControlsAction.In:
                        // only zoom in if limit not reached
                        if (zoomLevel < 21)
                        {
                            // Steps of 0.5; the last step may start just under 21, so the level
                            // can end at up to 21.5.
                            zoomLevel = zoomLevel + 0.5;
                            customMap.ZoomLevel = zoomLevel;
                        }
                        break;

                    case MapControlsAction.Out:
                        //  only zoom out if limit not reached
                        if (zoomLevel > 4.5)
                        {
                            // Steps of 0.5 down; for example 5.0 becomes 4.5 and then no further
                            // step is taken.
                            zoomLevel = zoomLevel - 0.5;
                            customMap.ZoomLevel = zoomLevel;
                        }
                        break;

                    case MapControlsAction.HeadingNorth:
                        customMap.Heading = 0;
                        break;

                    case MapControlsAction.Home:
                        // The map is recentred only on a known valid location; otherwise the
                        // action does nothing.
                        if (MainViewModel.Current.MyLocation != null &&
                            MainViewModel.Current.MyLocation.IsValid())
                        {
                            customMap.Center = MainViewModel.Current.MyLocation;
                        }
                        break;

                    default:
                        // Unknown actions throw, but the catch below only traces them.
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("RegionalOfferEditView.OnZoomMap failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Raised when the close button was pressed.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Raised when the mouse button is pressed in the layout root.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
        }
    }
}
