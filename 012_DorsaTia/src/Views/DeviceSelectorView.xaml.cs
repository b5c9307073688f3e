/*
 * Code-behind of the device selection window: it applies the saved UI zoom on construction, fits
 * itself to the screen once loaded, gives its view model the close and cancel actions that end the
 * dialog, and lets the user drag it by its background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Choice of the export devices for a route. DeviceSelectorViewModel.ShowDialog opens it; the
    /// view model's close command stores the ticked devices and closes it through CloseAction,
    /// the cancel command through CancelAction.
    /// </summary>
    public partial class DeviceSelectorView : Window
    {
        public DeviceSelectorView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        public new DeviceSelectorViewModel DataContext
        {
            get => (DeviceSelectorViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        /// <summary>
        /// The actions are attached on Loaded, when the DataContext is expected to be set; if it is
        /// still null then, the view model gets no actions and its commands cannot close the
        /// window.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext != null)
            {
                DataContext.CloseAction = new Action(() =>
                {
                    // The IsVisible guard makes a repeated or late call do nothing once the window
                    // is closed or hidden, where setting DialogResult would throw.
                    if (this.IsVisible)
                    {
                        this.DialogResult = true;
                        Close();
                    }
                });

                DataContext.CancelAction = new Action(() =>
                {
                    if (this.IsVisible)
                    {
                        this.DialogResult = false;
                        Close();
                    }
                });
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press that lands directly on the root grid starts a drag, so clicks on the
            // controls inside it keep their own behaviour.
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
            }
        }
    }
}
