/*
 * Hosts a CacheExplorerViewModel in a window that the user moves by dragging its root grid or
 * title text. Full-screen state lives in the IsFullScreen dependency property. FullScreenCommand,
 * QuitFullScreenCommand, the routed toggle and a double-click near the top each change that flag
 * and then pass it to WindowPositionManager.SetWindowPosition to apply it. On load the view model
 * gets a back reference to the window and returns the restored full-screen flag, and the window
 * subscribes to zoom messages. On unload it clears IsUndocked, shows the mouse cursor and drops
 * the zoom subscription.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32.SafeHandles;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    ///     Interaction logic for CacheExplorerWindowView.xaml
    /// </summary>
    public partial class CacheExplorerWindowView : Window, IDisposable
    {
        #region Private members

        /// <summary>
        /// Makes Dispose idempotent: after the first call, later calls return at once.
        /// </summary>
        private bool _disposed;
        // ReSharper disable once InconsistentNaming
        SafeHandle _safeHandle = new SafeFileHandle( IntPtr.Zero, true );

        #endregion

        #region Properties

        #region DataContext

        /// <summary>
        ///     Gets/ sets the VM relating to this view
        /// </summary>
        public new CacheExplorerViewModel DataContext
        {
            // Hides Window.DataContext with a typed view; a null value passes through as null,
            // which the handlers below check for, but a non-null object of another type throws
            // InvalidCastException.
            get { return (CacheExplorerViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        #endregion

        #region Commands

        /// <summary>
        ///     toggle FullScreen on and off
        /// </summary>
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
        /// <summary>
        ///     set FullScreen command on and off
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                // Built on first access and cached in fullScreenCommand, so every binding gets the
                // same instance; its can-execute returns false while already full screen, so the
                // command disables itself.
                return fullScreenCommand ?? ( fullScreenCommand = new CommandHandler( () =>
                    {
                        ExecuteFullScreenCommand();
                    },

                    () =>
                    {
                        return !IsFullScreen;
                    } ) );
            }
        }
        private ICommand fullScreenCommand;
        /// <summary>
        /// Fullscreen execute command
        /// </summary>
        private void ExecuteFullScreenCommand()
        {
            // The flag is set first because SetWindowPosition is given the new value to apply.
            IsFullScreen = true;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        public ICommand QuitFullScreenCommand
        {
            get
            {
                // Mirror of FullScreenCommand: executable only while IsFullScreen is true.
                return quitFullScreenCommand
                       ?? ( quitFullScreenCommand = new CommandHandler( () =>
                           {
                               ExecuteQuitFullScreenCommand();
                           },

                           () =>
                           {
                               return IsFullScreen;
                           } ) );
            }
        }
        private ICommand quitFullScreenCommand;

        private void ExecuteQuitFullScreenCommand()
        {
            IsFullScreen = false;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        /// <summary>
        /// Flips the state, for example false to true, then applies it exactly as the two commands
        /// do.
        /// </summary>
        void ExecuteToggleFullScreenCommand( object sender, ExecutedRoutedEventArgs e )
        {
            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        #endregion

        #region CloseCommand

        public ICommand CloseCommand
        {
            get
            {
                // Its can-execute always returns true, so closing is never disabled.
                return closeCommand
                       ?? ( closeCommand = new CommandHandler( () =>
                           {
                               ExecuteCloseCommand();
                           },

                           () =>
                           {
                               return true;
                           } ) );
            }
        }
        private ICommand closeCommand;

        /// <summary>
        ///     Execute closing command on click
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // WPF throws InvalidOperationException when DialogResult is set on a window not shown
            // with ShowDialog, so IsModalWindow gates it.
            if( IsModalWindow )
                DialogResult = false;

            // Cleared before Close so the view model sees the docked state even if DataContext is
            // later dropped.
            if( DataContext != null )
                DataContext.IsUndocked = false;

            Close();
        }

        #endregion

        #region Dependency properties

        /// <summary>
        ///     True if the window should be shown modal, parent dialog is blocked
        /// </summary>
        public bool IsModalWindow
        {
            get { return (bool)GetValue( IsModalWindowProperty ); }
            set { SetValue( IsModalWindowProperty, value ); }
        }
        /// <summary>
        /// Defaults to false, so DialogResult is left alone unless a caller sets this.
        /// </summary>
        public static readonly DependencyProperty IsModalWindowProperty = DependencyProperty.Register( "IsModalWindow",
            typeof( bool ),
            typeof( CacheExplorerWindowView ),
            new PropertyMetadata( false ) );

        /// <summary>
        ///     1 If we are full screen
        /// </summary>
        public bool IsFullScreen
        {
            get { return (bool)GetValue( IsFullScreenProperty ); }
            set { SetValue( IsFullScreenProperty, value ); }
        }

        /// <summary>
        /// Defaults to false; OnLoaded overwrites it with the restored state when a view model is
        /// present.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register( "IsFullScreen",
            typeof( bool ),
            typeof( CacheExplorerWindowView ),
            new PropertyMetadata( false ) );

        #endregion

        #endregion

        #region Constructor, Dispose

        /// <summary>
        /// Constructor
        /// </summary>
        public CacheExplorerWindowView()
        {
            // The visual tree must exist before SetScaleFactor can apply the persisted zoom to it.
            InitializeComponent();
            
            // scale the initial UI size to what is persisted in settings
            this.SetScaleFactor( this, Properties.Settings.Default.UIZoomFactor );
        }

        /// <summary>
        /// Public entry point that runs the managed-release path of Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
        }

        protected virtual void Dispose( bool disposing )
        {
            if( _disposed )
                return;

            // With disposing false, the managed handle is not touched.
            if( disposing )
                _safeHandle?.Dispose();

            _disposed = true;
        }

        #endregion

        #region Events

        #region Loaded / Unloaded

        /// <summary>
        /// Everything that needs the view model is skipped when DataContext is null, but the zoom
        /// subscription is made either way.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            if( DataContext != null )
            {
                // InputGestures belongs to the static command, so the F11 gesture is shared by
                // every instance of this window.
                ToggleFullScreenCommand.InputGestures.Add( new KeyGesture( Key.F11 ) );
                DataContext.View = this;

                IsFullScreen = DataContext.RestoreWindowPosition(); // restore the persisted window position and full screen state
            }

            // Registered with this window as recipient so the Unregister in OnUnloaded removes
            // exactly this subscription.
            Messenger.Default.Register< UIZoomFactorChangedMessage >( this, OnUIZoomFactorChanged );
        }


        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            if( DataContext != null )
                DataContext.IsUndocked = false;

            // Makes sure the cursor is visible once the window is gone.
            MouseCursorHelper.ShowMouseCursor( true );

            Messenger.Default.Unregister< UIZoomFactorChangedMessage >( this );
        }

        #endregion

        #region Global event handlers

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
            // Dragging starts only when the press lands directly on the grid named layoutRoot or
            // the TextBlock named title; presses on other controls reach them unchanged, and the
            // return avoids a second DragMove call.
            if( (e.Source as Grid)?.Name == "layoutRoot" )
            {
                DragMove();
                return;
            }

            if( (e.Source as TextBlock)?.Name == "title" )
            {
                DragMove();
            }
        }

        private void OnMouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            // Y is measured from the window's top edge, so only the band above 40 pixels toggles:
            // a double-click at Y 12 switches state, while one at Y 40 or lower is marked handled
            // and ignored.
            if( e.GetPosition( this ).Y >= 40 )
            {
                e.Handled = true;
                return;
            }

            IsFullScreen = !IsFullScreen;
            WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
        }

        #endregion

        #endregion
    }
}
