/*
 * Window that hosts a WebView2 browser and can switch between normal and full-screen layout. Show
 * registers the window with WindowObserver, or brings the registered one to the front instead of
 * opening it a second time. On load the browser core is initialised from the shared environment,
 * the view model gets this view, and the restored window position decides whether it starts full
 * screen. Every full-screen change flips IsFullScreen first and then asks WindowPositionManager to
 * lay the window out for that state. Messenger registrations made on load are dropped on unload,
 * and the frame-load messages are unregistered in Dispose.
 */
#pragma warning disable 1591

using DorsaTia.Extensions;

namespace DorsaTia.Views {
    
    
    /// <summary>
    /// MapChannelsView
    /// </summary>
    public partial class MapChannelsView : System.Windows.Window, System.IDisposable {
        
        /// <summary>
        /// This command is static and shared by every instance; OnLoaded binds F11 to it, and
        /// ExecuteToggleFullScreenCommand flips the state when it runs.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleFullScreenCommand = new System.Windows.Input.RoutedCommand();
        
        /// <summary>
        /// When true, closing also sets DialogResult to false, which WPF only accepts for a window
        /// opened with ShowDialog.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsModalWindowProperty = System.Windows.DependencyProperty.Register(nameof(IsModalWindow), typeof(bool), typeof(MapChannelsView), new System.Windows.PropertyMetadata(false));
        
        /// <summary>
        /// Defaults to false; FullScreenCommand can run only while this is false and
        /// QuitFullScreenCommand only while it is true.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsFullScreenProperty = System.Windows.DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(MapChannelsView), new System.Windows.PropertyMetadata(false));
        
        private bool _disposed;
        
        /// <summary>
        /// Gets or sets the DataContext
        /// </summary>
        public new DorsaTia.ViewModels.MapChannelsViewModel DataContext {
            get {
                return (DorsaTia.ViewModels.MapChannelsViewModel)base.DataContext;
            }
            set {
                base.DataContext = value;
            }
        }
        
        public void Dispose() {
            this.Dispose(true);
        }
        
        /// <summary>
        /// The _disposed flag makes a second call return at once, so the handle is released and the
        /// messages unregistered only once.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (this._disposed) {
                return;
            }
        
            if (disposing) {
                this._safeHandle?.Dispose();
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DorsaTia.Messages.BrowserFrameLoadStartMessage>(this);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DorsaTia.Messages.BrowserFrameLoadEndMessage>(this);
            }
        
