using System.Globalization;

namespace CalleLin.Core.Maps;

/// <summary>
/// Bündelt die UI-Auswahl für Kurvenfahrspaß (Curvy Roads) in einem einzelnen Value-Type.
///
/// Interpretation:
/// - Tier 1: herausragende Kurvenstrecken
/// - Tier 2: besonders reizvolle Kurvenstrecken
/// - Tier 3: reizvolle Kurvenstrecken
/// </summary>
public readonly record struct CurvyTierSelection(bool Tier1, bool Tier2, bool Tier3)
{
    /// <summary>Alle Tiers ausgewählt.</summary>
    public static readonly CurvyTierSelection All = new(true, true, true);

    /// <summary>Keine Tiers ausgewählt.</summary>
    public static readonly CurvyTierSelection None = new(false, false, false);

    /// <summary>
    /// False only for None; Key relies on it to emit "t0".
    /// </summary>
    public bool IsAnyEnabled => Tier1 || Tier2 || Tier3;

    /// <summary>
    /// Also the fallback for ranks outside 1..3, so an unparsable tier passes only when all tiers
    /// are selected.
    /// </summary>
    public bool IsAll => Tier1 && Tier2 && Tier3;

    /// <summary>
    /// Prüft, ob ein gegebener Tier-Rang (1..3) ausgewählt ist.
    ///
    /// Falls <paramref name="tierRank"/> nicht im Bereich 1..3 liegt, fällt es auf "IsAll" zurück.
    /// </summary>
    public bool Includes(int tierRank) => tierRank switch
    {
        1 => Tier1,
        2 => Tier2,
        3 => Tier3,
        _ => IsAll
    };

    /// <summary>
    /// Prüft, ob der Tier-Wert (string aus GeoJSON-Properties) ausgewählt ist.
    /// </summary>
    /// <param name="tier">string (z.B. "1").</param>
    public bool Includes(string tier) => Includes(ParseRank(tier));

    /// <summary>
    /// Liefert den numerischen Tier-Rang, bei nicht lesbarem Wert 0.
    /// </summary>
    /// <param name="tier">Tier-Wert als string.</param>
    public static int ParseRank(string tier)
    {
        // Null, empty, or non-numeric input gives 0, which Includes treats as out of range.
        return int.TryParse(tier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var t) ? t : 0;
    }

    /// <summary>
    /// Serialisierbarer Schlüssel für die Auswahl.
    ///
    /// Format: "t1", "t2", "t3", "t12", "t123", ... und "t0" für none.
    /// </summary>
    public string Key
    {
        get
        {
            if (!IsAnyEnabled)
            {
                return "t0";
            }

            // Worst case: "123" + prefix 't' => max 4 Zeichen.
            Span<char> buffer = stackalloc char[4];
            var length = 0;
            buffer[length++] = 't';

            if (Tier1)
            {
                buffer[length++] = '1';
            }

            if (Tier2)
            {
                buffer[length++] = '2';
            }

            if (Tier3)
            {
                buffer[length++] = '3';
            }

            // Example: Tier1 and Tier3 give "t13"; the order is always 1, 2, 3, so equal
            // selections give equal keys.
            return new string(buffer[..length]);
        }
    }
}
