/*
 * Code-behind for the video options window, which can switch between a normal and a full-screen
 * layout. IsFullScreen holds the state: it is set by the full-screen commands, by F11 through a
 * static routed command, by a double-click near the top edge, and by resizing, which tracks the
 * maximized state. Every explicit change is passed to WindowPositionManager to reposition the
 * window. On load the window registers itself with its view model, applies the view model's map
 * mode to the main view model, and installs create and cancel actions that close the window with a
 * true or false dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for VideoOptionsView.xaml
    /// </summary>
    public partial class VideoOptionsView : Window
    {

        public VideoOptionsView()
        {
            InitializeComponent();
            
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// Unlike the other dialogs, a press whose source is any DockPanel also drags the window.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Grid grid && grid.Name == "layoutRoot")
            {
                DragMove();
                return;
            }

            else if (e.Source is Window wnd && wnd.Name == "this")
            {
                DragMove();
                return;
            }

            else if (e.Source is DockPanel)
            {
                DragMove();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The command is static, so the F11 gesture goes into a list shared by every instance
            // of this window, and it is added on each Loaded.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
            this.FitToScreen();

            DataContext.View = this;
            // Applies this dialog's map mode to the main view model as soon as the window is
            // shown.
            MainViewModel.Current.SetMapMode(DataContext.MapMode, true);

            // Both actions are installed together, and only when CancelAction is still unset, so
            // an existing pair is left in place.
            if (DataContext != null && DataContext.CancelAction == null)
            {
                DataContext.CreateVideoAction = () =>
                {
                    if (this.IsVisible)
                    {
                        try
                        {
                            // Assigning DialogResult throws InvalidOperationException when the
                            // window was not opened with ShowDialog; the exception is ignored and
                            // the window is still closed.
                            this.DialogResult = true;
                        }
                        catch (Exception ex)
                        {
                        }
                        Close();
                    }
                };

                DataContext.CancelAction = () =>
                {
                    if (this.IsVisible)
                    {
                        try
                        {
                            this.DialogResult = false;
                        }
                        catch (Exception ex)
                        {
                        }
                        Close();
                    }
                };

            }
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Full screen is treated as the maximized state, so maximizing or restoring by other
            // means keeps the flag in step.
            IsFullScreen = WindowState == WindowState.Maximized;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The position is in device-independent units relative to the window.
            double y = e.GetPosition(this).Y;

            // Only double-clicks in the top 40 units toggle full screen; for example, y = 25
            // toggles, while y = 100 only marks the event handled.
            if (y < 40)
            {
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
            else
            {
                e.Handled = true;
            }
        }
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// Created lazily on first access and executable only while not in full screen;
        /// QuitFullScreenCommand below is the reverse.
        /// </summary>
        public ICommand FullScreenCommand => fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => !IsFullScreen));
        private ICommand fullScreenCommand;
        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;

            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand QuitFullScreenCommand => quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => IsFullScreen));
        private ICommand quitFullScreenCommand;
        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;

            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }
        /// <summary>
        /// Handler for the static F11 command: it toggles the state and repositions the window, as
        /// the title-bar double-click does.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        /// <summary>
        /// Defaults to false, so the window starts in the normal layout until it is resized or
        /// toggled.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(VideoOptionsView), new PropertyMetadata(false));
        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        /// <summary>
        /// Always executable; it closes the window without setting a dialog result.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
        private ICommand closeCommand;
        private void ExecuteCloseCommand()
        {
            Close();
        }
        public VideoOptionsViewModel DataContext
        {
            get { return (VideoOptionsViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }
    }
}
