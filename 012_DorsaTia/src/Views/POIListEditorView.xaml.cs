using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for POIListEditorView.xaml
  /// </summary>
  public partial class POIListEditorView : Window
  {
    /// <summary>
    /// Routed toggle bound in markup; its handler flips full-screen mode and stores the position.
    /// </summary>
    public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
    #region Dependency-Properties

    /// <summary>
    /// is true if the window is in full screen mode
    /// </summary>
    public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(Boolean), typeof(POIListEditorView), new PropertyMetadata(false));

    #endregion

    #region Commands

    private ICommand fullScreenCommand = null;
    private ICommand quitFullScreenCommand = null;
    private ICommand closeCommand = null;

    #endregion

    #region Properties

    /// <summary>Gets or sets POI List Editor ViewModel</summary>
    public new POIListEditorViewModel DataContext { get { return (POIListEditorViewModel)base.DataContext; } set { base.DataContext = value; } }

    #endregion

    #region Constructor

    /// <summary>
    /// constructor of the class
    /// </summary>
    public POIListEditorView()
    {
      // initialize the window
      InitializeComponent();

      // initialize zoom factor
      this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);

      // subscribe to the display changed event to be able to keep the window within the visible region
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      this.Closed += (s, args) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// called when the display settings changed, keeps the window within the visible region
    /// </summary>
    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
      // A monitor or resolution change could leave the window off-screen.
      this.FitToScreen();
    }

    /// <summary>
    /// is called to allow moving the window by dragging it with the mouse
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var obj = e.Source as Grid;
      // Dragging starts only on the layout root or the window background, so clicks on child
      // controls keep their own behaviour.
      if (obj != null && obj.Name == "layoutRoot")
      {
        DragMove();

        return;
      }

      // special handling for the window/background
      if ((e.Source as Window)?.Name == "this")
      {
        DragMove();
      }
    }

    /// <summary>
    /// called when the window has been loaded, sets the view of POI List Editor ViewModel
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // set view
      if (DataContext is not null)
      {
        // The view model gets this window before the close action is created, since that action
        // closes this window.
        DataContext.View = this;
      }

      // ensure window is shown with a valid position and size 
      this.FitToScreen();

      // set default close action
      if (DataContext is not null && DataContext.CloseAction is null)
      {
        // Only supplied when the caller set none; closing is skipped if the window is no longer
        // visible.
        DataContext.CloseAction = new(() =>
        {
          if (this.IsVisible)
          {
            this.Close();
          }
        });
      }
    }

    /// <summary>Gets command to toggle full screen mode</summary>
    public ICommand FullScreenCommand { get { return this.fullScreenCommand ?? (this.fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => !this.IsFullScreen)); } }

    /// <summary>
    /// change to full screen mode
    /// </summary>
    private void ExecuteFullScreenCommand()
    {
      // The flag is set before the position is stored, so the manager receives the new mode.
      this.IsFullScreen = true;

      // remember window position
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>Gets command to leave full screen mode</summary>
    public ICommand QuitFullScreenCommand { get { return this.quitFullScreenCommand ?? (this.quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => this.IsFullScreen)); } }

    /// <summary>
    /// leave full screen mode
    /// </summary>
    private void ExecuteQuitFullScreenCommand()
    {
      this.IsFullScreen = false;

      // remember window position
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>
    /// toggle full screen mode
    /// </summary>
    private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // Unlike the two commands above, this toggles without a CanExecute check.
      this.IsFullScreen = !this.IsFullScreen;

      // remember window position
      WindowPositionManager.Current.SetWindowPosition(this, this.IsFullScreen);
    }

    /// <summary>Gets close command</summary>
    public ICommand CloseCommand { get { return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true)); } }

    /// <summary>
    /// close window
    /// </summary>
    private void ExecuteCloseCommand()
    {
      this.Close();
    }

    /// <summary>Gets/sets indicating if the window is showing in full screen mode</summary>
    public bool IsFullScreen
    {
      get
      {
        return (bool)GetValue(IsFullScreenProperty);
      }
      set
      {
        SetValue(IsFullScreenProperty, value);
      }
    }

    #endregion
  }
}
