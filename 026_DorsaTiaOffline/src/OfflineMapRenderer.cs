using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using SkiaSharp;

using VexTile.Common.Data;
using VexTile.Common.Enums;
using VexTile.Common.Sources;
using VexTile.Renderer.Mvt.AliFlux;
using VexTile.Renderer.Mvt.AliFlux.Sources;

namespace DorsaTia.Offline;

/// <summary>
/// Rendert Kartenkacheln aus offline geladenen PMTiles-Paketen (Region, dazu optional eine Weltkarte als Rueckfall)
/// mit einem VexTile-Kartenstil.
/// <para>
/// Zoomstufen oberhalb des Pakets werden aus der Vorfahren-Kachel der hoechsten vorhandenen Stufe ausgeschnitten;
/// gerenderte Vorfahren werden begrenzt im Speicher gehalten.
/// </para>
/// </summary>
public sealed class OfflineMapRenderer : IDisposable
{
    /// <summary>Kantenlaenge einer ausgelieferten Kachel in Pixeln.</summary>
    public const int TileSize = 256;

    /// <summary>Supersampling-Stufe: gezeichnet wird in doppelter Groesse, <see cref="Downscale"/> verkleinert
    /// danach geglaettet auf <see cref="TileSize"/>.</summary>
    public const int SupersampleFactor = 2;

    /// <summary>Kantenlaenge, in der VexTile eine Kachel zeichnet.</summary>
    public const int RenderSize = TileSize * SupersampleFactor;

    /// <summary>Obergrenze fuer die Kantenlaenge einer Vorfahren-Zeichnung beim Overzoom.</summary>
    private const int MaxCanvasSize = 2048;

    private const int GateCold = 0;
    private const int GateOpen = 1;
    private const int GateLockedDown = 2;
    // Gemerkte Vorfahren-Kacheln fuer den Overzoom, begrenzt nach Anzahl und Bytes.
    // Schluessel ist Archivpfad, Kachel (Z/X/Y) und Zeichengroesse.
    private const int MaxAncestorEntries = 16;
    private const long MaxAncestorBytes = 24L * 1024L * 1024L;

    private static long ancestorBytes;

    private static byte[] GetCachedAncestor(string key)
    {
        lock (AncestorGate)
        {
            if (!AncestorCache.TryGetValue(key, out byte[] hit)) return null;
            // Moving the key to the end keeps AncestorOrder in least-recently-used order for
            // eviction.
            AncestorOrder.Remove(key); AncestorOrder.Add(key);   // zuletzt gebraucht ans Ende
            return hit;
        }
    }

    private static void StoreAncestor(string key, byte[] png)
    {
        if (png == null || png.Length == 0) return;
        lock (AncestorGate)
        {
            // Replacing a key first subtracts the old size so ancestorBytes stays equal to the sum
            // of cached arrays.
            if (AncestorCache.TryGetValue(key, out byte[] old))
            {
                AncestorOrder.Remove(key);
                ancestorBytes -= old?.Length ?? 0;
            }
            AncestorOrder.Add(key);
            AncestorCache[key] = png;
            ancestorBytes += png.Length;

            // aelteste weg, bis Anzahl und Bytes wieder passen - der neueste Eintrag bleibt immer
            while (AncestorOrder.Count > MaxAncestorEntries
                   || (ancestorBytes > MaxAncestorBytes && AncestorOrder.Count > 1))
            {
                string oldest = AncestorOrder[0];
                AncestorOrder.RemoveAt(0);
                if (AncestorCache.TryGetValue(oldest, out byte[] dropped))
                {
                    ancestorBytes -= dropped?.Length ?? 0;
                    AncestorCache.Remove(oldest);
                }
            }
        }
    }

    /// <summary>Leert die gemerkten Vorfahren, z. B. beim Wechsel eines Kartenpakets.</summary>
    private static void ClearAncestorCache()
    {
        lock (AncestorGate)
        {
            AncestorCache.Clear();
            AncestorOrder.Clear();
            ancestorBytes = 0;
        }
        // Pending ancestor tasks are cleared too, so renders for a closed package cannot be joined
        // by new requests.
        AncestorTasks.Clear();
    }

