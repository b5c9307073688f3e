namespace DorsaTia.App.Services.Video;

/// <summary>
/// Where the extracted video image comes from.
/// </summary>
public enum VideoBildQuelle
{
    /// <summary>
    /// Datenbank has value zero, so an unset source reads as the database.
    /// </summary>
    Datenbank,
    Datei,

    /// <summary>
    /// Render of the map at the video coordinate.
    /// </summary>
    Karte,
    StreetView
}
