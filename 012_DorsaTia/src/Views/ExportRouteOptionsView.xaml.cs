using System;
using System.Windows;
using System.Windows.Input;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Diagnostics;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for ExportRouteOptionsView.xaml
  /// </summary>
  public partial class ExportRouteOptionsView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ExportRouteOptionsView"/> class.
    /// </summary>
    public ExportRouteOptionsView()
    {
      this.InitializeComponent();
      this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
      // A change to the display settings refits the window to the current screen.
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingsChanged;
      this.Closed += (s, e) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingsChanged;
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
    public ExportRouteOptionsViewModel DataContext
    {
      get => (ExportRouteOptionsViewModel)base.DataContext;
      set => base.DataContext = value;
    }

    /// <summary>
    /// Handles the Loaded event of the ExportRouteOptionsView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Any exception while loading is written to Trace under the "Error" category and not
      // rethrown, so the dialog still opens. Steps after the failing one are skipped.
      try
      {
        this.FitToScreen();

        if (this.DataContext != null)
        {
          // Explicit null checks keep actions the caller set earlier; only a missing one gets the
          // default.
          if (this.DataContext.CancelAction == null)
          {
            this.DataContext.CancelAction = () =>
            {
              // ExportRouteManager.Current.Close runs before the visibility check, so it runs on
              // every cancel, even when the window is already hidden.
              Managers.ExportRouteManager.Current.Close();
              if (IsVisible)
              {
                DialogResult = false;
                Close();
              }
          };
          }

          if (this.DataContext.CloseAction == null)
          {
            this.DataContext.CloseAction = () =>
            {
              Managers.ExportRouteManager.Current.Close();
              if (this.IsVisible)
              {
                // Close ends with true and cancel with false; the caller can only tell the two
                // apart by the ShowDialog result.
                this.DialogResult = true;
                this.Close();
              }
          };
          }
        }

        this.DataContext.View = this;
      }
      catch (Exception exception)
      {
        Trace.WriteLine(string.Format("ExportRouteOptionsView.OnLoaded failed: {0}", exception), "Error");
      }
    }

    /// <summary>
    /// Called when left mouse button has been clicked on control.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Dragging starts only on the background grid or the window itself; the combo boxes and
      // buttons keep their clicks.
      if (e.Source is Grid grid
        && grid.Name == "layoutRoot")
      {
        this.DragMove();
        return;
      }

      if (e.Source is Window window
        && window.Name == "this")
      {
        this.DragMove();
      }
    }

    /// <summary>
    /// Handles the Activated event of the ExportRouteOptionsView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnActivated(object sender, EventArgs e)
    {
      // Activated fires each time the window regains focus, so the view refreshes after every
      // return from another window. The ?. makes this do nothing while no view model is set.
      this.DataContext?.RefreshView();
    }
  }
}
