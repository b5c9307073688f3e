using System;
using System.Collections.Generic;
using System.IO;

namespace DorsaTia.Offline.Passes
{
    /// <summary>
    /// Haelt den Pass-Bestand geladen und haengt die Countries-Tabelle
    /// dran: die kommt nicht aus der GPX, sondern wird beim Laden aus
    /// dem Gesamtbestand gebildet.
    ///
    /// Load laedt genau einmal, weitere Aufrufe ignoriert es still.
    /// </summary>
    public sealed class PassDataService
    {
        /// <summary>
        /// Guards the one-time load. The getters read without it, but passes and countries are set
        /// together inside Load.
        /// </summary>
        private readonly object gate = new object();
        private IReadOnlyList<Pass> passes;
        private IReadOnlyDictionary<string, PassCountry> countries;

        public bool IsLoaded
        {
            get { return passes != null; }
        }

        public IReadOnlyList<Pass> Passes
        {
            // Before loading, callers get an empty list rather than null.
            get { return passes ?? new Pass[0]; }
        }

        public IReadOnlyDictionary<string, PassCountry> Countries
        {
            get
            {
                return countries ?? new Dictionary<string, PassCountry>();
            }
        }

        /// <summary>
        /// Liest die passes.gpx ueber einen Stream ein.
        /// </summary>
        public void Load(Stream gpxStream)
        {
            lock (gate)
            {
                // A second Load is ignored and the first data set stays in place.
                if (passes != null)
                {
                    return;
                }

                IReadOnlyList<Pass> parsed = PassGpxParser.Parse(gpxStream);
                // Countries is built from the same parsed list, so counts always match Passes.
                this.passes = parsed;
                this.countries = BuildCountryDirectory(parsed);
            }
        }

        /// <summary>
        /// Liest das Land-Verzeichnis aus dem Gesamtbestand: jeder
        /// vorkommende Iso-Code erscheint genau einmal, Count kommt
        /// aus der Aggregation aller dort gelisteten Paesse.
        /// </summary>
        private static IReadOnlyDictionary<string, PassCountry> BuildCountryDirectory(
            IReadOnlyList<Pass> source)
        {
            var result = new Dictionary<string, PassCountry>(StringComparer.Ordinal);

            foreach (Pass p in source)
            {
                // Passes without a country code are left out of the directory but stay in Passes.
                if (string.IsNullOrEmpty(p.Country))
                {
                    continue;
                }

                PassCountry existing;
                if (result.TryGetValue(p.Country, out existing))
                {
                    existing.Count++;
                }
                else
                {
                    result[p.Country] = new PassCountry(
                        p.Country, p.CountryName, p.CountryColor, 1);
                }
            }

            return result;
        }
    }
}
