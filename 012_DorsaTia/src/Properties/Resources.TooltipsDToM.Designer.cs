namespace DorsaTia.Properties {
    public partial class Resources {
        
        public static string Tooltip_DeleteSelectedRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_DeleteSelectedRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteSelectedTrackPoint {
            get {
                return ResourceManager.GetString("Tooltip_DeleteSelectedTrackPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesTheItinerary {
            get {
                return ResourceManager.GetString("Tooltip_DeletesTheItinerary", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesTheSelectedElementsInTheDatabase {
            get {
                return ResourceManager.GetString("Tooltip_DeletesTheSelectedElementsInTheDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesTheSelectedSmartFolder {
            get {
                return ResourceManager.GetString("Tooltip_DeletesTheSelectedSmartFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesThisPOIPermanently {
            get {
                return ResourceManager.GetString("Tooltip_DeletesThisPOIPermanently", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesThisRegion {
            get {
                return ResourceManager.GetString("Tooltip_DeletesThisRegion", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisCategoryFromAllPOIs {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisCategoryFromAllPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisElement {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisElement", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisFavorite {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisFavorite", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisImage {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisImage", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisRoute {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisTrack {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteThisVideo {
            get {
                return ResourceManager.GetString("Tooltip_DeleteThisVideo", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteTrackPointsAfterSelection {
            get {
                return ResourceManager.GetString("Tooltip_DeleteTrackPointsAfterSelection", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteTrackPointsBeforeSelected {
            get {
                return ResourceManager.GetString("Tooltip_DeleteTrackPointsBeforeSelected", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteTrackPointsBetweenSelection {
            get {
                return ResourceManager.GetString("Tooltip_DeleteTrackPointsBetweenSelection", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteWayPoint {
            get {
                return ResourceManager.GetString("Tooltip_DeleteWayPoint", resourceCulture);
            }
        }
        
        public static string ToolTip_DeselectAll {
            get {
                return ResourceManager.GetString("ToolTip_DeselectAll", resourceCulture);
            }
        }
        
        public static string Tooltip_DetermineRoutepointNames {
            get {
                return ResourceManager.GetString("Tooltip_DetermineRoutepointNames", resourceCulture);
            }
        }
        
        public static string Tooltip_Difficulty {
            get {
                return ResourceManager.GetString("Tooltip_Difficulty", resourceCulture);
            }
        }
        
        public static string Tooltip_DisableAlarmForAllRoutePointsShapingPoints {
            get {
                return ResourceManager.GetString("Tooltip_DisableAlarmForAllRoutePointsShapingPoints", resourceCulture);
            }
        }
        
        public static string Tooltip_DisableAutomaticRouting {
            get {
                return ResourceManager.GetString("Tooltip_DisableAutomaticRouting", resourceCulture);
            }
        }
        
        public static string Tooltip_DisableClipboardMonitoring {
            get {
                return ResourceManager.GetString("Tooltip_DisableClipboardMonitoring", resourceCulture);
            }
        }
        
        public static string Tooltip_DisablePOILiveView {
            get {
                return ResourceManager.GetString("Tooltip_DisablePOILiveView", resourceCulture);
            }
        }
        
        public static string Tooltip_DisableRegionalOffers {
            get {
                return ResourceManager.GetString("Tooltip_DisableRegionalOffers", resourceCulture);
            }
        }
        
        public static string Tooltip_DisableRubberband {
            get {
                return ResourceManager.GetString("Tooltip_DisableRubberband", resourceCulture);
            }
        }
        
        public static string Tooltip_DisablesAutomaticRouteCalculations {
            get {
                return ResourceManager.GetString("Tooltip_DisablesAutomaticRouteCalculations", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayAnimatedRoute {
            get {
                return ResourceManager.GetString("Tooltip_DisplayAnimatedRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayDatabaseItemsOnTheMap {
            get {
                return ResourceManager.GetString("Tooltip_DisplayDatabaseItemsOnTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayOrHideBreaks {
            get {
                return ResourceManager.GetString("Tooltip_DisplayOrHideBreaks", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayOrHidePOIs {
            get {
                return ResourceManager.GetString("Tooltip_DisplayOrHidePOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayPOIIcons {
            get {
                return ResourceManager.GetString("Tooltip_DisplayPOIIcons", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayPOINames {
            get {
                return ResourceManager.GetString("Tooltip_DisplayPOINames", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplaysAllUntaggedDatabaseElements {
            get {
                return ResourceManager.GetString("Tooltip_DisplaysAllUntaggedDatabaseElements", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplaysOrHidesTheMainMenu {
            get {
                return ResourceManager.GetString("Tooltip_DisplaysOrHidesTheMainMenu", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplaysTheDescription {
            get {
                return ResourceManager.GetString("Tooltip_DisplaysTheDescription", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplaysTheListOfItineraryItems {
            get {
                return ResourceManager.GetString("Tooltip_DisplaysTheListOfItineraryItems", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplaysThisRegion {
            get {
                return ResourceManager.GetString("Tooltip_DisplaysThisRegion", resourceCulture);
            }
        }
        
        public static string Tooltip_DisplayThisLocationOnTheMap {
            get {
                return ResourceManager.GetString("Tooltip_DisplayThisLocationOnTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_DistanceBeweenSearchOperations {
            get {
                return ResourceManager.GetString("Tooltip_DistanceBeweenSearchOperations", resourceCulture);
            }
        }
        
        public static string Tooltip_DonatePayPal {
            get {
                return ResourceManager.GetString("Tooltip_DonatePayPal", resourceCulture);
            }
        }
        
        public static string Tooltip_DownloadOfflineMap {
            get {
                return ResourceManager.GetString("Tooltip_DownloadOfflineMap", resourceCulture);
            }
        }
        
        public static string Tooltip_DownloadThisVideo {
            get {
                return ResourceManager.GetString("Tooltip_DownloadThisVideo", resourceCulture);
            }
        }
        
        public static string Tooltip_EditFirstSelectedItem {
            get {
                return ResourceManager.GetString("Tooltip_EditFirstSelectedItem", resourceCulture);
            }
        }
        
        public static string Tooltip_EditsTheHashtagsOfThisElement {
            get {
                return ResourceManager.GetString("Tooltip_EditsTheHashtagsOfThisElement", resourceCulture);
            }
        }
        
        public static string Tooltip_EditsThisPOI {
            get {
                return ResourceManager.GetString("Tooltip_EditsThisPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_EditTheDescriptionOfTheCurrentRoute {
            get {
                return ResourceManager.GetString("Tooltip_EditTheDescriptionOfTheCurrentRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_EditThisMapMode {
            get {
                return ResourceManager.GetString("Tooltip_EditThisMapMode", resourceCulture);
            }
        }
        
        public static string Tooltip_EditThisOffer {
            get {
                return ResourceManager.GetString("Tooltip_EditThisOffer", resourceCulture);
            }
        }
        
        public static string Tooltip_EditWayPoint {
            get {
                return ResourceManager.GetString("Tooltip_EditWayPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_ElevationMapping {
            get {
                return ResourceManager.GetString("Tooltip_ElevationMapping", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableAiden {
            get {
                return ResourceManager.GetString("Tooltip_EnableAiden", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableAlarmForAllRoutePointsViaPoints {
            get {
                return ResourceManager.GetString("Tooltip_EnableAlarmForAllRoutePointsViaPoints", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableAutomaticRouting {
            get {
                return ResourceManager.GetString("Tooltip_EnableAutomaticRouting", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableClipboardMonitor {
            get {
                return ResourceManager.GetString("Tooltip_EnableClipboardMonitor", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableClipboardMonitoring {
            get {
                return ResourceManager.GetString("Tooltip_EnableClipboardMonitoring", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableDisableAutoZoom {
            get {
                return ResourceManager.GetString("Tooltip_EnableDisableAutoZoom", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableDisableLogging {
            get {
                return ResourceManager.GetString("Tooltip_EnableDisableLogging", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablePOILiveView {
            get {
                return ResourceManager.GetString("Tooltip_EnablePOILiveView", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableRegionalOffers {
            get {
                return ResourceManager.GetString("Tooltip_EnableRegionalOffers", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableRubberband {
            get {
                return ResourceManager.GetString("Tooltip_EnableRubberband", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingAppleICloudDrive {
            get {
                return ResourceManager.GetString("Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingAppleICloudDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingGoogleDrive {
            get {
                return ResourceManager.GetString("Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingGoogleDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingMicrosoftOneDrive {
            get {
                return ResourceManager.GetString("Tooltip_EnablesInstantSharingOfTracksRoutesAndPOIsUsingMicrosoftOneDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesOrDisablesTheAutomatedDeviceDetection {
            get {
                return ResourceManager.GetString("Tooltip_EnablesOrDisablesTheAutomatedDeviceDetection", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableSpeedCameraFinder {
            get {
                return ResourceManager.GetString("Tooltip_EnableSpeedCameraFinder", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesTheOptionsDialogBeforeExportingARoute {
            get {
                return ResourceManager.GetString("Tooltip_EnablesTheOptionsDialogBeforeExportingARoute", resourceCulture);
            }
        }
        
        public static string Tooltip_EnablesTheSurfaceProfileInTheInspector {
            get {
                return ResourceManager.GetString("Tooltip_EnablesTheSurfaceProfileInTheInspector", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableThisToTheAddressOfVeryPOISlow {
            get {
                return ResourceManager.GetString("Tooltip_EnableThisToTheAddressOfVeryPOISlow", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableThisToTheElevationOfVeryPOISlow {
            get {
                return ResourceManager.GetString("Tooltip_EnableThisToTheElevationOfVeryPOISlow", resourceCulture);
            }
        }
        
        public static string Tooltip_EnableThisToVerifyRoadNameAndSpeedLimitsOfVeryPOISlow {
            get {
                return ResourceManager.GetString("Tooltip_EnableThisToVerifyRoadNameAndSpeedLimitsOfVeryPOISlow", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterAHashtagToFilterTheListOfSmartFolders {
            get {
                return ResourceManager.GetString("Tooltip_EnterAHashtagToFilterTheListOfSmartFolders", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterASearchPhraseHere {
            get {
                return ResourceManager.GetString("Tooltip_EnterASearchPhraseHere", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterMinimumSplittingDistance {
            get {
                return ResourceManager.GetString("Tooltip_EnterMinimumSplittingDistance", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterNameOfPlaceToFindHere {
            get {
                return ResourceManager.GetString("Tooltip_EnterNameOfPlaceToFindHere", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterSearchParametersHere {
            get {
                return ResourceManager.GetString("Tooltip_EnterSearchParametersHere", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterYourApiKeySeeWwwMaptilerCom {
            get {
                return ResourceManager.GetString("Tooltip_EnterYourApiKeySeeWwwMaptilerCom", resourceCulture);
            }
        }
        
        public static string Tooltip_EnterYourEMailAddressHere {
            get {
                return ResourceManager.GetString("Tooltip_EnterYourEMailAddressHere", resourceCulture);
            }
        }
        
        public static string Tooltip_ExitFullscreenMode {
            get {
                return ResourceManager.GetString("Tooltip_ExitFullscreenMode", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportAction {
            get {
                return ResourceManager.GetString("Tooltip_ExportAction", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportAllOverlays {
            get {
                return ResourceManager.GetString("Tooltip_ExportAllOverlays", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportAllTracksRoutes {
            get {
                return ResourceManager.GetString("Tooltip_ExportAllTracksRoutes", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportAllVisiblePOIs {
            get {
                return ResourceManager.GetString("Tooltip_ExportAllVisiblePOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportPOIsToConnectedDevice {
            get {
                return ResourceManager.GetString("Tooltip_ExportPOIsToConnectedDevice", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportRoutePrefix {
            get {
                return ResourceManager.GetString("Tooltip_ExportRoutePrefix", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportSettings {
            get {
                return ResourceManager.GetString("Tooltip_ExportSettings", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportThisOverlay {
            get {
                return ResourceManager.GetString("Tooltip_ExportThisOverlay", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportToMemoryCard {
            get {
                return ResourceManager.GetString("Tooltip_ExportToMemoryCard", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportWordDocument {
            get {
                return ResourceManager.GetString("Tooltip_ExportWordDocument", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportXlsxDocument {
            get {
                return ResourceManager.GetString("Tooltip_ExportXlsxDocument", resourceCulture);
            }
        }
        
        public static string Tooltip_ExportYourLicenseDataToYourComputer {
            get {
                return ResourceManager.GetString("Tooltip_ExportYourLicenseDataToYourComputer", resourceCulture);
            }
        }
        
        public static string Tooltip_FeedMyBrainAndSeeWhatIAlreadyKnow {
            get {
                return ResourceManager.GetString("Tooltip_FeedMyBrainAndSeeWhatIAlreadyKnow", resourceCulture);
            }
        }
        
        public static string Tooltip_FilterExportSettingsByLanguage {
            get {
                return ResourceManager.GetString("Tooltip_FilterExportSettingsByLanguage", resourceCulture);
            }
        }
        
        public static string Tooltip_FindACampsite {
            get {
                return ResourceManager.GetString("Tooltip_FindACampsite", resourceCulture);
            }
        }
        
        public static string Tooltip_FindAPitchForYourMobileHome {
            get {
                return ResourceManager.GetString("Tooltip_FindAPitchForYourMobileHome", resourceCulture);
            }
        }
        
        public static string Tooltip_FindDatabaseElementsForCurrentMapSection {
            get {
                return ResourceManager.GetString("Tooltip_FindDatabaseElementsForCurrentMapSection", resourceCulture);
            }
        }
        
        public static string Tooltip_FindEVStationsAlongTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_FindEVStationsAlongTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_FindGasStations {
            get {
                return ResourceManager.GetString("Tooltip_FindGasStations", resourceCulture);
            }
        }
        
        public static string Tooltip_FindGasStationsAlongTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_FindGasStationsAlongTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_FindHotels {
            get {
                return ResourceManager.GetString("Tooltip_FindHotels", resourceCulture);
            }
        }
        
        public static string Tooltip_FindMicrosoftStreetsideImages {
            get {
                return ResourceManager.GetString("Tooltip_FindMicrosoftStreetsideImages", resourceCulture);
            }
        }
        
        public static string Tooltip_FindPOIsInMapBounds {
            get {
                return ResourceManager.GetString("Tooltip_FindPOIsInMapBounds", resourceCulture);
            }
        }
        
        public static string Tooltip_FindRestaurants {
            get {
                return ResourceManager.GetString("Tooltip_FindRestaurants", resourceCulture);
            }
        }
        
        public static string Tooltip_FindSpeedCameras {
            get {
                return ResourceManager.GetString("Tooltip_FindSpeedCameras", resourceCulture);
            }
        }
        
        public static string Tooltip_FindWhatIsNearby {
            get {
                return ResourceManager.GetString("Tooltip_FindWhatIsNearby", resourceCulture);
            }
        }
        
        public static string Tooltip_FocusesTheMapToThisLocation {
            get {
                return ResourceManager.GetString("Tooltip_FocusesTheMapToThisLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_FocussesTheMapToTheSelectedTrackOrRoute {
            get {
                return ResourceManager.GetString("Tooltip_FocussesTheMapToTheSelectedTrackOrRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_FocusTheMapToThisOverlay {
            get {
                return ResourceManager.GetString("Tooltip_FocusTheMapToThisOverlay", resourceCulture);
            }
        }
        
        public static string Tooltip_FocusToNextRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_FocusToNextRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_FocusToPreviousRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_FocusToPreviousRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_GeneratePaletteWithRandomColors {
            get {
                return ResourceManager.GetString("Tooltip_GeneratePaletteWithRandomColors", resourceCulture);
            }
        }
        
        public static string Tooltip_GeoCachingIntegration {
            get {
                return ResourceManager.GetString("Tooltip_GeoCachingIntegration", resourceCulture);
            }
        }
        
        public static string Tooltip_GetAccessTokenFor3DTerrainViewer {
            get {
                return ResourceManager.GetString("Tooltip_GetAccessTokenFor3DTerrainViewer", resourceCulture);
            }
        }
        
        public static string Tooltip_GetAProLicenseFromOurShop {
            get {
                return ResourceManager.GetString("Tooltip_GetAProLicenseFromOurShop", resourceCulture);
            }
        }
        
        public static string Tooltip_GetMoreTutorials {
            get {
                return ResourceManager.GetString("Tooltip_GetMoreTutorials", resourceCulture);
            }
        }
        
        public static string Tooltip_GetTipsFromMicrosoftTripAdvisor {
            get {
                return ResourceManager.GetString("Tooltip_GetTipsFromMicrosoftTripAdvisor", resourceCulture);
            }
        }
        
        public static string Tooltip_GetTravelTippsFromOurArtificialIntelligence {
            get {
                return ResourceManager.GetString("Tooltip_GetTravelTippsFromOurArtificialIntelligence", resourceCulture);
            }
        }
        
        public static string Tooltip_GetYourBingMapsAPIKeyHere {
            get {
                return ResourceManager.GetString("Tooltip_GetYourBingMapsAPIKeyHere", resourceCulture);
            }
        }
        
        public static string Tooltip_GoogleMapsAPIKey {
            get {
                return ResourceManager.GetString("Tooltip_GoogleMapsAPIKey", resourceCulture);
            }
        }
        
        public static string Tooltip_GraphHopperMapsAPIKey {
            get {
                return ResourceManager.GetString("Tooltip_GraphHopperMapsAPIKey", resourceCulture);
            }
        }
        
        public static string Tooltip_HashtagFilter {
            get {
                return ResourceManager.GetString("Tooltip_HashtagFilter", resourceCulture);
            }
        }
        
        public static string Tooltip_HEREMapsAPIKey {
            get {
                return ResourceManager.GetString("Tooltip_HEREMapsAPIKey", resourceCulture);
            }
        }
        
        public static string Tooltip_HideAllPOIs {
            get {
                return ResourceManager.GetString("Tooltip_HideAllPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_HideDatabaseItemsOnTheMap {
            get {
                return ResourceManager.GetString("Tooltip_HideDatabaseItemsOnTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_HidePasses {
            get {
                return ResourceManager.GetString("Tooltip_HidePasses", resourceCulture);
            }
        }
        
        public static string Tooltip_HideRoutingOverlays {
            get {
                return ResourceManager.GetString("Tooltip_HideRoutingOverlays", resourceCulture);
            }
        }
        
        public static string Tooltip_HideShowTheMapControls {
            get {
                return ResourceManager.GetString("Tooltip_HideShowTheMapControls", resourceCulture);
            }
        }
        
        public static string Tooltip_HidesTheSurfaceProfile {
            get {
                return ResourceManager.GetString("Tooltip_HidesTheSurfaceProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_HighliteWarnings {
            get {
                return ResourceManager.GetString("Tooltip_HighliteWarnings", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllElements {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllElements", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllElementsIntoTheLocalDatabase {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllElementsIntoTheLocalDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllRoutes {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllRoutes", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllRoutesIntoTheLocalDatabase {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllRoutesIntoTheLocalDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllTracks {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllTracks", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportAllTracksIntoTheLocalDatabase {
            get {
                return ResourceManager.GetString("Tooltip_ImportAllTracksIntoTheLocalDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportLicense {
            get {
                return ResourceManager.GetString("Tooltip_ImportLicense", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportLicenseData {
            get {
                return ResourceManager.GetString("Tooltip_ImportLicenseData", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportParkingPitches {
            get {
                return ResourceManager.GetString("Tooltip_ImportParkingPitches", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportPOIsIntoTheLocalDatabase {
            get {
                return ResourceManager.GetString("Tooltip_ImportPOIsIntoTheLocalDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportSettings {
            get {
                return ResourceManager.GetString("Tooltip_ImportSettings", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportThisElement {
            get {
                return ResourceManager.GetString("Tooltip_ImportThisElement", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportThisElementIntoTheLocalDatabase {
            get {
                return ResourceManager.GetString("Tooltip_ImportThisElementIntoTheLocalDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportThisPOI {
            get {
                return ResourceManager.GetString("Tooltip_ImportThisPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportThisRoute {
            get {
                return ResourceManager.GetString("Tooltip_ImportThisRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportThisTrack {
            get {
                return ResourceManager.GetString("Tooltip_ImportThisTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_ImportTracksRoutesAndPOIs {
            get {
                return ResourceManager.GetString("Tooltip_ImportTracksRoutesAndPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_IncreaseElevation {
            get {
                return ResourceManager.GetString("Tooltip_IncreaseElevation", resourceCulture);
            }
        }
        
        public static string Tooltip_Info {
            get {
                return ResourceManager.GetString("Tooltip_Info", resourceCulture);
            }
        }
        
        public static string Tooltip_InfoWebSites {
            get {
                return ResourceManager.GetString("Tooltip_InfoWebSites", resourceCulture);
            }
        }
        
        public static string Tooltip_InsertBeforeSelectedRoute {
            get {
                return ResourceManager.GetString("Tooltip_InsertBeforeSelectedRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_InsertNewRoutePointAfterSelectedRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_InsertNewRoutePointAfterSelectedRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_InsertPictureAtLocation {
            get {
                return ResourceManager.GetString("Tooltip_InsertPictureAtLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_InsertsAViaPointAtTheClickedLocation {
            get {
                return ResourceManager.GetString("Tooltip_InsertsAViaPointAtTheClickedLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_InstantSharingExport {
            get {
                return ResourceManager.GetString("Tooltip_InstantSharingExport", resourceCulture);
            }
        }
        
        public static string Tooltip_InstantSharingImport {
            get {
                return ResourceManager.GetString("Tooltip_InstantSharingImport", resourceCulture);
            }
        }
        
        public static string Tooltip_KeepPOIsAlongTheRouteOnly {
            get {
                return ResourceManager.GetString("Tooltip_KeepPOIsAlongTheRouteOnly", resourceCulture);
            }
        }
        
        public static string Tooltip_KlickHereToSelectThisDevice {
            get {
                return ResourceManager.GetString("Tooltip_KlickHereToSelectThisDevice", resourceCulture);
            }
        }
        
        public static string Tooltip_LicenseEmail {
            get {
                return ResourceManager.GetString("Tooltip_LicenseEmail", resourceCulture);
            }
        }
        
        public static string Tooltip_LicensePassword {
            get {
                return ResourceManager.GetString("Tooltip_LicensePassword", resourceCulture);
            }
        }
        
        public static string Tooltip_LicenseUserName {
            get {
                return ResourceManager.GetString("Tooltip_LicenseUserName", resourceCulture);
            }
        }
        
        public static string Tooltip_LoadListOfProfiles {
            get {
                return ResourceManager.GetString("Tooltip_LoadListOfProfiles", resourceCulture);
            }
        }
        
        public static string Tooltip_LoadListOfVehicles {
            get {
                return ResourceManager.GetString("Tooltip_LoadListOfVehicles", resourceCulture);
            }
        }
        
        public static string Tooltip_LocksTheBoundingBoxOfTheMap {
            get {
                return ResourceManager.GetString("Tooltip_LocksTheBoundingBoxOfTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageLicense {
            get {
                return ResourceManager.GetString("Tooltip_ManageLicense", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageMyBrainAndSeeAllKAKs {
            get {
                return ResourceManager.GetString("Tooltip_ManageMyBrainAndSeeAllKAKs", resourceCulture);
            }
        }
        
        public static string Tooltip_ManagePasses {
            get {
                return ResourceManager.GetString("Tooltip_ManagePasses", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageRegionalOffers {
            get {
                return ResourceManager.GetString("Tooltip_ManageRegionalOffers", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageSurfaceDataManually {
            get {
                return ResourceManager.GetString("Tooltip_ManageSurfaceDataManually", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageTheListOfKnownDevices {
            get {
                return ResourceManager.GetString("Tooltip_ManageTheListOfKnownDevices", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageTheListOfKnownDevices_Duplicate_1_ {
            get {
                return ResourceManager.GetString("Tooltip_ManageTheListOfKnownDevices_Duplicate[1]", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageTheLocallyStoredElevationDataFile {
            get {
                return ResourceManager.GetString("Tooltip_ManageTheLocallyStoredElevationDataFile", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageTheMapThatWillBeUsedInOfflineMode {
            get {
                return ResourceManager.GetString("Tooltip_ManageTheMapThatWillBeUsedInOfflineMode", resourceCulture);
            }
        }
    }
}
