namespace DorsaTia.Properties
{
  public partial class Resources
  {
    public static string POIEntityType_TruckStopTruckStopPlaza
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_TruckStopTruckStopPlaza", resourceCulture);
      }
    }

    public static string POIEntityType_Tunnel
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_Tunnel", resourceCulture);
      }
    }

    public static string POIEntityType_VehicleOrganizationOfficeAutomobileClub
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_VehicleOrganizationOfficeAutomobileClub", resourceCulture);
      }
    }

    public static string POIEntityType_Veterinarian
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_Veterinarian", resourceCulture);
      }
    }

    public static string POIEntityType_WeighStation
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_WeighStation", resourceCulture);
      }
    }

    public static string POIEntityType_Winery
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_Winery", resourceCulture);
      }
    }

    public static string POIEntityType_ZooAnimalPark
    {
      get
      {
        return ResourceManager.GetString("POIEntityType_ZooAnimalPark", resourceCulture);
      }
    }

    public static string POIIcon
    {
      get
      {
        return ResourceManager.GetString("POIIcon", resourceCulture);
      }
    }

    public static string POISortingCriteria_Address
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_Address", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToMapCenter
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToMapCenter", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToMyLocation
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToMyLocation", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToRoute
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToRoute", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToRouteCenter
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToRouteCenter", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToRouteEnd
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToRouteEnd", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToRouteStart
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToRouteStart", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToTrack
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToTrack", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToTrackCenter
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToTrackCenter", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToTrackEnd
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToTrackEnd", resourceCulture);
      }
    }

    public static string POISortingCriteria_DistanceToTrackStart
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_DistanceToTrackStart", resourceCulture);
      }
    }

    public static string POISortingCriteria_Name
    {
      get
      {
        return ResourceManager.GetString("POISortingCriteria_Name", resourceCulture);
      }
    }

    public static string POIType_Clipboard
    {
      get
      {
        return ResourceManager.GetString("POIType_Clipboard", resourceCulture);
      }
    }

    public static string Progress_AddingRouteToDatabase
    {
      get
      {
        return ResourceManager.GetString("Progress_AddingRouteToDatabase", resourceCulture);
      }
    }

    public static string Progress_AddingTrackToDatabase
    {
      get
      {
        return ResourceManager.GetString("Progress_AddingTrackToDatabase", resourceCulture);
      }
    }

    public static string Progress_AidenIsWorkingForYou
    {
      get
      {
        return ResourceManager.GetString("Progress_AidenIsWorkingForYou", resourceCulture);
      }
    }

    public static string Progress_AIIsCollectingInformation
    {
      get
      {
        return ResourceManager.GetString("Progress_AIIsCollectingInformation", resourceCulture);
      }
    }

    public static string Progress_AnalyzingCachedGpxFiles
    {
      get
      {
        return ResourceManager.GetString("Progress_AnalyzingCachedGpxFiles", resourceCulture);
      }
    }

    public static string Progress_BrowsingFilesystem
    {
      get
      {
        return ResourceManager.GetString("Progress_BrowsingFilesystem", resourceCulture);
      }
    }

    public static string Progress_CalculatingCurvyRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_CalculatingCurvyRoute", resourceCulture);
      }
    }

    public static string Progress_CalculatingElevationData
    {
      get
      {
        return ResourceManager.GetString("Progress_CalculatingElevationData", resourceCulture);
      }
    }

    public static string Progress_CalculatingRouteMetrics
    {
      get
      {
        return ResourceManager.GetString("Progress_CalculatingRouteMetrics", resourceCulture);
      }
    }

    public static string Progress_CalculatingTrackMetrics
    {
      get
      {
        return ResourceManager.GetString("Progress_CalculatingTrackMetrics", resourceCulture);
      }
    }

    public static string Progress_CheckingLicense
    {
      get
      {
        return ResourceManager.GetString("Progress_CheckingLicense", resourceCulture);
      }
    }

    public static string Progress_ConvertingRouteToTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_ConvertingRouteToTrack", resourceCulture);
      }
    }

    public static string Progress_ConvertRouteToTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_ConvertRouteToTrack", resourceCulture);
      }
    }

    public static string Progress_CreateDOCX
    {
      get
      {
        return ResourceManager.GetString("Progress_CreateDOCX", resourceCulture);
      }
    }

    public static string Progress_CreatingDocument
    {
      get
      {
        return ResourceManager.GetString("Progress_CreatingDocument", resourceCulture);
      }
    }

    public static string Progress_CreatingPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_CreatingPOIs", resourceCulture);
      }
    }

    public static string Progress_CreatingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_CreatingRoute", resourceCulture);
      }
    }

    public static string Progress_DeletingAllRoutes
    {
      get
      {
        return ResourceManager.GetString("Progress_DeletingAllRoutes", resourceCulture);
      }
    }

    public static string Progress_DeletingAllTracks
    {
      get
      {
        return ResourceManager.GetString("Progress_DeletingAllTracks", resourceCulture);
      }
    }

    public static string Progress_DeletingPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_DeletingPOIs", resourceCulture);
      }
    }

    public static string Progress_DeletingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_DeletingRoute", resourceCulture);
      }
    }

    public static string Progress_DeletingTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_DeletingTrack", resourceCulture);
      }
    }

    public static string Progress_DetectingDeadEnds
    {
      get
      {
        return ResourceManager.GetString("Progress_DetectingDeadEnds", resourceCulture);
      }
    }

    public static string Progress_DownloadAborted
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadAborted", resourceCulture);
      }
    }

    public static string Progress_Downloading
    {
      get
      {
        return ResourceManager.GetString("Progress_Downloading", resourceCulture);
      }
    }

    public static string Progress_DownloadingElevationData
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingElevationData", resourceCulture);
      }
    }

    public static string Progress_DownloadingFFFMPEG
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingFFFMPEG", resourceCulture);
      }
    }

    public static string Progress_DownloadingFFFPROBE
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingFFFPROBE", resourceCulture);
      }
    }

    public static string Progress_DownloadingFile
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingFile", resourceCulture);
      }
    }

    public static string Progress_DownloadingMapTiles
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingMapTiles", resourceCulture);
      }
    }

    public static string Progress_DownloadingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingRoute", resourceCulture);
      }
    }

    public static string Progress_DownloadingTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingTrack", resourceCulture);
      }
    }

    public static string Progress_DownloadingVideo
    {
      get
      {
        return ResourceManager.GetString("Progress_DownloadingVideo", resourceCulture);
      }
    }

    public static string Progress_ExportAllActive
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportAllActive", resourceCulture);
      }
    }

    public static string Progress_ExportingAllPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingAllPOIs", resourceCulture);
      }
    }

    public static string Progress_ExportingPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingPOIs", resourceCulture);
      }
    }

    public static string Progress_ExportingPOIsToDevice
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingPOIsToDevice", resourceCulture);
      }
    }

    public static string Progress_ExportingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingRoute", resourceCulture);
      }
    }

    public static string Progress_ExportingRoutes
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingRoutes", resourceCulture);
      }
    }

    public static string Progress_ExportingTracks
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportingTracks", resourceCulture);
      }
    }

    public static string Progress_ExportTrackAndRoutesStarted
    {
      get
      {
        return ResourceManager.GetString("Progress_ExportTrackAndRoutesStarted", resourceCulture);
      }
    }

    public static string Progress_FindDirectory
    {
      get
      {
        return ResourceManager.GetString("Progress_FindDirectory", resourceCulture);
      }
    }

    public static string Progress_GeneratingAIPrompt
    {
      get
      {
        return ResourceManager.GetString("Progress_GeneratingAIPrompt", resourceCulture);
      }
    }

    public static string Progress_GoogleMapsExport
    {
      get
      {
        return ResourceManager.GetString("Progress_GoogleMapsExport", resourceCulture);
      }
    }

    public static string Progress_GPXImportActive
    {
      get
      {
        return ResourceManager.GetString("Progress_GPXImportActive", resourceCulture);
      }
    }

    public static string Progress_ImportActive
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportActive", resourceCulture);
      }
    }

    public static string Progress_ImportingPOI
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingPOI", resourceCulture);
      }
    }

    public static string Progress_ImportingPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingPOIs", resourceCulture);
      }
    }

    public static string Progress_ImportingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingRoute", resourceCulture);
      }
    }

    public static string Progress_ImportingRoutes
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingRoutes", resourceCulture);
      }
    }

    public static string Progress_ImportingRVParkingPitches
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingRVParkingPitches", resourceCulture);
      }
    }

    public static string Progress_ImportingTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingTrack", resourceCulture);
      }
    }

    public static string Progress_ImportingTracks
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportingTracks", resourceCulture);
      }
    }

    public static string Progress_ImportOf
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportOf", resourceCulture);
      }
    }

    public static string Progress_ImportStarted
    {
      get
      {
        return ResourceManager.GetString("Progress_ImportStarted", resourceCulture);
      }
    }

    public static string Progress_ALLANEXIsSearchingLocations
    {
      get
      {
        return ResourceManager.GetString("Progress_ALLANEXIsSearchingLocations", resourceCulture);
      }
    }

    public static string Progress_AllanexIsWorkingForYou
    {
      get
      {
        return ResourceManager.GetString("Progress_AllanexIsWorkingForYou", resourceCulture);
      }
    }

    public static string Progress_LicenseCheckActive
    {
      get
      {
        return ResourceManager.GetString("Progress_LicenseCheckActive", resourceCulture);
      }
    }

    public static string Progress_OpenNewTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_OpenNewTrack", resourceCulture);
      }
    }

    public static string Progress_PerformingSearch
    {
      get
      {
        return ResourceManager.GetString("Progress_PerformingSearch", resourceCulture);
      }
    }

    public static string Progress_POICategory
    {
      get
      {
        return ResourceManager.GetString("Progress_POICategory", resourceCulture);
      }
    }

    public static string Progress_POIExportStarted
    {
      get
      {
        return ResourceManager.GetString("Progress_POIExportStarted", resourceCulture);
      }
    }

    public static string Progress_POIImportActive
    {
      get
      {
        return ResourceManager.GetString("Progress_POIImportActive", resourceCulture);
      }
    }

    public static string Progress_POISnapshotWith0PoisCreated
    {
      get
      {
        return ResourceManager.GetString("Progress_POISnapshotWith0PoisCreated", resourceCulture);
      }
    }

    public static string Progress_POIUpload
    {
      get
      {
        return ResourceManager.GetString("Progress_POIUpload", resourceCulture);
      }
    }

    public static string Progress_PreparingPreview
    {
      get
      {
        return ResourceManager.GetString("Progress_PreparingPreview", resourceCulture);
      }
    }

    public static string Progress_Processing
    {
      get
      {
        return ResourceManager.GetString("Progress_Processing", resourceCulture);
      }
    }

    public static string Progress_ProcessingAddressData
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingAddressData", resourceCulture);
      }
    }

    public static string Progress_ProcessingDeadEnd
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingDeadEnd", resourceCulture);
      }
    }

    public static string Progress_ProcessingGoogleMapsRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingGoogleMapsRoute", resourceCulture);
      }
    }

    public static string Progress_ProcessingPhoto
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingPhoto", resourceCulture);
      }
    }

    public static string Progress_ProcessingPOI
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingPOI", resourceCulture);
      }
    }

    public static string Progress_ProcessingPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingPOIs", resourceCulture);
      }
    }

    public static string Progress_ProcessingRequest
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingRequest", resourceCulture);
      }
    }

    public static string Progress_ProcessingRouteDetails
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingRouteDetails", resourceCulture);
      }
    }

    public static string Progress_ProcessingRoutepoints
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingRoutepoints", resourceCulture);
      }
    }

    public static string Progress_ProcessingSnapToRoad
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingSnapToRoad", resourceCulture);
      }
    }

    public static string Progress_ProcessingStarted
    {
      get
      {
        return ResourceManager.GetString("Progress_ProcessingStarted", resourceCulture);
      }
    }

    public static string Progress_ReadingCacheItems
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingCacheItems", resourceCulture);
      }
    }

    public static string Progress_ReadingContacts
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingContacts", resourceCulture);
      }
    }

    public static string Progress_ReadingDirectories
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingDirectories", resourceCulture);
      }
    }

    public static string Progress_ReadingGPXFile
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingGPXFile", resourceCulture);
      }
    }

    public static string Progress_ReadingPOISnapshot
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingPOISnapshot", resourceCulture);
      }
    }

    public static string Progress_ReadingRoutes
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingRoutes", resourceCulture);
      }
    }

    public static string Progress_ReadingTracks
    {
      get
      {
        return ResourceManager.GetString("Progress_ReadingTracks", resourceCulture);
      }
    }

    public static string Progress_RefiningRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_RefiningRoute", resourceCulture);
      }
    }

    public static string Progress_RefreshActive
    {
      get
      {
        return ResourceManager.GetString("Progress_RefreshActive", resourceCulture);
      }
    }

    public static string Progress_RegisterLicense
    {
      get
      {
        return ResourceManager.GetString("Progress_RegisterLicense", resourceCulture);
      }
    }

    public static string Progress_RegisterUser
    {
      get
      {
        return ResourceManager.GetString("Progress_RegisterUser", resourceCulture);
      }
    }

    public static string Progress_ResolvingSurfaceData
    {
      get
      {
        return ResourceManager.GetString("Progress_ResolvingSurfaceData", resourceCulture);
      }
    }

    public static string Progress_RestoringPOIs
    {
      get
      {
        return ResourceManager.GetString("Progress_RestoringPOIs", resourceCulture);
      }
    }

    public static string Progress_RetrievingRoadNames
    {
      get
      {
        return ResourceManager.GetString("Progress_RetrievingRoadNames", resourceCulture);
      }
    }

    public static string Progress_RetrievingWeatherForecast
    {
      get
      {
        return ResourceManager.GetString("Progress_RetrievingWeatherForecast", resourceCulture);
      }
    }

    public static string Progress_SearchingPOIsAlongTheRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_SearchingPOIsAlongTheRoute", resourceCulture);
      }
    }

    public static string Progress_SearchingPOIsAlongTheTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_SearchingPOIsAlongTheTrack", resourceCulture);
      }
    }

    public static string Progress_SplittingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_SplittingRoute", resourceCulture);
      }
    }

    public static string Progress_SplittingTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_SplittingTrack", resourceCulture);
      }
    }

    public static string Progress_Translating
    {
      get
      {
        return ResourceManager.GetString("Progress_Translating", resourceCulture);
      }
    }

    public static string Progress_TranslatingSettings
    {
      get
      {
        return ResourceManager.GetString("Progress_TranslatingSettings", resourceCulture);
      }
    }

    public static string Progress_UpdatingData
    {
      get
      {
        return ResourceManager.GetString("Progress_UpdatingData", resourceCulture);
      }
    }

    public static string Progress_UpdatingPreview
    {
      get
      {
        return ResourceManager.GetString("Progress_UpdatingPreview", resourceCulture);
      }
    }

    public static string Progress_UploadingPOIsToDevice
    {
      get
      {
        return ResourceManager.GetString("Progress_UploadingPOIsToDevice", resourceCulture);
      }
    }

    public static string Progress_UploadingRoute
    {
      get
      {
        return ResourceManager.GetString("Progress_UploadingRoute", resourceCulture);
      }
    }

    public static string Progress_UploadingTrack
    {
      get
      {
        return ResourceManager.GetString("Progress_UploadingTrack", resourceCulture);
      }
    }

    public static string Progress_VideoProcessingActive
    {
      get
      {
        return ResourceManager.GetString("Progress_VideoProcessingActive", resourceCulture);
      }
    }

    public static string Progress_WaitingForUSBDevice
    {
      get
      {
        return ResourceManager.GetString("Progress_WaitingForUSBDevice", resourceCulture);
      }
    }

    public static string Progress_WritingFile
    {
      get
      {
        return ResourceManager.GetString("Progress_WritingFile", resourceCulture);
      }
    }

    public static string Progresss_ConvertingTracksToRoutes
    {
      get
      {
        return ResourceManager.GetString("Progresss_ConvertingTracksToRoutes", resourceCulture);
      }
    }

    public static string Question_AddTheThisRouteToTheListOfRoutes
    {
      get
      {
        return ResourceManager.GetString("Question_AddTheThisRouteToTheListOfRoutes", resourceCulture);
      }
    }

    public static string Question_DeleteHashTagsProceed
    {
      get
      {
        return ResourceManager.GetString("Question_DeleteHashTagsProceed", resourceCulture);
      }
    }

    public static string Question_DeleteOtherLanguages
    {
      get
      {
        return ResourceManager.GetString("Question_DeleteOtherLanguages", resourceCulture);
      }
    }

    public static string Question_DeleteSmartFolder
    {
      get
      {
        return ResourceManager.GetString("Question_DeleteSmartFolder", resourceCulture);
      }
    }

    public static string Question_GenerateAiBasedRouteDescription
    {
      get
      {
        return ResourceManager.GetString("Question_GenerateAiBasedRouteDescription", resourceCulture);
      }
    }

    public static string Question_ReCreateMSSQLLocalDB
    {
      get
      {
        return ResourceManager.GetString("Question_ReCreateMSSQLLocalDB", resourceCulture);
      }
    }

    public static string Question_ReplaceActiveTracksRoutesAndPOIs
    {
      get
      {
        return ResourceManager.GetString("Question_ReplaceActiveTracksRoutesAndPOIs", resourceCulture);
      }
    }

    public static string Question_TdmApplyEmbeddedSettings
    {
      get
      {
        return ResourceManager.GetString("Question_TdmApplyEmbeddedSettings", resourceCulture);
      }
    }

    public static string Question_TranslateExportRouteSettings
    {
      get
      {
        return ResourceManager.GetString("Question_TranslateExportRouteSettings", resourceCulture);
      }
    }

    public static string Question_TranslateExportSettings
    {
      get
      {
        return ResourceManager.GetString("Question_TranslateExportSettings", resourceCulture);
      }
    }

    public static string RefreshRegionalOffers
    {
      get
      {
        return ResourceManager.GetString("RefreshRegionalOffers", resourceCulture);
      }
    }

    public static string Review_DoYouLiketthisApplication
    {
      get
      {
        return ResourceManager.GetString("Review_DoYouLiketthisApplication", resourceCulture);
      }
    }

    public static string Review_PleaseLeaveAReview
    {
      get
      {
        return ResourceManager.GetString("Review_PleaseLeaveAReview", resourceCulture);
      }
    }

    public static string Review_RemindMeLater
    {
      get
      {
        return ResourceManager.GetString("Review_RemindMeLater", resourceCulture);
      }
    }

    public static string Review_YesILikeIt
    {
      get
      {
        return ResourceManager.GetString("Review_YesILikeIt", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Aerial
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Aerial", resourceCulture);
      }
    }

    public static string RoadTypeEnum_AerialNoLabels
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_AerialNoLabels", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Backroad
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Backroad", resourceCulture);
      }
    }

    public static string RoadTypeEnum_BicycleTrail
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_BicycleTrail", resourceCulture);
      }
    }

    public static string RoadTypeEnum_DirtRoad
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_DirtRoad", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Ferry
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Ferry", resourceCulture);
      }
    }

    public static string RoadTypeEnum_GravelRoad
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_GravelRoad", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Highway
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Highway", resourceCulture);
      }
    }

    public static string RoadTypeEnum_MercatorNoBasemap
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_MercatorNoBasemap", resourceCulture);
      }
    }

    public static string RoadTypeEnum_OneWay
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_OneWay", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Road
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Road", resourceCulture);
      }
    }

    public static string RoadTypeEnum_ScenicRoad
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_ScenicRoad", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Tunnel
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Tunnel", resourceCulture);
      }
    }

    public static string RoadTypeEnum_Undefined
    {
      get
      {
        return ResourceManager.GetString("RoadTypeEnum_Undefined", resourceCulture);
      }
    }

    public static string RoadTypesEnum_OpenStreetMapOSM
    {
      get
      {
        return ResourceManager.GetString("RoadTypesEnum_OpenStreetMapOSM", resourceCulture);
      }
    }

    public static string RouteConversion_DoCalculations
    {
      get
      {
        return ResourceManager.GetString("RouteConversion_DoCalculations", resourceCulture);
      }
    }

    public static string RouteConversion_NoCalculations
    {
      get
      {
        return ResourceManager.GetString("RouteConversion_NoCalculations", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max1000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max1000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max10000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max10000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max100000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max100000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max2000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max2000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max20000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max20000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max30000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max30000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max5000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max5000", resourceCulture);
      }
    }

    public static string RouteDisplayOption_Max50000
    {
      get
      {
        return ResourceManager.GetString("RouteDisplayOption_Max50000", resourceCulture);
      }
    }

    public static string RouteEditingModeModeEnumAppend
    {
      get
      {
        return ResourceManager.GetString("RouteEditingModeModeEnumAppend", resourceCulture);
      }
    }

    public static string RouteEditingModeModeEnumInsert
    {
      get
      {
        return ResourceManager.GetString("RouteEditingModeModeEnumInsert", resourceCulture);
      }
    }

    public static string RouteEditingModeModeEnumModify
    {
      get
      {
        return ResourceManager.GetString("RouteEditingModeModeEnumModify", resourceCulture);
      }
    }

    public static string RouteEditingModeModeEnumSelect
    {
      get
      {
        return ResourceManager.GetString("RouteEditingModeModeEnumSelect", resourceCulture);
      }
    }

    public static string Routing_AutomaticRouting
    {
      get
      {
        return ResourceManager.GetString("Routing_AutomaticRouting", resourceCulture);
      }
    }

    public static string Routing_AutomaticRoutingOff
    {
      get
      {
        return ResourceManager.GetString("Routing_AutomaticRoutingOff", resourceCulture);
      }
    }

    public static string Routing_AutomaticRoutingOn
    {
      get
      {
        return ResourceManager.GetString("Routing_AutomaticRoutingOn", resourceCulture);
      }
    }

    public static string Routing_AllanexProfileDescription
    {
      get
      {
        return ResourceManager.GetString("Routing_AllanexProfileDescription", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_02
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_02", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_100
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_100", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_128
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_128", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_256
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_256", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_29
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_29", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_50
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_50", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_512
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_512", resourceCulture);
      }
    }

    public static string Routing_MaxPoints_NoLimit
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPoints_NoLimit", resourceCulture);
      }
    }

    public static string Routing_MaxPointsLabel
    {
      get
      {
        return ResourceManager.GetString("Routing_MaxPointsLabel", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_005
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_005", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_01
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_01", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_025
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_025", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_05
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_05", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_075
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_075", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_1
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_1", resourceCulture);
      }
    }

    public static string Routing_MinimumDistance_2
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistance_2", resourceCulture);
      }
    }

    public static string Routing_MinimumDistanceLabel
    {
      get
      {
        return ResourceManager.GetString("Routing_MinimumDistanceLabel", resourceCulture);
      }
    }

    public static string Routing_OfflineAllPointsHaveRoadData
    {
      get
      {
        return ResourceManager.GetString("Routing_OfflineAllPointsHaveRoadData", resourceCulture);
      }
    }

    public static string Routing_OfflineCrowFliesDownloadRunning
    {
      get
      {
        return ResourceManager.GetString("Routing_OfflineCrowFliesDownloadRunning", resourceCulture);
      }
    }

    public static string Routing_OfflineCrowFliesDownloadStarted
    {
      get
      {
        return ResourceManager.GetString("Routing_OfflineCrowFliesDownloadStarted", resourceCulture);
      }
    }

    public static string Routing_OfflineCrowFliesHint
    {
      get
      {
        return ResourceManager.GetString("Routing_OfflineCrowFliesHint", resourceCulture);
      }
    }

    public static string Routing_OfflineCrowFliesNoInternet
    {
      get
      {
        return ResourceManager.GetString("Routing_OfflineCrowFliesNoInternet", resourceCulture);
      }
    }
  }
}
