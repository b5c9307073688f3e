/*
 * Exposes localized interface texts as static read-only string properties of the partial Resources
 * class: tooltips, track analysis labels, auto-split, display and sorting options, user profile
 * levels, video player commands, warnings, weekday names and AiQuestion_ texts. Each getter passes
 * a string key, written identically to its own property name, together with resourceCulture to
 * ResourceManager.GetString and returns the result unchanged. No property stores its value, so
 * every read performs a fresh lookup against whatever resourceCulture holds at that moment. The
 * properties share only ResourceManager and resourceCulture, need no setup from each other and can
 * be read in any order.
 */
namespace DorsaTia.Properties
{
    public partial class Resources
    {

        /// <summary>
        /// The key is a string literal, so renaming only the property leaves the literal as it is.
        /// The lookup then still reads the old entry, and the property name and key no longer
        /// match.
        /// </summary>
        public static string Tooltip_SelectGPXFolderOnAConnectedDevice { get { return ResourceManager.GetString("Tooltip_SelectGPXFolderOnAConnectedDevice", resourceCulture); } }

        /// <summary>
        /// One key covers both POI type and category. The getter takes no argument, so any
        /// difference between the two cases is not made here.
        /// </summary>
        public static string Tooltip_SelectIconForPOITypeOrCategory { get { return ResourceManager.GetString("Tooltip_SelectIconForPOITypeOrCategory", resourceCulture); } }

        /// <summary>
        /// Tooltip_SelectRouteHigherIndex and Tooltip_SelectRouteLowerIndex are separate entries.
        /// Reading one never yields the other's text, so the resource data needs an entry for each
        /// key.
        /// </summary>
        public static string Tooltip_SelectRouteHigherIndex { get { return ResourceManager.GetString("Tooltip_SelectRouteHigherIndex", resourceCulture); } }

        public static string Tooltip_SelectRouteLowerIndex { get { return ResourceManager.GetString("Tooltip_SelectRouteLowerIndex", resourceCulture); } }

        /// <summary>
        /// Although the key names an action in the database view, the getter only returns text. It
        /// selects nothing and reads no view state.
        /// </summary>
        public static string Tooltip_SelectsThisElementInTheDatabaseView { get { return ResourceManager.GetString("Tooltip_SelectsThisElementInTheDatabaseView", resourceCulture); } }

        public static string Tooltip_SelectTheApplicationToStartAfterExport { get { return ResourceManager.GetString("Tooltip_SelectTheApplicationToStartAfterExport", resourceCulture); } }

        public static string Tooltip_SelectTheSettingsUsedToExportTheCurrentRoute { get { return ResourceManager.GetString("Tooltip_SelectTheSettingsUsedToExportTheCurrentRoute", resourceCulture); } }

        /// <summary>
        /// This getter takes no parameters, like all others here, so it returns the same text for
        /// every track or route until resourceCulture changes.
        /// </summary>
        public static string Tooltip_SelectValidTrackOrRoute { get { return ResourceManager.GetString("Tooltip_SelectValidTrackOrRoute", resourceCulture); } }

        public static string Tooltip_SelectWindingRoute { get { return ResourceManager.GetString("Tooltip_SelectWindingRoute", resourceCulture); } }

        public static string Tooltip_SetCustomColor { get { return ResourceManager.GetString("Tooltip_SetCustomColor", resourceCulture); } }

        public static string Tooltip_SetMouseClickBehavior { get { return ResourceManager.GetString("Tooltip_SetMouseClickBehavior", resourceCulture); } }

        public static string Tooltip_SetNamesOfRoutePointsAutomatically { get { return ResourceManager.GetString("Tooltip_SetNamesOfRoutePointsAutomatically", resourceCulture); } }

        public static string Tooltip_SetRoutePointAsStartingPoint { get { return ResourceManager.GetString("Tooltip_SetRoutePointAsStartingPoint", resourceCulture); } }

        public static string Tooltip_SetTimeOfStartOrArrival { get { return ResourceManager.GetString("Tooltip_SetTimeOfStartOrArrival", resourceCulture); } }

        public static string Tooltip_SetTimeType { get { return ResourceManager.GetString("Tooltip_SetTimeType", resourceCulture); } }

        /// <summary>
        /// Tooltip_Settings is looked up by its full key. It cannot return the text of
        /// Tooltip_ShowHideTheSettings or any other key that merely contains the same word.
        /// </summary>
        public static string Tooltip_Settings { get { return ResourceManager.GetString("Tooltip_Settings", resourceCulture); } }

