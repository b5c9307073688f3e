/*
 * Decides for each pass whether it meets a set of user filters, and can copy itself. Matches
 * checks country, elevation range, surface, traffic, curviness, type, winter state and minimum
 * gradient in turn. It returns false at the first check that fails. The sets built here compare
 * ignoring case, so "Asphalt" matches "asphalt".
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Passes;

namespace DorsaTia.Offline.Passes
{
    /// <summary>
    /// Filter fuer den Pass-Bestand.
    ///
    /// Die Listen halten die AKTIV erlaubten Werte (Whitelist-Semantik):
    /// ein Feld gilt genau dann, wenn sein Wert in der Liste
    /// steht. Leere Länder-Liste = keines.
    ///
    /// Slider: Gradient (Minimum) und Höhe (Bereich). Unbekannt-Werte
    /// (z. B. traffic == "") stehen in keiner Liste und fallen damit
    /// aus dem jeweiligen Filter.
    /// </summary>
    public sealed class PassFilter
    {
        /// <summary>
        /// The defaults let every listed value through: elevation 0 to 3000 inclusive, winter state
        /// ignored, no gradient minimum, and Countries null for every country.
        /// </summary>
        public PassFilter()
        {
            ElevMax = 3000;
            Winter = WinterFilter.All;
            Surfaces = new HashSet<string>(
                new[] { "asphalt", "gravel", "unpaved" },
                StringComparer.OrdinalIgnoreCase);
            Traffic = new HashSet<string>(
                new[]
                {
                    "off_road", "very_low", "low",
                    "medium", "high", "very_high"
                },
                StringComparer.OrdinalIgnoreCase);
            Curviness = new HashSet<string>(
                new[] { "low", "medium", "high" },
                StringComparer.OrdinalIgnoreCase);
            Types = new HashSet<string>(
                new[] { "Pass", "Wasserscheide", "Knackpunkt" },
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Länder; null = alle.</summary>
        public HashSet<string> Countries { get; set; }

        public int ElevMin { get; set; }

        public int ElevMax { get; set; }

        public HashSet<string> Surfaces { get; set; }

        public HashSet<string> Traffic { get; set; }

        public HashSet<string> Curviness { get; set; }

        public HashSet<string> Types { get; set; }

        public WinterFilter Winter { get; set; }

        public int GradMin { get; set; }

        public bool Matches(Pass pass)
        {
            if (pass == null)
            {
                return false;
            }

            // Countries compares with whatever comparer the caller's set was built with; only
            // Clone makes it case-insensitive.
            if (Countries != null && !Countries.Contains(pass.Country))
            {
                return false;
            }

            // Both bounds are inclusive: with the defaults a pass at 3000 matches and one at 3001
            // does not.
            if (pass.Elevation < ElevMin || pass.Elevation > ElevMax)
            {
                return false;
            }

            if (!Surfaces.Contains(pass.Surface))
            {
                return false;
            }

            if (!Traffic.Contains(pass.Traffic))
            {
                return false;
            }

            if (!Curviness.Contains(pass.Curviness))
            {
                return false;
            }

            if (!Types.Contains(pass.Type))
            {
                return false;
            }

            // Any value other than Open or Closed, such as All, skips both winter checks.
            if (Winter == WinterFilter.Open && pass.WinterClosed)
            {
                return false;
            }

            if (Winter == WinterFilter.Closed && !pass.WinterClosed)
            {
                return false;
            }

            // The double gradient is compared with the int minimum: with GradMin 8, a pass at 7.9
            // fails and one at 8.0 matches.
            if (pass.Gradient < GradMin)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every set is copied into a new case-insensitive set, so editing the clone's sets leaves
        /// this filter unchanged. A null Countries stays null.
        /// </summary>
        public PassFilter Clone()
        {
            return new PassFilter
            {
                Countries = Countries == null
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
}
