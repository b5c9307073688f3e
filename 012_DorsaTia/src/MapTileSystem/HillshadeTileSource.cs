/*
 * Serves relief tiles rendered offline from a local pmtiles archive and stored as PNGs in one
 * fixed cache folder. Open creates the renderer and folder if the archive exists. GetUri refuses
 * zooms too far past the archive's own maximum, returns a file URI when the PNG exists, and
 * otherwise, unless the map is moving, queues a background render. That render writes the file and
 * raises TilesBecameAvailable. Open, GetUri and Close share renderer and cacheFolder under gate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Offline;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Data-driven offline relief (hillshade) layer. Delegates rendering to
    /// <see cref="OfflineHillshadeRenderer"/>, except for one extra rule:
    /// zoom levels more than 6 levels beyond the relief archive's maximum
    /// zoom draw NOTHING rather than an upscaled blur.
    /// </summary>
    public class HillshadeTileSource : TileSourceBase
    {
        /// <summary>
        /// With an archive maximum of 12, zooms up to 18 are still served and 19 or more return
        /// null.
        /// </summary>
        private const int AllowedOverzoomLevels = 6;

        /// <summary>
        /// Separate from the other sources' events, and raised from a thread-pool thread after a
        /// successful write.
        /// </summary>
        public static event Action TilesBecameAvailable;

        private readonly object gate = new object();
        private OfflineHillshadeRenderer renderer;
        private string cacheFolder;

        /// <summary>
        /// Drosselt die Kacheldiagnose-Meldung, damit die Protokolldatei
        /// nicht mit hunderten Zeilen volllaeuft. Statisch + eigener
        /// Sperrschutz, weil die Aufrufe aus mehreren parallelen Threads kommen.
        /// </summary>
        private static readonly object diagGate = new object();
        private static DateTime lastReport = DateTime.MinValue;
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
                // Example: z10 at 0.0 s is logged, z10 at 0.7 s is dropped, z10 at 1.2 s is logged
                // again; the state is static and shared by all instances.
                if (z == lastZoom && (now - lastReport).TotalSeconds < 1)
                    return;
                lastReport = now;
                lastZoom = z;
            }
            System.Diagnostics.Trace.WriteLine($"KACHELDIAGNOSE {source}: z{z} -> {what}", "Info");
        }

        public HillshadeTileSource(CustomMapSettings settings) : base(settings) { }

        public override bool IsCachingSupported => false;

        public static string HillshadeFilePath => Path.Combine(PathHelper.GetOfflineMapsFolder(), "hillshade", "map.pmtiles");

        public static bool IsInstalled => File.Exists(HillshadeFilePath);

        public void Open()
        {
            lock (gate)
            {
                // Repeated Open calls keep the existing renderer; only Close followed by Open
                // builds a new one.
                if (renderer != null) return;
                if (!IsInstalled) return;
                try
                {
                    // If SetArchive or the folder step throws, the error is only logged and Open
                    // returns normally.
                    renderer = new OfflineHillshadeRenderer();
                    renderer.SetArchive(HillshadeFilePath);
                    // The folder name does not depend on the archive or any setting, so every
                    // relief instance reads and writes the same images.
                    cacheFolder = PathHelper.EnsureDirectoryExists(
                        Path.Combine(PathHelper.GetMapCache(), "OfflineHillshade-v2"));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"HillshadeTileSource.Open failed: {ex}", "Error");
                }
            }
        }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                OfflineHillshadeRenderer currentRenderer;
                string currentCacheFolder;
                // Copying both fields under the lock keeps a concurrent Close from clearing the
                // renderer mid-call.
                lock (gate)
                {
                    currentRenderer = renderer;
                    currentCacheFolder = cacheFolder;
                }
                if (currentRenderer == null || string.IsNullOrEmpty(currentCacheFolder)) return null;

                // Beyond what the relief archive's resolution can
                // legitimately show: draw nothing, do not upscale.
                int archiveMaxZoom = currentRenderer.MaxZoom;
                // A maximum of 0 or less turns the cap off; above the cap nothing is rendered or
                // reported.
                if (archiveMaxZoom > 0 && zoomLevel > archiveMaxZoom + AllowedOverzoomLevels)
                    return null;

                // Same z/x/y.png layout as the other offline sources, under the relief folder.
                string file = Path.Combine(currentCacheFolder, zoomLevel.ToString(), x.ToString(), y + ".png");
                if (File.Exists(file))
                {
                    // Platte vorhanden: SICHTBARER Bildtreffer.
                    ReportOnce("Relief", zoomLevel, "ausgeliefert");
                    return new Uri(file, UriKind.Absolute);
                }
                // Waehrend des Ziehens/Zoomens nicht anstoßen — die Geste soll fluessig bleiben.
                if (MapInteractionGate.IsInteracting)
                {
                    ReportOnce("Relief", zoomLevel, "wegen Ziehsperre uebersprungen");
                    // Returns without queuing; the tile is only produced when GetUri is called for
                    // it again after the gesture.
                    return null;
                }
                ReportOnce("Relief", zoomLevel, "neu beauftragt (noch nicht vorhanden)");
                // The captured view generation lets the renderer's callback check whether the view
                // has changed since the request.
                RenderInBackground(currentRenderer, file, zoomLevel, x, y, MapInteractionGate.ViewGeneration);
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"HillshadeTileSource.GetUri failed: {ex}", "Error");
                return null;
            }
        }

        private void RenderInBackground(OfflineHillshadeRenderer currentRenderer, string file, int z, int x, int y, int generation)
        {
            // The "h" tag is matched by NoteFinished in finally, so progress closes on success,
            // failure and early return alike.
            OfflineTileProgress.NoteRequested("h", z, x, y);
            Task.Run(async () =>
            {
                try
                {
                    byte[] tile = await currentRenderer
                        .RenderTileAsync(z, x, y, () => MapInteractionGate.IsStillCurrent(generation))
                        .ConfigureAwait(false);
                    // An empty or null result means no file and no event.
                    if (tile != null && tile.Length > 0)
                    {
                        // The event is skipped when the write fails, so no listener asks for a
                        // missing file.
                        if (!OfflineTileFile.Write(file, tile)) return;
                        TilesBecameAvailable?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"HillshadeTileSource: Kachel z{z}/{x}/{y} fehlgeschlagen: {ex}", "Error");
                }
                finally
                {
                    OfflineTileProgress.NoteFinished("h", z, x, y);
                }
            });
        }

        public void Close()
        {
            lock (gate)
            {
                // cacheFolder is kept; with renderer null, GetUri returns null until Open runs
                // again.
                renderer?.Dispose();
                renderer = null;
            }
        }
    }
}
