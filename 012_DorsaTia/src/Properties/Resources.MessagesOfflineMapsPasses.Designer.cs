namespace DorsaTia.Properties {
    public partial class Resources {
        
        public static string MenuItem_UseOfflineMap {
            get {
                return ResourceManager.GetString("MenuItem_UseOfflineMap", resourceCulture);
            }
        }
        
        public static string MenuItem_Views {
            get {
                return ResourceManager.GetString("MenuItem_Views", resourceCulture);
            }
        }
        
        public static string Message_ComponentMissing {
            get {
                return ResourceManager.GetString("Message_ComponentMissing", resourceCulture);
            }
        }
        
        public static string Message_CreateSqlServerDatabase {
            get {
                return ResourceManager.GetString("Message_CreateSqlServerDatabase", resourceCulture);
            }
        }
        
        public static string Message_DatabaseConnectionValid {
            get {
                return ResourceManager.GetString("Message_DatabaseConnectionValid", resourceCulture);
            }
        }
        
        public static string Message_DeletePOIPermanently {
            get {
                return ResourceManager.GetString("Message_DeletePOIPermanently", resourceCulture);
            }
        }
        
        public static string Message_FailedToUpdatePreview {
            get {
                return ResourceManager.GetString("Message_FailedToUpdatePreview", resourceCulture);
            }
        }
        
        public static string Message_FFMPEGInstallationFailed {
            get {
                return ResourceManager.GetString("Message_FFMPEGInstallationFailed", resourceCulture);
            }
        }
        
        public static string Message_FFMPEGNotFoundInstall {
            get {
                return ResourceManager.GetString("Message_FFMPEGNotFoundInstall", resourceCulture);
            }
        }
        
        public static string Message_GoogleDriveNotAvailable {
            get {
                return ResourceManager.GetString("Message_GoogleDriveNotAvailable", resourceCulture);
            }
        }
        
        public static string Message_ICloudDriveNotAvailable {
            get {
                return ResourceManager.GetString("Message_ICloudDriveNotAvailable", resourceCulture);
            }
        }
        
        public static string Message_InstallGPSBabel {
            get {
                return ResourceManager.GetString("Message_InstallGPSBabel", resourceCulture);
            }
        }
        
        public static string Message_InstallPOILoader {
            get {
                return ResourceManager.GetString("Message_InstallPOILoader", resourceCulture);
            }
        }
        
        public static string Message_LicenseAlreadyRegistered {
            get {
                return ResourceManager.GetString("Message_LicenseAlreadyRegistered", resourceCulture);
            }
        }
        
        public static string Message_LicenseHasExpired {
            get {
                return ResourceManager.GetString("Message_LicenseHasExpired", resourceCulture);
            }
        }
        
        public static string Message_NewDatabaseCreated {
            get {
                return ResourceManager.GetString("Message_NewDatabaseCreated", resourceCulture);
            }
        }
        
        public static string Message_OneDriveNotAvailable {
            get {
                return ResourceManager.GetString("Message_OneDriveNotAvailable", resourceCulture);
            }
        }
        
        public static string Message_OpenRouteInTdmFailed {
            get {
                return ResourceManager.GetString("Message_OpenRouteInTdmFailed", resourceCulture);
            }
        }
        
        public static string Message_PleaseEnterAValidTileServerUriScheme {
            get {
                return ResourceManager.GetString("Message_PleaseEnterAValidTileServerUriScheme", resourceCulture);
            }
        }
        
        public static string Message_POICategoryMissing {
            get {
                return ResourceManager.GetString("Message_POICategoryMissing", resourceCulture);
            }
        }
        
        public static string Message_POIExportFailed {
            get {
                return ResourceManager.GetString("Message_POIExportFailed", resourceCulture);
            }
        }
        
        public static string Message_POIsSuccessfullyExported {
            get {
                return ResourceManager.GetString("Message_POIsSuccessfullyExported", resourceCulture);
            }
        }
        
        public static string Message_RestoreLicensePossible {
            get {
                return ResourceManager.GetString("Message_RestoreLicensePossible", resourceCulture);
            }
        }
        
        public static string Message_RoutingOverlayCreateSuccess {
            get {
                return ResourceManager.GetString("Message_RoutingOverlayCreateSuccess", resourceCulture);
            }
        }
        
        public static string Message_SelectTwoRoutes {
            get {
                return ResourceManager.GetString("Message_SelectTwoRoutes", resourceCulture);
            }
        }
        
        public static string Message_SelectValidPointToSplitRoute {
            get {
                return ResourceManager.GetString("Message_SelectValidPointToSplitRoute", resourceCulture);
            }
        }
        
        public static string Message_SelectValidPointToSplitTrack {
            get {
                return ResourceManager.GetString("Message_SelectValidPointToSplitTrack", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationDeclined {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationDeclined", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationDone {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationDone", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationFailed {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationFailed", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationOffer {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationOffer", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationRunning {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationRunning", resourceCulture);
            }
        }
        
        public static string Message_SqlServerRequired {
            get {
                return ResourceManager.GetString("Message_SqlServerRequired", resourceCulture);
            }
        }
        
        public static string Message_StoreNotAvailable {
            get {
                return ResourceManager.GetString("Message_StoreNotAvailable", resourceCulture);
            }
        }
        
        public static string Message_StoreUpdateAvailable {
            get {
                return ResourceManager.GetString("Message_StoreUpdateAvailable", resourceCulture);
            }
        }
        
        public static string Message_StoreUpdateSelfInstall {
            get {
                return ResourceManager.GetString("Message_StoreUpdateSelfInstall", resourceCulture);
            }
        }
        
        public static string Message_TdmTooOld {
            get {
                return ResourceManager.GetString("Message_TdmTooOld", resourceCulture);
            }
        }
        
        public static string Message_UpdateFailed {
            get {
                return ResourceManager.GetString("Message_UpdateFailed", resourceCulture);
            }
        }
        
        public static string Message_UploadToPortalFailed {
            get {
                return ResourceManager.GetString("Message_UploadToPortalFailed", resourceCulture);
            }
        }
        
        public static string Message_VersionCheckFailed {
            get {
                return ResourceManager.GetString("Message_VersionCheckFailed", resourceCulture);
            }
        }
        
        public static string Message_VersionStoreOnly {
            get {
                return ResourceManager.GetString("Message_VersionStoreOnly", resourceCulture);
            }
        }
        
        public static string Message_VersionUpToDate {
            get {
                return ResourceManager.GetString("Message_VersionUpToDate", resourceCulture);
            }
        }
        
        public static string Messages_TravelDaySplittingRouteTooShort {
            get {
                return ResourceManager.GetString("Messages_TravelDaySplittingRouteTooShort", resourceCulture);
            }
        }
        
        public static string Notification_DeviceConnected {
            get {
                return ResourceManager.GetString("Notification_DeviceConnected", resourceCulture);
            }
        }
        
        public static string Notification_DeviceDisconnected {
            get {
                return ResourceManager.GetString("Notification_DeviceDisconnected", resourceCulture);
            }
        }
        
        public static string Notification_FailedToConnectToDevice {
            get {
                return ResourceManager.GetString("Notification_FailedToConnectToDevice", resourceCulture);
            }
        }
        
        public static string Notification_RouteSaved {
            get {
                return ResourceManager.GetString("Notification_RouteSaved", resourceCulture);
            }
        }
        
        public static string Notification_TrackSaved {
            get {
                return ResourceManager.GetString("Notification_TrackSaved", resourceCulture);
            }
        }
        
        public static string Notification_WaitingForDeviceToConnect {
            get {
                return ResourceManager.GetString("Notification_WaitingForDeviceToConnect", resourceCulture);
            }
        }
        
        public static string NotificationPanel_SubTitle {
            get {
                return ResourceManager.GetString("NotificationPanel_SubTitle", resourceCulture);
            }
        }
        
        public static string NotificationPanel_Title {
            get {
                return ResourceManager.GetString("NotificationPanel_Title", resourceCulture);
            }
        }
        
        public static string OfflineExtras_Label {
            get {
                return ResourceManager.GetString("OfflineExtras_Label", resourceCulture);
            }
        }
        
        public static string OfflineMapQuality_High {
            get {
                return ResourceManager.GetString("OfflineMapQuality_High", resourceCulture);
            }
        }
       
        public static string OfflineMapQuality_Higher {
            get {
                return ResourceManager.GetString("OfflineMapQuality_Higher", resourceCulture);
            }
        }
       
        public static string OfflineMapQuality_Low {
            get {
                return ResourceManager.GetString("OfflineMapQuality_Low", resourceCulture);
            }
        }
       
        public static string OfflineMapQuality_Medium {
            get {
                return ResourceManager.GetString("OfflineMapQuality_Medium", resourceCulture);
            }
        }
       
        public static string OfflineMapQuality_SuperHigh {
            get {
                return ResourceManager.GetString("OfflineMapQuality_SuperHigh", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Activate {
            get {
                return ResourceManager.GetString("OfflineMaps_Activate", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Active {
            get {
                return ResourceManager.GetString("OfflineMaps_Active", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ActiveMap {
            get {
                return ResourceManager.GetString("OfflineMaps_ActiveMap", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ActiveRegion {
            get {
                return ResourceManager.GetString("OfflineMaps_ActiveRegion", resourceCulture);
            }
        }
       
        public static string OfflineMaps_AvailableMaps {
            get {
                return ResourceManager.GetString("OfflineMaps_AvailableMaps", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CancelDownload {
            get {
                return ResourceManager.GetString("OfflineMaps_CancelDownload", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Cancelled {
            get {
                return ResourceManager.GetString("OfflineMaps_Cancelled", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CancelUpdateAll {
            get {
                return ResourceManager.GetString("OfflineMaps_CancelUpdateAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CatalogFailed {
            get {
                return ResourceManager.GetString("OfflineMaps_CatalogFailed", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CatalogLoaded {
            get {
                return ResourceManager.GetString("OfflineMaps_CatalogLoaded", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CombinedHint {
            get {
                return ResourceManager.GetString("OfflineMaps_CombinedHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmDelete {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmDelete", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmDeleteAll {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmDeleteAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmFolderChangeWithDownloads {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmFolderChangeWithDownloads", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmQuickDownload {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmQuickDownload", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmQuickResume {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmQuickResume", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmUpdateAll {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmUpdateAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ConfirmUpdateOutdated {
            get {
                return ResourceManager.GetString("OfflineMaps_ConfirmUpdateOutdated", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CurvyData {
            get {
                return ResourceManager.GetString("OfflineMaps_CurvyData", resourceCulture);
            }
        }
       
        public static string OfflineMaps_CurvyDataHint {
            get {
                return ResourceManager.GetString("OfflineMaps_CurvyDataHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Deactivate {
            get {
                return ResourceManager.GetString("OfflineMaps_Deactivate", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Delete {
            get {
                return ResourceManager.GetString("OfflineMaps_Delete", resourceCulture);
            }
        }
       
        public static string OfflineMaps_DeleteAll {
            get {
                return ResourceManager.GetString("OfflineMaps_DeleteAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Description {
            get {
                return ResourceManager.GetString("OfflineMaps_Description", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Download {
            get {
                return ResourceManager.GetString("OfflineMaps_Download", resourceCulture);
            }
        }
       
        public static string OfflineMaps_DownloadFailed {
            get {
                return ResourceManager.GetString("OfflineMaps_DownloadFailed", resourceCulture);
            }
        }
        
        public static string OfflineMaps_DownloadMissingPart {
            get {
                return ResourceManager.GetString("OfflineMaps_DownloadMissingPart", resourceCulture);
            }
        }
        
        public static string OfflineMaps_ElevationHint {
            get {
                return ResourceManager.GetString("OfflineMaps_ElevationHint", resourceCulture);
            }
        }

        public static string OfflineMaps_Empty {
            get {
                return ResourceManager.GetString("OfflineMaps_Empty", resourceCulture);
            }
        }
       
        public static string OfflineMaps_FolderUnavailable {
            get {
                return ResourceManager.GetString("OfflineMaps_FolderUnavailable", resourceCulture);
            }
        }
       
        public static string OfflineMaps_HideHillshading {
            get {
                return ResourceManager.GetString("OfflineMaps_HideHillshading", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Hillshading {
            get {
                return ResourceManager.GetString("OfflineMaps_Hillshading", resourceCulture);
            }
        }
       
        public static string OfflineMaps_HillshadingHint {
            get {
                return ResourceManager.GetString("OfflineMaps_HillshadingHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Installed {
            get {
                return ResourceManager.GetString("OfflineMaps_Installed", resourceCulture);
            }
        }
       
        public static string OfflineMaps_InstalledMaps {
            get {
                return ResourceManager.GetString("OfflineMaps_InstalledMaps", resourceCulture);
            }
        }
       
        public static string OfflineMaps_LoadCatalog {
            get {
                return ResourceManager.GetString("OfflineMaps_LoadCatalog", resourceCulture);
            }
        }
       
        public static string OfflineMaps_LoadingCatalog {
            get {
                return ResourceManager.GetString("OfflineMaps_LoadingCatalog", resourceCulture);
            }
        }
       
        public static string OfflineMaps_MapAvailable {
            get {
                return ResourceManager.GetString("OfflineMaps_MapAvailable", resourceCulture);
            }
        }
       
        public static string OfflineMaps_MapsLabel {
            get {
                return ResourceManager.GetString("OfflineMaps_MapsLabel", resourceCulture);
            }
        }
       
        public static string OfflineMaps_NoActiveMap {
            get {
                return ResourceManager.GetString("OfflineMaps_NoActiveMap", resourceCulture);
            }
        }
       
        public static string OfflineMaps_NoMatch {
            get {
                return ResourceManager.GetString("OfflineMaps_NoMatch", resourceCulture);
            }
        }
       
        public static string OfflineMaps_NoRegions {
            get {
                return ResourceManager.GetString("OfflineMaps_NoRegions", resourceCulture);
            }
        }
       
        public static string OfflineMaps_NothingToUpdate {
            get {
                return ResourceManager.GetString("OfflineMaps_NothingToUpdate", resourceCulture);
            }
        }
       
        public static string OfflineMaps_NotInstalled {
            get {
                return ResourceManager.GetString("OfflineMaps_NotInstalled", resourceCulture);
            }
        }
       
        public static string OfflineMaps_OpenFolder {
            get {
                return ResourceManager.GetString("OfflineMaps_OpenFolder", resourceCulture);
            }
        }
       
        public static string OfflineMaps_OutdatedSummary {
            get {
                return ResourceManager.GetString("OfflineMaps_OutdatedSummary", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RedownloadAll {
            get {
                return ResourceManager.GetString("OfflineMaps_RedownloadAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RedownloadAllHint {
            get {
                return ResourceManager.GetString("OfflineMaps_RedownloadAllHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Refresh {
            get {
                return ResourceManager.GetString("OfflineMaps_Refresh", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RefreshCatalog {
            get {
                return ResourceManager.GetString("OfflineMaps_RefreshCatalog", resourceCulture);
            }
        }
        
        public static string OfflineMaps_RefreshCatalogHint {
            get {
                return ResourceManager.GetString("OfflineMaps_RefreshCatalogHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RegionNotAvailable {
            get {
                return ResourceManager.GetString("OfflineMaps_RegionNotAvailable", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Resume {
            get {
                return ResourceManager.GetString("OfflineMaps_Resume", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RoutingAvailable {
            get {
                return ResourceManager.GetString("OfflineMaps_RoutingAvailable", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RoutingOnlyHint {
            get {
                return ResourceManager.GetString("OfflineMaps_RoutingOnlyHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RoutingOnlyNoWorldHint {
            get {
                return ResourceManager.GetString("OfflineMaps_RoutingOnlyNoWorldHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RoutingReady {
            get {
                return ResourceManager.GetString("OfflineMaps_RoutingReady", resourceCulture);
            }
        }
       
        public static string OfflineMaps_RoutingUnavailable {
            get {
                return ResourceManager.GetString("OfflineMaps_RoutingUnavailable", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Search {
            get {
                return ResourceManager.GetString("OfflineMaps_Search", resourceCulture);
            }
        }
       
        public static string OfflineMaps_SearchLabel {
            get {
                return ResourceManager.GetString("OfflineMaps_SearchLabel", resourceCulture);
            }
        }
       
        public static string OfflineMaps_SearchWatermark {
            get {
                return ResourceManager.GetString("OfflineMaps_SearchWatermark", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ShowCurvyRoads {
            get {
                return ResourceManager.GetString("OfflineMaps_ShowCurvyRoads", resourceCulture);
            }
        }
       
        public static string OfflineMaps_ShowHillshading {
            get {
                return ResourceManager.GetString("OfflineMaps_ShowHillshading", resourceCulture);
            }
        }
       
        public static string OfflineMaps_SizeMapAndRouting {
            get {
                return ResourceManager.GetString("OfflineMaps_SizeMapAndRouting", resourceCulture);
            }
        }
       
        public static string OfflineMaps_SizeMapOnly {
            get {
                return ResourceManager.GetString("OfflineMaps_SizeMapOnly", resourceCulture);
            }
        }
       
        public static string OfflineMaps_SizeRoutingOnly {
            get {
                return ResourceManager.GetString("OfflineMaps_SizeRoutingOnly", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Starting {
            get {
                return ResourceManager.GetString("OfflineMaps_Starting", resourceCulture);
            }
        }
       
        public static string OfflineMaps_TotalSize {
            get {
                return ResourceManager.GetString("OfflineMaps_TotalSize", resourceCulture);
            }
        }
       
        public static string OfflineMaps_Update {
            get {
                return ResourceManager.GetString("OfflineMaps_Update", resourceCulture);
            }
        }
       
        public static string OfflineMaps_UpdateAll {
            get {
                return ResourceManager.GetString("OfflineMaps_UpdateAll", resourceCulture);
            }
        }
       
        public static string OfflineMaps_UpdateAllMapsHint {
            get {
                return ResourceManager.GetString("OfflineMaps_UpdateAllMapsHint", resourceCulture);
            }
        }
       
        public static string OfflineMaps_UpdateAllProgress {
            get {
                return ResourceManager.GetString("OfflineMaps_UpdateAllProgress", resourceCulture);
            }
        }
       
        public static string OfflineMaps_UpdateAvailable {
            get {
                return ResourceManager.GetString("OfflineMaps_UpdateAvailable", resourceCulture);
            }
        }
        
        public static string OfflineMaps_UpdateCheckFailed {
            get {
                return ResourceManager.GetString("OfflineMaps_UpdateCheckFailed", resourceCulture);
            }
        }
       
        public static string OfflineMaps_WorldMap {
            get {
                return ResourceManager.GetString("OfflineMaps_WorldMap", resourceCulture);
            }
        }
       
        public static string OfflineMaps_WorldMapHint {
            get {
                return ResourceManager.GetString("OfflineMaps_WorldMapHint", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_Change {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_Change", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_DefaultCaption {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_DefaultCaption", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_Hint {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_Hint", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_Label {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_Label", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_Open {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_Open", resourceCulture);
            }
        }
       
        public static string OfflineMapsFolder_Reset {
            get {
                return ResourceManager.GetString("OfflineMapsFolder_Reset", resourceCulture);
            }
        }
       
        public static string OfflineMapsWindow_SectionFolder {
            get {
                return ResourceManager.GetString("OfflineMapsWindow_SectionFolder", resourceCulture);
            }
        }
       
        public static string OfflineMapsWindow_Subtitle {
            get {
                return ResourceManager.GetString("OfflineMapsWindow_Subtitle", resourceCulture);
            }
        }
       
        public static string OfflineMapsWindow_Title {
            get {
                return ResourceManager.GetString("OfflineMapsWindow_Title", resourceCulture);
            }
        }
       
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
       
        public static string Pass_ActionEndHere {
            get {
                return ResourceManager.GetString("Pass_ActionEndHere", resourceCulture);
            }
        }
       
        public static string Pass_ActionEndHere_Tooltip {
            get {
                return ResourceManager.GetString("Pass_ActionEndHere_Tooltip", resourceCulture);
            }
        }
       
        public static string Pass_ActionIntegrate {
            get {
                return ResourceManager.GetString("Pass_ActionIntegrate", resourceCulture);
            }
        }
       
        public static string Pass_ActionIntegrate_Tooltip {
            get {
                return ResourceManager.GetString("Pass_ActionIntegrate_Tooltip", resourceCulture);
            }
        }
       
        public static string Pass_ActionStartNew {
            get {
                return ResourceManager.GetString("Pass_ActionStartNew", resourceCulture);
            }
        }
       
        public static string Pass_ActionStartNew_Tooltip {
            get {
                return ResourceManager.GetString("Pass_ActionStartNew_Tooltip", resourceCulture);
            }
        }
       
        public static string Pass_ActionStreetView {
            get {
                return ResourceManager.GetString("Pass_ActionStreetView", resourceCulture);
            }
        }
       
        public static string Pass_ActionStreetView_Tooltip {
            get {
                return ResourceManager.GetString("Pass_ActionStreetView_Tooltip", resourceCulture);
            }
        }
       
        public static string Pass_ClusterTooltipFormat {
            get {
                return ResourceManager.GetString("Pass_ClusterTooltipFormat", resourceCulture);
            }
        }
       
        public static string Pass_Countries {
            get {
                return ResourceManager.GetString("Pass_Countries", resourceCulture);
            }
        }
       
        public static string Pass_CountriesAll {
            get {
                return ResourceManager.GetString("Pass_CountriesAll", resourceCulture);
            }
        }
       
        public static string Pass_CountriesNone {
            get {
                return ResourceManager.GetString("Pass_CountriesNone", resourceCulture);
            }
        }
       
        public static string Pass_Country {
            get {
                return ResourceManager.GetString("Pass_Country", resourceCulture);
            }
        }
       
        public static string Pass_Curviness {
            get {
                return ResourceManager.GetString("Pass_Curviness", resourceCulture);
            }
        }
       
        public static string Pass_Curviness_High {
            get {
                return ResourceManager.GetString("Pass_Curviness_High", resourceCulture);
            }
        }
       
        public static string Pass_Curviness_Low {
            get {
                return ResourceManager.GetString("Pass_Curviness_Low", resourceCulture);
            }
        }
       
        public static string Pass_Curviness_Medium {
            get {
                return ResourceManager.GetString("Pass_Curviness_Medium", resourceCulture);
            }
        }
       
        public static string Pass_DialogTitle {
            get {
                return ResourceManager.GetString("Pass_DialogTitle", resourceCulture);
            }
        }
       
        public static string Pass_Elevation {
            get {
                return ResourceManager.GetString("Pass_Elevation", resourceCulture);
            }
        }
       
        public static string Pass_Gradient {
            get {
                return ResourceManager.GetString("Pass_Gradient", resourceCulture);
            }
        }
       
        public static string Pass_GradientMin {
            get {
                return ResourceManager.GetString("Pass_GradientMin", resourceCulture);
            }
        }
       
        public static string Pass_LiveHint {
            get {
                return ResourceManager.GetString("Pass_LiveHint", resourceCulture);
            }
        }
       
        public static string Pass_ManageTitle {
            get {
                return ResourceManager.GetString("Pass_ManageTitle", resourceCulture);
            }
        }
       
        public static string Pass_Max {
            get {
                return ResourceManager.GetString("Pass_Max", resourceCulture);
            }
        }
       
        public static string Pass_Min {
            get {
                return ResourceManager.GetString("Pass_Min", resourceCulture);
            }
        }
       
        public static string Pass_PinTooltipFormat {
            get {
                return ResourceManager.GetString("Pass_PinTooltipFormat", resourceCulture);
            }
        }
       
        public static string Pass_Reset {
            get {
                return ResourceManager.GetString("Pass_Reset", resourceCulture);
            }
        }
       
        public static string Pass_StatsFormat {
            get {
                return ResourceManager.GetString("Pass_StatsFormat", resourceCulture);
            }
        }
       
        public static string Pass_Surface {
            get {
                return ResourceManager.GetString("Pass_Surface", resourceCulture);
            }
        }
       
        public static string Pass_Surface_Asphalt {
            get {
                return ResourceManager.GetString("Pass_Surface_Asphalt", resourceCulture);
            }
        }
       
        public static string Pass_Surface_Gravel {
            get {
                return ResourceManager.GetString("Pass_Surface_Gravel", resourceCulture);
            }
        }
       
        public static string Pass_Surface_Unpaved {
            get {
                return ResourceManager.GetString("Pass_Surface_Unpaved", resourceCulture);
            }
        }
       
        public static string Pass_Traffic {
            get {
                return ResourceManager.GetString("Pass_Traffic", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_High {
            get {
                return ResourceManager.GetString("Pass_Traffic_High", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_Low {
            get {
                return ResourceManager.GetString("Pass_Traffic_Low", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_Medium {
            get {
                return ResourceManager.GetString("Pass_Traffic_Medium", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_OffRoad {
            get {
                return ResourceManager.GetString("Pass_Traffic_OffRoad", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_VeryHigh {
            get {
                return ResourceManager.GetString("Pass_Traffic_VeryHigh", resourceCulture);
            }
        }
       
        public static string Pass_Traffic_VeryLow {
            get {
                return ResourceManager.GetString("Pass_Traffic_VeryLow", resourceCulture);
            }
        }
       
        public static string Pass_Type {
            get {
                return ResourceManager.GetString("Pass_Type", resourceCulture);
            }
        }
       
        public static string Pass_Type_Crux {
            get {
                return ResourceManager.GetString("Pass_Type_Crux", resourceCulture);
            }
        }
       
        public static string Pass_Type_Pass {
            get {
                return ResourceManager.GetString("Pass_Type_Pass", resourceCulture);
            }
        }
       
        public static string Pass_Type_Watershed {
            get {
                return ResourceManager.GetString("Pass_Type_Watershed", resourceCulture);
            }
        }
       
        public static string Pass_Winter {
            get {
                return ResourceManager.GetString("Pass_Winter", resourceCulture);
            }
        }
       
        public static string Pass_Winter_All {
            get {
                return ResourceManager.GetString("Pass_Winter_All", resourceCulture);
            }
        }
       
        public static string Pass_Winter_Closed {
            get {
                return ResourceManager.GetString("Pass_Winter_Closed", resourceCulture);
            }
        }
       
        public static string Pass_Winter_Open {
            get {
                return ResourceManager.GetString("Pass_Winter_Open", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Accommodation {
            get {
                return ResourceManager.GetString("POICategories_Items_Accommodation", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Bank {
            get {
                return ResourceManager.GetString("POICategories_Items_Bank", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Campsite {
            get {
                return ResourceManager.GetString("POICategories_Items_Campsite", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Contact {
            get {
                return ResourceManager.GetString("POICategories_Items_Contact", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Eating_and_Drinking {
            get {
                return ResourceManager.GetString("POICategories_Items_Eating_and_Drinking", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Gas_Station {
            get {
                return ResourceManager.GetString("POICategories_Items_Gas_Station", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Hotel {
            get {
                return ResourceManager.GetString("POICategories_Items_Hotel", resourceCulture);
            }
        }
       
        public static string POICategories_Items_ALLANEX {
            get {
                return ResourceManager.GetString("POICategories_Items_ALLANEX", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Parking {
            get {
                return ResourceManager.GetString("POICategories_Items_Parking", resourceCulture);
            }
        }
       
        public static string POICategories_Items_ParkingPitch {
            get {
                return ResourceManager.GetString("POICategories_Items_ParkingPitch", resourceCulture);
            }
        }
        
        public static string POICategories_Items_Scenic_Point {
            get {
                return ResourceManager.GetString("POICategories_Items_Scenic_Point", resourceCulture);
            }
        }
       
        public static string POICategories_Items_ScenicRoad {
            get {
                return ResourceManager.GetString("POICategories_Items_ScenicRoad", resourceCulture);
            }
        }
       
        public static string POICategories_Items_Shopping {
            get {
                return ResourceManager.GetString("POICategories_Items_Shopping", resourceCulture);
            }
        }
    }
}
