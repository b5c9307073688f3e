namespace DorsaTia.App.ViewModels;

/// <summary>
/// Which map place was clicked for Street View: a track point, a route
/// point or any place.
/// </summary>
public enum StreetViewKlickQuelle
{
    /// <summary>
    /// Trackpunkt has value zero, so an unset source reads as a track point.
    /// </summary>
    Trackpunkt,
    Routenpunkt,
    Klickort,
}
