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
    /// Interaktionslogik für RegionalOffersView.xaml
    /// </summary>
    public partial class RegionalOffersView : Window
    {
        /// <summary>
        /// Hides the inherited DataContext with a typed cast; a view model of another type throws
        /// InvalidCastException on read.
        /// </summary>
        public RegionalOffersViewModel DataContext
        {
            get { return (RegionalOffersViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionalOffersView"/> class.
        /// </summary>
        public RegionalOffersView()
        {
            InitializeComponent();
            // A fixed 700 by 700 start size, applied before scaling and before FitToScreen adjusts
            // it on load.
            Height = 700;
            Width = 700;
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

            // handle screen size change
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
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
            // This runs before the null check below, so a missing view model throws here.
            DataContext.View = this;
            if (DataContext != null)
            {
                // Any earlier close action is replaced, so the action always closes the most
                // recently loaded view.
                DataContext.CloseAction = null;
                DataContext.CloseAction = () =>
                {
                    Close();
                };
            }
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
