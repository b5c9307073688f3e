/*
 * Holds static data shared by all instances of the main window view model: a set of pause lengths,
 * a list of condition name strings, one common lock object and a nested class with one settings
 * key.
 */
namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    #region Video rendering commands

    /// <summary>
    /// Ascending from zero to two hours; readonly fixes only the array reference, not its elements.
    /// </summary>
    static readonly int[] PausePresets = [0, 5, 10, 15, 30, 60, 120];   // Minuten

    #endregion

    /// <summary>
    /// Plain strings rather than nameof, so the compiler will not catch a member that is later
    /// renamed.
    /// </summary>
    static readonly string[] MenueBedingungsNamen =
    [
        "IstExperte",
        "KannExpertOnline",
        "KannTrackTeilen",
        "KannRouteTeilen",
        "KannHoehenBerechnen",
        "KannAlleTracksInDb",
        "KannAlleRoutenInDb",
        "KannRoutenZusammenfuehren",
        "KannReisetageAufteilen",
        "KannRouteHierTeilen",
        "KannAnschlussrouteErstellen",
        "KannRouteVerfeinern",
        "KannTrackBearbeiten",
        "KannRouteBearbeiten",
        "KannRouteneditorSchliessen",
        "KannAlleRoutenAusserDieserLoeschen",
        "KannPoisVerwenden",
        "KannPoisEntlangRouteFinden",
        "KannRundtourErzeugen",
        "IsCurrentTrackValid",
        "KannSpeichern",
        "KannAllesSchliessen",
        "KannAuswahlTeilen",
        "KannTrackOderRouteBearbeiten",
        "KannTrackZurDb",
        "KannRouteZurDb",
        "KannAlleTracksZurDb",
        "KannAlleRoutenZurDb",
        "KannPoiSnapshotZeile",
        "IsCloudSharingProviderEnabled",
        "IsInstantSharingEnabledOneDrive",
        "IsInstantSharingEnabledGoogleDrive",
        "IsInstantSharingEnabledICloudDrive"
    ];

    /// <summary>
    /// One static object for the whole class, so every instance locking on it shares the same
    /// mutual exclusion.
    /// </summary>
    static readonly object SurfaceResolveLock = new();

    public static class InfoseitenKeys
    {
        /// <summary>
        /// The value equals the constant's own name.
        /// </summary>
        public const string InfoSitesFavoriteUrl = "InfoSitesFavoriteUrl";
    }
}
