/*
 * Lists every action a start page tile can trigger: closing, opening the program's own views,
 * dialogs and settings, importing, and launching external map and route services.
 */
namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The actions the start page tiles run (StartPageLaunchViewModel.ExecuteRunActionCommand).
    /// </summary>
    public enum StartPageActionEnum
    {
        /// <summary>
        /// The values are implicit integers counted from 0 in declaration order, so inserting a
        /// member shifts every later value.
        /// </summary>
        Close,
        DefineLocation,
        ImportGPXFile,
        ImportViaUSB,
        JumpStart,
        ManageUserProfiles,
        Open,
        Open3DTerrainViewer,
        OpenADAC,
        OpenCacheExplorer,
        OpenCalimoto,
        OpenDatabaseView,
        OpenDeviceSelection,
        OpenEula,
        OpenGeneralSettings,
        OpenGeoCaching,
        OpenGoogleEarth,
        OpenGoogleMaps,
        OpenGoogleStreetView,
        OpenHotelBrowser,
        OpenKomoot,
        OpenKurviger,
        OpenMRA,
        OpenManageLicenseView,
        OpenOnlineManagement,
        OpenOpenStreetMap,
        OpenOverpassTurbo,
        OpenRouteYou,
        OpenSettingsRouting,
        OpenSettingsVideo,
        OpenShortCuts,
        OpenSmartFolders,
        OpenTomTomPlan,
        OpenVideoOptions,
        OpenWikiLoc,
        QuickRouting,
        WatchOnline
    }
}
