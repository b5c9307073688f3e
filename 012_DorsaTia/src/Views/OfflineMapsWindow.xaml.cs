namespace DorsaTia.Views
{
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using DorsaTia.Commands;
  using DorsaTia.Contracts;
  using DorsaTia.Extensions;
  using DorsaTia.Managers;
  using DorsaTia.Properties;
  using DorsaTia.ViewModels;

  /// <summary>
  /// Window host for the offline maps sections. Uses a normal
  /// <see cref="Window"/> chrome (resize, maximize, close) so the data
  /// can stay visible while the user interacts with the rest of the
  /// application.
  /// </summary>
  public partial class OfflineMapsWindow : IWindowPersistance
  {
    private const double TitleBarButtonsWidth = 140d; 
    private const double TitleBarHeight = 42.0;
    string IWindowPersistance.PersistanceName
    {
      get { return "OfflineMapsWindow"; }
    }
    private ICommand fullScreenCommand;

    /// <summary>
    /// Gets the Full Screen Command
    /// </summary>
    public ICommand FullScreenCommand
    {
      get
      {
        // Created once on first read; CanExecute is false while full screen so it only enters full
        // screen.
        return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => !IsFullScreen));
      }
    }

    private void ExecuteFullScreenCommand()
    {
      IsFullScreen = true;
      // Passes the new state so the position manager applies the full-screen layout after the flag
      // is set.
      WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
    }
    private ICommand quitFullScreenCommand;

    /// <summary>
    /// Gets the UnFull Screen Command
    /// </summary>
    public ICommand QuitFullScreenCommand
    {
      get
      {
        // The enabled state is the inverse of FullScreenCommand, so at most one of the two is
        // enabled at a time.
        return quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => IsFullScreen));
      }
    }

    private void ExecuteQuitFullScreenCommand()
    {
      IsFullScreen = false;
      WindowPositionManager.Current.SetWindowPosition(this, false);
    }
    private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // Flip first, then hand the new state to the position manager; doing it in the other order
      // would apply the old layout.
      IsFullScreen = !IsFullScreen;
      WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
    }
    /// <summary>
    /// Toggle Full Screen Command
    /// </summary>
    public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

    /// <summary>
    /// Dependency property for Is Full Screen
    /// </summary>
    public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register(
  "IsFullScreen",
  typeof(bool),
  typeof(OfflineMapsWindow),
  new PropertyMetadata(false));

    /// <summary>
    /// OnResized overwrites this on every size change, so the value follows whether the window is
    /// maximized.
    /// </summary>
    public bool IsFullScreen
    {
      get { return (bool)GetValue(IsFullScreenProperty); }
      set { SetValue(IsFullScreenProperty, value); }
    }

    /// <summary>
    /// Gets or sets the data context (the offline maps view-model).
    /// </summary>
    public new OfflineMapsViewModel DataContext
    {
      get
      {
        return base.DataContext as OfflineMapsViewModel;
      }

      set
      {
        base.DataContext = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OfflineMapsWindow"/> class.
    /// </summary>
    public OfflineMapsWindow()
    {
      // InitializeComponent must run first, because mapsSection exists only after the XAML is
      // loaded.
      InitializeComponent();
      // Let the maps section take its full share of the window vertically
      // instead of capping the inner list height at the panel default.
      this.mapsSection.ListMaxHeight = double.PositiveInfinity;
      // Applies the saved zoom at construction so the first layout already uses it.
      this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
    }

    /// <summary>
    /// Window loaded: registers F11 for the full screen toggle, sizes the
    /// section rows and kicks off the remote catalog refresh in the
    /// background.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // The command is static and shared by every window, so the count check keeps a second window
      // from adding F11 again.
      if (ToggleFullScreenCommand.InputGestures.Count == 0)
      {
        ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));
      }
      // Sizes the rows from the expanders' starting state, before any expand or collapse event
      // arrives.
      UpdateSectionRowHeights();
      var vm = this.DataContext;
      if (vm == null)
      {
        return;
      }
      // The catch only sees exceptions thrown synchronously when the call starts; a failure that
      // comes later is not reported here.
      try
      {
        vm.EnsureRemoteCatalogAsync(true);
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("OfflineMapsWindow.OnLoaded failed: {0}", ex), TraceLevel.Warning.ToString());
      }
    }

    private void UpdateSectionRowHeights()
    {
      // Returns early if the named elements are not created yet or the grid has fewer than three
      // rows, so rows 1 and 2 always exist below.
      if (this.sectionsGrid == null
        || this.sectionsGrid.RowDefinitions.Count < 3
        || this.mapsExpander == null
        || this.extrasExpander == null)
      {
        return;
      }
      // When both sections are open, maps takes 2 of the 3 star shares and extras takes 1, so in a
      // 600 pixel space maps gets about 400 and extras about 200.
      this.sectionsGrid.RowDefinitions[1].Height = this.mapsExpander.IsExpanded
        ? new GridLength(2d, GridUnitType.Star)
        : GridLength.Auto;
      this.sectionsGrid.RowDefinitions[2].Height = this.extrasExpander.IsExpanded
        ? new GridLength(1d, GridUnitType.Star)
        : GridLength.Auto;
    }

    private void OnSectionExpandedChanged(object sender, RoutedEventArgs e)
    {
      this.UpdateSectionRowHeights();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Escape closes the window without a dialog result; Handled stops the key from reaching
      // child controls.
      if (e.Key == Key.Escape)
      {
        e.Handled = true;
        this.Close();
      }
    }
    /// <summary>
    /// On resized
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The windows state</param>
    private void OnResized(object sender, System.Windows.SizeChangedEventArgs e)
    {
      // Runs on every size change, so a maximize or restore made outside the commands still
      // updates IsFullScreen.
      IsFullScreen = this.WindowState == System.Windows.WindowState.Maximized;
    }

    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var position = e.GetPosition(this);
      // Double-clicks below the TitleBarHeight (42) strip are swallowed so they do not toggle full
      // screen.
      if (position.Y >= OfflineMapsWindow.TitleBarHeight)
      {
        e.Handled = true;
        return;
      }

      // Determine if click is on close / minimize / maximize buttons, those are expected to be top
      // right of the title bar.

      if ((position.X > this.ActualWidth - OfflineMapsWindow.TitleBarButtonsWidth))
      {
        e.Handled = true;
        return;
      }
      IsFullScreen = !IsFullScreen;
      WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
    }
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove is skipped while maximized.
      if (this.WindowState == System.Windows.WindowState.Maximized)
      {
        return;
      }
      // Only clicks on the root grid, on a DockPanel or on the window itself start a drag, so
      // clicks on controls keep working.
      if ((e.Source as Grid)?.Name == "layoutRoot" || (e.Source as DockPanel != null))
      {
        this.DragMove();
      }
      if ((e.Source as Window)?.Name == "this")
      {
        this.DragMove();
      }
    }
  }
}
