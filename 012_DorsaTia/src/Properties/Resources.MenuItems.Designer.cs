namespace DorsaTia.Properties
{

    public partial class Resources
    {

        public static string Menu_DeleteSelectedRoutes {
            get {
                return ResourceManager.GetString("Menu_DeleteSelectedRoutes", resourceCulture);
            }
        }

        public static string Menu_DeleteSelectedTracks {
            get {
                return ResourceManager.GetString("Menu_DeleteSelectedTracks", resourceCulture);
            }
        }

        public static string Menu_EditPOI {
            get {
                return ResourceManager.GetString("Menu_EditPOI", resourceCulture);
            }
        }

        public static string Menu_EditPOICategories {
            get {
                return ResourceManager.GetString("Menu_EditPOICategories", resourceCulture);
            }
        }

        public static string Menu_EditPOITypes {
            get {
                return ResourceManager.GetString("Menu_EditPOITypes", resourceCulture);
            }
        }

        public static string Menu_ExportAllPOIs {
            get {
                return ResourceManager.GetString("Menu_ExportAllPOIs", resourceCulture);
            }
        }

        public static string Menu_ExportAllRoutes {
            get {
                return ResourceManager.GetString("Menu_ExportAllRoutes", resourceCulture);
            }
        }

        public static string Menu_ExportAllTracks {
            get {
                return ResourceManager.GetString("Menu_ExportAllTracks", resourceCulture);
            }
        }

        public static string Menu_ExportPicture {
            get {
                return ResourceManager.GetString("Menu_ExportPicture", resourceCulture);
            }
        }

        public static string Menu_ExportPictures {
            get {
                return ResourceManager.GetString("Menu_ExportPictures", resourceCulture);
            }
        }

        public static string Menu_ExportPOIs {
            get {
                return ResourceManager.GetString("Menu_ExportPOIs", resourceCulture);
            }
        }

        public static string Menu_ExportRoutes {
            get {
                return ResourceManager.GetString("Menu_ExportRoutes", resourceCulture);
            }
        }

        public static string Menu_ExportSelectedPOIs {
            get {
                return ResourceManager.GetString("Menu_ExportSelectedPOIs", resourceCulture);
            }
        }

        public static string Menu_ExportSelectedRoutes {
            get {
                return ResourceManager.GetString("Menu_ExportSelectedRoutes", resourceCulture);
            }
        }

        public static string Menu_ExportSelectedTracks {
            get {
                return ResourceManager.GetString("Menu_ExportSelectedTracks", resourceCulture);
            }
        }

        public static string Menu_ExportToTomTomRoutePlanner {
            get {
                return ResourceManager.GetString("Menu_ExportToTomTomRoutePlanner", resourceCulture);
            }
        }

        public static string Menu_ExportTracks {
            get {
                return ResourceManager.GetString("Menu_ExportTracks", resourceCulture);
            }
        }

        public static string Menu_FindDuplicatePOIs {
            get {
                return ResourceManager.GetString("Menu_FindDuplicatePOIs", resourceCulture);
            }
        }

        public static string Menu_FindPOIsAlongTheRoute {
            get {
                return ResourceManager.GetString("Menu_FindPOIsAlongTheRoute", resourceCulture);
            }
        }

        public static string Menu_FindPOIsAlongTheTrack {
            get {
                return ResourceManager.GetString("Menu_FindPOIsAlongTheTrack", resourceCulture);
            }
        }

        public static string Menu_ImportPOIs {
            get {
                return ResourceManager.GetString("Menu_ImportPOIs", resourceCulture);
            }
        }

        public static string Menu_ImportRoutes {
            get {
                return ResourceManager.GetString("Menu_ImportRoutes", resourceCulture);
            }
        }

        public static string Menu_ImportTracks {
            get {
                return ResourceManager.GetString("Menu_ImportTracks", resourceCulture);
            }
        }

        public static string Menu_ManageHashtags {
            get {
                return ResourceManager.GetString("Menu_ManageHashtags", resourceCulture);
            }
        }

        public static string Menu_OpenWithMapchannels {
            get {
                return ResourceManager.GetString("Menu_OpenWithMapchannels", resourceCulture);
            }
        }

        public static string Menu_Rename {
            get {
                return ResourceManager.GetString("Menu_Rename", resourceCulture);
            }
        }

        public static string Menu_ResetAllWindowPositions {
            get {
                return ResourceManager.GetString("Menu_ResetAllWindowPositions", resourceCulture);
            }
        }

        public static string Menu_ResetWindowPosition {
            get {
                return ResourceManager.GetString("Menu_ResetWindowPosition", resourceCulture);
            }
        }

        public static string Menu_UploadToCloudServices {
            get {
                return ResourceManager.GetString("Menu_UploadToCloudServices", resourceCulture);
            }
        }

        public static string Menu_ValidatePOIs {
            get {
                return ResourceManager.GetString("Menu_ValidatePOIs", resourceCulture);
            }
        }

        public static string MenuIitem_10Minutes {
            get {
                return ResourceManager.GetString("MenuIitem_10Minutes", resourceCulture);
            }
        }

        public static string MenuIitem_15Minutes {
            get {
                return ResourceManager.GetString("MenuIitem_15Minutes", resourceCulture);
            }
        }

        public static string MenuIitem_5Minutes {
            get {
                return ResourceManager.GetString("MenuIitem_5Minutes", resourceCulture);
            }
        }

        public static string MenuItem_120Minutes {
            get {
                return ResourceManager.GetString("MenuItem_120Minutes", resourceCulture);
            }
        }

        public static string MenuItem_30Minutes {
            get {
                return ResourceManager.GetString("MenuItem_30Minutes", resourceCulture);
            }
        }

        public static string MenuItem_3DMapLabels {
            get {
                return ResourceManager.GetString("MenuItem_3DMapLabels", resourceCulture);
            }
        }

        public static string MenuItem_45Minutes {
            get {
                return ResourceManager.GetString("MenuItem_45Minutes", resourceCulture);
            }
        }

        public static string MenuItem_60Minutes {
            get {
                return ResourceManager.GetString("MenuItem_60Minutes", resourceCulture);
            }
        }

        public static string MenuItem_AbortDisplayingSurfaceTiles {
            get {
                return ResourceManager.GetString("MenuItem_AbortDisplayingSurfaceTiles", resourceCulture);
            }
        }

        public static string MenuItem_Actions {
            get {
                return ResourceManager.GetString("MenuItem_Actions", resourceCulture);
            }
        }

        public static string MenuItem_ActivateOfflineMode {
            get {
                return ResourceManager.GetString("MenuItem_ActivateOfflineMode", resourceCulture);
            }
        }

        public static string MenuItem_AddAllToTheLocalGPXDatabase {
            get {
                return ResourceManager.GetString("MenuItem_AddAllToTheLocalGPXDatabase", resourceCulture);
            }
        }

        public static string MenuItem_AdditionalViews {
            get {
                return ResourceManager.GetString("MenuItem_AdditionalViews", resourceCulture);
            }
        }

        public static string MenuItem_AddRouteToLlocalGPXDatabase {
            get {
                return ResourceManager.GetString("MenuItem_AddRouteToLlocalGPXDatabase", resourceCulture);
            }
        }

        public static string MenuItem_AddShapingPointHere {
            get {
                return ResourceManager.GetString("MenuItem_AddShapingPointHere", resourceCulture);
            }
        }

        public static string MenuItem_AddToLocalGPXDatabase {
            get {
                return ResourceManager.GetString("MenuItem_AddToLocalGPXDatabase", resourceCulture);
            }
        }

        public static string MenuItem_AddViaPointHere {
            get {
                return ResourceManager.GetString("MenuItem_AddViaPointHere", resourceCulture);
            }
        }

        public static string MenuItem_BrowseGoogleDrive {
            get {
                return ResourceManager.GetString("MenuItem_BrowseGoogleDrive", resourceCulture);
            }
        }

        public static string MenuItem_BrowseICloudDrive {
            get {
                return ResourceManager.GetString("MenuItem_BrowseICloudDrive", resourceCulture);
            }
        }

        public static string MenuItem_BrowseOneDrive {
            get {
                return ResourceManager.GetString("MenuItem_BrowseOneDrive", resourceCulture);
            }
        }

        public static string MenuItem_ChangeColor {
            get {
                return ResourceManager.GetString("MenuItem_ChangeColor", resourceCulture);
            }
        }

        public static string MenuItem_ChangeMap {
            get {
                return ResourceManager.GetString("MenuItem_ChangeMap", resourceCulture);
            }
        }

        public static string MenuItem_ChangePOIIcons {
            get {
                return ResourceManager.GetString("MenuItem_ChangePOIIcons", resourceCulture);
            }
        }

        public static string MenuItem_ChangePushpins {
            get {
                return ResourceManager.GetString("MenuItem_ChangePushpins", resourceCulture);
            }
        }

        public static string MenuItem_CheckVersion {
            get {
                return ResourceManager.GetString("MenuItem_CheckVersion", resourceCulture);
            }
        }

        public static string MenuItem_CleanupAll {
            get {
                return ResourceManager.GetString("MenuItem_CleanupAll", resourceCulture);
            }
        }

        public static string MenuItem_CleanupRoutes {
            get {
                return ResourceManager.GetString("MenuItem_CleanupRoutes", resourceCulture);
            }
        }

        public static string MenuItem_CleanupTracks {
            get {
                return ResourceManager.GetString("MenuItem_CleanupTracks", resourceCulture);
            }
        }

        public static string MenuItem_CloseRouteEditor {
            get {
                return ResourceManager.GetString("MenuItem_CloseRouteEditor", resourceCulture);
            }
        }

        public static string MenuItem_CloseTrackEditor {
            get {
                return ResourceManager.GetString("MenuItem_CloseTrackEditor", resourceCulture);
            }
        }

        public static string MenuItem_CollectAllWindows {
            get {
                return ResourceManager.GetString("MenuItem_CollectAllWindows", resourceCulture);
            }
        }

        public static string MenuItem_ConvertAllRoutesToTracks {
            get {
                return ResourceManager.GetString("MenuItem_ConvertAllRoutesToTracks", resourceCulture);
            }
        }

        public static string MenuItem_ConvertAllTracksToRoutes {
            get {
                return ResourceManager.GetString("MenuItem_ConvertAllTracksToRoutes", resourceCulture);
            }
        }

        public static string MenuItem_ConvertRouteToTrack {
            get {
                return ResourceManager.GetString("MenuItem_ConvertRouteToTrack", resourceCulture);
            }
        }

        public static string MenuItem_ConvertTrackToRoute {
            get {
                return ResourceManager.GetString("MenuItem_ConvertTrackToRoute", resourceCulture);
            }
        }

        public static string MenuItem_CopyCategoryAndType {
            get {
                return ResourceManager.GetString("MenuItem_CopyCategoryAndType", resourceCulture);
            }
        }

        public static string MenuItem_CreateAIRoute {
            get {
                return ResourceManager.GetString("MenuItem_CreateAIRoute", resourceCulture);
            }
        }

        public static string MenuItem_CreateNewRoute {
            get {
                return ResourceManager.GetString("MenuItem_CreateNewRoute", resourceCulture);
            }
        }

        public static string MenuItem_CreatePOISnapshot {
            get {
                return ResourceManager.GetString("MenuItem_CreatePOISnapshot", resourceCulture);
            }
        }

        public static string MenuItem_CreatePrecedingRouteFromHere {
            get {
                return ResourceManager.GetString("MenuItem_CreatePrecedingRouteFromHere", resourceCulture);
            }
        }

        public static string MenuItem_CreateRouteToHere {
            get {
                return ResourceManager.GetString("MenuItem_CreateRouteToHere", resourceCulture);
            }
        }

        public static string MenuItem_CreateSubsequentRouteToHere {
            get {
                return ResourceManager.GetString("MenuItem_CreateSubsequentRouteToHere", resourceCulture);
            }
        }

        public static string MenuItem_DeactivateOfflineMode {
            get {
                return ResourceManager.GetString("MenuItem_DeactivateOfflineMode", resourceCulture);
            }
        }

        public static string MenuItem_DeleteAllRoutingOverlays {
            get {
                return ResourceManager.GetString("MenuItem_DeleteAllRoutingOverlays", resourceCulture);
            }
        }

        public static string MenuItem_DeleteAllVisiblePOIsPermanently {
            get {
                return ResourceManager.GetString("MenuItem_DeleteAllVisiblePOIsPermanently", resourceCulture);
            }
        }

        public static string MenuItem_DeleteListedPOIsPermanently {
            get {
                return ResourceManager.GetString("MenuItem_DeleteListedPOIsPermanently", resourceCulture);
            }
        }

        public static string MenuItem_DeleteOverlay {
            get {
                return ResourceManager.GetString("MenuItem_DeleteOverlay", resourceCulture);
            }
        }

        public static string MenuItem_DeleteUnlistedPOIsPermanently {
            get {
                return ResourceManager.GetString("MenuItem_DeleteUnlistedPOIsPermanently", resourceCulture);
            }
        }

        public static string MenuItem_DeleteUnreferencedPOIs {
            get {
                return ResourceManager.GetString("MenuItem_DeleteUnreferencedPOIs", resourceCulture);
            }
        }

        public static string MenuItem_DisplayAnalysis {
            get {
                return ResourceManager.GetString("MenuItem_DisplayAnalysis", resourceCulture);
            }
        }

        public static string MenuItem_DisplayAnimation {
            get {
                return ResourceManager.GetString("MenuItem_DisplayAnimation", resourceCulture);
            }
        }

        public static string MenuItem_DisplayRangeMarker {
            get {
                return ResourceManager.GetString("MenuItem_DisplayRangeMarker", resourceCulture);
            }
        }

        public static string MenuItem_Edit {
            get {
                return ResourceManager.GetString("MenuItem_Edit", resourceCulture);
            }
        }

        public static string MenuItem_EditRoute {
            get {
                return ResourceManager.GetString("MenuItem_EditRoute", resourceCulture);
            }
        }

        public static string MenuItem_EditSettings {
            get {
                return ResourceManager.GetString("MenuItem_EditSettings", resourceCulture);
            }
        }

        public static string MenuItem_EditTrack {
            get {
                return ResourceManager.GetString("MenuItem_EditTrack", resourceCulture);
            }
        }

        public static string MenuItem_EditTrackOrRoute {
            get {
                return ResourceManager.GetString("MenuItem_EditTrackOrRoute", resourceCulture);
            }
        }

        public static string MenuItem_ElevationMappingOnOff {
            get {
                return ResourceManager.GetString("MenuItem_ElevationMappingOnOff", resourceCulture);
            }
        }

        public static string MenuItem_EnhancedRouting {
            get {
                return ResourceManager.GetString("MenuItem_EnhancedRouting", resourceCulture);
            }
        }

        public static string MenuItem_Expert {
            get {
                return ResourceManager.GetString("MenuItem_Expert", resourceCulture);
            }
        }

        public static string MenuItem_ExpertFunctions {
            get {
                return ResourceManager.GetString("MenuItem_ExpertFunctions", resourceCulture);
            }
        }

        public static string MenuItem_ExportAll {
            get {
                return ResourceManager.GetString("MenuItem_ExportAll", resourceCulture);
            }
        }

        public static string MenuItem_ExportVisiblePOIs {
            get {
                return ResourceManager.GetString("MenuItem_ExportVisiblePOIs", resourceCulture);
            }
        }

        public static string MenuItem_Feedback {
            get {
                return ResourceManager.GetString("MenuItem_Feedback", resourceCulture);
            }
        }

        public static string MenuItem_File {
            get {
                return ResourceManager.GetString("MenuItem_File", resourceCulture);
            }
        }

        public static string MenuItem_FindMoreToursInTheDatabase {
            get {
                return ResourceManager.GetString("MenuItem_FindMoreToursInTheDatabase", resourceCulture);
            }
        }

        public static string MenuItem_FindPOIsInMapSection {
            get {
                return ResourceManager.GetString("MenuItem_FindPOIsInMapSection", resourceCulture);
            }
        }

        public static string MenuItem_FindRoutesInMapSection {
            get {
                return ResourceManager.GetString("MenuItem_FindRoutesInMapSection", resourceCulture);
            }
        }

        public static string MenuItem_FindTracksInMapSection {
            get {
                return ResourceManager.GetString("MenuItem_FindTracksInMapSection", resourceCulture);
            }
        }

        public static string MenuItem_HideCacheExplorer {
            get {
                return ResourceManager.GetString("MenuItem_HideCacheExplorer", resourceCulture);
            }
        }

        public static string MenuItem_HideDatabaseView {
            get {
                return ResourceManager.GetString("MenuItem_HideDatabaseView", resourceCulture);
            }
        }

        public static string MenuItem_HideElevationProfile {
            get {
                return ResourceManager.GetString("MenuItem_HideElevationProfile", resourceCulture);
            }
        }

        public static string MenuItem_HideHotelMap {
            get {
                return ResourceManager.GetString("MenuItem_HideHotelMap", resourceCulture);
            }
        }

        public static string MenuItem_HidePasses {
            get {
                return ResourceManager.GetString("MenuItem_HidePasses", resourceCulture);
            }
        }

        public static string MenuItem_HidePointsOfInterest {
            get {
                return ResourceManager.GetString("MenuItem_HidePointsOfInterest", resourceCulture);
            }
        }

        public static string MenuItem_HideRangeMarker {
            get {
                return ResourceManager.GetString("MenuItem_HideRangeMarker", resourceCulture);
            }
        }

        public static string MenuItem_HideRangeMarkerALTR {
            get {
                return ResourceManager.GetString("MenuItem_HideRangeMarkerALTR", resourceCulture);
            }
        }

        public static string MenuItem_HideSmartFolders {
            get {
                return ResourceManager.GetString("MenuItem_HideSmartFolders", resourceCulture);
            }
        }

        public static string MenuItem_HideStreetview {
            get {
                return ResourceManager.GetString("MenuItem_HideStreetview", resourceCulture);
            }
        }

        public static string MenuItem_HideStreetViewCoverage {
            get {
                return ResourceManager.GetString("MenuItem_HideStreetViewCoverage", resourceCulture);
            }
        }

        public static string MenuItem_HideSurfaceTiles {
            get {
                return ResourceManager.GetString("MenuItem_HideSurfaceTiles", resourceCulture);
            }
        }

        public static string MenuItem_HideTrafficIncidents {
            get {
                return ResourceManager.GetString("MenuItem_HideTrafficIncidents", resourceCulture);
            }
        }

        public static string MenuItem_HideWarnings {
            get {
                return ResourceManager.GetString("MenuItem_HideWarnings", resourceCulture);
            }
        }

        public static string MenuItem_ImportAll {
            get {
                return ResourceManager.GetString("MenuItem_ImportAll", resourceCulture);
            }
        }

        public static string MenuItem_Info {
            get {
                return ResourceManager.GetString("MenuItem_Info", resourceCulture);
            }
        }

        public static string MenuItem_InfoPagesOnOff {
            get {
                return ResourceManager.GetString("MenuItem_InfoPagesOnOff", resourceCulture);
            }
        }

        public static string MenuItem_JumpstartVideos {
            get {
                return ResourceManager.GetString("MenuItem_JumpstartVideos", resourceCulture);
            }
        }

        public static string MenuItem_JumpToNext {
            get {
                return ResourceManager.GetString("MenuItem_JumpToNext", resourceCulture);
            }
        }

        public static string MenuItem_JumpToPrevious {
            get {
                return ResourceManager.GetString("MenuItem_JumpToPrevious", resourceCulture);
            }
        }

        public static string MenuItem_ManageOfflineMaps {
            get {
                return ResourceManager.GetString("MenuItem_ManageOfflineMaps", resourceCulture);
            }
        }

        public static string MenuItem_ManagePasses {
            get {
                return ResourceManager.GetString("MenuItem_ManagePasses", resourceCulture);
            }
        }

        public static string MenuItem_MapControlsOnOff {
            get {
                return ResourceManager.GetString("MenuItem_MapControlsOnOff", resourceCulture);
            }
        }

        public static string MenuItem_MergeSelectedTracks {
            get {
                return ResourceManager.GetString("MenuItem_MergeSelectedTracks", resourceCulture);
            }
        }

        public static string MenuItem_MergeWithAnotherRoute {
            get {
                return ResourceManager.GetString("MenuItem_MergeWithAnotherRoute", resourceCulture);
            }
        }

        public static string MenuItem_MoveWaypointToHere {
            get {
                return ResourceManager.GetString("MenuItem_MoveWaypointToHere", resourceCulture);
            }
        }

        public static string MenuItem_NoPause {
            get {
                return ResourceManager.GetString("MenuItem_NoPause", resourceCulture);
            }
        }

        public static string MenuItem_OpenDatabaseView {
            get {
                return ResourceManager.GetString("MenuItem_OpenDatabaseView", resourceCulture);
            }
        }

        public static string MenuItem_OpenElevationProfile {
            get {
                return ResourceManager.GetString("MenuItem_OpenElevationProfile", resourceCulture);
            }
        }

        public static string MenuItem_OpenExportAllDirectory {
            get {
                return ResourceManager.GetString("MenuItem_OpenExportAllDirectory", resourceCulture);
            }
        }

        public static string MenuItem_OpenImportDirectory {
            get {
                return ResourceManager.GetString("MenuItem_OpenImportDirectory", resourceCulture);
            }
        }

        public static string MenuItem_OpenInGoogleMaps {
            get {
                return ResourceManager.GetString("MenuItem_OpenInGoogleMaps", resourceCulture);
            }
        }

        public static string MenuItem_OpenOnlineHelp {
            get {
                return ResourceManager.GetString("MenuItem_OpenOnlineHelp", resourceCulture);
            }
        }

        public static string MenuItem_OpenPOISearch {
            get {
                return ResourceManager.GetString("MenuItem_OpenPOISearch", resourceCulture);
            }
        }

        public static string MenuItem_OpenRouteInKurviger {
            get {
                return ResourceManager.GetString("MenuItem_OpenRouteInKurviger", resourceCulture);
            }
        }

        public static string MenuItem_OpenRouteInTdm {
            get {
                return ResourceManager.GetString("MenuItem_OpenRouteInTdm", resourceCulture);
            }
        }

        public static string MenuItem_OpenStartpage {
            get {
                return ResourceManager.GetString("MenuItem_OpenStartpage", resourceCulture);
            }
        }

        public static string MenuItem_OpenStreetView {
            get {
                return ResourceManager.GetString("MenuItem_OpenStreetView", resourceCulture);
            }
        }

        public static string MenuItem_OpenTdPortal {
            get {
                return ResourceManager.GetString("MenuItem_OpenTdPortal", resourceCulture);
            }
        }

        public static string MenuItem_PasteCategoryAndType {
            get {
                return ResourceManager.GetString("MenuItem_PasteCategoryAndType", resourceCulture);
            }
        }

        public static string MenuItem_POIs {
            get {
                return ResourceManager.GetString("MenuItem_POIs", resourceCulture);
            }
        }

        public static string MenuItem_POISearchWithGoogleMaps {
            get {
                return ResourceManager.GetString("MenuItem_POISearchWithGoogleMaps", resourceCulture);
            }
        }

        public static string MenuItem_PowerSearch {
            get {
                return ResourceManager.GetString("MenuItem_PowerSearch", resourceCulture);
            }
        }

        public static string MenuItem_QuitApplication {
            get {
                return ResourceManager.GetString("MenuItem_QuitApplication", resourceCulture);
            }
        }

        public static string MenuItem_ReadPOISnapshot {
            get {
                return ResourceManager.GetString("MenuItem_ReadPOISnapshot", resourceCulture);
            }
        }

        public static string MenuItem_RedoLastChange {
            get {
                return ResourceManager.GetString("MenuItem_RedoLastChange", resourceCulture);
            }
        }

        public static string MenuItem_ReduceTrackPointsTo50 {
            get {
                return ResourceManager.GetString("MenuItem_ReduceTrackPointsTo50", resourceCulture);
            }
        }

        public static string MenuItem_RefineRoute {
            get {
                return ResourceManager.GetString("MenuItem_RefineRoute", resourceCulture);
            }
        }

        public static string MenuItem_RemoveAllExceptThis {
            get {
                return ResourceManager.GetString("MenuItem_RemoveAllExceptThis", resourceCulture);
            }
        }

        public static string MenuItem_RemoveAllVisiblePOIs {
            get {
                return ResourceManager.GetString("MenuItem_RemoveAllVisiblePOIs", resourceCulture);
            }
        }

        public static string MenuItem_RemoveDeadEnds {
            get {
                return ResourceManager.GetString("MenuItem_RemoveDeadEnds", resourceCulture);
            }
        }

        public static string MenuItem_RemoveListedPOIs {
            get {
                return ResourceManager.GetString("MenuItem_RemoveListedPOIs", resourceCulture);
            }
        }

        public static string MenuItem_RemovePOIs {
            get {
                return ResourceManager.GetString("MenuItem_RemovePOIs", resourceCulture);
            }
        }

        public static string MenuItem_RemoveUnlistedPOIs {
            get {
                return ResourceManager.GetString("MenuItem_RemoveUnlistedPOIs", resourceCulture);
            }
        }

        public static string MenuItem_RemoveUnreferencedPOIs {
            get {
                return ResourceManager.GetString("MenuItem_RemoveUnreferencedPOIs", resourceCulture);
            }
        }

        public static string MenuItem_RenderAnimatedVideo {
            get {
                return ResourceManager.GetString("MenuItem_RenderAnimatedVideo", resourceCulture);
            }
        }

        public static string MenuItem_ResetAll {
            get {
                return ResourceManager.GetString("MenuItem_ResetAll", resourceCulture);
            }
        }

        public static string MenuItem_ResetAllWindowPositions {
            get {
                return ResourceManager.GetString("MenuItem_ResetAllWindowPositions", resourceCulture);
            }
        }

        public static string MenuItem_ResetColor {
            get {
                return ResourceManager.GetString("MenuItem_ResetColor", resourceCulture);
            }
        }

        public static string MenuItem_ResetOnlyThisOne {
            get {
                return ResourceManager.GetString("MenuItem_ResetOnlyThisOne", resourceCulture);
            }
        }

        public static string MenuItem_Route {
            get {
                return ResourceManager.GetString("MenuItem_Route", resourceCulture);
            }
        }

        public static string MenuItem_RouteVersionsOnOff {
            get {
                return ResourceManager.GetString("MenuItem_RouteVersionsOnOff", resourceCulture);
            }
        }

        public static string MenuItem_Routing {
            get {
                return ResourceManager.GetString("MenuItem_Routing", resourceCulture);
            }
        }

        public static string MenuItem_SelectAll {
            get {
                return ResourceManager.GetString("MenuItem_SelectAll", resourceCulture);
            }
        }

        public static string MenuItem_SetHomeLocationHere {
            get {
                return ResourceManager.GetString("MenuItem_SetHomeLocationHere", resourceCulture);
            }
        }

        public static string MenuItem_SetRoundtripStart {
            get {
                return ResourceManager.GetString("MenuItem_SetRoundtripStart", resourceCulture);
            }
        }

        public static string MenuItem_ShapingOnOffAuto {
            get {
                return ResourceManager.GetString("MenuItem_ShapingOnOffAuto", resourceCulture);
            }
        }

        public static string MenuItem_ShareWithOtherUsers {
            get {
                return ResourceManager.GetString("MenuItem_ShareWithOtherUsers", resourceCulture);
            }
        }

        public static string MenuItem_Show3DMap {
            get {
                return ResourceManager.GetString("MenuItem_Show3DMap", resourceCulture);
            }
        }

        public static string MenuItem_ShowCacheExplorer {
            get {
                return ResourceManager.GetString("MenuItem_ShowCacheExplorer", resourceCulture);
            }
        }

        public static string MenuItem_ShowHotelMap {
            get {
                return ResourceManager.GetString("MenuItem_ShowHotelMap", resourceCulture);
            }
        }

        public static string MenuItem_ShowOfflineCoverage {
            get {
                return ResourceManager.GetString("MenuItem_ShowOfflineCoverage", resourceCulture);
            }
        }

        public static string MenuItem_ShowOrHideBreaks {
            get {
                return ResourceManager.GetString("MenuItem_ShowOrHideBreaks", resourceCulture);
            }
        }

        public static string MenuItem_ShowPasses {
            get {
                return ResourceManager.GetString("MenuItem_ShowPasses", resourceCulture);
            }
        }

        public static string MenuItem_ShowPointsOfInterest {
            get {
                return ResourceManager.GetString("MenuItem_ShowPointsOfInterest", resourceCulture);
            }
        }

        public static string MenuItem_ShowRouteOverview {
            get {
                return ResourceManager.GetString("MenuItem_ShowRouteOverview", resourceCulture);
            }
        }

        public static string MenuItem_ShowSmartFolders {
            get {
                return ResourceManager.GetString("MenuItem_ShowSmartFolders", resourceCulture);
            }
        }

        public static string MenuItem_ShowStreetViewCoverage {
            get {
                return ResourceManager.GetString("MenuItem_ShowStreetViewCoverage", resourceCulture);
            }
        }

        public static string MenuItem_ShowSurfaceTiles {
            get {
                return ResourceManager.GetString("MenuItem_ShowSurfaceTiles", resourceCulture);
            }
        }

        public static string MenuItem_ShowTrafficIncidents {
            get {
                return ResourceManager.GetString("MenuItem_ShowTrafficIncidents", resourceCulture);
            }
        }

        public static string MenuItem_ShowWarnings {
            get {
                return ResourceManager.GetString("MenuItem_ShowWarnings", resourceCulture);
            }
        }

        public static string MenuItem_SideMenuOnOff {
            get {
                return ResourceManager.GetString("MenuItem_SideMenuOnOff", resourceCulture);
            }
        }

        public static string MenuItem_SmallPOIIcons {
            get {
                return ResourceManager.GetString("MenuItem_SmallPOIIcons", resourceCulture);
            }
        }

        public static string MenuItem_SpeedMappingOnOff {
            get {
                return ResourceManager.GetString("MenuItem_SpeedMappingOnOff", resourceCulture);
            }
        }

        public static string MenuItem_SplitRouteHere {
            get {
                return ResourceManager.GetString("MenuItem_SplitRouteHere", resourceCulture);
            }
        }

        public static string MenuItem_SplitTrackHere {
            get {
                return ResourceManager.GetString("MenuItem_SplitTrackHere", resourceCulture);
            }
        }

        public static string MenuItem_StandardPOIIcons {
            get {
                return ResourceManager.GetString("MenuItem_StandardPOIIcons", resourceCulture);
            }
        }

        public static string MenuItem_StartRoundtripHere {
            get {
                return ResourceManager.GetString("MenuItem_StartRoundtripHere", resourceCulture);
            }
        }

        public static string MenuItem_StartRouteHere {
            get {
                return ResourceManager.GetString("MenuItem_StartRouteHere", resourceCulture);
            }
        }

        public static string MenuItem_StrokeOpacity {
            get {
                return ResourceManager.GetString("MenuItem_StrokeOpacity", resourceCulture);
            }
        }

        public static string MenuItem_StrokeThickness {
            get {
                return ResourceManager.GetString("MenuItem_StrokeThickness", resourceCulture);
            }
        }

        public static string MenuItem_Tools {
            get {
                return ResourceManager.GetString("MenuItem_Tools", resourceCulture);
            }
        }

        public static string MenuItem_Track {
            get {
                return ResourceManager.GetString("MenuItem_Track", resourceCulture);
            }
        }

        public static string MenuItem_TrackOrRouteInfos {
            get {
                return ResourceManager.GetString("MenuItem_TrackOrRouteInfos", resourceCulture);
            }
        }

        public static string MenuItem_TrackVersionsOnOff {
            get {
                return ResourceManager.GetString("MenuItem_TrackVersionsOnOff", resourceCulture);
            }
        }

        public static string MenuItem_UndoLastChange {
            get {
                return ResourceManager.GetString("MenuItem_UndoLastChange", resourceCulture);
            }
        }

        public static string MenuItem_UnselectAll {
            get {
                return ResourceManager.GetString("MenuItem_UnselectAll", resourceCulture);
            }
        }
    }
}
