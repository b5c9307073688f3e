/*
 * Builds a Google Maps street-level link for a location, or returns null when there is none;
 * coordinates are formatted with six decimals in invariant culture so the decimal point can't
 * clash with the comma that separates latitude and longitude.
 */
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Maps.MapControl.WPF;
using System.Globalization;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class StreetViewHelper
    {
        public static string CreateURLFromLocation(Location location)
        {
            if (((location) == null))
            {
                return null;
            }
            string locationString = (location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + ("," + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture)));
            return "https://maps.google.com/?cbll=" + locationString + string.Format("&cbp=11,{0},0,0,0&layer=c", 0 );
        }
    }
}
