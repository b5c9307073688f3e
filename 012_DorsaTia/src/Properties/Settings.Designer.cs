namespace DorsaTia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.6.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::System.Windows.GridLength ActionButtonGridHeight {
            get {
                return ((global::System.Windows.GridLength)(this["ActionButtonGridHeight"]));
            }
            set {
                this["ActionButtonGridHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AdditionalGpxFiles {
            get {
                return ((string)(this["AdditionalGpxFiles"]));
            }
            set {
                this["AdditionalGpxFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AiRouteDetails {
            get {
                return ((int)(this["AiRouteDetails"]));
            }
            set {
                this["AiRouteDetails"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AiRouteLanguage {
            get {
                return ((string)(this["AiRouteLanguage"]));
            }
            set {
                this["AiRouteLanguage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AiRoutePerspective {
            get {
                return ((int)(this["AiRoutePerspective"]));
            }
            set {
                this["AiRoutePerspective"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AiRouteRoutePointType {
            get {
                return ((int)(this["AiRouteRoutePointType"]));
            }
            set {
                this["AiRouteRoutePointType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double AIRoutingBrowserZoomFactor {
            get {
                return ((double)(this["AIRoutingBrowserZoomFactor"]));
            }
            set {
                this["AIRoutingBrowserZoomFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AiRoutingEnd {
            get {
                return ((string)(this["AiRoutingEnd"]));
            }
            set {
                this["AiRoutingEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AIRoutingSelectedPromptFilename {
            get {
                return ((string)(this["AIRoutingSelectedPromptFilename"]));
            }
            set {
                this["AIRoutingSelectedPromptFilename"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AiRoutingStart {
            get {
                return ((string)(this["AiRoutingStart"]));
            }
            set {
                this["AiRoutingStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AiRoutingVias {
            get {
                return ((string)(this["AiRoutingVias"]));
            }
            set {
                this["AiRoutingVias"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AiTemperature {
            get {
                return ((double)(this["AiTemperature"]));
            }
            set {
                this["AiTemperature"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AIViewFontSize {
            get {
                return ((double)(this["AIViewFontSize"]));
            }
            set {
                this["AIViewFontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllanexDisplayMap {
            get {
                return ((bool)(this["AllanexDisplayMap"]));
            }
            set {
                this["AllanexDisplayMap"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AllanexPOIType {
            get {
                return ((string)(this["AllanexPOIType"]));
            }
            set {
                this["AllanexPOIType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllanexTryAvoidUTurns {
            get {
                return ((bool)(this["AllanexTryAvoidUTurns"]));
            }
            set {
                this["AllanexTryAvoidUTurns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AllanexWaypointType {
            get {
                return ((int)(this["AllanexWaypointType"]));
            }
            set {
                this["AllanexWaypointType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AllanexWindingnessLevel {
            get {
                return ((int)(this["AllanexWindingnessLevel"]));
            }
            set {
                this["AllanexWindingnessLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AnimationSkipFactor {
            get {
                return ((int)(this["AnimationSkipFactor"]));
            }
            set {
                this["AnimationSkipFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AverageDrivingSpeed {
            get {
                return ((double)(this["AverageDrivingSpeed"]));
            }
            set {
                this["AverageDrivingSpeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AverageDrivingSpeedUnit {
            get {
                return ((string)(this["AverageDrivingSpeedUnit"]));
            }
            set {
                this["AverageDrivingSpeedUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudBaseUrl {
            get {
                return ((string)(this["CloudBaseUrl"]));
            }
            set {
                this["CloudBaseUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CockpitWidthEnum {
            get {
                return ((int)(this["CockpitWidthEnum"]));
            }
            set {
                this["CockpitWidthEnum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ContactDefaultPOICategoryName {
            get {
                return ((string)(this["ContactDefaultPOICategoryName"]));
            }
            set {
                this["ContactDefaultPOICategoryName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ContactDefaultPOITypeName {
            get {
                return ((string)(this["ContactDefaultPOITypeName"]));
            }
            set {
                this["ContactDefaultPOITypeName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentAnimationSymbol {
            get {
                return ((string)(this["CurrentAnimationSymbol"]));
            }
            set {
                this["CurrentAnimationSymbol"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CurrentDistanceUnit {
            get {
                return ((int)(this["CurrentDistanceUnit"]));
            }
            set {
                this["CurrentDistanceUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentLicenseKey {
            get {
                return ((string)(this["CurrentLicenseKey"]));
            }
            set {
                this["CurrentLicenseKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CurrentRouteDisplayOption {
            get {
                return ((int)(this["CurrentRouteDisplayOption"]));
            }
            set {
                this["CurrentRouteDisplayOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentRoutingProfileGuid {
            get {
                return ((string)(this["CurrentRoutingProfileGuid"]));
            }
            set {
                this["CurrentRoutingProfileGuid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CurrentTrackColorIndex {
            get {
                return ((int)(this["CurrentTrackColorIndex"]));
            }
            set {
                this["CurrentTrackColorIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CurrentTrackDisplayOption {
            get {
                return ((int)(this["CurrentTrackDisplayOption"]));
            }
            set {
                this["CurrentTrackDisplayOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentUICulture {
            get {
                return ((string)(this["CurrentUICulture"]));
            }
            set {
                this["CurrentUICulture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentVehicleGuid {
            get {
                return ((string)(this["CurrentVehicleGuid"]));
            }
            set {
                this["CurrentVehicleGuid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomShopTitle {
            get {
                return ((string)(this["CustomShopTitle"]));
            }
            set {
                this["CustomShopTitle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomShopUrl {
            get {
                return ((string)(this["CustomShopUrl"]));
            }
            set {
                this["CustomShopUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomSplittingValues {
            get {
                return ((string)(this["CustomSplittingValues"]));
            }
            set {
                this["CustomSplittingValues"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DatabaseConnectionString {
            get {
                return ((string)(this["DatabaseConnectionString"]));
            }
            set {
                this["DatabaseConnectionString"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("data source=(LocalDb)\\MSSQLLocalDB;initial catalog=master;integrated security=True")]
        public string DatabaseConnectionStringMasterDB {
            get {
                return ((string)(this["DatabaseConnectionStringMasterDB"]));
            }
            set {
                this["DatabaseConnectionStringMasterDB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DatabaseDefaultSortOrder {
            get {
                return ((int)(this["DatabaseDefaultSortOrder"]));
            }
            set {
                this["DatabaseDefaultSortOrder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DatabaseSortOrder {
            get {
                return ((int)(this["DatabaseSortOrder"]));
            }
            set {
                this["DatabaseSortOrder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double DatabaseViewHeight {
            get {
                return ((double)(this["DatabaseViewHeight"]));
            }
            set {
                this["DatabaseViewHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayDeviceSelectorView {
            get {
                return ((bool)(this["DisplayDeviceSelectorView"]));
            }
            set {
                this["DisplayDeviceSelectorView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayEulaView {
            get {
                return ((bool)(this["DisplayEulaView"]));
            }
            set {
                this["DisplayEulaView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayStartPage {
            get {
                return ((bool)(this["DisplayStartPage"]));
            }
            set {
                this["DisplayStartPage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Email {
            get {
                return ((string)(this["Email"]));
            }
            set {
                this["Email"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ExportPOIIconSize {
            get {
                return ((int)(this["ExportPOIIconSize"]));
            }
            set {
                this["ExportPOIIconSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ExportRouteFormat {
            get {
                return ((int)(this["ExportRouteFormat"]));
            }
            set {
                this["ExportRouteFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FindPOIsAlongTrackOrRouteSearchType {
            get {
                return ((int)(this["FindPOIsAlongTrackOrRouteSearchType"]));
            }
            set {
                this["FindPOIsAlongTrackOrRouteSearchType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FindPOIsHashTagList {
            get {
                return ((string)(this["FindPOIsHashTagList"]));
            }
            set {
                this["FindPOIsHashTagList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GPSBabelFolder {
            get {
                return ((string)(this["GPSBabelFolder"]));
            }
            set {
                this["GPSBabelFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::System.Windows.GridLength GridSplitterHeight {
            get {
                return ((global::System.Windows.GridLength)(this["GridSplitterHeight"]));
            }
            set {
                this["GridSplitterHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HashTagFilter {
            get {
                return ((string)(this["HashTagFilter"]));
            }
            set {
                this["HashTagFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HomeAddress {
            get {
                return ((string)(this["HomeAddress"]));
            }
            set {
                this["HomeAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HomeLocation {
            get {
                return ((string)(this["HomeLocation"]));
            }
            set {
                this["HomeLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HotelMapUrl {
            get {
                return ((string)(this["HotelMapUrl"]));
            }
            set {
                this["HotelMapUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HotelSearchUrl {
            get {
                return ((string)(this["HotelSearchUrl"]));
            }
            set {
                this["HotelSearchUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InfoSitesFavoriteUrl {
            get {
                return ((string)(this["InfoSitesFavoriteUrl"]));
            }
            set {
                this["InfoSitesFavoriteUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialBrowserUrl {
            get {
                return ((string)(this["InitialBrowserUrl"]));
            }
            set {
                this["InitialBrowserUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstantSharingLocationGoogleDrive {
            get {
                return ((string)(this["InstantSharingLocationGoogleDrive"]));
            }
            set {
                this["InstantSharingLocationGoogleDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstantSharingLocationICloudDrive {
            get {
                return ((string)(this["InstantSharingLocationICloudDrive"]));
            }
            set {
                this["InstantSharingLocationICloudDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstantSharingLocationOneDrive {
            get {
                return ((string)(this["InstantSharingLocationOneDrive"]));
            }
            set {
                this["InstantSharingLocationOneDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Is3DMapLabelsVisible {
            get {
                return ((bool)(this["Is3DMapLabelsVisible"]));
            }
            set {
                this["Is3DMapLabelsVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Is3DTerrainViewerEnabled {
            get {
                return ((bool)(this["Is3DTerrainViewerEnabled"]));
            }
            set {
                this["Is3DTerrainViewerEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAbsoluteElevationMappingEnabled {
            get {
                return ((bool)(this["IsAbsoluteElevationMappingEnabled"]));
            }
            set {
                this["IsAbsoluteElevationMappingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAddPOIsToMapEnabled {
            get {
                return ((bool)(this["IsAddPOIsToMapEnabled"]));
            }
            set {
                this["IsAddPOIsToMapEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAiCreateIntroEnabled {
            get {
                return ((bool)(this["IsAiCreateIntroEnabled"]));
            }
            set {
                this["IsAiCreateIntroEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAiCreateOutroEnabled {
            get {
                return ((bool)(this["IsAiCreateOutroEnabled"]));
            }
            set {
                this["IsAiCreateOutroEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAiCreateSummaryEnabled {
            get {
                return ((bool)(this["IsAiCreateSummaryEnabled"]));
            }
            set {
                this["IsAiCreateSummaryEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAidenEnabled {
            get {
                return ((bool)(this["IsAidenEnabled"]));
            }
            set {
                this["IsAidenEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAiIncludePOIsEnabled {
            get {
                return ((bool)(this["IsAiIncludePOIsEnabled"]));
            }
            set {
                this["IsAiIncludePOIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAllanexEnabled {
            get {
                return ((bool)(this["IsAllanexEnabled"]));
            }
            set {
                this["IsAllanexEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAllanexRoutingProfileCreated {
            get {
                return ((bool)(this["IsAllanexRoutingProfileCreated"]));
            }
            set {
                this["IsAllanexRoutingProfileCreated"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAppendPOINameToRoutePointsEnabled {
            get {
                return ((bool)(this["IsAppendPOINameToRoutePointsEnabled"]));
            }
            set {
                this["IsAppendPOINameToRoutePointsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutoCollapseMainMenuEnabled {
            get {
                return ((bool)(this["IsAutoCollapseMainMenuEnabled"]));
            }
            set {
                this["IsAutoCollapseMainMenuEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutomaticRoutingEnabled {
            get {
                return ((bool)(this["IsAutomaticRoutingEnabled"]));
            }
            set {
                this["IsAutomaticRoutingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutoSaveChangesEnabled {
            get {
                return ((bool)(this["IsAutoSaveChangesEnabled"]));
            }
            set {
                this["IsAutoSaveChangesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutoZoomEnabled {
            get {
                return ((bool)(this["IsAutoZoomEnabled"]));
            }
            set {
                this["IsAutoZoomEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAzureMapsEnabled {
            get {
                return ((bool)(this["IsAzureMapsEnabled"]));
            }
            set {
                this["IsAzureMapsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsBreaksVisible {
            get {
                return ((bool)(this["IsBreaksVisible"]));
            }
            set {
                this["IsBreaksVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCampSiteFinderAvailable {
            get {
                return ((bool)(this["IsCampSiteFinderAvailable"]));
            }
            set {
                this["IsCampSiteFinderAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsClipboardMonitorAvailable {
            get {
                return ((bool)(this["IsClipboardMonitorAvailable"]));
            }
            set {
                this["IsClipboardMonitorAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsClipboardMonitorEnabled {
            get {
                return ((bool)(this["IsClipboardMonitorEnabled"]));
            }
            set {
                this["IsClipboardMonitorEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsConnectedRoutesEnabled {
            get {
                return ((bool)(this["IsConnectedRoutesEnabled"]));
            }
            set {
                this["IsConnectedRoutesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsConsiderAllHashtagItemTypesEnabled {
            get {
                return ((bool)(this["IsConsiderAllHashtagItemTypesEnabled"]));
            }
            set {
                this["IsConsiderAllHashtagItemTypesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCopyFilenamesToHashtagsEnabled {
            get {
                return ((bool)(this["IsCopyFilenamesToHashtagsEnabled"]));
            }
            set {
                this["IsCopyFilenamesToHashtagsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCopyPOICategoriesToHashtagsEnabled {
            get {
                return ((bool)(this["IsCopyPOICategoriesToHashtagsEnabled"]));
            }
            set {
                this["IsCopyPOICategoriesToHashtagsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCopyPOITypesToHashtagsEnabled {
            get {
                return ((bool)(this["IsCopyPOITypesToHashtagsEnabled"]));
            }
            set {
                this["IsCopyPOITypesToHashtagsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCurvyTier1Enabled {
            get {
                return ((bool)(this["IsCurvyTier1Enabled"]));
            }
            set {
                this["IsCurvyTier1Enabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCurvyTier2Enabled {
            get {
                return ((bool)(this["IsCurvyTier2Enabled"]));
            }
            set {
                this["IsCurvyTier2Enabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCurvyTier3Enabled {
            get {
                return ((bool)(this["IsCurvyTier3Enabled"]));
            }
            set {
                this["IsCurvyTier3Enabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCustomRoutePointColorsEnabled {
            get {
                return ((bool)(this["IsCustomRoutePointColorsEnabled"]));
            }
            set {
                this["IsCustomRoutePointColorsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCustomSplittingEnabled {
            get {
                return ((bool)(this["IsCustomSplittingEnabled"]));
            }
            set {
                this["IsCustomSplittingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDatabaseAvailable {
            get {
                return ((bool)(this["IsDatabaseAvailable"]));
            }
            set {
                this["IsDatabaseAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDatabaseViewActive {
            get {
                return ((bool)(this["IsDatabaseViewActive"]));
            }
            set {
                this["IsDatabaseViewActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDeviceAutoDetectEnabled {
            get {
                return ((bool)(this["IsDeviceAutoDetectEnabled"]));
            }
            set {
                this["IsDeviceAutoDetectEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsElevationMappingActive {
            get {
                return ((bool)(this["IsElevationMappingActive"]));
            }
            set {
                this["IsElevationMappingActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEmbedPOIsIntoRouteEnabled {
            get {
                return ((bool)(this["IsEmbedPOIsIntoRouteEnabled"]));
            }
            set {
                this["IsEmbedPOIsIntoRouteEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEmbedTrackIntoRouteEnabled {
            get {
                return ((bool)(this["IsEmbedTrackIntoRouteEnabled"]));
            }
            set {
                this["IsEmbedTrackIntoRouteEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsExportRouteSettingsFilterEnabled {
            get {
                return ((bool)(this["IsExportRouteSettingsFilterEnabled"]));
            }
            set {
                this["IsExportRouteSettingsFilterEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsExportShapingPointsEnabled {
            get {
                return ((bool)(this["IsExportShapingPointsEnabled"]));
            }
            set {
                this["IsExportShapingPointsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsExportToMemoryCardEnabled {
            get {
                return ((bool)(this["IsExportToMemoryCardEnabled"]));
            }
            set {
                this["IsExportToMemoryCardEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsFullScreen {
            get {
                return ((bool)(this["IsFullScreen"]));
            }
            set {
                this["IsFullScreen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGasStationFinderEnabled {
            get {
                return ((bool)(this["IsGasStationFinderEnabled"]));
            }
            set {
                this["IsGasStationFinderEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGeoCachingEnabled {
            get {
                return ((bool)(this["IsGeoCachingEnabled"]));
            }
            set {
                this["IsGeoCachingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGoogleEarthViewerEnabled {
            get {
                return ((bool)(this["IsGoogleEarthViewerEnabled"]));
            }
            set {
                this["IsGoogleEarthViewerEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGoogleMapsEnabled {
            get {
                return ((bool)(this["IsGoogleMapsEnabled"]));
            }
            set {
                this["IsGoogleMapsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGoogleMapsViewerEnabled {
            get {
                return ((bool)(this["IsGoogleMapsViewerEnabled"]));
            }
            set {
                this["IsGoogleMapsViewerEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsHeadingLocked {
            get {
                return ((bool)(this["IsHeadingLocked"]));
            }
            set {
                this["IsHeadingLocked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsHEREMapsEnabled {
            get {
                return ((bool)(this["IsHEREMapsEnabled"]));
            }
            set {
                this["IsHEREMapsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsHighliteWarningsEnabled {
            get {
                return ((bool)(this["IsHighliteWarningsEnabled"]));
            }
            set {
                this["IsHighliteWarningsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsHotelMapActive {
            get {
                return ((bool)(this["IsHotelMapActive"]));
            }
            set {
                this["IsHotelMapActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportActivePOIsEnabled {
            get {
                return ((bool)(this["IsImportActivePOIsEnabled"]));
            }
            set {
                this["IsImportActivePOIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportActiveRoutesEnabled {
            get {
                return ((bool)(this["IsImportActiveRoutesEnabled"]));
            }
            set {
                this["IsImportActiveRoutesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportActiveTracksEnabled {
            get {
                return ((bool)(this["IsImportActiveTracksEnabled"]));
            }
            set {
                this["IsImportActiveTracksEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportDatabasePOIsEnabled {
            get {
                return ((bool)(this["IsImportDatabasePOIsEnabled"]));
            }
            set {
                this["IsImportDatabasePOIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportDatabaseRoutesEnabled {
            get {
                return ((bool)(this["IsImportDatabaseRoutesEnabled"]));
            }
            set {
                this["IsImportDatabaseRoutesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportDatabaseTracksEnabled {
            get {
                return ((bool)(this["IsImportDatabaseTracksEnabled"]));
            }
            set {
                this["IsImportDatabaseTracksEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportExportSettingsEnabled {
            get {
                return ((bool)(this["IsImportExportSettingsEnabled"]));
            }
            set {
                this["IsImportExportSettingsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportGarageEnabled {
            get {
                return ((bool)(this["IsImportGarageEnabled"]));
            }
            set {
                this["IsImportGarageEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportIconsEnabled {
            get {
                return ((bool)(this["IsImportIconsEnabled"]));
            }
            set {
                this["IsImportIconsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportRoutingOverlaysEnabled {
            get {
                return ((bool)(this["IsImportRoutingOverlaysEnabled"]));
            }
            set {
                this["IsImportRoutingOverlaysEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportRoutingProfilesEnabled {
            get {
                return ((bool)(this["IsImportRoutingProfilesEnabled"]));
            }
            set {
                this["IsImportRoutingProfilesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportUSBPOIsEnabled {
            get {
                return ((bool)(this["IsImportUSBPOIsEnabled"]));
            }
            set {
                this["IsImportUSBPOIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportUSBRoutesEnabled {
            get {
                return ((bool)(this["IsImportUSBRoutesEnabled"]));
            }
            set {
                this["IsImportUSBRoutesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportUSBScreenshotsEnabled {
            get {
                return ((bool)(this["IsImportUSBScreenshotsEnabled"]));
            }
            set {
                this["IsImportUSBScreenshotsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsImportUSBTracksEnabled {
            get {
                return ((bool)(this["IsImportUSBTracksEnabled"]));
            }
            set {
                this["IsImportUSBTracksEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsInitialApplicationStartup {
            get {
                return ((bool)(this["IsInitialApplicationStartup"]));
            }
            set {
                this["IsInitialApplicationStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsInstantSharingEnabledGoogleDrive {
            get {
                return ((bool)(this["IsInstantSharingEnabledGoogleDrive"]));
            }
            set {
                this["IsInstantSharingEnabledGoogleDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsInstantSharingEnabledICloudDrive {
            get {
                return ((bool)(this["IsInstantSharingEnabledICloudDrive"]));
            }
            set {
                this["IsInstantSharingEnabledICloudDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsInstantSharingEnabledOneDrive {
            get {
                return ((bool)(this["IsInstantSharingEnabledOneDrive"]));
            }
            set {
                this["IsInstantSharingEnabledOneDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLazyLoadingEnabled {
            get {
                return ((bool)(this["IsLazyLoadingEnabled"]));
            }
            set {
                this["IsLazyLoadingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLicenseTakeoverDone {
            get {
                return ((bool)(this["IsLicenseTakeoverDone"]));
            }
            set {
                this["IsLicenseTakeoverDone"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLocationAutoSearchEnabled {
            get {
                return ((bool)(this["IsLocationAutoSearchEnabled"]));
            }
            set {
                this["IsLocationAutoSearchEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLocationServicesEnabled {
            get {
                return ((bool)(this["IsLocationServicesEnabled"]));
            }
            set {
                this["IsLocationServicesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsMainMenuEnabled {
            get {
                return ((bool)(this["IsMainMenuEnabled"]));
            }
            set {
                this["IsMainMenuEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsMultipleModelessWindowsEnabled {
            get {
                return ((bool)(this["IsMultipleModelessWindowsEnabled"]));
            }
            set {
                this["IsMultipleModelessWindowsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOfflineHillshadingEnabled {
            get {
                return ((bool)(this["IsOfflineHillshadingEnabled"]));
            }
            set {
                this["IsOfflineHillshadingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOfflineRoutingProfileCreated {
            get {
                return ((bool)(this["IsOfflineRoutingProfileCreated"]));
            }
            set {
                this["IsOfflineRoutingProfileCreated"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOnlineManagementEnabled {
            get {
                return ((bool)(this["IsOnlineManagementEnabled"]));
            }
            set {
                this["IsOnlineManagementEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOnlineSearchActive {
            get {
                return ((bool)(this["IsOnlineSearchActive"]));
            }
            set {
                this["IsOnlineSearchActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOnlineShopEnabled {
            get {
                return ((bool)(this["IsOnlineShopEnabled"]));
            }
            set {
                this["IsOnlineShopEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsOverlayEditingEnabled {
            get {
                return ((bool)(this["IsOverlayEditingEnabled"]));
            }
            set {
                this["IsOverlayEditingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPassesVisible {
            get {
                return ((bool)(this["IsPassesVisible"]));
            }
            set {
                this["IsPassesVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPOIPowerSearchAddPOIsToMapEnabled {
            get {
                return ((bool)(this["IsPOIPowerSearchAddPOIsToMapEnabled"]));
            }
            set {
                this["IsPOIPowerSearchAddPOIsToMapEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPOIPowerSearchEnabled {
            get {
                return ((bool)(this["IsPOIPowerSearchEnabled"]));
            }
            set {
                this["IsPOIPowerSearchEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPOIPowerSearchFindStreetSideImagesEnabled {
            get {
                return ((bool)(this["IsPOIPowerSearchFindStreetSideImagesEnabled"]));
            }
            set {
                this["IsPOIPowerSearchFindStreetSideImagesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPOIsVisible {
            get {
                return ((bool)(this["IsPOIsVisible"]));
            }
            set {
                this["IsPOIsVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPowerSearchCategoryFilterActive {
            get {
                return ((bool)(this["IsPowerSearchCategoryFilterActive"]));
            }
            set {
                this["IsPowerSearchCategoryFilterActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsPushpinsEnabled {
            get {
                return ((bool)(this["IsPushpinsEnabled"]));
            }
            set {
                this["IsPushpinsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsQuickRouteAutoNamingEnabled {
            get {
                return ((bool)(this["IsQuickRouteAutoNamingEnabled"]));
            }
            set {
                this["IsQuickRouteAutoNamingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRangeMarkerEnabled {
            get {
                return ((bool)(this["IsRangeMarkerEnabled"]));
            }
            set {
                this["IsRangeMarkerEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRefineIgnoreHighwaysEnabled {
            get {
                return ((bool)(this["IsRefineIgnoreHighwaysEnabled"]));
            }
            set {
                this["IsRefineIgnoreHighwaysEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRegionalOffersEnabled {
            get {
                return ((bool)(this["IsRegionalOffersEnabled"]));
            }
            set {
                this["IsRegionalOffersEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRenameRoutePointsAutomaticallyEnabled {
            get {
                return ((bool)(this["IsRenameRoutePointsAutomaticallyEnabled"]));
            }
            set {
                this["IsRenameRoutePointsAutomaticallyEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRoadModeVisible {
            get {
                return ((bool)(this["IsRoadModeVisible"]));
            }
            set {
                this["IsRoadModeVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRouteVersioningEnabled {
            get {
                return ((bool)(this["IsRouteVersioningEnabled"]));
            }
            set {
                this["IsRouteVersioningEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRoutingOverlayActive {
            get {
                return ((bool)(this["IsRoutingOverlayActive"]));
            }
            set {
                this["IsRoutingOverlayActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRVParkingPitchFinderAvailable {
            get {
                return ((bool)(this["IsRVParkingPitchFinderAvailable"]));
            }
            set {
                this["IsRVParkingPitchFinderAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSelectUserProfileEnabled {
            get {
                return ((bool)(this["IsSelectUserProfileEnabled"]));
            }
            set {
                this["IsSelectUserProfileEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShapingPointsEnabled {
            get {
                return ((bool)(this["IsShapingPointsEnabled"]));
            }
            set {
                this["IsShapingPointsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowAllPushpinsActive {
            get {
                return ((bool)(this["IsShowAllPushpinsActive"]));
            }
            set {
                this["IsShowAllPushpinsActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowCustomOffersOnlyEnabled {
            get {
                return ((bool)(this["IsShowCustomOffersOnlyEnabled"]));
            }
            set {
                this["IsShowCustomOffersOnlyEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSideMenuVisible {
            get {
                return ((bool)(this["IsSideMenuVisible"]));
            }
            set {
                this["IsSideMenuVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSkipDuplicatePOIsEnabled {
            get {
                return ((bool)(this["IsSkipDuplicatePOIsEnabled"]));
            }
            set {
                this["IsSkipDuplicatePOIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSpeedCameraFinderEnabled {
            get {
                return ((bool)(this["IsSpeedCameraFinderEnabled"]));
            }
            set {
                this["IsSpeedCameraFinderEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSpeedMappingActive {
            get {
                return ((bool)(this["IsSpeedMappingActive"]));
            }
            set {
                this["IsSpeedMappingActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsStickyNotesEnabled {
            get {
                return ((bool)(this["IsStickyNotesEnabled"]));
            }
            set {
                this["IsStickyNotesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsStreetViewActive {
            get {
                return ((bool)(this["IsStreetViewActive"]));
            }
            set {
                this["IsStreetViewActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsStreetViewCoverageActive {
            get {
                return ((bool)(this["IsStreetViewCoverageActive"]));
            }
            set {
                this["IsStreetViewCoverageActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSurfaceProfileUsageEnabled {
            get {
                return ((bool)(this["IsSurfaceProfileUsageEnabled"]));
            }
            set {
                this["IsSurfaceProfileUsageEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSyncAdditionalDataEnabled {
            get {
                return ((bool)(this["IsSyncAdditionalDataEnabled"]));
            }
            set {
                this["IsSyncAdditionalDataEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSynchronizeAllEnabled {
            get {
                return ((bool)(this["IsSynchronizeAllEnabled"]));
            }
            set {
                this["IsSynchronizeAllEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsTracingEnabled {
            get {
                return ((bool)(this["IsTracingEnabled"]));
            }
            set {
                this["IsTracingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int IsTrackColoringEnabled {
            get {
                return ((int)(this["IsTrackColoringEnabled"]));
            }
            set {
                this["IsTrackColoringEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsTrackInfoVisible {
            get {
                return ((bool)(this["IsTrackInfoVisible"]));
            }
            set {
                this["IsTrackInfoVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsTrackVersioningEnabled {
            get {
                return ((bool)(this["IsTrackVersioningEnabled"]));
            }
            set {
                this["IsTrackVersioningEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsTrafficMapEnabled {
            get {
                return ((bool)(this["IsTrafficMapEnabled"]));
            }
            set {
                this["IsTrafficMapEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsViewportRenderingEnabled {
            get {
                return ((bool)(this["IsViewportRenderingEnabled"]));
            }
            set {
                this["IsViewportRenderingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsWeatherForecasUpdateAutomaticallyEnabled {
            get {
                return ((bool)(this["IsWeatherForecasUpdateAutomaticallyEnabled"]));
            }
            set {
                this["IsWeatherForecasUpdateAutomaticallyEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsWeatherMapEnabled {
            get {
                return ((bool)(this["IsWeatherMapEnabled"]));
            }
            set {
                this["IsWeatherMapEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsWindowPositionManagerEnabled {
            get {
                return ((bool)(this["IsWindowPositionManagerEnabled"]));
            }
            set {
                this["IsWindowPositionManagerEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsZoomLocked {
            get {
                return ((bool)(this["IsZoomLocked"]));
            }
            set {
                this["IsZoomLocked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ItineraryItemsDialogViewIsPinned {
            get {
                return ((bool)(this["ItineraryItemsDialogViewIsPinned"]));
            }
            set {
                this["ItineraryItemsDialogViewIsPinned"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int KakimeterLevel {
            get {
                return ((int)(this["KakimeterLevel"]));
            }
            set {
                this["KakimeterLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastActiveProMapMode {
            get {
                return ((string)(this["LastActiveProMapMode"]));
            }
            set {
                this["LastActiveProMapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastAidenFolder {
            get {
                return ((string)(this["LastAidenFolder"]));
            }
            set {
                this["LastAidenFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastBMWBimmerExportFolder {
            get {
                return ((string)(this["LastBMWBimmerExportFolder"]));
            }
            set {
                this["LastBMWBimmerExportFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDocXFolder {
            get {
                return ((string)(this["LastDocXFolder"]));
            }
            set {
                this["LastDocXFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastEntityType {
            get {
                return ((int)(this["LastEntityType"]));
            }
            set {
                this["LastEntityType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastExportFolder {
            get {
                return ((string)(this["LastExportFolder"]));
            }
            set {
                this["LastExportFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastExportRoutePictureFolder {
            get {
                return ((string)(this["LastExportRoutePictureFolder"]));
            }
            set {
                this["LastExportRoutePictureFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastGoogleMapsExportFolder {
            get {
                return ((string)(this["LastGoogleMapsExportFolder"]));
            }
            set {
                this["LastGoogleMapsExportFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastGpxDataFolder {
            get {
                return ((string)(this["LastGpxDataFolder"]));
            }
            set {
                this["LastGpxDataFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastJpgFolder {
            get {
                return ((string)(this["LastJpgFolder"]));
            }
            set {
                this["LastJpgFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLicenseExpirationDate {
            get {
                return ((string)(this["LastLicenseExpirationDate"]));
            }
            set {
                this["LastLicenseExpirationDate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLicenseKeySHA1 {
            get {
                return ((string)(this["LastLicenseKeySHA1"]));
            }
            set {
                this["LastLicenseKeySHA1"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPOICategory {
            get {
                return ((string)(this["LastPOICategory"]));
            }
            set {
                this["LastPOICategory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPOIType {
            get {
                return ((string)(this["LastPOIType"]));
            }
            set {
                this["LastPOIType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPowerSearchCategory {
            get {
                return ((string)(this["LastPowerSearchCategory"]));
            }
            set {
                this["LastPowerSearchCategory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastRoutingOverlayFolder {
            get {
                return ((string)(this["LastRoutingOverlayFolder"]));
            }
            set {
                this["LastRoutingOverlayFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastRunVersion {
            get {
                return ((string)(this["LastRunVersion"]));
            }
            set {
                this["LastRunVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastScenicExportFolder {
            get {
                return ((string)(this["LastScenicExportFolder"]));
            }
            set {
                this["LastScenicExportFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastSelectedDatabaseCategory {
            get {
                return ((int)(this["LastSelectedDatabaseCategory"]));
            }
            set {
                this["LastSelectedDatabaseCategory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelectedExportRouteFavorite {
            get {
                return ((string)(this["LastSelectedExportRouteFavorite"]));
            }
            set {
                this["LastSelectedExportRouteFavorite"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelectedGpxRoute {
            get {
                return ((string)(this["LastSelectedGpxRoute"]));
            }
            set {
                this["LastSelectedGpxRoute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelectedGpxTracks {
            get {
                return ((string)(this["LastSelectedGpxTracks"]));
            }
            set {
                this["LastSelectedGpxTracks"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastUserImageDirectory {
            get {
                return ((string)(this["LastUserImageDirectory"]));
            }
            set {
                this["LastUserImageDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastVideoFolder {
            get {
                return ((string)(this["LastVideoFolder"]));
            }
            set {
                this["LastVideoFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastXlsXFolder {
            get {
                return ((string)(this["LastXlsXFolder"]));
            }
            set {
                this["LastXlsXFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LocationSearchMapMode {
            get {
                return ((int)(this["LocationSearchMapMode"]));
            }
            set {
                this["LocationSearchMapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainMenuWidth {
            get {
                return ((double)(this["MainMenuWidth"]));
            }
            set {
                this["MainMenuWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowHeight {
            get {
                return ((double)(this["MainWindowHeight"]));
            }
            set {
                this["MainWindowHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLeft {
            get {
                return ((double)(this["MainWindowLeft"]));
            }
            set {
                this["MainWindowLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainWindowScreenName {
            get {
                return ((string)(this["MainWindowScreenName"]));
            }
            set {
                this["MainWindowScreenName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.WindowState MainWindowState {
            get {
                return ((global::System.Windows.WindowState)(this["MainWindowState"]));
            }
            set {
                this["MainWindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowTop {
            get {
                return ((double)(this["MainWindowTop"]));
            }
            set {
                this["MainWindowTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowWidth {
            get {
                return ((double)(this["MainWindowWidth"]));
            }
            set {
                this["MainWindowWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MapCenterLatitude {
            get {
                return ((double)(this["MapCenterLatitude"]));
            }
            set {
                this["MapCenterLatitude"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MapCenterLongitude {
            get {
                return ((double)(this["MapCenterLongitude"]));
            }
            set {
                this["MapCenterLongitude"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::System.Windows.GridLength MapHeight {
            get {
                return ((global::System.Windows.GridLength)(this["MapHeight"]));
            }
            set {
                this["MapHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MapMode {
            get {
                return ((int)(this["MapMode"]));
            }
            set {
                this["MapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MapZoomLevel {
            get {
                return ((double)(this["MapZoomLevel"]));
            }
            set {
                this["MapZoomLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MaxNumberOfSearchResults {
            get {
                return ((int)(this["MaxNumberOfSearchResults"]));
            }
            set {
                this["MaxNumberOfSearchResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int OfflineMapDownloadQuality {
            get {
                return ((int)(this["OfflineMapDownloadQuality"]));
            }
            set {
                this["OfflineMapDownloadQuality"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OfflineMapsFolderOverride {
            get {
                return ((string)(this["OfflineMapsFolderOverride"]));
            }
            set {
                this["OfflineMapsFolderOverride"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OneDriveRootDirectory {
            get {
                return ((string)(this["OneDriveRootDirectory"]));
            }
            set {
                this["OneDriveRootDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PassesExpandedSections {
            get {
                return ((int)(this["PassesExpandedSections"]));
            }
            set {
                this["PassesExpandedSections"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterCountries {
            get {
                return ((string)(this["PassesFilterCountries"]));
            }
            set {
                this["PassesFilterCountries"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterCurviness {
            get {
                return ((string)(this["PassesFilterCurviness"]));
            }
            set {
                this["PassesFilterCurviness"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PassesFilterElevMax {
            get {
                return ((int)(this["PassesFilterElevMax"]));
            }
            set {
                this["PassesFilterElevMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PassesFilterElevMin {
            get {
                return ((int)(this["PassesFilterElevMin"]));
            }
            set {
                this["PassesFilterElevMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PassesFilterGradMin {
            get {
                return ((int)(this["PassesFilterGradMin"]));
            }
            set {
                this["PassesFilterGradMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterSurfaces {
            get {
                return ((string)(this["PassesFilterSurfaces"]));
            }
            set {
                this["PassesFilterSurfaces"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterTraffic {
            get {
                return ((string)(this["PassesFilterTraffic"]));
            }
            set {
                this["PassesFilterTraffic"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterTypes {
            get {
                return ((string)(this["PassesFilterTypes"]));
            }
            set {
                this["PassesFilterTypes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PassesFilterWinter {
            get {
                return ((string)(this["PassesFilterWinter"]));
            }
            set {
                this["PassesFilterWinter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalAzureMapsApiKey {
            get {
                return ((string)(this["PersonalAzureMapsApiKey"]));
            }
            set {
                this["PersonalAzureMapsApiKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalCesiumAccessToken {
            get {
                return ((string)(this["PersonalCesiumAccessToken"]));
            }
            set {
                this["PersonalCesiumAccessToken"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalGoogleMapsApiKey {
            get {
                return ((string)(this["PersonalGoogleMapsApiKey"]));
            }
            set {
                this["PersonalGoogleMapsApiKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalGraphHopperMapsApiKey {
            get {
                return ((string)(this["PersonalGraphHopperMapsApiKey"]));
            }
            set {
                this["PersonalGraphHopperMapsApiKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalHereMapsApiKey {
            get {
                return ((string)(this["PersonalHereMapsApiKey"]));
            }
            set {
                this["PersonalHereMapsApiKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat01 {
            get {
                return ((int)(this["PoiCsvColumnFormat01"]));
            }
            set {
                this["PoiCsvColumnFormat01"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat02 {
            get {
                return ((int)(this["PoiCsvColumnFormat02"]));
            }
            set {
                this["PoiCsvColumnFormat02"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat03 {
            get {
                return ((int)(this["PoiCsvColumnFormat03"]));
            }
            set {
                this["PoiCsvColumnFormat03"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat04 {
            get {
                return ((int)(this["PoiCsvColumnFormat04"]));
            }
            set {
                this["PoiCsvColumnFormat04"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat05 {
            get {
                return ((int)(this["PoiCsvColumnFormat05"]));
            }
            set {
                this["PoiCsvColumnFormat05"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat06 {
            get {
                return ((int)(this["PoiCsvColumnFormat06"]));
            }
            set {
                this["PoiCsvColumnFormat06"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat07 {
            get {
                return ((int)(this["PoiCsvColumnFormat07"]));
            }
            set {
                this["PoiCsvColumnFormat07"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat08 {
            get {
                return ((int)(this["PoiCsvColumnFormat08"]));
            }
            set {
                this["PoiCsvColumnFormat08"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat09 {
            get {
                return ((int)(this["PoiCsvColumnFormat09"]));
            }
            set {
                this["PoiCsvColumnFormat09"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat10 {
            get {
                return ((int)(this["PoiCsvColumnFormat10"]));
            }
            set {
                this["PoiCsvColumnFormat10"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat11 {
            get {
                return ((int)(this["PoiCsvColumnFormat11"]));
            }
            set {
                this["PoiCsvColumnFormat11"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PoiCsvColumnFormat12 {
            get {
                return ((int)(this["PoiCsvColumnFormat12"]));
            }
            set {
                this["PoiCsvColumnFormat12"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(",")]
        public char PoiCsvFormatDelimiter {
            get {
                return ((char)(this["PoiCsvFormatDelimiter"]));
            }
            set {
                this["PoiCsvFormatDelimiter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIExportAlarmDistance {
            get {
                return ((int)(this["POIExportAlarmDistance"]));
            }
            set {
                this["POIExportAlarmDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POIExportDirectory {
            get {
                return ((string)(this["POIExportDirectory"]));
            }
            set {
                this["POIExportDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POIExportIsValidateAddressEnabled {
            get {
                return ((bool)(this["POIExportIsValidateAddressEnabled"]));
            }
            set {
                this["POIExportIsValidateAddressEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIExportProcedure {
            get {
                return ((int)(this["POIExportProcedure"]));
            }
            set {
                this["POIExportProcedure"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POIExportSimpleFilenames {
            get {
                return ((bool)(this["POIExportSimpleFilenames"]));
            }
            set {
                this["POIExportSimpleFilenames"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POIExportWarningSound {
            get {
                return ((string)(this["POIExportWarningSound"]));
            }
            set {
                this["POIExportWarningSound"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POIFinderCategoriesCSV {
            get {
                return ((string)(this["POIFinderCategoriesCSV"]));
            }
            set {
                this["POIFinderCategoriesCSV"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POIFinderIsCleanMapEnabled {
            get {
                return ((bool)(this["POIFinderIsCleanMapEnabled"]));
            }
            set {
                this["POIFinderIsCleanMapEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POIFinderTypesCSV {
            get {
                return ((string)(this["POIFinderTypesCSV"]));
            }
            set {
                this["POIFinderTypesCSV"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIImportProcedure {
            get {
                return ((int)(this["POIImportProcedure"]));
            }
            set {
                this["POIImportProcedure"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POILiveViewIsPinned {
            get {
                return ((bool)(this["POILiveViewIsPinned"]));
            }
            set {
                this["POILiveViewIsPinned"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POILiveViewSideBar {
            get {
                return ((bool)(this["POILiveViewSideBar"]));
            }
            set {
                this["POILiveViewSideBar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string POILoaderFolder {
            get {
                return ((string)(this["POILoaderFolder"]));
            }
            set {
                this["POILoaderFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIMaxDistance {
            get {
                return ((int)(this["POIMaxDistance"]));
            }
            set {
                this["POIMaxDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIPowerSearchDistance {
            get {
                return ((int)(this["POIPowerSearchDistance"]));
            }
            set {
                this["POIPowerSearchDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool POIPowerSearchIsAlongTrackOrRouteEnabled {
            get {
                return ((bool)(this["POIPowerSearchIsAlongTrackOrRouteEnabled"]));
            }
            set {
                this["POIPowerSearchIsAlongTrackOrRouteEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIPowerSearchRadius {
            get {
                return ((int)(this["POIPowerSearchRadius"]));
            }
            set {
                this["POIPowerSearchRadius"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POIRoutingType {
            get {
                return ((int)(this["POIRoutingType"]));
            }
            set {
                this["POIRoutingType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double POISearchDistance {
            get {
                return ((double)(this["POISearchDistance"]));
            }
            set {
                this["POISearchDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PowerSearchMapMode {
            get {
                return ((int)(this["PowerSearchMapMode"]));
            }
            set {
                this["PowerSearchMapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RangeMarkerColorHex {
            get {
                return ((string)(this["RangeMarkerColorHex"]));
            }
            set {
                this["RangeMarkerColorHex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RangeMarkerDistance {
            get {
                return ((int)(this["RangeMarkerDistance"]));
            }
            set {
                this["RangeMarkerDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double RangeMarkerOpacity {
            get {
                return ((double)(this["RangeMarkerOpacity"]));
            }
            set {
                this["RangeMarkerOpacity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RangeMarkerWidth {
            get {
                return ((int)(this["RangeMarkerWidth"]));
            }
            set {
                this["RangeMarkerWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReceiverEmailAddress {
            get {
                return ((string)(this["ReceiverEmailAddress"]));
            }
            set {
                this["ReceiverEmailAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RefinementIndividualNumber {
            get {
                return ((int)(this["RefinementIndividualNumber"]));
            }
            set {
                this["RefinementIndividualNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RefineRouteMaxNumber {
            get {
                return ((int)(this["RefineRouteMaxNumber"]));
            }
            set {
                this["RefineRouteMaxNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoundtripAverageDistance {
            get {
                return ((int)(this["RoundtripAverageDistance"]));
            }
            set {
                this["RoundtripAverageDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoundtripHeading {
            get {
                return ((int)(this["RoundtripHeading"]));
            }
            set {
                this["RoundtripHeading"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RoundtripRemoveDeadEnds {
            get {
                return ((bool)(this["RoundtripRemoveDeadEnds"]));
            }
            set {
                this["RoundtripRemoveDeadEnds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.Maps.MapControl.WPF.Location RoundtripStartLocation {
            get {
                return ((global::Microsoft.Maps.MapControl.WPF.Location)(this["RoundtripStartLocation"]));
            }
            set {
                this["RoundtripStartLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RoundtripStartLocationName {
            get {
                return ((string)(this["RoundtripStartLocationName"]));
            }
            set {
                this["RoundtripStartLocationName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint RoundTripTarget {
            get {
                return ((uint)(this["RoundTripTarget"]));
            }
            set {
                this["RoundTripTarget"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RoundtripTransportationMode {
            get {
                return ((string)(this["RoundtripTransportationMode"]));
            }
            set {
                this["RoundtripTransportationMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RouteConversionOption {
            get {
                return ((int)(this["RouteConversionOption"]));
            }
            set {
                this["RouteConversionOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RoutingAvoids {
            get {
                return ((string)(this["RoutingAvoids"]));
            }
            set {
                this["RoutingAvoids"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RoutingMinimumDistance {
            get {
                return ((double)(this["RoutingMinimumDistance"]));
            }
            set {
                this["RoutingMinimumDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoutingOptimizations {
            get {
                return ((int)(this["RoutingOptimizations"]));
            }
            set {
                this["RoutingOptimizations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#00000000")]
        public global::System.Windows.Media.Color RoutingOverlayColor {
            get {
                return ((global::System.Windows.Media.Color)(this["RoutingOverlayColor"]));
            }
            set {
                this["RoutingOverlayColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double RoutingOverlayOpacity {
            get {
                return ((double)(this["RoutingOverlayOpacity"]));
            }
            set {
                this["RoutingOverlayOpacity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RoutingOverlays {
            get {
                return ((string)(this["RoutingOverlays"]));
            }
            set {
                this["RoutingOverlays"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RoutingOverlayThickness {
            get {
                return ((double)(this["RoutingOverlayThickness"]));
            }
            set {
                this["RoutingOverlayThickness"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoutingPointsMaximum {
            get {
                return ((int)(this["RoutingPointsMaximum"]));
            }
            set {
                this["RoutingPointsMaximum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoutingPreference {
            get {
                return ((int)(this["RoutingPreference"]));
            }
            set {
                this["RoutingPreference"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RoutingResultsViewIsPinned {
            get {
                return ((bool)(this["RoutingResultsViewIsPinned"]));
            }
            set {
                this["RoutingResultsViewIsPinned"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RoutingResultsViewSideBar {
            get {
                return ((bool)(this["RoutingResultsViewSideBar"]));
            }
            set {
                this["RoutingResultsViewSideBar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoutingTimeout {
            get {
                return ((int)(this["RoutingTimeout"]));
            }
            set {
                this["RoutingTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RoutingTravelMode {
            get {
                return ((int)(this["RoutingTravelMode"]));
            }
            set {
                this["RoutingTravelMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RoutingUnit {
            get {
                return ((string)(this["RoutingUnit"]));
            }
            set {
                this["RoutingUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ScreenshotImportTargetFolder {
            get {
                return ((string)(this["ScreenshotImportTargetFolder"]));
            }
            set {
                this["ScreenshotImportTargetFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SearchResultViewIsPinned {
            get {
                return ((bool)(this["SearchResultViewIsPinned"]));
            }
            set {
                this["SearchResultViewIsPinned"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedExportBehavior {
            get {
                return ((int)(this["SelectedExportBehavior"]));
            }
            set {
                this["SelectedExportBehavior"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedImportPeriod {
            get {
                return ((int)(this["SelectedImportPeriod"]));
            }
            set {
                this["SelectedImportPeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedOnlineRouteSortingCriteria {
            get {
                return ((int)(this["SelectedOnlineRouteSortingCriteria"]));
            }
            set {
                this["SelectedOnlineRouteSortingCriteria"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedOnlineTrackSortingCriteria {
            get {
                return ((int)(this["SelectedOnlineTrackSortingCriteria"]));
            }
            set {
                this["SelectedOnlineTrackSortingCriteria"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedRouteSortingCriteria {
            get {
                return ((int)(this["SelectedRouteSortingCriteria"]));
            }
            set {
                this["SelectedRouteSortingCriteria"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedTrackSortingCriteria {
            get {
                return ((int)(this["SelectedTrackSortingCriteria"]));
            }
            set {
                this["SelectedTrackSortingCriteria"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedUserProfile {
            get {
                return ((int)(this["SelectedUserProfile"]));
            }
            set {
                this["SelectedUserProfile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SenderEmailAddress {
            get {
                return ((string)(this["SenderEmailAddress"]));
            }
            set {
                this["SenderEmailAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SetMapBoundsManually {
            get {
                return ((bool)(this["SetMapBoundsManually"]));
            }
            set {
                this["SetMapBoundsManually"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ShapingPointOption {
            get {
                return ((int)(this["ShapingPointOption"]));
            }
            set {
                this["ShapingPointOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ShapingPointSize {
            get {
                return ((int)(this["ShapingPointSize"]));
            }
            set {
                this["ShapingPointSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ShopTitle {
            get {
                return ((string)(this["ShopTitle"]));
            }
            set {
                this["ShopTitle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ShopUrl {
            get {
                return ((string)(this["ShopUrl"]));
            }
            set {
                this["ShopUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SlideShowDirectory {
            get {
                return ((string)(this["SlideShowDirectory"]));
            }
            set {
                this["SlideShowDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StillimageSecondsEnd {
            get {
                return ((int)(this["StillimageSecondsEnd"]));
            }
            set {
                this["StillimageSecondsEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StillImageSecondsStart {
            get {
                return ((int)(this["StillImageSecondsStart"]));
            }
            set {
                this["StillImageSecondsStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.Maps.MapControl.WPF.Location StreetViewLocation {
            get {
                return ((global::Microsoft.Maps.MapControl.WPF.Location)(this["StreetViewLocation"]));
            }
            set {
                this["StreetViewLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StreetViewUrl {
            get {
                return ((string)(this["StreetViewUrl"]));
            }
            set {
                this["StreetViewUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint StrokeOpacity {
            get {
                return ((uint)(this["StrokeOpacity"]));
            }
            set {
                this["StrokeOpacity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint StrokeThickness {
            get {
                return ((uint)(this["StrokeThickness"]));
            }
            set {
                this["StrokeThickness"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SupportedDevice {
            get {
                return ((string)(this["SupportedDevice"]));
            }
            set {
                this["SupportedDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SupportedDeviceGPXFolder {
            get {
                return ((string)(this["SupportedDeviceGPXFolder"]));
            }
            set {
                this["SupportedDeviceGPXFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SupportedDeviceGPXFolderMemoryCard {
            get {
                return ((string)(this["SupportedDeviceGPXFolderMemoryCard"]));
            }
            set {
                this["SupportedDeviceGPXFolderMemoryCard"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SupportedDevicePOIFolder {
            get {
                return ((string)(this["SupportedDevicePOIFolder"]));
            }
            set {
                this["SupportedDevicePOIFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SupportedScreenShotFolder {
            get {
                return ((string)(this["SupportedScreenShotFolder"]));
            }
            set {
                this["SupportedScreenShotFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SynchronizeAllDirectory {
            get {
                return ((string)(this["SynchronizeAllDirectory"]));
            }
            set {
                this["SynchronizeAllDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TdmEmbeddedSettingsMode {
            get {
                return ((int)(this["TdmEmbeddedSettingsMode"]));
            }
            set {
                this["TdmEmbeddedSettingsMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsLightningEnabled {
            get {
                return ((bool)(this["Terrain3DIsLightningEnabled"]));
            }
            set {
                this["Terrain3DIsLightningEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsShowBuildingsEnabled {
            get {
                return ((bool)(this["Terrain3DIsShowBuildingsEnabled"]));
            }
            set {
                this["Terrain3DIsShowBuildingsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsShowFogEnabled {
            get {
                return ((bool)(this["Terrain3DIsShowFogEnabled"]));
            }
            set {
                this["Terrain3DIsShowFogEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsShowLabelsEnabled {
            get {
                return ((bool)(this["Terrain3DIsShowLabelsEnabled"]));
            }
            set {
                this["Terrain3DIsShowLabelsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsShowWaterEnabled {
            get {
                return ((bool)(this["Terrain3DIsShowWaterEnabled"]));
            }
            set {
                this["Terrain3DIsShowWaterEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Terrain3DIsSyncEnabled {
            get {
                return ((bool)(this["Terrain3DIsSyncEnabled"]));
            }
            set {
                this["Terrain3DIsSyncEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TrackConversionWayPointNumber {
            get {
                return ((int)(this["TrackConversionWayPointNumber"]));
            }
            set {
                this["TrackConversionWayPointNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TravelTimeOptionIndex {
            get {
                return ((int)(this["TravelTimeOptionIndex"]));
            }
            set {
                this["TravelTimeOptionIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double UIZoomFactor {
            get {
                return ((double)(this["UIZoomFactor"]));
            }
            set {
                this["UIZoomFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UrlLocationSearch {
            get {
                return ((string)(this["UrlLocationSearch"]));
            }
            set {
                this["UrlLocationSearch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserName {
            get {
                return ((string)(this["UserName"]));
            }
            set {
                this["UserName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSqlServerLegacyEngine {
            get {
                return ((bool)(this["UseSqlServerLegacyEngine"]));
            }
            set {
                this["UseSqlServerLegacyEngine"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoAnimationSkipFactor {
            get {
                return ((int)(this["VideoAnimationSkipFactor"]));
            }
            set {
                this["VideoAnimationSkipFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoBitrate {
            get {
                return ((int)(this["VideoBitrate"]));
            }
            set {
                this["VideoBitrate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoBitrateMax {
            get {
                return ((int)(this["VideoBitrateMax"]));
            }
            set {
                this["VideoBitrateMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoBufferSize {
            get {
                return ((int)(this["VideoBufferSize"]));
            }
            set {
                this["VideoBufferSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoFrameRate {
            get {
                return ((int)(this["VideoFrameRate"]));
            }
            set {
                this["VideoFrameRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VideoOptionsIsFullScreen {
            get {
                return ((bool)(this["VideoOptionsIsFullScreen"]));
            }
            set {
                this["VideoOptionsIsFullScreen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoOptionsLineColorIndex {
            get {
                return ((int)(this["VideoOptionsLineColorIndex"]));
            }
            set {
                this["VideoOptionsLineColorIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double VideoOptionsLineOpacity {
            get {
                return ((double)(this["VideoOptionsLineOpacity"]));
            }
            set {
                this["VideoOptionsLineOpacity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double VideoOptionsLineThicknessValue {
            get {
                return ((double)(this["VideoOptionsLineThicknessValue"]));
            }
            set {
                this["VideoOptionsLineThicknessValue"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double VideoOptionsLineWidth {
            get {
                return ((double)(this["VideoOptionsLineWidth"]));
            }
            set {
                this["VideoOptionsLineWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VideoOptionsMapMode {
            get {
                return ((int)(this["VideoOptionsMapMode"]));
            }
            set {
                this["VideoOptionsMapMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoOptionsPOILIst {
            get {
                return ((string)(this["VideoOptionsPOILIst"]));
            }
            set {
                this["VideoOptionsPOILIst"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoOptionsRouteGUID {
            get {
                return ((string)(this["VideoOptionsRouteGUID"]));
            }
            set {
                this["VideoOptionsRouteGUID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VideoOptionsShowTrackOrRouteInfo {
            get {
                return ((bool)(this["VideoOptionsShowTrackOrRouteInfo"]));
            }
            set {
                this["VideoOptionsShowTrackOrRouteInfo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoOptionsSlideList {
            get {
                return ((string)(this["VideoOptionsSlideList"]));
            }
            set {
                this["VideoOptionsSlideList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoOptionsTrackGUID {
            get {
                return ((string)(this["VideoOptionsTrackGUID"]));
            }
            set {
                this["VideoOptionsTrackGUID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WarningsFilterValues {
            get {
                return ((string)(this["WarningsFilterValues"]));
            }
            set {
                this["WarningsFilterValues"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int WayPointHandlingImportOption {
            get {
                return ((int)(this["WayPointHandlingImportOption"]));
            }
            set {
                this["WayPointHandlingImportOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int WayPointImportOption {
            get {
                return ((int)(this["WayPointImportOption"]));
            }
            set {
                this["WayPointImportOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int WeatherForecastNumberOfDays {
            get {
                return ((int)(this["WeatherForecastNumberOfDays"]));
            }
            set {
                this["WeatherForecastNumberOfDays"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::System.Windows.GridLength WebBrowserHeight {
            get {
                return ((global::System.Windows.GridLength)(this["WebBrowserHeight"]));
            }
            set {
                this["WebBrowserHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.Maps.MapControl.WPF.Location WellKnownLocation {
            get {
                return ((global::Microsoft.Maps.MapControl.WPF.Location)(this["WellKnownLocation"]));
            }
            set {
                this["WellKnownLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WellKnownLocationText {
            get {
                return ((string)(this["WellKnownLocationText"]));
            }
            set {
                this["WellKnownLocationText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.Maps.MapControl.WPF.Location WellKnownRouteLocation {
            get {
                return ((global::Microsoft.Maps.MapControl.WPF.Location)(this["WellKnownRouteLocation"]));
            }
            set {
                this["WellKnownRouteLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WellKnownRouteLocationText {
            get {
                return ((string)(this["WellKnownRouteLocationText"]));
            }
            set {
                this["WellKnownRouteLocationText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowsStoreReviewRequested {
            get {
                return ((bool)(this["WindowsStoreReviewRequested"]));
            }
            set {
                this["WindowsStoreReviewRequested"] = value;
            }
        }
    }
}
