/*
 * Code-behind for a routing-results window that can float, dock as a sidebar beside the main
 * window, or be pinned. The IsSideBar and IsPinned dependency properties drive the commands'
 * CanExecute checks, and each change to them is written to Settings. Layout is scaled by the UI
 * zoom factor at construction and again on every UIZoomFactorChangedMessage. On each zoom change,
 * MinWidth is rescaled from an unscaled copy taken at load. On load the view hands itself to its
 * RoutingResultsViewModel, which then restores the saved position; closing detaches the
 * display-settings handler and calls the view model's BeforeClose.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Screen = System.Windows.Forms.Screen;
using Settings = DorsaTia.Properties.Settings;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for RoutingResultsView.xaml
    /// </summary>
    public partial class RoutingResultsView : Window
    {
        #region Public Properties


        public static readonly DependencyProperty IsLandscapeModeProperty = DependencyProperty.Register("IsLandscapeMode", typeof(bool), typeof(RoutingResultsView), new PropertyMetadata(false));

        public bool IsLandscapeMode
        {
            get => (bool)GetValue(IsLandscapeModeProperty);
            set => SetValue(IsLandscapeModeProperty, value);
        }


        /// <summary>
        /// Unscaled MinWidth from the XAML, captured in OnLoaded. Zoom changes multiply this base,
        /// not the current MinWidth, so factors never compound: a base of 300 at zoom 1.5 gives
        /// 450, and a later zoom of 2 gives 600 rather than 900.
        /// </summary>
        private double MinWidthCopy { get; set; }

        /// <summary>
        /// Hides Window.DataContext with a typed view; the getter casts, so a data context of
        /// another type throws InvalidCastException instead of returning null.
        /// </summary>
        public RoutingResultsViewModel DataContext
        {
            get => (RoutingResultsViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public static readonly DependencyProperty IsSideBarProperty = DependencyProperty.Register("IsSideBar", typeof(bool), typeof(RoutingResultsView), new PropertyMetadata(false, OnIsSideBarPropertyChanged));
        public bool IsSideBar
        {
            get => (bool)GetValue(IsSideBarProperty); 
            set => SetValue(IsSideBarProperty, value);
        }


        /// <summary>
        /// WPF calls this only when the value actually changes. A maximized window is first
        /// restored to Normal so that the explicit Top, Left and Height set by the sidebar commands
        /// apply to the visible window; the new value is then stored in Settings.
        /// </summary>
        private static void OnIsSideBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RoutingResultsView)d;

            if(window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
            }

            Settings.Default.RoutingResultsViewSideBar = (bool)e.NewValue;
        }

        private ICommand pinWindowCommand;

        public ICommand PinWindowCommand
        {
            get
            {
                // Created once on first read; CanExecute is !IsPinned while UnPin's is IsPinned,
                // so exactly one of the two is enabled at any time.
                return pinWindowCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecutePinWindowCommand();
                }, () =>
                {
                    return !IsPinned;
                });
            }
        }

        private void ExecutePinWindowCommand()
        {
            IsPinned = true;
        }

        private ICommand unPinWindowCommand;

        public ICommand UnPinWindowCommand
        {
            get
            {
                return unPinWindowCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteUnPinWindowCommand();
                }, () =>
                {
                    return IsPinned;
                });
            }
        }

        private void ExecuteUnPinWindowCommand()
        {
            IsPinned = false;
        }


        private ICommand toSidebarCommand;

        public ICommand ToSidebarCommand
        {
            get
            {
                return toSidebarCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteToSidebarCommand();
                }, () =>
                {
                    return !IsSideBar;
                });
            }
        }

        /// <summary>
        /// Setting IsSideBar first runs OnIsSideBarPropertyChanged, which un-maximizes this window
        /// before the new bounds are applied. The window docks to the right edge of the current
        /// screen when the main window is maximized, or inside the main window's bounds when it is
        /// Normal; a minimized main window leaves the position unchanged. The title-bar allowance
        /// is 5 in full-screen mode and 40 otherwise.
        /// </summary>
        private void ExecuteToSidebarCommand()
        {
            IsSideBar = true;

            var sc = WpfScreen.GetCurrentScreen();

            var window = MainViewModel.GetMainWindow();

            if (window.WindowState == WindowState.Maximized)
            {
                double titleBarHeight = window.DataContext.IsFullScreen ? 5 : 40;

                // Example: a screen at 0,0 sized 1920 by 1080, this window 400 wide, main window
                // not full screen: Top = 40, Left = 1920 - 400 - 20 = 1500, Height = 1080 - 40 -
                // 20 = 1020.
                Top = sc.Top + titleBarHeight;

                Left = sc.Left + sc.Width - Width - 20;

                Height = sc.Height - titleBarHeight - 20;
            }
            else if (window.WindowState == WindowState.Normal)
            {
                double titleBarHeight = window.DataContext.IsFullScreen ? 5 : 40;

                // Example: a Normal main window at Top 100, Left 200, sized 1200 by 800, this
                // window 400 wide, not full screen: Top = 145, Left = 200 + 1200 - 400 - 10 = 990,
                // Height = 800 - 40 - 15 = 745.
                Top = window.Top + titleBarHeight + 5;

                Left = window.Left + window.Width - Width - 10;

                Height = window.Height - titleBarHeight - 15;
            }
        }


        private ICommand quitSidebarCommand;

        public ICommand QuitSidebarCommand
        {
            get
            {
                return quitSidebarCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteQuitSidebarCommand();
                }, () =>
                {
                    return IsSideBar;
                });
            }
        }

        /// <summary>
        /// Shrinks the window to its minimum size and places its bottom-right corner 80 units
        /// inside the main window's bottom-right corner. Size is set before position because Top
        /// and Left use the new Height and Width: main Left 100, Width 1200 and MinWidth 300 give
        /// Left = 100 + 1200 - 300 - 80 = 920.
        /// </summary>
        private void ExecuteQuitSidebarCommand()
        {
            IsSideBar = false;

            var sc = WpfScreen.GetCurrentScreen();

            var window = MainViewModel.GetMainWindow();

            Height = MinHeight;
            Width = MinWidth;

            Top = window.Top + window.Height - Height - 80;
            Left = window.Left + window.Width - Width - 80;
        }


        private ICommand closeCommand;

        /// <summary>
        /// Gets close command
        /// </summary>

        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteCloseCommand();
                }, () =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// The view model is marked invisible and given its BeforeClose call before the window
        /// closes; with no data context the window simply closes.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            if (DataContext != null)
            {
                DataContext.IsVisible = false;
                DataContext.BeforeClose(null);
            }

            this.Close();
        }

        public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register("IsPinned", typeof(bool), typeof(RoutingResultsView), new PropertyMetadata(false, OnIsPinnedPropertyChanged));

        public bool IsPinned
        {
            get => (bool)GetValue(IsPinnedProperty);
            set => SetValue(IsPinnedProperty, value);
        }

        /// <summary>
        /// Stores each pin-state change in Settings; unlike the IsSideBar callback, it leaves the
        /// window state alone.
        /// </summary>
        private static void OnIsPinnedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Settings.Default.RoutingResultsViewIsPinned = (bool)e.NewValue;
        }
        #endregion

        #region Constructor

        public RoutingResultsView()
        {
            InitializeComponent();

            // Applies the stored zoom before the window is shown; later zoom changes arrive
            // through the Messenger registration made in OnLoaded.
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);

            // This static event is unsubscribed when the window closes; until then the window
            // refits whenever display settings change.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }
        #endregion


        #region Event Handlers

        /// <summary>
        /// Handle window open operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            // The copy must be taken before MinWidth is overwritten; reading it afterwards would
            // scale an already scaled width.
            MinWidthCopy = MinWidth;
            MinWidth = MinWidthCopy * Settings.Default.UIZoomFactor;

            if (DataContext != null)
            {
                // The view model gets this view before RestoreWindowPosition is called.
                DataContext.View = this;

                DataContext.RestoreWindowPosition();
            }

            // Paired with the Unregister call in OnUnloaded.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, (message) => OnUIZoomFactorChanged(message));
        }

        /// <summary>
        /// Handle window closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
            MinWidth = MinWidthCopy * message.UIZoomFactor;
        }

        /// <summary>
        /// Starts a window drag only when the press lands on the root grid named layoutRoot, on the
        /// window itself when it is named "this", on any DockPanel or on any TextBlock; presses on
        /// other elements, such as buttons, are left to those elements.
        /// </summary>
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
            else if (e.Source is TextBlock)
            {
                DragMove();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // DisplaySettingsChanged is a static event, so without this removal it would keep a
            // reference to the closed window and keep calling FitToScreen on it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            if (this.DataContext != null)
            {
                this.DataContext.BeforeClose(null);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }



        #endregion
    }
}
