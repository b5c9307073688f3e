/*
 * A dialog window for a track or route description. It shares the full-screen, modeless Show, zoom
 * scaling, drag and title-bar double-click logic of the other views, but it hosts no browser. The
 * IsFullScreen dependency property is changed by the commands, the F11 routed command and the
 * double click, and each of these then passes it to WindowPositionManager. OnLoaded links the view
 * model to the window and takes the starting full-screen flag from it. It also registers for zoom
 * changes, which OnUnloaded removes after saving the window position.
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
    /// Interaction logic for TrackOrRouteDescriptionDialogView.xaml
    /// </summary>
    public partial class TrackOrRouteDescriptionDialogView : Window
    {
        #region Attributes

        private ICommand fullScreenCommand;
        private ICommand quitFullScreenCommand;
        /// <summary>
        /// Static, so the F11 gesture added in OnLoaded is attached to a command shared by every
        /// instance of this window.
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
        public static readonly DependencyProperty IsFullScreenProperty =
        DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(TrackOrRouteDescriptionDialogView), new PropertyMetadata(default(bool)));

        #endregion

        #region Properties

        /// <summary>
        /// Typed access to the view model; the direct cast throws InvalidCastException if an object
        /// of another type was set, and null passes through.
        /// </summary>
        public TrackOrRouteDescriptionDialogViewModel DataContext
        {
            get { return (TrackOrRouteDescriptionDialogViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public ICommand FullScreenCommand
        {
            get
            {
                // Created lazily and cached; enabled only while the window is not full screen.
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
                // Created lazily; enabled only while the window is full screen.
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
        /// Executed handler for the routed toggle; flips the flag and repositions the window.
        /// </summary>
        private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
        }

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        #endregion

        #region Constructors

        public TrackOrRouteDescriptionDialogView()
        {
            InitializeComponent();
            // Applies the stored zoom factor; OnUIZoomFactorChanged handles later changes.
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
                // An already registered window is only activated, so calling Show again does not
                // open a second view.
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
                // Errors are traced and not rethrown.
                Trace.WriteLine(string.Format("TrackOrRouteDescriptionDialogView.Show failed: {0}", error), "Error");
            }
        }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a view model, the gesture, view link and position restore are skipped, but
            // the messenger registrations still run.
            if (DataContext != null)
            {
                ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
                DataContext.View = this;
                // The view model's RestoreWindowPosition result becomes the starting full-screen
                // flag.
                IsFullScreen = DataContext.RestoreWindowPosition();
            }
            Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Saves the position before the zoom registration is removed.
            WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
            Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
            // Makes the mouse cursor visible again after the window unloads.
            MouseCursorHelper.ShowMouseCursor(true);
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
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
            // Besides the root grid and the title text, a press directly on any Canvas also starts
            // a window drag.
            if (((e.Source as Grid)?.Name) == "layoutRoot")
            {
                DragMove();
            }
            else if ((e.Source as TextBlock)?.Name == "title")
            {
                DragMove();
            }
            else if (e.Source is Canvas)
            {
                DragMove();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // A double click in the top 40 units toggles full screen; a double click lower down is
            // only marked handled.
            if (p.Y < 40)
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
