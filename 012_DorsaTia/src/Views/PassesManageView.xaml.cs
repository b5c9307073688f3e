/*
 * Runs a management window whose full-screen state, IsFullScreen, can change four ways:
 * FullScreenCommand, QuitFullScreenCommand, the F11-bound routed ToggleFullScreenCommand and a
 * double click on the title bar. Each path sets IsFullScreen and then asks
 * WindowPositionManager.Current to place the window, while OnResized writes back whether the
 * window ended up maximized. Loading links the view model, restores the saved position and
 * refreshes statistics, and the window follows UI zoom messages only between Loaded and Unloaded.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for PassesManageView.xaml
    /// </summary>
    public partial class PassesManageView : Window
    {
        /// <summary>
        /// Title bar height and the width of the button strip at its right end, in pixels, used to
        /// decide where a double click counts.
        /// </summary>
        private const double TitleBarHeight = 42;
        private const double TitleBarButtonsWidth = 140;
        private ICommand fullScreenCommand = null;
        private ICommand quitFullScreenCommand = null;
        /// <summary>
        /// Static, so its gestures are shared by every instance; OnLoaded adds F11 only when none
        /// exist, which avoids duplicates on later loads.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        public ICommand FullScreenCommand
        {
            get
            {
                // Executable only while not full screen; QuitFullScreenCommand is its mirror and
                // requires full screen.
                return fullScreenCommand ?? (fullScreenCommand = new DorsaTia.Commands.CommandHandler(() => ExecuteFullScreenCommand(), () => !IsFullScreen));
            }
        }

        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;
            Managers.WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ?? (quitFullScreenCommand = new DorsaTia.Commands.CommandHandler(() => ExecuteQuitFullScreenCommand(), () => IsFullScreen));
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            Managers.WindowPositionManager.Current.SetWindowPosition(this, false);
        }

        /// <summary>
        /// Handler with the routed-command signature; flips the state instead of setting it, so one
        /// key press both enters and leaves full screen.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            Managers.WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public static readonly DependencyProperty IsFullScreenProperty =
        DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(PassesManageView), new PropertyMetadata(false));

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        public ViewModels.PassesManageViewModel DataContext
        {
            get { return (ViewModels.PassesManageViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public PassesManageView()
        {
            InitializeComponent();
            Extensions.WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ToggleFullScreenCommand.InputGestures.Count == 0)
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            if (DataContext != null)
            {
                DataContext.View = this;

                // View is assigned first, then the flag returned while restoring the saved
                // position becomes the starting full-screen state.
                IsFullScreen = DataContext.RestoreWindowPosition();

                DataContext.RefreshStatistics();
            }

            // Registered with this window as recipient, so the Unregister call in OnUnloaded
            // removes exactly this subscription.
            Messenger.Default.Register<Messages.UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<Messages.UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(DorsaTia.Messages.UIZoomFactorChangedMessage message)
        {
            Extensions.WindowExtensions.SetScaleFactor(this, this, message.UIZoomFactor);
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Keeps IsFullScreen in step with the maximized state after every resize, whatever
            // caused it.
            IsFullScreen = (WindowState == WindowState.Maximized);
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Ignore the double click if it happened outside the title bar or inside the buttons area
            Point pointToWindow = e.GetPosition(this);
            if (pointToWindow.Y >= TitleBarHeight)
            {
                e.Handled = true; //don't fullscreen if out of title
                return;
            }
            if (pointToWindow.X > this.ActualWidth - TitleBarButtonsWidth)
            {
                e.Handled = true; //don't fullscreen if on buttons
                return;
            }

            // Reached only above Y 42 and left of the button strip; in a 1000-wide window, for
            // example, X must be at most 860.
            IsFullScreen = !IsFullScreen;
            Managers.WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid && ((Grid)e.Source).Name == "layoutRoot")
            {
                DragMove();
            }
            else if (e.Source is DockPanel)
            {
                DragMove();
            }
            else if (e.Source is Window && ((Window)e.Source).Name == "this")
            {
                DragMove();
            }
        }
    }
}
