using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using Microsoft.Maps.MapControl.WPF;
using System.Windows.Media;

using DorsaTia.Extensions;
using DorsaTia.MapRendering;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// Ein vom Core unabhaengiger Datensatz fuer EINE MapPolyline.
    /// Die Funktion arbeitet nur mit diesen (Punkte, Farbe, Staerke) - keine
    /// Domain-Typen wie Track, Pin oder LapRecord.
    /// </summary>
    public class PolylineSource
    {
        /// <summary>Eindeutiger Schluessel (Element-Typ + Id) - bestimmt die Identitaet.</summary>
        public string Key { get; set; }

        /// <summary>Die Routenpunkte (vollstaendig; vereinfacht wird situationsabhaengig).</summary>
        public IReadOnlyList<GeoPoint> Points { get; set; }

        public Color Color { get; set; }
        public double Thickness { get; set; }
        public double Opacity { get; set; }

        /// <summary>Kennung, die als Tag an die erzeugte Linie gehaengt wird.</summary>
        public string Tag { get; set; }

        /// <summary>Optionaler Hook, um die erzeugte MapPolyline anzupassen (Z-Index, Effekt, ...).</summary>
        public Action<MapPolyline> Customize { get; set; }

        /// <summary>
        /// Computed on first use and then kept, so points replaced later leave Bounds describing
        /// the old route.
        /// </summary>
        private GeoBounds? bounds;
        /// <summary>Umgrenzung der Routenpunkte - zum Abgleich mit dem Ausschnitt.</summary>
        public GeoBounds Bounds
        {
            get
            {
                if (!bounds.HasValue)
                {
                    bounds = GeoBounds.FromPoints(Points);
                }

                return bounds.Value;
            }
        }
    }

    /// <summary>
    /// Zeichnet und aktualisiert beliebige vom Programm erstellte MapPolylines.
    /// Jede Quelle wird je Zoom-Niveau in Gitter-Stuecke zerlegt und vereinfacht;
    /// gezeichnet werden nur die Stuecke im erweiterten Ausschnitt, bereits
    /// gezeichnete Stuecke bleiben unangetastet.
    /// </summary>
    public class MapElementManager
    {
        private readonly Map map;

        /// <summary>
        /// Schluessel -> aufbereitete Quelle. Wird wiederverwendet, solange Quelle
        /// und Zoom-Niveau unveraendert sind.
        /// </summary>
        private readonly Dictionary<string, PreparedSource> prepared = new Dictionary<string, PreparedSource>(StringComparer.Ordinal);

        /// <summary>Schluessel -> aktuell gezeichnete Formen (Bestandsliste).</summary>
        private readonly Dictionary<string, MapPolyline> drawn = new Dictionary<string, MapPolyline>(StringComparer.Ordinal);

        /// <summary>Letztes Zoom-Niveau (-2147483648 = noch keines).</summary>
        private int lastZoomLevel = -2147483648;

        /// <summary>Bisher gezeichnete Formen (Diagnose).</summary>
        public int DrawnCount
        {
            get
            {
                return drawn.Count;
            }
        }

        /// <summary>Was der letzte Durchgang getan hat (Diagnose).</summary>
        public int LastAddedCount { get; private set; }
        public int LastRemovedCount { get; private set; }
        public int LastKeptCount { get; private set; }

        /// <summary>Name fuer die Diagnose (bei mehreren Karten unterscheidbar).</summary>
        public string Name { get; set; }

        /// <summary>
        /// Eine fuer ein Zoom-Niveau in Stuecke zerlegte und vereinfachte Quelle.
        /// Ob die Quelle unveraendert ist, wird an Punktanzahl sowie erstem und
        /// letztem Punkt erkannt.
        /// </summary>
        private class PreparedSource
        {
            /// <summary>
            /// A cached entry still fits a source only while its key, zoom level and point stamp
            /// all match.
            /// </summary>
            public PolylineSource Source;
            public int ZoomLevel;
            public List<PolylineTile> Tiles;
            public int PointCount;
            public double FirstLat, FirstLon, LastLat, LastLon;

            /// <summary>
            /// Only the count and the two end points are compared, so a route whose inner points
            /// change but whose ends and count stay the same keeps its old tiles.
            /// </summary>
            public bool Matches(IReadOnlyList<GeoPoint> points)
            {
                return points.Count == PointCount
                    && points[0].Latitude == FirstLat
                    && points[0].Longitude == FirstLon
                    && points[points.Count - 1].Latitude == LastLat
                    && points[points.Count - 1].Longitude == LastLon;
            }

            /// <summary>
            /// Needs at least one point; Update only calls it for sources with two or more points.
            /// </summary>
            public void Stamp(IReadOnlyList<GeoPoint> points)
            {
                PointCount = points.Count;
                FirstLat = points[0].Latitude;
                FirstLon = points[0].Longitude;
                LastLat = points[points.Count - 1].Latitude;
                LastLon = points[points.Count - 1].Longitude;
            }
        }

        /// <summary>Ein aufbereitetes Stueck mit der Zuordnung zu seiner Quelle.</summary>
        private class PreparedTile
        {
            public PolylineSource Source;
            public PolylineTile Tile;
            public bool Changed;
        }

        /// <param name="map">Die Karte, auf der gezeichnet wird.</param>
        /// <param name="name">Optionaler Name fuer Diagnose und Log.</param>
        public MapElementManager(Map map, string name = null)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            this.map = map;
            Name = name ?? "Elemente";
        }

        /// <summary>
        /// Bringt die Linien auf den Stand der eingegebenen Quelle: neue erzeugen,
        /// geaenderte neu erstellen, unveraenderte unangetastet lassen, geloeschte entfernen.
        /// </summary>
        /// <param name="sources">Die eingehenden Quellen; null/leer entfernt alle Linien.</param>
        /// <param name="viewport">Sichtbarer Ausschnitt.</param>
        /// <param name="zoomLevel">Karten-Zoom (bestimmt Vereinfachung und Toleranz).</param>
        /// <param name="centerLatitude">Kartenbreite des Mittelpunkts (fuer die Toleranz).</param>
        /// <param name="maxPointsPerLine">Obergrenze je Linie (0 = ohne Grenze).</param>
        public void Update(IEnumerable<PolylineSource> sources, GeoBounds viewport, int zoomLevel,
            double centerLatitude, int maxPointsPerLine)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // zoomChanged only feeds the log; rebuilding is driven by the zoom stored per prepared
            // source.
            bool zoomChanged = zoomLevel != lastZoomLevel;
            lastZoomLevel = zoomLevel;

            // The tolerance depends on zoom and latitude; at zero or below, simplification is
            // skipped and only the point cap applies.
            double tolerance = RenderPolicy.SimplificationTolerance(zoomLevel, centerLatitude, 1d);
            double tileSize = PolylineTiler.CellSizeForZoom(zoomLevel);
            // Darstellung reicht 20 Prozent ueber den Rand des Ausschnitts hinaus.
            GeoBounds cullBounds = viewport.Inflate(0.2);

            int total = 0;
            int rebuilt = 0;
            long splitMs = 0;

            // Sichtbare Stuecke dieses Durchgangs.
            Dictionary<String, PreparedTile> visible = new Dictionary<String, PreparedTile>(StringComparer.Ordinal);

            if (sources != null)
            {
                HashSet<string> seenKeys = new HashSet<string>(StringComparer.Ordinal);

                foreach (PolylineSource source in sources)
                {
                    // Sources with no key or fewer than two points are skipped and not counted as
                    // seen, so their cached entries and lines are removed further down.
                    if (source == null || source.Points == null || source.Points.Count < 2 || String.IsNullOrEmpty(source.Key))
                    {
                        continue;
                    }

                    total++;
                    seenKeys.Add(source.Key);

                    // Quelle fuer dieses Zoom-Niveau in Stuecke zerlegen und vereinfachen,
                    // sofern nicht schon geschehen.
                    PreparedSource prep;
                    bool changed = true;
                    if (!prepared.TryGetValue(source.Key, out prep) || prep.ZoomLevel != zoomLevel || !prep.Matches(source.Points))
                    {
                        Stopwatch split = Stopwatch.StartNew();
                        List<PolylineTile> tiles = PolylineTiler.Split(source.Points, tileSize);
                        for (int i = 0; i < tiles.Count; i++)
                        {
                            if (tolerance > 0)
                            {
                                tiles[i].Points = PolylineSimplifier.Simplify(tiles[i].Points, tolerance);
                            }

                            // The cap applies per tile rather than per source, so a source split
                            // into 5 tiles with a cap of 1000 can still draw up to 5000 points.
                            if (maxPointsPerLine > 0 && tiles[i].Points.Count > maxPointsPerLine)
                            {
                                tiles[i].Points = PolylineSimplifier.SimplifyToMaxPoints(tiles[i].Points, maxPointsPerLine, tolerance);
                            }
                        }

                        prep = new PreparedSource
                        {
                            Source = source,
                            ZoomLevel = zoomLevel,
                            Tiles = tiles
                        };
                        prep.Stamp(source.Points);
                        prepared[source.Key] = prep;
                        split.Stop();
                        splitMs += split.ElapsedMilliseconds;
                        rebuilt++;
                    }
                    else
                    {
                        // The tiles are reused but the source is swapped in, so the newest colour,
                        // tag and hook are used for lines created from now on.
                        changed = prep.Source.Color != source.Color || prep.Source.Thickness != source.Thickness || prep.Source.Opacity != source.Opacity;
                        prep.Source = source;
                    }

                    // Nur Quellen und Stuecke im erweiterten Ausschnitt einsammeln.
                    if (!source.Bounds.Intersects(cullBounds))
                    {
                        continue;
                    }

                    for (int i = 0; i < prep.Tiles.Count; i++)
                    {
                        PolylineTile tile = prep.Tiles[i];
                        if (tile.Points.Count < 2 || !tile.Bounds.Intersects(cullBounds))
                        {
                            continue;
                        }

                        // Schluessel aus Quelle, Stueck, Position und Zoom-Niveau.
                        string tileKey = source.Key + "|" + tile.TileKey.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "@" + zoomLevel.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // A rebuilt or restyled source marks its tiles as changed, so already drawn
                        // lines with the same key are replaced.
                        visible[tileKey] = new PreparedTile { Source = source, Tile = tile, Changed = changed };
                    }
                }

                // Aufbereitungen nicht mehr vorhandener Quellen verwerfen.
                if (prepared.Count > seenKeys.Count)
                {
                    foreach (string stale in prepared.Keys.Where(k => !seenKeys.Contains(k)).ToList())
                    {
                        prepared.Remove(stale);
                    }
                }
            }

            // Entfernen: was gezeichnet ist und in diesem Durchgang nicht mehr sichtbar ist
            // (Quelle geloescht, anderes Zoom-Niveau oder Stueck ausserhalb des Ausschnitts).
            List<string> stale2 = new List<string>();
            // Stale keys are collected first and removed afterwards, because removing from drawn
            // while iterating it would throw.
            foreach (KeyValuePair<string, MapPolyline> pair in drawn)
            {
                if (!visible.ContainsKey(pair.Key))
                {
                    stale2.Add(pair.Key);
                }
            }

            foreach (string key in stale2)
            {
                MapPolyline old = drawn[key];
                if (map.Children.Contains(old))
                {
                    map.Children.Remove(old);
                }
                drawn.Remove(key);
            }

            // Hinzufuegen: fuer sichtbare Stuecke, die noch nicht gezeichnet sind, neue MapPolylines erzeugen.
            int added = 0;
            int kept = 0;
            foreach (KeyValuePair<string, PreparedTile> entry in visible)
            {
                MapPolyline existing;
                if (drawn.TryGetValue(entry.Key, out existing))
                {
                    if (entry.Value.Changed)
                    {
                        if (map.Children.Contains(existing))
                        {
                            map.Children.Remove(existing);
                        }
                        drawn.Remove(entry.Key);
                    }
                    else
                    {
                        // Bereits gezeichnet; fehlt sie in der Karte, wieder einhaengen.
                        if (!map.Children.Contains(existing))
                        {
                            map.Children.Add(existing);
                            kept++;
                        }
                        continue;
                    }
                }

                PolylineSource source = entry.Value.Source;
                MapPolyline line = new MapPolyline();
                line.StrokeThickness = source.Thickness;
                line.Stroke = new SolidColorBrush(source.Color);
                line.Opacity = source.Opacity;
                line.StrokeStartLineCap = PenLineCap.Round;
                line.StrokeEndLineCap = PenLineCap.Round;
                line.StrokeLineJoin = PenLineJoin.Round;
                line.Tag = source.Tag;
                line.Locations = entry.Value.Tile.Points.ToLocationCollection();
                if (source.Customize != null)
                {
                    source.Customize(line);
                }

                map.Children.Add(line);
                drawn[entry.Key] = line;
                added++;
            }

            LastAddedCount = added;
            LastRemovedCount = stale2.Count;
            // This counts every drawn line not created in this run, including the ones counted as
            // re-added.
            LastKeptCount = drawn.Count - added;

            timer.Stop();
            MapRenderDiagnostics.Log(String.Format(CultureInfo.InvariantCulture,
                "{0}: {1} ms (aufbereiten {2} ms fuer {3} Quellen) | Quellen {4} -> Stuecke sichtbar {5} | +{6} / -{7} / ={8} / wieder {9} | Zoom {10}{11}, Toleranz {12:F1} m, Zelle {13:F3} Grad",
                Name, timer.ElapsedMilliseconds, splitMs, rebuilt, total, visible.Count,
                LastAddedCount, LastRemovedCount, LastKeptCount, kept,
                zoomLevel, zoomChanged ? " GEAENDERT" : "", tolerance, tileSize));
        }

        /// <summary>Entfernt alle gezeichneten Linien; die Aufbereitungen bleiben erhalten.</summary>
        public void Clear()
        {
            // Copied to a list first, so removal from the map cannot disturb the enumeration.
            foreach (MapPolyline line in drawn.Values.ToList())
            {
                if (map.Children.Contains(line))
                {
                    map.Children.Remove(line);
                }
            }

            drawn.Clear();
            LastAddedCount = 0;
            LastRemovedCount = 0;
            LastKeptCount = 0;
        }

        /// <summary>Entfernt alle Linien und alle Aufbereitungen.</summary>
        public void Reset()
        {
            // Removes the lines, then drops the cache and the zoom, so the next Update rebuilds
            // every source.
            Clear();
            prepared.Clear();
            lastZoomLevel = Int32.MinValue;
        }
    }
}