            _disposed = true;
        }
        
        /// <summary>
        /// InstanceName and HomeUrl are carried in ModalWebBrowserClosedMessage when the window is
        /// closed by CloseCommand.
        /// </summary>
        private string InstanceName { get; set; }
        
        private string HomeUrl { get; set; }
        private System.Windows.Input.ICommand fullScreenCommand;
        
        public System.Windows.Input.ICommand FullScreenCommand {
            get {
                // Created on first access and reused afterwards, so bindings always see the same
                // command instance.
                return fullScreenCommand ?? (fullScreenCommand = new DorsaTia.Commands.CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
            }
        }
        
        private void ExecuteFullScreenCommand() {
            this.IsFullScreen = true;
            // The position manager reads the new state, so the flag must be set before this call.
            DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
        private System.Windows.Input.ICommand quitFullScreenCommand;
        
        public System.Windows.Input.ICommand QuitFullScreenCommand {
            get {
                return quitFullScreenCommand ?? (quitFullScreenCommand = new DorsaTia.Commands.CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
            }
        }
        
        private void ExecuteQuitFullScreenCommand() {
            this.IsFullScreen = false;
            DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
        
        private void ExecuteToggleFullScreenCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.IsFullScreen = !this.IsFullScreen;
            DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
        private System.Windows.Input.ICommand closeCommand;
        
        public System.Windows.Input.ICommand CloseCommand {
            get {
                return closeCommand ?? (closeCommand = new DorsaTia.Commands.CommandHandler(() => this.ExecuteCloseCommand(), () => true));
            }
        }
        
        /// <summary>
        /// DialogResult must be set before Close; the closed message is sent after the window has
        /// closed, with null as its second argument.
        /// </summary>
        private void ExecuteCloseCommand() {
            if (this.IsModalWindow) {
                this.DialogResult = false;
            }
            this.Close();
        
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DorsaTia.Messages.ModalWebBrowserClosedMessage(this.HomeUrl, null, this.InstanceName));
        }
        
        public bool IsModalWindow {
            get {
                return (bool)this.GetValue(IsModalWindowProperty);
            }
            set {
                this.SetValue(IsModalWindowProperty, value);
            }
        }
        
        public bool IsFullScreen {
            get {
                return (bool)this.GetValue(IsFullScreenProperty);
            }
            set {
                this.SetValue(IsFullScreenProperty, value);
            }
        }
        
        public bool IsBrowserInitialized {
            get {
                return this.Browser.IsInitialized;
            }
        }
        
        System.Runtime.InteropServices.SafeHandle _safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(System.IntPtr.Zero, true);
        
        public MapChannelsView() {
            this.InitializeComponent();
            
            this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
        }
        /// <summary>
        /// Hides Window.Show so every caller goes through WindowObserver: e.g. a second Show on an
        /// open instance only activates it. Any exception is traced rather than rethrown.
        /// </summary>
        public new void Show() {
            try {
                if (!DorsaTia.Managers.WindowObserver.Current.Contains(this)) {
                    DorsaTia.Managers.WindowObserver.Current.Add(this);
                    base.Show();
                }
                else {
                    DorsaTia.Managers.WindowObserver.Current.ActivateWindow(this);
                    return;
                }
            }
            catch (System.Exception ex) {
                System.Diagnostics.Trace.WriteLine($"MapChannelsView.Show failed: {ex}", "Error");
            }
        }
        /// <summary>
        /// If browser initialisation throws, the exception is caught and loading goes on, so the
        /// view model is still attached and the position restored.
        /// </summary>
        private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if (this.DataContext != null) {
                ToggleFullScreenCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F11));
                try {
                    await this.Browser.EnsureCoreWebView2Async(await DorsaTia.Helpers.WebView2Helper.Environment);
                }
                catch (System.Exception) {
                }
                this.DataContext.View = this;
                // RestoreWindowPosition returns whether the window was full screen, and that value
                // becomes the start state.
                this.IsFullScreen = this.DataContext.RestoreWindowPosition();
            }
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<DorsaTia.Messages.UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<DorsaTia.Messages.ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }
        
        /// <summary>
        /// BeforeClose receives null here; the cursor is made visible again and the two messages
        /// registered in OnLoaded are unregistered.
        /// </summary>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            if (this.DataContext != null) {
                this.DataContext.BeforeClose(null);
            }
            DorsaTia.Helpers.MouseCursorHelper.ShowMouseCursor(true);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DorsaTia.Messages.UIZoomFactorChangedMessage>(this);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DorsaTia.Messages.ApplicationShutdownRequestMessage>(this);
        }
        
        /// <summary>
        /// On shutdown the browser is disposed and the field cleared, so later shutdown messages
        /// skip it.
        /// </summary>
        private void OnApplicationShutdownRequest(DorsaTia.Messages.ApplicationShutdownRequestMessage message) {
            if (this.Browser != null) {
                this.Browser.Dispose();
                this.Browser = null;
            }
        }
        
        private void OnUIZoomFactorChanged(DorsaTia.Messages.UIZoomFactorChangedMessage message) {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }
        
        /// <summary>
        /// Dragging starts only from the root grid or the title text, not from the browser or other
        /// controls.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot") {
                this.DragMove();
            } else if ((e.Source as System.Windows.Controls.TextBlock)?.Name == "title")
            {
                this.DragMove();
            }
        }
        
        /// <summary>
        /// A double click in the top 40 units of the window toggles full screen, e.g. Y = 25
        /// toggles it; lower, e.g. Y = 120, the event is only marked handled and the state stays
        /// unchanged.
        /// </summary>
        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            var position = e.GetPosition(this);
            
            if (position.Y < 40) {
                this.IsFullScreen = !this.IsFullScreen;
                DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
            }
            else {
                e.Handled = true;
            }
        }
    }
}

#pragma warning restore 1591
