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
	///   The vehicle edit dialog.
	/// </summary>
	public partial class VehicleEditView
	{
		/// <summary>
		/// These commands are static and shared by every instance of the dialog, bound through the
		/// CommandBindings in the XAML.
		/// </summary>
		public static RoutedCommand AcceptCommand = new RoutedCommand();
		public static RoutedCommand CancelCommand = new RoutedCommand();

		/// <summary>
		///   Initializes a new instance of the <see cref="VehicleEditView" /> class.
		/// </summary>
		public VehicleEditView()
		{
			this.InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
			// The static event would hold this window after it closes, so the handler is
			// unsubscribed on close.
			SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
			this.Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
		}

		#region  Public properties - -------------------------------------------------------
		/// <summary>
		///   Access ViewModel.
		/// </summary>
		public new VehicleEditViewModel DataContext
		{
			get => (VehicleEditViewModel)base.DataContext;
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

		// ReSharper disable once InconsistentNaming
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult already closes a window shown with ShowDialog; the extra Close
			// covers a window shown modelessly.
			this.DialogResult = true;
			this.Close();
		}

		// ReSharper disable once InconsistentNaming
		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		// ReSharper disable once UnusedMember.Local
		private void ExecuteAcceptCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Enter accepts the dialog through the Return gesture added in OnLoaded.
			this.DialogResult = true;
			this.Close();
		}

		// ReSharper disable once UnusedMember.Local
		private void ExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="VehicleEditView" />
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
				this.FitToScreen();
				// Gestures go into the static commands on every load, so each opened dialog adds
				// another duplicate Return and Escape gesture.
				AcceptCommand.InputGestures.Add(new KeyGesture(Key.Return));
				CancelCommand.InputGestures.Add(new KeyGesture(Key.Escape));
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
			var sourceGrid = e.Source as Grid;
			if (sourceGrid?.Name == "layoutRoot")
			{
				this.DragMove();
				return;
			}

			var sourceView = e.Source as Window;
			// The window is matched by its XAML name "this", so renaming it in the XAML stops
			// dragging on the window surface.
			if (sourceView?.Name == "this")
			{
				this.DragMove();
			}
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.DataContextChanged" /> event of the <see cref="VehicleEditView" />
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
				this.DataContext.View = this;
			}
		}

		#endregion // Private members --------------------------------------------------------
	}
}
