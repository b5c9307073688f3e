using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using System.Windows.Controls;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for USBSelectDeviceView.xaml
  /// </summary>
  public partial class USBSelectDeviceView : Window
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="USBSelectDeviceView"/> class.
    /// </summary>
    public USBSelectDeviceView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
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
    /// Gets or sets the data context.
    /// </summary>
    /// <value>
    /// The data context.
    /// </value>
    public USBSelectDeviceViewModel DataContext
    {
      get => (USBSelectDeviceViewModel)base.DataContext;
      set => base.DataContext = value;
    }

    /// <summary>
    /// Called when control has been loaded.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.FitToScreen();

      if (this.DataContext != null)
      {
        this.DataContext.View = this;
        // ??= keeps an action the view model or caller has already set; only a missing one gets
        // this default, which ends the dialog with true.
        this.DataContext.CloseAction ??= () =>
        {
          // A call that arrives after the window is hidden or closed does nothing, so DialogResult
          // is never set on a window that is no longer shown.
          if (IsVisible)
          {
            DialogResult = true;
            Close();
          }
        };

        this.DataContext.CancelAction ??= () =>
        {
          if (IsVisible)
          {
            DialogResult = false;
            Close();
          }
        };
      }
    }

    /// <summary>
    /// Called when left mouse button has been clicked on control.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Drag only when the press lands on the root grid or the window itself. A press on a button,
      // the combo box or the tree keeps that control's own behaviour.
      if (e.Source is Grid grid
        && grid.Name == "layoutRoot")
      {
        DragMove();
      }

      if (e.Source is Window window
        && window.Name == "this")
      {
        DragMove();
      }
    }
  }
}
