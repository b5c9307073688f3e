/*
 * Lays out one track row, dividing the width of the name grid between the track name and the
 * hashtag view. The split is recomputed on load, on every size change and whenever the track's
 * HashTags property changes. A double click is consumed and announced with a message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for TrackListItemView.xaml
    /// </summary>
    public partial class TrackListItemView
    {
        public DorsaTia.ViewModels.TrackViewModel DataContext
        {
            get => (TrackViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public TrackListItemView()
        {
            InitializeComponent();
        }

        private void OnLoded(object sender, RoutedEventArgs e)
        {
            // Expects a TrackViewModel to be set by load time; the subscription is removed in
            // OnUnloaded.
            DataContext.PropertyChanged += DataContext_PropertyChanged;
            ResizeContent();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.PropertyChanged -= DataContext_PropertyChanged;
            }
        }

        private void DataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only hashtag changes alter the width split; every other property is ignored.
                case nameof(DataContext.HashTags):
                    ResizeContent();
                    break;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeContent();
        }

        private void ResizeContent()
        {
            if (hashTagLinkView.IsVisible)
            {
                // A null item list counts as zero tags.
                var count = hashTagLinkView.HashTagItems?.Count() ?? 0;
                if (count == 0)
                {
                    // With no tags the hashtag view collapses to zero width and the name gets the
                    // full width.
                    hashTagLinkView.Width = 0;
                    textBlockTrackName.Width = trackNameGrid.ActualWidth;
                }
                else
                {
                    // Example: a grid 300 wide gives the name 207 and the tags 87, leaving 2
                    // percent unused.
                    textBlockTrackName.Width = trackNameGrid.ActualWidth * 0.69;
                    hashTagLinkView.Width = trackNameGrid.ActualWidth * 0.29;
                }
            }
            else
            {
                // When the hashtag view is hidden, its width is left as it was and the name takes
                // the full width.
                textBlockTrackName.Width = trackNameGrid.ActualWidth;
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Marking the event handled stops the double click from reaching parent handlers;
                // the message carries no track data.
                e.Handled = true;
                Messenger.Default.Send(new TrackDoubleClickedMessage());
            }
        }

    }
}
