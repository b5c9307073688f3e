using System;
using System.Collections.Generic;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// The public face of how an app draws its map, in the same vocabulary TDM 2.3 settled: a provider, a
    /// variant of it, and the app's native key for it. Each app keeps its own native key for how it draws
    /// the map; the provider and variant are what joins the producers, and the file keeps what the app
    /// calls it by its own record. This is the seam's BOUNDARY: within an app's own files it writes the
    /// native fields untouched, which is what makes those round trips exact.
    /// </summary>
    public class TdmMapReference
    {
        /// <summary>
        /// The native key per app ("TDM", "TD8", "TDP", "GSR"): whatever the app last read or wrote, kept so
        /// a map the seam does not know survives the round trip by name.
        /// </summary>
        public Dictionary<string, string> NativeKeys { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>TdmMapCatalog's Provider* vocabulary (Here, Azure, ...).</summary>
        public string Provider { get; set; }

        /// <summary>TdmMapCatalog's Variant* vocabulary (Road, Satellite, ...).</summary>
        public string Variant { get; set; }

        /// <summary>
        /// The map's name as the app shows it (GSR user-map NAME, TDM map-key name, TD8 MapName) - stays
        /// verbatim on the line it came from, so round trips are byte-exact.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A reference with only an empty NativeKeys dictionary still counts as empty. Merge relies
        /// on this to ignore it.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Provider) && string.IsNullOrEmpty(Variant) && string.IsNullOrEmpty(Name) && (NativeKeys == null || NativeKeys.Count == 0); }
        }

        /// <summary>
        /// Folds the map state an app lengthens over the file into the loaded reference (c-cpa.186), the
        /// way the notes and the writable route do: the file's classification is the base and the app's
        /// own state fills where it has none. Where the map WAS changed, the app's state wins outright -
        /// "the app overrides" spoken out - unless it names the same map the file did (its own native key,
        /// b-cpa.34 item 4 - the descriptive name alongside the key is never evidence for another
        /// provider): then the file's provider and variant are used as given, and the native keys of
        /// both are kept, the app's winning per app.
        /// </summary>
        public static TdmMapReference Merge(TdmMapReference existing, TdmMapReference own, bool mapChangedByUser)
        {
            // If only one side has content, that side is returned as is, not as a copy.
            if (own == null || own.IsEmpty) { return existing; }
            if (existing == null || existing.IsEmpty) { return own; }
            // If the user changed the map and no native key matches, the app's reference replaces
            // the file's entirely, including its provider, variant, name and keys.
            if (mapChangedByUser && !IsSameMapAs(existing, own)) { return own; }

            // From here on, the file's provider, variant and name are used, and the app's values
            // only fill fields the file leaves empty.
            TdmMapReference merged = new TdmMapReference
            {
                Provider = string.IsNullOrEmpty(existing.Provider) ? own.Provider : existing.Provider,
                Variant = string.IsNullOrEmpty(existing.Variant) ? own.Variant : existing.Variant,
                Name = string.IsNullOrEmpty(existing.Name) ? own.Name : existing.Name
            };
            if (existing.NativeKeys != null)
            {
                foreach (KeyValuePair<string, string> pair in existing.NativeKeys)
                {
                    if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                    {
                        merged.NativeKeys[pair.Key] = pair.Value;
                    }
                }
            }
            // The app's keys are copied after the file's, so for each app present in both, the
            // app's key overwrites the file's.
            if (own.NativeKeys != null)
            {
                foreach (KeyValuePair<string, string> pair in own.NativeKeys)
                {
                    if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                    {
                        merged.NativeKeys[pair.Key] = pair.Value;
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// b-cpa.34 item 4: the app names its own map by its own key, so the same map is one whose
        /// native key for some app equals the file's key for that app (case-insensitive, trimmed) -
        /// the descriptive name beside the key is never evidence.
        /// </summary>
        private static bool IsSameMapAs(TdmMapReference existing, TdmMapReference own)
        {
            // If either side has no key dictionary, the two are never the same map. Matching on
            // provider, variant or Name alone is not done.
            if (existing.NativeKeys == null || own.NativeKeys == null) { return false; }
            foreach (KeyValuePair<string, string> pair in own.NativeKeys)
            {
                if (string.IsNullOrEmpty(pair.Key) || string.IsNullOrEmpty(pair.Value)) { continue; }
                string theirs;
                if (existing.NativeKeys.TryGetValue(pair.Key, out theirs)
                    && !string.IsNullOrEmpty(theirs)
                    && string.Equals(theirs.Trim(), pair.Value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
