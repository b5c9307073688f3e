/*
 * Turns clicks on this control's vehicle and routing-profile buttons into values of a shared
 * action enum and reports them through a single event, leaving the response to whoever subscribes.
 */
using System;
using Avalonia.Controls;

namespace DorsaTia.App.Views;

/// <summary>
/// Only the first four values are raised by this control; the remaining values are shared with
/// other overlay parts.
/// </summary>
public enum MapOverlayAction
{
    OpenGarage,
    EditVehicle,
    OpenRoutingProfiles,
    EditRoutingProfile,

    // Toolbar actions (MapOverlayToolbar) and logo chips, handled by the main window.
    RegionalOffer,
    RefreshRegionalOffers,
    ManageRegionalOffers,
    SwitchUserProfile,
    QuickRouting,
    TdServices,
    AiDescribeTrack,
    AiDescribeRoute,
    Aiden,
    Traffic,
    Weather,
    WeatherMap,
    FindGasStations,
    FindEvStations,
    FindSpeedCameras,
    PowerSearch,
    RunSearch,
    ToggleQuickOffline,
    CampSite,
    RvParking,
    Terrain3D,
    GoogleEarth,
    GoogleMaps3D,
    GeoCaching,
    PartnerShop,
    QuickOfflineUpdate,
    ResetAllWindowPositions,
    SelectMapMode,
    EditMapMode,
    TogglePasses,
    ManagePasses,
}

public partial class MapOverlayRoutingInfo : UserControl
{
    /// <summary>
    /// Subscribers receive this control as sender and the requested action as the argument.
    /// </summary>
    public event EventHandler<MapOverlayAction>? ActionRequested;

    public MapOverlayRoutingInfo()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Every click handler funnels through here; the null-conditional call makes a click with no
    /// subscriber a silent no-op.
    /// </summary>
    private void Raise(MapOverlayAction action)
    {
        ActionRequested?.Invoke(this, action);
    }

    /// <summary>
    /// Each handler ignores its arguments and maps one button to one fixed action.
    /// </summary>
    private void OnOpenGarageClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Raise(MapOverlayAction.OpenGarage);
    }

    private void OnEditVehicleClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Raise(MapOverlayAction.EditVehicle);
    }

    private void OnOpenRoutingProfilesClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Raise(MapOverlayAction.OpenRoutingProfiles);
    }

    private void OnEditRoutingProfileClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Raise(MapOverlayAction.EditRoutingProfile);
    }
}
