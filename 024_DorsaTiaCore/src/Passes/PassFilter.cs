/*
 * Holds the criteria a user picks for passes and tests each pass against all of them in Matches;
 * Clone gives a copy whose sets can be changed without touching this one.
 */
namespace DorsaTia.Core.Passes
{
    public sealed class PassFilter
    {
        /// <summary>Null = all countries; otherwise a set of ISO codes to show.</summary>
        public HashSet<string>? Countries { get; set; }

        /// <summary>
        /// Both elevation bounds are inclusive, so with the defaults a 3000 m pass shows and a 3001
        /// m pass does not.
        /// </summary>
        public int ElevMin { get; set; } = 0;
        public int ElevMax { get; set; } = 3000;

        /// <summary>
        /// A pass whose value is missing from a set, including an empty string, is rejected, so
        /// clearing a set hides every pass.
        /// </summary>
        public HashSet<string> Surfaces { get; set; } =
            new(StringComparer.OrdinalIgnoreCase) { "asphalt", "gravel", "unpaved" };

        public HashSet<string> Traffic { get; set; } =
            new(StringComparer.OrdinalIgnoreCase) { "off_road", "very_low", "low", "medium", "high", "very_high" };

        public HashSet<string> Curviness { get; set; } =
            new(StringComparer.OrdinalIgnoreCase) { "low", "medium", "high" };

        public HashSet<string> Types { get; set; } =
            new(StringComparer.OrdinalIgnoreCase) { "Pass", "Wasserscheide", "Knackpunkt" };

        /// <summary>
        /// Only Open and Closed narrow the result; any other value lets every pass through.
        /// </summary>
        public WinterFilter Winter { get; set; }

        /// <summary>
        /// Passes with a negative gradient fail even at the default of zero.
        /// </summary>
        public int GradMin { get; set; } = 0;

        // ── Combined predicate (pure function) ───────────────────────────────

        public bool Matches(Pass p)
        {
            // Country lookups follow the set's own comparer; clones always use a case-insensitive
            // one.
            if (Countries is not null && !Countries.Contains(p.Country)) return false;
            if (p.Elevation < ElevMin || p.Elevation > ElevMax) return false;
            if (!Surfaces.Contains(p.Surface)) return false;
            if (!Traffic.Contains(p.Traffic)) return false;
            if (!Curviness.Contains(p.Curviness)) return false;
            if (!Types.Contains(p.Type)) return false;
            if (Winter == WinterFilter.Open && p.WinterClosed) return false;
            if (Winter == WinterFilter.Closed && !p.WinterClosed) return false;
            if (p.Gradient < GradMin) return false;
            return true;
        }

        /// <summary>Deep copy.</summary>
        public PassFilter Clone() => new()
        {
            Countries = Countries is null
                ? null
                : new HashSet<string>(Countries, StringComparer.OrdinalIgnoreCase),
            ElevMin = ElevMin,
            ElevMax = ElevMax,
            Surfaces = new HashSet<string>(Surfaces, StringComparer.OrdinalIgnoreCase),
            Traffic = new HashSet<string>(Traffic, StringComparer.OrdinalIgnoreCase),
            Curviness = new HashSet<string>(Curviness, StringComparer.OrdinalIgnoreCase),
            Types = new HashSet<string>(Types, StringComparer.OrdinalIgnoreCase),
            Winter = Winter,
            GradMin = GradMin
        };
    }
}