        public static string Tooltip_ShapingOffManualAuto { get { return ResourceManager.GetString("Tooltip_ShapingOffManualAuto", resourceCulture); } }

        /// <summary>
        /// Tooltip_Share and VideoPlayer_Share further down are two keys, so the same word can be
        /// worded differently for the tooltip and for the player. Changing one entry leaves the
        /// other's text unchanged.
        /// </summary>
        public static string Tooltip_Share { get { return ResourceManager.GetString("Tooltip_Share", resourceCulture); } }

        /// <summary>
        /// The ShareAll keys for routes and tracks are read independently. The StopSharingAll keys
        /// further down are also separate, so start texts and stop texts never share an entry.
        /// </summary>
        public static string Tooltip_ShareAllRoutesWithAllUsers { get { return ResourceManager.GetString("Tooltip_ShareAllRoutesWithAllUsers", resourceCulture); } }

        public static string Tooltip_ShareAllTracksWithAllUsers { get { return ResourceManager.GetString("Tooltip_ShareAllTracksWithAllUsers", resourceCulture); } }

        public static string Tooltip_ShareSelectedRouteWithOtherUsers { get { return ResourceManager.GetString("Tooltip_ShareSelectedRouteWithOtherUsers", resourceCulture); } }

        public static string Tooltip_ShareSelectedTrackWithOtherUsers { get { return ResourceManager.GetString("Tooltip_ShareSelectedTrackWithOtherUsers", resourceCulture); } }

        public static string Tooltip_ShareThisRouteWithInstantSharing { get { return ResourceManager.GetString("Tooltip_ShareThisRouteWithInstantSharing", resourceCulture); } }

        public static string Tooltip_ShareThisTrackWithInstantSharing { get { return ResourceManager.GetString("Tooltip_ShareThisTrackWithInstantSharing", resourceCulture); } }

        /// <summary>
        /// The three cloud sharing tooltips from here differ only in the service named in their
        /// keys. Adding another service means adding both a property and a resource entry with the
        /// matching key.
        /// </summary>
        public static string Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourAppleICloudDrive { get { return ResourceManager.GetString("Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourAppleICloudDrive", resourceCulture); } }

        public static string Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourGoogleDrive { get { return ResourceManager.GetString("Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourGoogleDrive", resourceCulture); } }

        public static string Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourMicrosoftOneDrive { get { return ResourceManager.GetString("Tooltip_ShareTracksRoutesAndPOIsWithOtherDevicesWithYourMicrosoftOneDrive", resourceCulture); } }

        public static string Tooltip_ShowAllPOIs { get { return ResourceManager.GetString("Tooltip_ShowAllPOIs", resourceCulture); } }

        public static string Tooltip_ShowHideTheMainMenu { get { return ResourceManager.GetString("Tooltip_ShowHideTheMainMenu", resourceCulture); } }

        public static string Tooltip_ShowHideTheSettings { get { return ResourceManager.GetString("Tooltip_ShowHideTheSettings", resourceCulture); } }

        public static string Tooltip_ShowNextPicture { get { return ResourceManager.GetString("Tooltip_ShowNextPicture", resourceCulture); } }

        public static string Tooltip_ShowOrHideCurrentOrAllAvailableLanguages { get { return ResourceManager.GetString("Tooltip_ShowOrHideCurrentOrAllAvailableLanguages", resourceCulture); } }

        public static string Tooltip_ShowOrHidePOIsAndPauses { get { return ResourceManager.GetString("Tooltip_ShowOrHidePOIsAndPauses", resourceCulture); } }

        /// <summary>
        /// Returns tooltip text only. It reads no password and changes no input field.
        /// </summary>
        public static string Tooltip_ShowOrHideThePassword { get { return ResourceManager.GetString("Tooltip_ShowOrHideThePassword", resourceCulture); } }

        public static string Tooltip_ShowPasses { get { return ResourceManager.GetString("Tooltip_ShowPasses", resourceCulture); } }

        public static string Tooltip_ShowPreviousPicture { get { return ResourceManager.GetString("Tooltip_ShowPreviousPicture", resourceCulture); } }

        public static string Tooltip_ShowRoutingOverlays { get { return ResourceManager.GetString("Tooltip_ShowRoutingOverlays", resourceCulture); } }

        /// <summary>
        /// The route and track elevation profile tooltips use two keys.
        /// Tooltip_ShowsTheSurfaceProfile has one key, with no route or track split.
        /// </summary>
        public static string Tooltip_ShowsTheElevationProfileOfTheSelectedRoute { get { return ResourceManager.GetString("Tooltip_ShowsTheElevationProfileOfTheSelectedRoute", resourceCulture); } }

