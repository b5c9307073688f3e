/*
 * Keeps learned throughput rates for split, build, transfer and download in a key=value text file.
 * Bad lines and unreadable files fall back to built-in defaults. `Learn` checks a measurement,
 * clamps it to a band around the default, averages it with the stored value and writes the whole
 * file again. The properties always return a positive value, either learned or default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Aus früheren Läufen gelernte Raten der Exportphasen.
    /// Neue Messungen werden mit 0,5 geglättet und auf das 1/20- bis 20-fache
    /// der Annahme begrenzt. Fehlende oder fehlerhafte Daten führen auf
    /// die Grundannahmen zurück.
    /// </summary>
    public sealed class GarminRateStore
    {
        // Standardsätze (Annahmen, keine Messung)
        public const double DefaultSplitSecondsPerGb = 76.92307692307693;
        /// <summary>
        /// Split and build are in seconds per decimal gigabyte, transfer and download in bytes per
        /// second.
        /// </summary>
        public const double DefaultBuildSecondsPerGb = 102.56410256410257;
        public const double DefaultTransferBytesPerSecond = 13320192.0;

        /// <summary>Annahme ohne Messung, 3,7 MiB/s.</summary>
        public const double DefaultDownloadBytesPerSecond = 3879731.2;

        /// <summary>
        /// A null path turns the store into memory only: values can still be learned, but they are
        /// never written.
        /// </summary>
        private readonly string file;
        private readonly Dictionary<string, double> values =
            new Dictionary<string, double>(StringComparer.Ordinal);

        /// <summary>Liest eine Datei im Zeilenformat Schlüssel=Wert, fehlertolerant.</summary>
        public GarminRateStore(string file)
        {
            this.file = string.IsNullOrWhiteSpace(file) ? null : file;
            try
            {
                if (file != null && System.IO.File.Exists(file))
                {
                    foreach (var line in System.IO.File.ReadAllLines(file))
                    {
                        int cut = line.IndexOf('=');
                        // A line is kept only if it has a non-empty key before the first '=' and a
                        // positive, finite number after it in invariant format. NaN fails the `>
                        // 0` test. If a key appears twice, the later line wins.
                        if (cut > 0
                            && double.TryParse(line.Substring(cut + 1),
                                NumberStyles.Float,
                                CultureInfo.InvariantCulture, out double value)
                            && value > 0 && !double.IsInfinity(value))
                        {
                            values[line.Substring(0, cut).Trim()] = value;
                        }
                    }
                }
            }
            catch (IOException)
            {
                // Annahmen gelten.
            }
            catch (UnauthorizedAccessException)
            {
                // Annahmen gelten.
            }
        }

        public double SplitSecondsPerGb => Get("split", DefaultSplitSecondsPerGb);
        public double BuildSecondsPerGb => Get("build", DefaultBuildSecondsPerGb);
        public double TransferBytesPerSecond => Get("transfer", DefaultTransferBytesPerSecond);
        public double DownloadBytesPerSecond => Get("download", DefaultDownloadBytesPerSecond);

        private double Get(string key, double fallback) =>
            values.TryGetValue(key, out double value) ? value : fallback;

        /// <summary>Gemessene Phase; geht geglättet in die gespeicherten Raten ein.</summary>
        public void Learn(GarminExportStage stage, double seconds, long bytes,
            GarminMapQuality quality)
        {
            // Zu kurze oder zu kleine Messungen sind nicht aussagekräftig.
            if (seconds < 2 || bytes < 1024 * 1024)
            {
                return;
            }
            double gb = bytes / 1e9;
            switch (stage)
            {
                case GarminExportStage.Split:
                    Blend("split", seconds / gb, DefaultSplitSecondsPerGb);
                    break;
                case GarminExportStage.Build:
                    // Auf die Kartenqualität normiert.
                    Blend("build", seconds / gb / GarminSizeEstimator.QualityRatio(quality),
                        DefaultBuildSecondsPerGb);
                    break;
                case GarminExportStage.Transfer:
                    Blend("transfer", bytes / seconds, DefaultTransferBytesPerSecond);
                    break;
                case GarminExportStage.Tools:
                case GarminExportStage.Download:
                    // Werkzeug- und Kartendownload teilen sich eine Rate.
                    Blend("download", bytes / seconds, DefaultDownloadBytesPerSecond);
                    break;
                default:
                    return;
            }
            // The file is written again after every accepted measurement.
            Save();
        }

        private void Blend(string key, double measured, double fallback)
        {
            // The measurement is clamped to 1/20 to 20 times the default. For split, 2000 s/GB
            // becomes 1538.46 before averaging.
            measured = Math.Max(fallback / 20.0, Math.Min(fallback * 20.0, measured));
            // The first measurement is taken as it is, and each later one moves the stored value
            // halfway toward it.
            values[key] = values.TryGetValue(key, out double old)
                ? 0.5 * old + 0.5 * measured : measured;
        }

        /// <summary>
        /// Keys are written in ordinal order and values in round-trip "R" format, so reading the
        /// file back restores the exact doubles. Write failures are ignored, and the values stay in
        /// memory.
        /// </summary>
        private void Save()
        {
            if (file == null)
            {
                return;
            }
            try
            {
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
                System.IO.File.WriteAllLines(file,
                    values.OrderBy(k => k.Key, StringComparer.Ordinal)
                        .Select(k => k.Key + "=" + k.Value.ToString("R",
                            CultureInfo.InvariantCulture)));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentException)
            {
            }
        }
    }
}
