/*
 * Hosts the color editor dialog for its view model. The constructor applies the saved UI zoom
 * factor and refits the window on display changes until it closes. On load the window registers
 * itself with the view model and fills in close and cancel actions, so the view model can end the
 * dialog with a true or false result.
 */
using System;
using DorsaTia.ViewModels;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
  public partial class ColorEditorView : Window
  {
    /// <summary>
    /// Typed wrapper over the inherited DataContext: null reads back as null, and an object of any
    /// other type makes the getter throw an InvalidCastException.
    /// </summary>
    public new ColorEditorViewModel DataContext
    {
      get
      {
        return (ColorEditorViewModel)base.DataContext;
      }
      set
      {
        base.DataContext = value;
      }
    }

    public ColorEditorView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
      // Static event subscription, removed again when the window closes.
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
      Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
    {
      this.FitToScreen();
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // A press on the root grid or on the window itself starts a window drag; presses on child
      // controls fall through untouched.
      if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
      {
        this.DragMove();
        return;
      }
      if ((e.Source as Window)?.Name == "this")
      {
        this.DragMove();
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.FitToScreen();

      if (this.DataContext != null)
      {
        this.DataContext.View = this;
        if (this.DataContext.CloseAction == null)
        {
          this.DataContext.CloseAction = new Action(() =>
          {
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
  }
}
