/*
 * Maps a distance unit setting to resource keys for unit names, not to display text: the large
 * unit (kilometre or mile) or the matching small unit, singular or plural.
 */
using CalleLin.Core.Gpx;
using System;

namespace CalleLin.Core.Helpers
{
    public class DistanceUnitHelper
    {
        public static string GetLocalizedKilometresMiles(GpxDistanceUnit gpxDistanceUnit, bool plural)
        {
            switch (gpxDistanceUnit)
            {
                case GpxDistanceUnit.Kilometres:
                    return plural ? "Text_Kilometres" : "Text_Kilometre";
                case GpxDistanceUnit.Miles:
                    return plural ? "Text_Miles" : "Text_Mile";
                // Any unit value other than the two handled ones throws NotImplementedException
                // instead of returning a key.
                default:
                    throw new NotImplementedException("GpxDistanceUnit");
            }
        }

        /// <summary>
        /// Pairs kilometres with metres and miles with feet, so short distances use the same unit
        /// system as the chosen large unit.
        /// </summary>
        public static string GetLocalizedMetresFeet(GpxDistanceUnit gpxDistanceUnit, bool plural)
        {
            switch (gpxDistanceUnit)
            {
                case GpxDistanceUnit.Kilometres:
                    return plural ? "Text_Metres" : "Text_Metre";
                case GpxDistanceUnit.Miles:
                    return plural ? "Text_Feet" : "Text_Foot";
                default:
                    throw new NotImplementedException("GpxDistanceUnit");
            }
        }
    }
}
