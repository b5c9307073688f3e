namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// A waypoint's own marker (m-tdm-poi-data): a TDM-side concept - GSR has no waypoint category or
    /// icon (m-gsr-poi-data), and TD8/TD9 category and icon ids name no shared artwork (they read as TD8's
    /// own map 17 and TD9's own symIcons, a-tdm-poi-data). It rides as this sidecar so a TDM round trip
    /// keeps it BY CONSTRUCTION - the GPX sidecar's approach, beside parseWpt's own metadata channel where
    /// that holds them (TD9: ET_PO, SYM, SYMBAREF, ET_PO2, and GPX-decoder extensions). Nothing here routes,
    /// renders, or encodes any of it: the writer decides what rides as native bytes and what rides as text
    /// - an emoji is never native ET_PO text on this stack (c-cpa.101) - so these values hold language-
    /// neutral KEYS, never shipped text or display names (map-app-values.md).
    /// </summary>
    public class TdmPoiData
    {
        /// <summary>The app's own waypoint id, when the source had one worth keeping (a GSR <Id>).</summary>
        public string Id { get; set; }

        /// <summary>
        /// The waypoint type as the source named it: a GSR <Category>, a TD8 waypoint-item-type id, or
        /// a TD9 ET_PO category (<c>e*</c>, a letter plus an id - see the category rule). A stable
        /// identity, not a translated label and not a picked index - values a user menu may be reordered between app versions (map-app-values.md)
        /// are named by {@link SymbolRef} instead. A CANONICAL NAME from the cataloguing CSVs that IS
        /// pinned cross-language shape (TD9's categories-for-POIs CSV: TD9 writes it into ET_PO and
        /// parses it back literally; docs/d9-native-poi-markers.md) carries some keys in snake_case
        /// where the app's other names are camelCase ("drinking_water", "cycling_park"); the seam is
        /// otherwise value-agnostic and never splits on case.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The displayed marker, when the source's own word is stable in EVERY language it is pinned
        /// with (map-app-values.md: TD9/TD8 shipped text rule). GSR writes the symbol name into
        /// <Symbol>, and that is the value that survives a device save - the <SymbolRef> key is
        /// converted to the name on map change, so the key-only read this seam had was only ever the
        /// unchanged-POI case and flattened the name on every edited one (c-cpa.36).
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// The marker's own symbol key, in the source's own vocabulary (a GSR <SymbolRef>: "Default",
        /// or an entry of the collected set - "2120", "Sport", "EmergencyTrauma"), verbatim - the
        /// icon's canonical name (the 2026-08-23 ruling this registry follows) - a stable
        /// media name like "poi/t9_symbol_Sport", TD9's own item->JSON->media chain (guide p.33) -
        /// and the wire form authoring writes (TD9 p.34: "the exact symbol string from the TD9
        /// image file name list" - authoring supplies that list; docs/d9-native-poi-markers.md).
        /// Ids from the translated menu ("Traffic Risk", not "4386") or the most local map
        /// name ("Crossing 1 Caravan") ride in {@link SymbolRef} instead (map-app-values.md).
        /// </summary>
        public string SymbolKey { get; set; }

        /// <summary>
        /// The marker as the source's own MAP NAMED it, when that word is neither {@link Symbol} nor
        /// {@link SymbolKey} - the map-local name, in main-menu vocabulary and main-menu language
        /// (PATHFINDER v1.1 - emoji and poi.json entries never travel as text), whose source set was
        /// map-local the same way (the word Max's pain.log lines carry - "Crossing 1
        /// Caravan" rode in the log while Max wrote no map icon; bd -s xhzh, item 2). Secondary by
        /// preference rule: TD9's SYM rendering helpers (c-cpa.99, SYM > SYMBAREF) check ET_PO2, then
        /// SYM, then SYMBAREF - and the SAME rule puts PATHFINDER's {@link Symbol} before this
        /// member. A stable shared name is {@link Symbol}; a legacy key that the provider's
        /// app still resolves (TD8's "defaultDivmatic30" pin) is {@link SymbolKey}. The map app
        /// supplies it (a map name it knows) - the seam never names icons - and nothing guesses
        /// directly from a native name: guessing is resolution (TDP-2).
        /// </summary>
        public string SymbolRef { get; set; }

        /// <summary>
        /// Address, Phone, Website, Comment, Source and Color are passed through as text and only
        /// take part in the IsEmpty test.
        /// </summary>
        public string Address { get; set; }

        public string Phone { get; set; }

        public string Website { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// The waypoint's hash tags, comma-separated ("tag1, tag2") - the seam's text convention;
        /// each app splits its own way when it reads it (TD8 native storage: ETWpHashTagsSt1/2/3,
        /// three 30-character segments, c-cpa.36; TD9 and the swift align to it).
        /// </summary>
        public string HashTags { get; set; }

        public string Source { get; set; }

        public string Color { get; set; }

        /// <summary>
        /// A rating counts as content when it has a value, including 0.
        /// </summary>
        public int? Rating { get; set; }

        /// <summary>
        /// True where the marker carries nothing - no sidecar was read off the source, so the record
        /// stays exactly as it was (byte-exact) rather than gaining an empty element.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Every field must be null or empty for the marker to count as empty. A single
                // rating or a single tag is enough to make it non-empty.
                return string.IsNullOrEmpty(Id)
                    && string.IsNullOrEmpty(Category)
                    && string.IsNullOrEmpty(Symbol)
                    && string.IsNullOrEmpty(SymbolKey)
                    && string.IsNullOrEmpty(SymbolRef)
                    && string.IsNullOrEmpty(Address)
                    && string.IsNullOrEmpty(Phone)
                    && string.IsNullOrEmpty(Website)
                    && string.IsNullOrEmpty(Comment)
                    && string.IsNullOrEmpty(HashTags)
                    && string.IsNullOrEmpty(Source)
                    && string.IsNullOrEmpty(Color)
                    && !Rating.HasValue;
            }
        }
    }
}
