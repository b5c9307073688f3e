/*
 * Code-behind for a 3D terrain window that renders HTML from its Terrain3DViewModel in a WebView2
 * control named Browser. After OnLoaded attaches the shared WebView2 environment, each
 * Terrain3DHTML change on the view model is pushed into the browser with NavigateToString.
 * Full-screen state lives in IsFullScreen and is switched by commands, a double-click near the top
 * edge, or the page entering or leaving HTML full screen. OnLoaded also adds an F11 gesture to the
 * static toggle command. The command and double-click paths give the new state to
 * WindowPositionManager. Show keeps one registered instance through WindowObserver, and Messenger
 * subscriptions made on load are removed on unload.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.Forms.MessageBox;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.Views
{
    public partial class Terrain3DView : IDisposable
    {
        #region Public Properties


        public const string InstanceNameStreetView = "Terrain3DViewInstance";

        private bool _disposed;

        /// <summary>
        /// Static, so shared by every instance; OnLoaded adds the F11 gesture to it, and
        /// ExecuteToggleFullScreenCommand has the ExecutedRoutedEventHandler signature for handling
        /// it.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        public Terrain3DViewModel DataContext
        {
            get => (Terrain3DViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        // Implement IDisposable
        public void Dispose()
        {
            Dispose(true);            
        }

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops; the handle and the frame-load
        /// message subscriptions are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                // No op
                return;
            }

            if (disposing)
            {
                // Release the native resource.
                _safeHandle?.Dispose();

                // Unregister messages
                Messenger.Default.Unregister<BrowserFrameLoadStartMessage>(this);
                Messenger.Default.Unregister<BrowserFrameLoadEndMessage>(this);
            }

            _disposed = true;
        }


        private string InstanceName { get; set; }

        private string HomeUrl { get; set; }

        private ICommand fullScreenCommand;

        public ICommand FullScreenCommand
        {
            get
            {
                return fullScreenCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteFullScreenCommand();
                }, () =>
                {
                    return !IsFullScreen;
                });
            }
        }

        /// <summary>
        /// The flag is set before the manager lays the window out, and both full-screen commands
        /// read it in CanExecute, so this one disables and QuitFullScreenCommand enables.
        /// </summary>
        private void ExecuteFullScreenCommand ()
        {
            IsFullScreen = true;

            WindowPositionManager.Current.SetWindowPosition(this, true);     
        }

        private ICommand quitFullScreenCommand;

        public ICommand QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ??= new Commands.CommandHandler(() =>
                {
                    ExecuteQuitFullScreenCommand();
                }, () =>
                {
                    return IsFullScreen;
                });
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;

            WindowPositionManager.Current.SetWindowPosition(this, false);
        }

        /// <summary>
        /// Flips rather than sets the flag, so one gesture both enters and leaves full screen; the
        /// manager gets the new value.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;

            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }


        public bool IsModalWindow
        {
            get => (bool)GetValue(IsModalWindowProperty);
            set => SetValue(IsModalWindowProperty, value);
        }
        public static readonly DependencyProperty IsModalWindowProperty = DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(Terrain3DView), new PropertyMetadata(false));

        public bool IsFullScreen
        {
            get => (bool)GetValue(IsFullScreenProperty);
            set => SetValue(IsFullScreenProperty, value);
        }

        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(Terrain3DView), new PropertyMetadata(false));


        /// <summary>
        /// Tracks whether the page shows an HTML full-screen element; it is only toggled, never
        /// read back from the browser.
        /// </summary>
        public bool IsBrowserFullScreen
        {
            get => (bool)GetValue(IsBrowserFullScreenProperty);
            set => SetValue(IsBrowserFullScreenProperty, value);
        }

        public static readonly DependencyProperty IsBrowserFullScreenProperty = DependencyProperty.Register("IsBrowserFullScreen", typeof(bool), typeof(Terrain3DView), new PropertyMetadata(false));


        #endregion

        #region Private Properties

        private SafeHandle _safeHandle = new SafeFileHandle(IntPtr.Zero, true);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Terrain3DView()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Show the window
        /// </summary>
        public new void Show()
        {
            try
            {
                // Hides Window.Show, so it runs only when called through a Terrain3DView
                // reference. The first call registers the window with WindowObserver and shows it;
                // later calls for a registered instance only activate it. Any exception is traced
                // under the Error category instead of reaching the caller.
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Terrain3DView.Show failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Handle window open operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Browser setup and view-model wiring happen only with a data context.
            // EnsureCoreWebView2Async first awaits the shared environment from WebView2Helper; the
            // full-screen handler is attached only if that succeeds, because an exception skips
            // past it.
            if (DataContext != null)
            {
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

                try
                {
                    await Browser.EnsureCoreWebView2Async(await WebView2Helper.Environment);

                    Browser.CoreWebView2.ContainsFullScreenElementChanged += CoreWebView2_ContainsFullScreenElementChanged;
                }
                catch (Exception ex)
                {
                }

                // Subscribed here and removed in OnUnloaded.
                this.DataContext.PropertyChanged += DataContext_PropertyChanged;

                this.DataContext.View = this;

                // The bool returned by RestoreWindowPosition becomes the initial IsFullScreen.
                IsFullScreen = this.DataContext.RestoreWindowPosition();
            }

            try
            {
                // An existing CloseAction is kept; the one installed here closes the window only
                // while it is visible, so invoking it on a hidden window does nothing.
                if (DataContext != null && DataContext.CloseAction == null)
                {
                    this.DataContext.CloseAction = () =>
                    {
                        if (this.IsVisible)
                        {
                            this.Close();
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }


            // Both registrations are paired with Unregister calls in OnUnloaded.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void CoreWebView2_ContainsFullScreenElementChanged(object sender, object e)
        {
            // The state is flipped rather than queried, so it matches the page only if events
            // alternate between entering and leaving HTML full screen. While IsFullScreen is
            // false, each change asks the manager for the full-screen layout.
            IsBrowserFullScreen = !IsBrowserFullScreen;

            if (!IsFullScreen)
            {
                WindowPositionManager.Current.SetWindowPosition(this, true);
            }
        }

        /// <summary>
        /// Handle window closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                this.DataContext.PropertyChanged -= DataContext_PropertyChanged;
            }

            // Restores the mouse cursor through MouseCursorHelper when the view unloads.
            MouseCursorHelper.ShowMouseCursor(true);

            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            Messenger.Default.Unregister<ApplicationShutdownRequestMessage>(this);
        }

        /// <summary>
        /// Handle shutdown request from the system
        /// </summary>
        /// <param name="message"></param>
        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            // Disposes the WebView2 and clears the field; a later NavigateToString in
            // DataContext_PropertyChanged then throws, and its catch traces the error.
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

        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only Terrain3DHTML changes reach the browser; the whole page is reloaded from
                // the string each time, and failures are traced rather than thrown.
                if (e.PropertyName == "Terrain3DHTML")
                {
                    Browser.NavigateToString(DataContext.Terrain3DHTML);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Terrain3DView.DataContext_PropertyChanged failed: {0}", ex), "Error");
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only from the root grid named layoutRoot or the TextBlock named title.
            if ((e.Source as Grid)?.Name == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as TextBlock)?.Name == "title")
            {
                DragMove();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks within 40 units of the window's top toggle full screen; elsewhere
            // the event is marked handled so it goes no further.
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

        #endregion
    }
}
