/*
 * Maps each export route format to two strings: a display text, mostly read from resources, and a
 * short code. Both methods are stateless switches over the enum, and any value they do not list
 * yields null.
 */
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class ExportRouteFormats
    {
        /// <summary>
        /// Returns text for nineteen formats. Undefined is not listed, so it falls to the default
        /// branch and yields null, as does any value added to the enum later without a case here.
        /// </summary>
        public static string GetDisplayText(ExportRouteFormatEnum format)
        {
            switch (format)
            {
                case ExportRouteFormatEnum.AllPoints: return Resources.ExportRouteFormat_AllPoints;
                case ExportRouteFormatEnum.ViaPoints: return Resources.ExportRouteFormat_ViaPoints;
                case ExportRouteFormatEnum.MaxViaPoints: return Resources.ExportRouteFormat_MaxPoints;
                case ExportRouteFormatEnum.BaseCampOptimizedRoute: return Resources.ExportRouteFormat_GarminOptimized;
                case ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine: return Resources.ExportRouteFormat_GarminOptimizedAR;
                case ExportRouteFormatEnum.Track: return Resources.ExportRouteFormat_GPXTrack;
                case ExportRouteFormatEnum.ITN: return Resources.ExportRouteFormat_TomTomITN;
                case ExportRouteFormatEnum.WayPointList: return Resources.ExportRouteFormat_Waypoints;
                case ExportRouteFormatEnum.TomTomPlan: return Resources.ExportRouteFormat_TomTomPlan;
                case ExportRouteFormatEnum.BMWConnectedRide: return Resources.ExportRouteFormat_BMWApp;
                case ExportRouteFormatEnum.BMWConnectedRideAutoRefine: return Resources.ExportRouteFormat_BMWAppAR;
                case ExportRouteFormatEnum.BMWBimmerXML: return Resources.ExportRouteFormat_BimmerXML;
                case ExportRouteFormatEnum.JSON: return Resources.ExportRouteFormat_JSON;
                case ExportRouteFormatEnum.GoogleMaps: return Resources.ExportRouteFormat_GoogleMaps;
                case ExportRouteFormatEnum.Scenic: return Resources.ExportRouteFormat_Scenic;
                case ExportRouteFormatEnum.TrackAutoSplit: return Resources.ExportRouteFormat_TrackAutoSplit;
                case ExportRouteFormatEnum.BMWWptList: return Resources.ExportRouteFormat_BMWWptList;
                // BoschFlow and DMDHubAutoRefine return fixed literals instead of resource text,
                // unlike every other case in this switch.
                case ExportRouteFormatEnum.BoschFlow: return "Bosch Flow App";
                case ExportRouteFormatEnum.DMDHubAutoRefine: return "DMD-Auto-Refine";
                default: return null;
            }
        }

        /// <summary>
        /// The short codes are not unique. Track and TrackAutoSplit both give TRK, and WayPointList
        /// and BMWWptList both give WPT, so a code cannot be mapped back to a single format.
        /// </summary>
        public static string GetShortName(ExportRouteFormatEnum format)
        {
            switch (format)
            {
                // Undefined is listed explicitly, but it gives the same null as the default
                // branch.
                case ExportRouteFormatEnum.Undefined: return null;
                case ExportRouteFormatEnum.AllPoints: return "ALL";
                case ExportRouteFormatEnum.ViaPoints: return "VIA";
                case ExportRouteFormatEnum.MaxViaPoints: return "MAX";
                case ExportRouteFormatEnum.BaseCampOptimizedRoute: return "OPT";
                case ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine: return "OPT-AR";
                case ExportRouteFormatEnum.Track: return "TRK";
                case ExportRouteFormatEnum.ITN: return "ITN";
                case ExportRouteFormatEnum.WayPointList: return "WPT";
                case ExportRouteFormatEnum.TomTomPlan: return "TTP";
                case ExportRouteFormatEnum.BMWConnectedRide: return "BMW";
                case ExportRouteFormatEnum.BMWConnectedRideAutoRefine: return "BMW-AR";
                case ExportRouteFormatEnum.BMWBimmerXML: return "XML";
                case ExportRouteFormatEnum.JSON: return "JSON";
                case ExportRouteFormatEnum.GoogleMaps: return "HTML";
                case ExportRouteFormatEnum.Scenic: return "SCENIC";
                case ExportRouteFormatEnum.TrackAutoSplit: return "TRK";
                case ExportRouteFormatEnum.BMWWptList: return "WPT";
                case ExportRouteFormatEnum.BoschFlow: return "FLOW";
                case ExportRouteFormatEnum.DMDHubAutoRefine: return "DMD";
                default: return null;
            }
        }
    }
}
