/*
 * Window listing known USB devices for its view model. It scales to the saved zoom factor and
 * refits whenever display settings change until it is closed. On load it gives the view model a
 * reference to itself, and it closes with a false dialog result when Cancel is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;

namespace DorsaTia.Views
{
  public partial class USBKnownDevicesView : Window
  {
    /// <summary>
    /// Casts the inherited DataContext; assigning an object of another type makes reads throw.
    /// </summary>
    public new USBKnownDevicesViewModel DataContext
    {
      get
      {
        return (USBKnownDevicesViewModel)base.DataContext;
      }
      set
      {
        base.DataContext = value;
      }
    }

    public USBKnownDevicesView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
      // Static event subscription, removed again when the window closes.
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
      this.FitToScreen();
    }

    private void OnLoaded(Object sender, RoutedEventArgs e)
    {
      this.FitToScreen();
      // Without a view model the window still fits itself but has nothing to register with.
      if (this.DataContext != null)
      {
        this.DataContext.View = this;
      }
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      Close();
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Presses on the root grid or the window body move the window; other presses are ignored
      // here.
      if ((e.Source as Grid)?.Name == "layoutRoot")
      {
        this.DragMove();
        return;
      }
      if ((e.Source as Window)?.Name == "this")
      {
        this.DragMove();
      }
    }
  }
}
