namespace DorsaTia.Properties {
    using System;
    
    
    public partial class Resources {

        public static string Text_ItemsFound {
            get {
                return ResourceManager.GetString("Text_ItemsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1} route points selected.
        /// </summary>
        public static string Text_ItemsSelected {
            get {
                return ResourceManager.GetString("Text_ItemsSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export {0} {1} and {2} {3} as a bundle to the ITN format of the navigation device.
        /// </summary>
        public static string Text_ITNExportToDevice {
            get {
                return ResourceManager.GetString("Text_ITNExportToDevice", resourceCulture);
            }
        }
        
        public static string Text_ItSeemsThatAllanexHadAnAccident {
            get {
                return ResourceManager.GetString("Text_ItSeemsThatAllanexHadAnAccident", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jump Start 2018.
        /// </summary>
        public static string Text_JumpStart {
            get {
                return ResourceManager.GetString("Text_JumpStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep Route.
        /// </summary>
        public static string Text_KeepRoute {
            get {
                return ResourceManager.GetString("Text_KeepRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kilometre.
        /// </summary>
        public static string Text_Kilometre {
            get {
                return ResourceManager.GetString("Text_Kilometre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kilometers.
        /// </summary>
        public static string Text_Kilometres {
            get {
                return ResourceManager.GetString("Text_Kilometres", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to km/h.
        /// </summary>
        public static string Text_KilometresPerHour {
            get {
                return ResourceManager.GetString("Text_KilometresPerHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to km minimum distance.
        /// </summary>
        public static string Text_KmMinimumDistance {
            get {
                return ResourceManager.GetString("Text_KmMinimumDistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to km radius around home location.
        /// </summary>
        public static string Text_KmRadiusAroundHomeLocation {
            get {
                return ResourceManager.GetString("Text_KmRadiusAroundHomeLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Labels.
        /// </summary>
        public static string Text_Labels {
            get {
                return ResourceManager.GetString("Text_Labels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lane closed.
        /// </summary>
        public static string Text_LaneClosed {
            get {
                return ResourceManager.GetString("Text_LaneClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The search was too general. Please add more details!.
        /// </summary>
        public static string Text_LargeSearchResult {
            get {
                return ResourceManager.GetString("Text_LargeSearchResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last refresh.
        /// </summary>
        public static string Text_LastRefresh {
            get {
                return ResourceManager.GetString("Text_LastRefresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Latitude.
        /// </summary>
        public static string Text_Latitude {
            get {
                return ResourceManager.GetString("Text_Latitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave offline mode.
        /// </summary>
        public static string Text_LeaveOfflineMode {
            get {
                return ResourceManager.GetString("Text_LeaveOfflineMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length.
        /// </summary>
        public static string Text_Length {
            get {
                return ResourceManager.GetString("Text_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Let me handle that.
        /// </summary>
        public static string Text_LetMeDecideHowToHandleWaypoints {
            get {
                return ResourceManager.GetString("Text_LetMeDecideHowToHandleWaypoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License.
        /// </summary>
        public static string Text_License {
            get {
                return ResourceManager.GetString("Text_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License Agreement.
        /// </summary>
        public static string Text_LicenseAgreement {
            get {
                return ResourceManager.GetString("Text_LicenseAgreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License check failed.
        /// </summary>
        public static string Text_LicenseCheckFailed {
            get {
                return ResourceManager.GetString("Text_LicenseCheckFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your license is valid.
        /// </summary>
        public static string Text_LicenseCheckSucceeded {
            get {
                return ResourceManager.GetString("Text_LicenseCheckSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License created on {0} for {1} users.
        /// </summary>
        public static string Text_LicenseCreatedAt {
            get {
                return ResourceManager.GetString("Text_LicenseCreatedAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to expires on {0}.
        /// </summary>
        public static string Text_LicenseExpiresAfter {
            get {
                return ResourceManager.GetString("Text_LicenseExpiresAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This License has expired.
        /// </summary>
        public static string Text_LicenseHasExpired {
            get {
                return ResourceManager.GetString("Text_LicenseHasExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The License is valid.
        /// </summary>
        public static string Text_LicenseIsValid {
            get {
                return ResourceManager.GetString("Text_LicenseIsValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The License is valid. It expires on {0}.
        /// </summary>
        public static string Text_LicenseIsValidExpiresAfter {
            get {
                return ResourceManager.GetString("Text_LicenseIsValidExpiresAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The License key is not valid.
        /// </summary>
        public static string Text_LicenseKeyNotValid {
            get {
                return ResourceManager.GetString("Text_LicenseKeyNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The License has not yet been registered.
        /// </summary>
        public static string Text_LicenseNotRegistered {
            get {
                return ResourceManager.GetString("Text_LicenseNotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License number.
        /// </summary>
        public static string Text_LicenseNumber {
            get {
                return ResourceManager.GetString("Text_LicenseNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} license registered on {1} for {2}.
        /// </summary>
        public static string Text_LicenseRegisteredAt {
            get {
                return ResourceManager.GetString("Text_LicenseRegisteredAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Light map.
        /// </summary>
        public static string Text_LightMap {
            get {
                return ResourceManager.GetString("Text_LightMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lightning.
        /// </summary>
        public static string Text_Lightning {
            get {
                return ResourceManager.GetString("Text_Lightning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line Color.
        /// </summary>
        public static string Text_LineColor {
            get {
                return ResourceManager.GetString("Text_LineColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load from cloud.
        /// </summary>
        public static string Text_LoadCredentials {
            get {
                return ResourceManager.GetString("Text_LoadCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading.
        /// </summary>
        public static string Text_Loading {
            get {
                return ResourceManager.GetString("Text_Loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Location.
        /// </summary>
        public static string Text_Location {
            get {
                return ResourceManager.GetString("Text_Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Location Search.
        /// </summary>
        public static string Text_LocationSearch {
            get {
                return ResourceManager.GetString("Text_LocationSearch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Longitude.
        /// </summary>
        public static string Text_Longitude {
            get {
                return ResourceManager.GetString("Text_Longitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Major.
        /// </summary>
        public static string Text_Major {
            get {
                return ResourceManager.GetString("Text_Major", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Routing Overlays.
        /// </summary>
        public static string Text_ManageRoutingOverlays {
            get {
                return ResourceManager.GetString("Text_ManageRoutingOverlays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to *) mandatory.
        /// </summary>
        public static string Text_MandatoryOfProperties {
            get {
                return ResourceManager.GetString("Text_MandatoryOfProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MANUAL.
        /// </summary>
        public static string Text_MANUAL {
            get {
                return ResourceManager.GetString("Text_MANUAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map.
        /// </summary>
        public static string Text_Map {
            get {
                return ResourceManager.GetString("Text_Map", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Map Bounds.
        /// </summary>
        public static string Text_MapBounds {
            get {
                return ResourceManager.GetString("Text_MapBounds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Gradient.
        /// </summary>
        public static string Text_MaxGradient {
            get {
                return ResourceManager.GetString("Text_MaxGradient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum.
        /// </summary>
        public static string Text_Maximum {
            get {
                return ResourceManager.GetString("Text_Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Elevation.
        /// </summary>
        public static string Text_MaximumElevation {
            get {
                return ResourceManager.GetString("Text_MaximumElevation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Speed.
        /// </summary>
        public static string Text_MaximumSpeed {
            get {
                return ResourceManager.GetString("Text_MaximumSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Time and Distance per day.
        /// </summary>
        public static string Text_MaximumTimeAndDistancePerDay {
            get {
                return ResourceManager.GetString("Text_MaximumTimeAndDistancePerDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Distance per day.
        /// </summary>
        public static string Text_MaximumTravelDistancePerDay {
            get {
                return ResourceManager.GetString("Text_MaximumTravelDistancePerDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Time per day.
        /// </summary>
        public static string Text_MaximumTravelTimePerDay {
            get {
                return ResourceManager.GetString("Text_MaximumTravelTimePerDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max. Number Of Search Results.
        /// </summary>
        public static string Text_MaxNumberOfSearchResults {
            get {
                return ResourceManager.GetString("Text_MaxNumberOfSearchResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        public static string Text_Medium {
            get {
                return ResourceManager.GetString("Text_Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meter.
        /// </summary>
        public static string Text_Metre {
            get {
                return ResourceManager.GetString("Text_Metre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meters.
        /// </summary>
        public static string Text_Metres {
            get {
                return ResourceManager.GetString("Text_Metres", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metrics.
        /// </summary>
        public static string Text_Metrics {
            get {
                return ResourceManager.GetString("Text_Metrics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Michelin map.
        /// </summary>
        public static string Text_MichelinMap {
            get {
                return ResourceManager.GetString("Text_MichelinMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mile.
        /// </summary>
        public static string Text_Mile {
            get {
                return ResourceManager.GetString("Text_Mile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Miles.
        /// </summary>
        public static string Text_Miles {
            get {
                return ResourceManager.GetString("Text_Miles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to mph.
        /// </summary>
        public static string Text_MilesPerHour {
            get {
                return ResourceManager.GetString("Text_MilesPerHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum.
        /// </summary>
        public static string Text_Minimum {
            get {
                return ResourceManager.GetString("Text_Minimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minor.
        /// </summary>
        public static string Text_Minor {
            get {
                return ResourceManager.GetString("Text_Minor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minute.
        /// </summary>
        public static string Text_Minute {
            get {
                return ResourceManager.GetString("Text_Minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes.
        /// </summary>
        public static string Text_Minutes {
            get {
                return ResourceManager.GetString("Text_Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile App and Portal.
        /// </summary>
        public static string Text_MobileAppAndPortal {
            get {
                return ResourceManager.GetString("Text_MobileAppAndPortal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Model.
        /// </summary>
        public static string Text_Model {
            get {
                return ResourceManager.GetString("Text_Model", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moderate.
        /// </summary>
        public static string Text_Moderate {
            get {
                return ResourceManager.GetString("Text_Moderate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify my credentials.
        /// </summary>
        public static string Text_ModifyCredentials {
            get {
                return ResourceManager.GetString("Text_ModifyCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying your eMail address failed.
        /// </summary>
        public static string Text_ModifyingEmailFailed {
            get {
                return ResourceManager.GetString("Text_ModifyingEmailFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying your password failed.
        /// </summary>
        public static string Text_ModifyingPasswordFailed {
            get {
                return ResourceManager.GetString("Text_ModifyingPasswordFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify my eMail address.
        /// </summary>
        public static string Text_ModifyMyEmailAddress {
            get {
                return ResourceManager.GetString("Text_ModifyMyEmailAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying your nickname failed.
        /// </summary>
        public static string Text_ModifyNicknameFailed {
            get {
                return ResourceManager.GetString("Text_ModifyNicknameFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motorbike.
        /// </summary>
        public static string Text_Motorbike {
            get {
                return ResourceManager.GetString("Text_Motorbike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motorcycle.
        /// </summary>
        public static string Text_Motorcycle {
            get {
                return ResourceManager.GetString("Text_Motorcycle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motorcyclist.
        /// </summary>
        public static string Text_Motorcyclist {
            get {
                return ResourceManager.GetString("Text_Motorcyclist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motorist.
        /// </summary>
        public static string Text_Motorist {
            get {
                return ResourceManager.GetString("Text_Motorist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mountainous.
        /// </summary>
        public static string Text_Mountainous {
            get {
                return ResourceManager.GetString("Text_Mountainous", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move to new folder.
        /// </summary>
        public static string Text_MoveToNew {
            get {
                return ResourceManager.GetString("Text_MoveToNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move to smart folder.
        /// </summary>
        public static string Text_MoveToSmartFolder {
            get {
                return ResourceManager.GetString("Text_MoveToSmartFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, only one modeless window is allowed!.
        /// </summary>
        public static string Text_MultipleModelessWindows {
            get {
                return ResourceManager.GetString("Text_MultipleModelessWindows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multi-segment track.
        /// </summary>
        public static string Text_MultiSegmentTrack {
            get {
                return ResourceManager.GetString("Text_MultiSegmentTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to must be between.
        /// </summary>
        public static string Text_MustBeBetween {
            get {
                return ResourceManager.GetString("Text_MustBeBetween", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Text_Name {
            get {
                return ResourceManager.GetString("Text_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Natio Geographic.
        /// </summary>
        public static string Text_NatGeoMap {
            get {
                return ResourceManager.GetString("Text_NatGeoMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Native Tracker.
        /// </summary>
        public static string Text_NativeFormat {
            get {
                return ResourceManager.GetString("Text_NativeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Navigation Devices.
        /// </summary>
        public static string Text_NavigationDevices {
            get {
                return ResourceManager.GetString("Text_NavigationDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Category.
        /// </summary>
        public static string Text_NewCategory {
            get {
                return ResourceManager.GetString("Text_NewCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A new database has been created. DorsaTia has been initialized with all the data you may need.
        /// </summary>
        public static string Text_NewDatabaseCreatedSuccessfully {
            get {
                return ResourceManager.GetString("Text_NewDatabaseCreatedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Route.
        /// </summary>
        public static string Text_NewRoute {
            get {
                return ResourceManager.GetString("Text_NewRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Type.
        /// </summary>
        public static string Text_NewType {
            get {
                return ResourceManager.GetString("Text_NewType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This eMail is not registered in the cloud! Therefore, your nickname, eMail address and password cannot be modified.. 
        /// </summary>
        public static string Text_NewUserNotRegisteredInTheCloud {
            get {
                return ResourceManager.GetString("Text_NewUserNotRegisteredInTheCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nice.
        /// </summary>
        public static string Text_Nice {
            get {
                return ResourceManager.GetString("Text_Nice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your nickname has been changed locally AND in the cloud!.
        /// </summary>
        public static string Text_NicknameModifiedSuccessfully {
            get {
                return ResourceManager.GetString("Text_NicknameModifiedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string Text_No {
            get {
                return ResourceManager.GetString("Text_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid license was found.
        /// </summary>
        public static string Text_NoActiveLicenseFound {
            get {
                return ResourceManager.GetString("Text_NoActiveLicenseFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No active route.
        /// </summary>
        public static string Text_NoActiveRoute {
            get {
                return ResourceManager.GetString("Text_NoActiveRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Well done! It seems you don&apos;t have any POIs occupying the same place.
        /// </summary>
        public static string Text_NoAffectedPOIsFound {
            get {
                return ResourceManager.GetString("Text_NoAffectedPOIsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Category.
        /// </summary>
        public static string Text_NoCategory {
            get {
                return ResourceManager.GetString("Text_NoCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No remaining credits!.
        /// </summary>
        public static string Text_NoCredits {
            get {
                return ResourceManager.GetString("Text_NoCredits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Data.
        /// </summary>
        public static string Text_NoData {
            get {
                return ResourceManager.GetString("Text_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No device connected.
        /// </summary>
        public static string Text_NoDeviceConnected {
            get {
                return ResourceManager.GetString("Text_NoDeviceConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No device detected.
        /// </summary>
        public static string Text_NoDeviceDetected {
            get {
                return ResourceManager.GetString("Text_NoDeviceDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Well done! It seems you don&apos;t have any POIs occupying the same place within this category.
        /// </summary>
        public static string Text_NoDuplicatesPOIsFound {
            get {
                return ResourceManager.GetString("Text_NoDuplicatesPOIsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0 Errors.
        /// </summary>
        public static string Text_NoErrors {
            get {
                return ResourceManager.GetString("Text_NoErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Information Available.
        /// </summary>
        public static string Text_NoInformationAvailable {
            get {
                return ResourceManager.GetString("Text_NoInformationAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, this function only works when online. Please leave offline mode and try it again.
        /// </summary>
        public static string Text_NoInternetLeaveOfflineMode {
            get {
                return ResourceManager.GetString("Text_NoInternetLeaveOfflineMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Items.
        /// </summary>
        public static string Text_NoItems {
            get {
                return ResourceManager.GetString("Text_NoItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of Tracks.
        /// </summary>
        public static string Text_NoOfTracksSaved {
            get {
                return ResourceManager.GetString("Text_NoOfTracksSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No restrictions.
        /// </summary>
        public static string Text_NoRestrictions {
            get {
                return ResourceManager.GetString("Text_NoRestrictions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No routes found.
        /// </summary>
        public static string Text_NoRoutesFound {
            get {
                return ResourceManager.GetString("Text_NoRoutesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Search Results.
        /// </summary>
        public static string Text_NoSearchResults {
            get {
                return ResourceManager.GetString("Text_NoSearchResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Selection.
        /// </summary>
        public static string Text_NoSelection {
            get {
                return ResourceManager.GetString("Text_NoSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, there are no smart folders available at the moment. Smart folders link route plans automatically. These plans will be updated when you add new routes. You can add smart folders in the settings, [Import/Export] tab..
        /// </summary>
        public static string Text_NoSmartFoldersAvailable {
            get {
                return ResourceManager.GetString("Text_NoSmartFoldersAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, there&apos;s no surface data available on OpenStreetMaps for this route..
        /// </summary>
        public static string Text_NoSurfaceDataFound {
            get {
                return ResourceManager.GetString("Text_NoSurfaceDataFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Symbol.
        /// </summary>
        public static string Text_NoSymbol {
            get {
                return ResourceManager.GetString("Text_NoSymbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to is not an integer value.
        /// </summary>
        public static string Text_NotAnInteger {
            get {
                return ResourceManager.GetString("Text_NotAnInteger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to n/a.
        /// </summary>
        public static string Text_NotAvailable {
            get {
                return ResourceManager.GetString("Text_NotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No track auto coloring.
        /// </summary>
        public static string Text_NoTrackAutoColoring {
            get {
                return ResourceManager.GetString("Text_NoTrackAutoColoring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, you have to select a route or a track before you can create route plans..
        /// </summary>
        public static string Text_NoTrackOrRouteSelected {
            get {
                return ResourceManager.GetString("Text_NoTrackOrRouteSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No tracks found.
        /// </summary>
        public static string Text_NoTracksFound {
            get {
                return ResourceManager.GetString("Text_NoTracksFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No problems detected!.
        /// </summary>
        public static string Text_NoTrafficIncidentsFound {
            get {
                return ResourceManager.GetString("Text_NoTrafficIncidentsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This eMail and/or this password are not registered in the cloud!.
        /// </summary>
        public static string Text_NotRegisteredInTheCloud {
            get {
                return ResourceManager.GetString("Text_NotRegisteredInTheCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No user data is available.
        /// </summary>
        public static string Text_NoUserDataIsAvailable {
            get {
                return ResourceManager.GetString("Text_NoUserDataIsAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid License Key found on the file system.
        /// </summary>
        public static string Text_NoValidLicenseKeyFound {
            get {
                return ResourceManager.GetString("Text_NoValidLicenseKeyFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remaining credits.
        /// </summary>
        public static string Text_NumberOfCreditsLeft {
            get {
                return ResourceManager.GetString("Text_NumberOfCreditsLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Of Days.
        /// </summary>
        public static string Text_NumberOfDays {
            get {
                return ResourceManager.GetString("Text_NumberOfDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Of Details High.
        /// </summary>
        public static string Text_NumberOfDetailsHigh {
            get {
                return ResourceManager.GetString("Text_NumberOfDetailsHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Of Details Low.
        /// </summary>
        public static string Text_NumberOfDetailsLow {
            get {
                return ResourceManager.GetString("Text_NumberOfDetailsLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Of Details Max.
        /// </summary>
        public static string Text_NumberOfDetailsMax {
            get {
                return ResourceManager.GetString("Text_NumberOfDetailsMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number Of Details Medium.
        /// </summary>
        public static string Text_NumberOfDetailsMedium {
            get {
                return ResourceManager.GetString("Text_NumberOfDetailsMedium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of Folders.
        /// </summary>
        public static string Text_NumberOfFolders {
            get {
                return ResourceManager.GetString("Text_NumberOfFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string Text_Off {
            get {
                return ResourceManager.GetString("Text_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline Map.
        /// </summary>
        public static string Text_OfflineMap {
            get {
                return ResourceManager.GetString("Text_OfflineMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline Routing (downloaded maps).
        /// </summary>
        public static string Text_OfflineRouting {
            get {
                return ResourceManager.GetString("Text_OfflineRouting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Online Management (Web Portal).
        /// </summary>
        public static string Text_OnlineManagement {
            get {
                return ResourceManager.GetString("Text_OnlineManagement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Online Shopping (Web Portal).
        /// </summary>
        public static string Text_OnlineShopping {
            get {
                return ResourceManager.GetString("Text_OnlineShopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the selected POIs on your storage device will be updated..
        /// </summary>
        public static string Text_OnlySelectedPOIsWillBeUpdated {
            get {
                return ResourceManager.GetString("Text_OnlySelectedPOIsWillBeUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opacity.
        /// </summary>
        public static string Text_Opacity {
            get {
                return ResourceManager.GetString("Text_Opacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open after export.
        /// </summary>
        public static string Text_OpenAfterSuccessfulExport {
            get {
                return ResourceManager.GetString("Text_OpenAfterSuccessfulExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open an icon from the file system.
        /// </summary>
        public static string Text_OpenAnIconFromTheFilesystem {
            get {
                return ResourceManager.GetString("Text_OpenAnIconFromTheFilesystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Online Management and Cloud Services.
        /// </summary>
        public static string Text_OpenCloudServices {
            get {
                return ResourceManager.GetString("Text_OpenCloudServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Database Self Help now….
        /// </summary>
        public static string Text_OpenDatabaseSelfHelpNow {
            get {
                return ResourceManager.GetString("Text_OpenDatabaseSelfHelpNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open in Online Management.
        /// </summary>
        public static string Text_OpenInTdPortal {
            get {
                return ResourceManager.GetString("Text_OpenInTdPortal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Settings.
        /// </summary>
        public static string Text_OpenSettings {
            get {
                return ResourceManager.GetString("Text_OpenSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optimize route points automatically.
        /// </summary>
        public static string Text_OptimizeRoutePointsAutomatically {
            get {
                return ResourceManager.GetString("Text_OptimizeRoutePointsAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Cycling.
        /// </summary>
        public static string Text_OSMCycling {
            get {
                return ResourceManager.GetString("Text_OSMCycling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Hiking.
        /// </summary>
        public static string Text_OSMHiking {
            get {
                return ResourceManager.GetString("Text_OSMHiking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Horseback Riding.
        /// </summary>
        public static string Text_OSMHorsebackRiding {
            get {
                return ResourceManager.GetString("Text_OSMHorsebackRiding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Outdoor.
        /// </summary>
        public static string Text_OSMOutdoor {
            get {
                return ResourceManager.GetString("Text_OSMOutdoor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Standard.
        /// </summary>
        public static string Text_OSMStandard {
            get {
                return ResourceManager.GetString("Text_OSMStandard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenStreetMaps Topo.
        /// </summary>
        public static string Text_OSMTopo {
            get {
                return ResourceManager.GetString("Text_OSMTopo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other Device Types.
        /// </summary>
        public static string Text_OtherDeviceTypes {
            get {
                return ResourceManager.GetString("Text_OtherDeviceTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other POIs.
        /// </summary>
        public static string Text_OtherPOIs {
            get {
                return ResourceManager.GetString("Text_OtherPOIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export POIs to TomTom navigation system.
        /// </summary>
        public static string Text_OV2ExportToTomTomDeviceWithGPSBabel {
            get {
                return ResourceManager.GetString("Text_OV2ExportToTomTomDeviceWithGPSBabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite existing files.
        /// </summary>
        public static string Text_OverwriteExistingFiles {
            get {
                return ResourceManager.GetString("Text_OverwriteExistingFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite existing POIs.
        /// </summary>
        public static string Text_OverwriteExistingPOIs {
            get {
                return ResourceManager.GetString("Text_OverwriteExistingPOIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to this gpx file already exists. Do you want to overwrite the existing gpx file?.
        /// </summary>
        public static string Text_OverwriteTheExistingGpxFile {
            get {
                return ResourceManager.GetString("Text_OverwriteTheExistingGpxFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password has been changed locally AND in the cloud!.
        /// </summary>
        public static string Text_PasswordModifiedSuccessfully {
            get {
                return ResourceManager.GetString("Text_PasswordModifiedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password is not valid. The minimum requirements are: 5-15 characters, at least one number, one lower (a-z) and one upper (A-Z) case A-Z.
        /// </summary>
        public static string Text_PasswordNotValid {
            get {
                return ResourceManager.GetString("Text_PasswordNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pause.
        /// </summary>
        public static string Text_Pause {
            get {
                return ResourceManager.GetString("Text_Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permits.
        /// </summary>
        public static string Text_Permits {
            get {
                return ResourceManager.GetString("Text_Permits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspective.
        /// </summary>
        public static string Text_Perspective {
            get {
                return ResourceManager.GetString("Text_Perspective", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone.
        /// </summary>
        public static string Text_Phone {
            get {
                return ResourceManager.GetString("Text_Phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Picture.
        /// </summary>
        public static string Text_Picture {
            get {
                return ResourceManager.GetString("Text_Picture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pictures.
        /// </summary>
        public static string Text_Pictures {
            get {
                return ResourceManager.GetString("Text_Pictures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixel.
        /// </summary>
        public static string Text_Pixel {
            get {
                return ResourceManager.GetString("Text_Pixel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixels.
        /// </summary>
        public static string Text_Pixels {
            get {
                return ResourceManager.GetString("Text_Pixels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plan Routes.
        /// </summary>
        public static string Text_PlanRoutes {
            get {
                return ResourceManager.GetString("Text_PlanRoutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sorry, please open a GPX File first! You can save the edited GPX File afterwards..
        /// </summary>
        public static string Text_PleaseOpenAGpxFileFirst {
            get {
                return ResourceManager.GetString("Text_PleaseOpenAGpxFileFirst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a route..
        /// </summary>
        public static string Text_PleaseSelectARoute {
            get {
                return ResourceManager.GetString("Text_PleaseSelectARoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a track..
        /// </summary>
        public static string Text_PleaseSelectATrack {
            get {
                return ResourceManager.GetString("Text_PleaseSelectATrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Categories.
        /// </summary>
        public static string Text_POICategories {
            get {
                return ResourceManager.GetString("Text_POICategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Categories successfully exported to your storage device.
        /// </summary>
        public static string Text_POICategoriesExported {
            get {
                return ResourceManager.GetString("Text_POICategoriesExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Distance.
        /// </summary>
        public static string Text_POIDistance {
            get {
                return ResourceManager.GetString("Text_POIDistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Export.
        /// </summary>
        public static string Text_POIExport {
            get {
                return ResourceManager.GetString("Text_POIExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Folder.
        /// </summary>
        public static string Text_POIFolder {
            get {
                return ResourceManager.GetString("Text_POIFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Import.
        /// </summary>
        public static string Text_POIImport {
            get {
                return ResourceManager.GetString("Text_POIImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Import.
        /// </summary>
        public static string Text_POIImportTitle {
            get {
                return ResourceManager.GetString("Text_POIImportTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Point.
        /// </summary>
        public static string Text_Point {
            get {
                return ResourceManager.GetString("Text_Point", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Point of Interest.
        /// </summary>
        public static string Text_PointOfInterest {
            get {
                return ResourceManager.GetString("Text_PointOfInterest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Points.
        /// </summary>
        public static string Text_Points {
            get {
                return ResourceManager.GetString("Text_Points", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Points Of Interest.
        /// </summary>
        public static string Text_PointsOfInterest {
            get {
                return ResourceManager.GetString("Text_PointsOfInterest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POIs.
        /// </summary>
        public static string Text_POIs {
            get {
                return ResourceManager.GetString("Text_POIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POIs successfully exported to your storage device.
        /// </summary>
        public static string Text_POIsExported {
            get {
                return ResourceManager.GetString("Text_POIsExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POIs Successfully Imported.
        /// </summary>
        public static string Text_POIsImported {
            get {
                return ResourceManager.GetString("Text_POIsImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show POI Thumbnails.
        /// </summary>
        public static string Text_POIThumbnails {
            get {
                return ResourceManager.GetString("Text_POIThumbnails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Type.
        /// </summary>
        public static string Text_POIType {
            get {
                return ResourceManager.GetString("Text_POIType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Types.
        /// </summary>
        public static string Text_POITypes {
            get {
                return ResourceManager.GetString("Text_POITypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POI Types successfully exported to your storage device.
        /// </summary>
        public static string Text_POITypesExported {
            get {
                return ResourceManager.GetString("Text_POITypesExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preceding route to.
        /// </summary>
        public static string Text_PrecedingRouteTo {
            get {
                return ResourceManager.GetString("Text_PrecedingRouteTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Precise.
        /// </summary>
        public static string Text_Precise {
            get {
                return ResourceManager.GetString("Text_Precise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro.
        /// </summary>
        public static string Text_Pro {
            get {
                return ResourceManager.GetString("Text_Pro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing points of interest.
        /// </summary>
        public static string Text_ProcessingPOI {
            get {
                return ResourceManager.GetString("Text_ProcessingPOI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing route.
        /// </summary>
        public static string Text_ProcessingRoute {
            get {
                return ResourceManager.GetString("Text_ProcessingRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing routes.
        /// </summary>
        public static string Text_ProcessingRoutes {
            get {
                return ResourceManager.GetString("Text_ProcessingRoutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process warnings.
        /// </summary>
        public static string Text_ProcessWarnings {
            get {
                return ResourceManager.GetString("Text_ProcessWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro edition.
        /// </summary>
        public static string Text_ProEdition {
            get {
                return ResourceManager.GetString("Text_ProEdition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro edition vs. Free edition.
        /// </summary>
        public static string Text_ProEditionVsFreeEdition {
            get {
                return ResourceManager.GetString("Text_ProEditionVsFreeEdition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro feature.
        /// </summary>
        public static string Text_ProFeature {
            get {
                return ResourceManager.GetString("Text_ProFeature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro function.
        /// </summary>
        public static string Text_ProFunction {
            get {
                return ResourceManager.GetString("Text_ProFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro License.
        /// </summary>
        public static string Text_ProLicense {
            get {
                return ResourceManager.GetString("Text_ProLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Propane.
        /// </summary>
        public static string Text_Propane {
            get {
                return ResourceManager.GetString("Text_Propane", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quality.
        /// </summary>
        public static string Text_Quality {
            get {
                return ResourceManager.GetString("Text_Quality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Question.
        /// </summary>
        public static string Text_Question {
            get {
                return ResourceManager.GetString("Text_Question", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Routing.
        /// </summary>
        public static string Text_QuickRouting {
            get {
                return ResourceManager.GetString("Text_QuickRouting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Radius.
        /// </summary>
        public static string Text_Radius {
            get {
                return ResourceManager.GetString("Text_Radius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rain.
        /// </summary>
        public static string Text_Rain {
            get {
                return ResourceManager.GetString("Text_Rain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range.
        /// </summary>
        public static string Text_Range {
            get {
                return ResourceManager.GetString("Text_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range Marker.
        /// </summary>
        public static string Text_RangeMarker {
            get {
                return ResourceManager.GetString("Text_RangeMarker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Because of licensing (20 points), the Free Edition cannot export more than 20 points, therefore we&apos;ll reduce the number of route points automatically. To enable the Platinum edition and send up to 200 points for route optimization, tap on Settings in the Main Menu.
        /// </summary>
        public static string Text_ReduceNumberOfWayPoints {
            get {
                return ResourceManager.GetString("Text_ReduceNumberOfWayPoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 10 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_10 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 100 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_100 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 102 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_102 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_102", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 16 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_16 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 2 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_2 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 25 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_25 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 256 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_256 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_256", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} points are combined into 29 points. Route optimization has been turned off..
        /// </summary>
        public static string Text_RefineRouteMaxPoints_29 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_29", resourceCulture);
            }
        }
    }
}
