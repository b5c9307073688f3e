namespace DorsaTia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using DorsaTia.Commands;
    using DorsaTia.Extensions;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Interaction logic for JumpStartDownloadView.xaml.
    /// </summary>
    public partial class JumpStartDownloadView : Window
    {
        /// <summary>
        /// Register toggle full-screen command.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// Is FullScreen dependancy property.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(
            nameof(IsFullScreen),
            typeof(bool),
            typeof(JumpStartDownloadView),
            new PropertyMetadata(false));

#pragma warning disable SA1411 // Attribute constructors must not use parameterless overloads
        /// <summary>
        /// Register full-screen command.
        /// </summary>
        private ICommand fullScreenCommand;

        /// <summary>
        /// Register quit full-screen command.
        /// </summary>
        private ICommand quitFullScreenCommand;

        /// <summary>
        /// Register close command.
        /// </summary>
        private ICommand closeCommand;
#pragma warning restore SA1411 // Attribute constructors must not use parameterless overloads

        /// <summary>
        /// Initializes a new instance of the <see cref="JumpStartDownloadView"/> class.
        /// </summary>
        public JumpStartDownloadView()
        {
            // Elements must exist before the zoom factor is applied to them.
            this.InitializeComponent();

            // Set zoom factor
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);

            // Register event handler for display-settings changed
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Called when the window has closed.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnClosed(EventArgs e)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Gets the full screen command.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                // Created lazily once; CanExecute makes full screen available only while the
                // window is not already full screen.
                return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => this.ExecuteFullScreenCommand(), () =>
                  {
                      return !this.IsFullScreen;
                  }));
            }
        }

        /// <summary>
        /// Gets the quit full screen command.
        /// </summary>
        public ICommand QuitFullScreenCommand
        {
            get
            {
                // Available only in full-screen mode, the mirror of the full-screen command.
                return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () =>
                  {
                      return this.IsFullScreen;
                  }));
            }
        }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Always executable.
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () =>
                {
                    return true;
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether set window to full-screen.
        /// </summary>
        public bool IsFullScreen
        {
            // Kept in step with the window state by the resize handler, so it is not only set by
            // the commands.
            get => (bool)this.GetValue(IsFullScreenProperty);
            set => this.SetValue(IsFullScreenProperty, value);
        }

        /// <summary>
        /// Gets or sets the data context.
        /// </summary>
        public new JumpStartDownloadViewModel DataContext
        {
            get => (JumpStartDownloadViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        /// <summary>
        /// Execute the full screen command to set full screen mode.
        /// </summary>
        private void ExecuteFullScreenCommand()
        {
            // The flag is set first because the position manager is passed the new state.
            this.IsFullScreen = true;

            // Set position
            Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        /// <summary>
        /// Execute the quit full creen command to quit the full-screen mode.
        /// </summary>
        private void ExecuteQuitFullScreenCommand()
        {
            // Restoring to Normal raises SizeChanged, which recomputes the flag from the window
            // state.
            this.IsFullScreen = false;
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Toggles the full-screen mode using a executed routed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The executed event args.</param>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Bound to F11 through the routed command; flips the flag and lets the position
            // manager place the window to match.
            this.IsFullScreen = !this.IsFullScreen;

            // Set position
            Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        /// <summary>
        /// Execute the close command.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // Closing while shown as a dialog leaves DialogResult unset, so the caller sees false.
            this.Close();
        }

        /// <summary>
        /// Called when the screen resolution is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The subscription is removed when the window closes.
            this.FitToScreen();
        }

        /// <summary>
        /// Called when the preview mouse left button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drag is allowed from the background grid, the window, or the list area's dock panel,
            // but not from controls inside them.
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                this.DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                this.DragMove();
            }

            // Separate check so the dock panel behind the list also acts as a drag handle.
            if ((e.Source as DockPanel)?.Name == "backgroundDockPanel")
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Called when the window size was changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Any resize recomputes full-screen state: only a maximised window counts as full
            // screen.
            this.IsFullScreen = this.WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Called when the window has loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The gesture is added to a static command on each load, so opening the window twice
            // adds F11 twice to the shared list.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            // Resize and position the window
            this.FitToScreen();

            // Resize in zoomed mode
            if (MainViewModel.Current.UIZoomFactor > 0.5 && MainViewModel.Current.UIZoomFactor < 3)
            {
                // Only zoom factors strictly between 0.5 and 3 enlarge the window; e.g. a 600 by
                // 400 window at 1.5 becomes 900 by 600.
                this.Width = this.ActualWidth * MainViewModel.Current.UIZoomFactor;
                this.Height = this.ActualHeight * MainViewModel.Current.UIZoomFactor;
            }

            // Set actions
            if (this.DataContext != null && this.DataContext.CloseAction == null)
            {
                // An existing close action is kept, so the first view to load owns it.
                this.DataContext.CloseAction = () =>
                {
                    // Guarded so a close request after the window is hidden does not touch
                    // DialogResult on a window no longer shown.
                    if (this.IsVisible)
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                };
            }
        }

        /// <summary>
        /// Called when the window has unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the data context has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The view reference is handed over on every context change, but the old view model
            // keeps its reference.
            if (this.DataContext != null)
            {
                this.DataContext.View = this;
            }
        }

        /// <summary>
        /// Called when the visiblility has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when mouse is double clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks in the top 40 units, the title area, toggle full screen; elsewhere
            // they are marked handled so they reach no further.
            if (e.GetPosition(this).Y < 40)
            {
                if (this.IsFullScreen)
                {
                    this.IsFullScreen = false;
                    this.WindowState = WindowState.Normal;
                }
                else
                {
                    this.IsFullScreen = true;

                    // Set position
                    Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
                }
            }
            else
            {
                e.Handled = true;
            }

            // Forces the full-screen commands to refresh CanExecute, since the flag changed
            // outside the command system.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
