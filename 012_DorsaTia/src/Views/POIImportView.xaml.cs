/*
 * Code-behind for the POI import window, which adds full-screen handling, a close command and
 * window dragging. Full-screen state lives in the IsFullScreen dependency property. The command
 * methods, the toggle handler, a double-click near the top and resizing all change it, and every
 * path except resizing then passes the new value to WindowPositionManager. On load, the view model
 * receives the window, restores the saved position and full-screen state, and gets default close
 * and cancel actions. Before closing, the view model's BeforeClose runs, and whenever the display
 * settings change the window refits itself to the screen.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.ViewModels;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Drawing.Image;

namespace DorsaTia.Views
{
    public partial class POIImportView
    {
        /// <summary>
        /// Each command is created lazily by its property below and then reused, so every read
        /// returns the same instance.
        /// </summary>
        private ICommand? fullScreenCommand;
        private ICommand? quitFullScreenCommand;
        private ICommand? closeCommand;

        /// <summary>
        /// Static, so its input gestures are shared by every POIImportView instance.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new();
        public ICommand? FullScreenCommand
        {
            get
            {
                // This command can run only while the window is not full screen.
                // QuitFullScreenCommand uses the opposite predicate, so exactly one of the two is
                // enabled at any time.
                return fullScreenCommand ??= new CommandHandler(() =>
                {
                    ExecuteFullScreenCommand();
                },
                () =>
                {
                    return !IsFullScreen;
                });
            }
        }

        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }
        public ICommand? QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ??= new CommandHandler(() =>
                                                    {
                                                        ExecuteQuitFullScreenCommand();
                                                    },
                                                    () =>
                                                    {
                                                        return IsFullScreen;
                                                    });
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Flips the state, so false becomes true and true becomes false, then hands the new
            // value to the position manager.
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand? CloseCommand
        {
            get
            {
                return closeCommand ??= new CommandHandler(() =>
                {
                    ExecuteCloseCommand();
                },
                () =>
                {
                    return true;
                });
            }
        }

        private void ExecuteCloseCommand()
        {
            // Closing through this command reports false, the same result as the cancel action.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Defaults to false, so a new window starts out of full screen until OnLoaded restores the
        /// saved state.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(POIImportView), new PropertyMetadata(false));

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }


        public POIImportViewModel? DataContext { get => (POIImportViewModel?)base.DataContext; set => base.DataContext = value; }

        public POIImportView()
        {
            this.InitializeComponent();
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
            // SystemEvents is static and holds its handlers, so the Closed lambda removes this
            // window's handler once the window closes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as Window)?.Name == "this")
            {
                DragMove();
            }
            else if (e.Source is DockPanel)
            {
                DragMove();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.View = this;
                // The value returned by RestoreWindowPosition becomes the initial full-screen
                // state.
                IsFullScreen = DataContext.RestoreWindowPosition();
            }

            // Binds F11 to the shared static toggle command.
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            this.FitToScreen();

            // Only zoom factors strictly between 0.5 and 3.0 resize the window. For example, with
            // a factor of 1.5 an actual size of 800×600 becomes 1200×900, while exactly 0.5 or 3.0
            // leaves it unchanged.
            if (ViewModels.MainViewModel.Current.UIZoomFactor > 0.5 && ViewModels.MainViewModel.Current.UIZoomFactor < 3.0)
            {
                this.Width = this.ActualWidth * ViewModels.MainViewModel.Current.UIZoomFactor;
                this.Height = this.ActualHeight * ViewModels.MainViewModel.Current.UIZoomFactor;
            }

            if (DataContext != null)
            {
                // The defaults are set only when the view model has none, and each closes the
                // window only while it is still visible.
                if (DataContext.CloseAction == null)
                {
                    DataContext.CloseAction = () =>
                    {
                        if (this.IsVisible)
                        {
                            DialogResult = true;
                            Close();
                        }
                    };
                }

                if (DataContext.CancelAction == null)
                {
                    DataContext.CancelAction = () =>
                    {
                        if (this.IsVisible)
                        {
                            DialogResult = false;
                            Close();
                        }
                    };
                }
            }
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Keeps IsFullScreen in step when the window is maximised or restored by other means,
            // without calling the position manager.
            IsFullScreen = this.WindowState == WindowState.Maximized;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click within 40 units of the top of the window toggles full screen.
            // For example, at Y=25 it toggles, while at Y=120 the event is marked handled instead.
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

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext != null)
            {
                // Lets the view model do its closing work, passing null as its argument, before
                // the window goes away.
                DataContext.BeforeClose(null);
            }
        }
    }
}
