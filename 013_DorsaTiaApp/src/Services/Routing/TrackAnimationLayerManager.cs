using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using SkiaSharp;
using DorsaTia.Core.Models;
using DorsaTia.Core.Video;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Die Einblendung auf der Navigationskarte als Animation: die Strecke eines Segments wächst
/// mitlaufend aus, vorne eine Nadel am Endpunkt. Eine Linie je Segment, alle mit gemeinsamem
/// Namenspräfix. <see cref="Begin"/> wischt über <see cref="Clear"/> die alten Layer weg,
/// bevor die neuen entstehen.
/// </summary>
public sealed class TrackAnimationLayerManager
{
    public const string LinePrefix = "Animation_Line_";
    public const string PinLayerName = "Animation_Pin";

    /// <summary>
    /// Gewünschte Breite des Nadel-Symbols in Bildschirm-Punkten.
    /// </summary>
    public double SymbolGroessePx { get; set; } = 35;

    private readonly Map _map;
    /// <summary>
    /// Projected coordinates per segment number, cached so each call projects only the points added
    /// since the previous call.
    /// </summary>
    private readonly Dictionary<int, List<Coordinate>> _linien = new();
    private string? _faktorFuer;
    private double _faktor = 1.0;

    public TrackAnimationLayerManager(Map map)
    {
        _map = map;
    }

    /// <summary>Setzt beim Start einer neuen Einblendung alle alten Linien und den Pin zurück.</summary>
    public void Begin()
    {
        Clear();
    }

    /// <summary>
    /// Fügt die noch nicht eingeblendeten Punkte eines Segments an und zeichnet die Linie neu:
    /// <paramref name="punkte"/> ist die noch wachsende Liste der gefahrenen Punkte.
    /// </summary>
    public void Advance(int segment, IReadOnlyList<GeoLocation> punkte,
                        Mapsui.Styles.Color farbe, double breite, float deckkraft,
                        string? nadelBild)
    {
        if (punkte.Count == 0)
            return;

        if (!_linien.TryGetValue(segment, out var koordinaten))
        {
            koordinaten = new List<Coordinate>();
            _linien[segment] = koordinaten;
        }

        // Starts at the count already cached; this relies on the point list only growing, since
        // points before that index are never reprojected.
        for (var i = koordinaten.Count; i < punkte.Count; i++)
        {
            var (x, y) = SphericalMercator.FromLonLat(punkte[i].Longitude, punkte[i].Latitude);
            koordinaten.Add(new Coordinate(x, y));
        }

        SetzeLinie(segment, koordinaten, farbe, breite, deckkraft);
        SetzeNadel(punkte[^1], nadelBild);
    }

    /// <summary>
    /// Nimmt die Nadel weg, ohne die Linien anzutasten.
    /// </summary>
    public void RemovePin()
    {
        // Snapshot with ToList, because layers are removed while enumerating.
        foreach (var layer in _map.Layers.Where(l => l.Name == PinLayerName).ToList())
            _map.Layers.Remove(layer);
    }

    /// <summary>Entfernt alle Animations-Layer dieses Managers.</summary>
    public void Clear()
    {
        foreach (var layer in _map.Layers
            .Where(l => l.Name != null && (l.Name.StartsWith(LinePrefix, StringComparison.Ordinal)
                                           || l.Name == PinLayerName))
            .ToList())
            _map.Layers.Remove(layer);
        // The cache is cleared together with the layers, so a later Advance reprojects from the
        // first point.
        _linien.Clear();
    }

