/*
 * Gives each track auto-split option a display value and, for the distance options, the distance
 * itself. Both switches list the same eight distances, 25 to 200 in steps of 25, and must be kept
 * in step. A distance added to only one of them makes the other method throw for it.
 */
using System;

namespace DorsaTia.Core.Models
{
    /// <summary>
    /// Maps track auto-split options to display key names (the MinDistance options to their text
    /// with the distance) and to their minimum distances.
    /// </summary>
    public class TrackAutoSplitOptionHelper
    {
        /// <summary>
        /// Undefined gives null, not a key, so a caller must check for null before any lookup.
        /// </summary>
        public static string GetDisplayText(TrackAutoSplitOptionEnum format)
        {
            switch (format)
            {
                case TrackAutoSplitOptionEnum.Undefined:
                    return null;
                case TrackAutoSplitOptionEnum.AllRoutePoints:
                    return nameof(Resources.DorsaTiaResources.TrackAutoSplit_AllRoutePoints);
                case TrackAutoSplitOptionEnum.ViaPoints:
                    return nameof(Resources.DorsaTiaResources.TrackAutoSplit_ViaPoints);
                case TrackAutoSplitOptionEnum.POIs:
                    return nameof(Resources.DorsaTiaResources.TrackAutoSplit_POIs);
                case TrackAutoSplitOptionEnum.MinDistance25:
                    // A key name has no placeholder, so the distance options give their text: the
                    // translation filled with the number, or "25 km" while it is untranslated.
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 25);
                case TrackAutoSplitOptionEnum.MinDistance50:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 50);
                case TrackAutoSplitOptionEnum.MinDistance75:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 75);
                case TrackAutoSplitOptionEnum.MinDistance100:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 100);
                case TrackAutoSplitOptionEnum.MinDistance125:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 125);
                case TrackAutoSplitOptionEnum.MinDistance150:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 150);
                case TrackAutoSplitOptionEnum.MinDistance175:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 175);
                case TrackAutoSplitOptionEnum.MinDistance200:
                    return CoreLocalization.TrOr(nameof(Resources.DorsaTiaResources.TrackAutoSplit_MinDistance), "{0} km", 200);
                    
                // Any value without a case throws NotSupportedException whose message holds only
                // the enum type name, not the value.
                default:
                    throw new NotSupportedException("TrackAutoSplitOptionEnum");
                    
            }
        }

        /// <summary>
        /// For each distance option, returns as a double the same number that the display text puts
        /// into "{0} km".
        /// </summary>
        public static double GetMinDistance(TrackAutoSplitOptionEnum format)
        {
            switch (format)
            {
                case TrackAutoSplitOptionEnum.MinDistance25:
                    return 25;
                case TrackAutoSplitOptionEnum.MinDistance50:
                    return 50;
                case TrackAutoSplitOptionEnum.MinDistance75:
                    return 75;
                case TrackAutoSplitOptionEnum.MinDistance100:
                    return 100;
                case TrackAutoSplitOptionEnum.MinDistance125:
                    return 125;
                case TrackAutoSplitOptionEnum.MinDistance150:
                    return 150;
                case TrackAutoSplitOptionEnum.MinDistance175:
                    return 175;
                case TrackAutoSplitOptionEnum.MinDistance200:
                    return 200;

                // Undefined, AllRoutePoints, ViaPoints and POIs have no distance and throw here,
                // so a caller must first confirm the option is a MinDistance one.
                default:
                    throw new NotSupportedException("TrackAutoSplitOptionEnum");
            }
        }
    }
}
