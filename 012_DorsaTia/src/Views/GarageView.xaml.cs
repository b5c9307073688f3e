namespace DorsaTia.Views
{
	using System;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Media;

	using DorsaTia.Extensions;
	using DorsaTia.Helpers;
	using DorsaTia.ViewModels;

	/// <summary>
	///   Garage view.
	/// </summary>
	public partial class GarageView
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="GarageView" /> class.
		/// </summary>
		public GarageView()
		{
			this.InitializeComponent();
		}

		#region  Public properties - -------------------------------------------------------
		/// <summary>
		///   Access ViewModel.
		/// </summary>
		public new GarageViewModel DataContext
		{
			get => (GarageViewModel)base.DataContext;
		  set => base.DataContext = value;
		}
		#endregion // Public properties -----------------------------------------------------

		#region  Private members - ---------------------------------------------------------

		/// <summary>
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="GarageView" /> control.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   The <see cref="RoutedEventArgs" /> instance containing the event data.
		/// </param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				var screen = WpfScreen.GetScreenFrom(MainViewModel.GetMainWindow());
				// Converts device pixels to WPF device-independent units; at 144 DPI scaling is
				// 1.5, so a 2880 px wide screen gives width 1920.
				double scaling = screen.DpiX / 96.0;
				double width = screen.DeviceBounds.Width / scaling;
				double height = screen.DeviceBounds.Height / scaling;

				// Check if the window size is larger then the screen height or width - apply additional scaling
				if (((width * 0.75) < (this.ActualWidth * Properties.Settings.Default.UIZoomFactor)) || ((height * 0.75) < (this.ActualHeight * Properties.Settings.Default.UIZoomFactor)))
				{
					// The padding (200 wide, 400 high) leaves room around the view; e.g. width
					// 1920, ActualWidth 1400, zoom 1.0 gives 1920 / 1600 = 1.2.
					double targetWidth = width / ((this.ActualWidth + 200) * Properties.Settings.Default.UIZoomFactor);
					double targetHeight = height / ((this.ActualHeight + 400) * Properties.Settings.Default.UIZoomFactor);
					// The smaller ratio is used on both axes so the aspect ratio is kept and both
					// dimensions fit.
					if (targetWidth < targetHeight)
					{
						this.LayoutTransform = new ScaleTransform(targetWidth, targetWidth);
					}
					else
					{
						this.LayoutTransform = new ScaleTransform(targetHeight, targetHeight);
					}
				}
				else
				{
					this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
				}
			}
			catch (Exception ex)
			{
				// Failures are only traced, so a layout problem leaves the view unscaled rather
				// than stopping the load.
				Trace.WriteLine($"GarageView.OnLoaded failed: {ex}", "Error");
			}
		}

		#endregion // Private members --------------------------------------------------------
	}
}