        public static string Tooltip_ShowsTheElevationProfileOfTheSelectedTrack { get { return ResourceManager.GetString("Tooltip_ShowsTheElevationProfileOfTheSelectedTrack", resourceCulture); } }

        public static string Tooltip_ShowsTheSurfaceProfile { get { return ResourceManager.GetString("Tooltip_ShowsTheSurfaceProfile", resourceCulture); } }

        public static string Tooltip_ShowsTheTrackOrRouteInfos { get { return ResourceManager.GetString("Tooltip_ShowsTheTrackOrRouteInfos", resourceCulture); } }

        public static string Tooltip_ShowThisPOIOnTheMap { get { return ResourceManager.GetString("Tooltip_ShowThisPOIOnTheMap", resourceCulture); } }

        public static string Tooltip_SortProfilesByName { get { return ResourceManager.GetString("Tooltip_SortProfilesByName", resourceCulture); } }

        /// <summary>
        /// The four sort-order tooltips form two pairs, ascending and descending for routes and for
        /// tracks. Each of the four keys is read on its own.
        /// </summary>
        public static string Tooltip_SortRoutesInAscendingOrder { get { return ResourceManager.GetString("Tooltip_SortRoutesInAscendingOrder", resourceCulture); } }

        public static string Tooltip_SortRoutesInDescendingOrder { get { return ResourceManager.GetString("Tooltip_SortRoutesInDescendingOrder", resourceCulture); } }

        public static string Tooltip_SortTracksInAscendingOrder { get { return ResourceManager.GetString("Tooltip_SortTracksInAscendingOrder", resourceCulture); } }

        public static string Tooltip_SortTracksInDescendingOrder { get { return ResourceManager.GetString("Tooltip_SortTracksInDescendingOrder", resourceCulture); } }

        public static string Tooltip_SortVehiclesByName { get { return ResourceManager.GetString("Tooltip_SortVehiclesByName", resourceCulture); } }

        public static string Tooltip_SpeedCamerasAlongTrackOrRoute { get { return ResourceManager.GetString("Tooltip_SpeedCamerasAlongTrackOrRoute", resourceCulture); } }

        public static string Tooltip_SpeedMapping { get { return ResourceManager.GetString("Tooltip_SpeedMapping", resourceCulture); } }

        public static string Tooltip_SplitsLongRoutesIntoSmallerRoutesAutomatically { get { return ResourceManager.GetString("Tooltip_SplitsLongRoutesIntoSmallerRoutesAutomatically", resourceCulture); } }

        public static string Tooltip_SplitsLongRoutesIntoTracksAutomatically { get { return ResourceManager.GetString("Tooltip_SplitsLongRoutesIntoTracksAutomatically", resourceCulture); } }

        /// <summary>
        /// Several keys from here name starting a route, from here, at my location, from this
        /// location or at this POI. Because they are separate entries, the returned wording can
        /// differ between them even where the meaning overlaps.
        /// </summary>
        public static string Tooltip_StartANewRouteFromHere { get { return ResourceManager.GetString("Tooltip_StartANewRouteFromHere", resourceCulture); } }

        public static string Tooltip_StartAtMyLocation { get { return ResourceManager.GetString("Tooltip_StartAtMyLocation", resourceCulture); } }

        public static string Tooltip_StartEnd { get { return ResourceManager.GetString("Tooltip_StartEnd", resourceCulture); } }

        public static string Tooltip_StartLocationSearch { get { return ResourceManager.GetString("Tooltip_StartLocationSearch", resourceCulture); } }

        public static string Tooltip_StartRouteFromHere { get { return ResourceManager.GetString("Tooltip_StartRouteFromHere", resourceCulture); } }

        public static string Tooltip_StartRouteFromThisLocation { get { return ResourceManager.GetString("Tooltip_StartRouteFromThisLocation", resourceCulture); } }

        public static string Tooltip_StartsRouteAtThisPOI { get { return ResourceManager.GetString("Tooltip_StartsRouteAtThisPOI", resourceCulture); } }

        public static string Tooltip_StartsTheAddressSearch { get { return ResourceManager.GetString("Tooltip_StartsTheAddressSearch", resourceCulture); } }

        public static string Tooltip_StartsTheSearchForCitiesAndPOIs { get { return ResourceManager.GetString("Tooltip_StartsTheSearchForCitiesAndPOIs", resourceCulture); } }

        public static string Tooltip_StickyNotes { get { return ResourceManager.GetString("Tooltip_StickyNotes", resourceCulture); } }

