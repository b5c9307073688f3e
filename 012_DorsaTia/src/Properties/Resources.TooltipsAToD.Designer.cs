namespace DorsaTia.Properties {
    
    
    public partial class Resources {
        
        public static string Tooltip_AddATrackAndARouteToTheExportedGpxFile {
            get {
                return ResourceManager.GetString("Tooltip_AddATrackAndARouteToTheExportedGpxFile", resourceCulture);
            }
        }
        
        public static string Tooltip_AddAVehicleToYourGarage {
            get {
                return ResourceManager.GetString("Tooltip_AddAVehicleToYourGarage", resourceCulture);
            }
        }
        
        public static string Tooltip_AddDefaultPOICategoriesToTheDatabase {
            get {
                return ResourceManager.GetString("Tooltip_AddDefaultPOICategoriesToTheDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_AddDefaultPOITypesToTheDatabase {
            get {
                return ResourceManager.GetString("Tooltip_AddDefaultPOITypesToTheDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_AddFavorite {
            get {
                return ResourceManager.GetString("Tooltip_AddFavorite", resourceCulture);
            }
        }
        
        public static string Tooltip_AddHashTagToListOfHashTags {
            get {
                return ResourceManager.GetString("Tooltip_AddHashTagToListOfHashTags", resourceCulture);
            }
        }
        
        public static string Tooltip_AddImagesOfTheSelectedVehicle {
            get {
                return ResourceManager.GetString("Tooltip_AddImagesOfTheSelectedVehicle", resourceCulture);
            }
        }
        
        public static string Tooltip_AddNewPOICategory {
            get {
                return ResourceManager.GetString("Tooltip_AddNewPOICategory", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPause {
            get {
                return ResourceManager.GetString("Tooltip_AddPause", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPauseToSelectedRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_AddPauseToSelectedRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPictureFromGoogleStreetview {
            get {
                return ResourceManager.GetString("Tooltip_AddPictureFromGoogleStreetview", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPictureFromLocalComputer {
            get {
                return ResourceManager.GetString("Tooltip_AddPictureFromLocalComputer", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPictureFromMicrosoftStreetside {
            get {
                return ResourceManager.GetString("Tooltip_AddPictureFromMicrosoftStreetside", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPictureToVehicle {
            get {
                return ResourceManager.GetString("Tooltip_AddPictureToVehicle", resourceCulture);
            }
        }
        
        public static string Tooltip_AddPOIHere {
            get {
                return ResourceManager.GetString("Tooltip_AddPOIHere", resourceCulture);
            }
        }
        
        public static string Tooltip_AddRoute {
            get {
                return ResourceManager.GetString("Tooltip_AddRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_AddRoutingOverlay {
            get {
                return ResourceManager.GetString("Tooltip_AddRoutingOverlay", resourceCulture);
            }
        }
        
        public static string Tooltip_AddSelectedItemsToTheMap {
            get {
                return ResourceManager.GetString("Tooltip_AddSelectedItemsToTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_AddsTheSelectedDatabaseElementsToTheSelectedSmartFolder {
            get {
                return ResourceManager.GetString("Tooltip_AddsTheSelectedDatabaseElementsToTheSelectedSmartFolder", resourceCulture);
            }
        }
        
        public static string Tooltip_AddsThisPOIToTheMap {
            get {
                return ResourceManager.GetString("Tooltip_AddsThisPOIToTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_AddThisRouteToTheListOfRoutes {
            get {
                return ResourceManager.GetString("Tooltip_AddThisRouteToTheListOfRoutes", resourceCulture);
            }
        }
        
        public static string Tooltip_AddTracks {
            get {
                return ResourceManager.GetString("Tooltip_AddTracks", resourceCulture);
            }
        }
        
        public static string Tooltip_AddViaPointHere {
            get {
                return ResourceManager.GetString("Tooltip_AddViaPointHere", resourceCulture);
            }
        }
        
        public static string Tooltip_AddVisiblePOIsToTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_AddVisiblePOIsToTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_AddWayPointToRoute {
            get {
                return ResourceManager.GetString("Tooltip_AddWayPointToRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_Aiden {
            get {
                return ResourceManager.GetString("Tooltip_Aiden", resourceCulture);
            }
        }
        
        public static string Tooltip_AidenRegionalWeather {
            get {
                return ResourceManager.GetString("Tooltip_AidenRegionalWeather", resourceCulture);
            }
        }
        
        public static string Tooltip_AidenTravelWeather {
            get {
                return ResourceManager.GetString("Tooltip_AidenTravelWeather", resourceCulture);
            }
        }
        
        public static string Tooltip_AiDocument {
            get {
                return ResourceManager.GetString("Tooltip_AiDocument", resourceCulture);
            }
        }
        
        public static string Tooltip_AlarmOffShapingPoint {
            get {
                return ResourceManager.GetString("Tooltip_AlarmOffShapingPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_AlarmOnViaPoint {
            get {
                return ResourceManager.GetString("Tooltip_AlarmOnViaPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_AnalyseTrackAndRoutesWithTheInspector {
            get {
                return ResourceManager.GetString("Tooltip_AnalyseTrackAndRoutesWithTheInspector", resourceCulture);
            }
        }
        
        public static string Tooltip_Analysis {
            get {
                return ResourceManager.GetString("Tooltip_Analysis", resourceCulture);
            }
        }
        
        public static string Tooltip_AnimateTrack {
            get {
                return ResourceManager.GetString("Tooltip_AnimateTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_APictureFromMicrosoftStreetSideIsAvailable {
            get {
                return ResourceManager.GetString("Tooltip_APictureFromMicrosoftStreetSideIsAvailable", resourceCulture);
            }
        }
        
        public static string Tooltip_AppendNewRoutePointToEndOfRoute {
            get {
                return ResourceManager.GetString("Tooltip_AppendNewRoutePointToEndOfRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_AppendStarToRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_AppendStarToRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_AppendToSelectedRoute {
            get {
                return ResourceManager.GetString("Tooltip_AppendToSelectedRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_AskAidenForMoreInformations {
            get {
                return ResourceManager.GetString("Tooltip_AskAidenForMoreInformations", resourceCulture);
            }
        }
        
        public static string Tooltip_AskAidenRoute {
            get {
                return ResourceManager.GetString("Tooltip_AskAidenRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_AskAidenTrack {
            get {
                return ResourceManager.GetString("Tooltip_AskAidenTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_Autocollapse {
            get {
                return ResourceManager.GetString("Tooltip_Autocollapse", resourceCulture);
            }
        }
        
        public static string Tooltip_AutosaveChanges {
            get {
                return ResourceManager.GetString("Tooltip_AutosaveChanges", resourceCulture);
            }
        }
        
        public static string Tooltip_AverageSpeedUsedToCalculateTheDuration {
            get {
                return ResourceManager.GetString("Tooltip_AverageSpeedUsedToCalculateTheDuration", resourceCulture);
            }
        }
        
        public static string Tooltip_AzureMapsAPIKey {
            get {
                return ResourceManager.GetString("Tooltip_AzureMapsAPIKey", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseInternalMemoryDevice {
            get {
                return ResourceManager.GetString("Tooltip_BrowseInternalMemoryDevice", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseLocalCachePath {
            get {
                return ResourceManager.GetString("Tooltip_BrowseLocalCachePath", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseMemoryCardUSBDevice {
            get {
                return ResourceManager.GetString("Tooltip_BrowseMemoryCardUSBDevice", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseTheDirectoryContent {
            get {
                return ResourceManager.GetString("Tooltip_BrowseTheDirectoryContent", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseTheSharingLocationInAppleICloudDrive {
            get {
                return ResourceManager.GetString("Tooltip_BrowseTheSharingLocationInAppleICloudDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseTheSharingLocationInGoogleDrive {
            get {
                return ResourceManager.GetString("Tooltip_BrowseTheSharingLocationInGoogleDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseTheSharingLocationInMicrosoftOneDrive {
            get {
                return ResourceManager.GetString("Tooltip_BrowseTheSharingLocationInMicrosoftOneDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseTheSynchronizeAllFolderOneDrive {
            get {
                return ResourceManager.GetString("Tooltip_BrowseTheSynchronizeAllFolderOneDrive", resourceCulture);
            }
        }
        
        public static string Tooltip_BrowseThisDirectory {
            get {
                return ResourceManager.GetString("Tooltip_BrowseThisDirectory", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculateMissingValues {
            get {
                return ResourceManager.GetString("Tooltip_CalculateMissingValues", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculateRoute {
            get {
                return ResourceManager.GetString("Tooltip_CalculateRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculateRouteToNextWayPoint {
            get {
                return ResourceManager.GetString("Tooltip_CalculateRouteToNextWayPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculateSections {
            get {
                return ResourceManager.GetString("Tooltip_CalculateSections", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculatesTheMetricsOfTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_CalculatesTheMetricsOfTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculatesTheMetricsOfTheTrack {
            get {
                return ResourceManager.GetString("Tooltip_CalculatesTheMetricsOfTheTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculatesTheRouteAndRefreshesTheItinerary {
            get {
                return ResourceManager.GetString("Tooltip_CalculatesTheRouteAndRefreshesTheItinerary", resourceCulture);
            }
        }
        
        public static string Tooltip_CalculatesTheSegmentsOfTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_CalculatesTheSegmentsOfTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CenterMapAtThisLocation {
            get {
                return ResourceManager.GetString("Tooltip_CenterMapAtThisLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_CentersTheMapAtTheCurrentHomeLocation {
            get {
                return ResourceManager.GetString("Tooltip_CentersTheMapAtTheCurrentHomeLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_CenterTheCurrentTrackOrRouteOnTheMap {
            get {
                return ResourceManager.GetString("Tooltip_CenterTheCurrentTrackOrRouteOnTheMap", resourceCulture);
            }
        }
        
        public static string Tooltip_ChangeRoutingProfileOfSegment {
            get {
                return ResourceManager.GetString("Tooltip_ChangeRoutingProfileOfSegment", resourceCulture);
            }
        }
        
        public static string Tooltip_ChangeTheCategoryOfAllPOIs {
            get {
                return ResourceManager.GetString("Tooltip_ChangeTheCategoryOfAllPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_ChangeTheCategoryOfTheSelectedPOI {
            get {
                return ResourceManager.GetString("Tooltip_ChangeTheCategoryOfTheSelectedPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_ChangeTheTypeOfAllPOIs {
            get {
                return ResourceManager.GetString("Tooltip_ChangeTheTypeOfAllPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_ChangeTheTypeOfTheSelectedPOI {
            get {
                return ResourceManager.GetString("Tooltip_ChangeTheTypeOfTheSelectedPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckLicense {
            get {
                return ResourceManager.GetString("Tooltip_CheckLicense", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckLicenseOnline {
            get {
                return ResourceManager.GetString("Tooltip_CheckLicenseOnline", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToAvoidDuplicates {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToAvoidDuplicates", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToCopyExistingCategoriesToTheListOfHashtags {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToCopyExistingCategoriesToTheListOfHashtags", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToCopyExistingTypesToTheListOfHashtags {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToCopyExistingTypesToTheListOfHashtags", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToEnableTheAutoSearchFunction {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToEnableTheAutoSearchFunction", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToEnableTheCampsiteFinder {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToEnableTheCampsiteFinder", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToEnableTheRVParkingPitchFinder {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToEnableTheRVParkingPitchFinder", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToGetRoadNameAndSpeedLimits {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToGetRoadNameAndSpeedLimits", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToIgnoreHighwaysDuringRefinement {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToIgnoreHighwaysDuringRefinement", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToValidateMissingElevationValues {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToValidateMissingElevationValues", resourceCulture);
            }
        }
        
        public static string Tooltip_CheckThisToValidateTheAddressOfThePOIOrAllMatchingPOIs {
            get {
                return ResourceManager.GetString("Tooltip_CheckThisToValidateTheAddressOfThePOIOrAllMatchingPOIs", resourceCulture);
            }
        }
        
        public static string Tooltip_ChooseCalculatedRoute {
            get {
                return ResourceManager.GetString("Tooltip_ChooseCalculatedRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_ChooseSymbol24x24BMPFormat {
            get {
                return ResourceManager.GetString("Tooltip_ChooseSymbol24x24BMPFormat", resourceCulture);
            }
        }
        
        public static string Tooltip_CleanupTheCache {
            get {
                return ResourceManager.GetString("Tooltip_CleanupTheCache", resourceCulture);
            }
        }
        
        public static string Tooltip_CleanupThisDirectory {
            get {
                return ResourceManager.GetString("Tooltip_CleanupThisDirectory", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearConnectionString {
            get {
                return ResourceManager.GetString("Tooltip_ClearConnectionString", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearMyBrainAndStartTrainingMeFromScratch {
            get {
                return ResourceManager.GetString("Tooltip_ClearMyBrainAndStartTrainingMeFromScratch", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearSearchParameters {
            get {
                return ResourceManager.GetString("Tooltip_ClearSearchParameters", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearSelection {
            get {
                return ResourceManager.GetString("Tooltip_ClearSelection", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearsTheAddressSearch {
            get {
                return ResourceManager.GetString("Tooltip_ClearsTheAddressSearch", resourceCulture);
            }
        }
        
        public static string Tooltip_ClearsTheSearch {
            get {
                return ResourceManager.GetString("Tooltip_ClearsTheSearch", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereObtainALicense {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereObtainALicense", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToCreateASubdirectory {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToCreateASubdirectory", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToDeleteTheSelectedDirectory {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToDeleteTheSelectedDirectory", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToEditTheColorPalette {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToEditTheColorPalette", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToEditTheCurrentRoutingProfile {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToEditTheCurrentRoutingProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToEditTheCurrentVehicle {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToEditTheCurrentVehicle", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToFindMatchingPois {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToFindMatchingPois", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToGetMoreInformation {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToGetMoreInformation", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToInstallTheGarminPOILoader {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToInstallTheGarminPOILoader", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToManageTheAvailableExportSettings {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToManageTheAvailableExportSettings", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToNavigateToGpsbabelOrg {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToNavigateToGpsbabelOrg", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToOpenTheOnlineHelpPages {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToOpenTheOnlineHelpPages", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToOpenThisLocationInGoogleMaps {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToOpenThisLocationInGoogleMaps", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickHereToSeeTheBenefitsOfTheProEdition {
            get {
                return ResourceManager.GetString("Tooltip_ClickHereToSeeTheBenefitsOfTheProEdition", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickToEditNameOrDescription {
            get {
                return ResourceManager.GetString("Tooltip_ClickToEditNameOrDescription", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickToOpenHelp {
            get {
                return ResourceManager.GetString("Tooltip_ClickToOpenHelp", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickToOpenTheLicenseUtility {
            get {
                return ResourceManager.GetString("Tooltip_ClickToOpenTheLicenseUtility", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickToShareWithAllUsers {
            get {
                return ResourceManager.GetString("Tooltip_ClickToShareWithAllUsers", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickToStopSharingWithAllUsers {
            get {
                return ResourceManager.GetString("Tooltip_ClickToStopSharingWithAllUsers", resourceCulture);
            }
        }
        
        public static string Tooltip_ClickWithRightButtonToOpenTheListOfMapModes {
            get {
                return ResourceManager.GetString("Tooltip_ClickWithRightButtonToOpenTheListOfMapModes", resourceCulture);
            }
        }
        
        public static string Tooltip_Clipping {
            get {
                return ResourceManager.GetString("Tooltip_Clipping", resourceCulture);
            }
        }
        
        public static string Tooltip_CloneSelectedElement {
            get {
                return ResourceManager.GetString("Tooltip_CloneSelectedElement", resourceCulture);
            }
        }
        
        public static string Tooltip_CloseAll {
            get {
                return ResourceManager.GetString("Tooltip_CloseAll", resourceCulture);
            }
        }
        
        public static string Tooltip_CloseApplication {
            get {
                return ResourceManager.GetString("Tooltip_CloseApplication", resourceCulture);
            }
        }
        
        public static string Tooltip_CloseRouteEditor {
            get {
                return ResourceManager.GetString("Tooltip_CloseRouteEditor", resourceCulture);
            }
        }
        
        public static string Tooltip_ClosesThisPopupWindow {
            get {
                return ResourceManager.GetString("Tooltip_ClosesThisPopupWindow", resourceCulture);
            }
        }
        
        public static string Tooltip_CollectAllWindows {
            get {
                return ResourceManager.GetString("Tooltip_CollectAllWindows", resourceCulture);
            }
        }
        
        public static string Tooltip_ConfirmsThisLocationAndClosesTheDialog {
            get {
                return ResourceManager.GetString("Tooltip_ConfirmsThisLocationAndClosesTheDialog", resourceCulture);
            }
        }
        
        public static string Tooltip_ConnectsADeviceViaUSBCable {
            get {
                return ResourceManager.GetString("Tooltip_ConnectsADeviceViaUSBCable", resourceCulture);
            }
        }
        
        public static string Tooltip_ConvertRouteToTrack {
            get {
                return ResourceManager.GetString("Tooltip_ConvertRouteToTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_ConvertSelectedItems {
            get {
                return ResourceManager.GetString("Tooltip_ConvertSelectedItems", resourceCulture);
            }
        }
        
        public static string Tooltip_ConvertThisOverlayIntoARoute {
            get {
                return ResourceManager.GetString("Tooltip_ConvertThisOverlayIntoARoute", resourceCulture);
            }
        }
        
        public static string Tooltip_ConvertTrackToRoute {
            get {
                return ResourceManager.GetString("Tooltip_ConvertTrackToRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CopyAddressToCallingDialog {
            get {
                return ResourceManager.GetString("Tooltip_CopyAddressToCallingDialog", resourceCulture);
            }
        }
        
        public static string Tooltip_CopySharingLinkToClipboard {
            get {
                return ResourceManager.GetString("Tooltip_CopySharingLinkToClipboard", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateAICustomPrompt {
            get {
                return ResourceManager.GetString("Tooltip_CreateAICustomPrompt", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateAPOICategory {
            get {
                return ResourceManager.GetString("Tooltip_CreateAPOICategory", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateAPOIType {
            get {
                return ResourceManager.GetString("Tooltip_CreateAPOIType", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateASnapshot {
            get {
                return ResourceManager.GetString("Tooltip_CreateASnapshot", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateASupportRequest {
            get {
                return ResourceManager.GetString("Tooltip_CreateASupportRequest", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateNewDatabase {
            get {
                return ResourceManager.GetString("Tooltip_CreateNewDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateNewElement {
            get {
                return ResourceManager.GetString("Tooltip_CreateNewElement", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateNewRoutingProfile {
            get {
                return ResourceManager.GetString("Tooltip_CreateNewRoutingProfile", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatePOIAtThisLocation {
            get {
                return ResourceManager.GetString("Tooltip_CreatePOIAtThisLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatePOICategoriesFromFilenames {
            get {
                return ResourceManager.GetString("Tooltip_CreatePOICategoriesFromFilenames", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatePOIFromThisPlace {
            get {
                return ResourceManager.GetString("Tooltip_CreatePOIFromThisPlace", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatePOITypesFromFilenames {
            get {
                return ResourceManager.GetString("Tooltip_CreatePOITypesFromFilenames", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateRouteToHere {
            get {
                return ResourceManager.GetString("Tooltip_CreateRouteToHere", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateRouteToThisLocation {
            get {
                return ResourceManager.GetString("Tooltip_CreateRouteToThisLocation", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatesACopyOfTheCurrentSettings {
            get {
                return ResourceManager.GetString("Tooltip_CreatesACopyOfTheCurrentSettings", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatesANewRoute {
            get {
                return ResourceManager.GetString("Tooltip_CreatesANewRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatesAnItineraryForAllSectionsOfTheRoute {
            get {
                return ResourceManager.GetString("Tooltip_CreatesAnItineraryForAllSectionsOfTheRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatesAPOIFromThisRoutePoint {
            get {
                return ResourceManager.GetString("Tooltip_CreatesAPOIFromThisRoutePoint", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateSimpleFilenamesBasedOnThePoiCategories {
            get {
                return ResourceManager.GetString("Tooltip_CreateSimpleFilenamesBasedOnThePoiCategories", resourceCulture);
            }
        }
        
        public static string Tooltip_CreatesRouteToThisPOI {
            get {
                return ResourceManager.GetString("Tooltip_CreatesRouteToThisPOI", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateViaPoint {
            get {
                return ResourceManager.GetString("Tooltip_CreateViaPoint", resourceCulture);
            }
        }
        
        public static string Tooltip_CurvinessOfTrack {
            get {
                return ResourceManager.GetString("Tooltip_CurvinessOfTrack", resourceCulture);
            }
        }
        
        public static string Tooltip_DeactivatesTheConnectedRoutesFeature {
            get {
                return ResourceManager.GetString("Tooltip_DeactivatesTheConnectedRoutesFeature", resourceCulture);
            }
        }
        
        public static string Tooltip_DeactivatesTheFullscreenMode {
            get {
                return ResourceManager.GetString("Tooltip_DeactivatesTheFullscreenMode", resourceCulture);
            }
        }
        
        public static string Tooltip_DeactivatesTheOfflineMode {
            get {
                return ResourceManager.GetString("Tooltip_DeactivatesTheOfflineMode", resourceCulture);
            }
        }
        
        public static string Tooltip_DeactivatesTheQuickRoutingFeature {
            get {
                return ResourceManager.GetString("Tooltip_DeactivatesTheQuickRoutingFeature", resourceCulture);
            }
        }
        
        public static string Tooltip_DecreaseElevation {
            get {
                return ResourceManager.GetString("Tooltip_DecreaseElevation", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteAllFiles {
            get {
                return ResourceManager.GetString("Tooltip_DeleteAllFiles", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteAllHashtags {
            get {
                return ResourceManager.GetString("Tooltip_DeleteAllHashtags", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteAllKnownDevices {
            get {
                return ResourceManager.GetString("Tooltip_DeleteAllKnownDevices", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteAllPOIsPermanently {
            get {
                return ResourceManager.GetString("Tooltip_DeleteAllPOIsPermanently", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteAllVisiblePOIsPermanently {
            get {
                return ResourceManager.GetString("Tooltip_DeleteAllVisiblePOIsPermanently", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteCalculatedRoute {
            get {
                return ResourceManager.GetString("Tooltip_DeleteCalculatedRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteCalculatedRoutes {
            get {
                return ResourceManager.GetString("Tooltip_DeleteCalculatedRoutes", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteDescription {
            get {
                return ResourceManager.GetString("Tooltip_DeleteDescription", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteListedPOIsPermanently {
            get {
                return ResourceManager.GetString("Tooltip_DeleteListedPOIsPermanently", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteRoute {
            get {
                return ResourceManager.GetString("Tooltip_DeleteRoute", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesAllUnusedPOICategoriesInTheDatabase {
            get {
                return ResourceManager.GetString("Tooltip_DeletesAllUnusedPOICategoriesInTheDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesAllUnusedPOITypesInTheDatabase {
            get {
                return ResourceManager.GetString("Tooltip_DeletesAllUnusedPOITypesInTheDatabase", resourceCulture);
            }
        }
        
        public static string Tooltip_DeletesAllVersions {
            get {
                return ResourceManager.GetString("Tooltip_DeletesAllVersions", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteSelectedItemsPermanently {
            get {
                return ResourceManager.GetString("Tooltip_DeleteSelectedItemsPermanently", resourceCulture);
            }
        }
    }
}
