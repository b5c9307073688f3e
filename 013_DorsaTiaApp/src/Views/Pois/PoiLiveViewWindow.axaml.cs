/*
 * Hosts the POI live view in one of two modes: docked as a sidebar along the right edge of the
 * owner window, or floating freely. Changes to IsSideBar and the owner's move and resize events
 * all lead to SetzeLage. SetzeLage turns the owner's pixel position into logical units, gets the
 * target rectangle from PoiLiveSidebarLayout and scales the position back to pixels. The owner
 * subscriptions made in the constructor are removed in OnClosing.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Window for the active Poi view (sidebar and floating)
/// </summary>
public partial class PoiLiveViewWindow : Window, IWindowPersistance
{
  private readonly PoiLiveViewModel _vm;
  private readonly Window _owner;
  /// <summary>
  /// Acts as a one-shot timer because its Tick handler stops it, so each shown preview is hidden
  /// once after ImagePreviewTimeout.
  /// </summary>
  private readonly DispatcherTimer _bildvorschauZeitgeber;

  /// <inheritdoc />
  public string PersistanceName => "PoiLiveView";

  /// <summary>
  /// Constructor
  /// </summary>
  public PoiLiveViewWindow(PoiLiveViewModel vm, Window owner)
  {
    _vm = vm;
    _owner = owner;
    DataContext = vm;

    InitializeComponent();

    // Lets the view model ask for confirmation through a warning message box that is owned by this
    // window and carries the localized POI live view title.
    vm.ConfirmAsync = message =>
      MessageBox.ConfirmAsync(this, message, Loc("Poi_Title_POILiveView"), MessageBoxIcon.Warning);

    _bildvorschauZeitgeber = new DispatcherTimer
    {
      Interval = PoiLiveViewModel.ImagePreviewTimeout
    };

    _bildvorschauZeitgeber.Tick += (_, _) =>
    {
      _bildvorschauZeitgeber.Stop();
      _vm.IsPoiImagePreviewVisible = false;
    };

    Opened += OnOpened;
    Closing += OnClosing;
    // Stopping the timer here keeps a pending Tick from changing the view model after the window
    // has closed.
    Closed += (_, _) =>
    {
      _bildvorschauZeitgeber.Stop();
      _vm.OnClosed();
    };

    vm.PropertyChanged += (_, e) =>
    {
      if (e.PropertyName == nameof(PoiLiveViewModel.IsPinned))
      {
        Topmost = _vm.IsPinned;
        return;
      }

      if (e.PropertyName == nameof(PoiLiveViewModel.IsSideBar))
      {
        // Docken aus dem Maximieren bricht die Docked Layoutberechnung
        if (WindowState == WindowState.Maximized)
        {
          WindowState = WindowState.Normal;
        }

        if (_vm.IsSideBar)
        {
          DockToOwner();
        }
        else
        {
          LeaveSidebar();
        }

        return;
      }

      if (e.PropertyName == nameof(PoiLiveViewModel.IsPoiImagePreviewVisible))
      {
        StarteOderStoppeBildvorschau();
      }
    };

    // These handlers re-dock the sidebar whenever the owner moves or resizes.
    owner.PositionChanged += OnOwnerMoved;
    owner.SizeChanged += OnOwnerResized;
  }

  /// <summary>
  /// Lokalisierten Text zurueckgeben
  /// </summary>
  private static string Loc(string key) => Localization.Loc.Instance[key];

  private void OnOpened(object? sender, EventArgs e)
  {
    Topmost = _vm.IsPinned;

    if (_vm.IsSideBar)
    {
      DockToOwner();
    }
    else
    {
      WindowPositionManager.Current.RestoreWindowPosition(this);
    }

    _vm.IsVisible = true;
  }

  private void OnClosing(object? sender, WindowClosingEventArgs e)
  {
    // Nur die freie Position/Groesse merken (nicht die sidebar Position)
    if (!_vm.IsSideBar)
    {
      // Unsubscribing here stops later owner moves or resizes from calling DockToOwner on a closed
      // window.
      WindowPositionManager.Current.UpdateAndSave(this);
    }

    _owner.PositionChanged -= OnOwnerMoved;
    _owner.SizeChanged -= OnOwnerResized;
  }

  private void OnOwnerMoved(object? sender, PixelPointEventArgs e)
  {
    if (_vm.IsSideBar)
    {
      DockToOwner();
    }
  }

  private void OnOwnerResized(object? sender, SizeChangedEventArgs e)
  {
    if (_vm.IsSideBar)
    {
      DockToOwner();
    }
  }

  /// <summary>
  /// Docked Fenster rechts in die Hauptansicht
  /// </summary>
  private void DockToOwner()
  {
    SetzeLage(true);
  }

  /// <summary>
  /// Docked Fenster verlassen
  /// </summary>
  private void LeaveSidebar()
  {
    SetzeLage(false);
  }

  /// <summary>
  /// Position/Groesse mittels des globalen Layout Helpers
  /// </summary>
  private void SetzeLage(bool seitenleiste)
  {
    try
    {
      // logische Standardeinheiten auf Bildschirmskalierung anwenden (rendering scaling)
      var scaling = _owner.RenderScaling;
      // A non-positive scaling would break the divisions and multiplications below, so it falls
      // back to 1.
      if (scaling <= 0)
      {
        scaling = 1.0;
      }

      var ownerPos = _owner.Position;
      var ownerWidth = _owner.Bounds.Width;
      var ownerHeight = _owner.Bounds.Height;

      // Wir überspringen das Update, wenn die Dimensionen ungültig sind (beim Laden)
      if (ownerWidth <= 0 || ownerHeight <= 0)
      {
        return;
      }

      // For example, an owner at pixel X 300 with scaling 1.5 gives ownerLeft 200 logical units.
      // The computed left is multiplied by 1.5 again when Position is set.
      var ownerLeft = ownerPos.X / scaling;
      var ownerTop = ownerPos.Y / scaling;

      PoiLiveSidebarLayout.Lage lage;
      if (seitenleiste)
      {
        // Ein einmal manuell anders definierte Poi Breite uebernehmen
        var breite = (double.IsNaN(Width) || Width < MinWidth) ? MinWidth : Width;

        // im Vollbild oder maximiertes Fenster der Hauptanasicht benutzen die Minimalwerte
        var vollbild = (_owner.DataContext as MainWindowViewModel)?.IsFullScreen == true
                       || _owner.WindowState == WindowState.FullScreen;
        // Full screen also counts as maximized, so it gets the wider margins. vollbild on its own
        // only shrinks the top inset from 40 to 5.
        var maximiert = _owner.WindowState == WindowState.Maximized || _owner.WindowState == WindowState.FullScreen;

        lage = PoiLiveSidebarLayout.Andocken(
          ownerLeft, ownerTop, ownerWidth, ownerHeight, breite, MinHeight,
          maximiert, vollbild);
      }
      else
      {
        // Undocking drops any custom size and resets the window to MinWidth by MinHeight, placed
        // near the owner's lower right corner.
        lage = PoiLiveSidebarLayout.Loesen(
          ownerLeft, ownerTop, ownerWidth, ownerHeight, MinWidth, MinHeight);
      }

      // Avalonia Size expects logical units not physical pixels
      Width = lage.Breite;
      Height = lage.Hoehe;

      // Avalonia PixelPoint expects physical pixels, so we multiply by scaling
      Position = new PixelPoint(
        (int)Math.Round(lage.Left * scaling),
        (int)Math.Round(lage.Top * scaling));
    }
    catch (Exception ex)
    {
      // Failures are only logged, so the window keeps its current bounds and no exception escapes
      // the event handler that called this method.
      DebugLog.Write($"PoiLiveViewWindow.SetzeLage({seitenleiste}) failed: {ex.Message}");
    }
  }

  private void OnListDoubleTapped(object? sender, TappedEventArgs e)
  {
    if (_vm.SelectedPoi is not null)
    {
      // Without a selected POI, a double tap does nothing.
      _vm.CenterMapAtPoiCommand.Execute(_vm.SelectedPoi);
    }
  }

  private void OnListLostFocus(object? sender, RoutedEventArgs e)
  {
    _vm.ResetHighlightedPois();
  }

  private void OnImagePreviewPressed(object? sender, PointerPressedEventArgs e)
  {
    // Clearing the flag raises PropertyChanged, whose handler then stops the hide timer.
    _vm.IsPoiImagePreviewVisible = false;
    e.Handled = true;
  }

  private void StarteOderStoppeBildvorschau()
  {
    // Stopping first means a newly shown preview gets the full timeout instead of whatever was
    // left from an earlier one.
    _bildvorschauZeitgeber.Stop();

    if (_vm.IsPoiImagePreviewVisible)
    {
      _bildvorschauZeitgeber.Start();
    }
  }
}