    private readonly object gate = new();
    /// <summary>
    /// Wiederverwendete Styles; ein Style kommt nur nach einem vollstaendigen Rendern zurueck in den Vorrat.
    /// </summary>
    private readonly ConcurrentBag<VectorStyle> stylePool = new();

    /// <param name="styleJson">Kartenstil als JSON-Text.</param>
    /// <param name="sourceName">Name, unter dem der Stil die Quelle sucht (<c>source</c>-Feld im Stylesheet).
    /// Bei PMTiles-Karten ueblich ist <c>protomaps</c>.</param>
    public OfflineMapRenderer(string styleJson, string sourceName = "protomaps")
    {
        if (string.IsNullOrEmpty(styleJson))
            throw new ArgumentException("Kartenstil fehlt.", nameof(styleJson));

        this.styleJson = styleJson;
        this.sourceName = string.IsNullOrEmpty(sourceName) ? "protomaps" : sourceName;
    }

    /// <summary>Liefert den Rahmen der geladenen Archive - Region plus Weltkarte, wenn vorhanden - als
    /// <b>Vereinigung</b> der beiden Rahmen. Gibt false, wenn beides fehlt.</summary>
    public bool TryGetCoverage(out double minLon, out double minLat, out double maxLon, out double maxLat)
    {
        minLon = minLat = maxLon = maxLat = 0;
        lock (gate)
        {
            bool any = false;
            // Missing archives are skipped; the first present one sets the frame, later ones only
            // widen it.
            foreach (var src in new[] { archive, worldArchive })
            {
                if (src == null) continue;
                if (!any)
                {
                    minLon = src.MinLongitude; minLat = src.MinLatitude;
                    maxLon = src.MaxLongitude; maxLat = src.MaxLatitude;
                    any = true;
                }
                else
                {
                    minLon = Math.Min(minLon, src.MinLongitude); minLat = Math.Min(minLat, src.MinLatitude);
                    maxLon = Math.Max(maxLon, src.MaxLongitude); maxLat = Math.Max(maxLat, src.MaxLatitude);
                }
            }
            return any;
        }
    }

    /// <summary>Hoechste Zoomstufe, die das aktuell geladene (Region-)Archiv an <b>Rohdaten</b> mitbringt (0, wenn noch keins geoeffnet ist).</summary>
    public int MaxZoom { get { lock (gate) return archive?.MaxZoom ?? 0; } }

    /// <summary>
    /// Oeffnet (oder wechselt) das Regions-PMTiles, aus dem gezeichnet wird. Bei gleichem Pfad passiert nichts.
    /// </summary>
    /// <param name="pmtilesPath">Pfad zum PMTiles, oder ein Leerstring zum Schliessen.</param>
    public void SetRegion(string pmtilesPath)
    {
        lock (gate)
        {
            // Comparison ignores case, so a path differing only in case counts as the same package
            // and is not reopened.
            if (string.Equals(archivePath, pmtilesPath, StringComparison.OrdinalIgnoreCase))
                return;   // gleiche Region -> Archiv ist schon offen

            archive?.Dispose();
            archive = null;
            archivePath = null;

            // Switching packages empties the ancestor cache; it is static and shared, and keys of
            // the replaced package would otherwise stay occupying space.
            ClearAncestorCache();

            // An empty path only closes the region; the cache was already cleared above.
            if (string.IsNullOrEmpty(pmtilesPath))
                return;

            if (!File.Exists(pmtilesPath))
            {
                Trace.WriteLine($"OfflineMapRenderer: Regionspaket fehlt: {pmtilesPath}", "Error");
                return;
            }

            try
            {
                archive = new PmTilesArchive(pmtilesPath);
                archivePath = pmtilesPath;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapRenderer: Region konnte nicht geoeffnet werden: {ex}", "Error");
            }
        }
    }