        public static string Tooltip_StopAnimation { get { return ResourceManager.GetString("Tooltip_StopAnimation", resourceCulture); } }

        public static string Tooltip_StopSharingAllRoutes { get { return ResourceManager.GetString("Tooltip_StopSharingAllRoutes", resourceCulture); } }

        public static string Tooltip_StopSharingAllTracks { get { return ResourceManager.GetString("Tooltip_StopSharingAllTracks", resourceCulture); } }

        public static string Tooltip_Streetview { get { return ResourceManager.GetString("Tooltip_Streetview", resourceCulture); } }

        public static string Tooltip_SwitchesToTheDatabaseView { get { return ResourceManager.GetString("Tooltip_SwitchesToTheDatabaseView", resourceCulture); } }

        public static string Tooltip_SwitchesToTheSmartFoldersView { get { return ResourceManager.GetString("Tooltip_SwitchesToTheSmartFoldersView", resourceCulture); } }

        public static string Tooltip_SwitchAllanexOnOff { get { return ResourceManager.GetString("Tooltip_SwitchAllanexOnOff", resourceCulture); } }

        public static string Tooltip_SwitchUserProfiles { get { return ResourceManager.GetString("Tooltip_SwitchUserProfiles", resourceCulture); } }

        public static string Tooltip_SyncAdditionalData { get { return ResourceManager.GetString("Tooltip_SyncAdditionalData", resourceCulture); } }

        public static string Tooltip_SynchronizeAlleOneDrive { get { return ResourceManager.GetString("Tooltip_SynchronizeAlleOneDrive", resourceCulture); } }

        public static string Tooltip_SyncrhonizeAll { get { return ResourceManager.GetString("Tooltip_SyncrhonizeAll", resourceCulture); } }

        public static string Tooltip_TermsOfUse { get { return ResourceManager.GetString("Tooltip_TermsOfUse", resourceCulture); } }

        public static string Tooltip_TheAddressOfTheTileServerUsedByThisMapMode { get { return ResourceManager.GetString("Tooltip_TheAddressOfTheTileServerUsedByThisMapMode", resourceCulture); } }

        public static string Tooltip_TheBaseMapThatWillBeShownWithTransparentTiles { get { return ResourceManager.GetString("Tooltip_TheBaseMapThatWillBeShownWithTransparentTiles", resourceCulture); } }

        public static string Tooltip_TheCachingModeForMapTiles { get { return ResourceManager.GetString("Tooltip_TheCachingModeForMapTiles", resourceCulture); } }

        public static string Tooltip_TheColorOfTheBackgroundWhenTheMercatorModeIsActive { get { return ResourceManager.GetString("Tooltip_TheColorOfTheBackgroundWhenTheMercatorModeIsActive", resourceCulture); } }

        /// <summary>
        /// The cumulated elevation tooltips (down, up, and up and down) are three entries. These
        /// getters compute no elevation values and return only the text.
        /// </summary>
        public static string Tooltip_TheCumulatedElevationDown { get { return ResourceManager.GetString("Tooltip_TheCumulatedElevationDown", resourceCulture); } }

        public static string Tooltip_TheCumulatedElevationUp { get { return ResourceManager.GetString("Tooltip_TheCumulatedElevationUp", resourceCulture); } }

        public static string Tooltip_TheCumulatedElevationUpAndDown { get { return ResourceManager.GetString("Tooltip_TheCumulatedElevationUpAndDown", resourceCulture); } }

        public static string Tooltip_TheMaximumValueOfElevation { get { return ResourceManager.GetString("Tooltip_TheMaximumValueOfElevation", resourceCulture); } }

        public static string Tooltip_ThePathWhereTheTilesAreCachedLocally { get { return ResourceManager.GetString("Tooltip_ThePathWhereTheTilesAreCachedLocally", resourceCulture); } }

        public static string Tooltip_Thickness { get { return ResourceManager.GetString("Tooltip_Thickness", resourceCulture); } }

        public static string Tooltip_TogglePushpins { get { return ResourceManager.GetString("Tooltip_TogglePushpins", resourceCulture); } }

        /// <summary>
        /// Returns a fixed label. No curve count is computed or inserted by the getter.
        /// </summary>
        public static string Tooltip_TotalNumberOfCurves { get { return ResourceManager.GetString("Tooltip_TotalNumberOfCurves", resourceCulture); } }

        public static string Tooltip_TrackEditor { get { return ResourceManager.GetString("Tooltip_TrackEditor", resourceCulture); } }

        public static string Tooltip_TrackVersioning { get { return ResourceManager.GetString("Tooltip_TrackVersioning", resourceCulture); } }

