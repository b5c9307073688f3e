/*
 * Decides whether an export profile can be produced in the cloud and maps provider types to short
 * display labels.
 */
namespace DorsaTia.Core.Export
{
   public static class ExportCloudRegeln
   {
      /// <summary>
      /// Prüft, ob das Profil in der Cloud erzeugt werden kann.
      /// </summary>
      public static bool UnterstuetztCloudExport(ExportProfile profil)
      {
         // A missing profile is never cloud-exportable.
         if (profil == null)
            return false;

         switch (profil.ProviderType)
         {
            // TDNative, Track and DorsaTiaMobile are always allowed, whatever the AR flag or
            // target.
            case ExportRouteProviderType.TDNative: return true;
            case ExportRouteProviderType.Track: return true;
            case ExportRouteProviderType.DorsaTiaMobile: return true;

            // The two BMW Connected Ride providers, BoschFlow and GarminOther are allowed only
            // when AR is off.
            case ExportRouteProviderType.BMWConnectedRideApp: return !profil.IsAREnabled;
            case ExportRouteProviderType.BMWConnectedRideNavigator: return !profil.IsAREnabled;
            case ExportRouteProviderType.BoschFlow: return !profil.IsAREnabled;
            case ExportRouteProviderType.GarminOther: return !profil.IsAREnabled;

            // Scenic nur mit Ziel Dateisystem oder Instant Sharing.
            case ExportRouteProviderType.Scenic:
               // For Scenic only the target counts, and the AR flag is ignored.
               return profil.ExportRouteTarget == ExportRouteTarget.FileSystem ||
                      profil.ExportRouteTarget == ExportRouteTarget.InstantSharing;

            // Every other provider is refused, including ones that have a label in
            // AnbieterKurzname, such as GarminXT or GoogleMaps.
            default: return false;
         }
      }

      /// <summary>
      /// Anzeigekürzel des Anbieters.
      /// </summary>
      public static string AnbieterKurzname(ExportRouteProviderType typ)
      {
         switch (typ)
         {
            case ExportRouteProviderType.TDNative: return "TD-Native";
            case ExportRouteProviderType.BMWConnectedRideApp: return "BMW App";
            case ExportRouteProviderType.BMWConnectedRideNavigator: return "BMW N7";
            case ExportRouteProviderType.BMWBimmer: return "BMW/Bimmer";
            case ExportRouteProviderType.GarminNavigator: return "BMW N6";
            case ExportRouteProviderType.GarminXT: return "Garmin XT";
            case ExportRouteProviderType.GarminXT2: return "Garmin XT2";
            case ExportRouteProviderType.GarminOther: return "Garmin";
            case ExportRouteProviderType.BaseCamp: return "BaseCamp";
            case ExportRouteProviderType.TomTomGPX: return "TomTom GPX";
            case ExportRouteProviderType.TomTomITN: return "TomTom ITN";
            case ExportRouteProviderType.GenericGPX: return "GPX";
            case ExportRouteProviderType.JSON: return "JSON";
            case ExportRouteProviderType.Application: return "Application";
            case ExportRouteProviderType.Scenic: return "Scenic";
            case ExportRouteProviderType.GoogleMaps: return "Google Maps";
            case ExportRouteProviderType.Track: return "Track";
            case ExportRouteProviderType.BoschFlow: return "Bosch Flow";
            case ExportRouteProviderType.DMDHub: return "DMD-Hub";
            case ExportRouteProviderType.MRA: return "MyRoute-app";
            case ExportRouteProviderType.DorsaTiaMobile: return "TDM";
            // Unlisted provider types give null, so callers must handle a missing label.
            default: return null;
         }
      }
   }
}
