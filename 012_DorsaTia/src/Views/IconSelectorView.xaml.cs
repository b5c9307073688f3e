/*
 * Code-behind for a modal icon selection window that reports its outcome through DialogResult. OK,
 * the Accept command bound to Enter, and the view model's ConfirmSelection action give true, while
 * Cancel and the Escape-bound Cancel command give false. On load it applies the saved UI zoom and
 * installs ConfirmSelection only when the view model has none. Each data-context change gives the
 * new view model a reference back to the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// IconSelectorView.xaml 的交互逻辑
	/// </summary>
	public partial class IconSelectorView : Window
	{
		public static RoutedCommand AcceptCommand = new RoutedCommand();
		public static RoutedCommand CancelCommand = new RoutedCommand();

		public IconSelectorViewModel DataContext
		{
			get { return (IconSelectorViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public IconSelectorView()
		{
			InitializeComponent();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		private void ExecuteAcceptCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			DialogResult = true;
			this.Close();
		}

		private void ExecuteCancelCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Any exception during setup is shown in an error message box instead of propagating
			// out of the Loaded handler.
			try
			{
				AcceptCommand.InputGestures.Add(new KeyGesture(Key.Enter));
				CancelCommand.InputGestures.Add(new KeyGesture(Key.Escape));

				// scale the contents of the view
				this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

				// assign the desired action from the view model
				if (DataContext != null && DataContext.ConfirmSelection == null)
				{
					DataContext.ConfirmSelection = new Action(() =>
					{
						if (IsVisible)
						{
							this.DialogResult = true;
							this.Close();
						}
					});
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}

		}
		/// <summary>
		/// Only presses whose source is the root grid or the window itself start a drag, so presses
		/// on child controls keep their own behaviour.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.Source as Grid)?.Name == "layoutRoot")
				this.DragMove();
			else if ((e.Source as Window)?.Name == "this")
				this.DragMove();
		}
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext != null)
				DataContext.View = this;
		}
	}
}
