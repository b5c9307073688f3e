namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// What happens with the waypoints of a loaded GPX file. Stored as an int in the settings
/// "WayPointImportOption" (default 4, ask the user) and "WayPointHandlingImportOption".
/// </summary>
public enum WayPointImportOption
{
    Ignore = 0,
    /// <summary>Waypoints are not handled at all; the same value as <see cref="Ignore"/>.</summary>
    None = Ignore,
    TreatAsPOIs = 1,
    TreatAsTracks = 2,
    TreatAsRoutes = 3,
    AskUser = 4
}
