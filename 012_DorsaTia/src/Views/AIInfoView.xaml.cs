#pragma warning disable 1591

using System.Linq;
using DorsaTia.Extensions;

namespace DorsaTia.Views {
    
    
    /// <summary>
    /// AIInfoView
    /// </summary>
    public partial class AIInfoView : System.Windows.Window {
        
        /// <summary>
        /// Static, so every instance of this window shares one command and one gesture list.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ToggleFullScreenCommand = new System.Windows.Input.RoutedCommand();
        
        public static readonly System.Windows.DependencyProperty IsFullScreenProperty = System.Windows.DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(AIInfoView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty IsCompactModeProperty = System.Windows.DependencyProperty.Register(nameof(IsCompactMode), typeof(bool), typeof(AIInfoView), new System.Windows.PropertyMetadata(false));
        
        private System.Windows.Input.ICommand fullScreenCommand;
        
        public System.Windows.Input.ICommand FullScreenCommand {
            get {
                // Created once on first access. It can execute only while not full screen, so it
                // is disabled in full screen.
                return fullScreenCommand ?? (fullScreenCommand = new DorsaTia.Commands.CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
            }
        }
        
        private void ExecuteFullScreenCommand() {
            this.IsFullScreen = true;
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
            DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, false);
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
        /// The position is saved before hiding. Hide rather than Close keeps the instance reusable
        /// and leaves the Closed handler, and with it the unsubscribe, unrun.
        /// </summary>
        private void ExecuteCloseCommand() {
            DorsaTia.Managers.WindowPositionManager.Current.UpdateWindowPosition(this, this.IsFullScreen);
            this.Hide();
        }
        
        public bool IsFullScreen {
            get {
                return (bool)this.GetValue(IsFullScreenProperty);
            }
            set {
                this.SetValue(IsFullScreenProperty, value);
            }
        }
        
        public bool IsCompactMode {
            get {
                return (bool)this.GetValue(IsCompactModeProperty);
            }
            set {
                this.SetValue(IsCompactModeProperty, value);
            }
        }
        
        public new DorsaTia.ViewModels.AIInfoViewModel DataContext {
            get {
                return (DorsaTia.ViewModels.AIInfoViewModel)base.DataContext;
            }
            set {
                base.DataContext = value;
            }
        }
        
        public AIInfoView() {
            this.InitializeComponent();
            
            this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
            
            // SystemEvents is static and holds this window through the handler until Closed
            // removes it. A hidden window stays subscribed.
            global::Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => global::Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }
        
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e) {
            this.FitToScreen();
        }
        
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Dragging starts only from the layoutRoot grid, the window itself or any DockPanel.
            // Presses on other controls are left alone so they keep their own clicks.
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot") {
                this.DragMove();
            } else if ((e.Source as System.Windows.Window)?.Name == "this") {
                this.DragMove();
            }
            else if (e.Source is System.Windows.Controls.DockPanel) {
                this.DragMove();
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            this.DataContext.View = this;
            // Adds F11 to the shared static command's gesture list on every Loaded.
            ToggleFullScreenCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F11));
            this.FitToScreen();
            
            if (this.DataContext != null) {
                // The restored value says whether the window was last left full screen.
                this.IsFullScreen = this.DataContext.RestoreWindowPosition();
                
                // Actions the view model already set are kept. Only missing ones get defaults.
                if (this.DataContext.CloseAction == null) {
                    this.DataContext.CloseAction = () => { this.Hide(); };
                }
            
                if (this.DataContext.ScrollToItemAction == null) {
                    // Last() and First() throw on an empty AIItems, so this assumes at least one
                    // item. Ascending order selects the last item, otherwise the first.
                    this.DataContext.ScrollToItemAction = () => {
                        if (this.DataContext.SortOrderAscending) {
                            this.listViewAIItems.SelectedItem = this.DataContext.AIItems.Last();
                            this.listViewAIItems.ScrollIntoView(this.listViewAIItems.SelectedItem);
                        }
                        else {
                            this.listViewAIItems.SelectedItem = this.DataContext.AIItems.First();
                            this.listViewAIItems.ScrollIntoView(this.listViewAIItems.SelectedItem);
                        }
                    };
                }
            }
            
            // Registered on Loaded and removed on Unloaded, so zoom changes reach the window only
            // while it is loaded.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<DorsaTia.Messages.UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }
        
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DorsaTia.Messages.UIZoomFactorChangedMessage>(this);
        }
        
        private void OnUIZoomFactorChanged(DorsaTia.Messages.UIZoomFactorChangedMessage message) {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }
        
        private void OnResized(object sender, System.Windows.SizeChangedEventArgs e) {
            // Follows the actual window state, so maximizing by any means also counts as full
            // screen.
            this.IsFullScreen = this.WindowState == System.Windows.WindowState.Maximized;
            // Any width below 700 switches to the compact layout.
            this.IsCompactMode = this.Width < 700;
        }
        
        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            var position = e.GetPosition(this);
            
            // Double-click toggles only in the top strip, which is 40 high, and not in its
            // rightmost 260. For example, with ActualWidth 1000, only Y < 40 and X <= 740 toggle.
            // Clicks elsewhere are marked handled.
            if (position.Y >= 40) {
                e.Handled = true;
                return;
            }
            if (position.X > this.ActualWidth - 260) {
                e.Handled = true;
                return;
            }
            this.IsFullScreen = !this.IsFullScreen;
            DorsaTia.Managers.WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
    }
}

#pragma warning restore 1591
