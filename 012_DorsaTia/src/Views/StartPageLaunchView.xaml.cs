/*
 * Hosts a WebView2 browser in a WPF window that can run windowed or full screen and can be opened
 * modeless or modal. Show registers the window with WindowObserver once and only activates it on
 * later calls. OnLoaded links the view model to the window, restores the full-screen flag from it
 * and starts tracking the browser source, so HomeUrl holds the scheme and authority of the current
 * page; the home button and the close message both use that value. Every toggle path writes
 * IsFullScreen and then passes it to WindowPositionManager. The browser is disposed and cleared on
 * unload or on an application shutdown message, and Dispose removes the browser frame message
 * registrations.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for StartPageLaunchView.xaml
    /// </summary>
    public partial class StartPageLaunchView : Window, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose call returns at once and does
        /// nothing more.
        /// </summary>
        private bool _disposed;
        private ICommand fullScreenCommand;
        private ICommand quitFullScreenCommand;
        private ICommand closeCommand;
        /// <summary>
        /// Static, so the command and the F11 gesture that OnLoaded adds to it belong to the class,
        /// not to a single window instance.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
        /// <summary>
        /// Decides in ExecuteCloseCommand whether DialogResult is set before closing; false by
        /// default.
        /// </summary>
        public static readonly DependencyProperty IsModalWindowProperty =
            DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(StartPageLaunchView), new PropertyMetadata(default(bool)));
        /// <summary>
        /// Full-screen flag; the command handlers and the title-bar double click change it and then
        /// pass it to WindowPositionManager.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty =
            DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(StartPageLaunchView), new PropertyMetadata(default(bool)));

        #endregion

        #region Properties

        /// <summary>
        /// Hides Window.DataContext with a typed view; the direct cast throws InvalidCastException
        /// if an object of another type was assigned, while null passes through.
        /// </summary>
        public new StartPageLaunchViewModel DataContext
        {
            get { return (StartPageLaunchViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing false, only the flag is set and no managed objects are touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Free any other managed objects here.
                if (_safeHandle != null)
                {
                    _safeHandle.Dispose();
                }
                // Drops this window's messenger registrations for the browser frame load start and
                // end messages.
                Messenger.Default.Unregister<BrowserFrameLoadStartMessage>(this);
                Messenger.Default.Unregister<BrowserFrameLoadEndMessage>(this);
            }

            _disposed = true;
        }

        private System.Runtime.InteropServices.SafeHandle _safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);
        /// <summary>
        /// Set in the constructor and sent with ModalWebBrowserClosedMessage.
        /// </summary>
        private string InstanceName { get; set; }
        /// <summary>
        /// Scheme and authority of the latest absolute browser source; it stays null until such a
        /// source is seen.
        /// </summary>
        private string HomeUrl { get; set; }

        public ICommand FullScreenCommand
        {
            get
            {
                // Created on first read and then reused; can-execute is !IsFullScreen, so the
                // command is only enabled while the window is not full screen.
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

        public ICommand QuitFullScreenCommand
        {
            get
            {
                // Created on first read; enabled only while the window is full screen, the reverse
                // of FullScreenCommand.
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

        /// <summary>
        /// Executed handler for the routed ToggleFullScreenCommand; flips the flag and repositions
        /// the window in one step.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand CloseCommand
        {
            get
            {
                // Can-execute always returns true, so closing is never disabled.
                return closeCommand ?? (closeCommand = new CommandHandler(() =>
                {
                    ExecuteCloseCommand();
                },
                () => true)
                );
            }
        }

        /// <summary>
        /// Close the window and send a message when the window is a modal window
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // WPF throws InvalidOperationException when DialogResult is set on a window not opened
            // with ShowDialog, so it is set only for a modal window.
            if (IsModalWindow)
            {
                DialogResult = false;
            }
            Close();

            // Sent after Close, carrying the current home authority, a null second value and the
            // instance name.
            Messenger.Default.Send(new ModalWebBrowserClosedMessage(HomeUrl, null, InstanceName));
        }

        public bool IsModalWindow
        {
            get { return (bool)GetValue(IsModalWindowProperty); }
            set { SetValue(IsModalWindowProperty, value); }
        }

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        public bool IsBrowserInitialized => Browser.IsInitialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public StartPageLaunchView()
        {
            InitializeComponent();
            // Interpolating the enum gives its member name, "Shop".
            InstanceName = $"{BrowserInstanceEnum.Shop}";
            // Applies the zoom factor stored in settings at construction; later changes arrive
            // through OnUIZoomFactorChanged.
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Show modeless child window
        /// </summary>
        public new void Show()
        {
            try
            {
                // A second Show on a window that is already registered only activates it instead
                // of showing it again.
                if (!WindowObserver.Current.Contains(this))
                {
                    WindowObserver.Current.Add(this);
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow(this);
                }
            }
            catch (Exception error)
            {
                // Failures are only traced under the "Error" category and are not rethrown.
                Trace.WriteLine(string.Format("StartPageLaunchView.Show failed: {0}", error), "Error");
            }
        }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With no view model, the gesture, view link, position restore and source tracking are
            // skipped, but the messenger registrations below still happen.
            if (DataContext != null)
            {
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
                DataContext.View = this;
                // The value returned by RestoreWindowPosition becomes the full-screen flag.
                IsFullScreen = DataContext.RestoreWindowPosition();
                // Removing the handler before adding it keeps a repeated Loaded event from
                // attaching it twice.
                Browser.SourceChanged -= Browser_SourceChanged;
                Browser.SourceChanged += Browser_SourceChanged;
            }
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void Browser_SourceChanged(object sender, Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs e)
        {
            try
            {
                // GetLeftPart(UriPartial.Authority) keeps the scheme, host and port and drops the
                // path and query, so moving between pages of one site leaves HomeUrl unchanged.
                if (string.IsNullOrEmpty(HomeUrl))
                {
                    // A null or relative source leaves HomeUrl empty until an absolute one
                    // arrives.
                    if (Browser.Source != null && Browser.Source.IsAbsoluteUri)
                    {
                        HomeUrl = Browser.Source.GetLeftPart(UriPartial.Authority);
                    }
                }
                else if (HomeUrl != Browser.Source.GetLeftPart(UriPartial.Authority))
                {
                    // Replaced only when navigation reaches a different scheme, host or port.
                    HomeUrl = Browser.Source.GetLeftPart(UriPartial.Authority);
                }
            }
            catch (Exception error)
            {
                // Errors are traced and swallowed so that a failing source update does not reach
                // WPF.
                Trace.WriteLine(string.Format("ShowView.Browser_SourceChanged failed: {0}", error), "Error");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stores the window position before teardown.
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            if (Browser != null)
            {
                Browser.SourceChanged -= Browser_SourceChanged;
                // Setting Browser to null after disposing it lets the null check in
                // OnApplicationShutdownRequest skip a second dispose.
                Browser.Dispose();
                Browser = null;
            }
            // Makes the mouse cursor visible again when the window goes away.
            MouseCursorHelper.ShowMouseCursor(true);
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            // Same teardown as in OnUnloaded, guarded by the same null check.
            if (Browser != null)
            {
                Browser.Dispose();
                Browser = null;
            }
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        /// <summary>
        /// Left mouse button down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands directly on the grid named "layoutRoot" or
            // the text block named "title"; clicks on other children do not move the window.
            if (((e.Source as Grid)?.Name) == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as TextBlock)?.Name == "title")
            {
                DragMove();
            }
        }

        private void OnGotoPreviousPage(object sender, RoutedEventArgs e)
        {
            if (Browser.CanGoBack)
            {
                Browser.GoBack();
            }
        }

        private void OnGotoNextPage(object sender, RoutedEventArgs e)
        {
            if (Browser.CanGoForward)
            {
                Browser.GoForward();
            }
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            Browser.Reload();
        }

        private void OnHome(object sender, RoutedEventArgs e)
        {
            // Navigates to the stored scheme and authority, which is the site root rather than the
            // first page that was loaded.
            Browser.Navigate(HomeUrl);
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // The top 40 device-independent units count as the title bar: a double click at Y = 25
            // toggles full screen, while one at Y = 300 only marks the event handled.
            if (p.Y < 40)
            {
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
            else
            {
                // Marking the event handled keeps the double click from reaching any other handler
                // along the route.
                e.Handled = true;
            }
        }
        #endregion
    }
}
