using BruTile.Predefined;
using BruTile.Web;
using DorsaTia.Core.Maps;
using Mapsui.Tiling.Layers;

namespace DorsaTia.App.Maps;

/// <summary>
/// Die Street-View-Abdeckung als Rasterebene über den Basiskarten. Die Kacheln kommen vom
/// eigenen Kacheldienst (<see cref="StreetViewAbdeckung.UriVorlage"/>); Treffertests auf dieselben
/// Kacheln macht <c>StreetViewCoverageHitTest</c>.
/// </summary>
public static class StreetViewCoverageLayer
{
    /// <summary>
    /// Fertige Kachel-Vorlage für die Kultur: {culture} ist eingesetzt, {z}/{x}/{y} bleiben
    /// Platzhalter.
    /// </summary>
    public static string UrlVorlage(string culture) =>
        MapApiKeys.BuildTileUrl(StreetViewAbdeckung.UriVorlage, null, culture);

    /// <summary>
    /// Neue Abdeckungsebene (Name <see cref="StreetViewAbdeckung.EbenenName"/>, Deckkraft
    /// <see cref="StreetViewAbdeckung.Deckkraft"/>); Kacheln gibt es erst ab
    /// <see cref="StreetViewAbdeckung.MinZoomStufe"/>.
    /// </summary>
    public static TileLayer Create(string culture)
    {
        var schema = new GlobalSphericalMercator(BruTile.YAxis.OSM,
            StreetViewAbdeckung.MinZoomStufe, StreetViewAbdeckung.MaxZoomStufe, null);
        var quelle = new HttpTileSource(schema, UrlVorlage(culture), name: StreetViewAbdeckung.EbenenName);
        return new TileLayer(quelle)
        {
            Name = StreetViewAbdeckung.EbenenName,
            Opacity = StreetViewAbdeckung.Deckkraft,
        };
    }
}
