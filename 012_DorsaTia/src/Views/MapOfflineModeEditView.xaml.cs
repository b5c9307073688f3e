/*
 * Hosts the offline map area editor. On load the window registers itself with its view model and
 * supplies close and cancel actions. Once loaded, the map control is handed to the view model,
 * starts from the main map's view, and reports its visible bounds back after every view change.
 */
using System;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.CustomControls;

namespace DorsaTia.Views
{
  public partial class MapOfflineModeEditView : Window
  {
    public new MapOfflineModeEditViewModel DataContext
    {
      get
      {
        return (MapOfflineModeEditViewModel)base.DataContext;
      }
      set
      {
        base.DataContext = value;
      }
    }

    public MapOfflineModeEditView()
    {
      InitializeComponent();
      this.SetScaleFactor(this, DorsaTia.Properties.Settings.Default.UIZoomFactor);
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
    {
      this.FitToScreen();
    }

    private void OnLoaded(Object sender, RoutedEventArgs e)
    {
      this.FitToScreen();

      if (this.DataContext != null)
      {
        this.DataContext.View = this;
        // Actions set by the view model beforehand are left in place.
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

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if ((e.Source as Window)?.Name == "this")
      {
        this.DragMove();
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }

    private void OnMapSizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    private void OnBingMapLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        this.customMap.Center = DorsaTia.ViewModels.MainViewModel.Current.Map.Center;
        // The editor opens two zoom levels further out than the main map, so a main zoom of 12
        // gives 10 here, showing more area around the current view.
        this.customMap.ZoomLevel = DorsaTia.ViewModels.MainViewModel.Current.Map.ZoomLevel - 2;
      }
      catch (Exception ex)
      {
        // Any failure, such as a missing main map, is only traced; the map keeps its default view
        // and the window still opens.
        System.Diagnostics.Trace.WriteLine($"MapOfflineModeEditView.OnBingMapLoaded failed: {ex}", "Error");
      }
    }

    private void OnMapLoaded(object sender, RoutedEventArgs e)
    {
      this.DataContext.CustomMap = this.customMap;
    }

    private void OnTargetViewChanged(object sender, MapEventArgs e)
    {
      if (this.DataContext != null)
      {
        // Keeps the view model's rectangle in step with the area currently shown.
        this.DataContext.MapBoundingRectangle = this.customMap.BoundingRectangle;
      }
    }
  }
}
