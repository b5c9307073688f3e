namespace DorsaTia.Views
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	using GalaSoft.MvvmLight.Messaging;

	using DorsaTia.Commands;
	using DorsaTia.Extensions;
	using DorsaTia.Managers;
	using DorsaTia.VideoPlayer.Messages;
	using DorsaTia.ViewModels;

	/// <summary>
	///   Interaction logic for ModalVideoView.xaml
	/// </summary>
	public partial class ModalVideoView : IDisposable
	{
		/// <summary>
		/// Defaults to false; OnResized keeps it in step with the maximized state.
		/// </summary>
		public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(ModalVideoView), new PropertyMetadata(false));

		private ICommand fullScreenCommand;

		#region  Private members - ---------------------------------------------------------
		private ICommand quitFullScreenCommand;

		private ICommand closeCommand;
		public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
		#endregion // Private members --------------------------------------------------------

		#region  Private members - ---------------------------------------------------------
		/// <summary>
		///   Full screen.
		/// </summary>
		public ICommand FullScreenCommand
		{
			get
			{
				// The can-execute check allows entering full screen only while not already in it.
				return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
			}
		}

		/// <summary>
		///   Execute full screen.
		/// </summary>
		private void ExecuteFullScreenCommand()
		{
			this.IsFullScreen = true;
			// The flag is set first because the position manager receives the new state to choose
			// the window placement.
			WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
		}

		/// <summary>
		///   Escape full screen.
		/// </summary>
		public ICommand QuitFullScreenCommand
		{
			get
			{
				return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
			}
		}

		/// <summary>
		///   Execute quit full screen.
		/// </summary>
		private void ExecuteQuitFullScreenCommand()
		{
			this.IsFullScreen = false;
			WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
		}

		/// <summary>
		///   Toggle full screen.
		/// </summary>
		// ReSharper disable once UnusedMember.Local
		private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// F11 flips the state through ToggleFullScreenCommand, unlike the one-way commands
			// above.
			this.IsFullScreen = !this.IsFullScreen;
			WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
		}

		/// <summary>
		///   Close the window.
		/// </summary>
		public ICommand CloseCommand
		{
			get
			{
				return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));
			}
		}

		/// <summary>
		///   Execute close.
		/// </summary>
		private void ExecuteCloseCommand()
		{
			this.Close();
		}
		#endregion // Private members --------------------------------------------------------

		/// <summary>
		///   Gets or sets a value indicating whether this instance is full screen.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is full screen; otherwise, <c>false</c>.
		/// </value>
		public bool IsFullScreen
		{
			get => (bool)this.GetValue(IsFullScreenProperty);
		  set => this.SetValue(IsFullScreenProperty, value);
		}

		#region  Public members - ---------------------------------------------------------
		/// <summary>
		///   Access ViewModel.
		/// </summary>
		public new ModalVideoViewModel DataContext
		{
			get => (ModalVideoViewModel)base.DataContext;
		  set => base.DataContext = value;
		}
		#endregion // Public members --------------------------------------------------------

		/// <summary>
		///   Initializes a new instance of the <see cref="ModalVideoView" /> class.
		/// </summary>
		public ModalVideoView()
		{
			this.InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
			Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
		}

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

		/// <inheritdoc />
		protected override void OnClosed(EventArgs e)
		{
			Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
			base.OnClosed(e);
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
			// Dragging works from the root grid, the window surface and the panel behind the
			// video, but not from the player or the buttons.
			if (e.Source is System.Windows.Controls.Grid sourceListbox && sourceListbox.Name == "layoutRoot")
			{
				this.DragMove();
				return;
			}

			if (e.Source is Window sourceView && sourceView.Name == "this")
			{
				this.DragMove();
				return;
			}

			if (e.Source is System.Windows.Controls.DockPanel sourcePanel && sourcePanel.Name == "backgroundDockPanel")
			{
				this.DragMove();
			}
		}

		/// <summary>
		///   Handle size changes
		/// </summary>
		private void OnResized(object sender, SizeChangedEventArgs e)
		{
			// Maximizing or restoring by any means, such as the title bar, keeps IsFullScreen in
			// line with the window state.
			this.IsFullScreen = this.WindowState == WindowState.Maximized;
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.Loaded" /> event of the <see cref="ModalVideoView" />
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
			// The F11 gesture is added to a static command on every load, so repeated openings
			// build up duplicate gestures.
			ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

			if (this.DataContext != null)
			{
				this.DataContext.View = this;
			}

			// Fitting runs after the view model has its view reference and before the close action
			// is attached.
			this.FitToScreen();

			// An existing CloseAction is kept, so a handler set by the view model or an earlier
			// load is not replaced.
			if (this.DataContext != null && this.DataContext.CloseAction == null)
			{
				this.DataContext.CloseAction = () =>
				{
					// The visibility check stops a second call after the window has closed from
					// removing the player or closing again.
					if (this.IsVisible)
					{
						// The player is told to remove itself before the window closes so playback
						// stops along with it.
						Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Close));
						this.Close();
					}
				};
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// This action may not be called if the user presses X on our title bar, since we just close and dispose the view
			Messenger.Default.Send(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Close));
		}

		/// <summary>
		///   Executes the <see cref="FrameworkElement.DataContextChanged" /> event of the <see cref="ModalVideoView" />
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

		#region IDisposable Support
		/// <summary>
		/// Guards against disposing the player twice when Dispose is called more than once.
		/// </summary>
		private bool disposedValue; // To detect redundant calls

		/// <summary>
		///   Clean up.
		/// </summary>
		/// <param name="disposing">
		///   <c>true</c> if the object is disposing, otherwise <c>false</c>.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				if (disposing)
				{
					// The player is released only on explicit disposal and then dropped so it is
					// not reached again.
					this.videoPlayerView.Dispose();
					this.videoPlayerView = null;
				}

				this.disposedValue = true;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Support
	}
}
