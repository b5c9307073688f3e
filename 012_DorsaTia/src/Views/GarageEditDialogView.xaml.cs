/*
 * Edit window for a GarageEditDialogViewModel, shown modeless through a Show that registers it
 * with WindowObserver or activates it if it is already registered. It shares the full-screen
 * command and dependency-property pattern used by other views, with SetWindowPosition applying
 * each change. While open, it refits itself to the screen when display settings change and removes
 * that static handler on Closed. On load it wires the view model's back reference, restored
 * position and CloseAction and subscribes to zoom and shutdown messages; on unload it passes its
 * final state to WindowPositionManager.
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
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    ///     Interaction logic for GarageEditDialogView.xaml
    /// </summary>
    public partial class GarageEditDialogView : Window
    {
        #region Properties

        /// <summary>
        ///     Gets/ sets the VM relating to this view
        /// </summary>
        public new GarageEditDialogViewModel DataContext
        {
            get { return (GarageEditDialogViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        /// <summary>
        ///     Gets/ sets the name of this instance of the app
        /// </summary>
        private string InstanceName { get; set; }

        #endregion

        #region Commands

        /// <summary>
        ///     toggle FullScreen on and off
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

        /// <summary>
        ///     set FullScreen command on and off
        /// </summary>
        public ICommand FullScreenCommand =>
            fullScreenCommand
            ?? ( fullScreenCommand
                 = new CommandHandler( () => { ExecuteFullScreenCommand(); },

                     () => { return !IsFullScreen; } ) );

        /// <summary>
        /// Cached instance backing FullScreenCommand; created on first access.
        /// </summary>
        private ICommand fullScreenCommand;

        /// <summary>
        ///     Fullscreen execute command
        /// </summary>
        private void ExecuteFullScreenCommand()
        {
            // The flag is set first because SetWindowPosition is given the new value to apply.
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        /// <summary>
        /// Executable only while IsFullScreen is true.
        /// </summary>
        public ICommand QuitFullScreenCommand =>
            quitFullScreenCommand
            ?? ( quitFullScreenCommand
                 = new CommandHandler( () => { ExecuteQuitFullScreenCommand(); },

                     () => { return IsFullScreen; } ) );

        private ICommand quitFullScreenCommand;

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }


        /// <summary>
        /// Flips the flag and applies it, the same steps as the double-click path.
        /// </summary>
        void ExecuteToggleFullScreenCommand( object sender, ExecutedRoutedEventArgs e )
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }


        #endregion Commands

        #region Dependency properties

        /// <summary>
        ///     1 If we are full screen
        /// </summary>
        public bool IsFullScreen
        {
            get { return (bool)GetValue( IsFullScreenProperty ); }
            set { SetValue( IsFullScreenProperty, value ); }
        }

        /// <summary>
        /// Defaults to false; OnLoaded replaces it with the value RestoreWindowPosition returns.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty
            = DependencyProperty.Register( "IsFullScreen",
                typeof( bool ),
                typeof( GarageEditDialogView ),
                new PropertyMetadata( false ) );

        #endregion Dependency properties

        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public GarageEditDialogView()
        {
            InitializeComponent();
            this.SetScaleFactor( this, Properties.Settings.Default.UIZoomFactor );

            // SystemEvents is static, so it keeps this window reachable until the handler is
            // removed; the Closed lambda removes it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += ( s, e ) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        #endregion Constructor

        /// <summary>
        /// Runs whenever the display layout changes, for example after a resolution change or a
        /// monitor is removed.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged( object sender, EventArgs e )
        {
            // reposition controls when screen size is changed.
            this.FitToScreen();
        }

        /// <summary>
        /// This hides Window.Show without overriding it, so a call made through a Window-typed
        /// reference runs base Show and bypasses WindowObserver.
        /// </summary>
        public void Show()
        {
            try
            {
                // A second Show on an instance already registered only brings it forward, so it is
                // never added twice.
                if( !WindowObserver.Current.Contains( this ) )
                {
                    WindowObserver.Current.Add( this );
                    base.Show();
                }
                else
                {
                    WindowObserver.Current.ActivateWindow( this );
                }
            }
            catch( Exception ex )
            {
                // Exceptions are written to the trace and swallowed, so the caller gets no signal
                // that Show failed.
                System.Diagnostics.Trace.WriteLine( $"GarageEditDialogView.Show failed: {ex}", "Error" );
            }
        }

        #region Event handlers

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            DataContext.View = this;
            ToggleFullScreenCommand.InputGestures.Add( new KeyGesture( Key.F11 ) );
            // The window is fitted to the screen first, then the view model restores the persisted
            // position and may move it again.
            this.FitToScreen();
            if( DataContext != null )
            {
                IsFullScreen = DataContext.RestoreWindowPosition(); // restore the persisted window position and full screen state

                // A CloseAction already set by a caller is kept; the default one skips Close when
                // the window is not visible.
                if( DataContext.CloseAction == null )
                {
                    DataContext.CloseAction = () =>
                    {
                        if( IsVisible )
                            Close();
                    };
                }
            }

            Messenger.Default.Register< UIZoomFactorChangedMessage >( this, OnUIZoomFactorChanged );
            Messenger.Default.Register< ApplicationShutdownRequestMessage >( this, OnApplicationShutdownRequest );
        }

        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            // Passes the final full-screen state to WindowPositionManager as the window leaves the
            // tree.
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
            // Only the zoom subscription is removed here.
            Messenger.Default.Unregister< UIZoomFactorChangedMessage >( this );
        }

        #endregion

        #region Global event handlers
        private void OnApplicationShutdownRequest( ApplicationShutdownRequestMessage message )
        {
        }

        /// <summary>
        /// Rescales only this window to the zoom carried by the message.
        /// </summary>
        private void OnUIZoomFactorChanged( UIZoomFactorChangedMessage message )
        {
            // this will not - SHOULD NOT ACTUALLY - change the setting, just set it on the parent window
            this.SetScaleFactor( this, message.UIZoomFactor );
        }
        #endregion

        #region Private event handlers

        private void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            var grid = e.Source as Grid;
            // A press on the root grid or on vehiclesGrid drags the window and returns at once.
            if( grid?.Name == "layoutRoot" || grid?.Name == "vehiclesGrid" )
            {
                DragMove();
                return;
            }


            if( (e.Source as Grid)?.Name == "layoutRoot" )
                DragMove();

            // Any Border or TextBlock source also starts a drag, whatever its name.
            if( e.Source is Border )
                DragMove();

            if( e.Source is TextBlock )
                DragMove();
        }

        private void OnMouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            // Only double-clicks above 40 pixels from the window's top edge toggle full screen; at
            // Y 40 or lower the event is marked handled and nothing changes.
            if( e.GetPosition( this ).Y >= 40 )
            {
                e.Handled = true;
                return;
            }

            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        #endregion
    }
}
