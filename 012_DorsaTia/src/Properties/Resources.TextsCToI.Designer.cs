namespace DorsaTia.Properties {
    
    
    public partial class Resources {
        
        public static string Text_Creativity {
            get {
                return ResourceManager.GetString("Text_Creativity", resourceCulture);
            }
        }

        public static string Text_Credentials {
            get {
                return ResourceManager.GetString("Text_Credentials", resourceCulture);
            }
        }
        
        public static string Text_CreditBurned {
            get {
                return ResourceManager.GetString("Text_CreditBurned", resourceCulture);
            }
        }
        
        public static string Text_CurrentCredentialsAreInvalid {
            get {
                return ResourceManager.GetString("Text_CurrentCredentialsAreInvalid", resourceCulture);
            }
        }
        
        public static string Text_CurrentLocation {
            get {
                return ResourceManager.GetString("Text_CurrentLocation", resourceCulture);
            }
        }
        
        public static string Text_Curves {
            get {
                return ResourceManager.GetString("Text_Curves", resourceCulture);
            }
        }
        
        public static string Text_Curviness {
            get {
                return ResourceManager.GetString("Text_Curviness", resourceCulture);
            }
        }
        
        public static string Text_Custom {
            get {
                return ResourceManager.GetString("Text_Custom", resourceCulture);
            }
        }
        
        public static string Text_Cyclist {
            get {
                return ResourceManager.GetString("Text_Cyclist", resourceCulture);
            }
        }
        
        public static string Text_DangerousConditions {
            get {
                return ResourceManager.GetString("Text_DangerousConditions", resourceCulture);
            }
        }
        
        public static string Text_DarkMap {
            get {
                return ResourceManager.GetString("Text_DarkMap", resourceCulture);
            }
        }
        
        public static string Text_DatabaseSearch {
            get {
                return ResourceManager.GetString("Text_DatabaseSearch", resourceCulture);
            }
        }
        
        public static string Text_Day {
            get {
                return ResourceManager.GetString("Text_Day", resourceCulture);
            }
        }
        
        public static string Text_Days {
            get {
                return ResourceManager.GetString("Text_Days", resourceCulture);
            }
        }
        
        public static string Text_DaysCreated {
            get {
                return ResourceManager.GetString("Text_DaysCreated", resourceCulture);
            }
        }
        
        public static string Text_DefineLocation {
            get {
                return ResourceManager.GetString("Text_DefineLocation", resourceCulture);
            }
        }
        
        public static string Text_Delay {
            get {
                return ResourceManager.GetString("Text_Delay", resourceCulture);
            }
        }
        
        public static string Text_DeleteAllFilesOnMemoryCard {
            get {
                return ResourceManager.GetString("Text_DeleteAllFilesOnMemoryCard", resourceCulture);
            }
        }
        
        public static string Text_DeleteAllKAKs {
            get {
                return ResourceManager.GetString("Text_DeleteAllKAKs", resourceCulture);
            }
        }
        
        public static string Text_DeleteCategoryAndAllReferencedPOIs {
            get {
                return ResourceManager.GetString("Text_DeleteCategoryAndAllReferencedPOIs", resourceCulture);
            }
        }
        
        public static string Text_DeleteListedFilesPermanently {
            get {
                return ResourceManager.GetString("Text_DeleteListedFilesPermanently", resourceCulture);
            }
        }
        
        public static string Text_DeleteOtherLanguages {
            get {
                return ResourceManager.GetString("Text_DeleteOtherLanguages", resourceCulture);
            }
        }
        
        public static string Text_DeleteTypeAndAllReferencedPOIs {
            get {
                return ResourceManager.GetString("Text_DeleteTypeAndAllReferencedPOIs", resourceCulture);
            }
        }
        
        public static string Text_DependencyNotFound {
            get {
                return ResourceManager.GetString("Text_DependencyNotFound", resourceCulture);
            }
        }
        
        public static string Text_DepthOfDetail {
            get {
                return ResourceManager.GetString("Text_DepthOfDetail", resourceCulture);
            }
        }
        
        public static string Text_Description {
            get {
                return ResourceManager.GetString("Text_Description", resourceCulture);
            }
        }
        
        public static string Text_DesignANewIcon {
            get {
                return ResourceManager.GetString("Text_DesignANewIcon", resourceCulture);
            }
        }
        
        public static string Text_Details {
            get {
                return ResourceManager.GetString("Text_Details", resourceCulture);
            }
        }
        
        public static string Text_DetectingDevice {
            get {
                return ResourceManager.GetString("Text_DetectingDevice", resourceCulture);
            }
        }
        
        public static string Text_Detour {
            get {
                return ResourceManager.GetString("Text_Detour", resourceCulture);
            }
        }
        
        public static string Text_Diagnostics {
            get {
                return ResourceManager.GetString("Text_Diagnostics", resourceCulture);
            }
        }
        
        public static string Text_Diesel {
            get {
                return ResourceManager.GetString("Text_Diesel", resourceCulture);
            }
        }
        
        public static string Text_Difficulty {
            get {
                return ResourceManager.GetString("Text_Difficulty", resourceCulture);
            }
        }
        
        public static string Text_Directory {
            get {
                return ResourceManager.GetString("Text_Directory", resourceCulture);
            }
        }
        
        public static string Text_DisplayBeforeEachExport {
            get {
                return ResourceManager.GetString("Text_DisplayBeforeEachExport", resourceCulture);
            }
        }
        
        public static string Text_DisplayExportOptionsDialogBeforeExportingARoute {
            get {
                return ResourceManager.GetString("Text_DisplayExportOptionsDialogBeforeExportingARoute", resourceCulture);
            }
        }
        
        public static string Text_DisplayMyRegionsOnly {
            get {
                return ResourceManager.GetString("Text_DisplayMyRegionsOnly", resourceCulture);
            }
        }
        
        public static string Text_DisplaySurfaceProfiles {
            get {
                return ResourceManager.GetString("Text_DisplaySurfaceProfiles", resourceCulture);
            }
        }
        
        public static string Text_Distance {
            get {
                return ResourceManager.GetString("Text_Distance", resourceCulture);
            }
        }
        
        public static string Text_DistanceFromStart {
            get {
                return ResourceManager.GetString("Text_DistanceFromStart", resourceCulture);
            }
        }
        
        public static string Text_DoNotConsiderTraffic {
            get {
                return ResourceManager.GetString("Text_DoNotConsiderTraffic", resourceCulture);
            }
        }
        
        public static string Text_DoNotDisplayARangeMarker {
            get {
                return ResourceManager.GetString("Text_DoNotDisplayARangeMarker", resourceCulture);
            }
        }
        
        public static string Text_DoNotExportPOIIcons {
            get {
                return ResourceManager.GetString("Text_DoNotExportPOIIcons", resourceCulture);
            }
        }
        
        public static string Text_DoNotShowMessageAgain {
            get {
                return ResourceManager.GetString("Text_DoNotShowMessageAgain", resourceCulture);
            }
        }
        
        public static string Text_DownloadAndSaveCredentials {
            get {
                return ResourceManager.GetString("Text_DownloadAndSaveCredentials", resourceCulture);
            }
        }
        
        public static string Text_DownloadMissingData {
            get {
                return ResourceManager.GetString("Text_DownloadMissingData", resourceCulture);
            }
        }
        
        public static string Text_DownloadTheElevationDataFileNow {
            get {
                return ResourceManager.GetString("Text_DownloadTheElevationDataFileNow", resourceCulture);
            }
        }
        
        public static string Text_DownloadTutorialVideo {
            get {
                return ResourceManager.GetString("Text_DownloadTutorialVideo", resourceCulture);
            }
        }
        
        public static string Text_Duration {
            get {
                return ResourceManager.GetString("Text_Duration", resourceCulture);
            }
        }
        
        public static string Text_Easy {
            get {
                return ResourceManager.GetString("Text_Easy", resourceCulture);
            }
        }
        
        public static string Text_EditALLANEXKAKs {
            get {
                return ResourceManager.GetString("Text_EditALLANEXKAKs", resourceCulture);
            }
        }
        
        public static string Text_EditPrompt {
            get {
                return ResourceManager.GetString("Text_EditPrompt", resourceCulture);
            }
        }
        
        public static string Text_Electric {
            get {
                return ResourceManager.GetString("Text_Electric", resourceCulture);
            }
        }
        
        public static string Text_Elements {
            get {
                return ResourceManager.GetString("Text_Elements", resourceCulture);
            }
        }
        
        public static string Text_Elevation {
            get {
                return ResourceManager.GetString("Text_Elevation", resourceCulture);
            }
        }
        
        public static string Text_ElevationData {
            get {
                return ResourceManager.GetString("Text_ElevationData", resourceCulture);
            }
        }
        
        public static string Text_ElevationGain {
            get {
                return ResourceManager.GetString("Text_ElevationGain", resourceCulture);
            }
        }
        
        public static string Text_ElevationLoss {
            get {
                return ResourceManager.GetString("Text_ElevationLoss", resourceCulture);
            }
        }
        
        public static string Text_EmailCredentialsSuccess {
            get {
                return ResourceManager.GetString("Text_EmailCredentialsSuccess", resourceCulture);
            }
        }
        
        public static string Text_EmailModifiedSuccessfully {
            get {
                return ResourceManager.GetString("Text_EmailModifiedSuccessfully", resourceCulture);
            }
        }
        
        public static string Text_EmailNotValid {
            get {
                return ResourceManager.GetString("Text_EmailNotValid", resourceCulture);
            }
        }
        
        public static string Text_EmailWithResetEmailAddressLinkSentSuccessfully {
            get {
                return ResourceManager.GetString("Text_EmailWithResetEmailAddressLinkSentSuccessfully", resourceCulture);
            }
        }
        
        public static string Text_EmailWithResetPasswordLinkSentSuccessfully {
            get {
                return ResourceManager.GetString("Text_EmailWithResetPasswordLinkSentSuccessfully", resourceCulture);
            }
        }
        
        public static string Text_EmbedPOIsInRoute {
            get {
                return ResourceManager.GetString("Text_EmbedPOIsInRoute", resourceCulture);
            }
        }
        
        public static string Text_EmptyRoutesCannotBeExported {
            get {
                return ResourceManager.GetString("Text_EmptyRoutesCannotBeExported", resourceCulture);
            }
        }
        
        public static string Text_EnableClipboardMonitor {
            get {
                return ResourceManager.GetString("Text_EnableClipboardMonitor", resourceCulture);
            }
        }
        
        public static string Text_Enabled {
            get {
                return ResourceManager.GetString("Text_Enabled", resourceCulture);
            }
        }
        
        public static string Text_EnableStickyNotesApp {
            get {
                return ResourceManager.GetString("Text_EnableStickyNotesApp", resourceCulture);
            }
        }
        
        public static string Text_End {
            get {
                return ResourceManager.GetString("Text_End", resourceCulture);
            }
        }
        
        public static string Text_EndOfRoute {
            get {
                return ResourceManager.GetString("Text_EndOfRoute", resourceCulture);
            }
        }
        
        public static string Text_EnsureCorrectLicenseKey {
            get {
                return ResourceManager.GetString("Text_EnsureCorrectLicenseKey", resourceCulture);
            }
        }
        
        public static string Text_EnterANickname {
            get {
                return ResourceManager.GetString("Text_EnterANickname", resourceCulture);
            }
        }
        
        public static string Text_EnterEmail {
            get {
                return ResourceManager.GetString("Text_EnterEmail", resourceCulture);
            }
        }
        
        public static string Text_EnterLicenseHere {
            get {
                return ResourceManager.GetString("Text_EnterLicenseHere", resourceCulture);
            }
        }
        
        public static string Text_EnterLocationHere {
            get {
                return ResourceManager.GetString("Text_EnterLocationHere", resourceCulture);
            }
        }
        
        public static string Text_EnterPasssword {
            get {
                return ResourceManager.GetString("Text_EnterPasssword", resourceCulture);
            }
        }
        
        public static string Text_EnterValidLicenseKey {
            get {
                return ResourceManager.GetString("Text_EnterValidLicenseKey", resourceCulture);
            }
        }
        
        public static string Text_Error {
            get {
                return ResourceManager.GetString("Text_Error", resourceCulture);
            }
        }
        
        public static string Text_ExitApplication {
            get {
                return ResourceManager.GetString("Text_ExitApplication", resourceCulture);
            }
        }
        
        public static string Text_ExportBehaviorBaseCamp {
            get {
                return ResourceManager.GetString("Text_ExportBehaviorBaseCamp", resourceCulture);
            }
        }
        
        public static string Text_ExportBehaviorFileSystem {
            get {
                return ResourceManager.GetString("Text_ExportBehaviorFileSystem", resourceCulture);
            }
        }
        
        public static string Text_ExportBehaviorInstantSharing {
            get {
                return ResourceManager.GetString("Text_ExportBehaviorInstantSharing", resourceCulture);
            }
        }
        
        public static string Text_ExportBehaviorScenicWebApp {
            get {
                return ResourceManager.GetString("Text_ExportBehaviorScenicWebApp", resourceCulture);
            }
        }
        
        public static string Text_ExportBehaviorUsbDevice {
            get {
                return ResourceManager.GetString("Text_ExportBehaviorUsbDevice", resourceCulture);
            }
        }
        
        public static string Text_ExportFailed {
            get {
                return ResourceManager.GetString("Text_ExportFailed", resourceCulture);
            }
        }
        
        public static string Text_ExportFinished {
            get {
                return ResourceManager.GetString("Text_ExportFinished", resourceCulture);
            }
        }
        
        public static string Text_Exporting {
            get {
                return ResourceManager.GetString("Text_Exporting", resourceCulture);
            }
        }
        
        public static string Text_ExportingTheRoutesFailed {
            get {
                return ResourceManager.GetString("Text_ExportingTheRoutesFailed", resourceCulture);
            }
        }
        
        public static string Text_ExportMp4Video {
            get {
                return ResourceManager.GetString("Text_ExportMp4Video", resourceCulture);
            }
        }
        
        public static string Text_ExportProvider {
            get {
                return ResourceManager.GetString("Text_ExportProvider", resourceCulture);
            }
        }
        
        public static string Text_ExportRouteOptions {
            get {
                return ResourceManager.GetString("Text_ExportRouteOptions", resourceCulture);
            }
        }
        
        public static string Text_ExportRouteToGpxFile {
            get {
                return ResourceManager.GetString("Text_ExportRouteToGpxFile", resourceCulture);
            }
        }
        
        public static string Text_ExportSettings {
            get {
                return ResourceManager.GetString("Text_ExportSettings", resourceCulture);
            }
        }
        
        public static string Text_ExportShapingPoints {
            get {
                return ResourceManager.GetString("Text_ExportShapingPoints", resourceCulture);
            }
        }
        
        public static string Text_ExportTargetDevice {
            get {
                return ResourceManager.GetString("Text_ExportTargetDevice", resourceCulture);
            }
        }
        
        public static string Text_ExportTargets {
            get {
                return ResourceManager.GetString("Text_ExportTargets", resourceCulture);
            }
        }
        
        public static string Text_ExportToMemoryCard {
            get {
                return ResourceManager.GetString("Text_ExportToMemoryCard", resourceCulture);
            }
        }
        
        public static string Text_ExportTrackAsJPG {
            get {
                return ResourceManager.GetString("Text_ExportTrackAsJPG", resourceCulture);
            }
        }
        
        public static string Text_ExportTracksAsGpxFiles {
            get {
                return ResourceManager.GetString("Text_ExportTracksAsGpxFiles", resourceCulture);
            }
        }
        
        public static string Text_ExportTrackToGpxFile {
            get {
                return ResourceManager.GetString("Text_ExportTrackToGpxFile", resourceCulture);
            }
        }
        
        public static string Text_ExportUnsavedRoutesFailed {
            get {
                return ResourceManager.GetString("Text_ExportUnsavedRoutesFailed", resourceCulture);
            }
        }
        
        public static string Text_FailedToCheckLicenseAndUserData {
            get {
                return ResourceManager.GetString("Text_FailedToCheckLicenseAndUserData", resourceCulture);
            }
        }
        
        public static string Text_FailedToCopyExampleData {
            get {
                return ResourceManager.GetString("Text_FailedToCopyExampleData", resourceCulture);
            }
        }
        
        public static string Text_FailedToCopyTutorials {
            get {
                return ResourceManager.GetString("Text_FailedToCopyTutorials", resourceCulture);
            }
        }
        
        public static string Text_FailedToCreateGpxFile {
            get {
                return ResourceManager.GetString("Text_FailedToCreateGpxFile", resourceCulture);
            }
        }
        
        public static string Text_Faster {
            get {
                return ResourceManager.GetString("Text_Faster", resourceCulture);
            }
        }
        
        public static string Text_Feet {
            get {
                return ResourceManager.GetString("Text_Feet", resourceCulture);
            }
        }
        
        public static string Text_Filename {
            get {
                return ResourceManager.GetString("Text_Filename", resourceCulture);
            }
        }
        
        public static string Text_FilesExported {
            get {
                return ResourceManager.GetString("Text_FilesExported", resourceCulture);
            }
        }
        
        public static string Text_Filesystem {
            get {
                return ResourceManager.GetString("Text_Filesystem", resourceCulture);
            }
        }
        
        public static string Text_Filter {
            get {
                return ResourceManager.GetString("Text_Filter", resourceCulture);
            }
        }
        
        public static string Text_Filter_Pictures {
            get {
                return ResourceManager.GetString("Text_Filter_Pictures", resourceCulture);
            }
        }
        
        public static string Text_FilterBitmapPngBmpAllFiles {
            get {
                return ResourceManager.GetString("Text_FilterBitmapPngBmpAllFiles", resourceCulture);
            }
        }
        
        public static string Text_FilterGPXFilesGpxAllFiles {
            get {
                return ResourceManager.GetString("Text_FilterGPXFilesGpxAllFiles", resourceCulture);
            }
        }
        
        public static string Text_FilterJPGFilesJpgAllFiles {
            get {
                return ResourceManager.GetString("Text_FilterJPGFilesJpgAllFiles", resourceCulture);
            }
        }
        
        public static string Text_FilterRoutingOverlayRovAllFiles {
            get {
                return ResourceManager.GetString("Text_FilterRoutingOverlayRovAllFiles", resourceCulture);
            }
        }
        
        public static string Text_FilterVideoFilesMp4AllFiles {
            get {
                return ResourceManager.GetString("Text_FilterVideoFilesMp4AllFiles", resourceCulture);
            }
        }
        
        public static string Text_FilterWordDocumentDocxAllFiles {
            get {
                return ResourceManager.GetString("Text_FilterWordDocumentDocxAllFiles", resourceCulture);
            }
        }
        
        public static string Text_FindLocations {
            get {
                return ResourceManager.GetString("Text_FindLocations", resourceCulture);
            }
        }
        
        public static string Text_Finish {
            get {
                return ResourceManager.GetString("Text_Finish", resourceCulture);
            }
        }
        
        public static string Text_Flooding {
            get {
                return ResourceManager.GetString("Text_Flooding", resourceCulture);
            }
        }
        
        public static string Text_Fog {
            get {
                return ResourceManager.GetString("Text_Fog", resourceCulture);
            }
        }
        
        public static string Text_FolderGpxNotFoundOnConnectedDevice {
            get {
                return ResourceManager.GetString("Text_FolderGpxNotFoundOnConnectedDevice", resourceCulture);
            }
        }
        
        public static string Text_Foot {
            get {
                return ResourceManager.GetString("Text_Foot", resourceCulture);
            }
        }
        
        public static string Text_FreeEdition {
            get {
                return ResourceManager.GetString("Text_FreeEdition", resourceCulture);
            }
        }
        
        public static string Text_From {
            get {
                return ResourceManager.GetString("Text_From", resourceCulture);
            }
        }
        
        public static string Text_Fuel {
            get {
                return ResourceManager.GetString("Text_Fuel", resourceCulture);
            }
        }
        
        public static string Text_FuelConsumption {
            get {
                return ResourceManager.GetString("Text_FuelConsumption", resourceCulture);
            }
        }
        
        public static string Text_FunctionNotAvailable {
            get {
                return ResourceManager.GetString("Text_FunctionNotAvailable", resourceCulture);
            }
        }
        
        public static string Text_Gasoline {
            get {
                return ResourceManager.GetString("Text_Gasoline", resourceCulture);
            }
        }
        
        public static string Text_GasStation {
            get {
                return ResourceManager.GetString("Text_GasStation", resourceCulture);
            }
        }
        
        public static string Text_GenericGPXDevice {
            get {
                return ResourceManager.GetString("Text_GenericGPXDevice", resourceCulture);
            }
        }
        
        public static string Text_GenericMap {
            get {
                return ResourceManager.GetString("Text_GenericMap", resourceCulture);
            }
        }
        
        public static string Text_GeoCachingIntegration {
            get {
                return ResourceManager.GetString("Text_GeoCachingIntegration", resourceCulture);
            }
        }
        
        public static string Text_GetAccessToken {
            get {
                return ResourceManager.GetString("Text_GetAccessToken", resourceCulture);
            }
        }
        
        public static string Text_GetAProLicenseFromOurShop {
            get {
                return ResourceManager.GetString("Text_GetAProLicenseFromOurShop", resourceCulture);
            }
        }
        
        public static string Text_GetRoadInfo {
            get {
                return ResourceManager.GetString("Text_GetRoadInfo", resourceCulture);
            }
        }
        
        public static string Text_GetRoutingOverlays {
            get {
                return ResourceManager.GetString("Text_GetRoutingOverlays", resourceCulture);
            }
        }
        
        public static string Text_GoogleEarthViewer {
            get {
                return ResourceManager.GetString("Text_GoogleEarthViewer", resourceCulture);
            }
        }
        
        public static string Text_GoogleMapsHybrid {
            get {
                return ResourceManager.GetString("Text_GoogleMapsHybrid", resourceCulture);
            }
        }
        
        public static string Text_GoogleMapsRoad {
            get {
                return ResourceManager.GetString("Text_GoogleMapsRoad", resourceCulture);
            }
        }
        
        public static string Text_GoogleMapsTerrain {
            get {
                return ResourceManager.GetString("Text_GoogleMapsTerrain", resourceCulture);
            }
        }
        
        public static string Text_GoogleMapsViewer {
            get {
                return ResourceManager.GetString("Text_GoogleMapsViewer", resourceCulture);
            }
        }
        
        public static string Text_GoogleTranslator {
            get {
                return ResourceManager.GetString("Text_GoogleTranslator", resourceCulture);
            }
        }
        
        public static string Text_GPIExportToGarminDeviceOrLocalHarddisk {
            get {
                return ResourceManager.GetString("Text_GPIExportToGarminDeviceOrLocalHarddisk", resourceCulture);
            }
        }
        
        public static string Text_GPIExportToGarminDeviceWithGPSBabel {
            get {
                return ResourceManager.GetString("Text_GPIExportToGarminDeviceWithGPSBabel", resourceCulture);
            }
        }
        
        public static string Text_GPIExportToGarminDeviceWitPOILoaderWarningsAlerts {
            get {
                return ResourceManager.GetString("Text_GPIExportToGarminDeviceWitPOILoaderWarningsAlerts", resourceCulture);
            }
        }
        
        public static string Text_GpxExportStarted {
            get {
                return ResourceManager.GetString("Text_GpxExportStarted", resourceCulture);
            }
        }
        
        public static string Text_GpxExportToDevice {
            get {
                return ResourceManager.GetString("Text_GpxExportToDevice", resourceCulture);
            }
        }
        
        public static string Text_GPXExportToLocalHarddiskOrRemovableStorage {
            get {
                return ResourceManager.GetString("Text_GPXExportToLocalHarddiskOrRemovableStorage", resourceCulture);
            }
        }
        
        public static string Text_GrandPrix {
            get {
                return ResourceManager.GetString("Text_GrandPrix", resourceCulture);
            }
        }
        
        public static string Text_GrayscaleMap {
            get {
                return ResourceManager.GetString("Text_GrayscaleMap", resourceCulture);
            }
        }
        
        public static string Text_Hazardous {
            get {
                return ResourceManager.GetString("Text_Hazardous", resourceCulture);
            }
        }
        
        public static string Text_Heading {
            get {
                return ResourceManager.GetString("Text_Heading", resourceCulture);
            }
        }
        
        public static string Text_Height {
            get {
                return ResourceManager.GetString("Text_Height", resourceCulture);
            }
        }
        
        public static string Text_HideAllWarnings {
            get {
                return ResourceManager.GetString("Text_HideAllWarnings", resourceCulture);
            }
        }
        
        public static string Text_HighliteWarningsAsADashedLine {
            get {
                return ResourceManager.GetString("Text_HighliteWarningsAsADashedLine", resourceCulture);
            }
        }
        
        public static string Text_Hiker {
            get {
                return ResourceManager.GetString("Text_Hiker", resourceCulture);
            }
        }
        
        public static string Text_Hiking {
            get {
                return ResourceManager.GetString("Text_Hiking", resourceCulture);
            }
        }
        
        public static string Text_Hint {
            get {
                return ResourceManager.GetString("Text_Hint", resourceCulture);
            }
        }
        
        public static string Text_Hot {
            get {
                return ResourceManager.GetString("Text_Hot", resourceCulture);
            }
        }
        
        public static string Text_Hour {
            get {
                return ResourceManager.GetString("Text_Hour", resourceCulture);
            }
        }
        
        public static string Text_Hours {
            get {
                return ResourceManager.GetString("Text_Hours", resourceCulture);
            }
        }
        
        public static string Text_HowDoWantToHandleTheEmbeddedWaypoints {
            get {
                return ResourceManager.GetString("Text_HowDoWantToHandleTheEmbeddedWaypoints", resourceCulture);
            }
        }
        
        public static string Text_HowToGetStarted {
            get {
                return ResourceManager.GetString("Text_HowToGetStarted", resourceCulture);
            }
        }
        
        public static string Text_HybridMap {
            get {
                return ResourceManager.GetString("Text_HybridMap", resourceCulture);
            }
        }
        
        public static string Text_Hyperlink {
            get {
                return ResourceManager.GetString("Text_Hyperlink", resourceCulture);
            }
        }
        
        public static string Text_Ice {
            get {
                return ResourceManager.GetString("Text_Ice", resourceCulture);
            }
        }
        
        public static string Text_Icon {
            get {
                return ResourceManager.GetString("Text_Icon", resourceCulture);
            }
        }
        
        public static string Text_IDoNotAgree {
            get {
                return ResourceManager.GetString("Text_IDoNotAgree", resourceCulture);
            }
        }
        
        public static string Text_IForgotMyCredentials {
            get {
                return ResourceManager.GetString("Text_IForgotMyCredentials", resourceCulture);
            }
        }
        
        public static string Text_Ignore {
            get {
                return ResourceManager.GetString("Text_Ignore", resourceCulture);
            }
        }
        
        public static string Text_IgnoreAllWaypoints {
            get {
                return ResourceManager.GetString("Text_IgnoreAllWaypoints", resourceCulture);
            }
        }
        
        public static string Text_IgnoreAndDeleteAllWarnings {
            get {
                return ResourceManager.GetString("Text_IgnoreAndDeleteAllWarnings", resourceCulture);
            }
        }
        
        public static string Text_IgnoreHighways {
            get {
                return ResourceManager.GetString("Text_IgnoreHighways", resourceCulture);
            }
        }
        
        public static string Text_IgnoreTrafficAndClosures {
            get {
                return ResourceManager.GetString("Text_IgnoreTrafficAndClosures", resourceCulture);
            }
        }
        
        public static string Text_ImportFailed {
            get {
                return ResourceManager.GetString("Text_ImportFailed", resourceCulture);
            }
        }
        
        public static string Text_ImportFinished {
            get {
                return ResourceManager.GetString("Text_ImportFinished", resourceCulture);
            }
        }
        
        public static string Text_Importing {
            get {
                return ResourceManager.GetString("Text_Importing", resourceCulture);
            }
        }
        
        public static string Text_ImportLicenseData {
            get {
                return ResourceManager.GetString("Text_ImportLicenseData", resourceCulture);
            }
        }
        
        public static string Text_ImportParkingPitches {
            get {
                return ResourceManager.GetString("Text_ImportParkingPitches", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_01 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_01", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_02 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_02", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_03 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_03", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_04 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_04", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_05 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_05", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_06 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_06", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_07 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_07", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_14 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_14", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriod_31 {
            get {
                return ResourceManager.GetString("Text_ImportPeriod_31", resourceCulture);
            }
        }
        
        public static string Text_ImportPeriodAll {
            get {
                return ResourceManager.GetString("Text_ImportPeriodAll", resourceCulture);
            }
        }
        
        public static string Text_ImportRoute {
            get {
                return ResourceManager.GetString("Text_ImportRoute", resourceCulture);
            }
        }
        
        public static string Text_ImportTracks {
            get {
                return ResourceManager.GetString("Text_ImportTracks", resourceCulture);
            }
        }
        
        public static string Text_IncludeGarageRoutingProfilesAndIcons {
            get {
                return ResourceManager.GetString("Text_IncludeGarageRoutingProfilesAndIcons", resourceCulture);
            }
        }
        
        public static string Text_IncludePointOfInterests {
            get {
                return ResourceManager.GetString("Text_IncludePointOfInterests", resourceCulture);
            }
        }
        
        public static string Text_Indefinite {
            get {
                return ResourceManager.GetString("Text_Indefinite", resourceCulture);
            }
        }
        
        public static string Text_Info {
            get {
                return ResourceManager.GetString("Text_Info", resourceCulture);
            }
        }
        
        public static string Text_Information {
            get {
                return ResourceManager.GetString("Text_Information", resourceCulture);
            }
        }
        
        public static string Text_InitalRegistrationPossible {
            get {
                return ResourceManager.GetString("Text_InitalRegistrationPossible", resourceCulture);
            }
        }
        
        public static string Text_InitialRegistrationWasValidBefore {
            get {
                return ResourceManager.GetString("Text_InitialRegistrationWasValidBefore", resourceCulture);
            }
        }
        
        public static string Text_Inspector {
            get {
                return ResourceManager.GetString("Text_Inspector", resourceCulture);
            }
        }
        
        public static string Text_Installed {
            get {
                return ResourceManager.GetString("Text_Installed", resourceCulture);
            }
        }
        
        public static string Text_InstalledAt {
            get {
                return ResourceManager.GetString("Text_InstalledAt", resourceCulture);
            }
        }
        
        public static string Text_InstallingSQLServer2019LocalDBFailed {
            get {
                return ResourceManager.GetString("Text_InstallingSQLServer2019LocalDBFailed", resourceCulture);
            }
        }
        
        public static string Text_InstallParkingPOIsNow {
            get {
                return ResourceManager.GetString("Text_InstallParkingPOIsNow", resourceCulture);
            }
        }
        
        public static string Text_InstantSharing {
            get {
                return ResourceManager.GetString("Text_InstantSharing", resourceCulture);
            }
        }
        
        public static string Text_InstantSharingGoogleDrive {
            get {
                return ResourceManager.GetString("Text_InstantSharingGoogleDrive", resourceCulture);
            }
        }
        
        public static string Text_InstantSharingICloudDrive {
            get {
                return ResourceManager.GetString("Text_InstantSharingICloudDrive", resourceCulture);
            }
        }
        
        public static string Text_InstantSharingOneDrive {
            get {
                return ResourceManager.GetString("Text_InstantSharingOneDrive", resourceCulture);
            }
        }
        
        public static string Text_Invalid {
            get {
                return ResourceManager.GetString("Text_Invalid", resourceCulture);
            }
        }
        
        public static string Text_InvalidFolder {
            get {
                return ResourceManager.GetString("Text_InvalidFolder", resourceCulture);
            }
        }
        
        public static string Text_InvalidRoute {
            get {
                return ResourceManager.GetString("Text_InvalidRoute", resourceCulture);
            }
        }
        
        public static string Text_IsRegisteringSupported {
            get {
                return ResourceManager.GetString("Text_IsRegisteringSupported", resourceCulture);
            }
        }
    }
}
