/*
 * Maps each export route provider type to three things: a display name, a short label and a new
 * exporter instance. Display names come from a dictionary that is built lazily on first use and
 * then reused. Short names and exporter instances come from switch statements that are evaluated
 * on every call. Undefined has no display name and no short name, yet it still yields the native
 * exporter. A new provider type therefore needs an entry in the dictionary and in both switches,
 * or it shows up as null in the lookups that lack it.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Export;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public static class ExportRouteProviderManager
    {
        /// <summary>
        /// Stays null until Providers is first read. After that it holds the single shared
        /// dictionary.
        /// </summary>
        private static Dictionary<ExportRouteProviderTypeEnum, string> providers;
        /// <summary>
        /// Built on the first read with ??. The localized Resources texts are read into the names
        /// at that moment, and the same dictionary is returned afterwards, so those names keep the
        /// text current at that moment. A duplicate key in the initializer would throw
        /// ArgumentException on that first read. Undefined is deliberately left out, so name
        /// lookups for it find nothing.
        /// </summary>
        public static Dictionary<ExportRouteProviderTypeEnum, string> Providers => providers ?? (providers = new Dictionary<ExportRouteProviderTypeEnum, string>
        {

            { ExportRouteProviderTypeEnum.TDNative,              $"Dorsatia - {Resources.Text_NativeFormat}" },
            { ExportRouteProviderTypeEnum.Application,           $"Application - {Resources.Text_SpecialPurpose}" },
            { ExportRouteProviderTypeEnum.BaseCamp,               "Garmin BaseCamp" },
            { ExportRouteProviderTypeEnum.BMWBimmer,             "BMW Bimmer Navigation (XML)" },
            { ExportRouteProviderTypeEnum.BMWConnectedRideApp,   "BMW ConnectedRide App" },
            { ExportRouteProviderTypeEnum.BMWConnectedRideNavigator, "BMW ConnectedRide Navigator" },
            { ExportRouteProviderTypeEnum.GenericGPX,            $"{Resources.Text_GenericGPXDevice}" },
            { ExportRouteProviderTypeEnum.GarminNavigator,       "Garmin/BMW Navigator VI" },
            { ExportRouteProviderTypeEnum.GarminXT,              "Garmin zūmo® XT" },
            { ExportRouteProviderTypeEnum.GarminXT2,             "Garmin zūmo® XT2" },
            { ExportRouteProviderTypeEnum.GarminOther,           $"Garmin - {Resources.Text_OtherDeviceTypes}" },
            { ExportRouteProviderTypeEnum.GoogleMaps,            "Google Maps - iOS & Android" },
            { ExportRouteProviderTypeEnum.JSON,                  $"JSON - {Resources.Text_SpecialPurpose}" },
            { ExportRouteProviderTypeEnum.Scenic,                "Scenic - iPhone & iPad App" },
            { ExportRouteProviderTypeEnum.Track,                 "Track - GPX-Device" },
            { ExportRouteProviderTypeEnum.TomTomGPX,             "TomTom Rider - GPX" },
            { ExportRouteProviderTypeEnum.TomTomITN,             "TomTom Rider - ITN" },
            { ExportRouteProviderTypeEnum.BoschFlow,             "Bosch Flow App" },
            { ExportRouteProviderTypeEnum.DMDHub,                "DMD-Hub" },
            { ExportRouteProviderTypeEnum.MRA,                   "MRA (MyRoute-app)" },
            { ExportRouteProviderTypeEnum.TDM,                   $"Dorsatia Mobile - {Resources.Text_MobileAppAndPortal}" },
        });


        /// <summary>
        /// Scans the pairs instead of using the dictionary indexer. A type with no entry, such as
        /// Undefined, therefore yields the default KeyValuePair, whose Value is null, instead of
        /// throwing KeyNotFoundException.
        /// </summary>
        public static string GetProviderName(ExportRouteProviderTypeEnum exportRouteProviderEnum)
        {
            return Providers.FirstOrDefault(p => p.Key == exportRouteProviderEnum).Value;
        }

        /// <summary>
        /// Returns compact labels that differ from the display names in places. For example,
        /// GarminNavigator becomes "BMW N6", while its display name is "Garmin/BMW Navigator VI".
        /// </summary>
        public static string GetProviderShortName(ExportRouteProviderTypeEnum providerType)
        {
            switch (providerType)
            {
                // Returning null here has the same effect as the fall-through null at the end. It
                // only makes the choice explicit.
                case ExportRouteProviderTypeEnum.Undefined: return null;

                case ExportRouteProviderTypeEnum.TDNative: return "TD-Native";
                
                case ExportRouteProviderTypeEnum.BMWConnectedRideApp: return "BMW App";

                case ExportRouteProviderTypeEnum.BMWConnectedRideNavigator: return "BMW N7";

                case ExportRouteProviderTypeEnum.BMWBimmer: return "BMW/Bimmer";
                
                case ExportRouteProviderTypeEnum.GarminNavigator: return "BMW N6";

                case ExportRouteProviderTypeEnum.GarminXT: return "Garmin XT";

                case ExportRouteProviderTypeEnum.GarminXT2: return "Garmin XT2";
                   
                case ExportRouteProviderTypeEnum.GarminOther: return "Garmin";

                case ExportRouteProviderTypeEnum.BaseCamp: return "BaseCamp";

                case ExportRouteProviderTypeEnum.TomTomGPX: return "TomTom GPX";

                case ExportRouteProviderTypeEnum.TomTomITN: return "TomTom ITN";

                case ExportRouteProviderTypeEnum.GenericGPX: return "GPX";

                case ExportRouteProviderTypeEnum.JSON: return "JSON";

                case ExportRouteProviderTypeEnum.Application: return "Application";

                case ExportRouteProviderTypeEnum.Scenic: return "Scenic";
                    
                case ExportRouteProviderTypeEnum.GoogleMaps: return "Google Maps";

                case ExportRouteProviderTypeEnum.Track: return "Track";

                case ExportRouteProviderTypeEnum.BoschFlow: return "Bosch Flow";

                case ExportRouteProviderTypeEnum.DMDHub: return "DMD-Hub";

                case ExportRouteProviderTypeEnum.MRA: return "MyRoute-app";

                case ExportRouteProviderTypeEnum.TDM: return "TDM";
            }
            return null;
        }

        /// <summary>
        /// Creates a new exporter on every call, so no state carries over between two exports, even
        /// of the same type.
        /// </summary>
        public static IExportRouteProvider GetProviderByType(ExportRouteProviderTypeEnum exportRouteProviderType)
        {
            switch (exportRouteProviderType)
			{
				// Undefined falls back to the native exporter. An export with no chosen provider
				// therefore still gets a working exporter, although GetProviderName and
				// GetProviderShortName return null for it.
				case ExportRouteProviderTypeEnum.Undefined:		        return new TDNativeExportProvider();
                case ExportRouteProviderTypeEnum.TDNative:		        return new TDNativeExportProvider();
                case ExportRouteProviderTypeEnum.BMWConnectedRideApp:   return new BMWConnectedRideAppExportProvider();
                case ExportRouteProviderTypeEnum.BMWConnectedRideNavigator: return new BMWConnectedRideNavigatorExportProvider();
				case ExportRouteProviderTypeEnum.BMWBimmer:	            return new BMWBimmerExportProvider();
				case ExportRouteProviderTypeEnum.GarminNavigator:	    return new GarminNavigatorExportProvider();
				case ExportRouteProviderTypeEnum.GarminXT:	            return new GarminXTExportProvider();
				case ExportRouteProviderTypeEnum.GarminXT2:		        return new GarminXT2ExportProvider();
                case ExportRouteProviderTypeEnum.GarminOther:           return new GarminOtherExportProvider();
                case ExportRouteProviderTypeEnum.BaseCamp:              return new GarminBaseCampExportProvider();
                case ExportRouteProviderTypeEnum.TomTomGPX:             return new TomTomGPXExportProvider();
                case ExportRouteProviderTypeEnum.TomTomITN:             return new TomTomITNExportProvider();
                case ExportRouteProviderTypeEnum.GenericGPX:            return new GenericGPXExportProvider();
                case ExportRouteProviderTypeEnum.JSON:                  return new JSONExportProvider();
                case ExportRouteProviderTypeEnum.Application:		    return new ApplicationExportProvider();
                case ExportRouteProviderTypeEnum.Scenic:				return new ScenicExportProvider();
                case ExportRouteProviderTypeEnum.GoogleMaps:		    return new GoogleMapsExportProvider();
				case ExportRouteProviderTypeEnum.Track:                 return new TrackExportProvider();
				case ExportRouteProviderTypeEnum.BoschFlow:			    return new BoschFlowExportProvider();
                case ExportRouteProviderTypeEnum.DMDHub:                return new DMDHubExportProvider();
                case ExportRouteProviderTypeEnum.MRA:                   return new MRAExportProvider();
            case ExportRouteProviderTypeEnum.TDM:                return new TdmGpxExportProvider();
            }
            // Reached only by enum values with no case above. Callers must be ready to receive
            // null.
            return null;
        }
    }
}