        public static string Tooltip_TranslateDisplayname { get { return ResourceManager.GetString("Tooltip_TranslateDisplayname", resourceCulture); } }

        public static string Tooltip_TriesToDetectAConnectedDevice { get { return ResourceManager.GetString("Tooltip_TriesToDetectAConnectedDevice", resourceCulture); } }

        public static string Tooltip_TryToRestoreLicense { get { return ResourceManager.GetString("Tooltip_TryToRestoreLicense", resourceCulture); } }

        public static string Tooltip_UndocksThisView { get { return ResourceManager.GetString("Tooltip_UndocksThisView", resourceCulture); } }

        public static string Tooltip_UndoLastChange { get { return ResourceManager.GetString("Tooltip_UndoLastChange", resourceCulture); } }

        public static string Tooltip_UnlockTheMapToFitTracksOrRoutesProperly { get { return ResourceManager.GetString("Tooltip_UnlockTheMapToFitTracksOrRoutesProperly", resourceCulture); } }

        public static string Tooltip_UnselectAllTracksOrRoutes { get { return ResourceManager.GetString("Tooltip_UnselectAllTracksOrRoutes", resourceCulture); } }

        /// <summary>
        /// The UpdateAll keys from here and Tooltip_UpdateSelectedElementsOnly are read separately.
        /// None of these getters performs an update.
        /// </summary>
        public static string Tooltip_UpdateAllElements { get { return ResourceManager.GetString("Tooltip_UpdateAllElements", resourceCulture); } }

        public static string Tooltip_UpdateAllElementsOfTheSmartFolder { get { return ResourceManager.GetString("Tooltip_UpdateAllElementsOfTheSmartFolder", resourceCulture); } }

        public static string Tooltip_UpdateAllPOICategories { get { return ResourceManager.GetString("Tooltip_UpdateAllPOICategories", resourceCulture); } }

        public static string Tooltip_UpdateAllTypes { get { return ResourceManager.GetString("Tooltip_UpdateAllTypes", resourceCulture); } }

        /// <summary>
        /// The email, nickname and password update tooltips are three keys read the same way. Each
        /// returns text only and sends or stores nothing.
        /// </summary>
        public static string Tooltip_UpdateEmail { get { return ResourceManager.GetString("Tooltip_UpdateEmail", resourceCulture); } }

        public static string Tooltip_UpdateNickname { get { return ResourceManager.GetString("Tooltip_UpdateNickname", resourceCulture); } }

        public static string Tooltip_UpdatePassword { get { return ResourceManager.GetString("Tooltip_UpdatePassword", resourceCulture); } }

        public static string Tooltip_UpdateSelectedElementsOnly { get { return ResourceManager.GetString("Tooltip_UpdateSelectedElementsOnly", resourceCulture); } }

        public static string Tooltip_UpdatesTheCurrentRoutePointToThisLocation { get { return ResourceManager.GetString("Tooltip_UpdatesTheCurrentRoutePointToThisLocation", resourceCulture); } }

        public static string Tooltip_USBImport { get { return ResourceManager.GetString("Tooltip_USBImport", resourceCulture); } }

        public static string Tooltip_UseQuickRouting { get { return ResourceManager.GetString("Tooltip_UseQuickRouting", resourceCulture); } }

        public static string Tooltip_UseThisCategoryForCurrentPOI { get { return ResourceManager.GetString("Tooltip_UseThisCategoryForCurrentPOI", resourceCulture); } }

        public static string Tooltip_UseThisToFilterTheListAbove { get { return ResourceManager.GetString("Tooltip_UseThisToFilterTheListAbove", resourceCulture); } }

        /// <summary>
        /// The validate and verify tooltips from here only return text. No address or location
        /// check happens in these getters.
        /// </summary>
        public static string Tooltip_ValidatePOIAddress { get { return ResourceManager.GetString("Tooltip_ValidatePOIAddress", resourceCulture); } }

        public static string Tooltip_ValidatesTheDataOfAllMatchingPOIs { get { return ResourceManager.GetString("Tooltip_ValidatesTheDataOfAllMatchingPOIs", resourceCulture); } }

        public static string Tooltip_ValidateTheSelectedPOIOnly { get { return ResourceManager.GetString("Tooltip_ValidateTheSelectedPOIOnly", resourceCulture); } }

        public static string Tooltip_VerifyAddressOfSelectedRoutePoint { get { return ResourceManager.GetString("Tooltip_VerifyAddressOfSelectedRoutePoint", resourceCulture); } }

