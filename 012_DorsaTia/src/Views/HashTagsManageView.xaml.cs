namespace DorsaTia.Views
{
  using System;
  using System.Windows;
  using System.Windows.Input;
  using Microsoft.Win32;
  using DorsaTia.Extensions;
  using DorsaTia.Properties;
  using DorsaTia.ViewModels;
  using SysControls = System.Windows.Controls;

  /// <summary>
  /// Interaction logic for HashTagsManageView.xaml
  /// </summary>
  public partial class HashTagsManageView : Window
  {
    /// <summary>
    /// Gets or sets the data context
    /// </summary>
    public new HashTagsManageViewModel DataContext
    {
      get
      {
        // A direct cast: a DataContext of another type throws here instead of returning null.
        return (HashTagsManageViewModel)base.DataContext;
      }

      set
      {
        base.DataContext = value;
      }
    }
    /// <summary>
    /// Create New Instance of the <see cref="HashTagsManageView"/>
    /// </summary>
    public HashTagsManageView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
      // The handler is static, so the window stays referenced by SystemEvents until it is removed
      // when the window closes.
      SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
      this.Closed += (s, args) => SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);

    }

    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
      this.FitToScreen();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Fits the window again on load, since the scale factor and screen may have changed since
      // construction.
      this.FitToScreen();
      // This dereference runs before the null check below, so the view-model must be assigned
      // before the window loads.
      this.DataContext.View = this;

      // If the view-model has no commit or cancel action of its own,
      // close the dialog with the matching result while it is visible.
      if (this.DataContext != null)
      {
        if (this.DataContext.CommitAction == null)
        {
          this.DataContext.CommitAction = () =>
          {
            // IsVisible keeps a late call from setting DialogResult on a window that is closed or
            // not shown.
            if (this.IsVisible)
            {
              this.DialogResult = true;
              this.Close();
            }
          };
        }
        if (this.DataContext.CancelAction == null)
        {
          this.DataContext.CancelAction = () =>
          {
            if (this.IsVisible)
            {
              this.DialogResult = false;
              this.Close();
            }
          };
        }
      }
    }

    /// <summary>
    /// Setting DialogResult closes a modal dialog by itself; the explicit Close also covers a
    /// window shown non-modally.
    /// </summary>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

      if ((e.Source as SysControls.Grid)?.Name == "layoutRoot")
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
