/*
 * Keeps the track point list scrolled to the selected point. From Loaded on, each
 * SelectedTrackPointChangedMessage scrolls the list, and a slider change sends that message for
 * the current selection, so the view also scrolls itself.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// Interaction logic for TrackEditor.xaml
	/// </summary>
	public partial class TrackEditor : UserControl
    {
		public TrackEditorViewModel DataContext
		{
			get => (TrackEditorViewModel)base.DataContext;
			set => base.DataContext = value;
		}

		public TrackEditor()
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Register<SelectedTrackPointChangedMessage>(this, OnSelectedTrackPointChanged);
		}

		private void OnSelectedTrackPointChanged(SelectedTrackPointChangedMessage message)
		{
			// Scrolls to whatever point the message carries, with no null check and no selection
			// check.
			listViewTrackPoints.ScrollIntoView(message.TrackPoint);
		}

		private void OnSliderPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (DataContext != null)
			{
				if (listViewTrackPoints.SelectedItem != null)
				{
					var message = new SelectedTrackPointChangedMessage((EditGpxTrackPointViewModel)listViewTrackPoints.SelectedItem);
					Messenger.Default.Send(message);
				}
			}
		}
	}
}
