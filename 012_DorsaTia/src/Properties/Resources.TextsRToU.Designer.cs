namespace DorsaTia.Properties {
    using System;
    
    
    public partial class Resources {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  Limit the route to a maximum of 25 waypoints to signal the RoutingEngine that it can use batch processing to speed up routing.
        /// The exception are road closures or other restrictions that prevent the use of batch processing  ähnelt.
        /// </summary>
        public static string Text_RefineRouteMaxPoints_49 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_49", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht die lokalisierte Zeichenfolge zum Schlüssel Text_RefineRouteMaxPoints_50.
        /// </summary>
        public static string Text_RefineRouteMaxPoints_50 {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_50", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht die lokalisierte Zeichenfolge zum Schlüssel Text_RefineRouteMaxPoints_Individual.
        /// </summary>
        public static string Text_RefineRouteMaxPoints_Individual {
            get {
                return ResourceManager.GetString("Text_RefineRouteMaxPoints_Individual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  register  ähnelt.
        /// </summary>
        public static string Text_RegisteredAt {
            get {
                return ResourceManager.GetString("Text_RegisteredAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Register ähnelt.
        /// </summary>
        public static string Text_RegisterLicense {
            get {
                return ResourceManager.GetString("Text_RegisterLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die License registered successfully ähnelt.
        /// </summary>
        public static string Text_RegisterLicenseSuccess {
            get {
                return ResourceManager.GetString("Text_RegisterLicenseSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Register as live rider ähnelt.
        /// </summary>
        public static string Text_RegisterOnline {
            get {
                return ResourceManager.GetString("Text_RegisterOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The registration deadline has expired ähnelt.
        /// </summary>
        public static string Text_RegistrationDeadlineExpired {
            get {
                return ResourceManager.GetString("Text_RegistrationDeadlineExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Registered to ähnelt.
        /// </summary>
        public static string Text_RegistrationInfo_RegisteredTo {
            get {
                return ResourceManager.GetString("Text_RegistrationInfo_RegisteredTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Relative ähnelt.
        /// </summary>
        public static string Text_Relative {
            get {
                return ResourceManager.GetString("Text_Relative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Relaxed ähnelt.
        /// </summary>
        public static string Text_Relaxed {
            get {
                return ResourceManager.GetString("Text_Relaxed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remaining ähnelt.
        /// </summary>
        public static string Text_Remaining {
            get {
                return ResourceManager.GetString("Text_Remaining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remaining days ähnelt.
        /// </summary>
        public static string Text_RemainingDays {
            get {
                return ResourceManager.GetString("Text_RemainingDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove existing POIs from the map ähnelt.
        /// </summary>
        public static string Text_RemoveExistingPOIsFromTheMap {
            get {
                return ResourceManager.GetString("Text_RemoveExistingPOIsFromTheMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove license data ähnelt.
        /// </summary>
        public static string Text_RemoveLicenseData {
            get {
                return ResourceManager.GetString("Text_RemoveLicenseData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remove license data from this computer ähnelt.
        /// </summary>
        public static string Text_RemoveLicenseDataFromThisComputer {
            get {
                return ResourceManager.GetString("Text_RemoveLicenseDataFromThisComputer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Removing unnecessary dead ends ähnelt.
        /// </summary>
        public static string Text_RemovingDeadEnds {
            get {
                return ResourceManager.GetString("Text_RemovingDeadEnds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Render in fullscreen mode ähnelt.
        /// </summary>
        public static string Text_RenderInFullscreenMode {
            get {
                return ResourceManager.GetString("Text_RenderInFullscreenMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Re-registration is not possible ähnelt.
        /// </summary>
        public static string Text_ReRegistrationIsNotPossible {
            get {
                return ResourceManager.GetString("Text_ReRegistrationIsNotPossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reset my password by e-mail ähnelt.
        /// </summary>
        public static string Text_ResetMyPasswordByEmail {
            get {
                return ResourceManager.GetString("Text_ResetMyPasswordByEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reset window positions ähnelt.
        /// </summary>
        public static string Text_ResetWindowsPositions {
            get {
                return ResourceManager.GetString("Text_ResetWindowsPositions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restore factory defaults ähnelt.
        /// </summary>
        public static string Text_RestoreFactoryDefaults {
            get {
                return ResourceManager.GetString("Text_RestoreFactoryDefaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restoring the license succeeded. ähnelt.
        /// </summary>
        public static string Text_RestoreLicenseSuccess {
            get {
                return ResourceManager.GetString("Text_RestoreLicenseSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restoring map defaults... ähnelt.
        /// </summary>
        public static string Text_RestoreMapDefaultsDone {
            get {
                return ResourceManager.GetString("Text_RestoreMapDefaultsDone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you want to restore all map defaults to the original values? ähnelt.
        /// </summary>
        public static string Text_RestoreMapDefaultsQuestion {
            get {
                return ResourceManager.GetString("Text_RestoreMapDefaultsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This license can be restored or reactivated. ähnelt.
        /// </summary>
        public static string Text_RestoreOrActivatePossible {
            get {
                return ResourceManager.GetString("Text_RestoreOrActivatePossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restore possible ähnelt.
        /// </summary>
        public static string Text_RestorePossible {
            get {
                return ResourceManager.GetString("Text_RestorePossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restore window positions ähnelt.
        /// </summary>
        public static string Text_RestoreWindowPositions {
            get {
                return ResourceManager.GetString("Text_RestoreWindowPositions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restoring this license failed. ähnelt.
        /// </summary>
        public static string Text_RestoringThisLicenseFailed {
            get {
                return ResourceManager.GetString("Text_RestoringThisLicenseFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Retry ähnelt.
        /// </summary>
        public static string Text_Retry {
            get {
                return ResourceManager.GetString("Text_Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reverse route ähnelt.
        /// </summary>
        public static string Text_ReverseRoute {
            get {
                return ResourceManager.GetString("Text_ReverseRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reverse track ähnelt.
        /// </summary>
        public static string Text_ReverseTrack {
            get {
                return ResourceManager.GetString("Text_ReverseTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Road ähnelt.
        /// </summary>
        public static string Text_Road {
            get {
                return ResourceManager.GetString("Text_Road", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Road closed ähnelt.
        /// </summary>
        public static string Text_RoadClosed {
            get {
                return ResourceManager.GetString("Text_RoadClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Road conditions ähnelt.
        /// </summary>
        public static string Text_RoadConditions {
            get {
                return ResourceManager.GetString("Text_RoadConditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Road mode ähnelt.
        /// </summary>
        public static string Text_RoadMode {
            get {
                return ResourceManager.GetString("Text_RoadMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Roadwork ähnelt.
        /// </summary>
        public static string Text_Roadwork {
            get {
                return ResourceManager.GetString("Text_Roadwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Roundtrip ähnelt.
        /// </summary>
        public static string Text_Roundtrip {
            get {
                return ResourceManager.GetString("Text_Roundtrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Roundtrips ähnelt.
        /// </summary>
        public static string Text_Roundtrips {
            get {
                return ResourceManager.GetString("Text_Roundtrips", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route ähnelt.
        /// </summary>
        public static string Text_Route {
            get {
                return ResourceManager.GetString("Text_Route", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route analysis ähnelt.
        /// </summary>
        public static string Text_RouteAnalysis {
            get {
                return ResourceManager.GetString("Text_RouteAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route calculation warnings ähnelt.
        /// </summary>
        public static string Text_RouteCalculationWarnings {
            get {
                return ResourceManager.GetString("Text_RouteCalculationWarnings", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route description ähnelt.
        /// </summary>
        public static string Text_RouteDescription {
            get {
                return ResourceManager.GetString("Text_RouteDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route editor ähnelt.
        /// </summary>
        public static string Text_RouteEditor {
            get {
                return ResourceManager.GetString("Text_RouteEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route %1 was exported. ähnelt.
        /// </summary>
        public static string Text_RouteExported {
            get {
                return ResourceManager.GetString("Text_RouteExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The route was exported successfully. ähnelt.
        /// </summary>
        public static string Text_RouteExportedSuccessfully {
            get {
                return ResourceManager.GetString("Text_RouteExportedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route export settings ähnelt.
        /// </summary>
        public static string Text_RouteExportSettings {
            get {
                return ResourceManager.GetString("Text_RouteExportSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route export was successful. ähnelt.
        /// </summary>
        public static string Text_RouteExportSuccess {
            get {
                return ResourceManager.GetString("Text_RouteExportSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Route points ähnelt.
        /// </summary>
        public static string Text_RoutePoints {
            get {
                return ResourceManager.GetString("Text_RoutePoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routes ähnelt.
        /// </summary>
        public static string Text_Routes {
            get {
                return ResourceManager.GetString("Text_Routes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The route was saved. ähnelt.
        /// </summary>
        public static string Text_RouteSaved {
            get {
                return ResourceManager.GetString("Text_RouteSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routes successfully exported ähnelt.
        /// </summary>
        public static string Text_RoutesExported {
            get {
                return ResourceManager.GetString("Text_RoutesExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routes exported to % ähnelt.
        /// </summary>
        public static string Text_RoutesExportedTo {
            get {
                return ResourceManager.GetString("Text_RoutesExportedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routes found ähnelt.
        /// </summary>
        public static string Text_RoutesFound {
            get {
                return ResourceManager.GetString("Text_RoutesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routes imported ähnelt.
        /// </summary>
        public static string Text_RoutesImported {
            get {
                return ResourceManager.GetString("Text_RoutesImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing overlay ähnelt.
        /// </summary>
        public static string Text_RoutingOverlay {
            get {
                return ResourceManager.GetString("Text_RoutingOverlay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing overlay color ähnelt.
        /// </summary>
        public static string Text_RoutingOverlayColor {
            get {
                return ResourceManager.GetString("Text_RoutingOverlayColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing overlay opacity ähnelt.
        /// </summary>
        public static string Text_RoutingOverlayOpacity {
            get {
                return ResourceManager.GetString("Text_RoutingOverlayOpacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing overlays ähnelt.
        /// </summary>
        public static string Text_RoutingOverlays {
            get {
                return ResourceManager.GetString("Text_RoutingOverlays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing overlay thickness ähnelt.
        /// </summary>
        public static string Text_RoutingOverlayThickness {
            get {
                return ResourceManager.GetString("Text_RoutingOverlayThickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht die lokalisierte Zeichenfolge zum Schlüssel Text_RoutingProfile.
        /// </summary>
        public static string Text_RoutingProfile {
            get {
                return ResourceManager.GetString("Text_RoutingProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Routing timeout ähnelt.
        /// </summary>
        public static string Text_RoutingTimeout {
            get {
                return ResourceManager.GetString("Text_RoutingTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RV ähnelt.
        /// </summary>
        public static string Text_RV {
            get {
                return ResourceManager.GetString("Text_RV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RV parking / picth finder ähnelt.
        /// </summary>
        public static string Text_RVParkingPitchFinder {
            get {
                return ResourceManager.GetString("Text_RVParkingPitchFinder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RV trip planner ähnelt.
        /// </summary>
        public static string Text_RVTripPlanner {
            get {
                return ResourceManager.GetString("Text_RVTripPlanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save credentials ähnelt.
        /// </summary>
        public static string Text_SaveCredentials {
            get {
                return ResourceManager.GetString("Text_SaveCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save credentials successful.
        ///
        ///You have registered successful a new user account.
        ///
        ///To finish the registration process, please login to your email account with your email address asking (@email) and confirm your registration by clicking the confirmation link (one-time only)  now. ähnelt.
        /// </summary>
        public static string Text_SaveCredentialsSuccessHint {
            get {
                return ResourceManager.GetString("Text_SaveCredentialsSuccessHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The route could not be saved. ähnelt.
        /// </summary>
        public static string Text_SaveRouteFailed {
            get {
                return ResourceManager.GetString("Text_SaveRouteFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The track could not be saved. ähnelt.
        /// </summary>
        public static string Text_SaveTrackFailed {
            get {
                return ResourceManager.GetString("Text_SaveTrackFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save your credentials by email ähnelt.
        /// </summary>
        public static string Text_SaveYourCredentials {
            get {
                return ResourceManager.GetString("Text_SaveYourCredentials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scenic web application (PWA) ähnelt.
        /// </summary>
        public static string Text_ScenicWebApp {
            get {
                return ResourceManager.GetString("Text_ScenicWebApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scroll to the left ähnelt.
        /// </summary>
        public static string Text_ScrollToTheLeft {
            get {
                return ResourceManager.GetString("Text_ScrollToTheLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Scroll to the right ähnelt.
        /// </summary>
        public static string Text_ScrollToTheRight {
            get {
                return ResourceManager.GetString("Text_ScrollToTheRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search completed ähnelt.
        /// </summary>
        public static string Text_SearchFinished {
            get {
                return ResourceManager.GetString("Text_SearchFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search with google maps ähnelt.
        /// </summary>
        public static string Text_SearchWithGoogleMaps {
            get {
                return ResourceManager.GetString("Text_SearchWithGoogleMaps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Second ähnelt.
        /// </summary>
        public static string Text_Second {
            get {
                return ResourceManager.GetString("Text_Second", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds {
            get {
                return ResourceManager.GetString("Text_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds1 {
            get {
                return ResourceManager.GetString("Text_Seconds1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds10 {
            get {
                return ResourceManager.GetString("Text_Seconds10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds2 {
            get {
                return ResourceManager.GetString("Text_Seconds2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds3 {
            get {
                return ResourceManager.GetString("Text_Seconds3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds4 {
            get {
                return ResourceManager.GetString("Text_Seconds4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds5 {
            get {
                return ResourceManager.GetString("Text_Seconds5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds6 {
            get {
                return ResourceManager.GetString("Text_Seconds6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds7 {
            get {
                return ResourceManager.GetString("Text_Seconds7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds8 {
            get {
                return ResourceManager.GetString("Text_Seconds8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seconds ähnelt.
        /// </summary>
        public static string Text_Seconds9 {
            get {
                return ResourceManager.GetString("Text_Seconds9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select %1 ähnelt.
        /// </summary>
        public static string Text_SelectAPicture {
            get {
                return ResourceManager.GetString("Text_SelectAPicture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select application to open &lt;url&gt; ähnelt.
        /// </summary>
        public static string Text_SelectApplicationToOpen {
            get {
                return ResourceManager.GetString("Text_SelectApplicationToOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select a valid POI category ähnelt.
        /// </summary>
        public static string Text_SelectAValidPOICategpory {
            get {
                return ResourceManager.GetString("Text_SelectAValidPOICategpory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select a valid POI type ähnelt.
        /// </summary>
        public static string Text_SelectAValidPOIType {
            get {
                return ResourceManager.GetString("Text_SelectAValidPOIType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selected route ähnelt.
        /// </summary>
        public static string Text_Selected {
            get {
                return ResourceManager.GetString("Text_Selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selected folder ähnelt.
        /// </summary>
        public static string Text_SelectedFolder {
            get {
                return ResourceManager.GetString("Text_SelectedFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The selected track was exported successfully. ähnelt.
        /// </summary>
        public static string Text_SelectedTrackExportedSuccessfully {
            get {
                return ResourceManager.GetString("Text_SelectedTrackExportedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select folder ähnelt.
        /// </summary>
        public static string Text_SelectFolder {
            get {
                return ResourceManager.GetString("Text_SelectFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select GPX files to open ähnelt.
        /// </summary>
        public static string Text_SelectGpxFilesToOpen {
            get {
                return ResourceManager.GetString("Text_SelectGpxFilesToOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select the icon for POI types or categories by clicking with LEFT mouse button. ähnelt.
        /// </summary>
        public static string Text_SelectIconForPOITypesOrCategories {
            get {
                return ResourceManager.GetString("Text_SelectIconForPOITypesOrCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select logo ähnelt.
        /// </summary>
        public static string Text_SelectLogo {
            get {
                return ResourceManager.GetString("Text_SelectLogo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select USB device ähnelt.
        /// </summary>
        public static string Text_SelectUSBDevice {
            get {
                return ResourceManager.GetString("Text_SelectUSBDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send credentials by email ähnelt.
        /// </summary>
        public static string Text_SendCredentialsByEmail {
            get {
                return ResourceManager.GetString("Text_SendCredentialsByEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Serial number ähnelt.
        /// </summary>
        public static string Text_SerialNumber {
            get {
                return ResourceManager.GetString("Text_SerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set map view bounds manually ähnelt.
        /// </summary>
        public static string Text_SetMapBoundsManually {
            get {
                return ResourceManager.GetString("Text_SetMapBoundsManually", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Set the names of route points automatically to the address ähnelt.
        /// </summary>
        public static string Text_SetNameOfRoutepointsAutomatically {
            get {
                return ResourceManager.GetString("Text_SetNameOfRoutepointsAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings ähnelt.
        /// </summary>
        public static string Text_Settings {
            get {
                return ResourceManager.GetString("Text_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add now ähnelt.
        /// </summary>
        public static string Text_SettingsGoogleStreetViewAddNow {
            get {
                return ResourceManager.GetString("Text_SettingsGoogleStreetViewAddNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings loaded successfully ähnelt.
        /// </summary>
        public static string Text_SettingsLoadedSuccessfully {
            get {
                return ResourceManager.GetString("Text_SettingsLoadedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shaping support: auto ähnelt.
        /// </summary>
        public static string Text_ShapingAuto {
            get {
                return ResourceManager.GetString("Text_ShapingAuto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shaping support: disabled ähnelt.
        /// </summary>
        public static string Text_ShapingDisabled {
            get {
                return ResourceManager.GetString("Text_ShapingDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shaping support: manual ähnelt.
        /// </summary>
        public static string Text_ShapingManual {
            get {
                return ResourceManager.GetString("Text_ShapingManual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Point ähnelt.
        /// </summary>
        public static string Text_ShapingPoint {
            get {
                return ResourceManager.GetString("Text_ShapingPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Points ähnelt.
        /// </summary>
        public static string Text_ShapingPoints {
            get {
                return ResourceManager.GetString("Text_ShapingPoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Share your adventures with your friends and family. ähnelt.
        /// </summary>
        public static string Text_ShareAdventures {
            get {
                return ResourceManager.GetString("Text_ShareAdventures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Share video ähnelt.
        /// </summary>
        public static string Text_ShareVideo {
            get {
                return ResourceManager.GetString("Text_ShareVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sharing token copied to clipboard! ähnelt.
        /// </summary>
        public static string Text_SharingTokenCopiedToClipboard {
            get {
                return ResourceManager.GetString("Text_SharingTokenCopiedToClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shopping with girlfriend ähnelt.
        /// </summary>
        public static string Text_ShoppingWithGirlfriend {
            get {
                return ResourceManager.GetString("Text_ShoppingWithGirlfriend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show all warnings ähnelt.
        /// </summary>
        public static string Text_ShowAllWarnings {
            get {
                return ResourceManager.GetString("Text_ShowAllWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show first warning ähnelt.
        /// </summary>
        public static string Text_ShowFirstWarning {
            get {
                return ResourceManager.GetString("Text_ShowFirstWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show help ähnelt.
        /// </summary>
        public static string Text_ShowHelp {
            get {
                return ResourceManager.GetString("Text_ShowHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show labels ähnelt.
        /// </summary>
        public static string Text_ShowLabels {
            get {
                return ResourceManager.GetString("Text_ShowLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show last warning ähnelt.
        /// </summary>
        public static string Text_ShowLastWarning {
            get {
                return ResourceManager.GetString("Text_ShowLastWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show main menu ähnelt.
        /// </summary>
        public static string Text_ShowMainMenu {
            get {
                return ResourceManager.GetString("Text_ShowMainMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show next warnings ähnelt.
        /// </summary>
        public static string Text_ShowNextWarnings {
            get {
                return ResourceManager.GetString("Text_ShowNextWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show the online help pages ähnelt.
        /// </summary>
        public static string Text_ShowOnlineHelpPages {
            get {
                return ResourceManager.GetString("Text_ShowOnlineHelpPages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show previous warnings ähnelt.
        /// </summary>
        public static string Text_ShowPreviousWarnings {
            get {
                return ResourceManager.GetString("Text_ShowPreviousWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show regional hints and offers ähnelt.
        /// </summary>
        public static string Text_ShowRegionalHintsAndOffers {
            get {
                return ResourceManager.GetString("Text_ShowRegionalHintsAndOffers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Skip possible duplicate points of interest while importing tracks or routes ähnelt.
        /// </summary>
        public static string Text_SkipDuplicatePOIs {
            get {
                return ResourceManager.GetString("Text_SkipDuplicatePOIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slow ähnelt.
        /// </summary>
        public static string Text_Slow {
            get {
                return ResourceManager.GetString("Text_Slow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted all found elements ähnelt.
        /// </summary>
        public static string Text_SortingAllElements {
            get {
                return ResourceManager.GetString("Text_SortingAllElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 1,000 newest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP1000NewestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP1000NewestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 1,000 oldest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP1000OldestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP1000OldestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 100 newest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP100NewestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP100NewestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 100 oldest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP100OldestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP100OldestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 10 newest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP10NewestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP10NewestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sorted the 10 oldest found elements ähnelt.
        /// </summary>
        public static string Text_SortingTOP10OldestElements {
            get {
                return ResourceManager.GetString("Text_SortingTOP10OldestElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Special purpose ähnelt.
        /// </summary>
        public static string Text_SpecialPurpose {
            get {
                return ResourceManager.GetString("Text_SpecialPurpose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Calculate trackpoint speed data if not available ähnelt.
        /// </summary>
        public static string Text_SpeedCalculateAutomatically {
            get {
                return ResourceManager.GetString("Text_SpeedCalculateAutomatically", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Speed camera finder ähnelt.
        /// </summary>
        public static string Text_SpeedCameraFinder {
            get {
                return ResourceManager.GetString("Text_SpeedCameraFinder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Speed limit ähnelt.
        /// </summary>
        public static string Text_SpeedLimit {
            get {
                return ResourceManager.GetString("Text_SpeedLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SQL Server-LocalDB 2019 is not availiable - please install it first! ähnelt.
        /// </summary>
        public static string Text_SQLServerLocalDB2019IsNotAvaialble {
            get {
                return ResourceManager.GetString("Text_SQLServerLocalDB2019IsNotAvaialble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard ähnelt.
        /// </summary>
        public static string Text_Standard {
            get {
                return ResourceManager.GetString("Text_Standard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Standard route export ähnelt.
        /// </summary>
        public static string Text_StandardRouteExport {
            get {
                return ResourceManager.GetString("Text_StandardRouteExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start ähnelt.
        /// </summary>
        public static string Text_Start {
            get {
                return ResourceManager.GetString("Text_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start and finish ähnelt.
        /// </summary>
        public static string Text_StartAndFinish {
            get {
                return ResourceManager.GetString("Text_StartAndFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start of route ähnelt.
        /// </summary>
        public static string Text_StartOfRoute {
            get {
                return ResourceManager.GetString("Text_StartOfRoute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Expired ähnelt.
        /// </summary>
        public static string Text_StatusExpired {
            get {
                return ResourceManager.GetString("Text_StatusExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die None ähnelt.
        /// </summary>
        public static string Text_StillImageNone {
            get {
                return ResourceManager.GetString("Text_StillImageNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stop ähnelt.
        /// </summary>
        public static string Text_Stop {
            get {
                return ResourceManager.GetString("Text_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Subsequent route to ähnelt.
        /// </summary>
        public static string Text_SubsequentRouteTo {
            get {
                return ResourceManager.GetString("Text_SubsequentRouteTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Success ähnelt.
        /// </summary>
        public static string Text_Success {
            get {
                return ResourceManager.GetString("Text_Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Superhot ähnelt.
        /// </summary>
        public static string Text_Superhot {
            get {
                return ResourceManager.GetString("Text_Superhot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to delete all license data from this computer? ähnelt.
        /// </summary>
        public static string Text_SureDeleteLicenseData {
            get {
                return ResourceManager.GetString("Text_SureDeleteLicenseData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Are you sure to exit the application? ähnelt.
        /// </summary>
        public static string Text_SureToExitApplication {
            get {
                return ResourceManager.GetString("Text_SureToExitApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Are you sure to update all items in list, this can take some minutes? ähnelt.
        /// </summary>
        public static string Text_SureUpdateAllItems {
            get {
                return ResourceManager.GetString("Text_SureUpdateAllItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Surface data: ähnelt.
        /// </summary>
        public static string Text_SurfaceData {
            get {
                return ResourceManager.GetString("Text_SurfaceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Synchronize ähnelt.
        /// </summary>
        public static string Text_Synchronize {
            get {
                return ResourceManager.GetString("Text_Synchronize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tank capacity ähnelt.
        /// </summary>
        public static string Text_TankCapacity {
            get {
                return ResourceManager.GetString("Text_TankCapacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die DorsaTia cloud ähnelt.
        /// </summary>
        public static string Text_TDCloud {
            get {
                return ResourceManager.GetString("Text_TDCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Terms of use ähnelt.
        /// </summary>
        public static string Text_TermsOfUse {
            get {
                return ResourceManager.GetString("Text_TermsOfUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 1 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_1 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 11 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_11 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 2 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_2 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 3 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_3 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 4 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_4 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 5 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_5 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 7 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_7 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 9 pixel ähnelt.
        /// </summary>
        public static string Text_ThicknessPixels_9 {
            get {
                return ResourceManager.GetString("Text_ThicknessPixels_9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This is a valid license key. ähnelt.
        /// </summary>
        public static string Text_ThisIsAValidLicenseKey {
            get {
                return ResourceManager.GetString("Text_ThisIsAValidLicenseKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This license is invalid ähnelt.
        /// </summary>
        public static string Text_ThisLicenseIsInvalid {
            get {
                return ResourceManager.GetString("Text_ThisLicenseIsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This license is valid ähnelt.
        /// </summary>
        public static string Text_ThisLicenseIsValid {
            get {
                return ResourceManager.GetString("Text_ThisLicenseIsValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This license is not yet registered by a user. ähnelt.
        /// </summary>
        public static string Text_ThisLicenseNotYetRegisteredByAUser {
            get {
                return ResourceManager.GetString("Text_ThisLicenseNotYetRegisteredByAUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Thumbnail ähnelt.
        /// </summary>
        public static string Text_Thumbnail {
            get {
                return ResourceManager.GetString("Text_Thumbnail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tile server ähnelt.
        /// </summary>
        public static string Text_TileServer {
            get {
                return ResourceManager.GetString("Text_TileServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Time ähnelt.
        /// </summary>
        public static string Text_Time {
            get {
                return ResourceManager.GetString("Text_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Timeout error ähnelt.
        /// </summary>
        public static string Text_TimeoutError {
            get {
                return ResourceManager.GetString("Text_TimeoutError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die to ähnelt.
        /// </summary>
        public static string Text_To {
            get {
                return ResourceManager.GetString("Text_To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TomTom Plan ähnelt.
        /// </summary>
        public static string Text_TomTomPlan {
            get {
                return ResourceManager.GetString("Text_TomTomPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Too large ähnelt.
        /// </summary>
        public static string Text_TooLarge {
            get {
                return ResourceManager.GetString("Text_TooLarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Too small ähnelt.
        /// </summary>
        public static string Text_TooSmall {
            get {
                return ResourceManager.GetString("Text_TooSmall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TopPlusMap ähnelt.
        /// </summary>
        public static string Text_TopPlusMap {
            get {
                return ResourceManager.GetString("Text_TopPlusMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tour guide ähnelt.
        /// </summary>
        public static string Text_TourGuide {
            get {
                return ResourceManager.GetString("Text_TourGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tourist ähnelt.
        /// </summary>
        public static string Text_Tourist {
            get {
                return ResourceManager.GetString("Text_Tourist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tour operator ähnelt.
        /// </summary>
        public static string Text_TourOperator {
            get {
                return ResourceManager.GetString("Text_TourOperator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track ähnelt.
        /// </summary>
        public static string Text_Track {
            get {
                return ResourceManager.GetString("Text_Track", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track analysis ähnelt.
        /// </summary>
        public static string Text_TrackAnalysis {
            get {
                return ResourceManager.GetString("Text_TrackAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track description ähnelt.
        /// </summary>
        public static string Text_TrackDescription {
            get {
                return ResourceManager.GetString("Text_TrackDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track editor ähnelt.
        /// </summary>
        public static string Text_TrackEditor {
            get {
                return ResourceManager.GetString("Text_TrackEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dorsatia ähnelt.
        /// </summary>
        public static string Text_DorsaTia {
            get {
                return ResourceManager.GetString("Text_DorsaTia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track points ähnelt.
        /// </summary>
        public static string Text_Trackpoints {
            get {
                return ResourceManager.GetString("Text_Trackpoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Track &amp; route info ähnelt.
        /// </summary>
        public static string Text_TrackRouteInfos {
            get {
                return ResourceManager.GetString("Text_TrackRouteInfos", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tracks ähnelt.
        /// </summary>
        public static string Text_Tracks {
            get {
                return ResourceManager.GetString("Text_Tracks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The track was saved. ähnelt.
        /// </summary>
        public static string Text_TrackSaved {
            get {
                return ResourceManager.GetString("Text_TrackSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tracks successfully exported ähnelt.
        /// </summary>
        public static string Text_TracksExported {
            get {
                return ResourceManager.GetString("Text_TracksExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The selected tracks were exported successfully. ähnelt.
        /// </summary>
        public static string Text_TracksExportedSuccessfully {
            get {
                return ResourceManager.GetString("Text_TracksExportedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tracks found ähnelt.
        /// </summary>
        public static string Text_TracksFound {
            get {
                return ResourceManager.GetString("Text_TracksFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tracks from multiple GPX files ähnelt.
        /// </summary>
        public static string Text_TracksFromMultipleGPXFiles {
            get {
                return ResourceManager.GetString("Text_TracksFromMultipleGPXFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tracks imported ähnelt.
        /// </summary>
        public static string Text_TracksImported {
            get {
                return ResourceManager.GetString("Text_TracksImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Traffic ähnelt.
        /// </summary>
        public static string Text_Traffic {
            get {
                return ResourceManager.GetString("Text_Traffic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Traffic incident ähnelt.
        /// </summary>
        public static string Text_TrafficIncident {
            get {
                return ResourceManager.GetString("Text_TrafficIncident", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Traffic incidents ähnelt.
        /// </summary>
        public static string Text_TrafficIncidents {
            get {
                return ResourceManager.GetString("Text_TrafficIncidents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Traffic jam ähnelt.
        /// </summary>
        public static string Text_TrafficJam {
            get {
                return ResourceManager.GetString("Text_TrafficJam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Traffic map ähnelt.
        /// </summary>
        public static string Text_TrafficMap {
            get {
                return ResourceManager.GetString("Text_TrafficMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Trailers ähnelt.
        /// </summary>
        public static string Text_Trailers {
            get {
                return ResourceManager.GetString("Text_Trailers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Translate ähnelt.
        /// </summary>
        public static string Text_Translate {
            get {
                return ResourceManager.GetString("Text_Translate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Translate to ähnelt.
        /// </summary>
        public static string Text_TranslateTo {
            get {
                return ResourceManager.GetString("Text_TranslateTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Transportation map ähnelt.
        /// </summary>
        public static string Text_TransportationMap {
            get {
                return ResourceManager.GetString("Text_TransportationMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Treat manny waypoints as a track ähnelt.
        /// </summary>
        public static string Text_TreatManyWaypointsAsATrack {
            get {
                return ResourceManager.GetString("Text_TreatManyWaypointsAsATrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Treat waypoints as POIs ähnelt.
        /// </summary>
        public static string Text_TreatWaypointsAsPOIs {
            get {
                return ResourceManager.GetString("Text_TreatWaypointsAsPOIs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Treat waypoints as routes ähnelt.
        /// </summary>
        public static string Text_TreatWaypointsAsRoutes {
            get {
                return ResourceManager.GetString("Text_TreatWaypointsAsRoutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Truck ähnelt.
        /// </summary>
        public static string Text_Truck {
            get {
                return ResourceManager.GetString("Text_Truck", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Try to avoid dead ends (slow) ähnelt.
        /// </summary>
        public static string Text_TryToAvoidDeadEndsSlow {
            get {
                return ResourceManager.GetString("Text_TryToAvoidDeadEndsSlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Try to avoid U-turns ähnelt.
        /// </summary>
        public static string Text_TryToAvoidUTurns {
            get {
                return ResourceManager.GetString("Text_TryToAvoidUTurns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Turn radius ähnelt.
        /// </summary>
        public static string Text_TurnRadius {
            get {
                return ResourceManager.GetString("Text_TurnRadius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Type ähnelt.
        /// </summary>
        public static string Text_Type {
            get {
                return ResourceManager.GetString("Text_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Invariant language ähnelt.
        /// </summary>
        public static string Text_UndefinedLanguage {
            get {
                return ResourceManager.GetString("Text_UndefinedLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string Text_Unknown {
            get {
                return ResourceManager.GetString("Text_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown address ähnelt.
        /// </summary>
        public static string Text_UnknownAddress {
            get {
                return ResourceManager.GetString("Text_UnknownAddress", resourceCulture);
            }
        }
    }
}
