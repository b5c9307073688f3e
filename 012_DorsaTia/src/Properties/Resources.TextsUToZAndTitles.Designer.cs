namespace DorsaTia.Properties {
    public partial class Resources {

        public static string Text_UnknownDevice {
            get {
                return ResourceManager.GetString("Text_UnknownDevice", resourceCulture);
            }
        }
        
        public static string Text_UnsavedRoute {
            get {
                return ResourceManager.GetString("Text_UnsavedRoute", resourceCulture);
            }
        }

        public static string Text_UnsavedTrack {
            get {
                return ResourceManager.GetString("Text_UnsavedTrack", resourceCulture);
            }
        }

        public static string Text_UnsupportedCPUDetected {
            get {
                return ResourceManager.GetString("Text_UnsupportedCPUDetected", resourceCulture);
            }
        }

        public static string Text_UntaggedElements {
            get {
                return ResourceManager.GetString("Text_UntaggedElements", resourceCulture);
            }
        }

        public static string Text_UpdateAll {
            get {
                return ResourceManager.GetString("Text_UpdateAll", resourceCulture);
            }
        }
        
        public static string Text_UpdateAllCategories {
            get {
                return ResourceManager.GetString("Text_UpdateAllCategories", resourceCulture);
            }
        }

        public static string Text_UpdateAllTypes {
            get {
                return ResourceManager.GetString("Text_UpdateAllTypes", resourceCulture);
            }
        }

        public static string Text_UpdateSelected {
            get {
                return ResourceManager.GetString("Text_UpdateSelected", resourceCulture);
            }
        }

        public static string Text_UpdateSubsequentRoute {
            get {
                return ResourceManager.GetString("Text_UpdateSubsequentRoute", resourceCulture);
            }
        }

        public static string Text_UpdateThePrecedingRoute {
            get {
                return ResourceManager.GetString("Text_UpdateThePrecedingRoute", resourceCulture);
            }
        }

        public static string Text_UpdatingThePOICategoryFailed {
            get {
                return ResourceManager.GetString("Text_UpdatingThePOICategoryFailed", resourceCulture);
            }
        }

        public static string Text_UpdatingThePOITypeFailed {
            get {
                return ResourceManager.GetString("Text_UpdatingThePOITypeFailed", resourceCulture);
            }
        }

        public static string Text_UpgradeToProEdition {
            get {
                return ResourceManager.GetString("Text_UpgradeToProEdition", resourceCulture);
            }
        }

        public static string Text_UploadLimit {
            get {
                return ResourceManager.GetString("Text_UploadLimit", resourceCulture);
            }
        }

        public static string Text_UsageCount {
            get {
                return ResourceManager.GetString("Text_UsageCount", resourceCulture);
            }
        }

        public static string Text_USBDevice {
            get {
                return ResourceManager.GetString("Text_USBDevice", resourceCulture);
            }
        }

        public static string Text_USBImport {
            get {
                return ResourceManager.GetString("Text_USBImport", resourceCulture);
            }
        }

        public static string Text_UserCreatedAt {
            get {
                return ResourceManager.GetString("Text_UserCreatedAt", resourceCulture);
            }
        }

        public static string Text_UserRegistredInTheCloud {
            get {
                return ResourceManager.GetString("Text_UserRegistredInTheCloud", resourceCulture);
            }
        }

        public static string Text_ValidateAddress {
            get {
                return ResourceManager.GetString("Text_ValidateAddress", resourceCulture);
            }
        }

        public static string Text_ValidateElevation {
            get {
                return ResourceManager.GetString("Text_ValidateElevation", resourceCulture);
            }
        }

        public static string Text_ValidatingRoutePoints {
            get {
                return ResourceManager.GetString("Text_ValidatingRoutePoints", resourceCulture);
            }
        }

        public static string Text_ValidLicenseKey {
            get {
                return ResourceManager.GetString("Text_ValidLicenseKey", resourceCulture);
            }
        }

        public static string Text_ValidUser {
            get {
                return ResourceManager.GetString("Text_ValidUser", resourceCulture);
            }
        }

        public static string Text_Van {
            get {
                return ResourceManager.GetString("Text_Van", resourceCulture);
            }
        }
        
        public static string Text_Vehicle {
            get {
                return ResourceManager.GetString("Text_Vehicle", resourceCulture);
            }
        }

        public static string Text_Version {
            get {
                return ResourceManager.GetString("Text_Version", resourceCulture);
            }
        }

        public static string Text_VersionConflictDetected {
            get {
                return ResourceManager.GetString("Text_VersionConflictDetected", resourceCulture);
            }
        }

        public static string Text_Via {
            get {
                return ResourceManager.GetString("Text_Via", resourceCulture);
            }
        }

        public static string Text_ViaPoint {
            get {
                return ResourceManager.GetString("Text_ViaPoint", resourceCulture);
            }
        }

        public static string Text_ViaPoints {
            get {
                return ResourceManager.GetString("Text_ViaPoints", resourceCulture);
            }
        }

        public static string Text_ViaPointsOnly {
            get {
                return ResourceManager.GetString("Text_ViaPointsOnly", resourceCulture);
            }
        }

        public static string Text_VideoManager {
            get {
                return ResourceManager.GetString("Text_VideoManager", resourceCulture);
            }
        }

        public static string Text_VideoSettings {
            get {
                return ResourceManager.GetString("Text_VideoSettings", resourceCulture);
            }
        }

        public static string Text_WaitingForAiResults {
            get {
                return ResourceManager.GetString("Text_WaitingForAiResults", resourceCulture);
            }
        }

        public static string Text_WaitingForDownload {
            get {
                return ResourceManager.GetString("Text_WaitingForDownload", resourceCulture);
            }
        }

        public static string Text_WaitingForInstallation {
            get {
                return ResourceManager.GetString("Text_WaitingForInstallation", resourceCulture);
            }
        }

        public static string Text_Walking {
            get {
                return ResourceManager.GetString("Text_Walking", resourceCulture);
            }
        }

        public static string Text_Warning {
            get {
                return ResourceManager.GetString("Text_Warning", resourceCulture);
            }
        }

        public static string Text_Warnings {
            get {
                return ResourceManager.GetString("Text_Warnings", resourceCulture);
            }
        }

        public static string Text_WatchOnline {
            get {
                return ResourceManager.GetString("Text_WatchOnline", resourceCulture);
            }
        }

        public static string Text_WatchTutorials {
            get {
                return ResourceManager.GetString("Text_WatchTutorials", resourceCulture);
            }
        }

        public static string Text_Water {
            get {
                return ResourceManager.GetString("Text_Water", resourceCulture);
            }
        }

        public static string Text_WaterColorMap {
            get {
                return ResourceManager.GetString("Text_WaterColorMap", resourceCulture);
            }
        }

        public static string Text_WayPoint {
            get {
                return ResourceManager.GetString("Text_WayPoint", resourceCulture);
            }
        }

        public static string Text_WayPoints {
            get {
                return ResourceManager.GetString("Text_WayPoints", resourceCulture);
            }
        }

        public static string Text_WaypointsCanBeHandledAsTracksRoutesOrPOIs {
            get {
                return ResourceManager.GetString("Text_WaypointsCanBeHandledAsTracksRoutesOrPOIs", resourceCulture);
            }
        }

        public static string Text_WaypointsFound {
            get {
                return ResourceManager.GetString("Text_WaypointsFound", resourceCulture);
            }
        }

        public static string Text_WeatherMap {
            get {
                return ResourceManager.GetString("Text_WeatherMap", resourceCulture);
            }
        }

        public static string Text_Weight {
            get {
                return ResourceManager.GetString("Text_Weight", resourceCulture);
            }
        }
        
        public static string Text_WhatAreTiles {
            get {
                return ResourceManager.GetString("Text_WhatAreTiles", resourceCulture);
            }
        }

        public static string Text_Width {
            get {
                return ResourceManager.GetString("Text_Width", resourceCulture);
            }
        }

        public static string Text_Wind {
            get {
                return ResourceManager.GetString("Text_Wind", resourceCulture);
            }
        }

        public static string Text_WithErrors {
            get {
                return ResourceManager.GetString("Text_WithErrors", resourceCulture);
            }
        }

        public static string Text_WordDocument {
            get {
                return ResourceManager.GetString("Text_WordDocument", resourceCulture);
            }
        }

        public static string Text_WorldMap {
            get {
                return ResourceManager.GetString("Text_WorldMap", resourceCulture);
            }
        }

        public static string Text_WorldTopo {
            get {
                return ResourceManager.GetString("Text_WorldTopo", resourceCulture);
            }
        }

        public static string Text_XLSXDocument {
            get {
                return ResourceManager.GetString("Text_XLSXDocument", resourceCulture);
            }
        }

        public static string Text_Yes {
            get {
                return ResourceManager.GetString("Text_Yes", resourceCulture);
            }
        }

        public static string Text_YesTrackAutoColoring {
            get {
                return ResourceManager.GetString("Text_YesTrackAutoColoring", resourceCulture);
            }
        }

        public static string Textd_RemoveUnselectedPOIs {
            get {
                return ResourceManager.GetString("Textd_RemoveUnselectedPOIs", resourceCulture);
            }
        }

        public static string TextUserProfile_BEGINNER {
            get {
                return ResourceManager.GetString("TextUserProfile_BEGINNER", resourceCulture);
            }
        }
        
        public static string TextUserProfiles_ADVANCED {
            get {
                return ResourceManager.GetString("TextUserProfiles_ADVANCED", resourceCulture);
            }
        }

        public static string TextUserProfiles_EXPERT {
            get {
                return ResourceManager.GetString("TextUserProfiles_EXPERT", resourceCulture);
            }
        }

        public static string TextUserProfiles_SWITCH {
            get {
                return ResourceManager.GetString("TextUserProfiles_SWITCH", resourceCulture);
            }
        }

        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string Title_3DTerrainViewer {
            get {
                return ResourceManager.GetString("Title_3DTerrainViewer", resourceCulture);
            }
        }

        public static string Title_AddIcon {
            get {
                return ResourceManager.GetString("Title_AddIcon", resourceCulture);
            }
        }

        public static string Title_AddImageToPOI {
            get {
                return ResourceManager.GetString("Title_AddImageToPOI", resourceCulture);
            }
        }

        public static string Title_AddRoutesToDatabase {
            get {
                return ResourceManager.GetString("Title_AddRoutesToDatabase", resourceCulture);
            }
        }
        
        public static string Title_AddRouteToDatabase {
            get {
                return ResourceManager.GetString("Title_AddRouteToDatabase", resourceCulture);
            }
        }
        
        public static string Title_AiRoutingAssistant {
            get {
                return ResourceManager.GetString("Title_AiRoutingAssistant", resourceCulture);
            }
        }

        public static string Title_AISearchAssistant {
            get {
                return ResourceManager.GetString("Title_AISearchAssistant", resourceCulture);
            }
        }
        
        public static string Title_BMWBimmerRouteExport {
            get {
                return ResourceManager.GetString("Title_BMWBimmerRouteExport", resourceCulture);
            }
        }
        
        public static string Title_ChangePOICategory {
            get {
                return ResourceManager.GetString("Title_ChangePOICategory", resourceCulture);
            }
        }

        public static string Title_ChangePOIType {
            get {
                return ResourceManager.GetString("Title_ChangePOIType", resourceCulture);
            }
        }

        public static string Title_CloudServices {
            get {
                return ResourceManager.GetString("Title_CloudServices", resourceCulture);
            }
        }

        public static string Title_ColorEditor {
            get {
                return ResourceManager.GetString("Title_ColorEditor", resourceCulture);
            }
        }

        public static string Title_ColorPalette {
            get {
                return ResourceManager.GetString("Title_ColorPalette", resourceCulture);
            }
        }

        public static string Title_CreateDirectory {
            get {
                return ResourceManager.GetString("Title_CreateDirectory", resourceCulture);
            }
        }

        public static string Title_CreateExportSettings {
            get {
                return ResourceManager.GetString("Title_CreateExportSettings", resourceCulture);
            }
        }

        public static string Title_CreateFavorite {
            get {
                return ResourceManager.GetString("Title_CreateFavorite", resourceCulture);
            }
        }

        public static string Title_CreateNewRoute {
            get {
                return ResourceManager.GetString("Title_CreateNewRoute", resourceCulture);
            }
        }
        
        public static string Title_DatabaseView {
            get {
                return ResourceManager.GetString("Title_DatabaseView", resourceCulture);
            }
        }
        
        public static string Title_Delete {
            get {
                return ResourceManager.GetString("Title_Delete", resourceCulture);
            }
        }
        
        public static string Title_DeviceView {
            get {
                return ResourceManager.GetString("Title_DeviceView", resourceCulture);
            }
        }
                
        public static string Title_EditColor {
            get {
                return ResourceManager.GetString("Title_EditColor", resourceCulture);
            }
        }

        public static string Title_EditColorPalette {
            get {
                return ResourceManager.GetString("Title_EditColorPalette", resourceCulture);
            }
        }

        public static string Title_EditExportSettings {
            get {
                return ResourceManager.GetString("Title_EditExportSettings", resourceCulture);
            }
        }

        public static string Title_EditPOI {
            get {
                return ResourceManager.GetString("Title_EditPOI", resourceCulture);
            }
        }

        public static string Title_EditPOITypes {
            get {
                return ResourceManager.GetString("Title_EditPOITypes", resourceCulture);
            }
        }

        public static string Title_EditRegion {
            get {
                return ResourceManager.GetString("Title_EditRegion", resourceCulture);
            }
        }

        public static string Title_EditRoute {
            get {
                return ResourceManager.GetString("Title_EditRoute", resourceCulture);
            }
        }

        public static string Title_EditSmartFolderElement {
            get {
                return ResourceManager.GetString("Title_EditSmartFolderElement", resourceCulture);
            }
        }

        public static string Title_EditTrack {
            get {
                return ResourceManager.GetString("Title_EditTrack", resourceCulture);
            }
        }

        public static string Title_EmailAddress {
            get {
                return ResourceManager.GetString("Title_EmailAddress", resourceCulture);
            }
        }
        
        public static string Title_ExportLicenseData {
            get {
                return ResourceManager.GetString("Title_ExportLicenseData", resourceCulture);
            }
        }

        public static string Title_ExportPOIs {
            get {
                return ResourceManager.GetString("Title_ExportPOIs", resourceCulture);
            }
        }

        public static string Title_ExportRoute {
            get {
                return ResourceManager.GetString("Title_ExportRoute", resourceCulture);
            }
        }

        public static string Title_ExportRouteInJSONFormat {
            get {
                return ResourceManager.GetString("Title_ExportRouteInJSONFormat", resourceCulture);
            }
        }

        public static string Title_ExportRoutePreview {
            get {
                return ResourceManager.GetString("Title_ExportRoutePreview", resourceCulture);
            }
        }

        public static string Title_ExportRouteToItnFile {
            get {
                return ResourceManager.GetString("Title_ExportRouteToItnFile", resourceCulture);
            }
        }

        public static string Title_ExportRoutingOverlay {
            get {
                return ResourceManager.GetString("Title_ExportRoutingOverlay", resourceCulture);
            }
        }

        public static string Title_ExportToScenicApp {
            get {
                return ResourceManager.GetString("Title_ExportToScenicApp", resourceCulture);
            }
        }

        public static string Title_Garage {
            get {
                return ResourceManager.GetString("Title_Garage", resourceCulture);
            }
        }

        public static string Title_GasStationFinder {
            get {
                return ResourceManager.GetString("Title_GasStationFinder", resourceCulture);
            }
        }

        public static string Title_ImportContacts {
            get {
                return ResourceManager.GetString("Title_ImportContacts", resourceCulture);
            }
        }

        public static string Title_ImportFromUSBDevice {
            get {
                return ResourceManager.GetString("Title_ImportFromUSBDevice", resourceCulture);
            }
        }

        public static string Title_ImportOptions {
            get {
                return ResourceManager.GetString("Title_ImportOptions", resourceCulture);
            }
        }

        public static string Title_ImportPictureAsPOI {
            get {
                return ResourceManager.GetString("Title_ImportPictureAsPOI", resourceCulture);
            }
        }

        public static string Title_ImportPOIs {
            get {
                return ResourceManager.GetString("Title_ImportPOIs", resourceCulture);
            }
        }

        public static string Title_ImportSettings {
            get {
                return ResourceManager.GetString("Title_ImportSettings", resourceCulture);
            }
        }

        public static string Title_ItineraryItems {
            get {
                return ResourceManager.GetString("Title_ItineraryItems", resourceCulture);
            }
        }

        public static string Title_ALLANEXOptions {
            get {
                return ResourceManager.GetString("Title_ALLANEXOptions", resourceCulture);
            }
        }

        public static string Title_AllanexsBrain {
            get {
                return ResourceManager.GetString("Title_AllanexsBrain", resourceCulture);
            }
        }

        public static string Title_ALLANEXSuperPOIImport {
            get {
                return ResourceManager.GetString("Title_ALLANEXSuperPOIImport", resourceCulture);
            }
        }
        
        public static string Title_LicenseUtility {
            get {
                return ResourceManager.GetString("Title_LicenseUtility", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityActivate {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityActivate", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityActivateHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityActivateHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityCheck {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityCheck", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityCheckHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityCheckHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityCredentials {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityCredentials", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityCredentialsHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityCredentialsHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityEmail {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityEmail", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityEmailHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityEmailHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityPassword {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityPassword", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityPasswordHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityPasswordHint", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityRegister {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityRegister", resourceCulture);
            }
        }

        public static string Title_LicenseUtilityRegisterHint {
            get {
                return ResourceManager.GetString("Title_LicenseUtilityRegisterHint", resourceCulture);
            }
        }
        
        public static string Title_ManageFiles {
            get {
                return ResourceManager.GetString("Title_ManageFiles", resourceCulture);
            }
        }

        public static string Title_ManageMaps {
            get {
                return ResourceManager.GetString("Title_ManageMaps", resourceCulture);
            }
        }

        public static string Title_ManageRegions {
            get {
                return ResourceManager.GetString("Title_ManageRegions", resourceCulture);
            }
        }

        public static string Title_MapSettings {
            get {
                return ResourceManager.GetString("Title_MapSettings", resourceCulture);
            }
        }

        public static string Title_MeasureDistances {
            get {
                return ResourceManager.GetString("Title_MeasureDistances", resourceCulture);
            }
        }

        public static string Title_MergeRoutes {
            get {
                return ResourceManager.GetString("Title_MergeRoutes", resourceCulture);
            }
        }

        public static string Title_Modify {
            get {
                return ResourceManager.GetString("Title_Modify", resourceCulture);
            }
        }

        public static string Title_OpenGpxDatabase {
            get {
                return ResourceManager.GetString("Title_OpenGpxDatabase", resourceCulture);
            }
        }

        public static string Title_OpenALLANEXPOIsInKAKFormat {
            get {
                return ResourceManager.GetString("Title_OpenALLANEXPOIsInKAKFormat", resourceCulture);
            }
        }

        public static string Title_PleaseLeaveAReview {
            get {
                return ResourceManager.GetString("Title_PleaseLeaveAReview", resourceCulture);
            }
        }

        public static string Title_POICategories {
            get {
                return ResourceManager.GetString("Title_POICategories", resourceCulture);
            }
        }

        public static string Title_POIFinder {
            get {
                return ResourceManager.GetString("Title_POIFinder", resourceCulture);
            }
        }

        public static string Title_POIIconEditor {
            get {
                return ResourceManager.GetString("Title_POIIconEditor", resourceCulture);
            }
        }

        public static string Title_POIIcons {
            get {
                return ResourceManager.GetString("Title_POIIcons", resourceCulture);
            }
        }

        public static string Title_POIImport {
            get {
                return ResourceManager.GetString("Title_POIImport", resourceCulture);
            }
        }

        public static string Title_POILiveView {
            get {
                return ResourceManager.GetString("Title_POILiveView", resourceCulture);
            }
        }

        public static string Title_POIPowerSearch {
            get {
                return ResourceManager.GetString("Title_POIPowerSearch", resourceCulture);
            }
        }

        public static string Title_POIs {
            get {
                return ResourceManager.GetString("Title_POIs", resourceCulture);
            }
        }

        public static string Title_POISearch {
            get {
                return ResourceManager.GetString("Title_POISearch", resourceCulture);
            }
        }

        public static string Title_Preview {
            get {
                return ResourceManager.GetString("Title_Preview", resourceCulture);
            }
        }

        public static string Title_ProEdition {
            get {
                return ResourceManager.GetString("Title_ProEdition", resourceCulture);
            }
        }

        public static string Title_Progress {
            get {
                return ResourceManager.GetString("Title_Progress", resourceCulture);
            }
        }

        public static string Title_QuickRoutingInfos {
            get {
                return ResourceManager.GetString("Title_QuickRoutingInfos", resourceCulture);
            }
        }

        public static string Title_Rename {
            get {
                return ResourceManager.GetString("Title_Rename", resourceCulture);
            }
        }

        public static string Title_RenamePOI {
            get {
                return ResourceManager.GetString("Title_RenamePOI", resourceCulture);
            }
        }

        public static string Title_RenameRoute {
            get {
                return ResourceManager.GetString("Title_RenameRoute", resourceCulture);
            }
        }

        public static string Title_RenameSmartFolder {
            get {
                return ResourceManager.GetString("Title_RenameSmartFolder", resourceCulture);
            }
        }

        public static string Title_RenameTrack {
            get {
                return ResourceManager.GetString("Title_RenameTrack", resourceCulture);
            }
        }

        public static string Title_ReplaceItems {
            get {
                return ResourceManager.GetString("Title_ReplaceItems", resourceCulture);
            }
        }

        public static string Title_RoundtripParameters {
            get {
                return ResourceManager.GetString("Title_RoundtripParameters", resourceCulture);
            }
        }

        public static string Title_RouteExport {
            get {
                return ResourceManager.GetString("Title_RouteExport", resourceCulture);
            }
        }

        public static string Title_RouteVersions {
            get {
                return ResourceManager.GetString("Title_RouteVersions", resourceCulture);
            }
        }

        public static string Title_RoutingError {
            get {
                return ResourceManager.GetString("Title_RoutingError", resourceCulture);
            }
        }

        public static string Title_RoutingOptions {
            get {
                return ResourceManager.GetString("Title_RoutingOptions", resourceCulture);
            }
        }

        public static string Title_RoutingProfile {
            get {
                return ResourceManager.GetString("Title_RoutingProfile", resourceCulture);
            }
        }

        public static string Title_RoutingResults {
            get {
                return ResourceManager.GetString("Title_RoutingResults", resourceCulture);
            }
        }

        public static string Title_SaveDiagram {
            get {
                return ResourceManager.GetString("Title_SaveDiagram", resourceCulture);
            }
        }

        public static string Title_SavePicture {
            get {
                return ResourceManager.GetString("Title_SavePicture", resourceCulture);
            }
        }

        public static string Title_SaveRoadbook {
            get {
                return ResourceManager.GetString("Title_SaveRoadbook", resourceCulture);
            }
        }

        public static string Title_SaveToFile {
            get {
                return ResourceManager.GetString("Title_SaveToFile", resourceCulture);
            }
        }

        public static string Title_SearchResult {
            get {
                return ResourceManager.GetString("Title_SearchResult", resourceCulture);
            }
        }

        public static string Title_SelectALicenseFile {
            get {
                return ResourceManager.GetString("Title_SelectALicenseFile", resourceCulture);
            }
        }

        public static string Title_SelectCategoryIcon {
            get {
                return ResourceManager.GetString("Title_SelectCategoryIcon", resourceCulture);
            }
        }

        public static string Title_SelectExportDirectory {
            get {
                return ResourceManager.GetString("Title_SelectExportDirectory", resourceCulture);
            }
        }

        public static string Title_SelectIcon {
            get {
                return ResourceManager.GetString("Title_SelectIcon", resourceCulture);
            }
        }

        public static string Title_SelectOneDriveDirectory {
            get {
                return ResourceManager.GetString("Title_SelectOneDriveDirectory", resourceCulture);
            }
        }

        public static string Title_SelectPOISnapshot {
            get {
                return ResourceManager.GetString("Title_SelectPOISnapshot", resourceCulture);
            }
        }

        public static string Title_SelectPOIsToImport {
            get {
                return ResourceManager.GetString("Title_SelectPOIsToImport", resourceCulture);
            }
        }

        public static string Title_SelectPOIsToImportGeoJSON {
            get {
                return ResourceManager.GetString("Title_SelectPOIsToImportGeoJSON", resourceCulture);
            }
        }

        public static string Title_SelectRoutesToImport {
            get {
                return ResourceManager.GetString("Title_SelectRoutesToImport", resourceCulture);
            }
        }

        public static string Title_SelectRoutingProfiles {
            get {
                return ResourceManager.GetString("Title_SelectRoutingProfiles", resourceCulture);
            }
        }

        public static string Title_SelectTheExportDirectory {
            get {
                return ResourceManager.GetString("Title_SelectTheExportDirectory", resourceCulture);
            }
        }

        public static string Title_SelectTracksToImport {
            get {
                return ResourceManager.GetString("Title_SelectTracksToImport", resourceCulture);
            }
        }

        public static string Title_SelectTypeIcon {
            get {
                return ResourceManager.GetString("Title_SelectTypeIcon", resourceCulture);
            }
        }

        public static string Title_SelectVehiclesToOpen {
            get {
                return ResourceManager.GetString("Title_SelectVehiclesToOpen", resourceCulture);
            }
        }

        public static string Title_SmartFolders {
            get {
                return ResourceManager.GetString("Title_SmartFolders", resourceCulture);
            }
        }

        public static string Title_StoreUpdateAvailable {
            get {
                return ResourceManager.GetString("Title_StoreUpdateAvailable", resourceCulture);
            }
        }
        
        public static string Title_DorsaTiaMessage {
            get {
                return ResourceManager.GetString("Title_DorsaTiaMessage", resourceCulture);
            }
        }

        public static string Title_DorsaTiaShop {
            get {
                return ResourceManager.GetString("Title_DorsaTiaShop", resourceCulture);
            }
        }

        public static string Title_DorsaTiaStartpage {
            get {
                return ResourceManager.GetString("Title_DorsaTiaStartpage", resourceCulture);
            }
        }
        
        public static string Title_TrackVersions {
            get {
                return ResourceManager.GetString("Title_TrackVersions", resourceCulture);
            }
        }
        
        public static string Title_TrafficSituation {
            get {
                return ResourceManager.GetString("Title_TrafficSituation", resourceCulture);
            }
        }

        public static string Title_TravelDays {
            get {
                return ResourceManager.GetString("Title_TravelDays", resourceCulture);
            }
        }

        public static string Title_TutorialVideos {
            get {
                return ResourceManager.GetString("Title_TutorialVideos", resourceCulture);
            }
        }

        public static string Title_ValidatePOIs {
            get {
                return ResourceManager.GetString("Title_ValidatePOIs", resourceCulture);
            }
        }
        
        public static string Title_VideoOptions {
            get {
                return ResourceManager.GetString("Title_VideoOptions", resourceCulture);
            }
        }
        
        public static string Title_VideoViewer {
            get {
                return ResourceManager.GetString("Title_VideoViewer", resourceCulture);
            }
        }
                
        public static string Title_WarningsAndErrors {
            get {
                return ResourceManager.GetString("Title_WarningsAndErrors", resourceCulture);
            }
        }

        public static string Title_WeatherForecast {
            get {
                return ResourceManager.GetString("Title_WeatherForecast", resourceCulture);
            }
        }

        public static string Tooltip__AddItemToFilteredList {
            get {
                return ResourceManager.GetString("Tooltip__AddItemToFilteredList", resourceCulture);
            }
        }

        public static string Tooltip__RemoveItemFromFilteredList {
            get {
                return ResourceManager.GetString("Tooltip__RemoveItemFromFilteredList", resourceCulture);
            }
        }

        public static string Tooltip_Activate3DTerrainViewer {
            get {
                return ResourceManager.GetString("Tooltip_Activate3DTerrainViewer", resourceCulture);
            }
        }

        public static string Tooltip_ActivateGasStationFinder {
            get {
                return ResourceManager.GetString("Tooltip_ActivateGasStationFinder", resourceCulture);
            }
        }

        public static string Tooltip_ActivateGoogleEarthViewer {
            get {
                return ResourceManager.GetString("Tooltip_ActivateGoogleEarthViewer", resourceCulture);
            }
        }

        public static string Tooltip_ActivateGoogleMapsViewer {
            get {
                return ResourceManager.GetString("Tooltip_ActivateGoogleMapsViewer", resourceCulture);
            }
        }

        public static string Tooltip_ActivateOnlineShopView {
            get {
                return ResourceManager.GetString("Tooltip_ActivateOnlineShopView", resourceCulture);
            }
        }

        public static string Tooltip_ActivatePOIPowersearch {
            get {
                return ResourceManager.GetString("Tooltip_ActivatePOIPowersearch", resourceCulture);
            }
        }

        public static string Tooltip_ActivateRegisteredLicense {
            get {
                return ResourceManager.GetString("Tooltip_ActivateRegisteredLicense", resourceCulture);
            }
        }

        public static string Tooltip_ActivatesAutomaticRouteCalculations {
            get {
                return ResourceManager.GetString("Tooltip_ActivatesAutomaticRouteCalculations", resourceCulture);
            }
        }

        public static string Tooltip_ActivatesTheConnectedRoutesFeature {
            get {
                return ResourceManager.GetString("Tooltip_ActivatesTheConnectedRoutesFeature", resourceCulture);
            }
        }

        public static string Tooltip_ActivatesTheFullscreenMode {
            get {
                return ResourceManager.GetString("Tooltip_ActivatesTheFullscreenMode", resourceCulture);
            }
        }

        public static string Tooltip_ActivatesTheOfflineMode {
            get {
                return ResourceManager.GetString("Tooltip_ActivatesTheOfflineMode", resourceCulture);
            }
        }

        public static string Tooltip_ActivatesTheQuickRoutingFeature {
            get {
                return ResourceManager.GetString("Tooltip_ActivatesTheQuickRoutingFeature", resourceCulture);
            }
        }

        public static string Tooltip_ActivateThisMapMode {
            get {
                return ResourceManager.GetString("Tooltip_ActivateThisMapMode", resourceCulture);
            }
        }

        public static string Tooltip_ActivateTrafficMap {
            get {
                return ResourceManager.GetString("Tooltip_ActivateTrafficMap", resourceCulture);
            }
        }
    }
}
