/*
 * Immutable place search result; LatText and LonText format its coordinates with the invariant
 * culture, so the decimal separator is always a period.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels;

public class LocationResult : ObservableObject
{
    public string Name { get; }
    public double Latitude { get; }
    public double Longitude { get; }

    public LocationResult(string name, double lat, double lon)
    {
        Name = name;
        Latitude = lat;
        Longitude = lon;
    }

    public string LatText => Latitude.ToString(CultureInfo.InvariantCulture);
    public string LonText => Longitude.ToString(CultureInfo.InvariantCulture);
}
