using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using System.Windows.Controls;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for TraveldayOptionsView.xaml
  /// </summary>
  public partial class TraveldayOptionsView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TraveldayOptionsView"/> class.
    /// </summary>
    public TraveldayOptionsView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
    }


    /// <summary>
    /// Gets or sets the data context.
    /// </summary>
    /// <value>
    /// The data context.
    /// </value>
    public new TraveldayOptionsViewModel DataContext
    {
      get => (TraveldayOptionsViewModel)base.DataContext;
      set => base.DataContext = value;
    }

    /// <summary>
    /// Handles the Loaded event of the TraveldayOptionsView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (this.DataContext != null)
      {
        this.DataContext.View = this;
      }
      if (this.DataContext != null
        && this.DataContext.StartSplittingAction == null)
      {
        // An action supplied before load is kept. Otherwise the dialog ends with true only through
        // the view model's StartSplittingAction, which tells the caller to start splitting.
        this.DataContext.StartSplittingAction = () =>
        {
          // A call after the window is hidden or closed does nothing, so DialogResult is not set
          // on a window that is no longer shown.
          if (this.IsVisible)
          {
            this.DialogResult = true;
            this.Close();
          }
        };
      }
    }

    /// <summary>
    /// Handles the Click event of the buttonCancel control.
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      // Cancel always ends with false, so the caller does not split the route.
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Called when left mouse button has been clicked on control.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Dragging starts only on the background grid or the window itself, so the combo boxes, the
      // date picker and the list keep their own mouse handling.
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
    /// Handles the MouseWheel event of the ComboBox for average travel speed.
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseWheelEventArgs"/> instance containing the event data.</param>
    private void OnMouseWheelAverageSpeed(object sender, MouseWheelEventArgs e)
    {
      // The travel-time and average-speed boxes use the same helper; sender tells it which box was
      // scrolled.
      Helpers.ComboBoxHelper.ScrollToNearestItem(sender, e);      
    }

    /// <summary>
    /// Handles the MouseWheel event of the ComboBox for average travel time.
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseWheelEventArgs"/> instance containing the event data.</param>
    private void OnMouseWheelTravelTime(object sender, MouseWheelEventArgs e)
    {
      Helpers.ComboBoxHelper.ScrollToNearestItem(sender, e);      
    }
  }
}
