/*
 * Turns a POI's optional latitude and longitude into map types; both methods return null unless
 * both values are set.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.DataModel;

namespace DorsaTia.Extensions
{
    public static class POIExtensions
    {
        public static LocationRect GetLocationRect(this POI poi)
        {
            if (poi.Latitude != null)
            {
                if (poi.Longitude != null)
                {
                    // Width and height of 0 give a rectangle that covers just the POI's point.
                    return new LocationRect(new Location() { Latitude = poi.Latitude.Value, Longitude = poi.Longitude.Value }, 0, 0);
                }
            }
            return null;
        }

        public static Location GetLocation(this POI poi)
        {
            if (poi.Latitude != null)
            {
                if (poi.Longitude != null)
                {
                    return new Location(poi.Latitude.Value, poi.Longitude.Value);
                }
            }
            return null;
        }
    }
}
