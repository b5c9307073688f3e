/*
 * Serves tiles for a single overlay from a local pmtiles file, drawn offline with a style narrowed
 * to the currently chosen tiers. Open builds the renderer and a cache folder keyed by those tiers.
 * GetUri returns a file URI once the PNG is on disk. Otherwise it returns null and, unless the map
 * is being dragged or zoomed, queues a background render that writes the PNG and raises
 * TilesBecameAvailable. Open, GetUri and Close share renderer and cacheFolder under gate, and
 * GetUri yields nothing until Open has succeeded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.ViewModels;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Die KURVENSTRECKEN-Ebene (einzige Region "curvy") als eigene Karten-Quelle,
    /// offline aus der Kurven-Datei gerendert, je Kachel mit dem
    /// ausgewaehlten Grad gefiltert.
    /// </summary>
    public class CurvyTileSource : TileSourceBase
    {
        public const string RegionId = "curvy";

        private const string SourceName = "curvy";

        /// <summary>
        /// Static, so subscribers hear about tiles from every instance; it is raised on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        public static event Action TilesBecameAvailable;

        private readonly object gate = new object();
        private OfflineMapRenderer renderer;
        private string cacheFolder;

        /// <summary>
        /// Drosselt die Kacheldiagnose-Meldung, damit die Protokolldatei
        /// nicht mit hunderten Zeilen volllaeuft. Statisch + eigener
        /// Sperrschutz, weil die Aufrufe aus mehreren parallelen Threads kommen.
        /// </summary>
        private static readonly object diagGate = new object();
        private static DateTime lastReport = DateTime.MinValue;
        /// <summary>
        /// Starting at -1 means the first report for any real zoom level always passes the throttle
        /// check.
        /// </summary>
        private static int lastZoom = -1;

        /// <summary>
        /// Meldet die Antwort bei einem Zoomwechsel sofort und danach
        /// hoechstens einmal je Sekunde.
        /// </summary>
        private static void ReportOnce(string source, int z, string what)
        {
            lock (diagGate)
            {
                DateTime now = DateTime.UtcNow;
                // Example: z14 logged at 0.0 s, another z14 at 0.4 s is dropped, and z15 at 0.5 s
                // is logged at once because the zoom changed; the state is static, so all
                // instances share one throttle.
                if (z == lastZoom && (now - lastReport).TotalSeconds < 1)
                    return;
                lastReport = now;
                lastZoom = z;
            }
            // Written outside the lock so a slow trace listener does not block other render
            // threads waiting on diagGate.
            System.Diagnostics.Trace.WriteLine($"KACHELDIAGNOSE {source}: z{z} -> {what}", "Info");
        }

        public CurvyTileSource(CustomMapSettings settings) : base(settings) { }

        /// <summary>
        /// The control does no caching; the per-tier disk folder set up in Open is the only store
        /// of finished tiles.
        /// </summary>
        public override bool IsCachingSupported => false;

        public static string CurvyFilePath => Path.Combine(PathHelper.GetOfflineMapsFolder(), "curvy", "map.pmtiles");
        public static bool IsInstalled => File.Exists(CurvyFilePath);

        public void Open()
        {
            lock (gate)
            {
                // A second Open is a no-op, so new tiers only take effect after Close followed by
                // Open.
                if (renderer != null || !IsInstalled) return;
                try
                {
                    string style = OfflineMapStyles.LoadCurvyStyle();
                    if (string.IsNullOrEmpty(style))
                    {
                        System.Diagnostics.Trace.WriteLine("CurvyTileSource: Stil CurvyOverlay.json fehlt.", "Error");
                        // Leaves renderer null, so GetUri returns null for every tile.
                        return;
                    }
                    // Schwellen nach den gewaehlten Klassen (siehe CurvyOverlayStyleFilter).
                    var tiers = OfflineExtraItemViewModel.CurrentTiers;
                    // The tiers are read once, and both the style filter and the cache folder name
                    // come from that one snapshot, so cached images always match the filter that
                    // drew them.
                    style = CurvyOverlayStyleFilter.Apply(style, tiers);
                    renderer = new OfflineMapRenderer(style, SourceName);
                    renderer.SetRegion(CurvyFilePath);
                    // EIGENER Ordner (nicht OfflineVector): selbe Datei-
                    // Adresse wie die Basiskarte, aber andere Bilder.
                    string tonsuffix = tiers.CacheKey;
                    // The folder name ends in tiers.CacheKey, so each tier selection keeps its own
                    // images instead of overwriting another's.
                    cacheFolder = PathHelper.EnsureDirectoryExists(
                        Path.Combine(PathHelper.GetMapCache(), "OfflineCurvy", "v15-" + tonsuffix));
                }
                catch (Exception ex)
                {
                    // Failures are only logged; the caller of Open gets no exception.
                    System.Diagnostics.Trace.WriteLine($"CurvyTileSource.Open failed: {ex}", "Error");
                }
            }
        }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                OfflineMapRenderer currentRenderer;
                string currentCacheFolder;
                // Both fields are copied under the lock, so a concurrent Close cannot null the
                // renderer between the check and the render call.
                lock (gate)
                {
                    currentRenderer = renderer;
                    currentCacheFolder = cacheFolder;
                }
                if (currentRenderer == null || string.IsNullOrEmpty(currentCacheFolder)) return null;

                // Layout is folder/z/x/y.png; for example zoom 12, x 2150, y 1400 gives
                // .../12/2150/1400.png.
                string file = Path.Combine(currentCacheFolder, zoomLevel.ToString(), x.ToString(), y + ".png");
                if (File.Exists(file))
                {
                    // Platte vorhanden: SICHTBARER Bildtreffer.
                    ReportOnce("Curvy", zoomLevel, "ausgeliefert");
                    return new Uri(file, UriKind.Absolute);
                }
                // Waehrend des Ziehens/Zoomens nicht anstoßen — die Geste soll fluessig bleiben.
                if (MapInteractionGate.IsInteracting)
                {
                    ReportOnce("Curvy", zoomLevel, "wegen Ziehsperre uebersprungen");
                    // Nothing is queued here, so this tile is rendered only when GetUri is asked
                    // for it again after the gesture.
                    return null;
                }
                ReportOnce("Curvy", zoomLevel, "neu beauftragt (noch nicht vorhanden)");
                // The current view generation goes along, and the renderer gets a callback that
                // checks whether that generation is still current.
                RenderInBackground(currentRenderer, file, zoomLevel, x, y, MapInteractionGate.ViewGeneration);
                // Null even though a render was queued: the image is served only on a later call,
                // once the file exists.
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"CurvyTileSource.GetUri failed: {ex}", "Error");
                return null;
            }
        }

        private void RenderInBackground(OfflineMapRenderer currentRenderer, string file, int z, int x, int y, int generation)
        {
            // The "c" tag pairs this with NoteFinished in the finally block, so the count is
            // closed even after an exception or early return.
            OfflineTileProgress.NoteRequested("c", z, x, y);
            Task.Run(async () =>
            {
                try
                {
                    byte[] tile = await currentRenderer
                        .RenderTileAsync(z, x, y, () => MapInteractionGate.IsStillCurrent(generation))
                        .ConfigureAwait(false);
                    if (tile != null && tile.Length > 0)
                    {
                        // A failed write returns before the event, so listeners are never told
                        // about a tile that is not on disk.
                        if (!OfflineTileFile.Write(file, tile)) return;
                        TilesBecameAvailable?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"CurvyTileSource: Kachel z{z}/{x}/{y} fehlgeschlagen: {ex}", "Error");
                }
                finally
                {
                    OfflineTileProgress.NoteFinished("c", z, x, y);
                }
            });
        }

        public void Close()
        {
            lock (gate)
            {
                // A render already running keeps the renderer reference it captured in GetUri;
                // cacheFolder is left as it was.
                renderer?.Dispose();
                renderer = null;
            }
        }
    }
}
