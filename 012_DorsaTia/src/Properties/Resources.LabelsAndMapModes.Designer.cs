namespace DorsaTia.Properties {
    public partial class Resources {
        public static string Label_AdditionalDataThatCanBeImportedAlso {
            get {
                return ResourceManager.GetString("Label_AdditionalDataThatCanBeImportedAlso", resourceCulture);
            }
        }
        public static string Label_AlarmDistance {
            get {
                return ResourceManager.GetString("Label_AlarmDistance", resourceCulture);
            }
        }
        public static string Label_Alert {
            get {
                return ResourceManager.GetString("Label_Alert", resourceCulture);
            }
        }
        public static string Label_ApproximateDistance {
            get {
                return ResourceManager.GetString("Label_ApproximateDistance", resourceCulture);
            }
        }
        public static string Label_Author {
            get {
                return ResourceManager.GetString("Label_Author", resourceCulture);
            }
        }
        public static string Label_AutoShapingGarmin {
            get {
                return ResourceManager.GetString("Label_AutoShapingGarmin", resourceCulture);
            }
        }
        public static string Label_AverageDrivingSpeed {
            get {
                return ResourceManager.GetString("Label_AverageDrivingSpeed", resourceCulture);
            }
        }
        public static string Label_Avoids {
            get {
                return ResourceManager.GetString("Label_Avoids", resourceCulture);
            }
        }
        public static string Label_Category {
            get {
                return ResourceManager.GetString("Label_Category", resourceCulture);
            }
        }
        public static string Label_CleanupAll {
            get {
                return ResourceManager.GetString("Label_CleanupAll", resourceCulture);
            }
        }
        public static string Label_CleanupHashtags {
            get {
                return ResourceManager.GetString("Label_CleanupHashtags", resourceCulture);
            }
        }
        public static string Label_ClickHereToOpenTheOnlineHelp {
            get {
                return ResourceManager.GetString("Label_ClickHereToOpenTheOnlineHelp", resourceCulture);
            }
        }
        public static string Label_Cockpit {
            get {
                return ResourceManager.GetString("Label_Cockpit", resourceCulture);
            }
        }
        public static string Label_ColorWidth {
            get {
                return ResourceManager.GetString("Label_ColorWidth", resourceCulture);
            }
        }
        public static string Label_ConnectDevice {
            get {
                return ResourceManager.GetString("Label_ConnectDevice", resourceCulture);
            }
        }
        public static string Label_Countries {
            get {
                return ResourceManager.GetString("Label_Countries", resourceCulture);
            }
        }
        public static string Label_CurrentName {
            get {
                return ResourceManager.GetString("Label_CurrentName", resourceCulture);
            }
        }
        public static string Label_CurrentRoute {
            get {
                return ResourceManager.GetString("Label_CurrentRoute", resourceCulture);
            }
        }
        public static string Label_CurrentValue {
            get {
                return ResourceManager.GetString("Label_CurrentValue", resourceCulture);
            }
        }
        public static string Label_DataFormat {
            get {
                return ResourceManager.GetString("Label_DataFormat", resourceCulture);
            }
        }
        public static string Label_DateTime {
            get {
                return ResourceManager.GetString("Label_DateTime", resourceCulture);
            }
        }
        public static string Label_DirectoryName {
            get {
                return ResourceManager.GetString("Label_DirectoryName", resourceCulture);
            }
        }
        public static string Label_Distance {
            get {
                return ResourceManager.GetString("Label_Distance", resourceCulture);
            }
        }
        public static string Label_DrivingSpeed {
            get {
                return ResourceManager.GetString("Label_DrivingSpeed", resourceCulture);
            }
        }
        public static string Label_ElevationProfile {
            get {
                return ResourceManager.GetString("Label_ElevationProfile", resourceCulture);
            }
        }
        public static string Label_Email {
            get {
                return ResourceManager.GetString("Label_Email", resourceCulture);
            }
        }
        public static string Label_ExportProcedure {
            get {
                return ResourceManager.GetString("Label_ExportProcedure", resourceCulture);
            }
        }
        public static string Label_ExportTool {
            get {
                return ResourceManager.GetString("Label_ExportTool", resourceCulture);
            }
        }
        public static string Label_Famerate {
            get {
                return ResourceManager.GetString("Label_Famerate", resourceCulture);
            }
        }
        public static string Label_Favorites {
            get {
                return ResourceManager.GetString("Label_Favorites", resourceCulture);
            }
        }
        public static string Label_Files {
            get {
                return ResourceManager.GetString("Label_Files", resourceCulture);
            }
        }
        public static string Label_FreezeFrames {
            get {
                return ResourceManager.GetString("Label_FreezeFrames", resourceCulture);
            }
        }
        public static string Label_From {
            get {
                return ResourceManager.GetString("Label_From", resourceCulture);
            }
        }
        public static string Label_Fullscreen {
            get {
                return ResourceManager.GetString("Label_Fullscreen", resourceCulture);
            }
        }
        public static string Label_Garage {
            get {
                return ResourceManager.GetString("Label_Garage", resourceCulture);
            }
        }
        public static string Label_GPXImportDirectory {
            get {
                return ResourceManager.GetString("Label_GPXImportDirectory", resourceCulture);
            }
        }
        public static string Label_Hashtags {
            get {
                return ResourceManager.GetString("Label_Hashtags", resourceCulture);
            }
        }
        public static string Label_Heading {
            get {
                return ResourceManager.GetString("Label_Heading", resourceCulture);
            }
        }
        public static string Label_Icons {
            get {
                return ResourceManager.GetString("Label_Icons", resourceCulture);
            }
        }
        public static string Label_IconSize {
            get {
                return ResourceManager.GetString("Label_IconSize", resourceCulture);
            }
        }
        public static string Label_ImportActiveItems {
            get {
                return ResourceManager.GetString("Label_ImportActiveItems", resourceCulture);
            }
        }
        public static string Label_ImportDatabaseItems {
            get {
                return ResourceManager.GetString("Label_ImportDatabaseItems", resourceCulture);
            }
        }
        public static string Label_ImportExport {
            get {
                return ResourceManager.GetString("Label_ImportExport", resourceCulture);
            }
        }
        public static string Label_IndividualNumberOfRoutePoints {
            get {
                return ResourceManager.GetString("Label_IndividualNumberOfRoutePoints", resourceCulture);
            }
        }
        public static string Label_InsertAsNewElement {
            get {
                return ResourceManager.GetString("Label_InsertAsNewElement", resourceCulture);
            }
        }
        public static string Label_Kakimeter {
            get {
                return ResourceManager.GetString("Label_Kakimeter", resourceCulture);
            }
        }
        public static string Label_Allanex {
            get {
                return ResourceManager.GetString("Label_Allanex", resourceCulture);
            }
        }
        public static string Label_KnownDevices {
            get {
                return ResourceManager.GetString("Label_KnownDevices", resourceCulture);
            }
        }
        public static string Label_LicenseKey {
            get {
                return ResourceManager.GetString("Label_LicenseKey", resourceCulture);
            }
        }
        public static string Label_ManualSplitting {
            get {
                return ResourceManager.GetString("Label_ManualSplitting", resourceCulture);
            }
        }
        public static string Label_MapBounds {
            get {
                return ResourceManager.GetString("Label_MapBounds", resourceCulture);
            }
        }
        public static string Label_MapMode {
            get {
                return ResourceManager.GetString("Label_MapMode", resourceCulture);
            }
        }
        public static string Label_MapSymbol {
            get {
                return ResourceManager.GetString("Label_MapSymbol", resourceCulture);
            }
        }
        public static string Label_MaximumNumber {
            get {
                return ResourceManager.GetString("Label_MaximumNumber", resourceCulture);
            }
        }
        public static string Label_MemoryCard {
            get {
                return ResourceManager.GetString("Label_MemoryCard", resourceCulture);
            }
        }
        public static string Label_ModifiedAt {
            get {
                return ResourceManager.GetString("Label_ModifiedAt", resourceCulture);
            }
        }
        public static string Label_ModifyElevation {
            get {
                return ResourceManager.GetString("Label_ModifyElevation", resourceCulture);
            }
        }
        public static string Label_ModifyTime {
            get {
                return ResourceManager.GetString("Label_ModifyTime", resourceCulture);
            }
        }
        public static string Label_Name {
            get {
                return ResourceManager.GetString("Label_Name", resourceCulture);
            }
        }
        public static string Label_NameOfNewFavorite {
            get {
                return ResourceManager.GetString("Label_NameOfNewFavorite", resourceCulture);
            }
        }
        public static string Label_NewName {
            get {
                return ResourceManager.GetString("Label_NewName", resourceCulture);
            }
        }
        public static string Label_NewValue {
            get {
                return ResourceManager.GetString("Label_NewValue", resourceCulture);
            }
        }
        public static string Label_Nickname {
            get {
                return ResourceManager.GetString("Label_Nickname", resourceCulture);
            }
        }
        public static string Label_Number {
            get {
                return ResourceManager.GetString("Label_Number", resourceCulture);
            }
        }
        public static string Label_Optimizations {
            get {
                return ResourceManager.GetString("Label_Optimizations", resourceCulture);
            }
        }
        public static string Label_ParentDirectory {
            get {
                return ResourceManager.GetString("Label_ParentDirectory", resourceCulture);
            }
        }
        public static string Label_Password {
            get {
                return ResourceManager.GetString("Label_Password", resourceCulture);
            }
        }
        public static string Label_Playtime {
            get {
                return ResourceManager.GetString("Label_Playtime", resourceCulture);
            }
        }
        public static string Label_POIIcons {
            get {
                return ResourceManager.GetString("Label_POIIcons", resourceCulture);
            }
        }
        public static string Label_POILoaderFolder {
            get {
                return ResourceManager.GetString("Label_POILoaderFolder", resourceCulture);
            }
        }
        public static string Label_Points {
            get {
                return ResourceManager.GetString("Label_Points", resourceCulture);
            }
        }
        public static string Label_POIRoutingType {
            get {
                return ResourceManager.GetString("Label_POIRoutingType", resourceCulture);
            }
        }
        public static string Label_POIs {
            get {
                return ResourceManager.GetString("Label_POIs", resourceCulture);
            }
        }
        public static string Label_Preferences {
            get {
                return ResourceManager.GetString("Label_Preferences", resourceCulture);
            }
        }
        public static string Label_Prefix {
            get {
                return ResourceManager.GetString("Label_Prefix", resourceCulture);
            }
        }
        public static string Label_Preview {
            get {
                return ResourceManager.GetString("Label_Preview", resourceCulture);
            }
        }
        public static string Label_RouteConversion {
            get {
                return ResourceManager.GetString("Label_RouteConversion", resourceCulture);
            }
        }
        public static string Label_RouteDisplay {
            get {
                return ResourceManager.GetString("Label_RouteDisplay", resourceCulture);
            }
        }
        public static string Label_RouteExport {
            get {
                return ResourceManager.GetString("Label_RouteExport", resourceCulture);
            }
        }
        public static string Label_RouteVersion {
            get {
                return ResourceManager.GetString("Label_RouteVersion", resourceCulture);
            }
        }
        public static string Label_RoutingProfiles {
            get {
                return ResourceManager.GetString("Label_RoutingProfiles", resourceCulture);
            }
        }
        public static string Label_RoutingType {
            get {
                return ResourceManager.GetString("Label_RoutingType", resourceCulture);
            }
        }
        public static string Label_Screenshots {
            get {
                return ResourceManager.GetString("Label_Screenshots", resourceCulture);
            }
        }
        public static string Label_SearchCategory {
            get {
                return ResourceManager.GetString("Label_SearchCategory", resourceCulture);
            }
        }
        public static string Label_SearchRegion {
            get {
                return ResourceManager.GetString("Label_SearchRegion", resourceCulture);
            }
        }
        public static string Label_SimplifyRoute {
            get {
                return ResourceManager.GetString("Label_SimplifyRoute", resourceCulture);
            }
        }
        public static string Label_Slideshow {
            get {
                return ResourceManager.GetString("Label_Slideshow", resourceCulture);
            }
        }
        public static string Label_Sorting {
            get {
                return ResourceManager.GetString("Label_Sorting", resourceCulture);
            }
        }
        public static string Label_SortOrder {
            get {
                return ResourceManager.GetString("Label_SortOrder", resourceCulture);
            }
        }
        public static string Label_Speed {
            get {
                return ResourceManager.GetString("Label_Speed", resourceCulture);
            }
        }
        public static string Label_StartAt {
            get {
                return ResourceManager.GetString("Label_StartAt", resourceCulture);
            }
        }
        public static string Label_Support {
            get {
                return ResourceManager.GetString("Label_Support", resourceCulture);
            }
        }
        public static string Label_SupportMyWork {
            get {
                return ResourceManager.GetString("Label_SupportMyWork", resourceCulture);
            }
        }
        public static string Label_SynchronizeAllOneDrive {
            get {
                return ResourceManager.GetString("Label_SynchronizeAllOneDrive", resourceCulture);
            }
        }
        public static string Label_TermsOfUse {
            get {
                return ResourceManager.GetString("Label_TermsOfUse", resourceCulture);
            }
        }
        public static string Label_TimespanOfTracksToImport {
            get {
                return ResourceManager.GetString("Label_TimespanOfTracksToImport", resourceCulture);
            }
        }
        public static string Label_To {
            get {
                return ResourceManager.GetString("Label_To", resourceCulture);
            }
        }
        public static string Label_TrackDisplay {
            get {
                return ResourceManager.GetString("Label_TrackDisplay", resourceCulture);
            }
        }
        public static string Label_TransportMode {
            get {
                return ResourceManager.GetString("Label_TransportMode", resourceCulture);
            }
        }
        public static string Label_Travelmode {
            get {
                return ResourceManager.GetString("Label_Travelmode", resourceCulture);
            }
        }
        public static string Label_TravelTime {
            get {
                return ResourceManager.GetString("Label_TravelTime", resourceCulture);
            }
        }
        public static string Label_Type {
            get {
                return ResourceManager.GetString("Label_Type", resourceCulture);
            }
        }
        public static string Label_UndoRedo {
            get {
                return ResourceManager.GetString("Label_UndoRedo", resourceCulture);
            }
        }
        public static string Label_Units {
            get {
                return ResourceManager.GetString("Label_Units", resourceCulture);
            }
        }
        public static string Label_UserProfile {
            get {
                return ResourceManager.GetString("Label_UserProfile", resourceCulture);
            }
        }
        public static string Label_Validate {
            get {
                return ResourceManager.GetString("Label_Validate", resourceCulture);
            }
        }
        public static string Label_Vehicles {
            get {
                return ResourceManager.GetString("Label_Vehicles", resourceCulture);
            }
        }
        public static string Label_Version {
            get {
                return ResourceManager.GetString("Label_Version", resourceCulture);
            }
        }
        public static string Label_VIAPoints {
            get {
                return ResourceManager.GetString("Label_VIAPoints", resourceCulture);
            }
        }
        public static string Label_WarningSound {
            get {
                return ResourceManager.GetString("Label_WarningSound", resourceCulture);
            }
        }
        public static string Label_WebSite {
            get {
                return ResourceManager.GetString("Label_WebSite", resourceCulture);
            }
        }
        public static string Label_YourUploadedRoutes {
            get {
                return ResourceManager.GetString("Label_YourUploadedRoutes", resourceCulture);
            }
        }
        public static string Label_YourUploadedTracks {
            get {
                return ResourceManager.GetString("Label_YourUploadedTracks", resourceCulture);
            }
        }
        public static string MapMode__AzureSatelliteNoLables {
            get {
                return ResourceManager.GetString("MapMode__AzureSatelliteNoLables", resourceCulture);
            }
        }
        public static string MapMode__AzureSatelliteWithLables {
            get {
                return ResourceManager.GetString("MapMode__AzureSatelliteWithLables", resourceCulture);
            }
        }
        public static string MapMode_AerialMap {
            get {
                return ResourceManager.GetString("MapMode_AerialMap", resourceCulture);
            }
        }
        public static string MapMode_AerialMapNoLabels {
            get {
                return ResourceManager.GetString("MapMode_AerialMapNoLabels", resourceCulture);
            }
        }
        public static string MapMode_AzureRoadmap {
            get {
                return ResourceManager.GetString("MapMode_AzureRoadmap", resourceCulture);
            }
        }
        public static string MapMode_AZURESatellite {
            get {
                return ResourceManager.GetString("MapMode_AZURESatellite", resourceCulture);
            }
        }
        public static string MapMode_AZURESatelliteWithLabels {
            get {
                return ResourceManager.GetString("MapMode_AZURESatelliteWithLabels", resourceCulture);
            }
        }
        public static string MapMode_CyclingMap {
            get {
                return ResourceManager.GetString("MapMode_CyclingMap", resourceCulture);
            }
        }
        public static string MapMode_DarkMap {
            get {
                return ResourceManager.GetString("MapMode_DarkMap", resourceCulture);
            }
        }
        public static string MapMode_GenericMap {
            get {
                return ResourceManager.GetString("MapMode_GenericMap", resourceCulture);
            }
        }
        public static string MapMode_GoogleMapsHybrid {
            get {
                return ResourceManager.GetString("MapMode_GoogleMapsHybrid", resourceCulture);
            }
        }
        public static string MapMode_GoogleMapsRoad {
            get {
                return ResourceManager.GetString("MapMode_GoogleMapsRoad", resourceCulture);
            }
        }
        public static string MapMode_GoogleMapsTerrain {
            get {
                return ResourceManager.GetString("MapMode_GoogleMapsTerrain", resourceCulture);
            }
        }
        public static string MapMode_GoogleMapsTraffic {
            get {
                return ResourceManager.GetString("MapMode_GoogleMapsTraffic", resourceCulture);
            }
        }
        public static string MapMode_GrayscaleMap {
            get {
                return ResourceManager.GetString("MapMode_GrayscaleMap", resourceCulture);
            }
        }
        public static string MapMode_HERELogisticsVR {
            get {
                return ResourceManager.GetString("MapMode_HERELogisticsVR", resourceCulture);
            }
        }
        public static string MapMode_HERERoad {
            get {
                return ResourceManager.GetString("MapMode_HERERoad", resourceCulture);
            }
        }
        public static string MapMode_HERERoadDark {
            get {
                return ResourceManager.GetString("MapMode_HERERoadDark", resourceCulture);
            }
        }
        public static string MapMode_HERERoadLite {
            get {
                return ResourceManager.GetString("MapMode_HERERoadLite", resourceCulture);
            }
        }
        public static string MapMode_HERERoadPOIs {
            get {
                return ResourceManager.GetString("MapMode_HERERoadPOIs", resourceCulture);
            }
        }
        public static string MapMode_HERERoadVR {
            get {
                return ResourceManager.GetString("MapMode_HERERoadVR", resourceCulture);
            }
        }
        public static string MapMode_HERESatellite {
            get {
                return ResourceManager.GetString("MapMode_HERESatellite", resourceCulture);
            }
        }
        public static string MapMode_HEREStandard {
            get {
                return ResourceManager.GetString("MapMode_HEREStandard", resourceCulture);
            }
        }
        public static string MapMode_HERETerrain {
            get {
                return ResourceManager.GetString("MapMode_HERETerrain", resourceCulture);
            }
        }
        public static string MapMode_HERETopo {
            get {
                return ResourceManager.GetString("MapMode_HERETopo", resourceCulture);
            }
        }
        public static string MapMode_HERETraffic {
            get {
                return ResourceManager.GetString("MapMode_HERETraffic", resourceCulture);
            }
        }
        public static string MapMode_HikingMap {
            get {
                return ResourceManager.GetString("MapMode_HikingMap", resourceCulture);
            }
        }
        public static string MapMode_HorsebackRidingMap {
            get {
                return ResourceManager.GetString("MapMode_HorsebackRidingMap", resourceCulture);
            }
        }
        public static string MapMode_HybridMap {
            get {
                return ResourceManager.GetString("MapMode_HybridMap", resourceCulture);
            }
        }
        public static string MapMode_LightMap {
            get {
                return ResourceManager.GetString("MapMode_LightMap", resourceCulture);
            }
        }
        public static string MapMode_Michelin {
            get {
                return ResourceManager.GetString("MapMode_Michelin", resourceCulture);
            }
        }
        public static string MapMode_NatGeoMap {
            get {
                return ResourceManager.GetString("MapMode_NatGeoMap", resourceCulture);
            }
        }
        public static string MapMode_OfflineMap {
            get {
                return ResourceManager.GetString("MapMode_OfflineMap", resourceCulture);
            }
        }
        public static string MapMode_OpenStreetMap {
            get {
                return ResourceManager.GetString("MapMode_OpenStreetMap", resourceCulture);
            }
        }
        public static string MapMode_OutdoorMap {
            get {
                return ResourceManager.GetString("MapMode_OutdoorMap", resourceCulture);
            }
        }
        public static string MapMode_RoadMap {
            get {
                return ResourceManager.GetString("MapMode_RoadMap", resourceCulture);
            }
        }
        public static string MapMode_TopoMap {
            get {
                return ResourceManager.GetString("MapMode_TopoMap", resourceCulture);
            }
        }
        public static string MapMode_TransportationMap {
            get {
                return ResourceManager.GetString("MapMode_TransportationMap", resourceCulture);
            }
        }
        public static string MapMode_WaterColorMap {
            get {
                return ResourceManager.GetString("MapMode_WaterColorMap", resourceCulture);
            }
        }
        public static string MapMode_WeatherMap {
            get {
                return ResourceManager.GetString("MapMode_WeatherMap", resourceCulture);
            }
        }
        public static string MapMode_WorldMap {
            get {
                return ResourceManager.GetString("MapMode_WorldMap", resourceCulture);
            }
        }
        public static string MapMode_WorldTopoMap {
            get {
                return ResourceManager.GetString("MapMode_WorldTopoMap", resourceCulture);
            }
        }
        public static string MapModeDescription_AerialMapProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_AerialMapProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_AerialMapWithLabels {
            get {
                return ResourceManager.GetString("MapModeDescription_AerialMapWithLabels", resourceCulture);
            }
        }
        public static string MapModeDescription_AerialMapWithoutLabels {
            get {
                return ResourceManager.GetString("MapModeDescription_AerialMapWithoutLabels", resourceCulture);
            }
        }
        public static string MapModeDescription_AzureAerialMapWithLabels {
            get {
                return ResourceManager.GetString("MapModeDescription_AzureAerialMapWithLabels", resourceCulture);
            }
        }
        public static string MapModeDescription_AzureAerialMapWithoutLabels {
            get {
                return ResourceManager.GetString("MapModeDescription_AzureAerialMapWithoutLabels", resourceCulture);
            }
        }
        public static string MapModeDescription_AzureRoadMap {
            get {
                return ResourceManager.GetString("MapModeDescription_AzureRoadMap", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForDocumentation {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForDocumentation", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForDocumentationAndRederingVideos {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForDocumentationAndRederingVideos", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForDriving {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForDriving", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForDrivingStoredLocallyBlocking {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForDrivingStoredLocallyBlocking", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForHikingAndOutdoorActivies {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForHikingAndOutdoorActivies", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForHikingCycling {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForHikingCycling", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForLargeVehiclesTrucksAndTrailers {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForLargeVehiclesTrucksAndTrailers", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForOutdoorAdventuresStoredLocallyBlocking {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForOutdoorAdventuresStoredLocallyBlocking", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForPlanningAndExploringStoredLocallyBlocking {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForPlanningAndExploringStoredLocallyBlocking", resourceCulture);
            }
        }
        public static string MapModeDescription_BestForRenderingVideos {
            get {
                return ResourceManager.GetString("MapModeDescription_BestForRenderingVideos", resourceCulture);
            }
        }
        public static string MapModeDescription_BestInEnvironmentsWithBrightLights {
            get {
                return ResourceManager.GetString("MapModeDescription_BestInEnvironmentsWithBrightLights", resourceCulture);
            }
        }
        public static string MapModeDescription_BestInEnvironmentsWithLowlights {
            get {
                return ResourceManager.GetString("MapModeDescription_BestInEnvironmentsWithLowlights", resourceCulture);
            }
        }
        public static string MapModeDescription_BicycleTrailsWithRoadMap {
            get {
                return ResourceManager.GetString("MapModeDescription_BicycleTrailsWithRoadMap", resourceCulture);
            }
        }
        public static string MapModeDescription_CustomizableWeatherMapSeeOpenWeatherMapOrg {
            get {
                return ResourceManager.GetString("MapModeDescription_CustomizableWeatherMapSeeOpenWeatherMapOrg", resourceCulture);
            }
        }
        public static string MapModeDescription_GenericMapThatAllowsPersonalMapDesigns {
            get {
                return ResourceManager.GetString("MapModeDescription_GenericMapThatAllowsPersonalMapDesigns", resourceCulture);
            }
        }
        public static string MapModeDescription_GoogleRoadmapWithTrafficOverlayByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_GoogleRoadmapWithTrafficOverlayByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_HikingTrailsWithSatelliteImages {
            get {
                return ResourceManager.GetString("MapModeDescription_HikingTrailsWithSatelliteImages", resourceCulture);
            }
        }
        public static string MapModeDescription_HorsebackRidingTrailsWithSatelliteImages {
            get {
                return ResourceManager.GetString("MapModeDescription_HorsebackRidingTrailsWithSatelliteImages", resourceCulture);
            }
        }
        public static string MapModeDescription_HybridModeWithRoadsAndTerrain {
            get {
                return ResourceManager.GetString("MapModeDescription_HybridModeWithRoadsAndTerrain", resourceCulture);
            }
        }
        public static string MapModeDescription_Michelin {
            get {
                return ResourceManager.GetString("MapModeDescription_Michelin", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapForLargeVehicleProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapForLargeVehicleProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapInDarkStyleProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapInDarkStyleProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapInLiteStyleProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapInLiteStyleProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapWithPOIsProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapWithPOIsProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapWithTrafficOverlayProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapWithTrafficOverlayProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_RoadMapWithVehicleRestrictionsProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_RoadMapWithVehicleRestrictionsProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_StandardAzureRoadMapWithShadedRelief {
            get {
                return ResourceManager.GetString("MapModeDescription_StandardAzureRoadMapWithShadedRelief", resourceCulture);
            }
        }
        public static string MapModeDescription_StandardMapProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_StandardMapProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_StandardRoadMap {
            get {
                return ResourceManager.GetString("MapModeDescription_StandardRoadMap", resourceCulture);
            }
        }
        public static string MapModeDescription_TerrainMapProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_TerrainMapProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_TopoMapProvidedByHERE {
            get {
                return ResourceManager.GetString("MapModeDescription_TopoMapProvidedByHERE", resourceCulture);
            }
        }
        public static string MapModeDescription_TopPlus {
            get {
                return ResourceManager.GetString("MapModeDescription_TopPlus", resourceCulture);
            }
        }
        public static string MapModeDescription_UsedInOfflineMode {
            get {
                return ResourceManager.GetString("MapModeDescription_UsedInOfflineMode", resourceCulture);
            }
        }
        public static string Menu_AiDescriptionOfCurrentRoute {
            get {
                return ResourceManager.GetString("Menu_AiDescriptionOfCurrentRoute", resourceCulture);
            }
        }
        public static string Menu_AiDescriptionOfCurrentTrack {
            get {
                return ResourceManager.GetString("Menu_AiDescriptionOfCurrentTrack", resourceCulture);
            }
        }
        public static string Menu_ChangePOICategory {
            get {
                return ResourceManager.GetString("Menu_ChangePOICategory", resourceCulture);
            }
        }
        public static string Menu_ChangePOIType {
            get {
                return ResourceManager.GetString("Menu_ChangePOIType", resourceCulture);
            }
        }
        public static string Menu_Cleanup {
            get {
                return ResourceManager.GetString("Menu_Cleanup", resourceCulture);
            }
        }
        public static string Menu_DeleteAllOtherPOIs {
            get {
                return ResourceManager.GetString("Menu_DeleteAllOtherPOIs", resourceCulture);
            }
        }
        public static string Menu_DeleteAllPOIs {
            get {
                return ResourceManager.GetString("Menu_DeleteAllPOIs", resourceCulture);
            }
        }
        public static string Menu_DeleteAllRoutes {
            get {
                return ResourceManager.GetString("Menu_DeleteAllRoutes", resourceCulture);
            }
        }
        public static string Menu_DeleteAllTracks {
            get {
                return ResourceManager.GetString("Menu_DeleteAllTracks", resourceCulture);
            }
        }
        public static string Menu_DeleteNewerDuplicates {
            get {
                return ResourceManager.GetString("Menu_DeleteNewerDuplicates", resourceCulture);
            }
        }
        public static string Menu_DeleteOlderDuplicates {
            get {
                return ResourceManager.GetString("Menu_DeleteOlderDuplicates", resourceCulture);
            }
        }
        public static string Menu_DeleteSelectedPOIs {
            get {
                return ResourceManager.GetString("Menu_DeleteSelectedPOIs", resourceCulture);
            }
        }
    }
}
