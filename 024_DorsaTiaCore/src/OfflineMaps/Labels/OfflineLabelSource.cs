/*
 * Supplies label features for the visible map frame from a regional and a world PMTiles archive.
 * GetTiles turns the frame into tile coordinates and prefers a region tile when the region archive
 * has one, falling back to the world tile otherwise; it returns only what is already cached.
 * Missing tiles are loaded on background tasks, at most four at a time. Each task decodes the tile
 * with MvtFeatureReader, turns its features into LabelFeature entries through Extract, stores them
 * in a shared LRU cache guarded by gate, and raises TilesLoaded so the caller can ask again. Until
 * a tile arrives, a coarser cached tile stands in for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Core.OfflineMaps.Labels
{
    /// <summary>
    /// Orts- und Flussnamen direkt aus den PMTiles-Extrakten des Offline-Pakets. Liegt ein Regionsauszug vor,
    /// wird er bevorzugt; wo ihm eine Kachel fehlt, springt das Weltpaket ein. Liegt die Region nicht vor,
    /// trägt das Weltpaket die Namen allein.
    /// </summary>
    public sealed class OfflineLabelSource : IDisposable
    {
        /// <summary>
        /// Store caps the cache at twice this number of entries, counting tile entries and region
        /// presence entries together.
        /// </summary>
        public const int MaxCachedTiles = 384;
        public const int MaxTilesPerView = 160;

        private readonly object gate = new();
        /// <summary>
        /// Together with lru this forms an LRU cache: the dictionary finds the node, and the list
        /// runs from least to most recently used. A null value is a negative entry for a tile that
        /// is absent or unreadable. Both collections are touched only under gate.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, LabelTile>>> cache = new(StringComparer.Ordinal);
        private readonly LinkedList<KeyValuePair<string, LabelTile>> lru = new();
        /// <summary>
        /// Keys with a load task queued or running. TryAdd in Request keeps it to one task per key,
        /// and Dispose waits for this set to drain.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> pending = new(StringComparer.Ordinal);
        /// <summary>
        /// Concurrent loads are limited to half the processor count, kept between 1 and 4; for
        /// example 8 cores give 4 and 2 cores give 1.
        /// </summary>
        private readonly SemaphoreSlim workers = new(Math.Max(1, Math.Min(4, Environment.ProcessorCount / 2)));
        /// <summary>
        /// Only these layers are decoded by MvtFeatureReader.
        /// </summary>
        private readonly HashSet<string> sourceLayers;
        private PmTilesArchive region;
        private PmTilesArchive world;
        private bool disposed;

        /// <summary>Enthält <paramref name="styleJson"/> keine Label-Ebenen, liefert die Quelle nichts
        /// (<see cref="HasData"/> ist dann <c>false</c>).</summary>
        public OfflineLabelSource(string regionPath, string worldPath, string styleJson)
        {
            Rules = OfflineLabelStyle.Parse(styleJson);
            // Collects the source layers of all parsed rules, so tile decoding skips layers that
            // no rule labels.
            sourceLayers = new HashSet<string>(Rules.Select(r => r.SourceLayer), StringComparer.Ordinal);
            // A missing or unreadable file leaves its archive null. HasData stays true as long as
            // the other archive opened.
            region = TryOpen(regionPath);
            world = TryOpen(worldPath);
        }

        public OfflineLabelSource(PmTilesArchive region, PmTilesArchive world, string styleJson)
        {
            Rules = OfflineLabelStyle.Parse(styleJson);
            sourceLayers = new HashSet<string>(Rules.Select(r => r.SourceLayer), StringComparer.Ordinal);
            this.region = region;
            this.world = world;
        }

        public event Action? TilesLoaded;
        public IReadOnlyList<LabelRule> Rules { get; }
        public bool HasData => Rules.Count > 0 && (region != null || world != null);

        private static PmTilesArchive? TryOpen(string? path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try { return new PmTilesArchive(path); }
            catch (Exception ex) { Trace.WriteLine($"OfflineLabelSource: {path} nicht lesbar: {ex.Message}", "Error"); return null; }
        }

        /// <param name="incomplete">Wird <c>true</c>, wenn mindestens eine Kachel noch nachgeladen wird. Bis
        /// dahin wird gezeichnet, was da ist. Bleibt <c>false</c>, wenn der Rahmen mehr als
        /// <see cref="MaxTilesPerView"/> Kacheln bräuchte.</param>
        public List<LabelTile> GetTiles(double minX, double minY, double maxX, double maxY, int zoom, out bool incomplete)
        {
            incomplete = false;
            var result = new List<LabelTile>();
            // After Dispose, or without rules or archives, the result is empty and incomplete
            // stays false.
            if (disposed || !HasData) return result;
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // The fields are copied to locals, so a concurrent Dispose that sets them to null does
            // not change the archives during this call.
            var r = region; var w = world;

            if (r != null)
            {
                // The zoom is clamped into the archive's range. Beyond its maximum zoom, tiles at
                // that maximum cover the frame.
                var z = Clamp(zoom, r.MinZoom, r.MaxZoom);
                foreach (var (x, y) in Cover(minX, minY, maxX, maxY, z))
                {
                    if (RegionCovers(r, z, x, y))
                        AddTile(result, seen, r, "r", z, x, y, ref incomplete);
                    else if (w != null)
                    {
                        // Die Kachel fehlt im Auszug; hier springt die Welt ein.
                        var wz = Clamp(zoom, w.MinZoom, w.MaxZoom);
                        // Example with region zoom 14 and world maximum 10: x = 9000 becomes 9000
                        // >> 4 = 562, the world tile containing it. When the world zoom is at or
                        // above z, the coordinates stay and Math.Min requests the tile at z.
                        var wx = wz <= z ? x >> (z - wz) : x;
                        var wy = wz <= z ? y >> (z - wz) : y;
                        // Neighbouring region tiles that map to the same world tile are added
                        // once, through seen.
                        AddTile(result, seen, w, "w", Math.Min(wz, z), wx, wy, ref incomplete);
                    }
                }
            }
            else if (w != null)
            {
                var z = Clamp(zoom, w.MinZoom, w.MaxZoom);
                foreach (var (x, y) in Cover(minX, minY, maxX, maxY, z))
                    AddTile(result, seen, w, "w", z, x, y, ref incomplete);
            }
            return result;
        }

        /// <summary>Kacheln, die den Rahmen decken. Einen so breiten Rahmen, dass das mehr als
        /// <see cref="MaxTilesPerView"/> Kacheln sind, liefert sie leer.</summary>
        private static IEnumerable<(int X, int Y)> Cover(double minX, double minY, double maxX, double maxY, int z)
        {
            // Frame coordinates are normalised to 0..1, and n is the number of tiles per axis at
            // zoom z.
            var n = 1 << z;
            var x0 = (int)Math.Floor(minX * n); var x1 = (int)Math.Floor(maxX * n);
            // Only y is clamped to the grid. x may run past either edge and wraps around through
            // the modulo below.
            var y0 = Math.Max(0, (int)Math.Floor(minY * n));
            var y1 = Math.Min(n - 1, (int)Math.Floor(maxY * n));
            // The product is taken in long. Example at zoom 10: a frame 13 tiles wide and 13 tall
            // is 169 tiles, above 160, so nothing is yielded and GetTiles returns no tiles with
            // incomplete false.
            if ((long)(x1 - x0 + 1) * (y1 - y0 + 1) > MaxTilesPerView) yield break;
            for (var ty = y0; ty <= y1; ty++)
                for (var tx = x0; tx <= x1; tx++)
                    yield return (((tx % n) + n) % n, ty);
        }

        private static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;

        /// <summary>Gibt es diese Kachel im Auszug? Die Antwort wird zwischengespeichert.</summary>
        private bool RegionCovers(PmTilesArchive archive, int z, int x, int y)
        {
            // The "r?" prefix keeps presence entries apart from the region tile entries, which are
            // keyed "r" + z/x/y in the same cache.
            var key = "r?" + z + "/" + x + "/" + y;
            lock (gate)
            {
                // A cached presence entry holds an empty LabelTile when the tile exists and null
                // when it does not.
                if (cache.TryGetValue(key, out var node)) { Touch(node); return node.Value.Value != null; }
            }
            bool exists;
            try
            {
                // The probe reads the tile bytes on the calling thread without holding the lock.
                // Any read error counts as absent.
                var t = archive.GetTile(z, x, y);
                exists = t != null && t.Length > 0;
            }
            catch (Exception) { exists = false; }
            // Two callers may probe the same key at once; Store then simply replaces the earlier
            // entry.
            Store(key, exists ? new LabelTile(z, x, y, new List<LabelFeature>()) : null);
            return exists;
        }

        /// <summary>Eine Kachel übernehmen; fehlt sie noch, sie anfordern und bis dahin eine schon geladene,
        /// bis zu drei Stufen gröbere Kachel desselben Rahmens zeigen.</summary>
        private void AddTile(List<LabelTile> result, HashSet<string> seen, PmTilesArchive archive, string tag, int z, int x, int y, ref bool incomplete)
        {
            // The tag keeps region ("r") and world ("w") tiles with equal coordinates apart.
            var key = tag + z + "/" + x + "/" + y;
            // Each key is handled at most once per GetTiles call.
            if (!seen.Add(key)) return;

            LabelTile? tile;
            bool hit;
            lock (gate)
            {
                hit = cache.TryGetValue(key, out var node);
                tile = hit ? node.Value.Value : null;
                if (hit) Touch(node);
            }
            // A cached null is a hit too. The tile is neither shown nor reloaded, and incomplete
            // is not set.
            if (hit) { if (tile != null) result.Add(tile); return; }

            incomplete = true;
            Request(archive, key, z, x, y);

            // Example: a missing tile 12/2050/1370 tries 11/1025/685, then 10/512/342, then
            // 9/256/171. The search stops at the first cached non-null tile.
            for (var fallback = 1; fallback <= 3 && z - fallback >= 0; fallback++)
            {
                var f = tag + (z - fallback) + "/" + (x >> fallback) + "/" + (y >> fallback);
                // A coarser key already handled in this call ends the search, whether or not that
                // tile was shown.
                if (seen.Contains(f)) return;
                lock (gate)
                {
                    if (cache.TryGetValue(f, out var node) && node.Value.Value != null)
                    { seen.Add(f); result.Add(node.Value.Value); break; }
                }
            }
        }

        private void Request(PmTilesArchive archive, string key, int z, int x, int y)
        {
            // A second request for a key already loading returns at once.
            if (!pending.TryAdd(key, 0)) return;
            _ = Task.Run(async () =>
            {
                // The task waits for a worker slot before reading the archive.
                await workers.WaitAsync().ConfigureAwait(false);
                try
                {
                    // After Dispose the load is skipped, since the archives are about to be
                    // closed.
                    if (disposed) return;
                    Store(key, Load(archive, z, x, y));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"OfflineLabelSource: Kachel {z}/{x}/{y} nicht lesbar: {ex.Message}", "Warning");
                    // Failed tiles are stored as negative entries too, so a broken tile is not
                    // fetched again on every render.
                    Store(key, null); // Negativer Eintrag: ein defektes Bytestück holt sonst jeden Render erneut.
                }
                finally { workers.Release(); pending.TryRemove(key, out _); }
                // TilesLoaded fires after the slot and the pending key are released, and after
                // failures too. A handler that calls GetTiles again therefore finds the stored or
                // negative entry instead of requesting the tile again. Handler exceptions are
                // logged here rather than left on the task.
                try { TilesLoaded?.Invoke(); }
                catch (Exception ex) { Trace.WriteLine($"OfflineLabelSource.TilesLoaded: {ex}", "Error"); }
            });
        }

        /// <summary>
        /// Exceptions from GetTile or MvtFeatureReader propagate to the caller; Request catches
        /// them. Empty or absent data gives null, which Store keeps as a negative entry.
        /// </summary>
        public LabelTile? Load(PmTilesArchive archive, int z, int x, int y)
        {
            var data = archive.GetTile(z, x, y);
            if (data == null || data.Length == 0) return null;
            var features = MvtFeatureReader.Read(data, sourceLayers, z, x, y);
            return new LabelTile(z, x, y, Extract(features, Rules));
        }

        /// <summary>Zu jedem Merkmal und jeder passenden Regel die zu zeichnende Beschriftung samt Lage
        /// bestimmen.</summary>
        public static List<LabelFeature> Extract(List<MvtFeature> features, IReadOnlyList<LabelRule> rules)
        {
            // Emits one LabelFeature for each pair of feature and rule that matches the layer and
            // filter and yields non-empty text, so one feature can produce several labels. The
            // index i records the feature's position in the tile.
            var result = new List<LabelFeature>();
            for (var i = 0; i < features.Count; i++)
            {
                var f = features[i];
                foreach (var rule in rules)
                {
                    if (!string.Equals(rule.SourceLayer, f.Layer, StringComparison.Ordinal)) continue;
                    if (!rule.Filter(f.Type, f.Properties)) continue;
                    var text = rule.ResolveText(f.Properties);
                    if (text.Length == 0) continue;

                    LabelPlacement placement;
                    List<double[]> geometry;
                    if (f.Type == MvtGeometryType.Point)
                    {
                        placement = LabelPlacement.Point;
                        geometry = f.Parts;
                    }
                    else if (f.Type == MvtGeometryType.LineString)
                    {
                        // Lines follow their shape by default. A rule set to Point places the
                        // label at the middle vertex of the longest part instead.
                        placement = rule.Placement ?? LabelPlacement.Line;
                        geometry = placement == LabelPlacement.Line ? f.Parts : new List<double[]> { Midpoint(f.Parts) };
                    }
                    else
                    {
                        // Other geometries take the rule's placement, or the enum default when
                        // unset. Line placement uses all outline parts; any other placement uses
                        // the centroid of the first part.
                        placement = rule.Placement.GetValueOrDefault();
                        geometry = placement == LabelPlacement.Line ? f.Parts : new List<double[]> { Centroid(f.Parts[0]) };
                    }

                    var population = 0.0;
                    // A missing population_rank gives 0.
                    if (f.Properties.TryGetValue("population_rank", out var raw))
                        population = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    result.Add(new LabelFeature(rule, text, placement, geometry, population, i));
                }
            }
            return result;
        }

        private static double[] Midpoint(List<double[]> parts)
        {
            // Parts are flat x,y arrays, so ordering by Length picks the part with the most
            // vertices. First() needs at least one part.
            var longest = parts.OrderByDescending(a => a.Length).First();
            var vertices = longest.Length / 2;
            // Example: 7 vertices (14 numbers) give index 3 * 2 = 6, the fourth vertex. 4 vertices
            // give index 4, the third vertex.
            var index = vertices / 2 * 2; // Paar-Index des mittleren Scheitels
            return new[] { longest[index], longest[index + 1] };
        }

        /// <summary>Schwerpunkt des Ringes (Shoelace); ein ausgearteter Ring fällt auf seinen ersten Scheitel.</summary>
        private static double[] Centroid(double[] ring)
        {
            var area = 0.0; var cx = 0.0; var cy = 0.0;
            var n = ring.Length / 2;
            // Each vertex is paired with the next without wrapping to the first. The closing edge
            // therefore counts only when the ring repeats its first vertex at the end.
            for (var i = 0; i < n - 1; i++)
            {
                double x0 = ring[2 * i], y0 = ring[2 * i + 1], x1 = ring[2 * i + 2], y1 = ring[2 * i + 3];
                var cross = x0 * y1 - x1 * y0;
                area += cross; cx += (x0 + x1) * cross; cy += (y0 + y1) * cross;
            }
            // A ring with near-zero area, such as collinear points, has no usable centroid.
            if (Math.Abs(area) < 1e-18) return new[] { ring[0], ring[1] };
            // The sum is twice the signed area, so dividing by 3 * area equals the usual 6A.
            // Example: the closed square (0,0),(1,0),(1,1),(0,1),(0,0) gives area 2 and sums cx =
            // cy = 3, so the centroid is (0.5, 0.5).
            return new[] { cx / (3 * area), cy / (3 * area) };
        }

        private void Store(string key, LabelTile? tile)
        {
            lock (gate)
            {
                // An existing node for the key is removed first, so the list never holds two nodes
                // for one key.
                if (cache.TryGetValue(key, out var old)) { lru.Remove(old); cache.Remove(key); }
                var node = lru.AddLast(new KeyValuePair<string, LabelTile>(key, tile));
                cache[key] = node;
                // Eviction starts from the front of the list, the least recently used entry, down
                // to 768 entries.
                while (cache.Count > MaxCachedTiles * 2)
                {
                    var first = lru.First!;
                    lru.RemoveFirst();
                    cache.Remove(first.Value.Key);
                }
            }
        }

        /// <summary>
        /// Callers must hold gate.
        /// </summary>
        private void Touch(LinkedListNode<KeyValuePair<string, LabelTile>> node)
        {
            lru.Remove(node);
            lru.AddLast(node);
        }

        public void Dispose()
        {
            // The flag is set first so that queued tasks and later GetTiles calls stop early.
            disposed = true;
            lock (gate) { cache.Clear(); lru.Clear(); }
            // Einen laufenden Ladeauftrag nicht mitten im Zugriff abwürgen: kurz warten, bis keiner mehr dransteht.
            var r = region; var w = world;
            region = null; world = null;
            _ = Task.Run(async () =>
            {
                // Waits up to 50 × 20 ms = 1 s for pending loads, then disposes the archives in
                // any case.
                for (var i = 0; i < 50 && !pending.IsEmpty; i++) await Task.Delay(20).ConfigureAwait(false);
                r?.Dispose(); w?.Dispose();
            });
        }
    }
}
