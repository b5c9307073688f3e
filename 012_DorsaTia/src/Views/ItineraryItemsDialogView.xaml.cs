using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Itinerary list window opened by ItineraryItemsManager; its DataContext is the
    /// ItineraryItemsDialogViewModel, which persists the window position.
    /// </summary>
    public partial class ItineraryItemsDialogView : Window
    {
        #region Class Properties

        public new ItineraryItemsDialogViewModel DataContext
        {
            get => (ItineraryItemsDialogViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        #endregion

        #region Constructors

        public ItineraryItemsDialogView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (DataContext != null)
            {
                DataContext.View = this;
                DataContext.RestoreWindowPosition();

                // The view model does not raise change notification for ItineraryItem, so after the
                // navigation commands move the selection the list is set to it and scrolled to it here.
                DataContext.SelectionChangedAction = () =>
                {
                    itineraryItemsListBox.SelectedItem = DataContext.ItineraryItem;
                    if (DataContext.ItineraryItem != null)
                        itineraryItemsListBox.ScrollIntoView(DataContext.ItineraryItem);
                };
            }

            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        #endregion
    }
}
