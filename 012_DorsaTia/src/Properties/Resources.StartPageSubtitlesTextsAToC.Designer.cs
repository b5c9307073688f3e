namespace DorsaTia.Properties
{
    public partial class Resources
    {
        public static string StartPageActionButtonsView_SwitchesTheElevationMappingOnOff
        {
            get { return ResourceManager.GetString("StartPageActionButtonsView_SwitchesTheElevationMappingOnOff", resourceCulture); }
        }

        public static string StartPageActionButtonsView_SwitchesTheMapMode
        {
            get { return ResourceManager.GetString("StartPageActionButtonsView_SwitchesTheMapMode", resourceCulture); }
        }

        public static string StartPageActionButtonsView_SwitchesTheSpeedMappingOnOff
        {
            get { return ResourceManager.GetString("StartPageActionButtonsView_SwitchesTheSpeedMappingOnOff", resourceCulture); }
        }

        public static string StartPageActionButtonsView_SwitchesTheStreetviewOnOff
        {
            get { return ResourceManager.GetString("StartPageActionButtonsView_SwitchesTheStreetviewOnOff", resourceCulture); }
        }

        public static string StartPageAssistantView_ExchangeTracksAndRoutesWithInstantSharing
        {
            get { return ResourceManager.GetString("StartPageAssistantView_ExchangeTracksAndRoutesWithInstantSharing", resourceCulture); }
        }

        public static string StartPageAssistantView_GPXEnablesTheInteroperabilityWithManyOtherSystems
        {
            get { return ResourceManager.GetString("StartPageAssistantView_GPXEnablesTheInteroperabilityWithManyOtherSystems", resourceCulture); }
        }

        public static string StartPageBasicsView_BasicFunctionality
        {
            get { return ResourceManager.GetString("StartPageBasicsView_BasicFunctionality", resourceCulture); }
        }

        public static string StartPageBasicsView_Text01
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text01", resourceCulture); }
        }

        public static string StartPageBasicsView_Text02
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text02", resourceCulture); }
        }

        public static string StartPageBasicsView_Text03
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text03", resourceCulture); }
        }

        public static string StartPageBasicsView_Text04
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text04", resourceCulture); }
        }

        public static string StartPageBasicsView_Text05
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text05", resourceCulture); }
        }

        public static string StartPageBasicsView_Text06
        {
            get { return ResourceManager.GetString("StartPageBasicsView_Text06", resourceCulture); }
        }

        public static string StartPageDialogView_Subtitle
        {
            get { return ResourceManager.GetString("StartPageDialogView_Subtitle", resourceCulture); }
        }

        public static string StartPagePopupsView_AddsAPauseToCurrentPoint
        {
            get { return ResourceManager.GetString("StartPagePopupsView_AddsAPauseToCurrentPoint", resourceCulture); }
        }

        public static string StartPagePopupsView_AddsAPOIAtClickedLocation
        {
            get { return ResourceManager.GetString("StartPagePopupsView_AddsAPOIAtClickedLocation", resourceCulture); }
        }

        public static string StartPagePopupsView_AppendsPointToCurrentRoute
        {
            get { return ResourceManager.GetString("StartPagePopupsView_AppendsPointToCurrentRoute", resourceCulture); }
        }

        public static string StartPagePopupsView_CalculatesAllSegmentsOfCurrentRoute
        {
            get { return ResourceManager.GetString("StartPagePopupsView_CalculatesAllSegmentsOfCurrentRoute", resourceCulture); }
        }

        public static string StartPagePopupsView_CreatesNewRouteAtClickedLocation
        {
            get { return ResourceManager.GetString("StartPagePopupsView_CreatesNewRouteAtClickedLocation", resourceCulture); }
        }

        public static string StartPagePopupsView_DeletesAllCalculatedSegmentsOfCurrentRoute
        {
            get { return ResourceManager.GetString("StartPagePopupsView_DeletesAllCalculatedSegmentsOfCurrentRoute", resourceCulture); }
        }

        public static string StartPagePopupsView_DeletesTheSelectedPoint
        {
            get { return ResourceManager.GetString("StartPagePopupsView_DeletesTheSelectedPoint", resourceCulture); }
        }

        public static string StartPagePopupsView_InsertsANewPointAfterTheSelectedPoint
        {
            get { return ResourceManager.GetString("StartPagePopupsView_InsertsANewPointAfterTheSelectedPoint", resourceCulture); }
        }

        public static string StartPagePopupsView_MouseActionsAndPopups
        {
            get { return ResourceManager.GetString("StartPagePopupsView_MouseActionsAndPopups", resourceCulture); }
        }

        public static string StartPagePopupsView_MovesCurrentPointToClickedLocation
        {
            get { return ResourceManager.GetString("StartPagePopupsView_MovesCurrentPointToClickedLocation", resourceCulture); }
        }

        public static string StartPagePopupsView_OpensTheAddressSearchDialog
        {
            get { return ResourceManager.GetString("StartPagePopupsView_OpensTheAddressSearchDialog", resourceCulture); }
        }

        public static string StartPagePopupsView_OpensThePOISearch
        {
            get { return ResourceManager.GetString("StartPagePopupsView_OpensThePOISearch", resourceCulture); }
        }

        public static string StartPagePopupsView_OpensTheRouteInTheRouteEditor
        {
            get { return ResourceManager.GetString("StartPagePopupsView_OpensTheRouteInTheRouteEditor", resourceCulture); }
        }

        public static string StartPagePopupsView_ZoomsIntoTheMap
        {
            get { return ResourceManager.GetString("StartPagePopupsView_ZoomsIntoTheMap", resourceCulture); }
        }

        public static string StartPagePopupsView_ZoomsOutOfTheMap
        {
            get { return ResourceManager.GetString("StartPagePopupsView_ZoomsOutOfTheMap", resourceCulture); }
        }

        public static string StartPageShortcutsView_ActivatesTheDatabaseView
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_ActivatesTheDatabaseView", resourceCulture); }
        }

        public static string StartPageShortcutsView_AddsARoutepointWhenRouteEditingIsActive
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_AddsARoutepointWhenRouteEditingIsActive", resourceCulture); }
        }

        public static string StartPageShortcutsView_CentersTheMapToTheCurrrentHomeLocation
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_CentersTheMapToTheCurrrentHomeLocation", resourceCulture); }
        }

        public static string StartPageShortcutsView_ClickHereToSeeTheFullList
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_ClickHereToSeeTheFullList", resourceCulture); }
        }

        public static string StartPageShortcutsView_KeyboardShortcuts
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_KeyboardShortcuts", resourceCulture); }
        }

        public static string StartPageShortcutsView_OpensTheStreetviewSplitscreen
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_OpensTheStreetviewSplitscreen", resourceCulture); }
        }

        public static string StartPageShortcutsView_OpensThisHelpPages
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_OpensThisHelpPages", resourceCulture); }
        }

        public static string StartPageShortcutsView_SetsTheFocusToTheQuickFindTextBox
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_SetsTheFocusToTheQuickFindTextBox", resourceCulture); }
        }

        public static string StartPageShortcutsView_SetsTheOrientationOfTheMapToNorth
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_SetsTheOrientationOfTheMapToNorth", resourceCulture); }
        }

        public static string StartPageShortcutsView_StartsRenderingOfAMP4VideoFromtTheSelectedTrack
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_StartsRenderingOfAMP4VideoFromtTheSelectedTrack", resourceCulture); }
        }

        public static string StartPageShortcutsView_SwitchesTheAutoRoutingOnOff
        {
            get { return ResourceManager.GetString("StartPageShortcutsView_SwitchesTheAutoRoutingOnOff", resourceCulture); }
        }

        public static string SubTitle_AddOrModifyAVehicle
        {
            get { return ResourceManager.GetString("SubTitle_AddOrModifyAVehicle", resourceCulture); }
        }

        public static string SubTitle_ColorEditor
        {
            get { return ResourceManager.GetString("SubTitle_ColorEditor", resourceCulture); }
        }

        public static string Subtitle_ColorPalette
        {
            get { return ResourceManager.GetString("Subtitle_ColorPalette", resourceCulture); }
        }

        public static string Subtitle_CreateFavorite
        {
            get { return ResourceManager.GetString("Subtitle_CreateFavorite", resourceCulture); }
        }

        public static string SubTitle_CreateNewRoute
        {
            get { return ResourceManager.GetString("SubTitle_CreateNewRoute", resourceCulture); }
        }

        public static string Subtitle_DeviceSpecificOptionsForExportingRoutes
        {
            get { return ResourceManager.GetString("Subtitle_DeviceSpecificOptionsForExportingRoutes", resourceCulture); }
        }

        public static string Subtitle_DeviceView
        {
            get { return ResourceManager.GetString("Subtitle_DeviceView", resourceCulture); }
        }

        public static string SubTitle_EditRegion
        {
            get { return ResourceManager.GetString("SubTitle_EditRegion", resourceCulture); }
        }

        public static string Subtitle_IconEditor
        {
            get { return ResourceManager.GetString("Subtitle_IconEditor", resourceCulture); }
        }

        public static string Subtitle_ImportContacts
        {
            get { return ResourceManager.GetString("Subtitle_ImportContacts", resourceCulture); }
        }

        public static string Subtitle_ImportOptions
        {
            get { return ResourceManager.GetString("Subtitle_ImportOptions", resourceCulture); }
        }

        public static string SubTitle_ManageFiles
        {
            get { return ResourceManager.GetString("SubTitle_ManageFiles", resourceCulture); }
        }

        public static string Subtitle_ManageHashTags
        {
            get { return ResourceManager.GetString("Subtitle_ManageHashTags", resourceCulture); }
        }

        public static string Subtitle_ManagePOIs
        {
            get { return ResourceManager.GetString("Subtitle_ManagePOIs", resourceCulture); }
        }

        public static string SubTitle_ManageRegionalOffersAndHints
        {
            get { return ResourceManager.GetString("SubTitle_ManageRegionalOffersAndHints", resourceCulture); }
        }

        public static string SubTitle_ManageWhatSInAllanexsBrain
        {
            get { return ResourceManager.GetString("SubTitle_ManageWhatSInAllanexsBrain", resourceCulture); }
        }

        public static string SubTitle_MemoryCard
        {
            get { return ResourceManager.GetString("SubTitle_MemoryCard", resourceCulture); }
        }

        public static string Subtitle_ModifyPOI
        {
            get { return ResourceManager.GetString("Subtitle_ModifyPOI", resourceCulture); }
        }

        public static string Subtitle_POIPowerSearch
        {
            get { return ResourceManager.GetString("Subtitle_POIPowerSearch", resourceCulture); }
        }

        public static string Subtitle_RefineRoute
        {
            get { return ResourceManager.GetString("Subtitle_RefineRoute", resourceCulture); }
        }

        public static string SubTitle_RenameRoute
        {
            get { return ResourceManager.GetString("SubTitle_RenameRoute", resourceCulture); }
        }

        public static string SubTitle_RenameTrack
        {
            get { return ResourceManager.GetString("SubTitle_RenameTrack", resourceCulture); }
        }

        public static string Subtitle_RouteVersions
        {
            get { return ResourceManager.GetString("Subtitle_RouteVersions", resourceCulture); }
        }

        public static string Subtitle_RoutingProfiles
        {
            get { return ResourceManager.GetString("Subtitle_RoutingProfiles", resourceCulture); }
        }

        public static string Subtitle_SaveYourCredentials
        {
            get { return ResourceManager.GetString("Subtitle_SaveYourCredentials", resourceCulture); }
        }

        public static string Subtitle_SearchAddress
        {
            get { return ResourceManager.GetString("Subtitle_SearchAddress", resourceCulture); }
        }

        public static string Subtitle_SplitLongRoutesIntoDailyStages
        {
            get { return ResourceManager.GetString("Subtitle_SplitLongRoutesIntoDailyStages", resourceCulture); }
        }

        public static string Subtitle_TrackVersions
        {
            get { return ResourceManager.GetString("Subtitle_TrackVersions", resourceCulture); }
        }

        public static string Subtitle_VideoOptionsView
        {
            get { return ResourceManager.GetString("Subtitle_VideoOptionsView", resourceCulture); }
        }

        public static string Subtitle_VideoPlayer
        {
            get { return ResourceManager.GetString("Subtitle_VideoPlayer", resourceCulture); }
        }

        public static string Sucess_TestingConfiguredMapModeSucceeded
        {
            get { return ResourceManager.GetString("Sucess_TestingConfiguredMapModeSucceeded", resourceCulture); }
        }

        public static string Text_3DTerrainViewer
        {
            get { return ResourceManager.GetString("Text_3DTerrainViewer", resourceCulture); }
        }

        public static string Text_Abort
        {
            get { return ResourceManager.GetString("Text_Abort", resourceCulture); }
        }

        public static string Text_Absolute
        {
            get { return ResourceManager.GetString("Text_Absolute", resourceCulture); }
        }

        public static string Text_Accident
        {
            get { return ResourceManager.GetString("Text_Accident", resourceCulture); }
        }

        public static string Text_ActivateARegisteredLicense
        {
            get { return ResourceManager.GetString("Text_ActivateARegisteredLicense", resourceCulture); }
        }

        public static string Text_ActivateAzureRoadMap
        {
            get { return ResourceManager.GetString("Text_ActivateAzureRoadMap", resourceCulture); }
        }

        public static string Text_ActivateLicense
        {
            get { return ResourceManager.GetString("Text_ActivateLicense", resourceCulture); }
        }

        public static string Text_ActivateLicenseOnComputer
        {
            get { return ResourceManager.GetString("Text_ActivateLicenseOnComputer", resourceCulture); }
        }

        public static string Text_ActivateLicenseOnThisComputer
        {
            get { return ResourceManager.GetString("Text_ActivateLicenseOnThisComputer", resourceCulture); }
        }

        public static string Text_ActivateRegisteredLicense
        {
            get { return ResourceManager.GetString("Text_ActivateRegisteredLicense", resourceCulture); }
        }

        public static string Text_ActivationOrRestoreNotPossible
        {
            get { return ResourceManager.GetString("Text_ActivationOrRestoreNotPossible", resourceCulture); }
        }

        public static string Text_ActivationOrRestorePossible
        {
            get { return ResourceManager.GetString("Text_ActivationOrRestorePossible", resourceCulture); }
        }

        public static string Text_AddLicense
        {
            get { return ResourceManager.GetString("Text_AddLicense", resourceCulture); }
        }

        public static string Text_AddPOIsToMapAfterImport
        {
            get { return ResourceManager.GetString("Text_AddPOIsToMapAfterImport", resourceCulture); }
        }

        public static string Text_Address
        {
            get { return ResourceManager.GetString("Text_Address", resourceCulture); }
        }

        public static string Text_AddTrack
        {
            get { return ResourceManager.GetString("Text_AddTrack", resourceCulture); }
        }

        public static string Text_AddTrackToRouteExport
        {
            get { return ResourceManager.GetString("Text_AddTrackToRouteExport", resourceCulture); }
        }

        public static string Text_AddVisiblePOIsToTheRoute
        {
            get { return ResourceManager.GetString("Text_AddVisiblePOIsToTheRoute", resourceCulture); }
        }

        public static string Text_Advanced
        {
            get { return ResourceManager.GetString("Text_Advanced", resourceCulture); }
        }

        public static string Text_AerialMode
        {
            get { return ResourceManager.GetString("Text_AerialMode", resourceCulture); }
        }

        public static string Text_AerialNoLabels
        {
            get { return ResourceManager.GetString("Text_AerialNoLabels", resourceCulture); }
        }

        public static string Text_AffectedPOI
        {
            get { return ResourceManager.GetString("Text_AffectedPOI", resourceCulture); }
        }

        public static string Text_AffectedPOIs
        {
            get { return ResourceManager.GetString("Text_AffectedPOIs", resourceCulture); }
        }

        public static string Text_AiDocument
        {
            get { return ResourceManager.GetString("Text_AiDocument", resourceCulture); }
        }

        public static string Text_AIRouteDescriptions
        {
            get { return ResourceManager.GetString("Text_AIRouteDescriptions", resourceCulture); }
        }

        public static string Text_All
        {
            get { return ResourceManager.GetString("Text_All", resourceCulture); }
        }

        public static string Text_AllLanguages
        {
            get { return ResourceManager.GetString("Text_AllLanguages", resourceCulture); }
        }

        public static string Text_AllRoutePoints
        {
            get { return ResourceManager.GetString("Text_AllRoutePoints", resourceCulture); }
        }

        public static string Text_AllViaPoints
        {
            get { return ResourceManager.GetString("Text_AllViaPoints", resourceCulture); }
        }

        public static string Text_AlongRoute
        {
            get { return ResourceManager.GetString("Text_AlongRoute", resourceCulture); }
        }

        public static string Text_AlongTrack
        {
            get { return ResourceManager.GetString("Text_AlongTrack", resourceCulture); }
        }

        public static string Text_AlternativeEmail
        {
            get { return ResourceManager.GetString("Text_AlternativeEmail", resourceCulture); }
        }

        public static string Text_And
        {
            get { return ResourceManager.GetString("Text_And", resourceCulture); }
        }

        public static string Text_AnErrorOccured
        {
            get { return ResourceManager.GetString("Text_AnErrorOccured", resourceCulture); }
        }

        public static string Text_AnotherInstanceDetected
        {
            get { return ResourceManager.GetString("Text_AnotherInstanceDetected", resourceCulture); }
        }

        public static string Text_APIKey
        {
            get { return ResourceManager.GetString("Text_APIKey", resourceCulture); }
        }

        public static string Text_AppendToRoutePointsIfAPOIIsInReach
        {
            get { return ResourceManager.GetString("Text_AppendToRoutePointsIfAPOIIsInReach", resourceCulture); }
        }

        public static string Text_Application
        {
            get { return ResourceManager.GetString("Text_Application", resourceCulture); }
        }

        public static string Text_Arrival
        {
            get { return ResourceManager.GetString("Text_Arrival", resourceCulture); }
        }

        public static string Text_ArrivalNotAvailable
        {
            get { return ResourceManager.GetString("Text_ArrivalNotAvailable", resourceCulture); }
        }

        public static string Text_ASCExportToLocalHarddiskOrRemovableStorage
        {
            get { return ResourceManager.GetString("Text_ASCExportToLocalHarddiskOrRemovableStorage", resourceCulture); }
        }

        public static string Text_Asphalt
        {
            get { return ResourceManager.GetString("Text_Asphalt", resourceCulture); }
        }

        public static string Text_AsTheCrowFlies
        {
            get { return ResourceManager.GetString("Text_AsTheCrowFlies", resourceCulture); }
        }

        public static string Text_AUTO
        {
            get { return ResourceManager.GetString("Text_AUTO", resourceCulture); }
        }

        public static string Text_AutocollapseMainMenu
        {
            get { return ResourceManager.GetString("Text_AutocollapseMainMenu", resourceCulture); }
        }

        public static string Text_Automatically
        {
            get { return ResourceManager.GetString("Text_Automatically", resourceCulture); }
        }

        public static string Text_AutoReduceRoutePoints
        {
            get { return ResourceManager.GetString("Text_AutoReduceRoutePoints", resourceCulture); }
        }

        public static string Text_AutosaveChanges
        {
            get { return ResourceManager.GetString("Text_AutosaveChanges", resourceCulture); }
        }

        public static string Text_AutoSavedSettingsFound
        {
            get { return ResourceManager.GetString("Text_AutoSavedSettingsFound", resourceCulture); }
        }

        public static string Text_AutoSplitRoutes
        {
            get { return ResourceManager.GetString("Text_AutoSplitRoutes", resourceCulture); }
        }

        public static string Text_AutoSplitTrack
        {
            get { return ResourceManager.GetString("Text_AutoSplitTrack", resourceCulture); }
        }

        public static string Text_Average
        {
            get { return ResourceManager.GetString("Text_Average", resourceCulture); }
        }

        public static string Text_AverageSpeed
        {
            get { return ResourceManager.GetString("Text_AverageSpeed", resourceCulture); }
        }

        public static string Text_Axels
        {
            get { return ResourceManager.GetString("Text_Axels", resourceCulture); }
        }

        public static string Text_Back
        {
            get { return ResourceManager.GetString("Text_Back", resourceCulture); }
        }

        public static string Text_BackgroundColor
        {
            get { return ResourceManager.GetString("Text_BackgroundColor", resourceCulture); }
        }

        public static string Text_BaseCamp
        {
            get { return ResourceManager.GetString("Text_BaseCamp", resourceCulture); }
        }

        public static string Text_Basemap
        {
            get { return ResourceManager.GetString("Text_Basemap", resourceCulture); }
        }

        public static string Text_Beginner
        {
            get { return ResourceManager.GetString("Text_Beginner", resourceCulture); }
        }

        public static string Text_Bicycle
        {
            get { return ResourceManager.GetString("Text_Bicycle", resourceCulture); }
        }

        public static string Text_BPARALGasStationFinder
        {
            get { return ResourceManager.GetString("Text_BPARALGasStationFinder", resourceCulture); }
        }

        public static string Text_Brand
        {
            get { return ResourceManager.GetString("Text_Brand", resourceCulture); }
        }

        public static string Text_Break
        {
            get { return ResourceManager.GetString("Text_Break", resourceCulture); }
        }

        public static string Text_BrokenDownVehicle
        {
            get { return ResourceManager.GetString("Text_BrokenDownVehicle", resourceCulture); }
        }

        public static string Text_Browse
        {
            get { return ResourceManager.GetString("Text_Browse", resourceCulture); }
        }

        public static string Text_Buildings
        {
            get { return ResourceManager.GetString("Text_Buildings", resourceCulture); }
        }

        public static string Text_Bus
        {
            get { return ResourceManager.GetString("Text_Bus", resourceCulture); }
        }

        public static string Text_BuyLicense
        {
            get { return ResourceManager.GetString("Text_BuyLicense", resourceCulture); }
        }

        public static string Text_Cache
        {
            get { return ResourceManager.GetString("Text_Cache", resourceCulture); }
        }

        public static string Text_CachedGPXRoute
        {
            get { return ResourceManager.GetString("Text_CachedGPXRoute", resourceCulture); }
        }

        public static string Text_CachedGPXTrack
        {
            get { return ResourceManager.GetString("Text_CachedGPXTrack", resourceCulture); }
        }

        public static string Text_CacheExplorer
        {
            get { return ResourceManager.GetString("Text_CacheExplorer", resourceCulture); }
        }

        public static string Text_Caching
        {
            get { return ResourceManager.GetString("Text_Caching", resourceCulture); }
        }

        public static string Text_CalculateRouteCompleted
        {
            get { return ResourceManager.GetString("Text_CalculateRouteCompleted", resourceCulture); }
        }

        public static string Text_CalculatingRoundtrip
        {
            get { return ResourceManager.GetString("Text_CalculatingRoundtrip", resourceCulture); }
        }

        public static string Text_CalculatingRoute
        {
            get { return ResourceManager.GetString("Text_CalculatingRoute", resourceCulture); }
        }

        public static string Text_CampsiteFinder
        {
            get { return ResourceManager.GetString("Text_CampsiteFinder", resourceCulture); }
        }

        public static string Text_Cancel
        {
            get { return ResourceManager.GetString("Text_Cancel", resourceCulture); }
        }

        public static string Text_Car
        {
            get { return ResourceManager.GetString("Text_Car", resourceCulture); }
        }

        public static string Text_Category
        {
            get { return ResourceManager.GetString("Text_Category", resourceCulture); }
        }

        public static string Text_Caution
        {
            get { return ResourceManager.GetString("Text_Caution", resourceCulture); }
        }

        public static string Text_CESIUM3DTerrainViewer
        {
            get { return ResourceManager.GetString("Text_CESIUM3DTerrainViewer", resourceCulture); }
        }

        public static string Text_ChangeEmail
        {
            get { return ResourceManager.GetString("Text_ChangeEmail", resourceCulture); }
        }

        public static string Text_ChangePassword
        {
            get { return ResourceManager.GetString("Text_ChangePassword", resourceCulture); }
        }

        public static string Text_ChangeUserName
        {
            get { return ResourceManager.GetString("Text_ChangeUserName", resourceCulture); }
        }

        public static string Text_CheckingTheUserDataFailed
        {
            get { return ResourceManager.GetString("Text_CheckingTheUserDataFailed", resourceCulture); }
        }

        public static string Text_CheckLicense
        {
            get { return ResourceManager.GetString("Text_CheckLicense", resourceCulture); }
        }

        public static string Text_CheckOnline
        {
            get { return ResourceManager.GetString("Text_CheckOnline", resourceCulture); }
        }

        public static string Text_CheckRegistration
        {
            get { return ResourceManager.GetString("Text_CheckRegistration", resourceCulture); }
        }

        public static string Text_CheckWarnings
        {
            get { return ResourceManager.GetString("Text_CheckWarnings", resourceCulture); }
        }

        public static string Text_City
        {
            get { return ResourceManager.GetString("Text_City", resourceCulture); }
        }

        public static string Text_CleaningUpHashtagsFinished
        {
            get { return ResourceManager.GetString("Text_CleaningUpHashtagsFinished", resourceCulture); }
        }

        public static string Text_ClearRoute
        {
            get { return ResourceManager.GetString("Text_ClearRoute", resourceCulture); }
        }

        public static string Text_ClickHereToScroll
        {
            get { return ResourceManager.GetString("Text_ClickHereToScroll", resourceCulture); }
        }

        public static string Text_ClickToStart
        {
            get { return ResourceManager.GetString("Text_ClickToStart", resourceCulture); }
        }

        public static string Text_Clipboard
        {
            get { return ResourceManager.GetString("Text_Clipboard", resourceCulture); }
        }

        public static string Text_CloseAll
        {
            get { return ResourceManager.GetString("Text_CloseAll", resourceCulture); }
        }

        public static string Text_CloseGoogleStreetView
        {
            get { return ResourceManager.GetString("Text_CloseGoogleStreetView", resourceCulture); }
        }

        public static string Text_Cluster
        {
            get { return ResourceManager.GetString("Text_Cluster", resourceCulture); }
        }

        public static string Text_ColorBlack
        {
            get { return ResourceManager.GetString("Text_ColorBlack", resourceCulture); }
        }

        public static string Text_ColorBlue
        {
            get { return ResourceManager.GetString("Text_ColorBlue", resourceCulture); }
        }

        public static string Text_ColorGreen
        {
            get { return ResourceManager.GetString("Text_ColorGreen", resourceCulture); }
        }

        public static string Text_ColorOrange
        {
            get { return ResourceManager.GetString("Text_ColorOrange", resourceCulture); }
        }

        public static string Text_ColorPink
        {
            get { return ResourceManager.GetString("Text_ColorPink", resourceCulture); }
        }

        public static string Text_ColorRed
        {
            get { return ResourceManager.GetString("Text_ColorRed", resourceCulture); }
        }

        public static string Text_ColorTurquoise
        {
            get { return ResourceManager.GetString("Text_ColorTurquoise", resourceCulture); }
        }

        public static string Text_ColorWhite
        {
            get { return ResourceManager.GetString("Text_ColorWhite", resourceCulture); }
        }

        public static string Text_ColorYellow
        {
            get { return ResourceManager.GetString("Text_ColorYellow", resourceCulture); }
        }

        public static string Text_Comment
        {
            get { return ResourceManager.GetString("Text_Comment", resourceCulture); }
        }

        public static string Text_Connected
        {
            get { return ResourceManager.GetString("Text_Connected", resourceCulture); }
        }

        public static string Text_ConnectingCloudServices
        {
            get { return ResourceManager.GetString("Text_ConnectingCloudServices", resourceCulture); }
        }

        public static string Text_ConnectionString
        {
            get { return ResourceManager.GetString("Text_ConnectionString", resourceCulture); }
        }

        public static string Text_ConnectionStringExplanation
        {
            get { return ResourceManager.GetString("Text_ConnectionStringExplanation", resourceCulture); }
        }

        public static string Text_ConsiderTraffic
        {
            get { return ResourceManager.GetString("Text_ConsiderTraffic", resourceCulture); }
        }

        public static string Text_ConsiderTrafficOptimal
        {
            get { return ResourceManager.GetString("Text_ConsiderTrafficOptimal", resourceCulture); }
        }

        public static string Text_Contact
        {
            get { return ResourceManager.GetString("Text_Contact", resourceCulture); }
        }

        public static string Text_CopySharingTokenToClipboard
        {
            get { return ResourceManager.GetString("Text_CopySharingTokenToClipboard", resourceCulture); }
        }

        public static string Text_Country
        {
            get { return ResourceManager.GetString("Text_Country", resourceCulture); }
        }

        public static string Text_CreateAnIntro
        {
            get { return ResourceManager.GetString("Text_CreateAnIntro", resourceCulture); }
        }

        public static string Text_CreateAnOutro
        {
            get { return ResourceManager.GetString("Text_CreateAnOutro", resourceCulture); }
        }

        public static string Text_CreateARoute
        {
            get { return ResourceManager.GetString("Text_CreateARoute", resourceCulture); }
        }

        public static string Text_CreateASummary
        {
            get { return ResourceManager.GetString("Text_CreateASummary", resourceCulture); }
        }

        public static string Text_Created
        {
            get { return ResourceManager.GetString("Text_Created", resourceCulture); }
        }

        public static string Text_CreateDate
        {
            get { return ResourceManager.GetString("Text_CreateDate", resourceCulture); }
        }

        public static string Text_CreateItinerary
        {
            get { return ResourceManager.GetString("Text_CreateItinerary", resourceCulture); }
        }

        public static string Text_CreateNewCompatibleDatabase
        {
            get { return ResourceManager.GetString("Text_CreateNewCompatibleDatabase", resourceCulture); }
        }

        public static string Text_CreateRoute
        {
            get { return ResourceManager.GetString("Text_CreateRoute", resourceCulture); }
        }

        public static string Text_CreateRoutes
        {
            get { return ResourceManager.GetString("Text_CreateRoutes", resourceCulture); }
        }

        public static string Text_CreateVideos
        {
            get { return ResourceManager.GetString("Text_CreateVideos", resourceCulture); }
        }

        public static string Text_Creative
        {
            get { return ResourceManager.GetString("Text_Creative", resourceCulture); }
        }
    }
}
