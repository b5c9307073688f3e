/*
 * Runs the color picker as a modal window bound to its view model. Zoom scaling is applied only
 * when a main view model exists, and display changes refit the window until it closes. On load the
 * view model receives the window plus commit and cancel actions that close it with a true or false
 * dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
  public partial class ColorPickerDialogView : Window
  {
    public new ColorPickerDialogViewModel DataContext
    {
      get
      {
        return (ColorPickerDialogViewModel)base.DataContext;
      }
      set
      {
        base.DataContext = value;
      }
    }

    public ColorPickerDialogView()
    {
      InitializeComponent();

      if (MainViewModel.Current != null)
      {
        // Do not do this in the designer, it crashes
        this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
      }
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
    {
      this.FitToScreen();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.FitToScreen();

      if (this.DataContext != null)
      {
        this.DataContext.View = this;
        // Only missing actions are filled in, so actions the view model set beforehand are kept.
        if (this.DataContext.CommitAction == null)
        {
          this.DataContext.CommitAction = new Action(() =>
          {
            // Guarded by IsVisible, so invoking the action again after the window has closed does
            // nothing.
            if (this.IsVisible)
            {
              DialogResult = true;
              Close();
            }
          });
        }

        if (this.DataContext.CancelAction == null)
        {
          this.DataContext.CancelAction = new Action(() =>
          {
            if (this.IsVisible)
            {
              DialogResult = false;
              Close();
            }
          });
        }
      }
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Only the root grid or the bare window starts a drag.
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
