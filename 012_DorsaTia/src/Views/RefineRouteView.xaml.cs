using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Input;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using System.Windows.Controls;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for RefineRouteView.xaml
  /// </summary>
  public partial class RefineRouteView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RefineRouteView"/> class.
    /// </summary>
    public RefineRouteView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
    }

    /// <summary>
    /// Gets or sets the data context.
    /// </summary>
    /// <value>
    /// The data context.
    /// </value>
    public new RefineRouteViewModel DataContext
    {
      get => (RefineRouteViewModel)base.DataContext;
      // This writes the same DataContext dependency property as the base setter, so code that sees
      // the window as a plain FrameworkElement reads the same view model.
      set => this.SetValue(FrameworkElement.DataContextProperty, value);
    }
    /// <summary>
    /// Handles the Loaded event of the RefineRouteView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // The point-number box gets focus first, so keyboard input goes there when the dialog opens.
      this.cboRoutePointNumber.Focus();
      // The window must already have its view model when it loads; the view model then reaches the
      // window through View.
      this.DataContext.View = this;
    }

    /// <summary>
    /// Handles the Click event of the buttonOk control.
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      this.Close();
    }

    /// <summary>
    /// Handles the Click event of the buttonCancel control.
    /// </summary>
    /// <param name="sender">The source of the event </param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Handles the Click event of the buttonReset control.
    /// </summary>
    /// <param name="sender">The source of the event</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void buttonReset_Click(object sender, RoutedEventArgs e)
    {
      // Reset ends the dialog with false, as Cancel does. The caller can only tell the two apart
      // by reading IsResetRequested. That flag is static, so it is shared by all instances and not
      // tied to this window.
      RefineRouteViewModel.IsResetRequested = true;
      DialogResult = false;
      this.Close();
    }   

    /// <summary>
    /// Called when left mouse button has been clicked on control.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event args.</param>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Only presses on the background grid or the window itself start a drag; presses on the
      // combo box and buttons are left alone.
      if (e.Source is Grid grid
        && grid.Name == "layoutRoot")
      {
        this.DragMove();
      }

      if (e.Source is Window window
        && window.Name == "this")
      {
        this.DragMove();
      }
    }
  }
}
