using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  /// <summary>
  /// Interaction logic for MouseActionsView.xaml
  /// </summary>
  public partial class MouseActionsView: UserControl
  {
    #region Properties

    /// <summary>Gets or sets MouseActionsViewModel </summary>
    public new MouseActionsViewModel DataContext { get { return (MouseActionsViewModel)base.DataContext; } set { base.DataContext = value; } }

    #endregion

    #region Constructor

    /// <summary>
    /// constructor of the class
    /// </summary>
    public MouseActionsView() : base()
    {
      // initialize component
      InitializeComponent();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// is called when the size of the used space has been changed
    /// </summary>
    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      try
      {
        // Only width changes are reported, so the view model's PopupWidth follows the control's
        // current width.
        if (e.WidthChanged && this.DataContext is not null)
        {
          this.DataContext.PopupWidth = e.NewSize.Width;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// is called when the user clicks the button to set color of a route point
    /// </summary>
    private void ButtonRoutePointColor_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (sender is Button button && button.ContextMenu is not null)
        {
          // stop timer while the user selects a color
          if (this.DataContext is not null)
          {
            // The popup stays open and its close timer stops while the colour menu is shown, so it
            // does not close mid-selection.
            this.DataContext.RemainOpen = true;
            this.DataContext.ClosePopupTimer.Stop();
          }

          // open popup and monitor closing
          button.ContextMenu.Closed -= ContextMenuRoutePointColor_Closed;
          // Removing the handler first keeps repeated clicks from attaching it more than once.
          button.ContextMenu.Closed += ContextMenuRoutePointColor_Closed;
          button.ContextMenu.PlacementTarget = button;
          button.ContextMenu.Placement = PlacementMode.Bottom;
          // The menu opens below the button on a left click, not only on right-click.
          button.ContextMenu.IsOpen = true;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// is called after closing the menu of route point color button
    /// </summary>
    private void ContextMenuRoutePointColor_Closed(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.DataContext is not null)
        {
          // Closing the menu closes the whole popup, whether or not a colour was picked.
          this.DataContext.RemainOpen = false;
          this.DataContext.IsOpen = false;
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion

  }
}
