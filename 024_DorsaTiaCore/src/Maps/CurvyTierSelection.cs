/*
 * Holds which curvy-road tiers (1–3) and scenic ranks (top, good) a filter shows, answers
 * membership checks and builds a short key for the selection. String tiers go through ParseRank
 * into Includes(int).
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace DorsaTia.Core.Maps;

public readonly record struct CurvyTierSelection(bool Tier1, bool Tier2, bool Tier3, bool ScenicTop = true, bool ScenicGood = false)
{
    /// <summary>
    /// All leaves ScenicGood off, so IsAllDisplay is false for it; only AllDisplay sets all five
    /// flags.
    /// </summary>
    public static readonly CurvyTierSelection All = new(true, true, true, true, false);
    public static readonly CurvyTierSelection AllDisplay = new(true, true, true, true, true);
    public static readonly CurvyTierSelection None = new(false, false, false, false, false);

    public bool IsAnyEnabled => Tier1 || Tier2 || Tier3;
    public bool IsAll => Tier1 && Tier2 && Tier3;
    public bool IsAnyDisplayEnabled => IsAnyEnabled || ScenicTop || ScenicGood;
    public bool IsAllDisplay => IsAll && ScenicTop && ScenicGood;

    /// <summary>Ob ein Landschaftsbild-Rang in der Auswahl ist.</summary>
    /// <param name="rank">2 = ScenicTop, 1 = ScenicGood; jeder andere Rang ist nicht enthalten.</param>
    public bool IncludesRank(int rank) => rank switch
    {
        1 => ScenicGood,
        2 => ScenicTop,
        _ => false,
    };

    /// <summary>
    /// Any other rank, including the 0 from a failed parse, counts only when all three tiers are
    /// on.
    /// </summary>
    public bool Includes(int tierRank) => tierRank switch
    {
        1 => Tier1,
        2 => Tier2,
        3 => Tier3,
        _ => IsAll,
    };

    public bool Includes(string? tier)
    {
        return Includes(ParseRank(tier));
    }

    public static int ParseRank(string? tier)
    {
        // Null, empty or non-numeric input yields 0; surrounding whitespace is allowed by
        // NumberStyles.Integer.
        return int.TryParse(tier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var rank) ? rank : 0;
    }

    [SuppressMessage("Design", "MA0016", Justification = "Stable display attribute for this existing tier-selection record.")]
    public string Key
    {
        get
        {
            // Seven chars fit the longest key, which is six chars, because '0' appears only when
            // no digit does. Tier1, Tier3 and ScenicTop give "t13S"; None gives "t0".
            Span<char> c = stackalloc char[7];
            int n = 0;
            c[n++] = 't';
            if (Tier1) c[n++] = '1';
            if (Tier2) c[n++] = '2';
            if (Tier3) c[n++] = '3';
            if (!IsAnyEnabled) c[n++] = '0';   // Kurven-Stufen alle aus – tkey bleibt aber unterscheidbar.
            if (ScenicTop) c[n++] = 'S';
            if (ScenicGood) c[n++] = 'G';
            return new string(c[..n]);
        }
    }
}