    private void SetzeLinie(int segment, List<Coordinate> koordinaten,
                            Mapsui.Styles.Color farbe, double breite, float deckkraft)
    {
        var name = LinePrefix + segment;
        // A single coordinate cannot form a LineString, so the existing layer is left unchanged
        // until a second point exists.
        if (koordinaten.Count < 2)
            return;

        // The segment's layer is replaced, not updated, on each call.
        var vorhanden = _map.Layers.FirstOrDefault(l => l.Name == name);
        if (vorhanden != null)
            _map.Layers.Remove(vorhanden);

        var feature = new GeometryFeature(new LineString(koordinaten.ToArray()));
        feature.Styles.Add(new VectorStyle { Line = new Pen(farbe, breite), Opacity = deckkraft });

        _map.Layers.Add(new MemoryLayer
        {
            Name = name,
            Features = new[] { feature },
            Style = null,
        });

        // Die neue Linie darf die Nadel nicht verdecken; die Render-Reihenfolge ist die Liste der
        // Layer, also wandert der Pin ans Ende.
        var pin = _map.Layers.FirstOrDefault(l => l.Name == PinLayerName);
        if (pin != null)
        {
            _map.Layers.Remove(pin);
            _map.Layers.Add(pin);
        }
    }

    /// <summary>Der Skalierfaktor der Nadel für diese Grafik — einmal gemessen, danach der Merker.</summary>
    private double SymbolFaktor(string bildQuelle)
    {
        // The measurement is cached for a single image source only; switching between two images
        // measures again each time.
        if (_faktorFuer == bildQuelle)
            return _faktor;

        var quelle = bildQuelle.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
            ? bildQuelle["file://".Length..]
            : bildQuelle;
        // 240 als Ersatz, wenn sich die Breite der Grafik nicht lesen lässt.
        var px = PngAufloesung.LiesBreite(quelle) ?? 240;
        // Example: a 240-pixel-wide image at 35 screen points gives a scale of about 0.146.
        _faktor = SymbolGroessePx / px;
        _faktorFuer = bildQuelle;
        return _faktor;
    }

    /// <summary>
    /// Wie <see cref="Advance"/>, zieht die Linie aber bis zur Zwischenposition <paramref name="spitze"/>
    /// weiter; die Nadel sitzt an <paramref name="spitze"/>.
    /// </summary>
    public void AdvanceBis(int segment, IReadOnlyList<GeoLocation> punkte, GeoLocation spitze,
                           Mapsui.Styles.Color farbe, double breite, float deckkraft,
                           string? nadelBild)
    {
        if (!_linien.TryGetValue(segment, out var koordinaten))
        {
            koordinaten = new List<Coordinate>();
            _linien[segment] = koordinaten;
        }

        for (var i = koordinaten.Count; i < punkte.Count; i++)
        {
            var (x, y) = SphericalMercator.FromLonLat(punkte[i].Longitude, punkte[i].Latitude);
            koordinaten.Add(new Coordinate(x, y));
        }

        var (sx, sy) = SphericalMercator.FromLonLat(spitze.Longitude, spitze.Latitude);
        // The tip goes into a temporary copy, so the cache keeps only the real points and the next
        // call does not carry a stale tip.
        var bis = new List<Coordinate>(koordinaten.Count + 1);
        bis.AddRange(koordinaten);
        // Die Spitze nur anhängen, wenn sie nicht schon der letzte Punkt ist.
        if (bis.Count == 0 || bis[^1].X != sx || bis[^1].Y != sy)
            bis.Add(new Coordinate(sx, sy));

        SetzeLinie(segment, bis, farbe, breite, deckkraft);
        SetzeNadel(spitze, nadelBild);
    }

    private void SetzeNadel(GeoLocation position, string? nadelBild)
    {
        // The old pin is always removed first; passing a null image therefore hides the pin.
        RemovePin();
        if (nadelBild == null)
            return;

        var (x, y) = SphericalMercator.FromLonLat(position.Longitude, position.Latitude);
        var feature = new GeometryFeature(new Point(x, y));
        var faktor = SymbolFaktor(nadelBild);
        feature.Styles.Add(new ImageStyle
        {
            Image = new Mapsui.Styles.Image { Source = nadelBild },
            SymbolScale = faktor,
            // Das Symbol nach oben versetzen, damit die Spitze der Nadel am Punkt sitzt.
            Offset = new Offset(0, 20.5 / faktor),
        });

        _map.Layers.Add(new MemoryLayer
        {
            Name = PinLayerName,
            Features = new IFeature[] { feature },
            Style = null,
        });
    }
}
