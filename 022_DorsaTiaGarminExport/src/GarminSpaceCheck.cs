using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// Platzbedarf einer Auswahl von Karten auf einem Speicher, gerechnet wie die Uebertragung
/// (<see cref="GarminExportService"/>): ersetzte Karten geben ihren Platz frei, und
/// <see cref="GarminExportService.SpaceReserve"/> muss frei bleiben.
/// </summary>
public static class GarminSpaceCheck
{
    public sealed class Result
    {
        internal Result(long totalBytes, long replacedBytes, bool hasUnknown, long requiredBytes, long? freeBytes)
        {
            TotalBytes = totalBytes;
            ReplacedBytes = replacedBytes;
            HasUnknown = hasUnknown;
            RequiredBytes = requiredBytes;
            FreeBytes = freeBytes;
        }

        /// <summary>Summe der bekannten Kartengroessen.</summary>
        public long TotalBytes { get; }

        /// <summary>Summe der Karten auf dem Speicher, die ersetzt werden.</summary>
        public long ReplacedBytes { get; }

        /// <summary>Mindestens eine Karte ohne bekannte Groesse; sie zaehlt mit 0.</summary>
        public bool HasUnknown { get; }

        /// <summary>Freier Platz, den die Uebertragung verlangt: Zuwachs plus Reserve.</summary>
        public long RequiredBytes { get; }

        /// <summary>Freier Platz des Speichers; <c>null</c>, wenn er ihn nicht meldet.</summary>
        public long? FreeBytes { get; }

        /// <summary>Passt; bei unbekanntem freiem Platz wie bei der Uebertragung immer true.</summary>
        public bool Fits => FreeBytes == null || FreeBytes.Value >= RequiredBytes;
    }

    /// <summary>
    /// Je Karte die geschaetzte Groesse (null = unbekannt) und die Groesse der Datei, die sie
    /// ersetzt (0 = keine). Beispiel: 500 MB neu, 300 MB ersetzt, Reserve 16 MiB:
    /// benoetigt 200 MB + 16 MiB.
    /// </summary>
    public static Result Check(IEnumerable<(long? Bytes, long ReplacedBytes)> maps, long? freeBytes)
    {
        long total = 0, replaced = 0;
        bool unknown = false;
        foreach (var (bytes, replacedBytes) in maps)
        {
            if (bytes is { } b && b > 0) total += b;
            else if (bytes == null) unknown = true;
            replaced += Math.Max(0, replacedBytes);
        }
        // A net shrink frees space but never lowers the reserve that must stay free.
        long required = Math.Max(0, total - replaced) + GarminExportService.SpaceReserve;
        return new Result(total, replaced, unknown, required, freeBytes);
    }
}
