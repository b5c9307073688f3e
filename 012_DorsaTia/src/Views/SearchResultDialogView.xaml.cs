/*
 * Shows search results in a borderless, non-modal window that can switch between windowed and full
 * screen. The state lives in the IsFullScreen dependency property. The two commands, the F11
 * routed command and a header double click each change it and then hand it to
 * WindowPositionManager to apply. Show registers the window with WindowObserver once and
 * reactivates it on later calls, while the view model's CloseAction hides the window rather than
 * closing it, so the same instance can come back. Messenger subscriptions made on load rescale the
 * window on zoom changes and save its position on shutdown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Properties;
namespace DorsaTia.Views {

    /// <summary>
    /// Interaction logic for SearchResultDialogView.xaml
    /// </summary>
    public partial class SearchResultDialogView : Window {
        /// <summary>
        /// Shared by all instances; OnLoaded attaches F11 to it, and ExecuteToggleFullScreenCommand
        /// flips the state.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
		private ICommand fullScreenCommand = null;
		private ICommand quitFullScreenCommand = null;

        public new SearchResultDialogViewModel DataContext {
			get { return (SearchResultDialogViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public ICommand FullScreenCommand
        {
			get
			{
				// Created once and cached; its can-execute check disables it while the window is
				// already full screen.
				return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () =>
                {
                    return !IsFullScreen;
                }));
			}
		}
        private void ExecuteFullScreenCommand() {
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }
        public ICommand QuitFullScreenCommand
        {
			get
			{
				// Mirror of FullScreenCommand, enabled only while the window is full screen.
				return quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () =>
                {
                    return IsFullScreen;
                }));
			}
		}
        private void ExecuteQuitFullScreenCommand() {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }
		/// <summary>
		/// Flips the state, so windowed (false) becomes full screen (true), then lets
		/// WindowPositionManager resize the window to match.
		/// </summary>
		private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
		{
			IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
		}
       
        /// <summary>
        /// Defaults to false, so a new window is windowed until OnLoaded applies the restored
        /// value.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(SearchResultDialogView), new PropertyMetadata(false));
		public bool IsFullScreen {
			get { return (bool)GetValue(IsFullScreenProperty); }
			set {
                SetValue (IsFullScreenProperty, value); 
                
            }
		}
		public SearchResultDialogView() {
			InitializeComponent();
            this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
		}

		private void SystemEvents_DisplaySettingsChanged (object sender, EventArgs e) {
            this.FitToScreen();
		}

		/// <summary>
		/// Hides Window.Show, so this runs only when called through a SearchResultDialogView
		/// reference; any failure is logged and swallowed.
		/// </summary>
		public new void Show() {
            try {
                // The first call registers the window with the observer; later calls on a known,
                // possibly hidden window show and activate it.
                if(!WindowObserver.Current.Contains(this)) {
                    WindowObserver.Current.Add(this);
                    base.Show();
                } else {
                    base.Show();
                    WindowObserver.Current.ActivateWindow(this);
                }
            } catch(Exception err) {
                Trace.WriteLine(string.Format("SearchResultDialogView.Show failed: {0}", err), "Error");
            }
        }
		private void OnLoaded(object sender, RoutedEventArgs e) {
                       
            // The data context has been correctly set up at this stage
            this.DataContext.View = this;
			ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(System.Windows.Input.Key.F11));

			this.FitToScreen();

            // now we can restore the window position
			if (DataContext != null) {
				// Restoring the position also reports whether the window was last full screen.
				IsFullScreen = DataContext.RestoreWindowPosition();
				if (DataContext.CloseAction == null) {
					// Saves the position before hiding, so the window reopens where it was left.
					DataContext.CloseAction = new Action(() => {
                        if (IsVisible) {
                            WindowPositionManager.Current.UpdateWindowPosition(this, IsFullScreen);
                            Hide();
                            // this is just a workaround to force the main window on top
							MainViewModel.Current.Parent.Topmost = true;
							MainViewModel.Current.Parent.Topmost = false;
                        }
					});
				}
			}

			Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
			Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        /// <summary>
        /// Saves the position and stops zoom updates; the shutdown subscription stays registered.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) {
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message) {
            WindowPositionManager.Current.UpdateWindowPosition(this, IsFullScreen);
        }

        private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message) {
            this.SetScaleFactor(this, message.UIZoomFactor);
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // this allows us to drag the borderless window around
            if ((e.Source as Grid)?.Name == "layoutRoot") {
                DragMove();
                return;
            }

            // These source types are distinct, so at most one of the following checks starts a
            // drag.
            if (e.Source is Border) {
                DragMove();
            }

            if (e.Source is DockPanel) {
                DragMove();
            }

            if (e.Source is TextBlock) {
                DragMove();
            }

            if (e.Source is SearchResultDialogView) {
                DragMove();
            }
		}

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // only a double click within the header area toggles the full screen mode
			if (e.GetPosition(this).Y >= 40) {
                e.Handled = true;
                return;
            }

            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

    }
}