        public static string Tooltip_VerifyThisLocation { get { return ResourceManager.GetString("Tooltip_VerifyThisLocation", resourceCulture); } }

        public static string Tooltip_ViewThisVersion { get { return ResourceManager.GetString("Tooltip_ViewThisVersion", resourceCulture); } }

        public static string Tooltip_ViewWithGoogleStreetview { get { return ResourceManager.GetString("Tooltip_ViewWithGoogleStreetview", resourceCulture); } }

        public static string Tooltip_WatchThisVideo { get { return ResourceManager.GetString("Tooltip_WatchThisVideo", resourceCulture); } }

        public static string Tooltip_WeatherMap { get { return ResourceManager.GetString("Tooltip_WeatherMap", resourceCulture); } }

        /// <summary>
        /// The five zoom tooltips from here (ZoomIn, ZoomIntoMap, ZoomOut, ZoomOutOfTheMap,
        /// ZoomsIntoTheMap) are five keys. Choosing one over another at a call site changes only
        /// which entry is read.
        /// </summary>
        public static string Tooltip_ZoomIn { get { return ResourceManager.GetString("Tooltip_ZoomIn", resourceCulture); } }

        public static string Tooltip_ZoomIntoMap { get { return ResourceManager.GetString("Tooltip_ZoomIntoMap", resourceCulture); } }

        public static string Tooltip_ZoomOut { get { return ResourceManager.GetString("Tooltip_ZoomOut", resourceCulture); } }

        public static string Tooltip_ZoomOutOfTheMap { get { return ResourceManager.GetString("Tooltip_ZoomOutOfTheMap", resourceCulture); } }

        public static string Tooltip_ZoomsIntoTheMap { get { return ResourceManager.GetString("Tooltip_ZoomsIntoTheMap", resourceCulture); } }

        /// <summary>
        /// The key names a unit, but the getter converts nothing. The text shown is whatever the
        /// resource entry holds for resourceCulture, and the same holds for the elevation metres
        /// label below.
        /// </summary>
        public static string TrackAnalysis_DistanceKilometres { get { return ResourceManager.GetString("TrackAnalysis_DistanceKilometres", resourceCulture); } }

        public static string TrackAnalysis_ElevationDistanceAnalysis { get { return ResourceManager.GetString("TrackAnalysis_ElevationDistanceAnalysis", resourceCulture); } }

        public static string Trackanalysis_ElevationMetres { get { return ResourceManager.GetString("Trackanalysis_ElevationMetres", resourceCulture); } }

        public static string TrackAnalysis_ElevationProfile { get { return ResourceManager.GetString("TrackAnalysis_ElevationProfile", resourceCulture); } }

        /// <summary>
        /// Returns a fixed message. The getter does not check whether any elevation or speed data
        /// exists.
        /// </summary>
        public static string TrackAnalysis_NoElevationOrSpeedData { get { return ResourceManager.GetString("TrackAnalysis_NoElevationOrSpeedData", resourceCulture); } }

        public static string TrackAnalysis_Speed { get { return ResourceManager.GetString("TrackAnalysis_Speed", resourceCulture); } }

        public static string TrackAnalysis_SpeedDistanceAnalysis { get { return ResourceManager.GetString("TrackAnalysis_SpeedDistanceAnalysis", resourceCulture); } }

        public static string TrackAnalysis_SpeedProfile { get { return ResourceManager.GetString("TrackAnalysis_SpeedProfile", resourceCulture); } }

        /// <summary>
        /// The TrackAutoSplit_ getters return option labels only. No splitting, distance threshold
        /// or point selection happens here.
        /// </summary>
        public static string TrackAutoSplit_AllRoutePoints { get { return ResourceManager.GetString("TrackAutoSplit_AllRoutePoints", resourceCulture); } }

        public static string TrackAutoSplit_MinDistance { get { return ResourceManager.GetString("TrackAutoSplit_MinDistance", resourceCulture); } }

        public static string TrackAutoSplit_POIs { get { return ResourceManager.GetString("TrackAutoSplit_POIs", resourceCulture); } }

        public static string TrackAutoSplit_ViaPoints { get { return ResourceManager.GetString("TrackAutoSplit_ViaPoints", resourceCulture); } }

        public static string TrackColoring_ExportFixedColor { get { return ResourceManager.GetString("TrackColoring_ExportFixedColor", resourceCulture); } }

        /// <summary>
        /// The number in each TrackDisplayOption_ key is part of the name only. Nothing here parses
        /// or applies it. For example, Max1000 and Max10000 are unrelated keys to the lookup, and
        /// reading one never falls back to the other.
        /// </summary>
        public static string TrackDisplayOption_Max1000 { get { return ResourceManager.GetString("TrackDisplayOption_Max1000", resourceCulture); } }

