using System;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps;

/// <summary>
/// The disk-cache naming rules for the Curvy Roads overlay. Extractions must be discarded when
/// the source pack changes identity (size or mtime) or the tile styling changes - otherwise an
/// updated pack would keep serving the tiles extracted from the old one.
/// </summary>
public static class CurvyOverlayCacheKey
{
    /// <summary>Every Curvy entry's directory name starts with this (so they can be recognized later).</summary>
    public const string Prefix = "curvy-";

    /// <summary>
    /// The pack identity stamp: file length and last-write ticks in hex, so a rewritten pack
    /// changes the stamp and stale extracted tiles are never reused.
    /// </summary>
    public static string PackStamp(long fileLengthBytes, DateTime lastWriteUtc)
        => FormattableString.Invariant($"{fileLengthBytes:x}-{lastWriteUtc.Ticks:x}");

    /// <summary>
    /// The per-pack directory name prefix the prune retains: <c>curvy-v{styleVersion}-{packStamp}-</c>
    /// followed by the tier key.
    /// </summary>
    public static string DataPrefix(int styleVersion, string packStamp)
        => FormattableString.Invariant($"{Prefix}v{styleVersion}-{packStamp}-");

    /// <summary>
    /// The disk-cache directory name of the extraction for this pack and tier selection:
    /// <c>curvy-v{styleVersion}-{packStamp}-{tierKey}</c>.
    /// </summary>
    public static string FolderName(int styleVersion, string packStamp, CurvyTierSelection tiers)
        => DataPrefix(styleVersion, packStamp) + tiers.Key;

    /// <summary>
    /// True when <paramref name="folderName"/> is a Curvy extraction recorded for any
    /// other pack (different size/mtime) or styling version.
    /// </summary>
    public static bool IsObsolete(string folderName, int styleVersion, string packStamp)
    {
        // An empty name is never treated as obsolete, so pruning leaves it alone.
        if (string.IsNullOrEmpty(folderName))
        {
            return false;
        }
        var span = folderName.AsSpan();
        // Example: with style 3 and stamp "1f4-8d9a", "curvy-v3-1f4-8d9a-t12" is kept while
        // "curvy-v2-1f4-8d9a-t12" is obsolete. Names without the "curvy-" prefix are never
        // obsolete, so other cache entries survive the prune.
        return span.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)
               && !span.StartsWith(DataPrefix(styleVersion, packStamp), StringComparison.OrdinalIgnoreCase);
    }
}
