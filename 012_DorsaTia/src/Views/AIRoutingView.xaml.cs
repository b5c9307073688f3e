/*
 * Code-behind for a window that switches between normal and full-screen placement through
 * WindowPositionManager and keeps IsFullScreen in step with the result. It is triggered by two
 * commands, a routed toggle bound to F11, a double click near the top edge, and resizing. On load
 * it links itself to its AIRoutingViewModel, restores the saved placement and installs a close
 * action that stores the placement and hides the window. Content is rescaled from the saved zoom
 * setting at construction and again on each zoom message, and the window refits when display
 * settings change.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class AIRoutingView : System.Windows.Window
    {
        /// <summary>
        /// Bindable placement flag; the commands' CanExecute checks read it, and OnResized
        /// overwrites it with the maximized state.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(AIRoutingView), new PropertyMetadata(false));

        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        private ICommand fullScreenCommand;
        private ICommand quitFullScreenCommand;
        /// <summary>
        /// Set by OnResized: a width of 650 gives true, 800 gives false.
        /// </summary>
        public static readonly DependencyProperty IsCompactModeProperty = DependencyProperty.Register("IsCompactMode", typeof(bool), typeof(AIRoutingView), new PropertyMetadata(false));

        public ICommand FullScreenCommand
        {
            get
            {
                // Built once and cached; it can run only while not full screen, the opposite of
                // QuitFullScreenCommand, so the two are never enabled together.
                return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => this.ExecuteFullScreenCommand(), () => !this.IsFullScreen));
            }
        }

        private void ExecuteFullScreenCommand()
        {
            this.IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
        
        public ICommand QuitFullScreenCommand
        {
            get
            {
                return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => this.ExecuteQuitFullScreenCommand(), () => this.IsFullScreen));
            }
        }

        private void ExecuteQuitFullScreenCommand()
        {
            this.IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, false);
        }

        /// <summary>
        /// Handler for ToggleFullScreenCommand; flips the flag and applies the new placement, the
        /// same steps as the title-area double click.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.IsFullScreen = !this.IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
                
        public bool IsFullScreen
        {
            get
            {
                return (bool)this.GetValue(IsFullScreenProperty);
            }

            set
            {
                this.SetValue(IsFullScreenProperty, value);
            }
        }

        public bool IsCompactMode
        {
            get
            {
                return (bool)this.GetValue(IsCompactModeProperty);
            }

            set
            {
                this.SetValue(IsCompactModeProperty, value);
            }
        }


        /// <summary>
        /// Typed view of Window.DataContext; the hard cast throws InvalidCastException if another
        /// object type was assigned.
        /// </summary>
        public new AIRoutingViewModel DataContext
        {
            get
            {
                return (AIRoutingViewModel)base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        public AIRoutingView()
        {
            InitializeComponent();

            WindowExtensions.SetScaleFactor(this, this, Settings.Default.UIZoomFactor);

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // SystemEvents is static and keeps a reference to the handler, so removing it on
            // Closed lets the closed window be released.
            Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.FitToScreen();
        }

        /// <summary>
        /// Drags only when the press lands on the layoutRoot grid, the window itself or a
        /// DockPanel, so clicks on other controls keep their own behaviour.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
            {
                  this.DragMove();
                  return;
            }

            if ((e.Source as System.Windows.Window)?.Name == "this")
            {
                this.DragMove();
            }

            if (e.Source is System.Windows.Controls.DockPanel)
            {
                this.DragMove();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DataContext.View = this;

            // add gestures
            ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            this.FitToScreen();

            if (this.DataContext != null)
            {
                this.IsFullScreen = this.DataContext.RestoreWindowPosition();

                // We only want to close down the application when the main window is closed
                if (this.DataContext.CloseAction == null)
                {
                    // Installed only if no close action exists yet; it saves the placement and
                    // full-screen state, then hides the window rather than closing it.
                    this.DataContext.CloseAction = new Action(() =>
                    {
                        WindowPositionManager.Current.UpdateWindowPosition(this, this.IsFullScreen);

                        this.Hide();
                    });
                }
            }


            // Paired with the Unregister call in OnUnloaded.
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
        {
            WindowExtensions.SetScaleFactor(this, this, message.UIZoomFactor);
        }

        private void OnResized(object sender, SizeChangedEventArgs e)
        {
            this.IsFullScreen = this.WindowState == WindowState.Maximized;
            this.IsCompactMode = this.Width < 700;
        }

        /// <summary>
        /// Only double clicks in the top 40 units and left of the rightmost 260 units toggle; with
        /// ActualWidth 1000, (500, 20) toggles while (800, 20) or (500, 60) is marked handled and
        /// ignored.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(this);
            if (pos.Y >= 40)
            {
                e.Handled = true;
                return;
            }

            if (pos.Y <= 40 && this.ActualWidth - 260 < pos.X)
            {
                e.Handled = true;
                return;
            }


            this.IsFullScreen = !this.IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
        }
    }
}
