namespace DorsaTia.Views
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Microsoft.Win32;

	using DorsaTia.Extensions;
	using DorsaTia.ViewModels;

	/// <summary>
	///   The routing profile edit dialog.
	/// </summary>
	public partial class RoutingProfileEditView
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="RoutingProfileEditView" /> class.
		/// </summary>
		public RoutingProfileEditView()
		{
			this.InitializeComponent();

			// Zoom is applied before the window is shown so the first layout already uses it.
			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
			// A resolution change refits the dialog while it stays open; the handler is
			// removed when the window closes.
			SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
			this.Closed += (s, args) => SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
		}

		#region  Public properties - -------------------------------------------------------
		/// <summary>
		///   Access ViewModel.
		/// </summary>
		public new RoutingProfileEditViewModel DataContext
		{
			get => (RoutingProfileEditViewModel)base.DataContext;
		  set => base.DataContext = value;
		}

		#endregion // Public properties -----------------------------------------------------

		#region  Private members - ---------------------------------------------------------

		/// <summary>
		///   User has changed resolution.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   Event arguments.
		/// </param>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			this.FitToScreen();
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="RoutingProfileEditView" />
		///   control.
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
				// Fitting waits for Loaded because the window needs its measured size to be placed
				// on screen.
				this.FitToScreen();
			}
			catch (Exception ex)
			{
				CustomControls.MessageBoxEx.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		///   Handles the MouseLeftButtonDown event of the window.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   The <see cref="MouseButtonEventArgs" /> instance containing the event data.
		/// </param>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging starts only when the click lands on the root grid or window background, so
			// clicks on buttons and inputs keep their behavior.
			var sourceGrid = e.Source as Grid;
			if (sourceGrid?.Name == "layoutRoot")
			{
				this.DragMove();
				return;
			}

			var sourceView = e.Source as Window;
			if (sourceView?.Name == "this")
			{
				this.DragMove();
			}
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.DataContextChanged" /> event of the <see cref="RoutingProfileEditView" />
		///   control.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.
		/// </param>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.DataContext != null)
			{
				// The view model gets a back reference to this window each time a non-null context
				// is assigned; a null context leaves the old reference in place.
				this.DataContext.View = this;
			}
		}

		#endregion // Private members --------------------------------------------------------
	}
}
