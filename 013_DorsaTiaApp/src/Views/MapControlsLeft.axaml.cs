/*
 * Left-hand map toolbar that turns button clicks, a double tap and context-menu choices into
 * MapControlAction values sent through ActionRequested, so the hosting view does the actual work.
 * The host reports state back through SetRoutingOverlaysActive and SetPoiLiveViewActive, which
 * recolour the buttons and swap their localized tooltips. The export menu is rebuilt on every
 * opening from the enabled export profiles in the app's service provider. Choosing a profile
 * raises ExportProfileRequested with that profile's GUID string.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DorsaTia.Core.Export;

namespace DorsaTia.App.Views;

public partial class MapControlsLeft : UserControl
{
  /// <summary>
  /// Every toolbar handler passes through Raise into this event, so without a subscriber the clicks
  /// have no effect.
  /// </summary>
  public event EventHandler<MapControlAction>? ActionRequested;
  /// <summary>
  /// Carries the GUID of the chosen export profile, read back from the clicked menu item's Tag.
  /// </summary>
  public event System.EventHandler<string>? ExportProfileRequested;

  // Wird von außen gesetzt: entscheidet, ob der Menüpunkt zum Anlegen eines
  // Routing-Overlays im Kontextmenü angezeigt wird.
  public Func<bool>? CanCreateRoutingOverlay { get; set; }

  public MapControlsLeft()
  {
    InitializeComponent();
  }

  /// <summary>
  /// Setzt den Zustand des Routing-Overlay-Buttons: orange wenn aktiv, sonst weiß.
  /// </summary>
  public void SetRoutingOverlaysActive(bool active)
  {
    RoutingOverlaysButton.Foreground = active ? Brushes.Orange : Brushes.White;
    // The tooltip names the opposite action: when the feature is active it offers the disable
    // text.
    ToolTip.SetTip(RoutingOverlaysButton, Loc.Instance[active ? "Mc_Tooltip_DisableRoutingOverlays" : "Mc_Tooltip_EnableRoutingOverlays"]);
  }

  /// <summary>
  /// Setzt den Zustand des POI-Live-View-Buttons: orange wenn aktiv, sonst weiß.
  /// </summary>
  public void SetPoiLiveViewActive(bool active)
  {
    PoiLiveViewButton.Foreground = active ? Brushes.Orange : Brushes.White;
    ToolTip.SetTip(PoiLiveViewButton, Loc.Instance[active ? "Mc_Tooltip_DisablePoiLiveView" : "Mc_Tooltip_EnablePoiLiveView"]);
  }

  private void Raise(MapControlAction action) => ActionRequested?.Invoke(this, action);

  private void OnRoutingOverlaysClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleRoutingOverlays);

  private void OnRoutingOverlaysDoubleTapped(object? sender, TappedEventArgs e) => Raise(MapControlAction.ManageRoutingOverlays);

  private void OnManageRoutingOverlaysMenuClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ManageRoutingOverlays);

  private void OnCreateRoutingOverlayMenuClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.CreateRoutingOverlay);

  // Den Menüpunkt zum Anlegen nur anbieten, wenn CanCreateRoutingOverlay es erlaubt.
  private void OnRoutingOverlaysMenuOpening(object? sender, CancelEventArgs e)
  {
    try
    {
      // With no delegate set the item stays hidden. If the delegate throws, the catch hides it and
      // logs the error, so the menu still opens.
      CreateRoutingOverlayItem.IsVisible = CanCreateRoutingOverlay?.Invoke() ?? false;
    }
    catch (Exception ex)
    {
      CreateRoutingOverlayItem.IsVisible = false;
      DebugLog.Write("MapControlsLeft.OnRoutingOverlaysMenuOpening: " + ex);
    }
  }

  private void OnPoiLiveViewClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.TogglePoiLiveView);

  private void OnAutomaticRoutingClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleAutomaticRouting);

  private void OnRouteWarningsClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ShowRouteWarnings);

  private void OnExportRouteClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ExportRoute);

  private void OnTrackOrRouteInfoClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleTrackOrRouteInfo);

  private void OnConnectedRoutesClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.ToggleConnectedRoutes);

  private void OnStreetViewClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.StreetView);

  private void OnSmartFoldersClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.SmartFolders);

  private void OnDatabaseViewClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.DatabaseView);

  private void OnRoutingProfilesClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.RoutingProfiles);

  private void OnOpenGarageClick(object? sender, RoutedEventArgs e) => Raise(MapControlAction.OpenGarage);

  private void OnExportRouteMenuOpening(object? sender, CancelEventArgs e)
  {
    try
    {
      // Copies the current entries, keeps only the first one and drops the profile items added on
      // the previous opening; without this the list would gain duplicates each time.
      var items = new List<object>(ExportRouteMenu.Items.Cast<object>());
      if (items.Count > 1)
        items.RemoveRange(1, items.Count - 1);
      // If the service provider or store is missing, the loop runs over an empty collection and
      // only the first entry remains.
      foreach (var profile in (App.Services?.GetService(typeof(ExportProfileStore)) as ExportProfileStore)?.EnabledProfiles ?? [])
      {
        // Profiles without a display name get no menu entry.
        if (string.IsNullOrEmpty(profile.DisplayName))
          continue;
        // Falls back to a fixed glyph when the profile has no icon of its own.
        var icon = string.IsNullOrEmpty(profile.TargetIcon) ? "\uE122" : profile.TargetIcon;
        var item = new MenuItem
        {
          Header = string.IsNullOrEmpty(profile.ExportFormatShortName) ? profile.DisplayName : $"{profile.DisplayName} ({profile.ExportFormatShortName})",
          Tag = profile.GUID,
          Icon = new TextBlock
          {
            Text = icon,
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 16,
            Margin = new Avalonia.Thickness(0, -3, 0, 0),
            Foreground = new SolidColorBrush(Color.Parse("#FFFFA500")),
          },
        };
        item.Click += (s, _) =>
        {
          // If the sender's Tag is not a string, nothing is raised.
          if ((s as Control)?.Tag is string guid)
            ExportProfileRequested?.Invoke(this, guid);
        };
        items.Add(item);
      }
      // Detaches any ItemsSource before editing Items, because Avalonia does not allow Items to be
      // changed while ItemsSource is set.
      ExportRouteMenu.ItemsSource = null;
      ExportRouteMenu.Items.Clear();
      foreach (var i in items)
        ExportRouteMenu.Items.Add(i);
    }
    catch (Exception ex)
    {
      // Failures are only logged; the menu opens with whatever items it holds at that point.
      DebugLog.Write("MapControlsLeft.OnExportRouteMenuOpening: " + ex);
    }
  }
}
