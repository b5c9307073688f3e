using System.Globalization;
using BruTile;
using BruTile.Web;

namespace DorsaTia.App.Maps;

/// <summary>
/// Kachel-Adressen für Vorlagen mit QuadKey-Platzhalter ({q} oder {quadkey}, wie bei Bing-Kacheln);
/// {x}, {y}, {z} und {s} werden wie in <see cref="MapTileTest.BuildTileUri"/> aufgelöst.
/// </summary>
public sealed class QuadKeyUrlBuilder : IUrlBuilder
{
    private readonly string _vorlage;

    public QuadKeyUrlBuilder(string vorlage)
    {
        _vorlage = vorlage;
    }

    /// <summary>Ob die Vorlage einen QuadKey-Platzhalter enthält.</summary>
    public static bool Uses(string? vorlage) =>
        !string.IsNullOrEmpty(vorlage)
        && (vorlage.Contains("{q}", StringComparison.OrdinalIgnoreCase)
            || vorlage.Contains("{quadkey}", StringComparison.OrdinalIgnoreCase));

    public Uri GetUrl(TileInfo info)
    {
        var x = info.Index.Col;
        var y = info.Index.Row;
        var z = info.Index.Level;
        var quadKey = MapTileTest.QuadKey(x, y, z);
        var adresse = _vorlage
            .Replace("{quadkey}", quadKey, StringComparison.OrdinalIgnoreCase)
            .Replace("{q}", quadKey, StringComparison.OrdinalIgnoreCase)
            .Replace("{x}", x.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{y}", y.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{z}", z.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{s}", "a", StringComparison.OrdinalIgnoreCase); // fester Host-Rotationswert, wie im Kacheltest
        return new Uri(adresse);
    }
}
