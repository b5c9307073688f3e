namespace DorsaTia.Properties {
    public partial class Resources {
        
        public static string GlobalExceptionHandler_ErrorMessage_02 {
            get {
                return ResourceManager.GetString("GlobalExceptionHandler_ErrorMessage_02", resourceCulture);
            }
        }
        
        public static string GlobalExceptionHandler_ErrorMessage_03 {
            get {
                return ResourceManager.GetString("GlobalExceptionHandler_ErrorMessage_03", resourceCulture);
            }
        }
        
        public static string GlobalExceptionHandler_ErrorMessage_04 {
            get {
                return ResourceManager.GetString("GlobalExceptionHandler_ErrorMessage_04", resourceCulture);
            }
        }
        
        public static string GoPro_No {
            get {
                return ResourceManager.GetString("GoPro_No", resourceCulture);
            }
        }
        
        public static string GoPro_Text {
            get {
                return ResourceManager.GetString("GoPro_Text", resourceCulture);
            }
        }
        
        public static string GoPro_Title {
            get {
                return ResourceManager.GetString("GoPro_Title", resourceCulture);
            }
        }
        
        public static string GoPro_Yes {
            get {
                return ResourceManager.GetString("GoPro_Yes", resourceCulture);
            }
        }
        
        public static string GpxDataModel_CheckSupportedVersions_The_GPX_database_seems_to_be_outdated__Last_supported_version___0_ {
            get {
                return ResourceManager.GetString("GpxDataModel_CheckSupportedVersions_The_GPX_database_seems_to_be_outdated__Last" +
                        "_supported_version___0_", resourceCulture);
            }
        }
        
        public static string GpxTimeTypeArrival {
            get {
                return ResourceManager.GetString("GpxTimeTypeArrival", resourceCulture);
            }
        }
        
        public static string GpxTimeTypeDeparture {
            get {
                return ResourceManager.GetString("GpxTimeTypeDeparture", resourceCulture);
            }
        }
        
        public static string GpxTimeTypeLastAvailable {
            get {
                return ResourceManager.GetString("GpxTimeTypeLastAvailable", resourceCulture);
            }
        }
        
        public static string GpxTimeTypeUndefined {
            get {
                return ResourceManager.GetString("GpxTimeTypeUndefined", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_Bicycle {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_Bicycle", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_CarOrMotorcycle {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_CarOrMotorcycle", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_CarOrMotorcycleAvoidFerries {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_CarOrMotorcycleAvoidFerries", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_CarOrMotorcycleAvoidHighways {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_CarOrMotorcycleAvoidHighways", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_CarOrMotorcycleAvoidTolls {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_CarOrMotorcycleAvoidTolls", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_Hiking {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_Hiking", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_MountainBicycle {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_MountainBicycle", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_RacingBicycle {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_RacingBicycle", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_ScooterOrMotorcycle {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_ScooterOrMotorcycle", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_SmallTruckOrCruiser {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_SmallTruckOrCruiser", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_TruckOrCruiser {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_TruckOrCruiser", resourceCulture);
            }
        }
        
        public static string GraphHopperTransportMode_Walking {
            get {
                return ResourceManager.GetString("GraphHopperTransportMode_Walking", resourceCulture);
            }
        }
        
        public static string Header_ConvertBreaksToPOIs {
            get {
                return ResourceManager.GetString("Header_ConvertBreaksToPOIs", resourceCulture);
            }
        }
        
        public static string Header_CopyCategoryAndType {
            get {
                return ResourceManager.GetString("Header_CopyCategoryAndType", resourceCulture);
            }
        }
        
        public static string Header_Description {
            get {
                return ResourceManager.GetString("Header_Description", resourceCulture);
            }
        }
        
        public static string Header_Diagnostics {
            get {
                return ResourceManager.GetString("Header_Diagnostics", resourceCulture);
            }
        }
        
        public static string Header_Elevation {
            get {
                return ResourceManager.GetString("Header_Elevation", resourceCulture);
            }
        }
        
        public static string Header_FindSharedTracksAndRoutesOnline {
            get {
                return ResourceManager.GetString("Header_FindSharedTracksAndRoutesOnline", resourceCulture);
            }
        }
        
        public static string Header_GPXDatabase {
            get {
                return ResourceManager.GetString("Header_GPXDatabase", resourceCulture);
            }
        }
        
        public static string Header_PasteCategoryAndType {
            get {
                return ResourceManager.GetString("Header_PasteCategoryAndType", resourceCulture);
            }
        }
        
        public static string Header_Pictures {
            get {
                return ResourceManager.GetString("Header_Pictures", resourceCulture);
            }
        }
        
        public static string Header_SearchByHashtag {
            get {
                return ResourceManager.GetString("Header_SearchByHashtag", resourceCulture);
            }
        }
        
        public static string Header_SearchByTypeAndCategory {
            get {
                return ResourceManager.GetString("Header_SearchByTypeAndCategory", resourceCulture);
            }
        }
        
        public static string Header_Settings {
            get {
                return ResourceManager.GetString("Header_Settings", resourceCulture);
            }
        }
        
        public static string Header_Time {
            get {
                return ResourceManager.GetString("Header_Time", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string Hint_AddADescriptionHere {
            get {
                return ResourceManager.GetString("Hint_AddADescriptionHere", resourceCulture);
            }
        }
        
        public static string Hint_AddNewHashTagsHere {
            get {
                return ResourceManager.GetString("Hint_AddNewHashTagsHere", resourceCulture);
            }
        }
        
        public static string Hint_AddPOIs {
            get {
                return ResourceManager.GetString("Hint_AddPOIs", resourceCulture);
            }
        }
        
        public static string Hint_AiRouteDescriptions {
            get {
                return ResourceManager.GetString("Hint_AiRouteDescriptions", resourceCulture);
            }
        }
        
        public static string Hint_AiRouting {
            get {
                return ResourceManager.GetString("Hint_AiRouting", resourceCulture);
            }
        }
        
        public static string Hint_AISearchAssistant {
            get {
                return ResourceManager.GetString("Hint_AISearchAssistant", resourceCulture);
            }
        }
        
        public static string Hint_AllExportOptionsAvailable {
            get {
                return ResourceManager.GetString("Hint_AllExportOptionsAvailable", resourceCulture);
            }
        }
        
        public static string Hint_AnObjectWithASimilarNameAlreadyExistsInTheDatabase {
            get {
                return ResourceManager.GetString("Hint_AnObjectWithASimilarNameAlreadyExistsInTheDatabase", resourceCulture);
            }
        }
        
        public static string Hint_ApiKeys {
            get {
                return ResourceManager.GetString("Hint_ApiKeys", resourceCulture);
            }
        }
        
        public static string Hint_BingMapsApiKey {
            get {
                return ResourceManager.GetString("Hint_BingMapsApiKey", resourceCulture);
            }
        }
        
        public static string Hint_BoschFlowApp {
            get {
                return ResourceManager.GetString("Hint_BoschFlowApp", resourceCulture);
            }
        }
        
        public static string Hint_CacheCleanup {
            get {
                return ResourceManager.GetString("Hint_CacheCleanup", resourceCulture);
            }
        }
        
        public static string Hint_CesiumAccessToken {
            get {
                return ResourceManager.GetString("Hint_CesiumAccessToken", resourceCulture);
            }
        }
        
        public static string Hint_CheckExportSettings {
            get {
                return ResourceManager.GetString("Hint_CheckExportSettings", resourceCulture);
            }
        }
        
        public static string Hint_CheckPushpinsSettings {
            get {
                return ResourceManager.GetString("Hint_CheckPushpinsSettings", resourceCulture);
            }
        }
        
        public static string Hint_CheckRoutingProfile {
            get {
                return ResourceManager.GetString("Hint_CheckRoutingProfile", resourceCulture);
            }
        }
        
        public static string Hint_ComponentsNotFound {
            get {
                return ResourceManager.GetString("Hint_ComponentsNotFound", resourceCulture);
            }
        }
        
        public static string Hint_CopyToClipboardSuccess {
            get {
                return ResourceManager.GetString("Hint_CopyToClipboardSuccess", resourceCulture);
            }
        }
        
        public static string Hint_CreateCredentialsBackup {
            get {
                return ResourceManager.GetString("Hint_CreateCredentialsBackup", resourceCulture);
            }
        }
        
        public static string Hint_CreateDirectory {
            get {
                return ResourceManager.GetString("Hint_CreateDirectory", resourceCulture);
            }
        }
        
        public static string Hint_CreateExportSettings {
            get {
                return ResourceManager.GetString("Hint_CreateExportSettings", resourceCulture);
            }
        }
        
        public static string Hint_DeleteAllUnusedPOITypes {
            get {
                return ResourceManager.GetString("Hint_DeleteAllUnusedPOITypes", resourceCulture);
            }
        }
        
        public static string Hint_DeleteDatabaseFailed {
            get {
                return ResourceManager.GetString("Hint_DeleteDatabaseFailed", resourceCulture);
            }
        }
        
        public static string Hint_DeleteUnusedPOICatgories {
            get {
                return ResourceManager.GetString("Hint_DeleteUnusedPOICatgories", resourceCulture);
            }
        }
        
        public static string Hint_DeletingAllRoutesCannotBeUndone {
            get {
                return ResourceManager.GetString("Hint_DeletingAllRoutesCannotBeUndone", resourceCulture);
            }
        }
        
        public static string Hint_DeletingAllTracksCannotBeUndone {
            get {
                return ResourceManager.GetString("Hint_DeletingAllTracksCannotBeUndone", resourceCulture);
            }
        }
        
        public static string Hint_DeviceSelectionView {
            get {
                return ResourceManager.GetString("Hint_DeviceSelectionView", resourceCulture);
            }
        }
        
        public static string Hint_DMDHub {
            get {
                return ResourceManager.GetString("Hint_DMDHub", resourceCulture);
            }
        }
        
        public static string Hint_EditExportSettings {
            get {
                return ResourceManager.GetString("Hint_EditExportSettings", resourceCulture);
            }
        }
        
        public static string Hint_EditOnlineRoute {
            get {
                return ResourceManager.GetString("Hint_EditOnlineRoute", resourceCulture);
            }
        }
        
        public static string Hint_EditOnlineTrack {
            get {
                return ResourceManager.GetString("Hint_EditOnlineTrack", resourceCulture);
            }
        }
        
        public static string Hint_EditSmartFolderItem {
            get {
                return ResourceManager.GetString("Hint_EditSmartFolderItem", resourceCulture);
            }
        }
        
        public static string Hint_EditTheAvailablilityAndTheLookOfTheCurrentMap {
            get {
                return ResourceManager.GetString("Hint_EditTheAvailablilityAndTheLookOfTheCurrentMap", resourceCulture);
            }
        }
        
        public static string Hint_EnterLicense {
            get {
                return ResourceManager.GetString("Hint_EnterLicense", resourceCulture);
            }
        }
        
        public static string Hint_Eula {
            get {
                return ResourceManager.GetString("Hint_Eula", resourceCulture);
            }
        }
        
        public static string Hint_ExecuteImportDirectoryEmpty {
            get {
                return ResourceManager.GetString("Hint_ExecuteImportDirectoryEmpty", resourceCulture);
            }
        }
        
        public static string Hint_ExportApplication {
            get {
                return ResourceManager.GetString("Hint_ExportApplication", resourceCulture);
            }
        }
        
        public static string Hint_ExportBMWApp {
            get {
                return ResourceManager.GetString("Hint_ExportBMWApp", resourceCulture);
            }
        }
        
        public static string Hint_ExportBMWBimmer {
            get {
                return ResourceManager.GetString("Hint_ExportBMWBimmer", resourceCulture);
            }
        }
        
        public static string Hint_ExportBMWNavigator {
            get {
                return ResourceManager.GetString("Hint_ExportBMWNavigator", resourceCulture);
            }
        }
        
        public static string Hint_ExportBoschFlowApp {
            get {
                return ResourceManager.GetString("Hint_ExportBoschFlowApp", resourceCulture);
            }
        }
        
        public static string Hint_ExportGarminBaeCamp {
            get {
                return ResourceManager.GetString("Hint_ExportGarminBaeCamp", resourceCulture);
            }
        }
        
        public static string Hint_ExportGarminNavigator {
            get {
                return ResourceManager.GetString("Hint_ExportGarminNavigator", resourceCulture);
            }
        }
        
        public static string Hint_ExportGarminOther {
            get {
                return ResourceManager.GetString("Hint_ExportGarminOther", resourceCulture);
            }
        }
        
        public static string Hint_ExportGarminXT {
            get {
                return ResourceManager.GetString("Hint_ExportGarminXT", resourceCulture);
            }
        }
        
        public static string Hint_ExportGarminXT2 {
            get {
                return ResourceManager.GetString("Hint_ExportGarminXT2", resourceCulture);
            }
        }
        
        public static string Hint_ExportGenericGPX {
            get {
                return ResourceManager.GetString("Hint_ExportGenericGPX", resourceCulture);
            }
        }
        
        public static string Hint_ExportGoogleMaps {
            get {
                return ResourceManager.GetString("Hint_ExportGoogleMaps", resourceCulture);
            }
        }
        
        public static string Hint_ExportJSON {
            get {
                return ResourceManager.GetString("Hint_ExportJSON", resourceCulture);
            }
        }
        
        public static string Hint_ExportRoute {
            get {
                return ResourceManager.GetString("Hint_ExportRoute", resourceCulture);
            }
        }
        
        public static string Hint_ExportRouteFreeEdition {
            get {
                return ResourceManager.GetString("Hint_ExportRouteFreeEdition", resourceCulture);
            }
        }
        
        public static string Hint_ExportRouteNotAvailableInFreeEdition {
            get {
                return ResourceManager.GetString("Hint_ExportRouteNotAvailableInFreeEdition", resourceCulture);
            }
        }
        
        public static string Hint_ExportScenic {
            get {
                return ResourceManager.GetString("Hint_ExportScenic", resourceCulture);
            }
        }
        
        public static string Hint_ExportTDNative {
            get {
                return ResourceManager.GetString("Hint_ExportTDNative", resourceCulture);
            }
        }
        
        public static string Hint_ExportTomTomGPX {
            get {
                return ResourceManager.GetString("Hint_ExportTomTomGPX", resourceCulture);
            }
        }
        
        public static string Hint_ExportTomTomITN {
            get {
                return ResourceManager.GetString("Hint_ExportTomTomITN", resourceCulture);
            }
        }
        
        public static string Hint_FilterAvailableHashtags {
            get {
                return ResourceManager.GetString("Hint_FilterAvailableHashtags", resourceCulture);
            }
        }
        
        public static string Hint_FindPOIsAlongTheCurrentRoute {
            get {
                return ResourceManager.GetString("Hint_FindPOIsAlongTheCurrentRoute", resourceCulture);
            }
        }
        
        public static string Hint_ForgotEmailLinkedToLicense {
            get {
                return ResourceManager.GetString("Hint_ForgotEmailLinkedToLicense", resourceCulture);
            }
        }
        
        public static string Hint_Garage {
            get {
                return ResourceManager.GetString("Hint_Garage", resourceCulture);
            }
        }
        
        public static string Hint_GarageEmpty {
            get {
                return ResourceManager.GetString("Hint_GarageEmpty", resourceCulture);
            }
        }
        
        public static string Hint_GetMoreJumpstartVideos {
            get {
                return ResourceManager.GetString("Hint_GetMoreJumpstartVideos", resourceCulture);
            }
        }
        
        public static string Hint_GoogleLogin {
            get {
                return ResourceManager.GetString("Hint_GoogleLogin", resourceCulture);
            }
        }
        
        public static string Hint_GoogleMapsNoRouteFound {
            get {
                return ResourceManager.GetString("Hint_GoogleMapsNoRouteFound", resourceCulture);
            }
        }
        
        public static string Hint_GoogleMapsNotAvailable {
            get {
                return ResourceManager.GetString("Hint_GoogleMapsNotAvailable", resourceCulture);
            }
        }
        
        public static string Hint_GpxCleanup {
            get {
                return ResourceManager.GetString("Hint_GpxCleanup", resourceCulture);
            }
        }
        
        public static string Hint_ImportFromUSBDevice {
            get {
                return ResourceManager.GetString("Hint_ImportFromUSBDevice", resourceCulture);
            }
        }
        
        public static string Hint_InstantSharingNotEnabled {
            get {
                return ResourceManager.GetString("Hint_InstantSharingNotEnabled", resourceCulture);
            }
        }
        
        public static string Hint_JumpStartVideoDownloader {
            get {
                return ResourceManager.GetString("Hint_JumpStartVideoDownloader", resourceCulture);
            }
        }
        
        public static string Hint_AllanexRouteUnderMinDistance {
            get {
                return ResourceManager.GetString("Hint_AllanexRouteUnderMinDistance", resourceCulture);
            }
        }
        
        public static string Hint_LocationServicesDisabled {
            get {
                return ResourceManager.GetString("Hint_LocationServicesDisabled", resourceCulture);
            }
        }
        
        public static string Hint_LocationServicesNotEnabled {
            get {
                return ResourceManager.GetString("Hint_LocationServicesNotEnabled", resourceCulture);
            }
        }
        
        public static string Hint_ManageTheVisibilityAndTheLookOfTheAvialableMaps {
            get {
                return ResourceManager.GetString("Hint_ManageTheVisibilityAndTheLookOfTheAvialableMaps", resourceCulture);
            }
        }
        
        public static string Hint_MicrosoftSecurityCenter {
            get {
                return ResourceManager.GetString("Hint_MicrosoftSecurityCenter", resourceCulture);
            }
        }
        
        public static string Hint_MoreThan10RoutesFound {
            get {
                return ResourceManager.GetString("Hint_MoreThan10RoutesFound", resourceCulture);
            }
        }
        
        public static string Hint_MoreThan10TracksFound {
            get {
                return ResourceManager.GetString("Hint_MoreThan10TracksFound", resourceCulture);
            }
        }
        
        public static string Hint_MRA {
            get {
                return ResourceManager.GetString("Hint_MRA", resourceCulture);
            }
        }
        
        public static string Hint_NoHashTagSelected {
            get {
                return ResourceManager.GetString("Hint_NoHashTagSelected", resourceCulture);
            }
        }
        
        public static string Hint_NoInternetConnection {
            get {
                return ResourceManager.GetString("Hint_NoInternetConnection", resourceCulture);
            }
        }
        
        public static string Hint_NoPOIsInMapSection {
            get {
                return ResourceManager.GetString("Hint_NoPOIsInMapSection", resourceCulture);
            }
        }
        
        public static string Hint_NoRouteExportConfigurationsAvailable {
            get {
                return ResourceManager.GetString("Hint_NoRouteExportConfigurationsAvailable", resourceCulture);
            }
        }
        
        public static string Hint_NoRoutingOverlays {
            get {
                return ResourceManager.GetString("Hint_NoRoutingOverlays", resourceCulture);
            }
        }
        
        public static string Hint_NoSmartFolderSelected {
            get {
                return ResourceManager.GetString("Hint_NoSmartFolderSelected", resourceCulture);
            }
        }
        
        public static string Hint_NoSolution {
            get {
                return ResourceManager.GetString("Hint_NoSolution", resourceCulture);
            }
        }
        
        public static string Hint_NotAllExportOptionsAvailable {
            get {
                return ResourceManager.GetString("Hint_NotAllExportOptionsAvailable", resourceCulture);
            }
        }
        
        public static string Hint_NotAllRouteExportOptionsAvailable {
            get {
                return ResourceManager.GetString("Hint_NotAllRouteExportOptionsAvailable", resourceCulture);
            }
        }
        
        public static string Hint_NoTutorialsAvailable {
            get {
                return ResourceManager.GetString("Hint_NoTutorialsAvailable", resourceCulture);
            }
        }
        
        public static string Hint_OfflineMap {
            get {
                return ResourceManager.GetString("Hint_OfflineMap", resourceCulture);
            }
        }
        
        public static string Hint_OneOrMoreObjectsWithASimilarNameAlreadyExistInTheDatabase {
            get {
                return ResourceManager.GetString("Hint_OneOrMoreObjectsWithASimilarNameAlreadyExistInTheDatabase", resourceCulture);
            }
        }
        
        public static string Hint_OnlineManagement {
            get {
                return ResourceManager.GetString("Hint_OnlineManagement", resourceCulture);
            }
        }
        
        public static string Hint_OnlineSearch {
            get {
                return ResourceManager.GetString("Hint_OnlineSearch", resourceCulture);
            }
        }
        
        public static string Hint_PleaseBuyAProLicense {
            get {
                return ResourceManager.GetString("Hint_PleaseBuyAProLicense", resourceCulture);
            }
        }
        
        public static string Hint_PleaseCalculateThisRoute {
            get {
                return ResourceManager.GetString("Hint_PleaseCalculateThisRoute", resourceCulture);
            }
        }
        
        public static string Hint_POIImportCustomHashtags {
            get {
                return ResourceManager.GetString("Hint_POIImportCustomHashtags", resourceCulture);
            }
        }
        
        public static string Hint_ProEdition {
            get {
                return ResourceManager.GetString("Hint_ProEdition", resourceCulture);
            }
        }
        
        public static string Hint_ProLicensRequired {
            get {
                return ResourceManager.GetString("Hint_ProLicensRequired", resourceCulture);
            }
        }
        
        public static string Hint_QuickRouting {
            get {
                return ResourceManager.GetString("Hint_QuickRouting", resourceCulture);
            }
        }
        
        public static string Hint_ReCreateDatabaseSuccess {
            get {
                return ResourceManager.GetString("Hint_ReCreateDatabaseSuccess", resourceCulture);
            }
        }
        
        public static string Hint_ReduceNumberOfWaypoints {
            get {
                return ResourceManager.GetString("Hint_ReduceNumberOfWaypoints", resourceCulture);
            }
        }
        
        public static string Hint_RefreshMapData {
            get {
                return ResourceManager.GetString("Hint_RefreshMapData", resourceCulture);
            }
        }
        
        public static string Hint_ReInstallSqlServer {
            get {
                return ResourceManager.GetString("Hint_ReInstallSqlServer", resourceCulture);
            }
        }
        
        public static string Hint_RenameSmartFolder {
            get {
                return ResourceManager.GetString("Hint_RenameSmartFolder", resourceCulture);
            }
        }
        
        public static string Hint_RestoreLicenseFailed {
            get {
                return ResourceManager.GetString("Hint_RestoreLicenseFailed", resourceCulture);
            }
        }
        
        public static string Hint_RoundTrip {
            get {
                return ResourceManager.GetString("Hint_RoundTrip", resourceCulture);
            }
        }
        
        public static string Hint_RouteExportOptions {
            get {
                return ResourceManager.GetString("Hint_RouteExportOptions", resourceCulture);
            }
        }
        
        public static string Hint_RouteNotValid {
            get {
                return ResourceManager.GetString("Hint_RouteNotValid", resourceCulture);
            }
        }
        
        public static string Hint_RouteSharingLinkCopiedToClipboard {
            get {
                return ResourceManager.GetString("Hint_RouteSharingLinkCopiedToClipboard", resourceCulture);
            }
        }
        
        public static string Hint_RoutesToExport {
            get {
                return ResourceManager.GetString("Hint_RoutesToExport", resourceCulture);
            }
        }
        
        public static string Hint_RouteTooShort {
            get {
                return ResourceManager.GetString("Hint_RouteTooShort", resourceCulture);
            }
        }
        
        public static string Hint_RoutingOverlays {
            get {
                return ResourceManager.GetString("Hint_RoutingOverlays", resourceCulture);
            }
        }
        
        public static string Hint_RoutingProfiles {
            get {
                return ResourceManager.GetString("Hint_RoutingProfiles", resourceCulture);
            }
        }
        
        public static string Hint_RoutingProfilesEmpty {
            get {
                return ResourceManager.GetString("Hint_RoutingProfilesEmpty", resourceCulture);
            }
        }
        
        public static string Hint_SaveCredentials {
            get {
                return ResourceManager.GetString("Hint_SaveCredentials", resourceCulture);
            }
        }
        
        public static string Hint_SeeAlso {
            get {
                return ResourceManager.GetString("Hint_SeeAlso", resourceCulture);
            }
        }
        
        public static string Hint_SelectARoutingProfile {
            get {
                return ResourceManager.GetString("Hint_SelectARoutingProfile", resourceCulture);
            }
        }
        
        public static string Hint_SelectAVehicleFromYourGarage {
            get {
                return ResourceManager.GetString("Hint_SelectAVehicleFromYourGarage", resourceCulture);
            }
        }
        
        public static string Hint_SelectAWarning {
            get {
                return ResourceManager.GetString("Hint_SelectAWarning", resourceCulture);
            }
        }
        
        public static string Hint_SelectNewCategoryAndClickUpdate {
            get {
                return ResourceManager.GetString("Hint_SelectNewCategoryAndClickUpdate", resourceCulture);
            }
        }
        
        public static string Hint_SelectNewTypeAndClickUpdate {
            get {
                return ResourceManager.GetString("Hint_SelectNewTypeAndClickUpdate", resourceCulture);
            }
        }
        
        public static string Hint_SelectTheGPXImportFolder {
            get {
                return ResourceManager.GetString("Hint_SelectTheGPXImportFolder", resourceCulture);
            }
        }
        
        public static string Hint_SetDestination {
            get {
                return ResourceManager.GetString("Hint_SetDestination", resourceCulture);
            }
        }
        
        public static string Hint_SmartFolderExists {
            get {
                return ResourceManager.GetString("Hint_SmartFolderExists", resourceCulture);
            }
        }
        
        public static string Hint_SmartFolderNameNotValid {
            get {
                return ResourceManager.GetString("Hint_SmartFolderNameNotValid", resourceCulture);
            }
        }
        
        public static string Hint_SmartFolders {
            get {
                return ResourceManager.GetString("Hint_SmartFolders", resourceCulture);
            }
        }
        
        public static string Hint_StandardRouteExport {
            get {
                return ResourceManager.GetString("Hint_StandardRouteExport", resourceCulture);
            }
        }
        
        public static string Hint_TrackRouteConversions {
            get {
                return ResourceManager.GetString("Hint_TrackRouteConversions", resourceCulture);
            }
        }
        
        public static string Hint_TrackSharingLinkCopiedToClipboard {
            get {
                return ResourceManager.GetString("Hint_TrackSharingLinkCopiedToClipboard", resourceCulture);
            }
        }
        
        public static string Hint_TrafficInformationWillBeDisplayedHere {
            get {
                return ResourceManager.GetString("Hint_TrafficInformationWillBeDisplayedHere", resourceCulture);
            }
        }
        
        public static string Hint_TravelDaySplitting {
            get {
                return ResourceManager.GetString("Hint_TravelDaySplitting", resourceCulture);
            }
        }
        
        public static string Hint_TryAgainWithDifferentRoutingOptions {
            get {
                return ResourceManager.GetString("Hint_TryAgainWithDifferentRoutingOptions", resourceCulture);
            }
        }
        
        public static string Hint_UseThisDialogToEditTheAvailablePOICategories {
            get {
                return ResourceManager.GetString("Hint_UseThisDialogToEditTheAvailablePOICategories", resourceCulture);
            }
        }
        
        public static string Hint_UseThisDialogToEditTheAvailablePOITypes {
            get {
                return ResourceManager.GetString("Hint_UseThisDialogToEditTheAvailablePOITypes", resourceCulture);
            }
        }
        
        public static string Hint_ValidatePOIs {
            get {
                return ResourceManager.GetString("Hint_ValidatePOIs", resourceCulture);
            }
        }
        
        public static string Hint_WaitingForDownload {
            get {
                return ResourceManager.GetString("Hint_WaitingForDownload", resourceCulture);
            }
        }
        
        public static string Hint_WeatherForecast {
            get {
                return ResourceManager.GetString("Hint_WeatherForecast", resourceCulture);
            }
        }
        
        public static string Hint_WindowsFirewall {
            get {
                return ResourceManager.GetString("Hint_WindowsFirewall", resourceCulture);
            }
        }
        
        public static string Hint_ZoomInForSpeedCameras {
            get {
                return ResourceManager.GetString("Hint_ZoomInForSpeedCameras", resourceCulture);
            }
        }
        
        public static string Hint_ZoomInStartSearchOperation {
            get {
                return ResourceManager.GetString("Hint_ZoomInStartSearchOperation", resourceCulture);
            }
        }
        
        public static string Info_Average {
            get {
                return ResourceManager.GetString("Info_Average", resourceCulture);
            }
        }
        
        public static string Info_Distance {
            get {
                return ResourceManager.GetString("Info_Distance", resourceCulture);
            }
        }
        
        public static string Info_Duration {
            get {
                return ResourceManager.GetString("Info_Duration", resourceCulture);
            }
        }
        
        public static string Info_DurationWithTraffic {
            get {
                return ResourceManager.GetString("Info_DurationWithTraffic", resourceCulture);
            }
        }
        
        public static string Info_End {
            get {
                return ResourceManager.GetString("Info_End", resourceCulture);
            }
        }
        
        public static string Info_Maximum {
            get {
                return ResourceManager.GetString("Info_Maximum", resourceCulture);
            }
        }
        
        public static string Info_Points {
            get {
                return ResourceManager.GetString("Info_Points", resourceCulture);
            }
        }
        
        public static string Info_Start {
            get {
                return ResourceManager.GetString("Info_Start", resourceCulture);
            }
        }
        
        public static string Info_Track {
            get {
                return ResourceManager.GetString("Info_Track", resourceCulture);
            }
        }
        
        public static string ALLANEX_POIsAndRoutingOverlays {
            get {
                return ResourceManager.GetString("ALLANEX_POIsAndRoutingOverlays", resourceCulture);
            }
        }
        
        public static string ALLANEX_POIsOnly {
            get {
                return ResourceManager.GetString("ALLANEX_POIsOnly", resourceCulture);
            }
        }
        
        public static string ALLANEX_RoutingOverlaysOnly {
            get {
                return ResourceManager.GetString("ALLANEX_RoutingOverlaysOnly", resourceCulture);
            }
        }
        
        public static string Allanex_Slogan {
            get {
                return ResourceManager.GetString("Allanex_Slogan", resourceCulture);
            }
        }
        
        public static string Allanex_WaypointType {
            get {
                return ResourceManager.GetString("Allanex_WaypointType", resourceCulture);
            }
        }
        
        public static string AllanexSubTitle_YourPersonalSuperCurveExpert {
            get {
                return ResourceManager.GetString("AllanexSubTitle_YourPersonalSuperCurveExpert", resourceCulture);
            }
        }
        
        public static string AllanexTitle_IamAllanex {
            get {
                return ResourceManager.GetString("AllanexTitle_IamAllanex", resourceCulture);
            }
        }
        
        public static string AllanexView_HelloIMAllanex {
            get {
                return ResourceManager.GetString("AllanexView_HelloIMAllanex", resourceCulture);
            }
        }
        
        public static string Label_Accuracy {
            get {
                return ResourceManager.GetString("Label_Accuracy", resourceCulture);
            }
        }
        
        public static string Label_Action {
            get {
                return ResourceManager.GetString("Label_Action", resourceCulture);
            }
        }
    }
}
