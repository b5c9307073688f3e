namespace DorsaTia.Properties {
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    public partial class Resources {

        public static string Routing_OfflineCrowFliesNoSingleRegion {
            get {
                return ResourceManager.GetString("Routing_OfflineCrowFliesNoSingleRegion", resourceCulture);
            }
        }

        public static string Routing_OfflineCrowFliesOfferDeclined {
            get {
                return ResourceManager.GetString("Routing_OfflineCrowFliesOfferDeclined", resourceCulture);
            }
        }

        public static string Routing_OfflineCrowFliesWhyTwoRegions {
            get {
                return ResourceManager.GetString("Routing_OfflineCrowFliesWhyTwoRegions", resourceCulture);
            }
        }

        public static string Routing_OfflineEngineUnavailable {
            get {
                return ResourceManager.GetString("Routing_OfflineEngineUnavailable", resourceCulture);
            }
        }

        public static string Routing_OfflineNoMapInstalled {
            get {
                return ResourceManager.GetString("Routing_OfflineNoMapInstalled", resourceCulture);
            }
        }

        public static string Routing_OfflineNoRoadDataForPoints {
            get {
                return ResourceManager.GetString("Routing_OfflineNoRoadDataForPoints", resourceCulture);
            }
        }

        public static string Routing_OfflineOfferDownload {
            get {
                return ResourceManager.GetString("Routing_OfflineOfferDownload", resourceCulture);
            }
        }

        public static string Routing_OfflineOfferDownloadCrossBorder {
            get {
                return ResourceManager.GetString("Routing_OfflineOfferDownloadCrossBorder", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_Action {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_Action", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_AllInsideBox {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_AllInsideBox", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_BoxHint {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_BoxHint", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_PointsOutside {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_PointsOutside", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_Suggestion {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_Suggestion", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_UnknownRegion {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_UnknownRegion", resourceCulture);
            }
        }

        public static string Routing_OfflineOutsideRegion_WayPoint {
            get {
                return ResourceManager.GetString("Routing_OfflineOutsideRegion_WayPoint", resourceCulture);
            }
        }

        public static string Routing_OfflinePackageNotActiveRegion {
            get {
                return ResourceManager.GetString("Routing_OfflinePackageNotActiveRegion", resourceCulture);
            }
        }

        public static string Routing_OfflineRegionInstalledButInsufficient {
            get {
                return ResourceManager.GetString("Routing_OfflineRegionInstalledButInsufficient", resourceCulture);
            }
        }

        public static string Routing_OfflineSnapDisabled {
            get {
                return ResourceManager.GetString("Routing_OfflineSnapDisabled", resourceCulture);
            }
        }

        public static string Routing_OfflineSnapDisabledHint {
            get {
                return ResourceManager.GetString("Routing_OfflineSnapDisabledHint", resourceCulture);
            }
        }

        public static string Routing_PreferenceBalanced {
            get {
                return ResourceManager.GetString("Routing_PreferenceBalanced", resourceCulture);
            }
        }

        public static string Routing_PreferenceFast {
            get {
                return ResourceManager.GetString("Routing_PreferenceFast", resourceCulture);
            }
        }

        public static string Routing_PreferenceManual {
            get {
                return ResourceManager.GetString("Routing_PreferenceManual", resourceCulture);
            }
        }

        public static string Routing_PreferenceTime {
            get {
                return ResourceManager.GetString("Routing_PreferenceTime", resourceCulture);
            }
        }

        public static string Routing_PreferenceWinding {
            get {
                return ResourceManager.GetString("Routing_PreferenceWinding", resourceCulture);
            }
        }

        public static string Routing_PreferenceWindingnessHigh {
            get {
                return ResourceManager.GetString("Routing_PreferenceWindingnessHigh", resourceCulture);
            }
        }

        public static string Routing_PreferenceWindingnessLow {
            get {
                return ResourceManager.GetString("Routing_PreferenceWindingnessLow", resourceCulture);
            }
        }

        public static string Routing_PreferenceWindingnessNormal {
            get {
                return ResourceManager.GetString("Routing_PreferenceWindingnessNormal", resourceCulture);
            }
        }

        public static string Routing_RouteDoesNotMatchWayPoints {
            get {
                return ResourceManager.GetString("Routing_RouteDoesNotMatchWayPoints", resourceCulture);
            }
        }

        public static string Routing_SegmentTooShort {
            get {
                return ResourceManager.GetString("Routing_SegmentTooShort", resourceCulture);
            }
        }

        public static string Routing_WayPointBridgedToRoute_Hint {
            get {
                return ResourceManager.GetString("Routing_WayPointBridgedToRoute_Hint", resourceCulture);
            }
        }

        public static string Routing_WayPointBridgedToRouteEnd {
            get {
                return ResourceManager.GetString("Routing_WayPointBridgedToRouteEnd", resourceCulture);
            }
        }

        public static string Routing_WayPointBridgedToRouteStart {
            get {
                return ResourceManager.GetString("Routing_WayPointBridgedToRouteStart", resourceCulture);
            }
        }

        public static string Routing_WayPointNotOnCalculatedRoute {
            get {
                return ResourceManager.GetString("Routing_WayPointNotOnCalculatedRoute", resourceCulture);
            }
        }

        public static string Routing_WayPointNotOnCalculatedRoute_Hint {
            get {
                return ResourceManager.GetString("Routing_WayPointNotOnCalculatedRoute_Hint", resourceCulture);
            }
        }

        public static string RoutingAvoidsAllowHighwaysFerriesTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsAllowHighwaysFerriesTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsFerries {
            get {
                return ResourceManager.GetString("RoutingAvoidsFerries", resourceCulture);
            }
        }

        public static string RoutingAvoidsFerriesTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsFerriesTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsHighways {
            get {
                return ResourceManager.GetString("RoutingAvoidsHighways", resourceCulture);
            }
        }

        public static string RoutingAvoidsHighwaysFerries {
            get {
                return ResourceManager.GetString("RoutingAvoidsHighwaysFerries", resourceCulture);
            }
        }

        public static string RoutingAvoidsHighwaysFerriesTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsHighwaysFerriesTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsHighwaysTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsHighwaysTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsMinimizedHighways {
            get {
                return ResourceManager.GetString("RoutingAvoidsMinimizedHighways", resourceCulture);
            }
        }

        public static string RoutingAvoidsMinimizedHighwaysTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsMinimizedHighwaysTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsMinimizedHighwaysTollsAvoidFerries {
            get {
                return ResourceManager.GetString("RoutingAvoidsMinimizedHighwaysTollsAvoidFerries", resourceCulture);
            }
        }

        public static string RoutingAvoidsMinimizedTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsMinimizedTolls", resourceCulture);
            }
        }

        public static string RoutingAvoidsTolls {
            get {
                return ResourceManager.GetString("RoutingAvoidsTolls", resourceCulture);
            }
        }

        public static string RoutingDistanceUnitKilometer {
            get {
                return ResourceManager.GetString("RoutingDistanceUnitKilometer", resourceCulture);
            }
        }

        public static string RoutingDistanceUnitMile {
            get {
                return ResourceManager.GetString("RoutingDistanceUnitMile", resourceCulture);
            }
        }

        public static string RoutingOptimizeAlternatives {
            get {
                return ResourceManager.GetString("RoutingOptimizeAlternatives", resourceCulture);
            }
        }

        public static string RoutingOptimizeDistance {
            get {
                return ResourceManager.GetString("RoutingOptimizeDistance", resourceCulture);
            }
        }

        public static string RoutingOptimizeEco {
            get {
                return ResourceManager.GetString("RoutingOptimizeEco", resourceCulture);
            }
        }

        public static string RoutingOptimizeFastest {
            get {
                return ResourceManager.GetString("RoutingOptimizeFastest", resourceCulture);
            }
        }

        public static string RoutingOptimizeAllanex {
            get {
                return ResourceManager.GetString("RoutingOptimizeAllanex", resourceCulture);
            }
        }

        public static string RoutingOptimizeScenic {
            get {
                return ResourceManager.GetString("RoutingOptimizeScenic", resourceCulture);
            }
        }

        public static string RoutingOptimizeShortest {
            get {
                return ResourceManager.GetString("RoutingOptimizeShortest", resourceCulture);
            }
        }

        public static string RoutingOptimizeStandard {
            get {
                return ResourceManager.GetString("RoutingOptimizeStandard", resourceCulture);
            }
        }

        public static string RoutingOptimizeThrilling {
            get {
                return ResourceManager.GetString("RoutingOptimizeThrilling", resourceCulture);
            }
        }

        public static string RoutingOptimizeTime {
            get {
                return ResourceManager.GetString("RoutingOptimizeTime", resourceCulture);
            }
        }

        public static string RoutingOptimizeTimeAvoidClosures {
            get {
                return ResourceManager.GetString("RoutingOptimizeTimeAvoidClosures", resourceCulture);
            }
        }

        public static string RoutingOptimizeTimeWithTraffic {
            get {
                return ResourceManager.GetString("RoutingOptimizeTimeWithTraffic", resourceCulture);
            }
        }

        public static string RoutingProgress_CalculatingRoute {
            get {
                return ResourceManager.GetString("RoutingProgress_CalculatingRoute", resourceCulture);
            }
        }

        public static string RoutingProgress_CalculatingSegment {
            get {
                return ResourceManager.GetString("RoutingProgress_CalculatingSegment", resourceCulture);
            }
        }

        public static string RoutingResult_Fail {
            get {
                return ResourceManager.GetString("RoutingResult_Fail", resourceCulture);
            }
        }

        public static string RoutingResult_NoAutorized {
            get {
                return ResourceManager.GetString("RoutingResult_NoAutorized", resourceCulture);
            }
        }

        public static string RoutingResult_NoRouteFound {
            get {
                return ResourceManager.GetString("RoutingResult_NoRouteFound", resourceCulture);
            }
        }

        public static string RoutingResult_WithErrors {
            get {
                return ResourceManager.GetString("RoutingResult_WithErrors", resourceCulture);
            }
        }

        public static string RoutingTravelModeAsTheCrowFlies {
            get {
                return ResourceManager.GetString("RoutingTravelModeAsTheCrowFlies", resourceCulture);
            }
        }

        public static string RoutingTravelModeBicycle {
            get {
                return ResourceManager.GetString("RoutingTravelModeBicycle", resourceCulture);
            }
        }

        public static string RoutingTravelModeBus {
            get {
                return ResourceManager.GetString("RoutingTravelModeBus", resourceCulture);
            }
        }

        public static string RoutingTravelModeCar {
            get {
                return ResourceManager.GetString("RoutingTravelModeCar", resourceCulture);
            }
        }

        public static string RoutingTravelModeDriving {
            get {
                return ResourceManager.GetString("RoutingTravelModeDriving", resourceCulture);
            }
        }

        public static string RoutingTravelModeHiking {
            get {
                return ResourceManager.GetString("RoutingTravelModeHiking", resourceCulture);
            }
        }

        public static string RoutingTravelModeMotorcycle {
            get {
                return ResourceManager.GetString("RoutingTravelModeMotorcycle", resourceCulture);
            }
        }

        public static string RoutingTravelModeMountainBike {
            get {
                return ResourceManager.GetString("RoutingTravelModeMountainBike", resourceCulture);
            }
        }

        public static string RoutingTravelModePedestrian {
            get {
                return ResourceManager.GetString("RoutingTravelModePedestrian", resourceCulture);
            }
        }

        public static string RoutingTravelModeRacingBike {
            get {
                return ResourceManager.GetString("RoutingTravelModeRacingBike", resourceCulture);
            }
        }

        public static string RoutingTravelModeScooter {
            get {
                return ResourceManager.GetString("RoutingTravelModeScooter", resourceCulture);
            }
        }

        public static string RoutingTravelModeSmallTruck {
            get {
                return ResourceManager.GetString("RoutingTravelModeSmallTruck", resourceCulture);
            }
        }

        public static string RoutingTravelModeTransit {
            get {
                return ResourceManager.GetString("RoutingTravelModeTransit", resourceCulture);
            }
        }

        public static string RoutingTravelModeTruck {
            get {
                return ResourceManager.GetString("RoutingTravelModeTruck", resourceCulture);
            }
        }

        public static string RoutingTravelModeVan {
            get {
                return ResourceManager.GetString("RoutingTravelModeVan", resourceCulture);
            }
        }

        public static string RoutingTravelModeWalking {
            get {
                return ResourceManager.GetString("RoutingTravelModeWalking", resourceCulture);
            }
        }

        public static string Settings_ActionButtonCompact {
            get {
                return ResourceManager.GetString("Settings_ActionButtonCompact", resourceCulture);
            }
        }

        public static string Settings_ActionButtonLarge {
            get {
                return ResourceManager.GetString("Settings_ActionButtonLarge", resourceCulture);
            }
        }

        public static string Settings_ActionButtonLarger {
            get {
                return ResourceManager.GetString("Settings_ActionButtonLarger", resourceCulture);
            }
        }

        public static string Settings_ActionButtonSizeLabel {
            get {
                return ResourceManager.GetString("Settings_ActionButtonSizeLabel", resourceCulture);
            }
        }

        public static string Settings_ActionButtonSmall {
            get {
                return ResourceManager.GetString("Settings_ActionButtonSmall", resourceCulture);
            }
        }

        public static string Settings_ActionButtonStandard {
            get {
                return ResourceManager.GetString("Settings_ActionButtonStandard", resourceCulture);
            }
        }

        public static string Settings_AnimationSpeed {
            get {
                return ResourceManager.GetString("Settings_AnimationSpeed", resourceCulture);
            }
        }

        public static string Settings_Bitrate {
            get {
                return ResourceManager.GetString("Settings_Bitrate", resourceCulture);
            }
        }

        public static string Settings_BitrateMax {
            get {
                return ResourceManager.GetString("Settings_BitrateMax", resourceCulture);
            }
        }

        public static string Settings_Buffersize {
            get {
                return ResourceManager.GetString("Settings_Buffersize", resourceCulture);
            }
        }

        public static string Settings_ButtonFFMPEG {
            get {
                return ResourceManager.GetString("Settings_ButtonFFMPEG", resourceCulture);
            }
        }

        public static string Settings_ButtonTestTool {
            get {
                return ResourceManager.GetString("Settings_ButtonTestTool", resourceCulture);
            }
        }

        public static string Settings_ChangeLanguageMessage {
            get {
                return ResourceManager.GetString("Settings_ChangeLanguageMessage", resourceCulture);
            }
        }

        public static string Settings_ChangeLanguageTitle {
            get {
                return ResourceManager.GetString("Settings_ChangeLanguageTitle", resourceCulture);
            }
        }

        public static string Settings_Conversions {
            get {
                return ResourceManager.GetString("Settings_Conversions", resourceCulture);
            }
        }

        public static string Settings_CurrentTrack {
            get {
                return ResourceManager.GetString("Settings_CurrentTrack", resourceCulture);
            }
        }

        public static string Settings_CustomRoutePointColors {
            get {
                return ResourceManager.GetString("Settings_CustomRoutePointColors", resourceCulture);
            }
        }

        public static string Settings_Device {
            get {
                return ResourceManager.GetString("Settings_Device", resourceCulture);
            }
        }

        public static string Settings_DeviceAutoDetect {
            get {
                return ResourceManager.GetString("Settings_DeviceAutoDetect", resourceCulture);
            }
        }

        public static string Settings_DeviceLaunchAutoDetection {
            get {
                return ResourceManager.GetString("Settings_DeviceLaunchAutoDetection", resourceCulture);
            }
        }

        public static string Settings_DeviceTemplate {
            get {
                return ResourceManager.GetString("Settings_DeviceTemplate", resourceCulture);
            }
        }

        public static string Settings_DistanceUnitKM {
            get {
                return ResourceManager.GetString("Settings_DistanceUnitKM", resourceCulture);
            }
        }

        public static string Settings_DistanceUnitMI {
            get {
                return ResourceManager.GetString("Settings_DistanceUnitMI", resourceCulture);
            }
        }

        public static string Settings_DownloadFFMPEG {
            get {
                return ResourceManager.GetString("Settings_DownloadFFMPEG", resourceCulture);
            }
        }

        public static string Settings_DownloadTestTool {
            get {
                return ResourceManager.GetString("Settings_DownloadTestTool", resourceCulture);
            }
        }

        public static string Settings_EBooksTitle {
            get {
                return ResourceManager.GetString("Settings_EBooksTitle", resourceCulture);
            }
        }

        public static string Settings_ExportRoutesToDevice {
            get {
                return ResourceManager.GetString("Settings_ExportRoutesToDevice", resourceCulture);
            }
        }

        public static string Settings_ExportRoutesToDevice_GPX {
            get {
                return ResourceManager.GetString("Settings_ExportRoutesToDevice_GPX", resourceCulture);
            }
        }

        public static string Settings_ExportRoutesToDevice_GPX_ITN {
            get {
                return ResourceManager.GetString("Settings_ExportRoutesToDevice_GPX_ITN", resourceCulture);
            }
        }

        public static string Settings_ExportRoutesToDevice_ITN {
            get {
                return ResourceManager.GetString("Settings_ExportRoutesToDevice_ITN", resourceCulture);
            }
        }

        public static string Settings_Framerate {
            get {
                return ResourceManager.GetString("Settings_Framerate", resourceCulture);
            }
        }

        public static string Settings_GeneralSettings {
            get {
                return ResourceManager.GetString("Settings_GeneralSettings", resourceCulture);
            }
        }

        public static string Settings_GeneratedRoundTrip {
            get {
                return ResourceManager.GetString("Settings_GeneratedRoundTrip", resourceCulture);
            }
        }

        public static string Settings_GpxExport {
            get {
                return ResourceManager.GetString("Settings_GpxExport", resourceCulture);
            }
        }

        public static string Settings_GpxFolder {
            get {
                return ResourceManager.GetString("Settings_GpxFolder", resourceCulture);
            }
        }

        public static string Settings_GpxImport {
            get {
                return ResourceManager.GetString("Settings_GpxImport", resourceCulture);
            }
        }

        public static string Settings_ImportExport {
            get {
                return ResourceManager.GetString("Settings_ImportExport", resourceCulture);
            }
        }

        public static string Settings_JpgExport {
            get {
                return ResourceManager.GetString("Settings_JpgExport", resourceCulture);
            }
        }

        public static string Settings_Language {
            get {
                return ResourceManager.GetString("Settings_Language", resourceCulture);
            }
        }

        public static string Settings_LicenseKey {
            get {
                return ResourceManager.GetString("Settings_LicenseKey", resourceCulture);
            }
        }

        public static string Settings_LocalCache {
            get {
                return ResourceManager.GetString("Settings_LocalCache", resourceCulture);
            }
        }

        public static string Settings_LocalCacheCleanup {
            get {
                return ResourceManager.GetString("Settings_LocalCacheCleanup", resourceCulture);
            }
        }

        public static string Settings_LocalCacheCleanupFinished {
            get {
                return ResourceManager.GetString("Settings_LocalCacheCleanupFinished", resourceCulture);
            }
        }

        public static string Settings_LocationServices {
            get {
                return ResourceManager.GetString("Settings_LocationServices", resourceCulture);
            }
        }

        public static string Settings_LocationServicesMyLocation {
            get {
                return ResourceManager.GetString("Settings_LocationServicesMyLocation", resourceCulture);
            }
        }

        public static string Settings_LocationServicesNo {
            get {
                return ResourceManager.GetString("Settings_LocationServicesNo", resourceCulture);
            }
        }

        public static string Settings_LocationServicesYes {
            get {
                return ResourceManager.GetString("Settings_LocationServicesYes", resourceCulture);
            }
        }

        public static string Settings_MeasurementUnits {
            get {
                return ResourceManager.GetString("Settings_MeasurementUnits", resourceCulture);
            }
        }

        public static string Settings_Mp4Export {
            get {
                return ResourceManager.GetString("Settings_Mp4Export", resourceCulture);
            }
        }

        public static string Settings_OfflineMaps {
            get {
                return ResourceManager.GetString("Settings_OfflineMaps", resourceCulture);
            }
        }

        public static string Settings_Question {
            get {
                return ResourceManager.GetString("Settings_Question", resourceCulture);
            }
        }

        public static string Settings_ReceiverEmail {
            get {
                return ResourceManager.GetString("Settings_ReceiverEmail", resourceCulture);
            }
        }

        public static string Settings_Route {
            get {
                return ResourceManager.GetString("Settings_Route", resourceCulture);
            }
        }

        public static string Settings_RouteTrack {
            get {
                return ResourceManager.GetString("Settings_RouteTrack", resourceCulture);
            }
        }

        public static string Settings_Routing {
            get {
                return ResourceManager.GetString("Settings_Routing", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_10 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_10", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_100 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_100", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_16 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_16", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_22 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_22", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_256 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_256", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_29 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_29", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_49 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_49", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_50 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_50", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_512 {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_512", resourceCulture);
            }
        }

        public static string Settings_RoutingTrackConversion_KeepAll {
            get {
                return ResourceManager.GetString("Settings_RoutingTrackConversion_KeepAll", resourceCulture);
            }
        }

        public static string Settings_ScreenshotFolder {
            get {
                return ResourceManager.GetString("Settings_ScreenshotFolder", resourceCulture);
            }
        }

        public static string Settings_ScreenshotImport {
            get {
                return ResourceManager.GetString("Settings_ScreenshotImport", resourceCulture);
            }
        }

        public static string Settings_SenderEmail {
            get {
                return ResourceManager.GetString("Settings_SenderEmail", resourceCulture);
            }
        }

        public static string Settings_Settings {
            get {
                return ResourceManager.GetString("Settings_Settings", resourceCulture);
            }
        }

        public static string Settings_ShapingAuto {
            get {
                return ResourceManager.GetString("Settings_ShapingAuto", resourceCulture);
            }
        }

        public static string Settings_ShapingDisabled {
            get {
                return ResourceManager.GetString("Settings_ShapingDisabled", resourceCulture);
            }
        }

        public static string Settings_ShapingManual {
            get {
                return ResourceManager.GetString("Settings_ShapingManual", resourceCulture);
            }
        }

        public static string Settings_Sharing {
            get {
                return ResourceManager.GetString("Settings_Sharing", resourceCulture);
            }
        }

        public static string Settings_StillImageEnd {
            get {
                return ResourceManager.GetString("Settings_StillImageEnd", resourceCulture);
            }
        }

        public static string Settings_StillImageStart {
            get {
                return ResourceManager.GetString("Settings_StillImageStart", resourceCulture);
            }
        }

        public static string Settings_StoreButtonContent {
            get {
                return ResourceManager.GetString("Settings_StoreButtonContent", resourceCulture);
            }
        }

        public static string Settings_StoreLabel {
            get {
                return ResourceManager.GetString("Settings_StoreLabel", resourceCulture);
            }
        }

        public static string Settings_StoreTitle {
            get {
                return ResourceManager.GetString("Settings_StoreTitle", resourceCulture);
            }
        }

        public static string Settings_StreetviewLabel {
            get {
                return ResourceManager.GetString("Settings_StreetviewLabel", resourceCulture);
            }
        }

        public static string Settings_StreetviewModifiyRegistry {
            get {
                return ResourceManager.GetString("Settings_StreetviewModifiyRegistry", resourceCulture);
            }
        }

        public static string Settings_StreetviewTitle {
            get {
                return ResourceManager.GetString("Settings_StreetviewTitle", resourceCulture);
            }
        }

        public static string Settings_SupportedDevice {
            get {
                return ResourceManager.GetString("Settings_SupportedDevice", resourceCulture);
            }
        }

        public static string Settings_Symbol {
            get {
                return ResourceManager.GetString("Settings_Symbol", resourceCulture);
            }
        }

        public static string Settings_Track {
            get {
                return ResourceManager.GetString("Settings_Track", resourceCulture);
            }
        }

        public static string Settings_TrackAnimation {
            get {
                return ResourceManager.GetString("Settings_TrackAnimation", resourceCulture);
            }
        }

        public static string Settings_TrackColoringLabel {
            get {
                return ResourceManager.GetString("Settings_TrackColoringLabel", resourceCulture);
            }
        }

        public static string Settings_UseTrackColoring {
            get {
                return ResourceManager.GetString("Settings_UseTrackColoring", resourceCulture);
            }
        }

        public static string Settings_VersionInfo {
            get {
                return ResourceManager.GetString("Settings_VersionInfo", resourceCulture);
            }
        }

        public static string Settings_VideoRendering {
            get {
                return ResourceManager.GetString("Settings_VideoRendering", resourceCulture);
            }
        }

        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }

        public static string Share_Clipboard {
            get {
                return ResourceManager.GetString("Share_Clipboard", resourceCulture);
            }
        }

        public static string Share_Email {
            get {
                return ResourceManager.GetString("Share_Email", resourceCulture);
            }
        }

        public static string Share_ExportRoute {
            get {
                return ResourceManager.GetString("Share_ExportRoute", resourceCulture);
            }
        }

        public static string Share_ExportTrack {
            get {
                return ResourceManager.GetString("Share_ExportTrack", resourceCulture);
            }
        }

        public static string Share_ExportTracks {
            get {
                return ResourceManager.GetString("Share_ExportTracks", resourceCulture);
            }
        }

        public static string Share_Jpg {
            get {
                return ResourceManager.GetString("Share_Jpg", resourceCulture);
            }
        }

        public static string Share_SendToDevice {
            get {
                return ResourceManager.GetString("Share_SendToDevice", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_ActionButtons {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_ActionButtons", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_AnimatesTheCurrentTrackOrRoute {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_AnimatesTheCurrentTrackOrRoute", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_CentersSelectedItemOnTheMap {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_CentersSelectedItemOnTheMap", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_DisplaysInfosOfTracksOrRoutes {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_DisplaysInfosOfTracksOrRoutes", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_DisplaysTheTrackOrRouteAnalysis {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_DisplaysTheTrackOrRouteAnalysis", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_EditsTheCurrentTrackOrRoute {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_EditsTheCurrentTrackOrRoute", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_NavigatesThroughTracksOrRoutes {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_NavigatesThroughTracksOrRoutes", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_OpensTheSettingsDialog {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_OpensTheSettingsDialog", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_ReducesTheTrackpointsBy50 {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_ReducesTheTrackpointsBy50", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_RendersMP4VideoFormSelectedTrack {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_RendersMP4VideoFormSelectedTrack", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_SetsTheLineOpacity {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_SetsTheLineOpacity", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_SetsTheLineWidth {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_SetsTheLineWidth", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_SwitchesPOIsOnOff {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_SwitchesPOIsOnOff", resourceCulture);
            }
        }

        public static string StartPageActionButtonsView_SwitchesPushpinsOnOff {
            get {
                return ResourceManager.GetString("StartPageActionButtonsView_SwitchesPushpinsOnOff", resourceCulture);
            }
        }
    }
}
