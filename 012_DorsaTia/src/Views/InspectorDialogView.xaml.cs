/*
 * Non-modal inspector window driven by an InspectorDialogViewModel, with a full-screen state held
 * in the IsFullScreen dependency property. That state can be changed by the two bindable commands,
 * by the F11 routed command or by a double-click near the top edge, and every change is passed to
 * WindowPositionManager along with the window. Show uses WindowObserver so that only one instance
 * is opened; a second call activates the existing window instead. Loading links the view model to
 * the window, restores its saved position, installs a close action and subscribes to zoom and
 * refresh messages; unloading saves the position and drops those subscriptions.
 */
using System;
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
    /// Interaction logic
    /// </summary>
    public partial class InspectorDialogView
    {
        #region Class Properties

        /// <summary>
        /// Static, so these commands and the key gestures added to them in OnLoaded are shared by
        /// every instance of this window.
        /// </summary>
        public static RoutedCommand CloseInspectorCommand = new RoutedCommand();
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        /// Hides the base property with a typed one; the getter returns null when no context is
        /// set.
        /// </summary>
        public InspectorDialogViewModel DataContext
        {
            get => (InspectorDialogViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        private string InstanceName { get; set; }

        private ICommand fullScreenCommand;

        public ICommand FullScreenCommand
        {
            get
            {
                // Created on first read; its can-execute check is true only outside full screen,
                // the reverse of QuitFullScreenCommand, so at most one of the two is enabled at a
                // time.
                return fullScreenCommand ??= new CommandHandler(ExecuteFullScreenCommand, () => !IsFullScreen);
            }
        }

        private void ExecuteFullScreenCommand()
        {
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private ICommand quitFullScreenCommand;

        public ICommand QuitFullScreenCommand
        {
            get
            {
                return quitFullScreenCommand ??= new CommandHandler(ExecuteQuitFullScreenCommand, () => IsFullScreen);
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        private void ExecuteCloseInspectorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext?.CloseCommand?.CanExecute(null) ?? false) DataContext.CloseCommand.Execute(null);
        }

        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }
        #endregion

        #region Dependenxy Properties
        public bool IsFullScreen
        {
            get => (bool)GetValue(IsFullScreenProperty);
            set => SetValue(IsFullScreenProperty, value);
        }

        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(nameof(IsFullScreen), typeof(bool), typeof(InspectorDialogView), new PropertyMetadata(false));

        #endregion

        #region Constructors

        public InspectorDialogView()
        {
            InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            // Refits the window when monitors or resolution change. The handler is removed on close,
            // since SystemEvents holds a static reference to this window.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Because this hides Window.Show with new, it only runs when called through an
        /// InspectorDialogView reference; a call through a Window reference goes straight to the
        /// base Show and skips the observer. Exceptions are written to the trace and swallowed, so
        /// the caller sees no failure.
        /// </summary>
        public new void Show()
        {
            try
            {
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
                System.Diagnostics.Trace.WriteLine($"InspectorDialogView.Show failed: {ex}", "Error");
            }
        }

        #endregion

        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DataContext.View = this;

            CloseInspectorCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            this.FitToScreen();

            if (DataContext != null)
            {
                // The full-screen flag is taken from whatever RestoreWindowPosition returns.
                IsFullScreen = DataContext.RestoreWindowPosition();
                // An existing CloseAction is kept; the installed one checks IsVisible so it does
                // not close a window that is already hidden.
                if (DataContext.CloseAction == null) DataContext.CloseAction = (() =>
                {
                    if (IsVisible) Close();
                });
            }

            // Registered with this window as recipient so that OnUnloaded can remove exactly these
            // subscriptions.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            Messenger.Default.Register<RefreshInspectorMessage>(this, OnRefreshInspector);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The current position is saved with the full-screen flag before the window goes away.
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);

            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            Messenger.Default.Unregister<RefreshInspectorMessage>(this);
        }

        private void OnRefreshInspector(RefreshInspectorMessage message)
        {
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging works from background elements (the root grid, any Border or TextBlock, and
            // the elevation profile view), while controls such as buttons keep their clicks.
            if ((e.Source as Grid)?.Name == "layoutRoot") DragMove();
            else if (e.Source is Border) DragMove();
            else if (e.Source is TextBlock) DragMove();
            else if (e.Source is InspectorElevationProfileView) DragMove();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // Only double-clicks in the top 40 device-independent units toggle full screen; for
            // example, Y = 12 toggles it, while Y = 40 or more marks the event handled and changes
            // nothing.
            if (p.Y >= 40)
            {
                e.Handled = true;
                return;
            }
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        #endregion
    }
}
