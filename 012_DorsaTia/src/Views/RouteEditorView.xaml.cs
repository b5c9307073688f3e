/*
 * Keeps a list of route points scrolled to the selected point, lets the user reorder the points by
 * drag and drop, scales a button's context menu by the zoom setting, and tells the view model
 * which point's calculated-route combo box is under the mouse or has focus. After Loaded, two
 * messenger registrations send selection messages to the scroll handlers. The slider handler sends
 * one of those same messages, so a slider change also scrolls this list. A drag starts in
 * MouseMove once the pointer has moved past the drag threshold from the point stored on mouse
 * down, and Drop moves the item in DataContext.Route.RoutePoints.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using System.Diagnostics;

namespace DorsaTia.Views
{
	/// <summary>
	/// Interaction logic for RouteEditorView.xaml
	/// </summary>
	public partial class RouteEditorView : UserControl
    {
		/// <summary>
		/// Position of the last left-button press on the list. It uses the same reference as
		/// MouseMove, so the two positions can be subtracted to measure how far the pointer moved.
		/// </summary>
		private Point startPoint;


		/// <summary>
		/// The getter casts, so a non-null DataContext of another type throws InvalidCastException
		/// when read, while null passes through.
		/// </summary>
		public RouteEditorViewModel DataContext 
		{
			get => (RouteEditorViewModel)base.DataContext;
			set => base.DataContext = value;
		}

		public RouteEditorView()
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Register<SelectedRoutePointChangedMessage>(this, OnSelectedRoutePointChanged);
			Messenger.Default.Register<RoutePointSelectedChangedMessage>(this, OnRoutePointSelectedChanged);
		}

		/// <summary>
		/// Scrolls only when the point exists and is marked selected; a message about a deselected
		/// point leaves the scroll position unchanged. The handler below follows the same rule.
		/// </summary>
		private void OnSelectedRoutePointChanged(SelectedRoutePointChangedMessage message)
		{
			if (message.RoutePoint != null && message.RoutePoint.IsSelected)
			{
				listViewRoutePoints.ScrollIntoView(message.RoutePoint);
			}
		}

		private void OnRoutePointSelectedChanged(RoutePointSelectedChangedMessage message)
		{
			if (message.RoutePoint != null && message.RoutePoint.IsSelected)
			{
				listViewRoutePoints.ScrollIntoView(message.RoutePoint);
			}
		}

		/// <summary>
		/// Sends the list's current selection again whenever the slider moves; nothing is sent
		/// while DataContext is null or no item is selected.
		/// </summary>
		private void OnSliderPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (DataContext != null)
			{
				if (listViewRoutePoints.SelectedItem != null)
				{
					var message = new SelectedRoutePointChangedMessage((EditGpxRoutePointViewModel)listViewRoutePoints.SelectedItem);
					Messenger.Default.Send(message);
				}
			}
		}

		private void OnCalculatedRouteScrolled(object sender, MouseWheelEventArgs e)
		{
			Helpers.ComboBoxHelper.ScrollToNearestItem(sender, e);
		}

		private void OnTimeTypeScrolled(object sender, MouseWheelEventArgs e)
		{
			Helpers.ComboBoxHelper.ScrollToNearestItem(sender, e);
		}

		/// <summary>
		/// Sizes each MenuItem by UIZoomFactor just before the menu opens; with a factor of 1.5 an
		/// item gets height 45 and font size 36. Entries that are not MenuItems are skipped, and
		/// any failure is only written to Trace.
		/// </summary>
		private void OnButtonPauseContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				foreach (MenuItem mi in ((Button)sender).ContextMenu.Items.OfType<MenuItem>())
				{
					mi.Height = 30 * Properties.Settings.Default.UIZoomFactor;
					mi.VerticalAlignment = VerticalAlignment.Center;
					mi.FontSize = 24 * Properties.Settings.Default.UIZoomFactor;

					if (mi.Icon is TextBlock icon)
					{
						icon.FontSize = 24 * Properties.Settings.Default.UIZoomFactor;
						icon.Margin = new Thickness(0, 0, 0, 2);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteEditorView.OnButtonPauseContextMenuOpening failed: {ex}", "Error");
			}
		}

		private void listViewRoutePoints_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			startPoint = e.GetPosition(null);
		}

		/// <summary>
		/// Walks up the visual tree from current, including current itself, and returns the first
		/// element of type T, or null once the root is passed.
		/// </summary>
		private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
		{
			do
			{
				if (current is T)
					return (T)current;
				current = VisualTreeHelper.GetParent(current);
			}
			while (current != null);
			return null;
		}

		private void listViewRoutePoints_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				Point mousePos = e.GetPosition(null);
				Vector diff = startPoint - mousePos;

				// For example, with a horizontal threshold of 4, a move from X 100 to X 103 gives
				// an absolute difference of 3 and starts no drag.
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						var listView = sender as ListView;
						var listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);

						if (listViewItem == null) return;

						// Get the data object from the ListViewItem
						var task = (EditGpxRoutePointViewModel)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
						if (task == null) return;

						// Initialize the drag & drop operation
						DataObject dragData = new DataObject("EditGpxRoutePointViewModel", task);
						// The data is stored under the format name that the drag handlers check
						// for, and DoDragDrop does not return until the drop or cancel completes.
						DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move | DragDropEffects.Copy);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteEditorView.listViewRoutePoints_MouseMove failed: {ex}", "Error");
			}
		}

		private void listViewRoutePoints_DragEnter(object sender, DragEventArgs e)
		{
			try
			{
				// Refuses the drag when the data lacks that format or the event's Source is not
				// this list; otherwise the default effects stay.
				if (!e.Data.GetDataPresent("EditGpxRoutePointViewModel") || sender != e.Source)
				{
					e.Effects = DragDropEffects.None;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteEditorView.listViewRoutePoints_DragEnter failed: {ex}", "Error");
			}
		}

		private void listViewRoutePoints_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				var list = sender as ListView;
				if (list == null || !e.Data.GetDataPresent("EditGpxRoutePointViewModel")) return;

				// Any drag that carries the format is shown as a move here, and Drop checks the
				// source again.
				e.Effects = DragDropEffects.Move;
				e.Handled = true;

				Behaviors.ListReorder.ZeigeZiehhilfen(list, e);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteEditorView.listViewRoutePoints_DragOver failed: {ex}", "Error");
			}
		}

		private void listViewRoutePoints_DragLeave(object sender, DragEventArgs e)
		{
			Behaviors.ListReorder.BeendeZiehhilfen();
		}

		private void listViewRoutePoints_Drop(object sender, DragEventArgs e)
		{
			try
			{
				// Runs before any early return, so it is called on every drop as well as on
				// DragLeave.
				Behaviors.ListReorder.BeendeZiehhilfen();

				var list = sender as ListView;
				if (list == null || !e.Data.GetDataPresent("EditGpxRoutePointViewModel") || sender != e.Source)
					return;

				var elementDaten = e.Data.GetData("EditGpxRoutePointViewModel") as EditGpxRoutePointViewModel;
				ObservableCollection<EditGpxRoutePointViewModel> quelle = DataContext.Route.RoutePoints;
				int quellIndex = elementDaten != null ? quelle.IndexOf(elementDaten) : -1;
				// If the dropped object is not in RoutePoints, IndexOf gives -1 and the drop is
				// refused.
				if (quellIndex < 0) { e.Effects = DragDropEffects.None; return; }

				int ziel = Behaviors.ListReorder.BerechneZielplatzUnterMaus(list, e, quellIndex, quelle);
				if (ziel < 0) return;   // keine Verschiebung

				e.Effects = DragDropEffects.Move;
				// With five points, moving index 1 to index 3 puts the dragged point at index 3,
				// and the points that were at indexes 2 and 3 move to 1 and 2.
				quelle.Move(quellIndex, ziel);

				// Every listed point that has a calculated route is cleared, not only the moved
				// one.
				list.Items
					.OfType<EditGpxRoutePointViewModel>()
					.Where(p => p.HasCalculatedRoute)
					.ToList()
					.ForEach(p => p.ClearCalculatedRoutes());

				Messenger.Default.Send(new RoutePointMovedMessage(elementDaten, false));
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteEditorView.listViewRoutePoints_Drop failed: {ex}", "Error");
			}
		}



		/// <summary>
		/// Makes the route point of the enclosing ListViewItem the active one; if no item or
		/// matching DataContext is found, ActiveRoutePoint is left as it is.
		/// </summary>
		private void OnCalculatedRouteGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                var listViewItem = Helpers.VisualTreeHelperEx.FindAncestor(sender as ComboBox, typeof(ListViewItem));
                if (((listViewItem as ListViewItem)?.DataContext is EditGpxRoutePointViewModel routePoint))
                {
                    DataContext.ActiveRoutePoint = ((listViewItem as ListViewItem).DataContext as EditGpxRoutePointViewModel);
                }
            }

        }

        private void OnCalculatedRouteLostFocus(object sender, RoutedEventArgs e)
        {
            DataContext.ActiveRoutePoint = null;
        }

        private void OnCalculatedRouteMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                var listViewItem = Helpers.VisualTreeHelperEx.FindAncestor(sender as ComboBox, typeof(ListViewItem));
                if (((listViewItem as ListViewItem)?.DataContext is EditGpxRoutePointViewModel routePoint))
                {
                    DataContext.ActiveRoutePoint = ((listViewItem as ListViewItem).DataContext as EditGpxRoutePointViewModel);
                }
            }
        }

        /// <summary>
        /// Clears the point just as losing focus does, regardless of which handler set it.
        /// </summary>
        private void OnCalculatedRouteMouseLeave(object sender, MouseEventArgs e)
        {
            DataContext.ActiveRoutePoint = null;
        }
    }
}
