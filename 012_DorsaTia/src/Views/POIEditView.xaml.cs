using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for POIEditView.xaml
  /// </summary>
  public partial class POIEditView : Window
  {
    /// <summary>
    /// Routed commands shared by every instance; OnLoaded binds Return and Escape to them.
    /// </summary>
    public static RoutedCommand AcceptCommand = new RoutedCommand();
    public static RoutedCommand CancelCommand = new RoutedCommand();

    #region Properties

    /// <summary>Gets or sets POIEditViewModel</summary>
    public new POIEditViewModel DataContext { get { return (POIEditViewModel)base.DataContext; } set { base.DataContext = value; } }

    #endregion

    #region Constructor

    /// <summary>
    /// constructor of the class
    /// </summary>
    public POIEditView()
    {
      // initialize the window
      InitializeComponent();

      // initialize zoom factor
      this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);

      // subscribe to the display changed event to be able to keep the window within the visible region
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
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
    /// is called when the user clicks the OK button
    /// </summary>
    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      // sets the Dialog result value to indicate success
      DialogResult = true;

      Close();
    }

    /// <summary>
    /// is called when the user clicks the Cancel button
    /// </summary>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      // sets the Dialog result value to indicate cancelling the editor
      DialogResult = false;

      Close();
    }

    /// <summary>
    /// execute the accept command
    /// </summary>
    private void ExecuteAcceptCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // sets the Dialog result value to indicate success
      DialogResult = true;

      Close();
    }

    /// <summary>
    /// execute the cancel command
    /// </summary>
    private void ExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // sets the Dialog result value to indicate cancelling the editor
      DialogResult = false;

      Close();
    }

    /// <summary>
    /// is called when the window is displayed, adapt the window to the screen size
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // ensure window is shown within the physically visible area 
        this.FitToScreen();

        // add accept and cancel keys
        AcceptCommand.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.None));
        // The gestures belong to static commands, so each load adds another Return or Escape
        // gesture to the same collection.
        CancelCommand.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));

      }
      catch (Exception ex)
			{
        // display message box to user
        MessageBoxEx.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// is called to allow moving the window by dragging it with the mouse
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var obj = e.Source as Grid;
      // Only the layout root or the window background starts a drag; child controls keep their
      // clicks.
      if (obj is not null && obj.Name == "layoutRoot")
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
    /// assign View to POIEditViewModel after DataContext changed
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (DataContext is not null)
      {
        // Runs on every DataContext change, so a replaced view model also receives this window.
        DataContext.View = this;
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (DataContext is not null)
      {
        // The view model gets its BeforeClose call on unload, whether OK, Cancel or a command
        // closed the window.
        DataContext.BeforeClose(null);
      }
    }

    /// <summary>
    /// is called when the window is closed, detaches from the display settings event
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
      base.OnClosed(e);
    }
    #endregion

  }
}
