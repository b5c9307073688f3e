namespace DorsaTia.Core.Gpx;

/// <summary>
/// Namespace URIs and prefixes the GPX reader and writer use.
/// </summary>
public static class GpxNamespaces
{
    public const string Gpx11 = "http://www.topografix.com/GPX/1/1";
    public const string Gpx10 = "http://www.topografix.com/GPX/1/0";
    public const string GarminExtensions = "http://www.garmin.com/xmlschemas/GpxExtensions/v3";
    public const string GarminExtensionsPrefix = "gpxx";
    public const string GarminTrip = "http://www.garmin.com/xmlschemas/TripExtensions/v1";
    public const string GarminTripPrefix = "trp";
    public const string GarminTrackPoint = "http://www.garmin.com/xmlschemas/TrackPointExtension/v2";
    public const string GarminTrackPointPrefix = "gpxtpx";

    /// <summary>The program's own point, route and track data.</summary>
    public const string App = "http://www.routeplanner.example/xmlschemas/AppExtensions/v1";
    public const string AppPrefix = "app";

    /// <summary>The TDM extension (see DorsaTia.TdmFormat), read here for POI phone and symbol.</summary>
    public const string Tdm = "http://www.routeplanner.example/xmlschemas/TdmRouteExtension/v1";
}
