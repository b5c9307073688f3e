/*
 * Maps each TrackAutoSplitOptionEnum value to its display text and, for the eight minimum-distance
 * options, to the number of that distance. The MinDistance values share one resource template
 * filled with their number, and both methods throw NotSupportedException for values outside their
 * switch.
 */
using System;

namespace DorsaTia.Models
{
    public class TrackAutoSplitOptionHelper
    {
        public static string GetDisplayText(TrackAutoSplitOptionEnum format)
        {
            switch (format)
            {
                // Undefined yields null rather than an empty string, so callers showing the text
                // must allow for null.
                case TrackAutoSplitOptionEnum.Undefined: return null;
                case TrackAutoSplitOptionEnum.AllRoutePoints: return Properties.Resources.TrackAutoSplit_AllRoutePoints;
                case TrackAutoSplitOptionEnum.ViaPoints: return Properties.Resources.TrackAutoSplit_ViaPoints;
                case TrackAutoSplitOptionEnum.POIs: return Properties.Resources.TrackAutoSplit_POIs;
                // Example: MinDistance75 formats 75 into the shared TrackAutoSplit_MinDistance
                // template. These numbers must stay in step with GetMinDistance below.
                case TrackAutoSplitOptionEnum.MinDistance25: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 25);
                case TrackAutoSplitOptionEnum.MinDistance50: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 50);
                case TrackAutoSplitOptionEnum.MinDistance75: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 75);
                case TrackAutoSplitOptionEnum.MinDistance100: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 100);
                case TrackAutoSplitOptionEnum.MinDistance125: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 125);
                case TrackAutoSplitOptionEnum.MinDistance150: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 150);
                case TrackAutoSplitOptionEnum.MinDistance175: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 175);
                case TrackAutoSplitOptionEnum.MinDistance200: return string.Format(Properties.Resources.TrackAutoSplit_MinDistance, 200);
                default: throw new NotSupportedException("TrackAutoSplitOptionEnum");
            }
        }

        /// <summary>
        /// Covers only the eight MinDistance options. Undefined, AllRoutePoints, ViaPoints and POIs
        /// reach the default branch and throw, so callers should check the option kind first.
        /// </summary>
        public static double GetMinDistance(TrackAutoSplitOptionEnum format)
        {
            switch (format)
            {
                case TrackAutoSplitOptionEnum.MinDistance25: return 25;
                case TrackAutoSplitOptionEnum.MinDistance50: return 50;
                case TrackAutoSplitOptionEnum.MinDistance75: return 75;
                case TrackAutoSplitOptionEnum.MinDistance100: return 100;
                case TrackAutoSplitOptionEnum.MinDistance125: return 125;
                case TrackAutoSplitOptionEnum.MinDistance150: return 150;
                case TrackAutoSplitOptionEnum.MinDistance175: return 175;
                case TrackAutoSplitOptionEnum.MinDistance200: return 200;
                default: throw new NotSupportedException("TrackAutoSplitOptionEnum");
            }
        }
    }
}
