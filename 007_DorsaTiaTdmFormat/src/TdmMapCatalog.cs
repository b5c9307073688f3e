using System;
using System.Collections.Generic;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// The shared vocabulary of up-to-date map providers and their variants, with each provider's offline
    /// tile-pack key (a seam value: the offline specification, offline-maps.md) and per-app native key.
    ///
    /// <para>Each app keeps its own native map catalog, but the provider exposes ONE XYZ endpoint per map,
    /// so the very same XYZ URL pasted into any app must cache and show the same tiles (b-cpa.23): that is
    /// the one case where a native key is ignored and the offline tile-pack key is read instead. It is the
    /// boundary the offline specification calls dead wrong - it is NOT a general rule, and roads, hybrids
    /// and "all" keys keep their native meaning. Every other native key is read first (a road (Gast) reading
    /// the key of road (Eng) is the same map), and the offline tile-pack key backs a key the apps do not
    /// share.</para>
    ///
    /// <para>Two layers. The canonical layer is the shared vocabulary: each provider+variant has the key of
    /// each app, on one line - the single source of truth for the cross-app map translation: that one case,
    /// a native key an app has since dropped, and an offline pack built for the provider. The provider
    /// labels, but deliberately NO map name: each app keeps its own name for a map, and the shared layer
    /// must not override that. The legacy layer holds the old per-app spellings that a FIXED file may
    /// carry: a file already written out, or a still-retired converter reading one - it only ever adds
    /// native keys a file might name.</para>
    /// </summary>
    public static class TdmMapCatalog
    {
        // Providers: the tile vendors behind the maps. One TCP connection each, shared across its maps.
        public const string ProviderHere = "Here";
        /// <summary>
        /// The provider names are compared case-insensitively in To, but From always returns them
        /// spelled as they are declared here.
        /// </summary>
        public const string ProviderAzure = "Azure";
        public const string ProviderGoogle = "Google";
        public const string ProviderOsm = "Osm";
        public const string ProviderBing = "Bing";
        public const string ProviderEsri = "Esri";
        public const string ProviderTopPlus = "TopPlus";
        public const string ProviderOffline = "Offline";
        public const string ProviderOther = "Other";

        // Variants: what the map shows.
        public const string VariantRoad = "Road";
        /// <summary>
        /// Variant names are only unique together with a provider: To looks up the pair, so "Road"
        /// alone does not pick a single map.
        /// </summary>
        public const string VariantSatellite = "Satellite";
        public const string VariantHybrid = "Hybrid";
        public const string VariantTerrain = "Terrain";
        public const string VariantTopo = "Topo";
        public const string VariantNight = "Night";
        /// <summary>Traffic overlay maps (HERE traffic flow/incidents).</summary>
        public const string VariantTraffic = "Traffic";
        /// <summary>The day map with sun-lit relief shading: its own map in the providers' catalogues.</summary>
        public const string VariantRelief = "Relief";
        public const string VariantOther = "Other";

        /// <summary>
        /// One row of the catalog. A null key for an app means that app has no spelling for this
        /// map, so FindIn never matches it and To skips the row for that app.
        /// </summary>
        private sealed class Entry
        {
            public readonly string Provider;
            public readonly string Variant;
            /// <summary>
            /// Each field below holds one app's own spelling, compared case-insensitively. The
            /// "TD8", "TDM", "TDP" and "GSR" strings in Native select which field is read.
            /// </summary>
            public readonly string DisplayName;  // null for aliases, which are not listed
            public readonly string Td8;
            public readonly string Tdm;
            public readonly string Tdp;
            /// <summary>
            /// The Garmin Colorado (GSR) map mode name (HereRoad, AzureRoad, OpenStreetMap, GoogleMapsRoadMode,
            /// ...). Null where no mode of that kind is on the device - those ARE map downloads on the device.
            /// The modes are a menu (the IGO's MapMenu model), so this catalog is the GSR's map list.
            /// </summary>
            public readonly string Gsr;

            public Entry(string provider, string variant, string displayName,
                         string td8, string tdm, string tdp, string gsr)
            {
                Provider = provider;
                Variant = variant;
                DisplayName = displayName;
                Td8 = td8;
                Tdm = tdm;
                Tdp = tdp;
                Gsr = gsr;
            }
        }

        // The canonical layer: the shared vocabulary. Every entry carries a native key per consuming
        // app, and names the offline tile-pack key (b-cpa.23) its XYZ endpoint shares with the other
        // apps - an entry omits the key exactly where its XYZ endpoint is not one an app caches, so
        // the two are in step by construction. It labels, but no map name: each app names its own maps.
        private static readonly Entry[] Canonical = new[]
        {
            // HERE. TD8's base Here* maps switch day/night by clock; Here:* keys name one theme.
            Map(ProviderHere, VariantRoad, "HERE Strasse", "HereRoad", "here:day", "here-road", gsr: "HereRoad"),
            // The day map in sun-lit relief: one of HERE's own maps in the catalogues, so a file naming
            // it as a map (not only the globe layer) now reaches the apps that carry it.
            Map(ProviderHere, VariantRelief, "HERE Tag (Relief)", null, "here:day-relief", null),
            Map(ProviderHere, VariantNight, "HERE Nacht", "HereRoadDark", "here:night", "here-night"),
            // TD9's HereSat (2, b-cpa.240): the same satellite photography, the same cached sat- tiles -
            // a different view, not a different map file. Here:* is the one Max key for it (TD8/TDP its
            // older name, GSR since authoring carries the GSR key; otherwise HereSat would be a
            // survivor no app reads).
            Map(ProviderHere, VariantSatellite, "HERE Satellit", "HereSatellite", "here:satellite.day", "here-sat", gsr: "HereSatellite"),
            Map(ProviderHere, VariantHybrid, "HERE Hybrid", null, "here:explore.satellite.day", null),
            Map(ProviderHere, VariantTopo, "HERE Topo", "HereTopo", "here:topo.day", "here-topo", gsr: "HereTopo"),
            Map(ProviderHere, VariantTraffic, "HERE Verkehr", "HereTraffic", null, "here-traffic", gsr: "HereTraffic"),
            // The topographic maps have no TDM key ever (GSR-only names).
            Map(ProviderHere, VariantTerrain, "HERE Terrain", "HereTerrain", null, null),
            // A world and '.map' spelling of the Azure Maps base maps (the GSR's 236169 exposes the
            // raster style as a seventh map): a file naming it resolves to the map that has key.
            Map(ProviderAzure, VariantRoad, "Azure Maps Strassenkarte", "AzureRoad", "azure:base-day", null, gsr: "AzureRoad"),
            Map(ProviderAzure, VariantRelief, "Azure Tag (Relief)", null, "azure:base-day-relief", null),
            Map(ProviderAzure, VariantNight, "Azure Nacht", null, "azure:base-night", null),
            // TD8's "AzureSatelliteNoLables" is a seam typo; the shared name is the corrected one.
            Map(ProviderAzure, VariantSatellite, "Azure Satellit", "AzureSatelliteNoLables", "azure:satellite", null, gsr: "AzureSatelliteNoLables"),
            Map(ProviderAzure, VariantHybrid, "Azure Hybrid", "AzureSatellite", "azure:hybrid", null, gsr: "AzureSatellite"),
            // OpenStreetMap. Verified (b-cpa.17): every OpenStreetMap raster is dead at tile.openstreetmap.org
            // and openstreetmap.de, and the live replacements are CARTO 'light_all' (openstreetmap) and
            // CARTO 'dark_all' (openstreetmap.darkmode) - every other replacement is dead too.
            Map(ProviderOsm, VariantRoad, "OpenStreetMap", "OpenStreetMap", "osm:liberty", "road", gsr: "OpenStreetMap"),
            // The day map in sun-lit relief: the Topocreator key on the shared XYZ endpoint.
            Map(ProviderOsm, VariantRelief, "OpenStreetMap (Relief)", null, "osm:liberty-relief", null),
            Map(ProviderOsm, VariantNight, "OpenStreetMap Nacht", "Dark", "osm:dark", null),
            Map(ProviderOsm, VariantTopo, "OpenTopoMap", "OSMTopoMap", "terrain", "terrain", gsr: "OSMTopoMap"),
            // Other styles from other hosts - only the Stamen one survived its host going dark and
            // latching onto the address (marine, cloudmade and thunderforest are dead; cloudmade also
            // uses {zoom}/{number_1}/{number_2} placeholders tile-0 never fills in, so it was never
            // usable as a map file).
            Map(ProviderOsm, VariantOther, "Stamen Watercolor", "WaterColor", null, null),
            // Google. Any Google static key silently draws the Google LOGO in place of the map (b-cpa.16:
            // the old keys were dead and the map itself dead with them, only a logo remained); the live
            // Google tile endpoint serves Google's own map data, without the logo. Leaving a live Google
            // tile cached - or reachable by clearing the cache - is Google's map, not the logo's.
            Map(ProviderGoogle, VariantRoad, "Google Strasse", "GoogleMapsRoadMode", null, "google-road", gsr: "GoogleMapsRoadMode"),
            Map(ProviderGoogle, VariantTerrain, "Google Gelaende", "GoogleMapsTerrain", null, "google-terrain", gsr: "GoogleMapsTerrain"),
            // "google-hybrid" is the seam's long-standing typo - the shared name is the corrected one.
            Map(ProviderGoogle, VariantHybrid, "Google Hybrid", "GoogleMapsHybrid", null, "google-hybrid", gsr: "GoogleMapsHybrid"),
            Map(ProviderGoogle, VariantTraffic, "Google Verkehr", "GoogleMapsTrafficMode", null, null, gsr: "GoogleMapsTrafficMode"),
            // Bing's static-image service is retired (returns a dead-end banner), so only the XYZ
            // endpoint TD8 and TDM carry survived. TD8 and TDM build their Bing URLs with different
            // imagery-set names on the same Aerial/BingHemisphere tile paths: MapsForge8 key "Aerial"
            // = TDM's "BingMapsAerialImagery" (matching tile path), "BingMapsImagerySet" = tile path
            // "Aerial$BingHemisphere". The unique shared name is the webmaps' tile path Q3 "Aerial";
            // TDP carries neither style.
            Map(ProviderBing, VariantRoad, "Bing Maps Strasse", "Road", null, null),
            Map(ProviderBing, VariantSatellite, "Bing Maps Luftbild", "AerialNoLabels", null, null),
            Map(ProviderBing, VariantHybrid, "Bing Maps Hybrid", "Aerial", null, null),
            // Esri: free, no token; the NatGeo and Transportation WMTS endpoints are dead (verified),
            // and so are the '.map' spellings of World_Street_Map and World_Topo_Map - 'Esri Strasse'
            // names World_Street_Map, the street/hiking/cycling layer all three apps actually carry.
            Map(ProviderEsri, VariantSatellite, "Satellit (Esri)", "WorldMap", "sat", "sat", gsr: "WorldMap"),
            Map(ProviderEsri, VariantHybrid, "Hybrid (Esri)", null, "hybrid", "hybrid"),
            // (World_Topo_Map is the Topo VARIANT, not Other: the layer appears both as a plain topo map
            // and as the "with Hillshade" one - 'Esri Topo' names the first.)
            Map(ProviderEsri, VariantTopo, "Esri Topo", "WorldTopoMap", null, null, gsr: "WorldTopoMap"),
            Map(ProviderEsri, VariantRoad, "Esri Strasse", "Generic", null, null, gsr: "Generic"),
            // TopPlus (BKG, Germany): free download service basemap; TDM's offline key is "TopPlus".
            Map(ProviderTopPlus, VariantTopo, "TopPlus", "TopPlus", "topplus", "topplus", gsr: "TopPlus"),
            // The offline map pack: the apps' own "offline" pseudo-map - a local tile cache serving
            // where no map does (TD8's type 27 seams, TDM's "offline", GSR's OfflineMap key; TDP has
            // no such map). Provider Offline; the variants name what the file says. TD8's OfflineMap
            // MUTATES a province basemap - a TD8 construct, not a portable map, so it stays a QTH
            // survivor (registered for a future backend) and authoring never writes it.
            Map(ProviderOffline, VariantRoad, "Offline-Karte", "OfflineMap", "offline", null, gsr: "OfflineMap"),
            Map(ProviderOffline, VariantNight, "Offline-Karte Nacht", null, null, null, gsr: "OfflineMapNight"),
        };

        // Legacy and alternative spellings, grouped by the provider they name (the association TDM forced:
        // key "here" next to Provider="Osm", c-cpa.195). Matching stays by native key - a road (Gast)
        // reading the key of road (Eng) is the same map, and only a FIXED file can carry these (a file
        // already written out, or a still-retired converter reading one); every surviving key keeps its
        // written spelling, TDM's "here" included - rewriting the bytes is no interface change, but
        // changing the text a correct decoder yields would be a decode change. Rows without a name are
        // aliases, not listed - their canonical entry lists the spelling. The quarter file names close it:
        // TD8's OSM quarter maps are province maps over the OSM styles ("FSTD81OSMMaps", b-cpa.1 item 4)
        // and TDM's the generic "map" + provider key; the provider names that way are pinned in Canonical.
        // TD9's coordinate qualifiers (a1-quarter-map.status.md): ":NAME" = a quarter map, ".NAME" = a
        // line/theme of a map - MAP KEYS ONLY they are (canonical), and strictly the provider's own keys,
        // so TD8's '.gdb' files (its ".GoogleBasic" transit network) are not here: '.' is Windows' name
        // separator and TD8's maps are named by type (FSTD8<type>, registration 2).
        private static readonly Entry[] Aliases = new[]
        {
            // HERE's old GPS-App names, and the Road Gast spellings TD9 renamed (the map/theme split):
            Alias(ProviderHere, VariantRoad, "HereStandard", null, null, "HereStandard"),
            Alias(ProviderHere, VariantRoad, "HereRoadVR", null, null, "HereRoadVR"),
            Alias(ProviderHere, VariantRoad, "HereLogistics", null, null, "HereLogistics"),
            Alias(ProviderHere, VariantRoad, "HereRoadPOIs", null, null, "HereRoadPOIs"),
            Alias(ProviderHere, VariantRoad, "HereRoadLite", null, "here-lite", null),
            Alias(ProviderHere, VariantRoad, null, "here:explore.day", null, null),
            Alias(ProviderHere, VariantNight, null, "here:explore.night", null, null),
            Alias(ProviderAzure, VariantRoad, null, "azure:road", null, null),
            Alias(ProviderAzure, VariantRoad, null, "azure:grayscale", null, null),
            Alias(ProviderAzure, VariantNight, null, "azure:night", null, null),
            // TD9's floor-tile map ids (:50-:52, the map/theme split's "x.map" survivors).
            Alias(ProviderOsm, VariantRoad, null, "osmraster", null, null),
            // The OSM community-raster family (tile.openstreetmap.de - alive) in the live Max catalogue.
            Alias(ProviderOsm, VariantRoad, null, "osm:bright", null, null),
            Alias(ProviderOsm, VariantRoad, null, "osm:positron", null, null),
            Alias(ProviderOsm, VariantRoad, null, "osm:voyager", null, null),
            Alias(ProviderOsm, VariantNight, null, "osm:dark-matter", null, null),
            Alias(ProviderOsm, VariantNight, null, "osmdark", null, null),
            // Other community styles (globally offline upstreams, likewise named only by a FIXED file).
            Alias(ProviderOsm, VariantRoad, "Michelin", "michelin", "michelin", "Michelin"),
            Alias(ProviderOsm, VariantRoad, "Light", null, null, null),
            Alias(ProviderOsm, VariantRoad, "GrayScaleMap", null, null, null),
            // TDM's old base-provider spellings of the OpenStreetMap maps (the Max-era provider name is
            // 'Osm'; the defaults use its native keys - these only ever ADD key reads).
            Alias(ProviderOsm, VariantTopo, "OSMOutdoorMap", null, null, "OSMOutdoorMap"),
            Alias(ProviderOsm, VariantTopo, "OSMHikingMap", null, null, "OSMHikingMap"),
            Alias(ProviderOsm, VariantTopo, "OSMCyclingMap", null, null, "OSMCyclingMap"),
            Alias(ProviderOsm, VariantTopo, "OSMHorseRidingMap", null, null, null),
            Alias(ProviderEsri, VariantRoad, "NatGeo", null, null, null),
            Alias(ProviderEsri, VariantRoad, "Transportation", null, null, null),
            Alias(ProviderBing, VariantHybrid, "BingMapsHybrid", null, null, null),
        };

        // The public face (provider and variant names only - the per-app keys stay behind the readers).
        // A map's name is a USER decision: a provider keeps its own name per variant (HERE names
        // its maps HERE Strasse / HERE Satellit / HERE Topo, not "Road"), so the seam carries the
        // variant and leaves the name to the file's own.
        private static TdmMapCatalog.Entry Map(string provider, string variant, string name,
                                               string td8, string tdm, string tdp, string gsr = null)
        {
            // Canonical rows carry a display name, which From copies onto the reference it
            // returns.
            return new TdmMapCatalog.Entry(provider, variant, name, td8, tdm, tdp, gsr);
        }

        /// <summary>
        /// A key the vocabulary does not name: it belongs to its provider, and the variant says
        /// what its maps show (Other - an alternative key the apps still read).
        /// </summary>
        private static TdmMapCatalog.Entry Alias(string provider, string variant,
                                                 string td8, string tdm, string tdp, string gsr = null)
        {
            // Alias rows carry no display name, so a reference read through an alias has a null
            // Name. Alias rows are never searched by To, so a write never emits an alias spelling.
            return new TdmMapCatalog.Entry(provider, variant, null, td8, tdm, tdp, gsr);
        }

        /// <summary>A read map is a USER decision, not a pure function of the file.</summary>
        public static TdmMapReference FromTd8(string mapModeName) { return From(mapModeName, "TD8"); }

        /// <summary>A read map is a USER decision, not a pure function of the file.</summary>
        public static TdmMapReference FromTdm(string mapTypeKey) { return From(mapTypeKey, "TDM"); }

        /// <summary>A read map is a USER decision, not a pure function of the file.</summary>
        public static TdmMapReference FromTdp(string layerKey) { return From(layerKey, "TDP"); }

        /// <summary>A read map is a USER decision, not a pure function of the file.</summary>
        public static TdmMapReference FromGsr(string mapModeName) { return From(mapModeName, "GSR"); }

        /// <summary>
        /// Each ToX method returns the reference's own key for that app if it has one, otherwise
        /// the first canonical key for its provider and variant, otherwise null.
        /// </summary>
        public static string ToTd8(TdmMapReference map) { return To(map, "TD8"); }

        public static string ToTdm(TdmMapReference map) { return To(map, "TDM"); }

        public static string ToTdp(TdmMapReference map) { return To(map, "TDP"); }

        public static string ToGsr(TdmMapReference map) { return To(map, "GSR"); }

        // The provider tags that are retired (three-address-convergence, 9685dcb..aaf9a75): a reference
        // naming 'Michelin' resolves without one - the native keys on the reference still resolve
        // through the catalog (a native key named without a provider: matching by key is how this
        // always worked), and the provider tag falls back to 'Osm', the provider Michelin always was.
        private static bool IsRetiredNativeKey(string key)
        {
            // 'michelin' and TD8's legacy OSMOutdoorMap are retired keys: neither is kept on a read.
            return string.Equals(key, "michelin", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "OSMOutdoorMap", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the provider tag is checked here. A "Michelin" provider is written as the
        /// OpenStreetMap road map (see To).
        /// </summary>
        private static bool IsRetiredProvider(string provider)
        {
            return string.Equals(provider, "Michelin", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads one app's native key into a reference. Null, empty or whitespace-only input gives
        /// null, not an empty reference.
        /// </summary>
        private static TdmMapReference From(string nativeKey, string app)
        {
            if (string.IsNullOrEmpty(nativeKey) || nativeKey.Trim().Length == 0) { return null; }
            // The key is kept trimmed but in the file's own case, even though matching ignores
            // case. For example, "  hereroad " is matched as HereRoad and stored as "hereroad".
            string key = nativeKey.Trim();
            // A key found in neither layer still yields a reference, with provider Other and
            // variant Other. Its key is stored below, so it can still be written back for the same
            // app.
            Entry entry = FindByNativeKey(key, app);
            // A retired key (michelin, the legacy OSMOutdoor mislabel) becomes EMPTY, never
            // verbatim: keeping a live-looking native key for a map that must not exist is a second
            // livery - on a read its key would still name the map, on a rewrite it would re-emit it
            // (c-cpa.191, pass 2). ToX falls back to the provider and variant of the catalog entry.
            TdmMapReference result = new TdmMapReference
            {
                Provider = entry != null ? entry.Provider : ProviderOther,
                Variant = entry != null ? entry.Variant : VariantOther,
                Name = entry != null ? entry.DisplayName : null
            };
            // A retired key (for example "michelin", which matches an alias row) keeps the
            // provider and variant it resolved to, but loses its native key. Writing it back then
            // goes through the canonical lookup in To.
            if (!IsRetiredNativeKey(key)) { result.NativeKeys[app] = key; }
            return result;
        }

        private static string To(TdmMapReference map, string app)
        {
            // The key already stored for the target app is checked first, so a read followed by a
            // write for the same app gives back the same trimmed text.
            if (map == null) { return null; }
            // The file's own key for the target app wins (round trip, and maps no provider entry names -
            // e.g. TD8's ET_GPSMap type 170, HDMaps 11, a TD8-only mode with no known main-menu key, probe-TD8-6 re-discharge):
            string existing;
            if (map.NativeKeys != null && map.NativeKeys.TryGetValue(app, out existing)
                && !string.IsNullOrEmpty(existing) && existing.Trim().Length > 0)
            {
                return existing.Trim();
            }
            // A retired provider tag lands on the provider it always was (Michelin was OpenStreetMap's
            // community raster) and its road map.
            if (string.IsNullOrEmpty(map.Provider) || string.IsNullOrEmpty(map.Variant)) { return null; }
            // Both the provider and the variant are replaced together. Otherwise a Michelin tag
            // with, for example, variant Topo would look up a pair that differs from the road map
            // it stands for.
            string provider = IsRetiredProvider(map.Provider) ? ProviderOsm : map.Provider;
            string variant = IsRetiredProvider(map.Provider) ? VariantRoad : map.Variant;
            // Only the canonical layer is searched, in declaration order. The first row with this
            // provider and variant that has a non-empty key for the app wins. If no row has a key
            // for the app, the result is null, for example HERE Hybrid written for TD8.
            for (int i = 0; i < Canonical.Length; i++)
            {
                Entry e = Canonical[i];
                if (string.Equals(e.Provider, provider, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(e.Variant, variant, StringComparison.OrdinalIgnoreCase))
                {
                    string key = Native(e, app);
                    if (!string.IsNullOrEmpty(key)) { return key; }
                }
            }
            return null;
        }

        // The canonical vocabulary by native key first (recognition; an app's file name wins) and then
        // the legacy layer for the old spellings a fixed file may still carry.
        private static Entry FindByNativeKey(string key, string app)
        {
            // The canonical layer is searched before the aliases. A spelling present in both
            // layers therefore resolves to the canonical row and gets its display name.
            Entry hit = FindIn(Canonical, key, app);
            return hit != null ? hit : FindIn(Aliases, key, app);
        }

        /// <summary>
        /// This is a linear scan in declaration order, and the first case-insensitive match wins.
        /// </summary>
        private static Entry FindIn(Entry[] entries, string key, string app)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                string native = Native(entries[i], app);
                if (native != null && string.Equals(native, key, StringComparison.OrdinalIgnoreCase))
                {
                    return entries[i];
                }
            }
            return null;
        }

        /// <summary>
        /// An app name outside the four known ones gives null for every row. From then classifies
        /// every key as Other/Other, and To finds nothing unless the reference already stores a key
        /// for that app.
        /// </summary>
        private static string Native(Entry entry, string app)
        {
            if (string.Equals(app, "TD8", StringComparison.OrdinalIgnoreCase)) { return entry.Td8; }
            if (string.Equals(app, "TDM", StringComparison.OrdinalIgnoreCase)) { return entry.Tdm; }
            if (string.Equals(app, "TDP", StringComparison.OrdinalIgnoreCase)) { return entry.Tdp; }
            if (string.Equals(app, "GSR", StringComparison.OrdinalIgnoreCase)) { return entry.Gsr; }
            return null;
        }

        /// <summary>
        /// Every native key each app currently ships (its every map, current and alternative) -
        /// the inventory whose gap is what the old maps are.
        /// </summary>
        public static IEnumerable<string> KnownNativeKeys(string app)
        {
            // Canonical keys come first, then alias keys. Duplicates are not removed, and the list
            // is rebuilt on every call.
            var keys = new List<string>();
            for (int i = 0; i < Canonical.Length; i++)
            {
                string native = Native(Canonical[i], app);
                if (!string.IsNullOrEmpty(native)) { keys.Add(native); }
            }
            for (int i = 0; i < Aliases.Length; i++)
            {
                string native = Native(Aliases[i], app);
                if (!string.IsNullOrEmpty(native)) { keys.Add(native); }
            }
            return keys;
        }

        /// <summary>
        /// Every (provider, variant) pair of the canonical layer, in catalog order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> KnownPairs()
        {
            // This includes only the canonical layer. Provider and variant pairs that appear only
            // in aliases are not listed.
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < Canonical.Length; i++)
            {
                pairs.Add(new KeyValuePair<string, string>(Canonical[i].Provider, Canonical[i].Variant));
            }
            return pairs;
        }

    }
}