        public static string TrackDisplayOption_Max10000 { get { return ResourceManager.GetString("TrackDisplayOption_Max10000", resourceCulture); } }

        public static string TrackDisplayOption_Max100000 { get { return ResourceManager.GetString("TrackDisplayOption_Max100000", resourceCulture); } }

        public static string TrackDisplayOption_Max2000 { get { return ResourceManager.GetString("TrackDisplayOption_Max2000", resourceCulture); } }

        public static string TrackDisplayOption_Max20000 { get { return ResourceManager.GetString("TrackDisplayOption_Max20000", resourceCulture); } }

        public static string TrackDisplayOption_Max30000 { get { return ResourceManager.GetString("TrackDisplayOption_Max30000", resourceCulture); } }

        public static string TrackDisplayOption_Max5000 { get { return ResourceManager.GetString("TrackDisplayOption_Max5000", resourceCulture); } }

        public static string TrackDisplayOption_Max50000 { get { return ResourceManager.GetString("TrackDisplayOption_Max50000", resourceCulture); } }

        /// <summary>
        /// The TrackSorting_ getters hold no sort logic and return display labels only. A new sort
        /// label needs both a property here and a resource entry whose name equals its key literal.
        /// </summary>
        public static string TrackSorting_Curviness { get { return ResourceManager.GetString("TrackSorting_Curviness", resourceCulture); } }

        public static string TrackSorting_DateTime { get { return ResourceManager.GetString("TrackSorting_DateTime", resourceCulture); } }

        public static string TrackSorting_Difficulty { get { return ResourceManager.GetString("TrackSorting_Difficulty", resourceCulture); } }

        public static string TrackSorting_Distance { get { return ResourceManager.GetString("TrackSorting_Distance", resourceCulture); } }

        public static string TrackSorting_Duration { get { return ResourceManager.GetString("TrackSorting_Duration", resourceCulture); } }

        public static string TrackSorting_MaxElevation { get { return ResourceManager.GetString("TrackSorting_MaxElevation", resourceCulture); } }

        /// <summary>
        /// TrackSorting_Mountainous and TrackSorting_Mountainousness are two keys. Code that wants
        /// one label must use that exact key, because neither lookup falls back to the other.
        /// </summary>
        public static string TrackSorting_Mountainous { get { return ResourceManager.GetString("TrackSorting_Mountainous", resourceCulture); } }

        public static string TrackSorting_Mountainousness { get { return ResourceManager.GetString("TrackSorting_Mountainousness", resourceCulture); } }

        public static string TrackSorting_Name { get { return ResourceManager.GetString("TrackSorting_Name", resourceCulture); } }

        public static string TrackSorting_Roundtrip { get { return ResourceManager.GetString("TrackSorting_Roundtrip", resourceCulture); } }

        public static string TrackSorting_TopSpeed { get { return ResourceManager.GetString("TrackSorting_TopSpeed", resourceCulture); } }

        /// <summary>
        /// This value is read fresh on every get. A placeholder that reads it after resourceCulture
        /// changes gets the new culture's text, but a string handed out earlier stays as it was,
        /// because strings are immutable.
        /// </summary>
        public static string TreeViewDummy_IsLoading { get { return ResourceManager.GetString("TreeViewDummy_IsLoading", resourceCulture); } }

        public static string Ttitle_EditPOIs { get { return ResourceManager.GetString("Ttitle_EditPOIs", resourceCulture); } }

        /// <summary>
        /// The three UserProfiles_ labels are independent entries. These getters define no ranking
        /// or ordering among them.
        /// </summary>
        public static string UserProfiles_Advanced { get { return ResourceManager.GetString("UserProfiles_Advanced", resourceCulture); } }

        public static string UserProfiles_Beginner { get { return ResourceManager.GetString("UserProfiles_Beginner", resourceCulture); } }

        public static string UserProfiles_Expert { get { return ResourceManager.GetString("UserProfiles_Expert", resourceCulture); } }

        /// <summary>
        /// The VideoPlayer_ labels for continue, pause, play, share and stop are read separately. A
        /// control that toggles between play and pause must read the matching property each time
        /// its state changes.
        /// </summary>
        public static string VideoPlayer_Continue { get { return ResourceManager.GetString("VideoPlayer_Continue", resourceCulture); } }

        public static string VideoPlayer_Pause { get { return ResourceManager.GetString("VideoPlayer_Pause", resourceCulture); } }

