/*
 * Tracks how many requested map tiles have been reported finished, and publishes the fraction to
 * Changed subscribers every 250 ms from a timer. NoteRequested registers a tile and starts the
 * timer, and NoteFinished marks a tile done. Each timer tick builds an OfflineTileProgressState;
 * once the batch has finished and lingered, or has stalled, the tick clears everything, stops the
 * timer and sends an idle state instead. All counters are guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Zaehlt, wie viele Karten-Kacheln eines Stapels im Steuerelement schon angezeigt wurden.
    /// Gezaehlt werden alle angefragten Kacheln, auch die anderer Zoomstufen.
    /// </summary>
    public static class OfflineTileProgress
    {
        /// <summary>
        /// Layer prefixes for tile keys, so the same z/x/y in different layers counts as separate
        /// tiles.
        /// </summary>
        public const string LayerBase = "b";
        public const string LayerHillshade = "h";
        public const string LayerCurvy = "c";

        private const int NotifyIntervalMs = 250;
        private const int StallTimeoutMs = 180000;   // 3 Minuten ohne Ereignis => haengt, zuruecksetzen
        private const int LingerMs = 750;            // so lange bleibt der fertige Balken sichtbar
        private const int CompactThreshold = 4096;   // ab hier werden erledigte Eintraege herausgeraeumt

        private static readonly object gate = new object();
        /// <summary>
        /// Maps each tile key to whether it has finished; doneCount mirrors the number of true
        /// values, and compactedDone holds finished tiles already removed by Compact, so both must
        /// be added to get batch totals.
        /// </summary>
        private static readonly Dictionary<string, bool> tiles = new Dictionary<string, bool>(StringComparer.Ordinal);
        private static int doneCount;
        private static int compactedDone;
        /// <summary>
        /// Total reported at the previous tick; a larger total now marks the state as indeterminate
        /// because the batch is still growing.
        /// </summary>
        private static int lastNotifiedTotal;
        private static Timer notifier;
        private static bool isRunning;
        private static DateTime lastEventUtc;
        private static long notifySequence;
        private static int finishedTicks;

        public static event Action<OfflineTileProgressState> Changed;

        public static void NoteRequested(string layer, int z, int x, int y)
        {
            try
            {
                string key = MakeKey(layer, z, x, y);
                lock (gate)
                {
                    bool done;
                    // A pending tile that is requested again is ignored; a finished one goes back
                    // to pending and leaves doneCount, so the bar counts it again. Tiles dropped
                    // by Compact are unknown here and are added as new.
                    if (tiles.TryGetValue(key, out done))
                    {
                        // Dieselbe Kachel wird manchmal neu angefragt, etwa nach dem Zoom.
                        if (!done) return;
                        tiles[key] = false;
                        doneCount--;
                    }
                    else
                    {
                        tiles.Add(key, false);
                    }

                    // Every request refreshes the stall clock and reopens the batch, so after a
                    // reset the timer is created again.
                    lastEventUtc = DateTime.UtcNow;
                    isRunning = true;
                    EnsureNotifier();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineTileProgress.NoteRequested failed: {ex}", "Error");
            }
        }

        public static void NoteFinished(string layer, int z, int x, int y)
        {
            try
            {
                string key = MakeKey(layer, z, x, y);
                lock (gate)
                {
                    bool done;
                    // Unknown tiles (never requested, or removed by a reset or a compaction) and
                    // repeated finishes are ignored, so doneCount counts each tile once.
                    if (!tiles.TryGetValue(key, out done) || done) return;

                    tiles[key] = true;
                    doneCount++;
                    lastEventUtc = DateTime.UtcNow;

                    // Erledigte Eintraege herausraeumen, damit die Liste im Speicher nicht mitwaechst.
                    if (tiles.Count >= CompactThreshold) Compact();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineTileProgress.NoteFinished failed: {ex}", "Error");
            }
        }

        private static string MakeKey(string layer, int z, int x, int y)
        {
            // Example: layer "b", z 12, x 2200, y 1343 gives "b/12/2200/1343".
            return layer + "/" + z.ToString() + "/" + x.ToString() + "/" + y.ToString();
        }

        private static void Compact()
        {
            // Keeps only pending keys and moves the finished count into compactedDone, so totals
            // do not change: 4096 entries with 4000 done become 96 pending entries and
            // compactedDone 4000, with total still 4096 and done still 4000.
            List<string> keep = new List<string>();
            foreach (KeyValuePair<string, bool> item in tiles)
            {
                if (!item.Value) keep.Add(item.Key);
            }
            tiles.Clear();
            foreach (string k in keep) tiles.Add(k, false);
            compactedDone += doneCount;
            doneCount = 0;

            // Damit die verkleinerte Liste nicht als wachsend gilt.
            lastNotifiedTotal = Math.Min(lastNotifiedTotal, tiles.Count + compactedDone);
        }

        private static void EnsureNotifier()
        {
            if (notifier != null) return;
            // Callers hold gate, so only one timer exists at a time; OnNotifyTick disposes it and
            // sets it to null on reset.
            notifier = new Timer(OnNotifyTick, null, NotifyIntervalMs, NotifyIntervalMs);
        }

        // Bruch = erledigte / alle angefragten Kacheln.
        private static OfflineTileProgressState BuildState(long sequence)
        {
            int total = tiles.Count + compactedDone;
            int done = doneCount + compactedDone;
            if (!isRunning || total <= 0)
            {
                return new OfflineTileProgressState(sequence, false, false, 0, 0, 0);
            }

            bool growing = total > lastNotifiedTotal;
            // Example: 3 of 4 done gives 0.75; done at or above total is clamped to 1.0.
            double value = done >= total ? 1.0 : (double)done / total;
            return new OfflineTileProgressState(sequence, true, growing, value, done, total);
        }

        private static void OnNotifyTick(object state)
        {
            try
            {
                // Sequenz vor der Auszaehlung vergeben.
                OfflineTileProgressState state_;
                bool disposing = false;
                Action<OfflineTileProgressState> handler;
                lock (gate)
                {
                    long sequence = ++notifySequence;
                    int total = tiles.Count + compactedDone;
                    bool finished = total > 0 && doneCount + compactedDone >= total;
                    double msSinceEvent = (DateTime.UtcNow - lastEventUtc).TotalMilliseconds;
                    bool stalled = msSinceEvent > StallTimeoutMs;

                    // Den fertigen Balken nicht sofort zuruecknehmen: erst nach zwei Takten und LingerMs Ruhe.
                    if (finished)
                    {
                        finishedTicks++;
                        // Example: if the last tile finishes just before a tick, that tick and the
                        // next two still publish 1.0, and the reset comes on the tick about 750 ms
                        // after the last finish.
                        finished = finishedTicks >= 2 && msSinceEvent >= LingerMs;
                    }
                    else
                    {
                        finishedTicks = 0;
                    }

                    // Reset path, taken when the batch is stopped, finished, or has gone 180 s
                    // without any request or finish: counts are cleared and the timer is stopped.
                    if (!isRunning || finished || stalled)
                    {
                        finishedTicks = 0;
                        if (stalled && !finished && total > 0)
                            Trace.WriteLine($"OfflineTileProgress: Stapel haengt ({doneCount + compactedDone}/{total}) - Anzeige wird zurueckgesetzt.", "Warning");

                        tiles.Clear();
                        doneCount = 0;
                        compactedDone = 0;
                        isRunning = false;
                        disposing = true;
                        state_ = new OfflineTileProgressState(sequence, false, false, 0, 0, 0);
                    }
                    else
                    {
                        state_ = BuildState(sequence);
                        // Remembered so the next tick can tell whether more tiles were requested
                        // in between.
                        lastNotifiedTotal = total;
                    }

                    if (disposing && notifier != null)
                    {
                        notifier.Dispose();
                        notifier = null;
                    }
                }

                // Changed is copied and invoked after the lock is released, so handlers run
                // without holding gate and do not block other callers; they run on the timer's
                // thread-pool thread.
                handler = Changed;
                if (handler != null) handler(state_);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineTileProgress.OnNotifyTick failed: {ex}", "Error");
            }
        }
    }

    public class OfflineTileProgressState
    {
        /// <summary>
        /// Snapshot published to Changed; IsIndeterminate carries the "batch still growing" flag,
        /// Value is Done/Total in 0..1, and all three numbers are zero when IsRendering is false.
        /// </summary>
        public OfflineTileProgressState(long sequence, bool isRendering, bool isIndeterminate, double value, int done, int total)
        {
            Sequence = sequence;
            IsRendering = isRendering;
            IsIndeterminate = isIndeterminate;
            Value = value;
            Done = done;
            Total = total;
        }

        public long Sequence { get; private set; }
        public bool IsRendering { get; private set; }
        public bool IsIndeterminate { get; private set; }
        public double Value { get; private set; }
        public int Done { get; private set; }
        public int Total { get; private set; }
    }
}
