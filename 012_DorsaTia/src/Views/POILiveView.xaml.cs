/*
 * Runs a floating POI window that can either dock along the right edge of the main window as a
 * sidebar or float at its minimum size, and can also be pinned. The IsSideBar and IsPinned
 * dependency properties decide which of the paired commands can execute, and each change to them
 * is saved to Settings. The window scales itself by the UI zoom factor: from Settings when it is
 * constructed, and from messages while it is loaded. It refits itself to the screen when display
 * settings change. Closing is turned into hiding, and the view model is told through BeforeClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Messages;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for POILiveView.xaml
    /// </summary>
    public partial class POILiveView : Window
    {
        #region Sidebar / Pinned / ZoomFactor

        #region SideBar
        /// <summary>
        /// Defaults to false. Every change runs OnIsSideBarPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsSideBarProperty =
            DependencyProperty.Register(
            nameof(IsSideBar),
            typeof(bool),
            typeof(POILiveView),
            new PropertyMetadata(
                false,
                OnIsSideBarPropertyChanged));

        public bool IsSideBar
        {
            get { return (bool)GetValue(IsSideBarProperty); }
            set { SetValue(IsSideBarProperty, value); }
        }

        #region PinWindowCommand integration

        /// <summary>
        /// Gets PinWindowCommand command.
        /// Pins the window.
        /// </summary>
        public ICommand PinWindowCommand => pinWindowCommand ?? (pinWindowCommand = new CommandHandler(() => ExecutePinWindowCommand(), () => !IsPinned));
        /// <summary>
        /// Created on first access and then reused. PinWindowCommand can run only while IsPinned is
        /// false and UnPinWindowCommand only while it is true, so exactly one of the pair is
        /// available at any time.
        /// </summary>
        private ICommand pinWindowCommand;
        private void ExecutePinWindowCommand()
        {
            IsPinned = true;
        }

        #endregion PinWindowCommand integration

        #region UnPinWindowCommand integration
        public ICommand UnPinWindowCommand => unPinWindowCommand ?? (unPinWindowCommand = new CommandHandler(() => ExecuteUnPinWindowCommand(), () => IsPinned));
        private ICommand unPinWindowCommand;
        private void ExecuteUnPinWindowCommand()
        {
            IsPinned = false;
        }
        #endregion UnPinWindowCommand integration

        #region ToSidebarCommand integration
        public ICommand ToSidebarCommand => toSidebarCommand ?? (toSidebarCommand = new CommandHandler(() => ExecuteToSidebarCommand(), () => !IsSideBar));
        private ICommand toSidebarCommand;
        private void ExecuteToSidebarCommand()
        {
            // Setting IsSideBar first runs OnIsSideBarPropertyChanged, which takes this window out
            // of Maximized state before the Top, Left and Height below are set.
            IsSideBar = true;
            var mainWindow = MainViewModel.GetMainWindow();
            // Here the sidebar is placed from the main window's ActualWidth and ActualHeight at a
            // fixed Top. For example, with the main window not full screen, ActualWidth 1920,
            // ActualHeight 1040 and Width 400, the result is Top 40, Left 1500 and Height 980. If
            // the main window is minimized, neither branch runs and only the flag changes.
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                // Leaves a top gap of 40 units outside full screen and 5 units inside it.
                var dockSpace = mainWindow.DataContext.IsFullScreen ? 5 : 40;
                this.Top = dockSpace;
                this.Left = mainWindow.ActualWidth - this.Width - 20;
                this.Height = mainWindow.ActualHeight - dockSpace - 20;
            }
            else if (mainWindow.WindowState == WindowState.Normal)
            {
                // Here the placement is offset from the main window's own Top and Left. For
                // example, a main window at Top 100, Left 50, sized 1200 by 800 and not full
                // screen, with Width 400, gives Top 145, Left 840 and Height 745.
                var dockSpace = mainWindow.DataContext.IsFullScreen ? 5 : 40;
                this.Top = mainWindow.Top + dockSpace + 5;
                this.Left = mainWindow.Left + mainWindow.Width - this.Width - 10;
                this.Height = mainWindow.Height - dockSpace - 15;
            }
        }

        #endregion ToSidebarCommand integration

        #region QuitSidebarCommand

        public ICommand QuitSidebarCommand => quitSidebarCommand ?? (quitSidebarCommand = new CommandHandler(() => ExecuteQuitSidebarCommand(), () => IsSideBar));
        private ICommand quitSidebarCommand;
        private void ExecuteQuitSidebarCommand()
        {
            IsSideBar = false;
            var mainWindow = MainViewModel.GetMainWindow();
            // Shrinks this window to its minimum size, then places it using only the main window's
            // Width and Height, not its Top or Left. For example, a 1200 by 800 main window with
            // MinWidth 300 and MinHeight 200 gives Top 520 and Left 800.
            this.Height = this.MinHeight;
            this.Width = this.MinWidth;
            Top = mainWindow.Height - this.Height - 80;
            Left = mainWindow.Width - this.Width - 100;
        }

        #endregion QuitSidebarCommand

        #region CloseCommand
        /// <summary>
        /// This command can always execute.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
        private ICommand closeCommand;
        private void ExecuteCloseCommand()
        {
            // When there is no view model, only Close runs.
            if (this.DataContext != null)
            {
                this.DataContext.IsVisible = false;
                this.DataContext.BeforeClose(null);
            }
            // Close raises Closing, and OnClosing calls BeforeClose again, cancels the close and
            // hides the window instead.
            Close();
        }

        #endregion CloseCommand

        #region event sink

        private static void OnIsSideBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs for every change of IsSideBar, whether it comes from the commands or from a
            // binding. A maximized window is restored to Normal before the new value is stored in
            // Settings.
            var window = d as POILiveView;
            if (window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
            }
            Settings.Default.POILiveViewSideBar = (bool)e.NewValue;
        }
        #endregion event sink

        #endregion SideBar

        #region Pinned

        public static readonly DependencyProperty IsPinnedProperty =
         DependencyProperty.Register(
             nameof(IsPinned),
             typeof(bool),
             typeof(POILiveView),
             new PropertyMetadata(
             false,
             OnIsPinnedPropertyChanged));

        private static void OnIsPinnedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Saves each change of IsPinned to Settings.
            Settings.Default.POILiveViewIsPinned = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window is pinned.
        /// </summary>
        /// <value><c>true</c> if the window is pinned. Otherwise, <c>false</c>.</value>
        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        #endregion Pinned

        #endregion Sidebar / Pinned / ZoomFactor

        /// <summary>
        /// Gets or set the DataContext.
        /// </summary>
        /// <value>The data context.</value>
        public new POILiveViewModel DataContext
        {
            // Uses a direct cast, so a view model of any other type throws InvalidCastException,
            // while null passes through.
            get { return (POILiveViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="POILiveView"/> class.
        /// </summary>
        public POILiveView()
        {
            InitializeComponent();

            // Applies the saved zoom factor before the window is first shown.
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Occurs when the windows is being loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.FitToScreen();

            if (this.DataContext != null)
            {
                // Set the View property in the ViewModel
                DataContext.View = this;
                // An action the view model already holds is kept. Otherwise, a close requested by
                // the view model follows the same path as CloseCommand.
                if (DataContext.CloseAction == null)
                {
                    DataContext.CloseAction = new Action(() => ExecuteCloseCommand());
                }
            }

            // Zoom changes are received only between Loaded and Unloaded, because OnUnloaded
            // removes this registration.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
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
        /// Handles a UIZoomFactorChanged message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands on the grid named layoutRoot, the window
            // itself, any DockPanel or any TextBlock. Other sources, such as buttons, keep their
            // normal click. Each branch returns, so DragMove runs at most once per press.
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

            if (e.Source is TextBlock)
            {
                DragMove();
                return;
            }
        }

        /// <summary>
        /// Occurs when the window is about to close.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DataContext != null)
            {
                this.DataContext.BeforeClose(null);
            }
            // Cancelling the close and hiding keeps this window object alive, so Show can be
            // called on it again.
            e.Cancel = true;
            Hide();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
