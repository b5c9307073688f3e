/*
 * Standalone window that hosts the smart folder list for a SmartFoldersViewModel. Full screen can
 * be toggled by the bound commands, by F11 and by a double-click on the title bar; each flips
 * IsFullScreen and then asks WindowPositionManager to place the window. Show registers the window
 * with WindowObserver, so a second Show only activates it. On load the window hands itself to the
 * view model, restores its position and listens for zoom changes. On unload it sets IsUndocked to
 * false, shows the mouse cursor and stops listening.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32.SafeHandles;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Clipboard = System.Windows.Clipboard;
using Trace = System.Diagnostics.Trace;

namespace DorsaTia.Views;

public partial class SmartFoldersWindowView : Window, IDisposable {
    private bool _disposed;

    /// <summary>
    /// This command is static, so the F11 gesture added in OnLoaded goes into one gesture list
    /// shared by every instance.
    /// </summary>
    public static RoutedCommand ToggleFullScreenCommand = new();
    
    ICommand fullScreenCommand;
    /// <summary>
    /// Created on first read. It can run only while the window is not full screen, and
    /// QuitFullScreenCommand only while it is.
    /// </summary>
    public ICommand FullScreenCommand {
        get {
            return fullScreenCommand ??
                ( fullScreenCommand = new CommandHandler( () => ExecuteFullScreenCommand(), () => !IsFullScreen ) );
        }
    }

    void ExecuteFullScreenCommand() {
        IsFullScreen = true;
        WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
    }

    ICommand quitFullScreenCommand;
    public ICommand QuitFullScreenCommand {
        get {
            return quitFullScreenCommand ??
                ( quitFullScreenCommand = new CommandHandler( () => ExecuteQuitFullScreenCommand(), () => IsFullScreen ) );
        }
    }

    void ExecuteQuitFullScreenCommand() {
        IsFullScreen = false;
        WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
    }

    void ExecuteToggleFullScreenCommand( object sender, ExecutedRoutedEventArgs e ) {
        IsFullScreen = !IsFullScreen;
        WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
    }

    ICommand closeCommand;
    public ICommand CloseCommand {
        get {
            return closeCommand ??
                ( closeCommand = new CommandHandler( () => ExecuteCloseCommand(), () => true ) );
        }
    }

    void ExecuteCloseCommand() {
        // WPF throws if DialogResult is set on a window that was not opened with ShowDialog, which
        // is why the modal check is needed.
        if (IsModalWindow)
            DialogResult = false;

        if (DataContext != null)
            DataContext.IsUndocked = false;

        Close();
    }

    public static readonly DependencyProperty IsModalWindowProperty = DependencyProperty.Register(
        nameof(IsModalWindow), typeof( bool ), typeof( SmartFoldersWindowView ), new PropertyMetadata( false ) );

    public bool IsModalWindow {
        get { return (bool)GetValue( IsModalWindowProperty ); }
        set { SetValue( IsModalWindowProperty, value ); }
    }

    public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(
        nameof(IsFullScreen), typeof( bool ), typeof( SmartFoldersWindowView ), new PropertyMetadata( false ) );

    public bool IsFullScreen {
        get { return (bool)GetValue( IsFullScreenProperty ); }
        set { SetValue( IsFullScreenProperty, value ); }
    }

    readonly SafeHandle _safeHandle = new SafeFileHandle( IntPtr.Zero, true );

    public new SmartFoldersViewModel DataContext {
        get { return (SmartFoldersViewModel)base.DataContext; }
        set { base.DataContext = value; }
    }

    public SmartFoldersWindowView() {
        InitializeComponent();
        this.SetScaleFactor( this, Settings.Default.UIZoomFactor );
    }

    /// <summary>
    /// Hides Window.Show, so it runs only when called through this type. Exceptions are written to
    /// the trace and not rethrown.
    /// </summary>
    public new void Show() {
        try {
            if (!WindowObserver.Current.Contains( this )) {
                WindowObserver.Current.Add( this );

                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                base.Show();
            } else
                WindowObserver.Current.ActivateWindow( this );
        }
        catch (Exception ex) {
            System.Diagnostics.Trace.WriteLine( $"SmartFoldersWindowView.Show failed: {ex}", "Error" );
        }
    }

    void OnLoaded( object sender, RoutedEventArgs e ) {
        if (DataContext != null) {
            ToggleFullScreenCommand.InputGestures.Add( new KeyGesture( Key.F11 ) );
            DataContext.View = this;

            // The full-screen state is taken from the value that RestoreWindowPosition returns.
            IsFullScreen = DataContext.RestoreWindowPosition();
        }

        // Matched by the Unregister in OnUnloaded, so the messenger stops calling a window that
        // has been unloaded.
        Messenger.Default.Register<UIZoomFactorChangedMessage>( this, OnUIZoomFactorChanged );
    }

    void OnUnloaded( object sender, RoutedEventArgs e ) {
        if (DataContext != null)
            DataContext.IsUndocked = false;

        MouseCursorHelper.ShowMouseCursor( true );

        Messenger.Default.Unregister<UIZoomFactorChangedMessage>( this );
    }

    void OnUIZoomFactorChanged( UIZoomFactorChangedMessage message ) {
        this.SetScaleFactor( this, message.UIZoomFactor );
    }

    void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
        if ((e.Source as Grid)?.Name == "layoutRoot")
            DragMove();
        else if ((e.Source as TextBlock)?.Name == "title")
            DragMove();
    }

    /// <summary>
    /// Example: a double-click at Y=12 toggles full screen, while one at Y=60 is marked handled and
    /// ignored.
    /// </summary>
    void OnMouseDoubleClick( object sender, MouseButtonEventArgs e ) {
        // only for title bar
        if (e.GetPosition( this ).Y >= 40) {
            e.Handled = true;
            return;
        }

        IsFullScreen = !IsFullScreen;
        WindowPositionManager.Current.SetWindowPosition( this, IsFullScreen );
    }

    public void Dispose() {
        Dispose( true );
    }

    /// <summary>
    /// Runs only once, because later calls return at the _disposed guard. The handle is released
    /// only when called with true, as Dispose() does.
    /// </summary>
    protected virtual void Dispose( bool disposing ) {
        if (_disposed)
            return;

        if (disposing)
            _safeHandle?.Dispose();

        _disposed = true;
    }
}
