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
    /// Custom MapTileSource that serves offline PMTiles map tiles. Renders
    /// each tile with <see cref="OfflineMapRenderer"/>, stores it on disk
    /// (PNG) and returns the file URI. While the map is being moved the
    /// source returns nothing — rendering mid-gesture would stutter.
    /// </summary>
    public class PmTilesTileSource : TileSourceBase
    {
        /// <summary>
        /// Raised on a thread-pool thread, and only after a tile file was written. Empty tiles and
        /// failed writes never raise it. Handlers must switch to the UI thread themselves.
        /// </summary>
        public static event Action TilesBecameAvailable;

        private readonly object gate = new object();
        private OfflineMapRenderer renderer;
        // Eindeutige Instanz-Nummer dieser Quellen-Instanz (nur fuer die
        // Diagnose, siehe SetRegion) — erkennt, ob die Karten-Ebene die
        // Quelle neu erzeugt hat oder immer dieselbe weiterverwendet wird.
        private static int instanzZaehler;
        /// <summary>
        /// Numbers instances from 1 in creation order. It is used only in the diagnostic line
        /// written by SetRegion.
        /// </summary>
        private readonly int instanzNummer = ++instanzZaehler;
        private string activeRegionId;
        /// <summary>
        /// Remembers whether the world file was attached, so SetRegion rebuilds when that file
        /// appears or disappears.
        /// </summary>
        private bool hasWorldMapAttached;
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
                if (z == lastZoom && (now - lastReport).TotalSeconds < 1)
                    return;
                lastReport = now;
                lastZoom = z;
            }
            System.Diagnostics.Trace.WriteLine($"KACHELDIAGNOSE {source}: z{z} -> {what}", "Info");
        }

        public PmTilesTileSource(CustomMapSettings settings) : base(settings) { }

        public override bool IsCachingSupported => false;

        /// <summary>Höchste Zoomstufe der aktiven Region — 0, bevor sie aufgemacht wurde.</summary>
        public int MaxZoom
        {
            get
            {
                // Returns 0 while no renderer is open, including after Close or a SetRegion that
                // left none.
                lock (gate) return renderer?.MaxZoom ?? 0;
            }
        }

        /// <summary>Flächendeckung der aktiven Region.</summary>
        public bool TryGetCoverage(out double minLon, out double minLat, out double maxLon, out double maxLat)
        {
            // Only the reference is taken under the lock; the coverage query runs outside it.
            // Without a renderer, all four values are 0 and the result is false.
            OfflineMapRenderer current;
            lock (gate) current = renderer;
            if (current == null)
            {
                minLon = minLat = maxLon = maxLat = 0;
                return false;
            }
            return current.TryGetCoverage(out minLon, out minLat, out maxLon, out maxLat);
        }

        /// <summary>
        /// Rebuilds only when the region id changes (case ignored), no renderer is open, or the
        /// world file has appeared or gone. With a null configuration or no active region, a
        /// world-only map is built if the world file exists.
        /// </summary>
        public void SetRegion(OfflineMapsConfiguration configuration)
        {
            lock (gate)
            {
                var active = configuration?.ActiveRegion;
                string newRegionId = active?.Id;
                // Die Welthauptkarte gehört zu jeder Region dazu (siehe unten).
                bool worldPresent = File.Exists(Path.Combine(
                    PathHelper.GetOfflineMapsFolder(), "world", "map.pmtiles"));
                // A null renderer forces a rebuild even for the same id, so an earlier attempt
                // that ended without a renderer is retried.
                if (string.Equals(activeRegionId, newRegionId, StringComparison.OrdinalIgnoreCase)
                    && renderer != null && worldPresent == hasWorldMapAttached)
                    return; // same region configured — keep the open renderer

                // The old renderer and folder are cleared before anything new can fail. GetUri
                // then returns null rather than tiles of the previous region.
                renderer?.Dispose();
                renderer = null;
                activeRegionId = newRegionId;
                cacheFolder = null;

                string worldDirectory = Path.Combine(PathHelper.GetOfflineMapsFolder(), "world");
                string worldMapPath = Path.Combine(worldDirectory, "map.pmtiles");
                bool hasWorldMap = File.Exists(worldMapPath);
                bool hasRegionMap = active != null && active.HasMap;
                // With neither file present the source stays closed, and GetUri returns null.
                if (!hasRegionMap && !hasWorldMap)
                    return;
                try
                {
                    string style = OfflineMapStyles.LoadLightStyle();
                    if (string.IsNullOrEmpty(style))
                    {
                        System.Diagnostics.Trace.WriteLine("PmTilesTileSource: Kartenstil konnte nicht geladen werden.", "Error");
                        return;
                    }
                    renderer = new OfflineMapRenderer(style, "protomaps");
                    if (hasRegionMap)
                    {
                        renderer.SetRegion(active.MapFilePath);
                        if (renderer.MaxZoom <= 0)
                        {
                            // Regionsdatei ohne eigene Zoomstufen: ihre
                            // Kacheln kaemen dann wirklich nur aus der
                            // Uebersichtskarte — und muessen deshalb im
                            // Ordner der Uebersichtskarte abgelegt werden,
                            // nicht im Ordner der Region.
                            System.Diagnostics.Trace.WriteLine(
                                "PmTilesTileSource: Region '" + newRegionId + "' liefert keine Daten - "
                              + "die Kacheln kaemen aus der Uebersichtskarte. Sie werden deshalb "
                              + "im Ordner 'world-only' abgelegt, nicht im Ordner der Region.", "Error");
                            // From here on the region counts as absent, which also selects the
                            // world-only folder below.
                            hasRegionMap = false;
                        }
                    }
                    if (hasWorldMap)
                    {
                        // Die Welthauptkarte ist eine EIGENE Datei im Ordner
                        // "world" — sie gehoert zur Karte dazu statt je
                        // Region in jede Datei geschrieben zu werden.
                        renderer.SetWorldMap(worldMapPath);
                    }
                    hasWorldMapAttached = hasWorldMap;
                    // EIGENER Ordner je Regionsdatei: dieselbe Adresse kann
                    // sonst von verschiedenen Karten kommen (Regionsdatei /
                    // Uebersichtskarte) — als geteilter Bildname erscheint
                    // dann ein unstimmiger Mittelbereich.
                    string cacheFamily = hasRegionMap ? active.Id : "world-only";
                    // "v15" im Ordnernamen: alte Platten mit anderem
                    // Versionssuffix bleiben liegen, werden aber nicht mehr gelesen.
                    cacheFolder = PathHelper.EnsureDirectoryExists(
              Path.Combine(PathHelper.GetMapCache(), "OfflineVector", cacheFamily + "-v15"));
                    System.Diagnostics.Trace.WriteLine(
                        "QUELLENDIAGNOSE #" + instanzNummer + ": Region='" + (newRegionId ?? "(keine)") + "' "
                        + "Ordner='" + cacheFamily + "' Welt=" + hasWorldMap, "Info");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"PmTilesTileSource.SetRegion failed: {ex}", "Error");
                }
            }
        }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                OfflineMapRenderer currentRenderer;
                string currentCacheFolder;
                lock (gate)
                {
                    currentRenderer = renderer;
                    currentCacheFolder = cacheFolder;
                }
                if (currentRenderer == null || string.IsNullOrEmpty(currentCacheFolder))
                    return null;

                // One file per address, e.g. z=14, x=8600, y=5600 gives <folder>\14\8600\5600.png.
                string file = Path.Combine(currentCacheFolder, zoomLevel.ToString(), x.ToString(), y + ".png");
                if (File.Exists(file))
                {
                    // Platte vorhanden: SICHTBARER Bildtreffer.
                    ReportOnce("Basiskarte", zoomLevel, "ausgeliefert");
                    TileDiag.Count("uri:ausgeliefert");
                    return new Uri(file, UriKind.Absolute);
                }
                // While the map is being moved don't render (rendering stutters the gesture).
                if (MapInteractionGate.IsInteracting)
                {
                    ReportOnce("Basiskarte", zoomLevel, "wegen Ziehsperre uebersprungen");
                    if (TileDiag.IsEnabled) TileDiag.Note("uri:ziehsperre", $"z{zoomLevel}/{x}/{y}");
                    return null;
                }
                // Nicht auf der Stelle rendern (wuerde die Kartenoberflaeche
                // einfrieren): Auftrag im Hintergrund einreihen.
                ReportOnce("Basiskarte", zoomLevel, "neu beauftragt (noch nicht vorhanden)");
                if (TileDiag.IsEnabled) TileDiag.Note("uri:beauftragt", $"z{zoomLevel}/{x}/{y}");
                // The generation captured here lets the renderer abandon the job once the view has
                // changed.
                RenderInBackground(currentRenderer, file, zoomLevel, x, y, MapInteractionGate.ViewGeneration);
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"PmTilesTileSource.GetUri failed: {ex}", "Error");
                return null;
            }
        }

        private void RenderInBackground(OfflineMapRenderer currentRenderer, string file, int z, int x, int y, int generation)
        {
            // "b" tags base-map requests. NoteFinished in finally always closes each one.
            OfflineTileProgress.NoteRequested("b", z, x, y);
            Task.Run(async () =>
            {
                try
                {
                    byte[] png = await currentRenderer
                        .RenderTileAsync(z, x, y, () => MapInteractionGate.IsStillCurrent(generation))
                        .ConfigureAwait(false);
                    if (png != null && png.Length > 0)
                    {
                        // Atomisch (OfflineTileFile.Write): liest der
                        // Karten-Dienst die Kachel inzwischen, darf das
                        // keinen Bruchstueck-Bildtreffer geben. Schlaegt die
                        // Platte fehl: keine Verfuegbarkeit melden.
                        if (!OfflineTileFile.Write(file, png))
                        {
                            TileDiag.Note("auftrag:schreiben-fehlgeschlagen", $"z{z}/{x}/{y}");
                            return;
                        }
                        TileDiag.Count("auftrag:abgelegt");
                        TilesBecameAvailable?.Invoke();
                    }
                    else
                    {
                        // Keine Daten fuer diese Adresse — nichts anzuzeigen,
                        // also NICHT als verfuegbar melden.
                        TileDiag.Note("auftrag:ohne-bild", $"z{z}/{x}/{y}");
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"PmTilesTileSource: Kachel z{z}/{x}/{y} konnte nicht erzeugt werden: {ex}", "Error");
                }
                finally
                {
                    OfflineTileProgress.NoteFinished("b", z, x, y);
                }
            });
        }

        /// <summary>
        /// Clearing activeRegionId and the renderer makes the next SetRegion rebuild, even for the
        /// same region. cacheFolder stays set, but GetUri checks the renderer first.
        /// </summary>
        public void Close()
        {
            lock (gate)
            {
                renderer?.Dispose();
                renderer = null;
                activeRegionId = null;
            }
        }
    }
}
