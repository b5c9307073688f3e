using DorsaTia.App.Services.Import;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Setzt die POI-Suche zusammen: bei Overpass nur sie allein (oder mit HERE als Ersatz,
/// falls freigeschaltet), sonst die gewählte Quelle mit Overpass als Ersatz.
/// </summary>
public static class PoiSearchProviders
{
    public static IPoiSearchProvider Create(PoiSearchSourceKind kind)
    {
        // Nur freigeschaltete Quellen werden verwendet; sonst bleibt es bei Overpass.
        var effective = PoiSearchQuellen.Freigeschaltet(kind);

        // Any kind not listed here, HereMaps included, builds a HERE provider.
        IPoiSearchProvider Build(PoiSearchSourceKind k) => k switch
        {
            PoiSearchSourceKind.OpenStreetMap => new OverpassSearchProvider(),
            PoiSearchSourceKind.AzureMaps => new AzureSearchProvider(),
            PoiSearchSourceKind.GoogleMaps => new GoogleSearchProvider(),
            _ => new HereSearchProvider(),
        };

        // Overpass is never wrapped with itself; HERE becomes its fallback only when HERE is
        // unlocked.
        if (effective == PoiSearchSourceKind.OpenStreetMap)
            return PoiSearchQuellen.IstFreigeschaltet(PoiSearchSourceKind.HereMaps)
                ? new FallbackPoiSearchProvider(new OverpassSearchProvider(), new HereSearchProvider())
                : new OverpassSearchProvider();

        // Every other source falls back to Overpass.
        return new FallbackPoiSearchProvider(Build(effective), new OverpassSearchProvider());
    }

    /// <summary>Entfernung zweier Orte in Kilometern.</summary>
    public static double DistanceKm(GeoLocation a, GeoLocation b) => a.DistanceTo(b) / 1000d;
}
