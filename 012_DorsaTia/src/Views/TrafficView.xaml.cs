/*
 * Window that shows traffic HTML in a WebView2 browser, driven by a TrafficViewModel held as its
 * data context. On load with a data context, it binds F11 to the full-screen toggle and
 * initialises the browser core with a shared environment. It also subscribes to the view model's
 * property changes so that each new TrafficHTML string is rendered, hands itself to the view
 * model, and restores the saved window position. Every change to IsFullScreen is paired with a
 * WindowPositionManager call so the window layout matches the flag. While loaded it listens for UI
 * zoom and shutdown messages and unregisters them on unload; Dispose releases its handle field and
 * its browser-frame message registrations.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32.SafeHandles;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using Trace = System.Diagnostics.Trace;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for TrafficView.xaml
    /// </summary>
    public partial class TrafficView : Window, IDisposable
    {
        #region Constants

        public const string InstanceNameStreetView = "TrafficViewInstance";

        #endregion

        #region Fields

        bool _disposed;
        /// <summary>
        /// Backing fields for commands that are created on first access and reused after that.
        /// </summary>
        ICommand fullScreenCommand;
        ICommand quitFullScreenCommand;
        ICommand closeCommand;

        #endregion

        #region Properties

        public DorsaTia.ViewModels.TrafficViewModel DataContext
        {
            get { return (DorsaTia.ViewModels.TrafficViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed guard makes repeat calls do nothing, and managed cleanup runs only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _safeHandle?.Dispose();
                    // Drops this window's messenger registrations for browser frame load start and
                    // end messages.
                    Messenger.Default.Unregister<DorsaTia.Messages.BrowserFrameLoadStartMessage>(this);
                    Messenger.Default.Unregister<DorsaTia.Messages.BrowserFrameLoadEndMessage>(this);
                }

                _disposed = true;
            }
        }

        private string InstanceName { get; set; }

        private string HomeUrl { get; set; }

        public ICommand FullScreenCommand
        {
            get
            {
                // CanExecute allows entering full screen only while not already in it;
                // QuitFullScreenCommand mirrors this by allowing exit only while in full screen.
                return fullScreenCommand ?? (fullScreenCommand = new Commands.CommandHandler(
                    () =>
                    {
                        ExecuteFullScreenCommand();
                    },
                    () =>
                    {
                        return IsFullScreen == false;
                    }));
            }
        }

        private void ExecuteFullScreenCommand()
        {
            this.IsFullScreen = true;
            // The flag is set first, then passed to the position manager so the window layout
            // matches it.
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public ICommand QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ?? (quitFullScreenCommand = new Commands.CommandHandler(
                    () =>
                    {
                        ExecuteQuitFullScreenCommand();
                    },
                    () =>
                    {
                        return IsFullScreen;
                    }));
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            this.IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        /// <summary>
        /// Handler for the routed ToggleFullScreenCommand, reached through F11; it flips the flag
        /// without the CanExecute checks of the two ICommands.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.IsFullScreen = !this.IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }


        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new Commands.CommandHandler(
                    () =>
                    {
                        ExecuteCloseCommand();
                    },
                    () =>
                    {
                        // Closing is always allowed.
                        return true;
                    }));
            }
        }

        private void ExecuteCloseCommand()
        {
            // Setting DialogResult is only valid on a window shown with ShowDialog, so it is gated
            // on IsModalWindow.
            if (IsModalWindow)
            {
                DialogResult = false;
            }

            Close();
            // Sent after Close, carrying HomeUrl and InstanceName so listeners can tell which
            // browser instance closed; the second argument is null.
            Messenger.Default.Send(new ModalWebBrowserClosedMessage(HomeUrl, null, InstanceName));
        }


        /// <summary>
        /// Static, so every TrafficView shares this command and its input gestures.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        public static readonly DependencyProperty IsModalWindowProperty =
            DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(TrafficView), new PropertyMetadata(false));
        public bool IsModalWindow
        {
            get { return (bool)GetValue(IsModalWindowProperty); }
            set { SetValue(IsModalWindowProperty, value); }
        }

        public static readonly DependencyProperty IsFullScreenProperty =
           DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(TrafficView), new PropertyMetadata(false));
        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        /// <summary>
        /// Reports the WPF IsInitialized of the browser element, not whether its CoreWebView2 has
        /// been created.
        /// </summary>
        public bool IsBrowserInitialized
        {
            get { return this.Browser.IsInitialized; }
        }

        /// <summary>
        /// Wraps IntPtr.Zero, which SafeFileHandle treats as invalid, so disposing it releases no
        /// OS handle.
        /// </summary>
        SafeHandle _safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        #endregion

        #region Constructors

        public TrafficView()
        {
            InitializeComponent();
            // Applies the saved UI zoom factor at construction; OnUIZoomFactorChanged reapplies
            // new factors later.
            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        #endregion

        #region Methods

        public new void Show()
        {
            try
            {
                // WindowObserver tracks open windows, so a second Show on the same instance
                // activates the existing window instead of showing it again.
                if (WindowObserver.Current.Contains(this) == false)
                {
                    WindowObserver.Current.Add(this);
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow(this);
                }

            }
            catch (Exception ex)
            {
                // Failures are traced under the Error category and swallowed, so Show does not
                // throw to its caller.
                Trace.WriteLine($"TrafficView.Show failed: {ex}", "Error");
            }
        }

        #endregion

        #region Event Handlers

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
                try
                {
                    // Awaits the shared environment, then creates the browser core; any failure is
                    // ignored and the rest of the setup still runs.
                    await this.Browser.EnsureCoreWebView2Async(await Helpers.WebView2Helper.Environment);
                }
                catch (Exception)
                {
                }


                // Removing before adding keeps a single subscription if the window loads more than
                // once.
                this.DataContext.PropertyChanged -= DataContext_PropertyChanged;
                this.DataContext.PropertyChanged += DataContext_PropertyChanged;
                // Gives the view model a reference back to this window.
                this.DataContext.View = this;

                // The bool returned from restoring the saved position becomes the initial
                // full-screen state.
                IsFullScreen = DataContext.RestoreWindowPosition();
            }

            // Registered whether or not a data context exists, matching the unconditional
            // unregisters in OnUnloaded.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // Lets the view model finish its close work before the change handler is detached.
                this.DataContext.BeforeClose(null);
                this.DataContext.PropertyChanged -= DataContext_PropertyChanged;
            }

            // Makes the mouse cursor visible again as the window unloads.
            MouseCursorHelper.ShowMouseCursor(true);

            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            if (Browser != null)
            {
                // Setting the field to null after disposing means a second shutdown message finds
                // null and does nothing.
                Browser.Dispose();
                Browser = null;
            }
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TrafficHTML changes trigger navigation, and the HTML string is loaded directly
            // rather than through a URL.
            if (e.PropertyName == "TrafficHTML")
            {
                this.Browser.NavigateToString(this.DataContext.TrafficHTML);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when the press lands on the root grid or the title text itself,
            // matched by element name, so presses on buttons or the browser do not move the
            // window.
            if (((e.Source as Grid)?.Name == layoutRoot.Name) ||  
                ((e.Source as TextBlock)?.Name == title.Name))
            {
                this.DragMove();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // top native caption height is 40px
            if (e.GetPosition(this).Y >= 40)
            {
                // the click handler for native caption didn't get raised, mark the event handled
                // so the default handler doesn't bubble
                e.Handled = true;
            }
            else
            {
                // Example: a double-click at Y = 25 toggles full screen and repositions the
                // window, while one at Y = 120 is only marked handled.
                IsFullScreen = !IsFullScreen;
                WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            }
        }

        #endregion
    }
}
