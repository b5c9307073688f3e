namespace DorsaTia
{
    /// <summary>
    /// The sections of the settings view.
    /// </summary>
    public enum SettingsActiveSectionEnum
    {
        GeneralSettings,
        UserProfile,
        Routing,
        Garage,
        Device,
        ImportExport,
        Database,
        OfflineMaps,
        RenderVideo,
        AnimateRoute,
        Ads,
        Diagnostics,
        Info
    }
}