    /// <summary>
    /// Oeffnet (oder entfernt) das Weltkarten-PMTiles, das als Rueckfall dient, wenn die Region keine Kachel liefert.
    /// </summary>
    public void SetWorldMap(string pmtilesPath)
    {
        lock (gate)
        {
            if (string.Equals(worldArchivePath, pmtilesPath, StringComparison.OrdinalIgnoreCase))
                return;   // gleiche Weltkarte -> nichts zu tun

            worldArchive?.Dispose();
            worldArchive = null;
            worldArchivePath = null;

            ClearAncestorCache();

            if (!string.IsNullOrEmpty(pmtilesPath) && File.Exists(pmtilesPath))
            {
                try
                {
                    worldArchive = new PmTilesArchive(pmtilesPath);
                    worldArchivePath = pmtilesPath;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"OfflineMapRenderer: Weltkarte konnte nicht geoeffnet werden: {ex}", "Error");
                }
            }
        }
    }

    /// <summary>
    /// Rendert eine einzelne Kachel aus dem Regionspaket, mit Weltkarten-Rueckfall.
    /// </summary>
    /// <param name="z">Zoomstufe.</param>
    /// <param name="x">Kachelspalte (darf ausserhalb des Bereichs liegen, wird dann umgebrochen).</param>
    /// <param name="y">Kachelzeile (ausserhalb des Bereichs gibt es keine Kachel).</param>
    /// <param name="isStillWanted">Optional: liefert false, sobald die Kachel nicht mehr gebraucht wird.</param>
    /// <returns>PNG mit 256x256, oder <c>null</c>, wenn weder Region noch Weltkarte etwas ergeben oder abgebrochen wurde.</returns>
    public async Task<byte[]> RenderTileAsync(int z, int x, int y, Func<bool> isStillWanted = null)
    {
        // After disposal nothing is rendered; archives may already be closed.
        if (isDisposed)
            return null;

        if (z < 0)
            return null;

        if (isStillWanted != null && !isStillWanted())
        {
            TileDiag.Note("null:vor-tor-veraltet", $"z{z}/{x}/{y}");
            return null;
        }

        // Die Spalte laeuft rund um die Erde, die Zeile nicht.
        int count = 1 << z;
        if (y < 0 || y >= count) return null;
        // Column wraps around: with count 4, x = -1 becomes 3 and x = 5 becomes 1. The row has no
        // wrap, so out-of-range y gives no tile.
        x = ((x % count) + count) % count;

        // 1. Region
        var region = await RenderFromArchiveAsync(GetRegionArchive(), z, x, y, isStillWanted, "Region").ConfigureAwait(false);
        // A Failed region result (abort or exception) returns null without trying the world map;
        // only a region with no data at all falls back.
        if (region.Png != null) return region.Png;
        if (region.Failed)
        {
            TileDiag.Note("abbruch:kein-weltrueckfall", $"z{z}/{x}/{y}");
            return null;
        }

        // 2. Welt als Rueckfall
        var world = await RenderFromArchiveAsync(GetWorldArchive(), z, x, y, isStillWanted, "Welt").ConfigureAwait(false);
        if (world.Png == null)
            TileDiag.Count("null:endgueltig");
        return world.Png;
    }

    private async Task<ArchiveResult> RenderFromArchiveAsync(PmTilesArchive source, int z, int x, int y, Func<bool> isStillWanted, string tag)
    {
        if (source == null)
        {
            TileDiag.Count("null:" + tag + ":kein-archiv");
            return ArchiveResult.Nothing();
        }

        int renderZ = z, renderX = x, renderY = y, overzoomShift = 0;
        // Beyond the package's maximum zoom, the tile is cut from its ancestor at MaxZoom.
        // Example: z16 with MaxZoom 14 gives shift 2, ancestor x>>2, y>>2, and 4x4 child tiles per
        // ancestor.
        if (z > source.MaxZoom)
        {
            overzoomShift = z - source.MaxZoom;
            renderZ = source.MaxZoom;
            renderX = x >> overzoomShift;
            renderY = y >> overzoomShift;
        }

        if (renderZ < source.MinZoom)
        {
            TileDiag.Count("null:" + tag + ":unter-minzoom");
            return ArchiveResult.Nothing();
        }

        // erst pruefen, ob die Kachel ueberhaupt Rohdaten mitbringt
        var raw0 = source.GetTile(renderZ, renderX, renderY);
        if (raw0 is null || raw0.Length == 0)
        {
            TileDiag.Count("null:" + tag + ":keine-rohdaten");
            return ArchiveResult.Nothing();
        }

        // Canvas size grows with the overzoom scale but is capped: shift 2 gives 512*4 = 2048,
        // shift 3 would give 4096 and is clamped to 2048, so each child then gets 256 source
        // pixels instead of 512.
        int overzoomScale = 1 << overzoomShift;
        int renderSize = RenderSize * overzoomScale;
        if (renderSize > MaxCanvasSize) renderSize = MaxCanvasSize;

        // Only overzoomed tiles use the ancestor cache; the key holds the archive path and canvas
        // size so different packages or clamped sizes never share an entry.
        string ancestorKey = overzoomShift > 0
            ? $"{source.FilePath}|{renderZ}/{renderX}/{renderY}|{renderSize}"
            : null;
        if (ancestorKey != null)
        {
            byte[] mem = GetCachedAncestor(ancestorKey);
            if (mem != null)
            {
                TileDiag.Count("ok:" + tag + ":vorfahre-gemerkt");
                return ArchiveResult.Rendered(CutChild(mem, x, y, overzoomScale, renderSize));
            }
        }

        await EnsureColorTableSeededAsync().ConfigureAwait(false);

        if (ancestorKey != null)
        {
            byte[] ancestor;
            try
            {
                // gleiche Vorfahren werden nur einmal gerendert, alle Wartenden teilen sich das Ergebnis
                ancestor = await AncestorTasks.GetOrRender(ancestorKey, isStillWanted,
                                    (wanted) => RenderAncestorAsync(source, ancestorKey, renderZ, renderX, renderY, renderSize, wanted))
                                .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                TileDiag.Note("null:" + tag + ":vorfahre-ausnahme", $"z{z}/{x}/{y}");
                Trace.WriteLine($"OfflineMapRenderer.RenderTile z{z}/{x}/{y} failed: {ex}", "Error");
                return ArchiveResult.Failure();
            }

            if (ancestor == null)
            {
                TileDiag.Note("null:" + tag + ":vorfahre-null", $"z{z}/{x}/{y} vorfahre {ancestorKey}");
                return ArchiveResult.Failure();
            }

            // The ancestor may be finished after this child's request went stale, so the child is
            // checked again before cutting.
            if (isStillWanted != null && !isStillWanted())
            {
                TileDiag.Note("null:" + tag + ":kind-veraltet", $"z{z}/{x}/{y}");
                return ArchiveResult.Failure();
            }
            TileDiag.Count("ok:" + tag + ":vorfahre");
            return ArchiveResult.Rendered(CutChild(ancestor, x, y, overzoomScale, renderSize));
        }

        byte[] png;
        // The gate is weighted: a canvas of RenderSize takes one slot, an overzoomed canvas takes
        // one per multiple, so large drawings cannot run alongside many small ones. The returned
        // count is what must be released, even if capacity changes meanwhile.
        int charged = await RenderGate.WaitAsync(SlotsFor(renderSize)).ConfigureAwait(false);
        VectorStyle st = null;
        bool renderCompleted = false;
        try
        {
            // The wanted check runs after the gate wait, since a request can go stale while
            // queued.
            if (isStillWanted != null && !isStillWanted())
            {
                TileDiag.Note("null:" + tag + ":nach-tor-veraltet", $"z{z}/{x}/{y}");
                return ArchiveResult.Failure();
            }

            st = RentStyle();
            st.SetSourceProvider(sourceName,
                                    new VectorTilesSource(new PmTilesArchiveDataSource(source)));

            var canvas = new FallbackSkiaCanvas();
            var tileInfo = new TileInfo(renderX, renderY, renderZ, renderSize, renderSize, 1);

            png = await TileRendererFactory.RenderAsync(st, canvas, tileInfo).ConfigureAwait(false);
            if (png is null)
            {
                TileDiag.Count("null:" + tag + ":vextile-null");
                Trace.WriteLine($"OfflineMapRenderer: z{z}/{x}/{y} lieferte kein Bild.", "Error");
            }
            renderCompleted = true;
            AfterVexTileRun();
        }
        catch (Exception ex)
        {
            TileDiag.Note("null:" + tag + ":ausnahme", $"z{z}/{x}/{y} {ex.GetType().Name}");
            Trace.WriteLine($"OfflineMapRenderer.RenderTile z{z}/{x}/{y} failed: {ex}", "Error");
            return ArchiveResult.Failure();
        }
        finally
        {
            // A style goes back to the pool only after a completed render; after an exception it
            // is dropped, because its state after an aborted run is not known.
            ReturnStyle(renderCompleted ? st : null);
            RenderGate.Release(charged);
        }

        if (png is not null)
            TileDiag.Count("ok:" + tag + ":direkt");
        return png is null ? ArchiveResult.Failure() : ArchiveResult.Rendered(Downscale(png));
    }

    /// <summary>
    /// Rendert die <b>Vorfahren-Kachel</b> fuer den Overzoom in voller Zeichengroesse und merkt sie sich.
    /// Liefert <c>null</c>, wenn niemand sie mehr braucht oder nichts gezeichnet wurde.
    /// </summary>
    private async Task<byte[]> RenderAncestorAsync(PmTilesArchive source, string ancestorKey,
                                                    int renderZ, int renderX, int renderY, int renderSize,
                                                    Func<bool> isStillWanted)
    {
        int charged = await RenderGate.WaitAsync(SlotsFor(renderSize)).ConfigureAwait(false);
        VectorStyle st = null;
        bool renderCompleted = false;
        try
        {
            if (isStillWanted != null && !isStillWanted())
            {
                TileDiag.Note("vorfahre:abbruch-niemand-will", ancestorKey);
                return null;
            }

            // waehrend des Wartens am Tor kann der Vorfahr schon gezeichnet worden sein
            byte[] mem = GetCachedAncestor(ancestorKey);
            if (mem != null) return mem;

            st = RentStyle();
            st.SetSourceProvider(sourceName,
                                    new VectorTilesSource(new PmTilesArchiveDataSource(source)));

            var canvas = new FallbackSkiaCanvas();
            var tileInfo = new TileInfo(renderX, renderY, renderZ, renderSize, renderSize, 1);

            byte[] png = await TileRendererFactory.RenderAsync(st, canvas, tileInfo).ConfigureAwait(false);
            if (png is not null)
            {
                StoreAncestor(ancestorKey, png);
                TileDiag.Count("vorfahre:gezeichnet");
            }
            else
            {
                TileDiag.Note("vorfahre:vextile-null", ancestorKey);
                Trace.WriteLine($"OfflineMapRenderer: Vorfahrin z{renderZ}/{renderX}/{renderY} lieferte kein Bild.", "Error");
            }
            renderCompleted = true;
            AfterVexTileRun();
            return png;
        }
        catch (Exception ex)
        {
            TileDiag.Note("vorfahre:ausnahme", $"{ancestorKey} {ex.GetType().Name}");
            Trace.WriteLine($"OfflineMapRenderer.RenderAncestor z{renderZ}/{renderX}/{renderY} failed: {ex}", "Error");
            return null;
        }
        finally
        {
            ReturnStyle(renderCompleted ? st : null);
            RenderGate.Release(charged);
        }
    }

    /// <summary>Gewicht eines Auftrags im <see cref="RenderGate"/>: eine Zeichnung zaehlt so viele Plaetze,
    /// wie sie ein Vielfaches von <see cref="RenderSize"/> ist, mindestens einen.</summary>
    private static int SlotsFor(int renderSize)
    {
        // Example: 512 gives 1 slot, 1024 gives 2, 2048 gives 4.
        int squares = renderSize / RenderSize;
        return squares < 1 ? 1 : squares;
    }

    /// <summary>Nach jedem VexTile-Lauf: oeffnet nach dem ersten Lauf das Rendertor und sperrt es auf einen Platz,
    /// sobald die Farbtabelle im Parallelbetrieb waechst oder nicht ueberwacht werden kann.</summary>
    private static void AfterVexTileRun()
    {
        // Gate state machine: Cold -> Open after the first run if the color table can be watched,
        // Cold -> LockedDown if it cannot, Open -> LockedDown when the table grows. LockedDown is
        // never left during the session.
        if (Volatile.Read(ref gateState) == GateCold)
        {
            if (!ColorTableSeeder.CanWatch)
            {
                // ohne Waechter keine Bewachung -> nichts wuerde jemals melden, wenn spaeter doch noch
                // eine Kachel Farben hinzufuegt. Lieber gleich sicher sein: das Tor bleibt bei einem Platz.
                if (Interlocked.CompareExchange(ref gateState, GateLockedDown, GateCold) == GateCold)
                    Trace.WriteLine("OfflineMapRenderer: VexTiles Farbtabelle ist nicht auslesbar - "
                                    + "das Rendertor bleibt bei einem Platz (kein Parallelbetrieb).", "Error");
                return;
            }
            // The current table size becomes the baseline, so HasGrown later reports only entries
            // added after the warm-up run.
            ColorTableSeeder.AcceptCurrentAsExpected();
            // CompareExchange makes exactly one run perform the opening; concurrent first runs see
            // a non-Cold state and skip the capacity change.
            if (Interlocked.CompareExchange(ref gateState, GateOpen, GateCold) == GateCold)
            {
                RenderGate.SetCapacity(TargetRenderSlots);
                Trace.WriteLine($"OfflineMapRenderer: Aufwaermlauf fertig, Rendertor auf {TargetRenderSlots} "
                                + $"Plaetze geoeffnet (Farbtabelle: {ColorTableSeeder.CurrentCount} Eintraege).", "Info");
            }
            return;
        }
        if (Volatile.Read(ref gateState) != GateOpen) return;
        // Growth after opening means parallel runs write into the table, so the gate drops to one
        // slot for the rest of the session.
        if (!ColorTableSeeder.HasGrown(out int total))
            return;
        if (Interlocked.CompareExchange(ref gateState, GateLockedDown, GateOpen) != GateOpen)
            return;   // schon von einem anderen Lauf gesperrt
        RenderGate.SetCapacity(1);
        Trace.WriteLine($"OfflineMapRenderer: ★ WAECHTERALARM - VexTiles Farbtabelle ist im Parallelbetrieb "
                        + $"auf {total} Eintraege gewachsen. Der vorgefuellte Farbvorrat ist also "
                        + "unvollstaendig, es wird weiter in ein ungeschuetztes Dictionary geschrieben. "
                        + "Das Rendertor faellt fuer diese Sitzung auf EINEN Platz zurueck.", "Error");
    }

    /// <summary>
    /// Fuellt VexTiles Farbtabelle einmalig aus dem Kartenstil vor, bevor der erste Lauf den Renderer benutzt.
    /// </summary>
    private async Task EnsureColorTableSeededAsync()
    {
        // Double-checked: the cheap read skips the semaphore once seeding is done, the second read
        // inside catches a seed finished while waiting.
        if (Volatile.Read(ref isStyleSeeded) != 0) return;

        await SeedGate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (Volatile.Read(ref isStyleSeeded) != 0) return;
            // waehrend des Vorfuellens darf kein anderer Lauf im Rendertor sein
            int held = await RenderGate.WaitForExclusiveAsync().ConfigureAwait(false);
            try
            {
                ColorTableSeeder.Seed(styleJson);
            }
            finally
            {
                RenderGate.Release(held);
            }
            // The flag is set only after a successful seed; after an exception it stays 0 and the
            // next render tries again.
            Volatile.Write(ref isStyleSeeded, 1);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"OfflineMapRenderer: Farbtabelle nicht vorfuellbar: {ex}", "Error");
        }
        finally
        {
            SeedGate.Release();
        }
    }

    private VectorStyle RentStyle()
    {
        // Null entries in the bag are skipped and a new style is built from the JSON instead.
        if (stylePool.TryTake(out VectorStyle st) && st != null)
            return st;

        return new VectorStyle(VectorStyleKind.Custom, 1.0, styleJson);
    }

    private void ReturnStyle(VectorStyle used)
    {
        if (used is not null) stylePool.Add(used);
    }

    /// <summary>
    /// Schneidet aus dem Vorfahren-PNG den Teil der Kind-Kachel aus und skaliert ihn auf <see cref="TileSize"/>.
    /// </summary>
    /// <param name="ancestorPng">Gerenderter Vorfahr.</param>
    /// <param name="x">Spalte der Kind-Kachel in ihrer Zoomstufe.</param>
    /// <param name="y">Zeile der Kind-Kachel in ihrer Zoomstufe.</param>
    /// <param name="overzoomScale">Kind-Kacheln pro Achse im Vorfahren.</param>
    /// <param name="ancestorSize">Kantenlaenge des Vorfahren-PNG.</param>
    private static byte[] CutChild(byte[] ancestorPng, int x, int y, int overzoomScale, int ancestorSize)
    {
        // Scale 1 means no cut is needed, only the supersampled image is shrunk.
        if (ancestorPng is null || ancestorPng.Length == 0 || overzoomScale <= 1)
            return Downscale(ancestorPng);

        try
        {
            // With a 2048 canvas and scale 4, each child covers 512 pixels and is scaled down to
            // 256.
            int childSide = Math.Max(1, ancestorSize / overzoomScale);
            // The child's position inside the ancestor is its low bits: overzoomScale is a power
            // of two, so x & (scale-1) equals x mod scale. Example: scale 4, x 13 gives column 1.
            int childInX  = x & (overzoomScale - 1);
            int childInY  = y & (overzoomScale - 1);

            using var decoded = SKBitmap.Decode(ancestorPng);
            // If decoding fails the ancestor image is returned uncut, at ancestor size.
            if (decoded is null) return ancestorPng;
            using var bitmap = new SKBitmap(new SKImageInfo(TileSize, TileSize, decoded.ColorType, decoded.AlphaType));
            using var canvas = new SKCanvas(bitmap);
            using var paint  = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };

            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(decoded,
                              new SKRect(childInX * childSide, childInY * childSide,
                                         (childInX + 1) * childSide, (childInY + 1) * childSide),
                              new SKRect(0, 0, TileSize, TileSize),
                              paint);

            using var image   = SKImage.FromBitmap(bitmap);
            using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
            return encoded.ToArray();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"OfflineMapRenderer.CutChild failed: {ex}", "Error");
            return ancestorPng;
        }
    }

    /// <summary>Skaliert ein PNG auf <see cref="TileSize"/> herunter; Bilder, die nicht breiter sind, bleiben unveraendert.</summary>
    private static byte[] Downscale(byte[] png)
    {
        if (png is null || png.Length == 0) return png;
        try
        {
            using var bitmap = SKBitmap.Decode(png);
            // Images already 256 wide or less are returned as they are, without re-encoding.
            if (bitmap is null || bitmap.Width <= TileSize) return png;

            var info = new SKImageInfo(TileSize, TileSize, bitmap.ColorType, bitmap.AlphaType);
            using var resized = bitmap.Resize(info, SKFilterQuality.High);
            if (resized is null) return png;
            using var image   = SKImage.FromBitmap(resized);
            using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
            return encoded.ToArray();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"OfflineMapRenderer.Downscale failed: {ex}", "Error");
            return png;
        }
    }

    private PmTilesArchive GetRegionArchive() { lock (gate) return archive; }
    private PmTilesArchive GetWorldArchive() { lock (gate) return worldArchive; }

    public void Dispose()
    {
        // Disposal closes archives but leaves static caches and the gate in place, since they are
        // shared across instances.
        if (isDisposed) return;
        isDisposed = true;
        lock (gate)
        {
            archive?.Dispose();
            archive = null;
            worldArchive?.Dispose();
            worldArchive = null;
        }
    }

    private readonly string styleJson;
    private readonly string sourceName;
    private int isStyleSeeded;
    private PmTilesArchive archive;
    private string archivePath;
    private PmTilesArchive worldArchive;
    private string worldArchivePath;
    private bool isDisposed;

    /// <summary>
    /// Plaetze im Rendertor nach dem Aufwaermlauf: Prozessoranzahl, begrenzt auf 2 bis 8.
    /// </summary>
    private static readonly int TargetRenderSlots = Math.Max(2, Math.Min(8, Environment.ProcessorCount));

    private static readonly WeightedRenderGate RenderGate = new(1);
    private static int gateState = GateCold;

    private static readonly SemaphoreSlim SeedGate = new(1, 1);

    private static readonly object AncestorGate = new();
    private static readonly Dictionary<string, byte[]> AncestorCache = new(StringComparer.Ordinal);
    private static readonly List<string> AncestorOrder = new();

    private static readonly RenderedTileTaskCache AncestorTasks = new(capacity: MaxAncestorEntries);

    /// <summary>
    /// Ergebnis eines Archivs: ein Bild, nichts vorhanden (Rueckfall erlaubt) oder Abbruch (<see cref="Failed"/>, kein Rueckfall).
    /// </summary>
    private readonly struct ArchiveResult
    {
        private ArchiveResult(byte[] png, bool failed) { Png = png; Failed = failed; }
        public byte[] Png { get; }
        public bool Failed { get; }
        public static ArchiveResult Rendered(byte[] png) => new(png, false);
        public static ArchiveResult Nothing() => new(null, false);
        public static ArchiveResult Failure() => new(null, true);
    }

    /// <summary>Reicht die Rohkacheln eines <see cref="PmTilesArchive"/> als VexTile-Datenquelle durch.</summary>
    private sealed class PmTilesArchiveDataSource : ITileDataSource, IDisposable
    {
        private readonly PmTilesArchive source;
        private readonly int forcedZoom;

        public PmTilesArchiveDataSource(PmTilesArchive source, int forcedZoom = -1)
        {
            this.source = source;
            this.forcedZoom = forcedZoom;
        }

        public IEnumerable<IMetaData> GetMetaData()
        {
            yield return new Meta("minzoom", source.MinZoom.ToString());
            yield return new Meta("maxzoom", source.MaxZoom.ToString());
            yield return new Meta("name", "protomaps");
            yield return new Meta("format", "pbf");
        }

        public ITile GetTile(int x, int y, int zoom)
        {
            // A forcedZoom of 0 or more reads raw data from that zoom regardless of the requested
            // one; -1 uses the requested zoom.
            var raw = source.GetTile(forcedZoom >= 0 ? forcedZoom : zoom, x, y);
            return raw is not null
                ? new Tile { X = x, Y = y, Zoom = zoom, TileData = raw }
                : null;
        }

        public void Dispose() { }

        private sealed class Tile : ITile
        {
            public int X { get; set; }
            public int Y { get; set; }
            public int Zoom { get; set; }
            public byte[] TileData { get; set; }
        }

        private sealed class Meta : IMetaData
        {
            public Meta(string name, string value) { Name = name; Value = value; }
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
