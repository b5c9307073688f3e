namespace DorsaTia.App.ViewModels;

/// <summary>
/// Concrete action of a start page action card.
/// </summary>
public enum StartPageActionKind
{
    /// <summary>
    /// OpenUrl has value zero, so an unset card kind opens a URL.
    /// </summary>
    OpenUrl,
    OpenEula,
    OpenSettings,
    AddLicense,
    NavigationDevices,
    DatabaseView,
    CacheExplorer,
    SmartFolders,
    AddGpxFile,
    Shortcuts,
    JumpStart,
    QuickRouting,
    DefineLocation,
    StreetView,
    HotelSearch,
    UsbImport,
    GoogleEarth,
    GoogleMaps,
    GeoCaching,
    Terrain3D,
    CloudServices,
    Close
}

/// <summary>
/// Settings sections opened by the start page actions.
/// </summary>
public static class StartPageSettingsSection
{
    public const string General = "General";
    /// <summary>
    /// The key is "Features", not "UserProfile"; the string must match the settings section name
    /// where it is read.
    /// </summary>
    public const string UserProfile = "Features";
    public const string ImportExport = "ImportExport";
    public const string Routing = "Routing";
}
