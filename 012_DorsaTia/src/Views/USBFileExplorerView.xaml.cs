/*
 * Shows the USB file explorer as a modal window owned by the main window. The constructor applies
 * the saved zoom factor and refits the window on display changes until it closes. On load the view
 * model gets a reference to the window, and Cancel and drags on the window background are handled
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  public partial class USBFileExplorerView : Window
  {
    public new USBFileExplorerViewModel DataContext
    {
      get
      {
        return (USBFileExplorerViewModel)base.DataContext;
      }
      set
      {
        base.DataContext = value;
      }
    }

    /// <summary>
    /// Blocks until the dialog closes; its result is not returned to the caller.
    /// </summary>
    public static void Show(MainWindow owner)
    {
      USBFileExplorerView usbFileExplorer = new USBFileExplorerView()
      {
        Owner = owner
      };

      usbFileExplorer.ShowDialog();
    }

    public USBFileExplorerView()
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

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.FitToScreen();
      if (this.DataContext != null)
      {
        this.DataContext.View = this;
      }
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult to false marks the dialog as cancelled for the ShowDialog caller.
      this.DialogResult = false;
      Close();
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Dragging begins only from the root grid or the window itself.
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
