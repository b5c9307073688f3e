/*
 * Estimates the remaining time of a five-step export, made up of tools download, map download,
 * split, build and transfer. Each step is planned from learned rates and then corrected from live
 * progress. `Report` moves a forward-only step cursor, and `Snapshot` turns planned times, elapsed
 * time and the latest percentage into a smoothed remaining time. Finishing a step with measurable
 * size feeds its real duration back into `GarminRateStore`, so later exports start from better
 * plans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Momentaufnahme der Restzeitschätzung.
    /// </summary>
    public sealed class GarminEtaSnapshot
    {
        /// <summary>Anzahl der Schritte.</summary>
        public int StepCount { get; set; } = GarminExportEta.StepCount;

        /// <summary>1-basierter laufender Schritt.</summary>
        public int Step { get; set; }
        /// <summary>
        /// The export stage shown to the user for the current step. In the snapshot it is derived
        /// from the step index, so the stages of step 4 all appear as Transfer.
        /// </summary>
        public GarminExportStage Stage { get; set; }

        /// <summary>Seit dem Start vergangene Zeit.</summary>
        public TimeSpan Elapsed { get; set; }

        /// <summary>Geglättete geschätzte Restzeit.</summary>
        public TimeSpan? Remaining { get; set; }

        /// <summary>Summe aus vergangener Zeit und Restzeit.</summary>
        public TimeSpan? Total { get; set; }

        /// <summary>Fortschritt des laufenden Schritts, nie rückläufig.</summary>
        public double? StepPercent { get; set; }
    }

    /// <summary>
    /// Restzeitschätzung eines Exports aus gelernten Raten und gemeldetem Fortschritt.
    /// </summary>
    public sealed class GarminExportEta
    {
        /// <summary>
        /// The five steps are indexed 0 to 4, matching `IndexOf`.
        /// </summary>
        public const int StepCount = 5;
        /// <summary>
        /// A fixed start-up cost in seconds, added to the split and build plans.
        /// </summary>
        public const double JavaStartSeconds = 8.0;

        /// <summary>
        /// The rates are used for planning and receive the measured durations when a step finishes.
        /// </summary>
        private readonly GarminRateStore rates;
        /// <summary>
        /// The clock is injectable so the estimate can be driven with fixed times. By default it is
        /// `DateTime.UtcNow`.
        /// </summary>
        private readonly System.Func<DateTime> now;
        private readonly DateTime start;
        /// <summary>
        /// The map data size scales the split and build steps, and the image size scales the
        /// transfer step. Both are also the byte counts passed when rates are learned.
        /// </summary>
        private readonly long pbfBytes, imgBytes;
        private readonly GarminMapQuality quality;
        /// <summary>
        /// These fields describe the running step: when it began, the highest reported percentage
        /// (null until one arrives) and the percentage last shown.
        /// </summary>
        private DateTime stepStart;
        private double? lastPercent;
        private double shownPercent;
        /// <summary>
        /// The smoothed remaining time carried between snapshots, together with the time of the
        /// last snapshot.
        /// </summary>
        private double? smoothed;
        private DateTime lastUpdate;
        /// <summary>
        /// Per step: the planned seconds, the measured seconds, and whether the step is closed.
        /// </summary>
        private readonly double[] planned = new double[StepCount];
        private readonly double[] actual = new double[StepCount];
        private readonly bool[] finished = new bool[StepCount];
        /// <summary>
        /// -1 means no step has been reported yet.
        /// </summary>
        private int currentIndex = -1;

        public GarminExportEta(GarminRateStore rates, long toolsBytes, long downloadBytes,
            long pbfBytes, long imgBytes, GarminMapQuality quality, bool mapCached,
            System.Func<DateTime> clock = null)
        {
            this.rates = rates ?? throw new System.ArgumentNullException(nameof(rates));
            now = clock ?? (() => DateTime.UtcNow);
            start = lastUpdate = now();
            this.pbfBytes = pbfBytes;
            this.imgBytes = imgBytes;
            this.quality = quality;
            double gb = pbfBytes / 1e9;
            // Planzeiten je Schritt aus den gelernten Raten.
            planned[0] = toolsBytes > 0 ? toolsBytes / rates.DownloadBytesPerSecond : 0;
            planned[1] = downloadBytes > 0 ? downloadBytes / rates.DownloadBytesPerSecond : 0;
            // Split costs the start-up time plus seconds per decimal GB. For 2 GB at the default
            // rate that is 8 + 2 × 76.92 ≈ 162 s. A cached map needs neither split nor build.
            planned[2] = mapCached ? 0 : JavaStartSeconds + gb * rates.SplitSecondsPerGb;
            planned[3] = mapCached ? 0
                : JavaStartSeconds + gb * rates.BuildSecondsPerGb
                    * GarminSizeEstimator.QualityRatio(quality);
            // Übertragung mit festem Grundaufwand von 3 Sekunden.
            planned[4] = Math.Max(3, imgBytes / rates.TransferBytesPerSecond + 3);
        }

        /// <summary>Die geplanten Sekunden je Schritt.</summary>
        public IReadOnlyList<double> PlannedSeconds => planned;

        /// <summary>Schrittindex einer Exportphase, -1 wenn sie keinem Schritt zählt.</summary>
        public static int IndexOf(GarminExportStage stage)
        {
            switch (stage)
            {
                case GarminExportStage.Tools: return 0;
                case GarminExportStage.Download: return 1;
                case GarminExportStage.Split: return 2;
                case GarminExportStage.Build: return 3;
                case GarminExportStage.Transfer:
                case GarminExportStage.Verify:
                case GarminExportStage.Remove: return 4;
                default: return -1;
            }
        }

        /// <summary>
        /// Stages before the current step are ignored, and a new step closes the current one first.
        /// `Percent` is preferred, then `Bytes`/`TotalBytes`, and for the map download an estimate
        /// from the planned size.
        /// </summary>
        public void Report(GarminExportProgress p)
        {
            int index = IndexOf(p.Stage);
            if (p.Stage == GarminExportStage.Done)
            {
                // Done closes only the running step, and later steps keep their unfinished state.
                FinishCurrent();
                return;
            }
            if (index < 0)
            {
                return;
            }
            if (index != currentIndex)
            {
                if (index < currentIndex)
                {
                    return;  // keine Rückwärtssprünge
                }
                FinishCurrent();
                // Steps that were jumped over are marked finished without a measured time, so they
                // add nothing to the remaining time and teach no rate.
                for (int s = Math.Max(0, currentIndex + 1); s < index; s++)
                {
                    finished[s] = true;
                }
                currentIndex = index;
                stepStart = now();
                lastPercent = null;
                shownPercent = 0;
            }
            // Prozent aus Bytes, beim Download notfalls aus der geplanten Rate.
            double? percent = p.Percent;
            if (!percent.HasValue && p.TotalBytes > 0)
            {
                percent = 100.0 * p.Bytes / p.TotalBytes;
            }
            if (!percent.HasValue && index == 1 && p.Bytes > 0 && planned[1] > 0)
            {
                // `planned[1]` times the download rate gives back `downloadBytes`, so the estimate
                // is bytes received over the planned size, capped at 99 %. For example, 50 MB of
                // 200 MB gives 25 %.
                percent = Math.Min(99, 100.0 * p.Bytes
                    / (planned[1] * rates.DownloadBytesPerSecond));
            }
            // Ein sofort fertiger Build braucht keine Planzeit mehr.
            if (index == 3 && percent >= 100 && (now() - stepStart).TotalSeconds < 1)
            {
                // A build that reports 100 % within its first second was served without real work,
                // so its plan drops out of the remaining time and `FinishCurrent` skips learning
                // from it.
                planned[3] = 0;
            }
            if (percent.HasValue)
            {
                // The stored percentage is clamped to 0–100 and never decreases within a step.
                lastPercent = Math.Max(lastPercent ?? 0, Math.Max(0, Math.Min(100, percent.Value)));
            }
        }

        /// <summary>
        /// Closes the current step at most once and records its wall-clock duration. Only split,
        /// build and transfer have a byte size, so only those steps can update rates. Steps with a
        /// zero plan, such as a cached map, are skipped.
        /// </summary>
        private void FinishCurrent()
        {
            if (currentIndex < 0 || finished[currentIndex])
            {
                // Kein laufender oder bereits abgeschlossener Schritt.
            }
            else
            {
                finished[currentIndex] = true;
                actual[currentIndex] = (now() - stepStart).TotalSeconds;
                long bytes = currentIndex == 2 || currentIndex == 3 ? pbfBytes
                    : currentIndex == 4 ? imgBytes : 0;
                GarminExportStage measured = currentIndex == 2 ? GarminExportStage.Split
                    : currentIndex == 3 ? GarminExportStage.Build
                    : currentIndex == 4 ? GarminExportStage.Transfer
                    : GarminExportStage.Download;
                try
                {
                    if (bytes > 0 && planned[currentIndex] > 0)
                    {
                        // Errors from storing rates are swallowed so that the estimate never
                        // breaks an export.
                        rates.Learn(measured, actual[currentIndex], bytes, quality);
                    }
                }
                catch (System.Exception)
                {
                    // Die gelernten Raten sind Komfort; ein Fehler bricht nichts ab.
                }
            }
        }

        /// <summary>Schliesst den laufenden Schritt ab.</summary>
        public void Complete()
        {
            FinishCurrent();
        }

        /// <summary>
        /// Each call advances the smoothing state, so the display should poll at a steady rate and
        /// not call this for every progress event.
        /// </summary>
        public GarminEtaSnapshot Snapshot()
        {
            DateTime time = now();
            var snapshot = new GarminEtaSnapshot
            {
                Elapsed = time - start,
                Step = Math.Max(1, currentIndex + 1),
                Stage = currentIndex == 0 ? GarminExportStage.Tools
                    : currentIndex == 1 ? GarminExportStage.Download
                    : currentIndex == 2 ? GarminExportStage.Split
                    : currentIndex == 3 ? GarminExportStage.Build
                    : GarminExportStage.Transfer
            };

            double remaining = 0;
            double? stepPercent = null;
            // The running step uses live data, each later unfinished step adds its full plan, and
            // finished steps add nothing.
            for (int s = Math.Max(0, currentIndex); s < StepCount; s++)
            {
                if (finished[s])
                {
                    continue;
                }
                if (s == currentIndex)
                {
                    double spent = (time - stepStart).TotalSeconds;
                    double basis = planned[s];
                    double stepRemaining;
                    // Mit gemeldetem Fortschritt: Hochrechnung und Planrest nach Fortschritt gewichtet.
                    if (lastPercent.HasValue && lastPercent.Value >= 2)
                    {
                        double fraction = lastPercent.Value / 100.0;
                        // This is a linear extrapolation. After 30 s at 25 %, 30 × 0.75 / 0.25
                        // gives 90 s left.
                        double measuredRemaining = spent * (1 - fraction) / fraction;
                        double plannedRemaining = Math.Max(0, basis - spent);
                        // The extrapolation gains weight as progress grows. With a 100 s plan the
                        // example yields 0.25 × 90 + 0.75 × 70 = 75 s.
                        stepRemaining = fraction * measuredRemaining + (1 - fraction) * plannedRemaining;
                        stepPercent = lastPercent;
                    }
                    else
                    {
                        // Ohne Fortschritt: Planrest, mindestens 5 % der Planzeit.
                        stepRemaining = Math.Max(basis * 0.05, basis - spent);
                        // The time-based percentage stops at 95 % and becomes null once the plan
                        // has been exceeded.
                        stepPercent = basis > 0 && spent < basis
                            ? (double?)Math.Min(95, 100.0 * spent / basis) : null;
                    }
                    remaining += stepRemaining;
                }
                else
                {
                    remaining += planned[s];
                }
            }
            // Vor dem ersten Schritt zählt die ganze Planung.
            if (currentIndex < 0)
            {
                // Before any report, the loop above already covered every step, so this only
                // restates the sum of all plans.
                remaining = planned.Sum();
            }
            // Die angezeigte Restzeit läuft ab und nähert sich der Schätzung langsam an.
            double measuredTick = (time - lastUpdate).TotalSeconds;
            lastUpdate = time;
            // The previous value first counts down by the elapsed time, then moves 15 % toward the
            // new estimate. From 100 s with a 1 s tick and an estimate of 80 s: 99 + 0.15 × (80 −
            // 99) = 96.15 s.
            smoothed = smoothed.HasValue
                ? Math.Max(0, smoothed.Value - measuredTick)
                    + 0.15 * (remaining - Math.Max(0, smoothed.Value - measuredTick))
                : remaining;
            snapshot.Remaining = TimeSpan.FromSeconds(Math.Max(0, smoothed.Value));
            snapshot.Total = snapshot.Elapsed + snapshot.Remaining;
            if (stepPercent.HasValue)
            {
                // Der angezeigte Schrittfortschritt fällt nie zurück.
                shownPercent = Math.Max(shownPercent, stepPercent.Value);
                stepPercent = shownPercent;
            }
            snapshot.StepPercent = stepPercent;
            return snapshot;
        }
    }
}
