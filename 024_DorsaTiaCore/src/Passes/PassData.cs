/*
 * Keeps the passes parsed from one GPX stream together with a per-country directory built from
 * them. Load parses at most once under a lock and fills both fields together; until then Passes
 * and Countries return empty collections.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;

namespace DorsaTia.Core.Passes
{
    /// <summary>
    /// Directory entry for a country that appears in at least one loaded pass.
    /// </summary>
    public sealed record PassCountry(string Code, string Name, string Color, int Count);

    /// <summary>
    /// All properties read from one <c>&lt;wpt&gt;</c> element.
    /// Immutable.
    /// </summary>
    public sealed record Pass(
        string Name,
        double Latitude,
        double Longitude,
        int    Elevation,
        string Country,
        string CountryName,
        string CountryColor,
        string Type,
        double Gradient,
        string Surface,
        string Highway,
        string Traffic,
        string Curviness,
        bool   WinterClosed,
        string OsmId
    );

    public sealed class PassDataService
    {
        private readonly object _lock = new();

        // Parsed once
        private IReadOnlyList<Pass>? _passes;
        private IReadOnlyDictionary<string, PassCountry>? _countries;
        public bool IsLoaded => _passes != null;
        public IReadOnlyList<Pass> Passes =>
            _passes ?? Array.Empty<Pass>();

        /// <summary>
        /// Before loading, each read returns a new empty dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, PassCountry> Countries =>
            _countries ?? new Dictionary<string, PassCountry>();
        public void Load(Stream gpxStream)
        {
            lock (_lock)
            {
                // Later calls return without reading the stream; if parsing throws, _passes stays
                // null and a later call parses again.
                if (_passes != null)      // already loaded → no parsing
                    return;

                var passes = PassGpxParser.Parse(gpxStream);

                _passes = passes;
                _countries = BuildCountryDirectory(passes);
            }
        }

        /// <summary>
        /// Counts passes per country code. Name and color come from the first pass seen with a
        /// code, and later ones only raise Count, so passes AT, AT, CH give AT with 2 and CH with
        /// 1.
        /// </summary>
        private static IReadOnlyDictionary<string, PassCountry> BuildCountryDirectory(
    IReadOnlyList<Pass> passes)
        {
            // Ordinal comparison keeps codes that differ only in case as separate entries.
            var map = new Dictionary<string, PassCountry>(StringComparer.Ordinal);

            foreach (var pass in passes)
            {
                // Passes with no country code are left out of the directory.
                if (string.IsNullOrEmpty(pass.Country))
                    continue;

                if (map.TryGetValue(pass.Country, out var existing))
                {
                    map[pass.Country] = existing with
                    {
                        Count = existing.Count + 1
                    };
                }
                else
                {
                    map[pass.Country] = new PassCountry(
                        pass.Country,
                        pass.CountryName,
                        pass.CountryColor,
                        1);
                }
            }

            return map;
        }

    }
}
