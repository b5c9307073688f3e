namespace DorsaTia.Properties {
    public partial class Resources {

        public static string Tooltip_ManageTheVisiblePOIs {
            get {
                return ResourceManager.GetString("Tooltip_ManageTheVisiblePOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_ManageTracksAndRoutesOnline {
            get {
                return ResourceManager.GetString("Tooltip_ManageTracksAndRoutesOnline", resourceCulture);
            }
        }
        
        public static string Tooltip_MapHeadingNorthDoubleClickLocksUnlockRotateWithMouseWheel {
            get {
                return ResourceManager.GetString("Tooltip_MapHeadingNorthDoubleClickLocksUnlockRotateWithMouseWheel", resourceCulture);
            }
        }
        
        public static string Tooltip_MapMode {
            get {
                return ResourceManager.GetString("Tooltip_MapMode", resourceCulture);
            }
        }
        
        public static string Tooltip_MapModes {
            get {
                return ResourceManager.GetString("Tooltip_MapModes", resourceCulture);
            }
        }
        
        public static string Tooltip_MarkAsShapingPoint {
            get {
                return ResourceManager.GetString("Tooltip_MarkAsShapingPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_MarkAsViaPoint {
            get {
                return ResourceManager.GetString("Tooltip_MarkAsViaPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_MaximumDistanceOfPOIsToRoute {
            get {
                return ResourceManager.GetString("Tooltip_MaximumDistanceOfPOIsToRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_ModifyAllFollowingTimestampsOfThisTrack {
            get {
                return ResourceManager.GetString("Tooltip_ModifyAllFollowingTimestampsOfThisTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_ModifyPOIComment {
            get {
                return ResourceManager.GetString("Tooltip_ModifyPOIComment", resourceCulture);
            }
        }
        
        public static string Tooltip_ModifyPOIDescription {
            get {
                return ResourceManager.GetString("Tooltip_ModifyPOIDescription", resourceCulture);
            }
        }
        
        public static string Tooltip_ModifyTimestampsOfTrackPoints {
            get {
                return ResourceManager.GetString("Tooltip_ModifyTimestampsOfTrackPoints", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveSelectedElementsToNewSmartFolder {
            get {
                return ResourceManager.GetString("Tooltip_MoveSelectedElementsToNewSmartFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveSelectedRoutePointToClickedLocation {
            get {
                return ResourceManager.GetString("Tooltip_MoveSelectedRoutePointToClickedLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_MovesRoutePointsToClosestRoad {
            get {
                return ResourceManager.GetString("Tooltip_MovesRoutePointsToClosestRoad", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveThisItemDown {
            get {
                return ResourceManager.GetString("Tooltip_MoveThisItemDown", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveThisItemUp {
            get {
                return ResourceManager.GetString("Tooltip_MoveThisItemUp", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveWayPointDown {
            get {
                return ResourceManager.GetString("Tooltip_MoveWayPointDown", resourceCulture);
            }
        }
        
        public static string Tooltip_MoveWayPointUp {
            get {
                return ResourceManager.GetString("Tooltip_MoveWayPointUp", resourceCulture);
            }
        }
        
        public static string Tooltip_MultipleModelessWindows {
            get {
                return ResourceManager.GetString("Tooltip_MultipleModelessWindows", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateNext {
            get {
                return ResourceManager.GetString("Tooltip_NavigateNext", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigatePrev {
            get {
                return ResourceManager.GetString("Tooltip_NavigatePrev", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToFirstPOIInList {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToFirstPOIInList", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToLastPOIInList {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToLastPOIInList", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToNextPage {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToNextPage", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToNextPOIInList {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToNextPOIInList", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToNextRoutingProfile {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToNextRoutingProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToPreviousPage {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToPreviousPage", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToPreviousPOIInList {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToPreviousPOIInList", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToPreviousRoutingProfile {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToPreviousRoutingProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_NavigateToThisWebsiteAddress {
            get {
                return ResourceManager.GetString("Tooltip_NavigateToThisWebsiteAddress", resourceCulture);
            }
        }
        
        public static string Tooltip_NewHashtag {
            get {
                return ResourceManager.GetString("Tooltip_NewHashtag", resourceCulture);
            }
        }
        
        public static string Tooltip_Opacity {
            get {
                return ResourceManager.GetString("Tooltip_Opacity", resourceCulture);
            }
        }
        
        public static string Tooltip_Open {
            get {
                return ResourceManager.GetString("Tooltip_Open", resourceCulture);
            }
        }
        
        public static string Tooltip_Open3DTerrainViewer {
            get {
                return ResourceManager.GetString("Tooltip_Open3DTerrainViewer", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenCacheExplorer {
            get {
                return ResourceManager.GetString("Tooltip_OpenCacheExplorer", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenCalimoto {
            get {
                return ResourceManager.GetString("Tooltip_OpenCalimoto", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenDatabase {
            get {
                return ResourceManager.GetString("Tooltip_OpenDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenElementWithTextEditor {
            get {
                return ResourceManager.GetString("Tooltip_OpenElementWithTextEditor", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenGoogleEarth {
            get {
                return ResourceManager.GetString("Tooltip_OpenGoogleEarth", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenGoogleMaps {
            get {
                return ResourceManager.GetString("Tooltip_OpenGoogleMaps", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInExternalEditor {
            get {
                return ResourceManager.GetString("Tooltip_OpenInExternalEditor", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInExternalWebBrowser {
            get {
                return ResourceManager.GetString("Tooltip_OpenInExternalWebBrowser", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInModelessBrowser {
            get {
                return ResourceManager.GetString("Tooltip_OpenInModelessBrowser", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInStandardWebBrowser {
            get {
                return ResourceManager.GetString("Tooltip_OpenInStandardWebBrowser", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInTdPortal {
            get {
                return ResourceManager.GetString("Tooltip_OpenInTdPortal", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenInWindowsExplorer {
            get {
                return ResourceManager.GetString("Tooltip_OpenInWindowsExplorer", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenKurviger {
            get {
                return ResourceManager.GetString("Tooltip_OpenKurviger", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenListOfRoutingProfiles {
            get {
                return ResourceManager.GetString("Tooltip_OpenListOfRoutingProfiles", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenListOfVehicles {
            get {
                return ResourceManager.GetString("Tooltip_OpenListOfVehicles", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenOnlineIconFinder {
            get {
                return ResourceManager.GetString("Tooltip_OpenOnlineIconFinder", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenPOIsInGarminCSVFormat {
            get {
                return ResourceManager.GetString("Tooltip_OpenPOIsInGarminCSVFormat", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenPOIsInGeoJSONFormat {
            get {
                return ResourceManager.GetString("Tooltip_OpenPOIsInGeoJSONFormat", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenPromptFromHardDrive {
            get {
                return ResourceManager.GetString("Tooltip_OpenPromptFromHardDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenRouteEditor {
            get {
                return ResourceManager.GetString("Tooltip_OpenRouteEditor", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenRouteInExternalBrowser {
            get {
                return ResourceManager.GetString("Tooltip_OpenRouteInExternalBrowser", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenRouteInRouteEditor {
            get {
                return ResourceManager.GetString("Tooltip_OpenRouteInRouteEditor", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensAllElementsOfTheSelectedFolder {
            get {
                return ResourceManager.GetString("Tooltip_OpensAllElementsOfTheSelectedFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensAllElementsOfThisFolder {
            get {
                return ResourceManager.GetString("Tooltip_OpensAllElementsOfThisFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheDatabaseView {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheDatabaseView", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheExportedRouteAfterASuccessfulExport {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheExportedRouteAfterASuccessfulExport", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheExportRouteDialog {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheExportRouteDialog", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheGoogleStreetviewBrowserInASplitscreen {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheGoogleStreetviewBrowserInASplitscreen", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheGoogleStreetviewPopup {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheGoogleStreetviewPopup", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheInfoWebsites {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheInfoWebsites", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheListOfRoutingProfiles {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheListOfRoutingProfiles", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheListOfRoutingWarnings {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheListOfRoutingWarnings", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheListOfTrackVersions {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheListOfTrackVersions", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheListOfVehicles {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheListOfVehicles", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheMicrosoftStickyNotesApp {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheMicrosoftStickyNotesApp", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheOnlineHelp {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheOnlineHelp", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheRouteExportDialog {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheRouteExportDialog", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheRoutingOptionsPopup {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheRoutingOptionsPopup", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensTheSmartFolderView {
            get {
                return ResourceManager.GetString("Tooltip_OpensTheSmartFolderView", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensThisElement {
            get {
                return ResourceManager.GetString("Tooltip_OpensThisElement", resourceCulture);
            }
        }
        
        public static string Tooltip_OpensThisWebSiteInTheStandardWebBrowser {
            get {
                return ResourceManager.GetString("Tooltip_OpensThisWebSiteInTheStandardWebBrowser", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenTheInfoPages {
            get {
                return ResourceManager.GetString("Tooltip_OpenTheInfoPages", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenTrafficMap {
            get {
                return ResourceManager.GetString("Tooltip_OpenTrafficMap", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenVideoOfAnimatedTrackOrRoute {
            get {
                return ResourceManager.GetString("Tooltip_OpenVideoOfAnimatedTrackOrRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenWeatherForecast {
            get {
                return ResourceManager.GetString("Tooltip_OpenWeatherForecast", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenWeatherMap {
            get {
                return ResourceManager.GetString("Tooltip_OpenWeatherMap", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenWebsiteInLargerWindow {
            get {
                return ResourceManager.GetString("Tooltip_OpenWebsiteInLargerWindow", resourceCulture);
            }
        }
        
        public static string Tooltip_PasteYourPersonalCesium3dViewerAccessTokenHere {
            get {
                return ResourceManager.GetString("Tooltip_PasteYourPersonalCesium3dViewerAccessTokenHere", resourceCulture);
            }
        }
        
        public static string Tooltip_Pause {
            get {
                return ResourceManager.GetString("Tooltip_Pause", resourceCulture);
            }
        }
        
        public static string Tooltip_PlayThisAlert {
            get {
                return ResourceManager.GetString("Tooltip_PlayThisAlert", resourceCulture);
            }
        }
        
        public static string Tooltip_PleaseFeedAllanexWithSuperPOIs {
            get {
                return ResourceManager.GetString("Tooltip_PleaseFeedAllanexWithSuperPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_POIImportFilename {
            get {
                return ResourceManager.GetString("Tooltip_POIImportFilename", resourceCulture);
            }
        }
        
        public static string Tooltip_PressEnterOrClickToSearch {
            get {
                return ResourceManager.GetString("Tooltip_PressEnterOrClickToSearch", resourceCulture);
            }
        }
        
        public static string Tooltip_PreviewThisElement {
            get {
                return ResourceManager.GetString("Tooltip_PreviewThisElement", resourceCulture);
            }
        }
        
        public static string Tooltip_PreviewThisFile {
            get {
                return ResourceManager.GetString("Tooltip_PreviewThisFile", resourceCulture);
            }
        }
        
        public static string Tooltip_PreviewThisPOI {
            get {
                return ResourceManager.GetString("Tooltip_PreviewThisPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_PreviewThisRoute {
            get {
                return ResourceManager.GetString("Tooltip_PreviewThisRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_PreviewThisTrack {
            get {
                return ResourceManager.GetString("Tooltip_PreviewThisTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_ProcessAndDisplayWarnings {
            get {
                return ResourceManager.GetString("Tooltip_ProcessAndDisplayWarnings", resourceCulture);
            }
        }
        
        public static string Tooltip_QuickOfflineActivate {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineActivate", resourceCulture);
            }
        }
        
        public static string Tooltip_QuickOfflineCancelDownload {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineCancelDownload", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflineDeactivate {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineDeactivate", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflineDownload {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineDownload", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflineDownloadMissingPart {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineDownloadMissingPart", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflinePreparing {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflinePreparing", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflineRegion {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineRegion", resourceCulture);
            }
        }

        public static string Tooltip_QuickOfflineResume {
            get {
                return ResourceManager.GetString("Tooltip_QuickOfflineResume", resourceCulture);
            }
        }

        public static string Tooltip_QuickRoutingCreateRoute {
            get {
                return ResourceManager.GetString("Tooltip_QuickRoutingCreateRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_QuickRoutingDisable {
            get {
                return ResourceManager.GetString("Tooltip_QuickRoutingDisable", resourceCulture);
            }
        }

        public static string Tooltip_QuickRoutingEnable {
            get {
                return ResourceManager.GetString("Tooltip_QuickRoutingEnable", resourceCulture);
            }
        }

        public static string Tooltip_QuickRoutingResetRoute {
            get {
                return ResourceManager.GetString("Tooltip_QuickRoutingResetRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_RadiusOfSearchOperations {
            get {
                return ResourceManager.GetString("Tooltip_RadiusOfSearchOperations", resourceCulture);
            }
        }
        
        public static string Tooltip_RateSelectedItems {
            get {
                return ResourceManager.GetString("Tooltip_RateSelectedItems", resourceCulture);
            }
        }
        
        public static string Tooltip_ReadAllPOIsFromTheMap {
            get {
                return ResourceManager.GetString("Tooltip_ReadAllPOIsFromTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_RecalculateElevationProfile {
            get {
                return ResourceManager.GetString("Tooltip_RecalculateElevationProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_RecalculateTheElevationProfile {
            get {
                return ResourceManager.GetString("Tooltip_RecalculateTheElevationProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_RedoLastChange {
            get {
                return ResourceManager.GetString("Tooltip_RedoLastChange", resourceCulture);
            }
        }
        
        public static string Tooltip_ReducesTheNumberOfRoutePointsToAnAppropriateValue {
            get {
                return ResourceManager.GetString("Tooltip_ReducesTheNumberOfRoutePointsToAnAppropriateValue", resourceCulture);
            }
        }
        
        public static string Tooltip_Refresh {
            get {
                return ResourceManager.GetString("Tooltip_Refresh", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshesTheListOfUSBDevices {
            get {
                return ResourceManager.GetString("Tooltip_RefreshesTheListOfUSBDevices", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshRoute {
            get {
                return ResourceManager.GetString("Tooltip_RefreshRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshRouteName {
            get {
                return ResourceManager.GetString("Tooltip_RefreshRouteName", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshTheListOfCacheItems {
            get {
                return ResourceManager.GetString("Tooltip_RefreshTheListOfCacheItems", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshThisList {
            get {
                return ResourceManager.GetString("Tooltip_RefreshThisList", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshThisPage {
            get {
                return ResourceManager.GetString("Tooltip_RefreshThisPage", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshThisView {
            get {
                return ResourceManager.GetString("Tooltip_RefreshThisView", resourceCulture);
            }
        }
        
        public static string Tooltip_RefreshView {
            get {
                return ResourceManager.GetString("Tooltip_RefreshView", resourceCulture);
            }
        }
        
        public static string Tooltip_RegisterLicense {
            get {
                return ResourceManager.GetString("Tooltip_RegisterLicense", resourceCulture);
            }
        }
        
        public static string Tooltip_RegisterLicenseOnline {
            get {
                return ResourceManager.GetString("Tooltip_RegisterLicenseOnline", resourceCulture);
            }
        }
        
        public static string Tooltip_ReloadesTheMapData {
            get {
                return ResourceManager.GetString("Tooltip_ReloadesTheMapData", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveAllPictures {
            get {
                return ResourceManager.GetString("Tooltip_RemoveAllPictures", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveAllPOIsFromTheMap {
            get {
                return ResourceManager.GetString("Tooltip_RemoveAllPOIsFromTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveListedPOIs {
            get {
                return ResourceManager.GetString("Tooltip_RemoveListedPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovePictureFromVehicle {
            get {
                return ResourceManager.GetString("Tooltip_RemovePictureFromVehicle", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovesCalculatedSectionsBetweenRoutePoints {
            get {
                return ResourceManager.GetString("Tooltip_RemovesCalculatedSectionsBetweenRoutePoints", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovesTheGasStationsFromTheMap {
            get {
                return ResourceManager.GetString("Tooltip_RemovesTheGasStationsFromTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovesTheLastRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_RemovesTheLastRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovesThisItemFromTheSmartFolder {
            get {
                return ResourceManager.GetString("Tooltip_RemovesThisItemFromTheSmartFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_RemovesThisPOIFromTheMap {
            get {
                return ResourceManager.GetString("Tooltip_RemovesThisPOIFromTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveThisFileFromTheListOfFilesThatWillBeImported {
            get {
                return ResourceManager.GetString("Tooltip_RemoveThisFileFromTheListOfFilesThatWillBeImported", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveThisOverlay {
            get {
                return ResourceManager.GetString("Tooltip_RemoveThisOverlay", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveThisPOIFromTheSearchResult {
            get {
                return ResourceManager.GetString("Tooltip_RemoveThisPOIFromTheSearchResult", resourceCulture);
            }
        }
        
        public static string Tooltip_RemoveThisVersion {
            get {
                return ResourceManager.GetString("Tooltip_RemoveThisVersion", resourceCulture);
            }
        }
        
        public static string Tooltip_RenameCurrentExportSettings {
            get {
                return ResourceManager.GetString("Tooltip_RenameCurrentExportSettings", resourceCulture);
            }
        }
        
        public static string Tooltip_RenameTheSelectedSmartFolder {
            get {
                return ResourceManager.GetString("Tooltip_RenameTheSelectedSmartFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_RenderVideo {
            get {
                return ResourceManager.GetString("Tooltip_RenderVideo", resourceCulture);
            }
        }
        
        public static string Tooltip_ResetAllColorsToTheDefaults {
            get {
                return ResourceManager.GetString("Tooltip_ResetAllColorsToTheDefaults", resourceCulture);
            }
        }
        
        public static string Tooltip_ResetPauseOfSelectedRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_ResetPauseOfSelectedRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_ResetPromptToFactoryDefault {
            get {
                return ResourceManager.GetString("Tooltip_ResetPromptToFactoryDefault", resourceCulture);
            }
        }
        
        public static string Tooltip_ResetsCalculatedSegmentsOfTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_ResetsCalculatedSegmentsOfTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_ResetWindowPositions {
            get {
                return ResourceManager.GetString("Tooltip_ResetWindowPositions", resourceCulture);
            }
        }
        
        public static string Tooltip_RestoreLicense {
            get {
                return ResourceManager.GetString("Tooltip_RestoreLicense", resourceCulture);
            }
        }
        
        public static string Tooltip_RestoreThisVersion {
            get {
                return ResourceManager.GetString("Tooltip_RestoreThisVersion", resourceCulture);
            }
        }
        
        public static string Tooltip_RestoreWindowPositions {
            get {
                return ResourceManager.GetString("Tooltip_RestoreWindowPositions", resourceCulture);
            }
        }
        
        public static string Tooltip_ReturnToInitialPage {
            get {
                return ResourceManager.GetString("Tooltip_ReturnToInitialPage", resourceCulture);
            }
        }
        
        public static string Tooltip_RotageImageToTheRight {
            get {
                return ResourceManager.GetString("Tooltip_RotageImageToTheRight", resourceCulture);
            }
        }
        
        public static string Tooltip_RotateImageToTheLeft {
            get {
                return ResourceManager.GetString("Tooltip_RotateImageToTheLeft", resourceCulture);
            }
        }
        
        public static string Tooltip_RoutePlanningHelpPage {
            get {
                return ResourceManager.GetString("Tooltip_RoutePlanningHelpPage", resourceCulture);
            }
        }
        
        public static string Tooltip_RouterSpecificMap {
            get {
                return ResourceManager.GetString("Tooltip_RouterSpecificMap", resourceCulture);
            }
        }
        
        public static string Tooltip_RouteVersioning {
            get {
                return ResourceManager.GetString("Tooltip_RouteVersioning", resourceCulture);
            }
        }
        
        public static string Tooltip_RouteVersionsDialog {
            get {
                return ResourceManager.GetString("Tooltip_RouteVersionsDialog", resourceCulture);
            }
        }
        
        public static string Tooltip_RunSearchByHashtag {
            get {
                return ResourceManager.GetString("Tooltip_RunSearchByHashtag", resourceCulture);
            }
        }
        
        public static string Tooltip_RunSearchByName {
            get {
                return ResourceManager.GetString("Tooltip_RunSearchByName", resourceCulture);
            }
        }
        
        public static string Tooltip_RunSearchBySharingToken {
            get {
                return ResourceManager.GetString("Tooltip_RunSearchBySharingToken", resourceCulture);
            }
        }
        
        public static string Tooltip_RunSearchInCachedGPXFiles {
            get {
                return ResourceManager.GetString("Tooltip_RunSearchInCachedGPXFiles", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveChanges {
            get {
                return ResourceManager.GetString("Tooltip_SaveChanges", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveChangesToFavorite {
            get {
                return ResourceManager.GetString("Tooltip_SaveChangesToFavorite", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveListOfProfiles {
            get {
                return ResourceManager.GetString("Tooltip_SaveListOfProfiles", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveListOfVehicles {
            get {
                return ResourceManager.GetString("Tooltip_SaveListOfVehicles", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveNameChanges {
            get {
                return ResourceManager.GetString("Tooltip_SaveNameChanges", resourceCulture);
            }
        }
        
        public static string Tooltip_SaveThisPrompt {
            get {
                return ResourceManager.GetString("Tooltip_SaveThisPrompt", resourceCulture);
            }
        }
        
        public static string Tooltip_ScrobbleThroughTrack {
            get {
                return ResourceManager.GetString("Tooltip_ScrobbleThroughTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchAlongTheCurrentTrackOrRoute {
            get {
                return ResourceManager.GetString("Tooltip_SearchAlongTheCurrentTrackOrRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchForSharedTracksAndRoutesByANickname {
            get {
                return ResourceManager.GetString("Tooltip_SearchForSharedTracksAndRoutesByANickname", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchMapBounds {
            get {
                return ResourceManager.GetString("Tooltip_SearchMapBounds", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchMountainous {
            get {
                return ResourceManager.GetString("Tooltip_SearchMountainous", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchRoundtrips {
            get {
                return ResourceManager.GetString("Tooltip_SearchRoundtrips", resourceCulture);
            }
        }

        public static string Tooltip_SearchTheWikipedia {
            get {
                return ResourceManager.GetString("Tooltip_SearchTheWikipedia", resourceCulture);
            }
        }
        
        public static string Tooltip_SearchWithGoogleMaps {
            get {
                return ResourceManager.GetString("Tooltip_SearchWithGoogleMaps", resourceCulture);
            }
        }
        
        public static string Tooltip_SelectAFontIcon {
            get {
                return ResourceManager.GetString("Tooltip_SelectAFontIcon", resourceCulture);
            }
        }
        
        public static string ToolTip_SelectAll {
            get {
                return ResourceManager.GetString("ToolTip_SelectAll", resourceCulture);
            }
        }
        
        public static string Tooltip_SelectFastRoute {
            get {
                return ResourceManager.GetString("Tooltip_SelectFastRoute", resourceCulture);
            }
        }
    }
}
