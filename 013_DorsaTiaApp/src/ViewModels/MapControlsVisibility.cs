using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Mindest-Profilstufe je Teilbereich der Kartenflaeche: ein Bereich ist sichtbar, sobald die
/// aktuelle Stufe die hier genannte erreicht.
/// </summary>
public static class MapControlsVisibility
{
    /// <summary>
    /// Each constant is the lowest profile level at which that area shows; the check depends on the
    /// enum values rising with the level.
    /// </summary>
    public const UserProfileMode RightBar = UserProfileMode.Advanced;
    public const UserProfileMode RoutingOverlays = UserProfileMode.Expert;
    public const UserProfileMode PoiLiveView = UserProfileMode.Expert;
    public const UserProfileMode RouteWarnings = UserProfileMode.Advanced;
    public const UserProfileMode ExportRoute = UserProfileMode.Advanced;
    public const UserProfileMode TrackOrRouteInfos = UserProfileMode.Expert;
    public const UserProfileMode StreetView = UserProfileMode.Advanced;
    public const UserProfileMode SmartFolders = UserProfileMode.Advanced;
    public const UserProfileMode DatabaseView = UserProfileMode.Advanced;
    public const UserProfileMode RoutingProfiles = UserProfileMode.Expert;
    public const UserProfileMode PoiMenu = UserProfileMode.Advanced;
    public const UserProfileMode ViewsMenu = UserProfileMode.Advanced;
    public const UserProfileMode MapContextExpertItems = UserProfileMode.Expert;
    public const UserProfileMode ToolsMenu = UserProfileMode.Advanced;

    /// <summary>
    /// Compares the enum's underlying values, so a higher level also sees everything a lower one
    /// sees.
    /// </summary>
    public static bool IsVisible(UserProfileMode minimum, UserProfileMode current)
        => minimum <= current;

    /// <summary>
    /// In "Expert" steht das Schnell-Routing nur im Menue, nicht zusaetzlich als Schalter auf der Karte.
    /// </summary>
    public static bool IsQuickRoutingButtonVisible(UserProfileMode current)
        => current != UserProfileMode.Expert;

    public static bool IsQuickRoutingMenuVisible(UserProfileMode current)
        => current == UserProfileMode.Expert;
}
