/*
 * Maps unit text to a distance unit: text starting with mi, in any case, means miles and
 * everything else means kilometres; null text throws.
 */
using DorsaTia.Core.Gpx;
using System;

namespace DorsaTia.Helpers
{
    public static class GpxDistanceUnitHelper
    {
        public static GpxDistanceUnit FromText(string text)
        {
            if (text.ToLowerInvariant().StartsWith("mi"))
            {
                return GpxDistanceUnit.Miles;
            }
            return GpxDistanceUnit.Kilometres;
        }
    }
}