        public static string VideoPlayer_Play { get { return ResourceManager.GetString("VideoPlayer_Play", resourceCulture); } }

        public static string VideoPlayer_Share { get { return ResourceManager.GetString("VideoPlayer_Share", resourceCulture); } }

        public static string VideoPlayer_Stop { get { return ResourceManager.GetString("VideoPlayer_Stop", resourceCulture); } }

        /// <summary>
        /// The Warning_ texts are returned as plain strings. The getters show no dialog and delete
        /// nothing, so any confirmation step belongs to the caller.
        /// </summary>
        public static string Warning_AllDatabaseItemsWillBeDeleted { get { return ResourceManager.GetString("Warning_AllDatabaseItemsWillBeDeleted", resourceCulture); } }

        public static string Warning_CleanupExportDirectoryFailed { get { return ResourceManager.GetString("Warning_CleanupExportDirectoryFailed", resourceCulture); } }

        public static string Warning_CloseAllTracksAndRoutes { get { return ResourceManager.GetString("Warning_CloseAllTracksAndRoutes", resourceCulture); } }

        public static string Warning_CreateDatabaseDataWillGetLost { get { return ResourceManager.GetString("Warning_CreateDatabaseDataWillGetLost", resourceCulture); } }

        public static string Warning_DeleteThesePOIsPermanently { get { return ResourceManager.GetString("Warning_DeleteThesePOIsPermanently", resourceCulture); } }

        public static string Warning_ExportAllFilesWillBeDeleted { get { return ResourceManager.GetString("Warning_ExportAllFilesWillBeDeleted", resourceCulture); } }

        /// <summary>
        /// Warning_ExportRoutesEndedWithErrors and Warning_ExportSelectedTrackEndedWithErrors are
        /// separate keys. Route and track export errors can therefore carry different wording.
        /// </summary>
        public static string Warning_ExportRoutesEndedWithErrors { get { return ResourceManager.GetString("Warning_ExportRoutesEndedWithErrors", resourceCulture); } }

        public static string Warning_GarageOrProfilesEmpty { get { return ResourceManager.GetString("Warning_GarageOrProfilesEmpty", resourceCulture); } }

        /// <summary>
        /// Watermark_SelectHashtag and WaterSign_FreeEdition use different key prefixes. Each
        /// literal must match its resource entry exactly, prefix included.
        /// </summary>
        public static string Watermark_SelectHashtag { get { return ResourceManager.GetString("Watermark_SelectHashtag", resourceCulture); } }

        public static string WaterSign_FreeEdition { get { return ResourceManager.GetString("WaterSign_FreeEdition", resourceCulture); } }

        /// <summary>
        /// The weekday names come from these resource entries under resourceCulture, not from the
        /// framework's culture calendar data. They show whatever translations the resource data
        /// supplies.
        /// </summary>
        public static string Weekday_Friday { get { return ResourceManager.GetString("Weekday_Friday", resourceCulture); } }

        public static string Weekday_Monday { get { return ResourceManager.GetString("Weekday_Monday", resourceCulture); } }

        public static string Weekday_Saturday { get { return ResourceManager.GetString("Weekday_Saturday", resourceCulture); } }

        public static string Weekday_Sunday { get { return ResourceManager.GetString("Weekday_Sunday", resourceCulture); } }

        public static string Weekday_Thursday { get { return ResourceManager.GetString("Weekday_Thursday", resourceCulture); } }

        public static string Weekday_Tuesday { get { return ResourceManager.GetString("Weekday_Tuesday", resourceCulture); } }

        /// <summary>
        /// AiQuestion_RouteDescriptionV2 and AiQuestion_RouteDescriptionV3 are two independent
        /// entries. Nothing in these getters chooses between them, so the caller decides which one
        /// is read.
        /// </summary>
        public static string AiQuestion_RouteDescriptionV2 { get { return ResourceManager.GetString("AiQuestion_RouteDescriptionV2", resourceCulture); } }

        public static string AiQuestion_RouteDescriptionV3 { get { return ResourceManager.GetString("AiQuestion_RouteDescriptionV3", resourceCulture); } }

        /// <summary>
        /// Where a property sits in the class has no effect on the lookup. Only the key literal
        /// passed to GetString decides which entry is returned.
        /// </summary>
        public static string Title_ExportSelectedTrack { get { return ResourceManager.GetString("Title_ExportSelectedTrack", resourceCulture); } }

        public static string Warning_ExportSelectedTrackEndedWithErrors { get { return ResourceManager.GetString("Warning_ExportSelectedTrackEndedWithErrors", resourceCulture); } }
    }
}
