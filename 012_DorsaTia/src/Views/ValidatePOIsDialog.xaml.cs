namespace DorsaTia.Views
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	using Microsoft.Win32;

	using DorsaTia.Extensions;
	using DorsaTia.ViewModels;

	/// <summary>
	///   Interaction logic for ValidatePOIsDialog.xaml
	/// </summary>
	public partial class ValidatePOIsDialog
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="ValidatePOIsDialog" /> class.
		/// </summary>
		public ValidatePOIsDialog()
		{
			this.InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
			// Like the other dialogs, it unsubscribes from the static display event when it
			// closes.
			SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
			this.Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
		}

		#region  Public properties - -------------------------------------------------------
		/// <summary>
		///   Access ViewModel.
		/// </summary>
		public new ValidatePOIsDialogViewModel DataContext
		{
			get => (ValidatePOIsDialogViewModel)base.DataContext;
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
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="ValidatePOIsDialog" />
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
			// Unlike VehicleEditView, fitting here happens before the view model receives its view
			// reference.
			this.FitToScreen();

			if (this.DataContext != null)
			{
				this.DataContext.View = this;
			}

			// Only an empty CloseAction is filled in, so one set by the view model is kept.
			if (this.DataContext != null && this.DataContext.CloseAction == null)
			{
				this.DataContext.CloseAction = () =>
				{
					// DialogResult may only be set on a visible window shown with ShowDialog, so
					// the check prevents closing twice.
					if (this.IsVisible)
					{
						// A close requested by the view model always counts as acceptance; Cancel
						// is the only path that returns false.
						this.DialogResult = true;
						this.Close();
					}
				};
			}
		}

		/// <summary>
		///   Handle the cancel button click.
		/// </summary>
		/// <param name="sender">
		///   The source of the event.
		/// </param>
		/// <param name="e">
		///   Event arguments.
		/// </param>
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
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
			var sourceGrid = e.Source as System.Windows.Controls.Grid;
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
		#endregion // Private members --------------------------------------------------------
	}
}
