using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.ViewModels;
using DorsaTia.Managers;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using GalaSoft.MvvmLight.Messaging;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Represents the RoutingOverlaysView view.
    /// </summary>
    /// <seealso cref="Window" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class RoutingOverlaysView : Window
    {
        /// <summary>
        /// Set only by OnResized: true while the window is narrower than 800 units.
        /// </summary>
        public static readonly DependencyProperty IsTinyModeProperty =
             DependencyProperty.Register(
                 nameof(IsTinyMode),
                 typeof(bool),
                 typeof(RoutingOverlaysView),
                 new PropertyMetadata(false));

        public bool IsTinyMode
        {
            get { return (bool)GetValue(IsTinyModeProperty); }
            set { SetValue(IsTinyModeProperty, value); }
        }

        #region FullScreen

        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        public static readonly DependencyProperty IsFullScreenProperty =
           DependencyProperty.Register(
           nameof(IsFullScreen),
               typeof(bool),
               typeof(RoutingOverlaysView),
               new PropertyMetadata(false));

        #region FullScreenCommand

        /// <summary>
        /// Gets FullScreenCommand command.
        /// Makes window go into Full-Screen mode.
        /// </summary>
        public ICommand FullScreenCommand => fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => !this.IsFullScreen));
        private ICommand fullScreenCommand;
        private void ExecuteFullScreenCommand()
        {
            // The flag is set before SetWindowPosition, which receives the new value.
            this.IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        #endregion FullScreenCommand

        #region QuitFullScreenCommand

        /// <summary>
        /// Gets QuitFullScreenCommand command.
        /// Makes window leave Full-Screen mode.
        /// </summary>
        public ICommand QuitFullScreenCommand => quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
        private ICommand quitFullScreenCommand;
        private void ExecuteQuitFullScreenCommand()
        {
            this.IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        /// <summary>
        /// Handler for ToggleFullScreenCommand; it does the same steps as a double click on the
        /// title area.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.IsFullScreen = !this.IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        #endregion QuitFullScreenCommand

        /// <summary>
        /// Gets or sets a value indicating whether this instance is full screen.
        /// </summary>
        /// <value><c>true</c> if this instance is full screen; otherwise, <c>false</c>.</value>
        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        #endregion FullScreen

        /// <summary>
        /// Gets or set the DataContext.
        /// </summary>
        /// <value>The data context.</value>
        public new RoutingOverlaysViewModel DataContext
        {
            get { return base.DataContext as RoutingOverlaysViewModel; }
            set { base.DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingOverlaysView"/> class.
        /// </summary>
        public RoutingOverlaysView()
        {
            this.InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// A drag starts from the root grid, the window itself or a DockPanel. Unlike the POI
        /// window, text blocks do not start a drag here.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var clickedOnLayoutGrid = (e?.Source as Grid)?.Name == "layoutRoot";
            if (clickedOnLayoutGrid)
            {
                DragMove();
                return;
            }

            var clickedOnWindow = (e?.Source as Window)?.Name == "this";
            if (clickedOnWindow)
            {
                DragMove();
                return;
            }

            if (e.Source is DockPanel)
            {
                DragMove();
                return;
            }
        }

        /// <summary>
        /// Occurs when the window is loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Requires a RoutingOverlaysViewModel as DataContext before the window loads.
            DataContext.View = this;
            this.FitToScreen();

            // The size is scaled only for zoom factors strictly between 0.5 and 3. Example:
            // ActualWidth 600 at zoom 1.5 gives Width 900. This runs after FitToScreen, so the
            // scaled size is not refit here.
            if (MainViewModel.Current.UIZoomFactor > 0.5 && MainViewModel.Current.UIZoomFactor < 3)
            {
                this.Width = this.ActualWidth * MainViewModel.Current.UIZoomFactor;
                this.Height = this.ActualHeight * MainViewModel.Current.UIZoomFactor;
            }

            if (DataContext != null)
            {
                // The return value of RestoreWindowPosition sets the initial full-screen state,
                // after the zoom scaling above.
                this.IsFullScreen = DataContext.RestoreWindowPosition();
                if (DataContext.CloseAction == null)
                {
                    // Closing from the view model hides this window rather than closing it.
                    DataContext.CloseAction = new Action(() => this.Hide());
                }
            }

            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        /// <summary>
        /// Occurs when the window is unloaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        /// <summary>
        /// Called when [UI zoom factor changed].
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// Called when the window size changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // IsFullScreen follows WindowState on every resize, so a resize after a toggle
            // replaces the toggled value with whether the window is maximized.
            this.IsFullScreen = this.WindowState == WindowState.Maximized;
            this.IsTinyMode = this.ActualWidth < 800;
        }

        /// <summary>
        /// Called when [MouseDoubleClick] is raised.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click within the top 40 units of the window toggles full screen.
            // Anywhere else it is marked handled.
            if (e.GetPosition(this).Y < 40)
            {
                this.IsFullScreen = !this.IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
            else
            {
                // Ignore the double click if it happen not in the title bar.
                e.Handled = true;
            }
        }
    }
}
