/*
 * Hosts the database viewer view model in a window that switches between normal and full-screen
 * layout. Full screen is toggled by F11 through the shared routed command, by the two bindable
 * commands, or by a double-click within the top TitleBarHeight pixels. Every path goes through
 * SetFullScreen, which stores the flag and hands it to WindowPositionManager to place the window.
 * On load the view model restores the saved position and reports whether full screen was active.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class DatabaseViewerView
    {
        /// <summary>
        /// Height, in device-independent pixels, of the top strip where a double-click toggles full
        /// screen.
        /// </summary>
        private const double TitleBarHeight = 48;

        public static readonly DependencyProperty IsFullScreenProperty =
            DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(DatabaseViewerView), new PropertyMetadata(false, null));

#pragma warning disable CA2211 // Non-constant fields should not be visible
        /// <summary>
        /// Static and shared by all viewer windows; OnLoaded adds the F11 key gesture to it.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
#pragma warning restore CA2211 // Non-constant fields should not be visible

        private ICommand fullScreenCommand;

        private ICommand quitFullScreenCommand;

        public new DatabaseViewerViewModel DataContext
        {
            get => (DatabaseViewerViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public bool IsFullScreen
        {
            get => (bool)GetValue(IsFullScreenProperty);
            set => SetValue(IsFullScreenProperty, value);
        }

        public DatabaseViewerView()
        {
            InitializeComponent();

            if (MainViewModel.Current is not null)
            {
                WindowExtensions.SetScaleFactor(this, this, Properties.Settings.Default.UIZoomFactor);
            }
        }

        /// <summary>
        /// Enabled only while not in full screen, the opposite of QuitFullScreenCommand, so at most
        /// one of the two can execute.
        /// </summary>
        public ICommand FullScreenCommand
            => this.fullScreenCommand ??= new CommandHandler(() => this.SetFullScreen(true), () => !this.IsFullScreen);

        public ICommand QuitFullScreenCommand
            => this.quitFullScreenCommand ??= new CommandHandler(() => this.SetFullScreen(false), () => this.IsFullScreen);

        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.SetFullScreen(!this.IsFullScreen);
        }

        private void SetFullScreen(bool fullScreen)
        {
            this.IsFullScreen = fullScreen;

            // Passes the value just stored, so the manager and the property always agree on the
            // current mode.
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ = ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            if (this.DataContext is not null)
            {
                this.DataContext.View = this;
                // The view model's result sets the starting mode, for example true starts in full
                // screen and skips FitToScreen below.
                this.IsFullScreen = this.DataContext.RestoreWindowPosition();
            }

            // Only a normal window is fitted to the screen.
            if (!this.IsFullScreen)
            {
                this.FitToScreen();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the root grid, title bar, title text or the window itself start a drag;
            // other elements keep their own handling.
            if (e.Source is Grid grid && (grid.Name == "layoutRoot" || grid.Name == "titleBar"))
            {
                this.DragMove();
            }
            else if (e.Source is TextBlock textBlock && textBlock.Name == "title")
            {
                this.DragMove();
            }
            else if (e.Source is Window window && window.Name == "this")
            {
                this.DragMove();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this);

            // Example: a double-click at Y = 30 toggles full screen, while one at Y = 48 or
            // further down returns unhandled and reaches the element under the pointer.
            if (position.Y >= TitleBarHeight)
            {
                return;
            }

            e.Handled = true;
            this.SetFullScreen(!this.IsFullScreen);
        }
    }
}
