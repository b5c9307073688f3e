namespace DorsaTia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CustomControls;
    using Extensions;
    using DorsaTia;
    using ViewModels;
    using GalaSoft.MvvmLight.Messaging;
    using DorsaTia.VideoPlayer.Messages;
    using DorsaTia.Managers;
    using DorsaTia.Commands;
    using static DorsaTia.Managers.WindowPositionManager;

    /// <summary>
    /// Interaction logic for JumpStartView.xaml
    /// </summary>
    public partial class JumpStartView : Window, IDisposable
    {
        /// <summary>
        /// The FullScreenCommand
        /// </summary>
        private ICommand fullScreenCommand;

        /// <summary>
        /// The QuitFullScreenCommand
        /// </summary>
        private ICommand quitFullScreenCommand;

        /// <summary>
        /// The close window command.
        /// </summary>
        private ICommand closeCommand;


        /// <summary>
        /// The ToggleFullScreenCommand
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// This releases the embedded video player. The window stays usable as a WPF object
        /// afterwards, but the player reference is null.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.Collect();
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call makes repeated Dispose calls harmless, because the
                // field is cleared after the first one.
                this.videoPlayerView?.Dispose();
                this.videoPlayerView = null;
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            }
        }

        /// <summary>
        /// Gets the FullScreenCommand
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                // The command is created lazily once. It can run only while not full screen, which
                // keeps it mutually exclusive with QuitFullScreenCommand.
                return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
            }
        }

        /// <summary>
        /// Executes the FullScreen command.
        /// </summary>
        private void ExecuteFullScreenCommand()
        {
            this.IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        /// <summary>
        /// Gets the QuitFullScreenCommand
        /// </summary>
        public ICommand QuitFullScreenCommand
        {
            get
            {
                return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
            }
        }

        /// <summary>
        /// Executes the QuitFullScreen command.
        /// </summary>
        private void ExecuteQuitFullScreenCommand()
        {
            this.IsFullScreen = false;
            // The window is restored to Normal before repositioning, so a maximized state cannot
            // override the non-full-screen bounds.
            this.WindowState = WindowState.Normal;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        /// <summary>
        /// Executes the ToggleFullScreen command.
        /// </summary>
        /// <param name="sender">The object that called the command.</param>
        /// <param name="e">The event arguments.</param>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // This flips the flag only. The position manager then applies the matching bounds for
            // the new state.
            this.IsFullScreen = !this.IsFullScreen;

            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        /// <summary>
        /// Gets the CloseCommand
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));
            }
        }

        /// <summary>
        /// Executes the CloseCommand
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // The current bounds are stored before closing, so the next JumpStartView opens in the
            // same place and mode.
            WindowPositionManager.Current.UpdateWindowPosition(this, this.IsFullScreen);
            this.Close();
        }

        /// <summary>
        /// Identifies the IsFullScreen dependency property
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty =
            DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(JumpStartView), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsFullScreen property.  This dependency property 
        /// indicates whether the window is in full screen mode.
        /// </summary>
        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view model which holds the view data.
        /// </summary>
        public JumpStartViewModel DataContext
        {
            get
            {
                return (JumpStartViewModel)base.DataContext;
            }

            set
            {
                base.DataContext = value;
            }
        }

        /// <summary>
        /// This is true only when a view model exists and it has a selected tutorial. A null
        /// DataContext yields false instead of throwing.
        /// </summary>
        public bool HasTutorial
        {
            get
            {
                return this.DataContext?.SelectedTutorial != null;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public JumpStartView()
        {
            this.InitializeComponent();
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            // SystemEvents is static, so this handler stays attached for as long as the
            // subscription exists.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            this.Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Called when the display settings change.
        /// </summary>
        /// <param name="sender">The event that invoked this function.</param>
        /// <param name="e">Unused event arguments.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Refits the window when monitors or resolution change, so it does not end up
            // off-screen.
            this.FitToScreen();
        }

        /// <summary>
        /// Called when the mouse is clicked on the window movement panel.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((e.Source as Grid)?.Name == this.layoutRoot.Name)
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == this.@this.Name)
            {
                this.DragMove();
            }
            else if ((e.Source as DockPanel)?.Name == this.backgroundDockPanel.Name)
            {
                this.DragMove();
            }
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Full-screen state is derived from the window state. Any resize while not maximized
            // clears IsFullScreen, and maximizing sets it.
            this.IsFullScreen = this.WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Called when the window is loaded.
        /// </summary>
        /// <param name="sender">The object that called this function.</param>
        /// <param name="e">The event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // F11 is bound to the shared static command, so the gesture works in any
            // JumpStartView.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
            this.FitToScreen();
            // The zoom is applied only when it lies strictly between 0.5 and 3.0. For example, an
            // actual width of 800 at zoom 1.5 becomes 1200.
            if (MainViewModel.Current.UIZoomFactor > 0.5 && MainViewModel.Current.UIZoomFactor < 3.0)
            {
                this.Width = this.ActualWidth * MainViewModel.Current.UIZoomFactor;
                this.Height = this.ActualHeight * MainViewModel.Current.UIZoomFactor;
            }

            if (this.DataContext != null)
            {
                // The default close action stops playback before closing, so audio does not
                // continue after the window goes away.
                if (this.DataContext.CloseAction == null)
                {
                    this.DataContext.CloseAction = () =>
                    {
                        if (this.IsVisible == true)
                        {
                            // The player is addressed by the name "VideoPlayerView", which must
                            // match the name the player listens for.
                            Messenger.Default.Send<VideoPlayerMessage>(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Stop));
                            this.Close();
                        }
                    };
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Playback is also stopped on unload, which covers closes that bypass CloseAction,
            // such as the Close button.
            Messenger.Default.Send<VideoPlayerMessage>(new VideoPlayerMessage("VideoPlayerView", VideoPlayerCommandEnum.Stop));
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The view model gets a back-reference on every context change, so it always
                // points at this window.
                this.DataContext.View = this;
            }
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The player is told when the window is shown or hidden, so it can react without
            // holding a reference to the window.
            Messenger.Default.Send<VideoPlayerVisibleChangedMessage>(new VideoPlayerVisibleChangedMessage("VideoPlayerView", (bool)e.NewValue));
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);

            // Only double-clicks in the 40-pixel top row toggle full screen, matching the first
            // row's height. Clicks below it are swallowed so the video area does not react.
            if (point.Y >= 40)
            {
                e.Handled = true;
                return;
            }

            this.IsFullScreen = !this.IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
    }
}
