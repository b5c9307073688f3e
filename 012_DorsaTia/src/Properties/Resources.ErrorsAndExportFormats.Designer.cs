namespace DorsaTia.Properties {
    public partial class Resources {
        
        public static string ContextMenu_TerminateQuickRouting {
            get {
                return ResourceManager.GetString("ContextMenu_TerminateQuickRouting", resourceCulture);
            }
        }
        
        public static string ContextMenu_WakeUpAllanex {
            get {
                return ResourceManager.GetString("ContextMenu_WakeUpAllanex", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_CalculateElevationData {
            get {
                return ResourceManager.GetString("ContextMenuItem_CalculateElevationData", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_CreateRoutingOverlay {
            get {
                return ResourceManager.GetString("ContextMenuItem_CreateRoutingOverlay", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_DisplayInpector {
            get {
                return ResourceManager.GetString("ContextMenuItem_DisplayInpector", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_Duplicate {
            get {
                return ResourceManager.GetString("ContextMenuItem_Duplicate", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_EditExportOptions {
            get {
                return ResourceManager.GetString("ContextMenuItem_EditExportOptions", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_ExportAllRoutes {
            get {
                return ResourceManager.GetString("ContextMenuItem_ExportAllRoutes", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_ExportRoute {
            get {
                return ResourceManager.GetString("ContextMenuItem_ExportRoute", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_GenerateRoundTrip {
            get {
                return ResourceManager.GetString("ContextMenuItem_GenerateRoundTrip", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_HideRoutingOverlays {
            get {
                return ResourceManager.GetString("ContextMenuItem_HideRoutingOverlays", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_RemoveElevationData {
            get {
                return ResourceManager.GetString("ContextMenuItem_RemoveElevationData", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_RenameRoute {
            get {
                return ResourceManager.GetString("ContextMenuItem_RenameRoute", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_RenameTrack {
            get {
                return ResourceManager.GetString("ContextMenuItem_RenameTrack", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_ReverseRoute {
            get {
                return ResourceManager.GetString("ContextMenuItem_ReverseRoute", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_ReverseTrack {
            get {
                return ResourceManager.GetString("ContextMenuItem_ReverseTrack", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_ShowRoutingOverlays {
            get {
                return ResourceManager.GetString("ContextMenuItem_ShowRoutingOverlays", resourceCulture);
            }
        }
        
        public static string ContextMenuItem_SplitIntoTravelingDays {
            get {
                return ResourceManager.GetString("ContextMenuItem_SplitIntoTravelingDays", resourceCulture);
            }
        }
        
        public static string CurvyManage_Tier1 {
            get {
                return ResourceManager.GetString("CurvyManage_Tier1", resourceCulture);
            }
        }
        
        public static string CurvyManage_Tier2 {
            get {
                return ResourceManager.GetString("CurvyManage_Tier2", resourceCulture);
            }
        }
        
        public static string CurvyManage_Tier3 {
            get {
                return ResourceManager.GetString("CurvyManage_Tier3", resourceCulture);
            }
        }
        
        public static string CurvyManage_TiersHeader {
            get {
                return ResourceManager.GetString("CurvyManage_TiersHeader", resourceCulture);
            }
        }
        
        public static string CurvyManage_TiersHint {
            get {
                return ResourceManager.GetString("CurvyManage_TiersHint", resourceCulture);
            }
        }
        
        public static string DOCX_Arrival {
            get {
                return ResourceManager.GetString("DOCX_Arrival", resourceCulture);
            }
        }
        
        public static string DOCX_Distance {
            get {
                return ResourceManager.GetString("DOCX_Distance", resourceCulture);
            }
        }
        
        public static string DOCX_Duration {
            get {
                return ResourceManager.GetString("DOCX_Duration", resourceCulture);
            }
        }
        
        public static string DOCX_Hours {
            get {
                return ResourceManager.GetString("DOCX_Hours", resourceCulture);
            }
        }
        
        public static string DOCX_Minutes {
            get {
                return ResourceManager.GetString("DOCX_Minutes", resourceCulture);
            }
        }
        
        public static string DOCX_Pause {
            get {
                return ResourceManager.GetString("DOCX_Pause", resourceCulture);
            }
        }
        
        public static string DOCX_Roadbook {
            get {
                return ResourceManager.GetString("DOCX_Roadbook", resourceCulture);
            }
        }
        
        public static string DOCX_RoutePoint {
            get {
                return ResourceManager.GetString("DOCX_RoutePoint", resourceCulture);
            }
        }
        
        public static string DOCX_Time {
            get {
                return ResourceManager.GetString("DOCX_Time", resourceCulture);
            }
        }
        
        public static string DOCX_Total {
            get {
                return ResourceManager.GetString("DOCX_Total", resourceCulture);
            }
        }
        
        public static string Editor_EditTrack {
            get {
                return ResourceManager.GetString("Editor_EditTrack", resourceCulture);
            }
        }
        
        public static string Editor_Elevation {
            get {
                return ResourceManager.GetString("Editor_Elevation", resourceCulture);
            }
        }
        
        public static string Editor_Latitude {
            get {
                return ResourceManager.GetString("Editor_Latitude", resourceCulture);
            }
        }
        
        public static string Editor_Longitude {
            get {
                return ResourceManager.GetString("Editor_Longitude", resourceCulture);
            }
        }
        
        public static string Editor_Time {
            get {
                return ResourceManager.GetString("Editor_Time", resourceCulture);
            }
        }
        
        public static string Editor_Zoom {
            get {
                return ResourceManager.GetString("Editor_Zoom", resourceCulture);
            }
        }
        
        public static string EmailActions_IForgotMyEmailAddress {
            get {
                return ResourceManager.GetString("EmailActions_IForgotMyEmailAddress", resourceCulture);
            }
        }
        
        public static string EmailActions_IWantToResetMyPassword {
            get {
                return ResourceManager.GetString("EmailActions_IWantToResetMyPassword", resourceCulture);
            }
        }
        
        public static string EmailActions_SendMyCredentialsEmailAddress {
            get {
                return ResourceManager.GetString("EmailActions_SendMyCredentialsEmailAddress", resourceCulture);
            }
        }
        
        public static string EmailActions_SendMyCredentialsLicenseKey {
            get {
                return ResourceManager.GetString("EmailActions_SendMyCredentialsLicenseKey", resourceCulture);
            }
        }
        
        public static string Error_AccessingTheUSBDevceFailed {
            get {
                return ResourceManager.GetString("Error_AccessingTheUSBDevceFailed", resourceCulture);
            }
        }
        
        public static string Error_AiServiceNotAvailable {
            get {
                return ResourceManager.GetString("Error_AiServiceNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_AnErrorOccured {
            get {
                return ResourceManager.GetString("Error_AnErrorOccured", resourceCulture);
            }
        }
        
        public static string Error_ApplicationCannotBeStarted {
            get {
                return ResourceManager.GetString("Error_ApplicationCannotBeStarted", resourceCulture);
            }
        }
        
        public static string Error_ApplicationExemptionsAreNotAllowed {
            get {
                return ResourceManager.GetString("Error_ApplicationExemptionsAreNotAllowed", resourceCulture);
            }
        }
        
        public static string Error_AreSureToDeleteTheSelectedDirectory {
            get {
                return ResourceManager.GetString("Error_AreSureToDeleteTheSelectedDirectory", resourceCulture);
            }
        }
        
        public static string Error_CalculateRouteTimedOut {
            get {
                return ResourceManager.GetString("Error_CalculateRouteTimedOut", resourceCulture);
            }
        }
        
        public static string Error_CleanupFailed {
            get {
                return ResourceManager.GetString("Error_CleanupFailed", resourceCulture);
            }
        }
        
        public static string Error_CloudServicesNotAvailable {
            get {
                return ResourceManager.GetString("Error_CloudServicesNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_ConnectDatabaseFailed {
            get {
                return ResourceManager.GetString("Error_ConnectDatabaseFailed", resourceCulture);
            }
        }
        
        public static string Error_ConnectSupportedDeviceToExportPOIs {
            get {
                return ResourceManager.GetString("Error_ConnectSupportedDeviceToExportPOIs", resourceCulture);
            }
        }
        
        public static string Error_CppInstallFailure {
            get {
                return ResourceManager.GetString("Error_CppInstallFailure", resourceCulture);
            }
        }
        
        public static string Error_CppRedistributableNotFound {
            get {
                return ResourceManager.GetString("Error_CppRedistributableNotFound", resourceCulture);
            }
        }
        
        public static string Error_CreateDatabaseFailed {
            get {
                return ResourceManager.GetString("Error_CreateDatabaseFailed", resourceCulture);
            }
        }
        
        public static string Error_CreateDatabaseFailure {
            get {
                return ResourceManager.GetString("Error_CreateDatabaseFailure", resourceCulture);
            }
        }
        
        public static string Error_CreatingANewEmptyFailed {
            get {
                return ResourceManager.GetString("Error_CreatingANewEmptyFailed", resourceCulture);
            }
        }
        
        public static string Error_CreatingThePOIFailed {
            get {
                return ResourceManager.GetString("Error_CreatingThePOIFailed", resourceCulture);
            }
        }
        
        public static string Error_CreatingThePoiSnapshotFailed {
            get {
                return ResourceManager.GetString("Error_CreatingThePoiSnapshotFailed", resourceCulture);
            }
        }
        
        public static string Error_CredentailsNotValid {
            get {
                return ResourceManager.GetString("Error_CredentailsNotValid", resourceCulture);
            }
        }
        
        public static string Error_CredentialsNotValid {
            get {
                return ResourceManager.GetString("Error_CredentialsNotValid", resourceCulture);
            }
        }
        
        public static string Error_CSVFileEmpty {
            get {
                return ResourceManager.GetString("Error_CSVFileEmpty", resourceCulture);
            }
        }
        
        public static string Error_CurrentRouteNotValid {
            get {
                return ResourceManager.GetString("Error_CurrentRouteNotValid", resourceCulture);
            }
        }
        
        public static string Error_DatabaseNotFound {
            get {
                return ResourceManager.GetString("Error_DatabaseNotFound", resourceCulture);
            }
        }
        
        public static string Error_DatabaseOutdated {
            get {
                return ResourceManager.GetString("Error_DatabaseOutdated", resourceCulture);
            }
        }
        
        public static string Error_DatabaseSupportedVersionsNotFound {
            get {
                return ResourceManager.GetString("Error_DatabaseSupportedVersionsNotFound", resourceCulture);
            }
        }
        
        public static string Error_DeleteAllRoutes {
            get {
                return ResourceManager.GetString("Error_DeleteAllRoutes", resourceCulture);
            }
        }
        
        public static string Error_DeleteAllTracks {
            get {
                return ResourceManager.GetString("Error_DeleteAllTracks", resourceCulture);
            }
        }
        
        public static string Error_DeleteRouteFailed {
            get {
                return ResourceManager.GetString("Error_DeleteRouteFailed", resourceCulture);
            }
        }
        
        public static string Error_DeleteTrackFailed {
            get {
                return ResourceManager.GetString("Error_DeleteTrackFailed", resourceCulture);
            }
        }
        
        public static string Error_DeviceMemoryNotAccessible {
            get {
                return ResourceManager.GetString("Error_DeviceMemoryNotAccessible", resourceCulture);
            }
        }
        
        public static string Error_DownloadFailed {
            get {
                return ResourceManager.GetString("Error_DownloadFailed", resourceCulture);
            }
        }
        
        public static string Error_DownloadTutorialFailed {
            get {
                return ResourceManager.GetString("Error_DownloadTutorialFailed", resourceCulture);
            }
        }
        
        public static string Error_EmailValidation {
            get {
                return ResourceManager.GetString("Error_EmailValidation", resourceCulture);
            }
        }
        
        public static string Error_EndPointCannotBeReachedDirectly {
            get {
                return ResourceManager.GetString("Error_EndPointCannotBeReachedDirectly", resourceCulture);
            }
        }
        
        public static string Error_EnsureRedistributablesAreInstalled {
            get {
                return ResourceManager.GetString("Error_EnsureRedistributablesAreInstalled", resourceCulture);
            }
        }
        
        public static string Error_ErrorOccured {
            get {
                return ResourceManager.GetString("Error_ErrorOccured", resourceCulture);
            }
        }
        
        public static string Error_ExportParametersNotValid {
            get {
                return ResourceManager.GetString("Error_ExportParametersNotValid", resourceCulture);
            }
        }
        
        public static string Error_ExportSettingsFailed {
            get {
                return ResourceManager.GetString("Error_ExportSettingsFailed", resourceCulture);
            }
        }
        
        public static string Error_ExportSettingsNotValid {
            get {
                return ResourceManager.GetString("Error_ExportSettingsNotValid", resourceCulture);
            }
        }
        
        public static string Error_FailedToConnectTheUSBDevice {
            get {
                return ResourceManager.GetString("Error_FailedToConnectTheUSBDevice", resourceCulture);
            }
        }
        
        public static string Error_FailedToConnectToTheUSBDevice {
            get {
                return ResourceManager.GetString("Error_FailedToConnectToTheUSBDevice", resourceCulture);
            }
        }
        
        public static string Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation {
            get {
                return ResourceManager.GetString("Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation", resourceCulture);
            }
        }
        
        public static string Error_FailedToCreateARouteToThisPOI {
            get {
                return ResourceManager.GetString("Error_FailedToCreateARouteToThisPOI", resourceCulture);
            }
        }
        
        public static string Error_FailedToCreateTheSubdirectory {
            get {
                return ResourceManager.GetString("Error_FailedToCreateTheSubdirectory", resourceCulture);
            }
        }
        
        public static string Error_FailedToDeletedTheSelectedDirectory {
            get {
                return ResourceManager.GetString("Error_FailedToDeletedTheSelectedDirectory", resourceCulture);
            }
        }
        
        public static string Error_FailedToDeleteRoute {
            get {
                return ResourceManager.GetString("Error_FailedToDeleteRoute", resourceCulture);
            }
        }
        
        public static string Error_FailedToDeleteTrack {
            get {
                return ResourceManager.GetString("Error_FailedToDeleteTrack", resourceCulture);
            }
        }
        
        public static string Error_FailedToDownloadElevationData {
            get {
                return ResourceManager.GetString("Error_FailedToDownloadElevationData", resourceCulture);
            }
        }
        
        public static string Error_FailedToOpenDatabase {
            get {
                return ResourceManager.GetString("Error_FailedToOpenDatabase", resourceCulture);
            }
        }
        
        public static string Error_FailedToStartARoutePleaseSelectToAValidLocation {
            get {
                return ResourceManager.GetString("Error_FailedToStartARoutePleaseSelectToAValidLocation", resourceCulture);
            }
        }
        
        public static string Error_FailedToStartTheRouteAtThisPOI {
            get {
                return ResourceManager.GetString("Error_FailedToStartTheRouteAtThisPOI", resourceCulture);
            }
        }
        
        public static string Error_FolderNameNotSupported {
            get {
                return ResourceManager.GetString("Error_FolderNameNotSupported", resourceCulture);
            }
        }
        
        public static string Error_FolderNotFoundOnTargetDevice {
            get {
                return ResourceManager.GetString("Error_FolderNotFoundOnTargetDevice", resourceCulture);
            }
        }
        
        public static string Error_FormattingError {
            get {
                return ResourceManager.GetString("Error_FormattingError", resourceCulture);
            }
        }
        
        public static string Error_GpxFileCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("Error_GpxFileCouldNotBeLoaded", resourceCulture);
            }
        }
        
        public static string Error_HashTagFormatting {
            get {
                return ResourceManager.GetString("Error_HashTagFormatting", resourceCulture);
            }
        }
        
        public static string Error_ImportingTheGoogleMapsRouteFailed {
            get {
                return ResourceManager.GetString("Error_ImportingTheGoogleMapsRouteFailed", resourceCulture);
            }
        }
        
        public static string Error_ImportRouteFailed {
            get {
                return ResourceManager.GetString("Error_ImportRouteFailed", resourceCulture);
            }
        }
        
        public static string Error_ImportTrackFailed {
            get {
                return ResourceManager.GetString("Error_ImportTrackFailed", resourceCulture);
            }
        }
        
        public static string Error_InstallingWebView2Failed {
            get {
                return ResourceManager.GetString("Error_InstallingWebView2Failed", resourceCulture);
            }
        }
        
        public static string Error_InvalidSearchParameters {
            get {
                return ResourceManager.GetString("Error_InvalidSearchParameters", resourceCulture);
            }
        }
        
        public static string Error_InvalidSettings {
            get {
                return ResourceManager.GetString("Error_InvalidSettings", resourceCulture);
            }
        }
        
        public static string Error_ALLANEXCouldNotFindARoute {
            get {
                return ResourceManager.GetString("Error_ALLANEXCouldNotFindARoute", resourceCulture);
            }
        }
        
        public static string Error_KmlFilleNotValid {
            get {
                return ResourceManager.GetString("Error_KmlFilleNotValid", resourceCulture);
            }
        }
        
        public static string Error_LicenseKeyIsOutdated {
            get {
                return ResourceManager.GetString("Error_LicenseKeyIsOutdated", resourceCulture);
            }
        }
        
        public static string Error_LicenseNotValid {
            get {
                return ResourceManager.GetString("Error_LicenseNotValid", resourceCulture);
            }
        }
        
        public static string Error_MemoryCardNotAvailable {
            get {
                return ResourceManager.GetString("Error_MemoryCardNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_NameNotValid {
            get {
                return ResourceManager.GetString("Error_NameNotValid", resourceCulture);
            }
        }
        
        public static string Error_NavigatingToTheNextPageFailed {
            get {
                return ResourceManager.GetString("Error_NavigatingToTheNextPageFailed", resourceCulture);
            }
        }
        
        public static string Error_NavigatingToThePreviousPageFailed {
            get {
                return ResourceManager.GetString("Error_NavigatingToThePreviousPageFailed", resourceCulture);
            }
        }
        
        public static string Error_NoExportProviderSelected {
            get {
                return ResourceManager.GetString("Error_NoExportProviderSelected", resourceCulture);
            }
        }
        
        public static string Error_NoInstantSharingExportTarget {
            get {
                return ResourceManager.GetString("Error_NoInstantSharingExportTarget", resourceCulture);
            }
        }
        
        public static string Error_NoInternetConnection {
            get {
                return ResourceManager.GetString("Error_NoInternetConnection", resourceCulture);
            }
        }
        
        public static string Error_NoRouteCouldBeDetermined {
            get {
                return ResourceManager.GetString("Error_NoRouteCouldBeDetermined", resourceCulture);
            }
        }
        
        public static string Error_NoRouteFound {
            get {
                return ResourceManager.GetString("Error_NoRouteFound", resourceCulture);
            }
        }
        
        public static string Error_NoSolution {
            get {
                return ResourceManager.GetString("Error_NoSolution", resourceCulture);
            }
        }
        
        public static string Error_NoSurfaceTilesForSpecifiedArea {
            get {
                return ResourceManager.GetString("Error_NoSurfaceTilesForSpecifiedArea", resourceCulture);
            }
        }
        
        public static string Error_NoTutorialsAvailable {
            get {
                return ResourceManager.GetString("Error_NoTutorialsAvailable", resourceCulture);
            }
        }
        
        public static string Error_OpenLogfileFailed {
            get {
                return ResourceManager.GetString("Error_OpenLogfileFailed", resourceCulture);
            }
        }
        
        public static string Error_PasswordValidation {
            get {
                return ResourceManager.GetString("Error_PasswordValidation", resourceCulture);
            }
        }
        
        public static string Error_ReadFolderStructure {
            get {
                return ResourceManager.GetString("Error_ReadFolderStructure", resourceCulture);
            }
        }
        
        public static string Error_RegisterLicenseFailed {
            get {
                return ResourceManager.GetString("Error_RegisterLicenseFailed", resourceCulture);
            }
        }
        
        public static string Error_RenderingTheVideoFailedDueToAnUnknownError {
            get {
                return ResourceManager.GetString("Error_RenderingTheVideoFailedDueToAnUnknownError", resourceCulture);
            }
        }
        
        public static string Error_RouteAssignmentFailed {
            get {
                return ResourceManager.GetString("Error_RouteAssignmentFailed", resourceCulture);
            }
        }
        
        public static string Error_RouteTooLong {
            get {
                return ResourceManager.GetString("Error_RouteTooLong", resourceCulture);
            }
        }
        
        public static string Error_SelectValidLicenseFile {
            get {
                return ResourceManager.GetString("Error_SelectValidLicenseFile", resourceCulture);
            }
        }
        
        public static string Error_SendingYourCredentialsFailedContactSupport {
            get {
                return ResourceManager.GetString("Error_SendingYourCredentialsFailedContactSupport", resourceCulture);
            }
        }
        
        public static string Error_ServicesNotAvailable {
            get {
                return ResourceManager.GetString("Error_ServicesNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_SharingTheVideoFailed {
            get {
                return ResourceManager.GetString("Error_SharingTheVideoFailed", resourceCulture);
            }
        }
        
        public static string Error_SomeSettingsAreInvalid {
            get {
                return ResourceManager.GetString("Error_SomeSettingsAreInvalid", resourceCulture);
            }
        }
        
        public static string Error_SomethingWentWrong {
            get {
                return ResourceManager.GetString("Error_SomethingWentWrong", resourceCulture);
            }
        }
        
        public static string Error_SplittingTheRoutesFailed {
            get {
                return ResourceManager.GetString("Error_SplittingTheRoutesFailed", resourceCulture);
            }
        }
        
        public static string Error_StartingPointCannotBeReachedDirectly {
            get {
                return ResourceManager.GetString("Error_StartingPointCannotBeReachedDirectly", resourceCulture);
            }
        }
        
        public static string Error_TdmHandoffFileMissing {
            get {
                return ResourceManager.GetString("Error_TdmHandoffFileMissing", resourceCulture);
            }
        }
        
        public static string Error_TdmNotReady {
            get {
                return ResourceManager.GetString("Error_TdmNotReady", resourceCulture);
            }
        }
        
        public static string Error_TdmNoValidRoute {
            get {
                return ResourceManager.GetString("Error_TdmNoValidRoute", resourceCulture);
            }
        }
        
        public static string Error_TDServicesNotAvailable {
            get {
                return ResourceManager.GetString("Error_TDServicesNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_TestingConfiguredMapModeFailed {
            get {
                return ResourceManager.GetString("Error_TestingConfiguredMapModeFailed", resourceCulture);
            }
        }
        
        public static string Error_TheCloudServicesNotAvailable {
            get {
                return ResourceManager.GetString("Error_TheCloudServicesNotAvailable", resourceCulture);
            }
        }
        
        public static string Error_TheCurrentTrackIsNotValid {
            get {
                return ResourceManager.GetString("Error_TheCurrentTrackIsNotValid", resourceCulture);
            }
        }
        
        public static string Error_TileServerDidNotRespondInTime {
            get {
                return ResourceManager.GetString("Error_TileServerDidNotRespondInTime", resourceCulture);
            }
        }
        
        public static string Error_TooManyRequests {
            get {
                return ResourceManager.GetString("Error_TooManyRequests", resourceCulture);
            }
        }
        
        public static string Error_UnsupportedCpuDetected {
            get {
                return ResourceManager.GetString("Error_UnsupportedCpuDetected", resourceCulture);
            }
        }
        
        public static string Error_UpdatingTheRouteFailed {
            get {
                return ResourceManager.GetString("Error_UpdatingTheRouteFailed", resourceCulture);
            }
        }
        
        public static string Error_UpdatingTheSmartFolderItemsFailed {
            get {
                return ResourceManager.GetString("Error_UpdatingTheSmartFolderItemsFailed", resourceCulture);
            }
        }
        
        public static string Error_UpdatingTheTrackFailed {
            get {
                return ResourceManager.GetString("Error_UpdatingTheTrackFailed", resourceCulture);
            }
        }
        
        public static string Error_UploadLimitExceeded {
            get {
                return ResourceManager.GetString("Error_UploadLimitExceeded", resourceCulture);
            }
        }
        
        public static string Error_USBDeviceError {
            get {
                return ResourceManager.GetString("Error_USBDeviceError", resourceCulture);
            }
        }
        
        public static string Error_UserNameAlreadyExists {
            get {
                return ResourceManager.GetString("Error_UserNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string Error_UserNameVaildation {
            get {
                return ResourceManager.GetString("Error_UserNameVaildation", resourceCulture);
            }
        }
        
        public static string Error_UserWithEmailAlreadyExists {
            get {
                return ResourceManager.GetString("Error_UserWithEmailAlreadyExists", resourceCulture);
            }
        }
        
        public static string Exception_LicenseInvalid {
            get {
                return ResourceManager.GetString("Exception_LicenseInvalid", resourceCulture);
            }
        }
        
        public static string Exception_Unauthorized {
            get {
                return ResourceManager.GetString("Exception_Unauthorized", resourceCulture);
            }
        }
        
        public static string Exception_UploadLimitExceeded {
            get {
                return ResourceManager.GetString("Exception_UploadLimitExceeded", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_AllPoints {
            get {
                return ResourceManager.GetString("ExportRouteFormat_AllPoints", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_BimmerXML {
            get {
                return ResourceManager.GetString("ExportRouteFormat_BimmerXML", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_BMWApp {
            get {
                return ResourceManager.GetString("ExportRouteFormat_BMWApp", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_BMWAppAR {
            get {
                return ResourceManager.GetString("ExportRouteFormat_BMWAppAR", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_BMWWptList {
            get {
                return ResourceManager.GetString("ExportRouteFormat_BMWWptList", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_GarminOptimized {
            get {
                return ResourceManager.GetString("ExportRouteFormat_GarminOptimized", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_GarminOptimizedAR {
            get {
                return ResourceManager.GetString("ExportRouteFormat_GarminOptimizedAR", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_GoogleMaps {
            get {
                return ResourceManager.GetString("ExportRouteFormat_GoogleMaps", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_GPXTrack {
            get {
                return ResourceManager.GetString("ExportRouteFormat_GPXTrack", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_JSON {
            get {
                return ResourceManager.GetString("ExportRouteFormat_JSON", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_MaxPoints {
            get {
                return ResourceManager.GetString("ExportRouteFormat_MaxPoints", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_Scenic {
            get {
                return ResourceManager.GetString("ExportRouteFormat_Scenic", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_TomTomITN {
            get {
                return ResourceManager.GetString("ExportRouteFormat_TomTomITN", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_TomTomPlan {
            get {
                return ResourceManager.GetString("ExportRouteFormat_TomTomPlan", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_TrackAutoSplit {
            get {
                return ResourceManager.GetString("ExportRouteFormat_TrackAutoSplit", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_ViaPoints {
            get {
                return ResourceManager.GetString("ExportRouteFormat_ViaPoints", resourceCulture);
            }
        }
        
        public static string ExportRouteFormat_Waypoints {
            get {
                return ResourceManager.GetString("ExportRouteFormat_Waypoints", resourceCulture);
            }
        }
        
        public static string Feedback {
            get {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }
        
        public static string FileType_AllFiles {
            get {
                return ResourceManager.GetString("FileType_AllFiles", resourceCulture);
            }
        }
        
        public static string FileType_LicenseOrCredentials {
            get {
                return ResourceManager.GetString("FileType_LicenseOrCredentials", resourceCulture);
            }
        }
        
        public static string Filter_AllFilesGPXFilesGpxGarminCSVFilesCsvGeoJSONFilesJsonALLANEXFilesKak {
            get {
                return ResourceManager.GetString("Filter_AllFilesGPXFilesGpxGarminCSVFilesCsvGeoJSONFilesJsonALLANEXFilesKak", resourceCulture);
            }
        }
        
        public static string Filter_AllFilesGPXFilesGpxGarminCSVFilesCsvGeoJSONFilesJsonALLANEXFilesKakGarminPOIFilesGpi {
            get {
                return ResourceManager.GetString("Filter_AllFilesGPXFilesGpxGarminCSVFilesCsvGeoJSONFilesJsonALLANEXFilesKakGarminPOIFile" +
                        "sGpi", resourceCulture);
            }
        }
        
        public static string Filter_ApplicationExeAllFiles {
            get {
                return ResourceManager.GetString("Filter_ApplicationExeAllFiles", resourceCulture);
            }
        }
        
        public static string Filter_GarminPOIsCsv {
            get {
                return ResourceManager.GetString("Filter_GarminPOIsCsv", resourceCulture);
            }
        }
        
        public static string Filter_GPXFiles {
            get {
                return ResourceManager.GetString("Filter_GPXFiles", resourceCulture);
            }
        }
        
        public static string Filter_GPXFilesGpxGarminCSVFilesCsvAllFiles {
            get {
                return ResourceManager.GetString("Filter_GPXFilesGpxGarminCSVFilesCsvAllFiles", resourceCulture);
            }
        }
        
        public static string Filter_GPXFilesGpxGarminPOIsCsvGoogleMapsPOIsJsonPhotosJpgJpegHeic {
            get {
                return ResourceManager.GetString("Filter_GPXFilesGpxGarminPOIsCsvGoogleMapsPOIsJsonPhotosJpgJpegHeic", resourceCulture);
            }
        }
        
        public static string Filter_JSONFilesAllFiles {
            get {
                return ResourceManager.GetString("Filter_JSONFilesAllFiles", resourceCulture);
            }
        }
        
        public static string Filter_ALLANEXKak {
            get {
                return ResourceManager.GetString("Filter_ALLANEXKak", resourceCulture);
            }
        }
        
        public static string Filter_PicturesJpgJpegBmpPng {
            get {
                return ResourceManager.GetString("Filter_PicturesJpgJpegBmpPng", resourceCulture);
            }
        }
        
        public static string Filter_POIFilesGeojson {
            get {
                return ResourceManager.GetString("Filter_POIFilesGeojson", resourceCulture);
            }
        }
        
        public static string Filter_SettingsTds {
            get {
                return ResourceManager.GetString("Filter_SettingsTds", resourceCulture);
            }
        }
        
        public static string Filter_TextFilesTxtAllFiles {
            get {
                return ResourceManager.GetString("Filter_TextFilesTxtAllFiles", resourceCulture);
            }
        }
        
        public static string GlobalExceptionHandler_ErrorMessage_01 {
            get {
                return ResourceManager.GetString("GlobalExceptionHandler_ErrorMessage_01", resourceCulture);
            }
        }
    }
}
