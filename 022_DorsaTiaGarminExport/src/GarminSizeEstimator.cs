using System;

namespace DorsaTia.GarminExport;

public sealed class GarminSizeEstimate
{
    /// <summary>
    /// A null size always gives Unknown, whatever kind is passed in.
    /// </summary>
    public GarminSizeEstimate(long? bytes, GarminSizeKind kind) { Bytes = bytes; Kind = bytes == null ? GarminSizeKind.Unknown : kind; }
    public long? Bytes { get; }
    public GarminSizeKind Kind { get; }
    /// <summary>
    /// Only a cached map counts as exact. Every computed value is an estimate.
    /// </summary>
    public bool IsExact => Kind == GarminSizeKind.Cached;
    public static readonly GarminSizeEstimate Unknown = new GarminSizeEstimate(null, GarminSizeKind.Unknown);
}

/// <summary>
/// Schaetzung der Kartendatei je Region aus der Groesse der OSM-Datei oder der Offline-Karte,
/// skaliert nach der gewaehlten Siebung.
/// </summary>
public static class GarminSizeEstimator
{
    /// <summary>Kartendatei je Byte der OSM-pbf-Datei (Standard-Siebung).</summary>
    public const double StandardPerPbfByte = 0.55;
    /// <summary>Kartendatei je Byte der Offline-Karte (Standard-Siebung).</summary>
    public const double StandardPerOfflineMapByte = 1.3;

    /// <summary>Faktor der kompakten Siebung gegenueber Standard.</summary>
    public const double CompactRatio = 0.9;

    /// <summary>Faktor der detaillierten Siebung gegenueber Standard.</summary>
    public const double DetailedRatio = 1.30;

    public static double QualityRatio(GarminMapQuality quality)
    {
        switch (quality)
        {
            case GarminMapQuality.Compact: return CompactRatio;
            case GarminMapQuality.Detailed: return DetailedRatio;
            default: return 1.0;
        }
    }

    /// <summary>
    /// Negative sizes count as 0 and the result rounds up. For example, 1,000,000 pbf bytes at
    /// Detailed give 1,000,000 × 0.55 × 1.3 = 715,000.
    /// </summary>
    public static long FromPbf(long pbfBytes, GarminMapQuality quality)
        => (long)Math.Ceiling(Math.Max(0, pbfBytes) * StandardPerPbfByte * QualityRatio(quality));

    public static long FromOfflineMap(long offlineMapBytes, GarminMapQuality quality)
        => (long)Math.Ceiling(Math.Max(0, offlineMapBytes) * StandardPerOfflineMapByte * QualityRatio(quality));

    /// <summary>Schaetzung je Region: Laender ohne Zuschnitt nehmen den OSM-Anteil, sonst zaehlt
    /// die Offline-Groesse, ersatzweise wieder die OSM-Groesse; ohne Groesse "nicht bekannt".</summary>
    public static GarminSizeEstimate Estimate(GarminRegionSource source, long? pbfBytes, long? offlineMapBytes, GarminMapQuality quality)
    {
        if (source == null) { throw new ArgumentNullException(nameof(source)); }
        // Laender ganz ("crop=no") nehmen den OSM-Anteil.
        if (!source.CropToBounds && pbfBytes is { } p && p > 0)
        {
            return new GarminSizeEstimate(FromPbf(p, quality), GarminSizeKind.EstimatedFromOsm);
        }
        if (offlineMapBytes is { } a && a > 0)
        {
            return new GarminSizeEstimate(FromOfflineMap(a, quality), GarminSizeKind.EstimatedFromOfflineMap);
        }
        // A size of 0 or less counts as missing, the same as null.
        if (pbfBytes is { } q && q > 0)
        {
            return new GarminSizeEstimate(FromPbf(q, quality), GarminSizeKind.EstimatedFromOsm);
        }
        return GarminSizeEstimate.Unknown;
    }
}
