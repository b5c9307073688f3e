/*
 * Turns clicks on the map toolbar into one `ActionRequested` event that carries a
 * `MapOverlayAction` value, so a host subscribes once and switches on the action instead of
 * handling each button. The search box and the two mode chips are exposed as properties so the
 * host can read or drive them directly. Pressing Enter in the search box raises the same
 * `RunSearch` action as the search button. Resetting a single window's position is handled here
 * instead of being raised, with the sender's `Tag` used as the window key.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DorsaTia.App.Views;

public partial class MapOverlayToolbar : UserControl
{
    public MapOverlayToolbar()
    {
        // This must run before the properties below are read, because it assigns the named
        // controls they return.
        InitializeComponent();
    }

    /// <summary>
    /// Handlers receive the toolbar as sender and one action value per click.
    /// </summary>
    public event EventHandler<MapOverlayAction>? ActionRequested;
    public TextBox SearchBox => MapSearchBox;
    public MapModeChipView MapModeChipView => MapModeChip;
    public MapModeChipView PassesChipView => PassesChip;

    /// <summary>
    /// With no subscribers the null-conditional call does nothing, so a click is dropped silently.
    /// </summary>
    private void Raise(MapOverlayAction action) => ActionRequested?.Invoke(this, action);

    private void OnProfileSwitchClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.SwitchUserProfile);
    private void OnQuickRoutingClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.QuickRouting);
    private void OnTdCloudClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.TdServices);
    private void OnAidenClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.Aiden);
    private void OnTrafficClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.Traffic);
    private void OnWeatherClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.Weather);
    private void OnWeatherMapClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.WeatherMap);
    private void OnGasStationsClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.FindGasStations);
    private void OnEvStationsClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.FindEvStations);
    private void OnSpeedCamerasClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.FindSpeedCameras);
    private void OnPowerSearchClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.PowerSearch);
    private void OnCampSiteClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.CampSite);
    private void OnRvParkingClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.RvParking);
    private void OnTerrain3DClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.Terrain3D);
    private void OnGoogleEarthClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.GoogleEarth);
    private void OnGoogleMapsClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.GoogleMaps3D);
    private void OnGeoCachingClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.GeoCaching);
    private void OnPartnerShopClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.PartnerShop);
    private void OnQuickOfflineUpdateClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.QuickOfflineUpdate);
    /// <summary>
    /// The Enter handler at the end raises this same value, so the host sees no difference between
    /// the two ways of searching.
    /// </summary>
    private void OnRunSearchClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.RunSearch);
    private void OnQuickOfflineToggleClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.ToggleQuickOffline);
    private void OnRegionalOfferClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.RegionalOffer);
    private void OnRegionalOffersRefreshClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.RefreshRegionalOffers);
    private void OnRegionalOffersManageClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.ManageRegionalOffers);
    private void OnResetAllWindowPositionsClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.ResetAllWindowPositions);
    private void OnAiDescribeTrackClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.AiDescribeTrack);
    private void OnAiDescribeRouteClick(object? sender, RoutedEventArgs e) => Raise(MapOverlayAction.AiDescribeRoute);
    private void OnResetWindowPositionClick(object? sender, RoutedEventArgs e)
    {
        // Only a non-blank string `Tag` counts as a key: a missing `Tag`, an integer `Tag` or `"
        // "` all return without resetting anything.
        if ((sender as Control)?.Tag is not string key || string.IsNullOrWhiteSpace(key)) return;
        // The reset goes to the shared manager instance at once and never reaches
        // `ActionRequested` subscribers.
        Services.WindowPositionManager.Current.Reset(key);
    }

    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Other keys pass through unhandled, so normal typing in the box is unaffected.
        if (e.Key != Key.Enter) return;
        // Marking Enter handled stops it from bubbling to ancestor controls, which would otherwise
        // also see the key press.
        e.Handled = true;
        Raise(MapOverlayAction.RunSearch);
    }
}
