/*
 * Shows track versions in a window that is hidden rather than closed: OnClosing cancels every
 * close, hides the window and sends TrackVersionsViewClosedMessage. The view model receives a
 * CloseAction that calls Close only while the window is visible, so that action also ends in
 * hiding. On load, the window is fitted to the screen, its size is scaled by the main view model's
 * zoom factor when that factor is in range, and the full-screen flag is restored. After that, any
 * resize sets the flag from the maximized state. A change in display settings refits the window,
 * and DataContext changes link the view model to this window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for TrackVersionsView.xaml
    /// </summary>
    public partial class TrackVersionsView : Window
    {
        #region Attributes

        private ICommand fullScreenCommand;
        private ICommand quitFullScreenCommand;

        /// <summary>
        /// Static and shared by all instances; OnLoaded adds F11 as its gesture.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// Full-screen flag, false by default; OnResized overwrites it after every size change.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(TrackVersionsView), new PropertyMetadata(false));

        #endregion

        #region Properties

        /// <summary>
        /// Created lazily and enabled only while the window is not full screen.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() =>
                {
                    ExecuteFullScreenCommand();
                },
                () => !IsFullScreen)
                );
            }
        }

        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        /// <summary>
        /// Created lazily and enabled only while the window is full screen.
        /// </summary>
        public ICommand QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() =>
                {
                    ExecuteQuitFullScreenCommand();
                },
                () => IsFullScreen)
                );
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        /// <summary>
        /// Hides Window.DataContext with a typed cast; an object of another type causes
        /// InvalidCastException when read.
        /// </summary>
        public new TrackVersionsViewModel DataContext
        {
            get { return (TrackVersionsViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }
        #endregion

        #region Constructors

        public TrackVersionsView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            // Refits the window whenever the display resolution or monitor layout changes.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            this.FitToScreen();
        }

        #endregion

        #region Event handling

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts from the root grid, from the window itself when it is named "this", or
            // from any DockPanel.
            if (((e.Source as Grid)?.Name) == "layoutRoot")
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

        /// <summary>
        /// Window loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
            // Fits the window to the screen first, so the zoom scaling below starts from the
            // fitted size.
            this.FitToScreen();
            // Both bounds are exclusive: with a factor of 1.5, an ActualWidth of 800 becomes a
            // Width of 1200, while factors of 0.5 or 3 leave the size unchanged.
            if (MainViewModel.Current.UIZoomFactor > 0.5 && MainViewModel.Current.UIZoomFactor < 3)
            {
                Width = ActualWidth * MainViewModel.Current.UIZoomFactor;
                Height = ActualHeight * MainViewModel.Current.UIZoomFactor;
            }

            if (DataContext != null)
            {
                // An action the view model already has is kept and not replaced.
                if (DataContext.CloseAction == null)
                {
                    DataContext.CloseAction = (() =>
                    {
                        // Close is skipped while the window is hidden; when it does run, OnClosing
                        // cancels it and hides the window instead.
                        if (IsVisible)
                        {
                            Close();
                        }
                    });
                }
                // Takes the starting full-screen flag from the view model.
                IsFullScreen = DataContext.RestoreWindowPosition();
            }

            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// User resizes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            // Any size change sets the flag to true only when the window is maximized; every other
            // state sets it to false.
            IsFullScreen = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Datacontext changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Runs on every DataContext change, so a newly assigned view model receives this
                // window as its View.
                DataContext.View = this;
            }
        }

        /// <summary>
        /// This view should never be closed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            // Cancelling keeps the window object alive, so it can be shown again later.
            e.Cancel = true;
            // Sent on every close attempt, including one started through CloseAction.
            Messenger.Default.Send(new TrackVersionsViewClosedMessage());
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // A double click within 40 units of the top toggles full screen and repositions the
            // window; a double click lower down is only marked handled.
            if (p.Y < 40)
            {
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
            else
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
