using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaktionslogik für OnlineManagementView.xaml
    /// </summary>
    public partial class OnlineManagementView : Window
    {
        #region Properties

        // The command for toggling full screen.
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        // The dependency property for IsFullScreen.
        public static readonly DependencyProperty IsFullScreenProperty =
            DependencyProperty.Register("IsFullScreen", typeof(bool),
                typeof(OnlineManagementView), new PropertyMetadata(false));

        /// <summary>
        /// Gets the full screen command.
        /// </summary>
        /// <value>The full screen command.</value>
        public ICommand FullScreenCommand
        {
            get
            {
                // Created once on first read and then reused; the can-execute check makes this
                // command usable only while the window is not in full screen.
                return fullScreenCommand
                    ??
                    (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => { return !IsFullScreen; }));
            }
        }

        /// <summary>
        /// Executes the full screen command.
        /// </summary>
        /// <remarks>When the command gets executed the 
        ///  view switches to full screen. To restore use the command ToggleFullScreenCommand.</remarks>
        private void ExecuteFullScreenCommand()
        {
            // The flag is set before the position manager is called, so the manager always
            // receives the new mode.
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        // The command for switching to full screen.
        private ICommand fullScreenCommand;

        /// <summary>
        /// Gets the quit full screen command.
        /// </summary>
        /// <value>The quit full screen command.</value>
        public ICommand QuitFullScreenCommand
        {
            get
            {
                // The counterpart of FullScreenCommand: it is usable only while IsFullScreen is
                // true, so the two bound commands are never both enabled.
                return quitFullScreenCommand
                    ??
                    (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => { return IsFullScreen; }));
            }
        }

        /// <summary>
        /// Executes the quit full screen command.
        /// </summary>
        /// <remarks>When the command gets executed the view
        /// switches back to window mode.</remarks>
        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        /// <summary>
        /// Executes the toggle full screen command.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        /// <remarks>When the command gets executed the approprate view switches
        /// its mode between full screen and window mode.</remarks>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // F11 and the command both flip the current state instead of forcing one mode, so the
            // same gesture enters and leaves full screen.
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        // The command for quitting full screen.
        private ICommand quitFullScreenCommand;

        /// <summary>
        /// Gets/sets if the view is in full screen mode.
        /// </summary>
        /// <value><c>true</c> if the view is in e full screen mode; otherwise, <c>false</c>.</value>
        public bool IsFullScreen
        {
            get
            {
                // Backed by IsFullScreenProperty so bindings and the can-execute checks of the two
                // commands can observe changes; the default is false.
                return (bool)GetValue(IsFullScreenProperty);
            }
            set
            {
                SetValue(IsFullScreenProperty, value);
            }
        }

        /// <summary>
        /// Hides the inherited DataContext with a typed cast; reading it throws
        /// InvalidCastException if another type was assigned.
        /// </summary>
        new public OnlineManagementViewModel DataContext
        {
            get { return ((OnlineManagementViewModel)base.DataContext); }
            set { base.DataContext = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineManagementView"/> class.
        /// </summary>
        public OnlineManagementView()
        {
            InitializeComponent();
            // The scale is applied once from the saved setting here; later changes arrive through
            // UIZoomFactorChangedMessage.
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

            // handle screen size change
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        /// <remarks>This method makes sure the window is opened only once.</remarks>
        public new void Show()
        {
            try
            {
                // make sure we open the window only once
                if (!WindowObserver.Current.Contains(this))
                {
                    // The window is registered before base.Show, so a second call while it is open
                    // activates the existing window instead of opening it again.
                    WindowObserver.Current.Add(this);
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow(this);
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so Show never throws to its caller.
                System.Diagnostics.Trace.WriteLine(string.Format("OnlineManagementView.Show failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Handles the DisplaySettingsChanged event of the SystemEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// Raises the Closed event and detaches from system display events.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Call drag move.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only from the layout root, the window itself or a DockPanel; clicks
            // on other controls keep their normal behaviour.
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
            else if (e.Source is System.Windows.Controls.DockPanel)
            {
                DragMove();
            }
        }

        #region Event handler

        /// <summary>
        /// Raised when the tool window is loaded.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The view is handed to the view model first, when one is assigned.
            if (DataContext != null)
            {
                DataContext.View = this;
            }

            // The F11 gesture is added to a static command on every load, so each load appends
            // another identical gesture.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            this.FitToScreen();
            if (DataContext != null)
            {
                // The restored position decides the initial mode, overriding the default of false.
                IsFullScreen = DataContext.RestoreWindowPosition();
                // An existing close action is kept; the lambda is only set when none was assigned.
                if (DataContext.CloseAction == null)
                {
                    DataContext.CloseAction = () =>
                    {
                        // check if window is open because every view may have a close action 
                        if (IsVisible == false)
                        {
                            // Close is skipped for a hidden window because every view may share
                            // the close action.
                            return;
                        }
                        Close();
                    };
                }
            }

            // Registered on load and removed again in OnUnloaded, so a closed window stops
            // receiving zoom changes.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        /// <summary>
        /// Raised when the tool window is unloaded.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        /// <summary>
        /// Called when [UI zoom factor changed].
        /// </summary>
        /// <param name="message">The UI zoom factor changed message.</param>
        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// Raised when the size of the window has been changed.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Any resize re-derives the flag from the window state, so maximizing or restoring by
            // other means keeps IsFullScreen in step.
            IsFullScreen = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.MouseDoubleClick" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double clicks in the top 40 units toggle full screen; the rest are marked
            // handled so the window does not react further.
            if (e.GetPosition(this).Y < 40)
            {
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [mouse enter].
        /// </summary>
        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The override applies to the whole application until OnMouseLeave resets it to the
            // arrow.
            Mouse.OverrideCursor = Cursors.SizeNS;
        }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion
    }
}
