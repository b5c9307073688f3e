/*
 * Code-behind for a modal icon picker that reports its outcome through DialogResult. The OK
 * buttons, the Accept command and the view model's ConfirmSelection action set it to true, while
 * the Cancel buttons and the Cancel command set it to false. On load it binds Enter and Escape to
 * those static commands, applies the saved UI zoom, and installs ConfirmSelection if the view
 * model has none. Each data-context change gives the new view model a reference back to this
 * window, and clicking a colour swatch passes its fill to the view model as the icon foreground or
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// FontAwesomeView.xaml 的交互逻辑
	/// </summary>
	public partial class FontAwesomeView : Window
	{
		/// <summary>
		/// Static, so these commands and their key gestures are shared by every instance of this
		/// window.
		/// </summary>
		public static RoutedCommand AcceptCommand = new RoutedCommand();
		public static RoutedCommand CancelCommand = new RoutedCommand();

		public FontAwesomeViewModel DataContext
		{
			get { return (FontAwesomeViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public FontAwesomeView()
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
						// The IsVisible check makes the action do nothing once the window is
						// hidden or closed.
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

		private void ChooseBrushColor(object sender, MouseButtonEventArgs e)
		{
			// The sender must be an Ellipse filled with a SolidColorBrush, because any other fill
			// makes the cast throw.
			Ellipse selectedBrush = (Ellipse)sender;
			DataContext.SetIconForeground((SolidColorBrush)selectedBrush.Fill);
		}
		private void ChooseBackgroundBrushColor(object sender, MouseButtonEventArgs e)
		{
			Ellipse selectedBrush = (Ellipse)sender;
			DataContext.SetIconBackground((SolidColorBrush)selectedBrush.Fill);

		}
	}
}
