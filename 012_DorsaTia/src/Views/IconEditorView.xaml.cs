/*
 * Code-behind for a modal icon editor window. On load it applies the saved UI zoom and gives the
 * view model a reference back to the window. If the view model has no ConfirmAction yet, it
 * installs one that closes the window with DialogResult true. Cancel closes the window with false,
 * and dragging the root grid or the window surface moves it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// IconEditorView.xaml 的交互逻辑
	/// </summary>
	public partial class IconEditorView : Window
	{
		public IconEditorViewModel DataContext
		{
			get { return (IconEditorViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public IconEditorView()
		{
			this.InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// scale the contents of the view
			this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

			if (DataContext != null)
			{
				DataContext.View = this;

				// assign actions from the view model
				if (DataContext.ConfirmAction == null)
				{
					DataContext.ConfirmAction = new Action(() =>
					{
						if (IsVisible)
						{
							this.DialogResult = true;
							this.Close();
						}
					});
				}
			}
		}
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.Source as Grid)?.Name == "layoutRoot")
				this.DragMove();
			else if ((e.Source as Window)?.Name == "this")
				this.DragMove();
		}
	}
}
