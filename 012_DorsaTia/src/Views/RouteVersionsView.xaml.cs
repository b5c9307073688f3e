using System;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.ViewModels;
using DorsaTia.Commands;
using DorsaTia.Properties;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Managers;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for RouteVersionsView.xaml
  /// </summary>
  public partial class RouteVersionsView : Window
  {
    /// <summary>
    /// Both commands are built on first read and then cached, so bindings always get the same
    /// instance.
    /// </summary>
    private System.Windows.Input.ICommand fullScreenCommand;
    private System.Windows.Input.ICommand quitFullScreenCommand;

    /// <summary>
    /// Represents the toggle full-screen command.
    /// </summary>
    public static System.Windows.Input.RoutedCommand ToggleFullScreenCommand = new();

    /// <summary>
    /// Gets the full screen command.
    /// </summary>
    /// <value>The full screen command.</value>
    public System.Windows.Input.ICommand FullScreenCommand
    {
      get
      {
        // CanExecute is false while in full screen and the quit command's is the opposite, so
        // exactly one of the two is enabled at any time.
        return this.fullScreenCommand ??= (new CommandHandler(() =>
        {
          this.ExecuteFullScreenCommand();
        }, () => { return !this.IsFullScreen; }));
      }
    }

    /// <summary>
    /// Executes the full screen command.
    /// </summary>
    private void ExecuteFullScreenCommand()
    {
      // The flag is set first because SetWindowPosition receives the new state as its argument.
      this.IsFullScreen = true;
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>
    /// Gets the quit full screen command.
    /// </summary>
    /// <value>The quit full screen command.</value>
    public System.Windows.Input.ICommand QuitFullScreenCommand
    {
      get
      {
        return this.quitFullScreenCommand ??= (new CommandHandler(() =>
        {
          this.ExecuteQuitFullScreenCommand();
        }, () => { return this.IsFullScreen; }));
      }
    }

    /// <summary>
    /// Executes the quit full screen command
    /// </summary>
    private void ExecuteQuitFullScreenCommand()
    {
      this.IsFullScreen = false;
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>
    /// Executes the toggle full screen command.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
    private void ExecuteToggleFullScreenCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // The F11 toggle has no CanExecute and works in either state. The two commands above are
      // each limited to one state.
      this.IsFullScreen = !this.IsFullScreen;
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the window is in full screen mode.
    /// </summary>
    /// <value>
    ///   <c>true</c> if window is in full screen mode; otherwise, <c>false</c>.
    /// </value>
    public bool IsFullScreen
    {
      // IsFullScreen is a dependency property so XAML can bind to it or trigger on it. Its default
      // is false until OnLoaded restores the saved state.
      get => (bool)this.GetValue(IsFullScreenProperty);
      set => this.SetValue(IsFullScreenProperty, value);
    }

    /// <summary>
    /// Defines the IsFullScreen dependency property.
    /// </summary>
    public static readonly DependencyProperty IsFullScreenProperty =
        DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(RouteVersionsView),
        new PropertyMetadata(false));

    /// <summary>
    /// Gets or sets the data context.
    /// </summary>
    /// <value>
    /// The data context.
    /// </value>
    public new RouteVersionsViewModel DataContext
    {
      get => (RouteVersionsViewModel)base.DataContext;
      set => base.DataContext = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RouteVersionsView"/> class.
    /// </summary>
    public RouteVersionsView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
    }

    /// <summary>
    /// Handles changes on the display settings.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
      this.FitToScreen();
    }

    /// <summary>
    /// Called when left mouse button has been clicked on control.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Each branch returns after DragMove, so one press starts at most one drag. Presses on the
      // header DockPanel also drag the window.
      if (e.Source is Grid grid
        && grid.Name == "layoutRoot")
      {
        DragMove();
        return;
      }

      if (e.Source is Window window
        && window.Name == "this")
      {
        DragMove();
        return;
      }

      if (e.Source is DockPanel)
      {
        DragMove();
      }
    }

    /// <summary>
    /// Called when control has been loaded.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // The gesture is added to the static command, so it applies wherever ToggleFullScreenCommand
      // is bound, not only in this window.
      ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

      this.FitToScreen();
      // The size is scaled only for zoom factors strictly between 0.5 and 3. For example, 1.5
      // turns an 800 x 600 window into 1200 x 900. Factors of 0.5, 3, zero or negative keep the
      // fitted size.
      if (MainViewModel.Current.UIZoomFactor > 0.5
        && MainViewModel.Current.UIZoomFactor < 3)
      {
        this.Width = this.ActualWidth * MainViewModel.Current.UIZoomFactor;
        this.Height = this.ActualHeight * MainViewModel.Current.UIZoomFactor;
      }

      if (this.DataContext != null)
      {
        this.DataContext.CloseAction ??= () =>
        {
          if (IsVisible)
          {
            Close();
          }
        };

        // The full-screen flag takes whatever RestoreWindowPosition returns, so the window opens
        // in its saved state. Without a view model the flag keeps its default of false.
        this.IsFullScreen = this.DataContext.RestoreWindowPosition();
      }

      // Register to messenger.
      Messenger.Default.Register<UIZoomFactorChangedMessage>(this, this.OnUIZoomFactorChanged);
    }

    /// <summary>
    /// Called when control is unloaded.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      // Unregister to messenger.
      Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
    }

    /// <summary>
    /// Called when UI zoom factor has been changed.
    /// </summary>
    /// <param name="message">Notification message.</param>
    private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
    {
      // The message's zoom factor is used, not the saved setting, so an open window follows live
      // zoom changes.
      this.SetScaleFactor(this, message.UIZoomFactor);
    }

    /// <summary>
    /// Called when control has been resized.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnResized(object sender, SizeChangedEventArgs e)
    {
      // Every resize re-derives the flag from WindowState. Maximizing or restoring through the
      // system therefore keeps IsFullScreen and both commands' CanExecute in step; maximized
      // counts as full screen.
      IsFullScreen = this.WindowState == WindowState.Maximized;
    }

    /// <summary>
    /// Handles the <see cref="E:DataContextChanged" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.DataContext != null)
      {
        // The DataContext can change after load, so each new view model is pointed back at this
        // window here.
        this.DataContext.View = this;
      }
    }

    /// <summary>
    /// Raises the <see cref="E:Closing" /> event.
    /// </summary>
    /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      // Closing only hides the window; Cancel is always set, so the instance survives and can be
      // shown again. This also applies to Close() called through CloseAction. The message tells
      // listeners the window went away.
      this.Visibility = Visibility.Hidden;
      e.Cancel = true;
      Messenger.Default.Send(new RouteVersionsViewClosedMessage());
    }

    /// <summary>
    /// Called when mouse has been double clicked.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      System.Windows.Point mousePosition = e.GetPosition(this);
      // Only double clicks in the top strip toggle full screen. A click at Y = 39.9 toggles; one
      // at Y = 40 or below is marked handled and ignored.
      if (mousePosition.Y >= 40d)
      {
        e.Handled = true;
        return;
      }

      IsFullScreen = !IsFullScreen;
      WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
    }
  }
}
