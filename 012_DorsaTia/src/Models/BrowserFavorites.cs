/*
 * Holds three hard-coded, culture-tagged catalogues of browser favorites (hotel maps, information
 * sites and point-of-interest searches) and hands them out per interface language. Each catalogue
 * is built on the first access of its property and cached in a static field. Every later caller
 * gets that same list instance. The two lookup methods filter a catalogue by exact,
 * case-insensitive culture code and fall back to the "en-EN" group when the code has no entries.
 * The info-site lookup also puts a portal favorite in front, whose address comes from a culture
 * map with an "en-GB" default, and IsPortalUrl recognises such addresses by their prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Models
{
    // Liste der BrowserFavoriten

    public class BrowserFavorites
    {
        /// <summary>
        /// Cache behind HotelMapFavorites. It stays null until that property's getter first runs,
        /// then keeps the built list, and nothing in this class resets it afterwards.
        /// </summary>
        static List<BrowserFavorite> hotelMapFavorites;
        /// <summary>
        /// Cache behind InfoSitesFavorites. GetInfoSitesByUiCulture reads through the property
        /// rather than this field, so calling the lookup is enough to fill it.
        /// </summary>
        static List<BrowserFavorite> infoSitesFavorites;
        /// <summary>
        /// Cache behind PoiSearchFavorites. No method in this class reads that property, so this
        /// field is filled only when a caller outside the class touches it.
        /// </summary>
        static List<BrowserFavorite> poiSearchFavorites;

        /// <summary>
        /// Returns the whole hotel-map catalogue with every culture group mixed together: 78
        /// entries in six groups of 13 (en-US, en-EN, de-DE, es-ES, fr-FR, it-IT). Callers that
        /// want a single language go through GetHotelMapsByUiCulture. The returned object is the
        /// cached List itself, so an Add or Remove by any caller changes what every later caller
        /// sees, including sequences already returned by the lookup, because those filter this list
        /// lazily.
        /// </summary>
        public static List<BrowserFavorite> HotelMapFavorites
        {
            // Builds the catalogue on demand rather than in a static initializer, so the 78 object
            // constructions cost nothing until a hotel map list is first requested, either
            // directly or through GetHotelMapsByUiCulture.
            get
            {
                // The null test is the only guard. The first call fills the field, and every later
                // call skips straight to the return and receives the identical instance.
                if (hotelMapFavorites == null)
                {
                    // Within each group the first entry is that language's hotel search page and
                    // the next twelve are regional maps. The regional map addresses are the same
                    // in every group; only the display text is translated. A new region must be
                    // added to all six groups, because the English fallback in
                    // GetHotelMapsByUiCulture applies only when a culture has no entries at all,
                    // not when its group is incomplete. The en-US and en-EN groups carry identical
                    // addresses and texts.
                    hotelMapFavorites = new List<BrowserFavorite>()
                    {
                        // EN
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchEN.html", "Search hotels on booking.com", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Northern Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Central Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Southern Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Switzerland", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spain", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels in the Balearic Islands", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels in the Canary Islands", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italy", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinia", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicily", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in the USA", "en-US"),

                        // EN
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchEN.html", "Search hotels on booking.com", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Northern Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Central Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Southern Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Switzerland", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spain", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels in the Balearic Islands", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels in the Canary Islands", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italy", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinia", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicily", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in the USA", "en-EN"),

                        // DE
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchDE.html", "Hotelsuche bei booking.com", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Nordeuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Zentraleuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Südeuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in der Schweiz", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spanien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels auf den Balearen", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels auf den Kanaren", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Korsika", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sizilien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in den USA", "de-DE"),

                        // ES
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchES.html", "Buscar hoteles en booking.com", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hoteles en el norte de Europa", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hoteles en Europa Central", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hoteles en el sur de Europa", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hoteles en Suiza", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hoteles en España", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hoteles en las Islas Baleares", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hoteles en Canarias", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hoteles en Italia", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hoteles en Córcega", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hoteles en Cerdeña", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hoteles en Sicilia", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hoteles en USA", "es-ES"),

                        // FR
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchFR.html", "Rechercher des hôtels sur booking.com", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hôtels en Europe du Nord", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hôtels en Europe centrale", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hôtels en Europe du Sud", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hôtels en Suisse", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hôtels en Espagne", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hôtels aux Baléares", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hôtels aux îles Canaries", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hôtels en Italie", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hôtels en Corse", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hôtels en Sardaigne", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hôtels en Sicile", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hôtels aux États-Unis", "fr-FR"),

                        // IT
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchIT.html", "Hotels su booking.com", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Nord Europa", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Europa centrale", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Europa meridionale", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Svizzera", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spagna", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels nelle Isole Baleari", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels alle Isole Canarie", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italia", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardegna", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicilia", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels negli Stati Uniti", "it-IT"),
                    };
                }

                // Hands out the cached instance, not a copy, so the contents seen by callers are
                // whatever the list holds at that moment.
                return hotelMapFavorites;
            }
        }

        /// <summary>
        /// Gibt die Liste der Hotelpläne der aktuellen Oberflächensprache zurück.
        /// Falls keine Hotelpläne vorhanden sind, wird die englische Liste zurück geliefert.
        /// </summary>
        /// <param name="uiCulture">Aktuelle Oberflächensprache</param>
        public static IEnumerable<BrowserFavorite> GetHotelMapsByUiCulture(string uiCulture)
        {
            // Where is deferred: this line only sets up a filter over the cached list and does not
            // run it yet. Matching compares the whole culture string while ignoring case under
            // invariant rules. For example, "DE-de" finds the 13 de-DE entries, while a bare "de"
            // finds none. A null argument matches nothing, because String.Equals with a null value
            // returns false, so null also ends in the fallback below.
            var list = HotelMapFavorites.Where(h => h.UiCulture.Equals(uiCulture, StringComparison.InvariantCultureIgnoreCase));

            // Count() runs the filter once over all 78 entries to choose between the requested
            // group and the fallback. The sequence returned afterwards is filtered again each time
            // the caller enumerates it.
            if (list == null || list.Count() == 0)
            {
                // Taken for any culture without its own group, such as nl-NL or pt-PT, and yields
                // the 13 en-EN entries. The literal must match the en-EN tags in the catalogue. If
                // that group were removed or retagged, this branch would return an empty sequence
                // rather than throw.
                return HotelMapFavorites.Where(h => h.UiCulture.Equals("en-EN", StringComparison.InvariantCultureIgnoreCase));
            }

            // Normal case: "it-IT", for example, yields its 13 entries in catalogue order, with
            // the search page first and the USA map last.
            return list;
        }

        /// <summary>
        /// Returns the whole information-site catalogue, 188 entries over seven culture groups,
        /// including an nl-NL group that the hotel-map catalogue lacks. The portal favorite is not
        /// part of it; GetInfoSitesByUiCulture adds that per call. As with the hotel maps, the
        /// cached list itself is handed out, so changes by one caller are visible to all others and
        /// to lazily filtered results.
        /// </summary>
        public static List<BrowserFavorite> InfoSitesFavorites
        {
            // Getter that builds the catalogue on demand. A lookup by culture triggers
            // construction when nothing has touched the property before, because
            // GetInfoSitesByUiCulture reads through here.
            get
            {
                // Null means not built yet. Once assigned, the same list is returned on every
                // later access.
                if (infoSitesFavorites == null)
                {
                    // Group sizes are not uniform: de-DE has 29 entries, en-US has 24, and en-EN,
                    // es-ES, fr-FR, it-IT and nl-NL have 27 each. A site added to one language
                    // therefore does not automatically appear in another, and the groups cannot be
                    // treated as parallel by position. Most groups point their hotel-search entry
                    // at the same per-language page that opens the hotel-map catalogue. The
                    // non-German groups open with a translation-service wrapper around the main
                    // site instead of the site itself.
                    infoSitesFavorites = new List<BrowserFavorite>()
                    {
                        // DE
                        new BrowserFavorite("https://www.route-planner-tools.example", "www.route-planner-tools.example", "de-DE"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "de-DE"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "de-DE"),
                        new BrowserFavorite("https://www.kurviger.de", "www.kurviger.de", "de-DE"),
                        new BrowserFavorite("https://calimoto.com/de/motorradtouren", "www.calimoto.com", "de-DE"),
                        new BrowserFavorite("https://plan.tomtom.com/de", "plan.tomtom.com", "de-DE"),
                        new BrowserFavorite("https://www.myrouteapp.com/de", "www.myrouteapp.com", "de-DE"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "de-DE"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "de-DE"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "de-DE"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/fahrrad", "de-DE"),
                        new BrowserFavorite("https://www.furkot.de", "www.furkot.de", "de-DE"),
                        new BrowserFavorite("https://www.komoot.de/plan", "www.komoot.de", "de-DE"),
                        new BrowserFavorite("https://www.locusmap.app/de", "www.locus.app", "de-DE"),
                        new BrowserFavorite("https://www.motorradonline.de/ride-motorrad-unterwegs-tourentipps-zum-nachfahren/", "www.motorradonline.de", "de-DE"),
                        new BrowserFavorite("https://www.routeyou.com/de", "www.routeyou.com", "de-DE"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "de-DE"),
                        new BrowserFavorite("https://alpenpaesse.de", "www.alpenpaesse.de", "de-DE"),
                        new BrowserFavorite("https://alpenrouten.de", "www.alpenrouten.de", "de-DE"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "de-DE"),
                        new BrowserFavorite("https://www.wikiloc.com", "www.wikiloc.com", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchDE.html", "www.booking.com", "de-DE"),
                        new BrowserFavorite("https://www.camping.info/de", "www.camping.info", "de-DE"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "de-DE"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "de-DE"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "de-DE"),
                        new BrowserFavorite("https://www.google.de/maps", "www.google.de/maps", "de-DE"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "de-DE"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "de-DE"),

                        // EN
                        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=en&u=www.route-planner-tools.example", "www.route-planner-tools.example", "en-US"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "en-US"),
                        new BrowserFavorite("https://www.camping.info/en", "www.camping.info", "en-US"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "en-US"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "en-US"),
                        new BrowserFavorite("https://kurviger.de/en", "www.kurviger.de", "en-US"),
                        new BrowserFavorite("https://calimoto.com/en/motorcycle-trips", "www.calimoto.com", "en-US"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "en-US"),
                        new BrowserFavorite("https://plan.tomtom.com/en", "plan.tomtom.com", "en-US"),
                        new BrowserFavorite("https://www.myrouteapp.com/en", "www.myrouteapp.com", "en-US"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "en-US"),
                        new BrowserFavorite("https://www.komoot.com/plan", "www.komoot.com", "en-US"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "en-US"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "en-US"),
                        new BrowserFavorite("https://www.google.com/maps", "www.google.com/maps", "en-US"),
                        new BrowserFavorite("https://www.routeyou.com/en", "www.routeyou.com", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchEN.html", "www.booking.com", "en-US"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "en-US"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "en-US"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "en-US"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "en-US"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "en-US"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "en-US"),
                        new BrowserFavorite("https://www.wikiloc.com", "www.wikiloc.com", "en-US"),

                        // EN
                        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=en&u=www.route-planner-tools.example", "www.route-planner-tools.example", "en-EN"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "en-EN"),
                        new BrowserFavorite("https://www.camping.info/en", "www.camping.info", "en-EN"),
                        new BrowserFavorite("https://stellplatz.info", "www.stellplatz.info", "en-EN"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "en-EN"),
                        new BrowserFavorite("https://kurviger.de/en", "www.kurviger.de", "en-EN"),
                        new BrowserFavorite("https://calimoto.com/en/motorcycle-trips", "www.calimoto.com", "en-EN"),
                        new BrowserFavorite("https://plan.tomtom.com/en", "plan.tomtom.com", "en-EN"),
                        new BrowserFavorite("https://www.myrouteapp.com/en", "www.myrouteapp.com", "en-EN"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "en-EN"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "en-EN"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "en-EN"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/bicycle", "en-EN"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "en-EN"),
                        new BrowserFavorite("https://www.komoot.com/plan", "www.komoot.com", "en-EN"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "en-EN"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "en-EN"),
                        new BrowserFavorite("https://www.google.com/maps", "www.google.com/maps", "en-EN"),
                        new BrowserFavorite("https://www.routeyou.com/en", "www.routeyou.com", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchEN.html", "www.booking.com", "en-EN"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "en-EN"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "en-EN"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "en-EN"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "en-EN"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "en-EN"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "en-EN"),
                        new BrowserFavorite("https://www.wikiloc.com", "www.wikiloc.com", "en-EN"),

                        // ES
                        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=es&u=www.route-planner-tools.example", "www.route-planner-tools.example", "es-ES"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "es-ES"),
                        new BrowserFavorite("https://www.camping.info/es", "www.camping.info", "es-ES"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "es-ES"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "es-ES"),
                        new BrowserFavorite("https://www.kurviger.de/es", "www.kurviger.de", "es-ES"),
                        new BrowserFavorite("https://calimoto.com/es/rutas-moteras", "www.calimoto.com", "es-ES"),
                        new BrowserFavorite("https://plan.tomtom.com/es", "plan.tomtom.com", "es-ES"),
                        new BrowserFavorite("https://www.myrouteapp.com/es", "www.myrouteapp.com", "es-ES"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "es-ES"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "es-ES"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "es-ES"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/bicicleta", "es-ES"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "es-ES"),
                        new BrowserFavorite("https://www.komoot.es/plan/", "www.komoot.es", "es-ES"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "es-ES"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "es-ES"),
                        new BrowserFavorite("https://www.google.es/maps", "www.google.es/maps", "es-ES"),
                        new BrowserFavorite("https://www.routeyou.com/es", "www.routeyou.com", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchES.html", "www.booking.com", "es-ES"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "es-ES"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "es-ES"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "es-ES"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "es-ES"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "es-ES"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "es-ES"),
                        new BrowserFavorite("https://es.wikiloc.com", "www.wikiloc.com", "es-ES"),

                        // FR
                        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=fr&u=www.route-planner-tools.example", "www.route-planner-tools.example", "fr-FR"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "fr-FR"),
                        new BrowserFavorite("https://www.camping.info/fr", "www.camping.info", "fr-FR"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "fr-FR"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "fr-FR"),
                        new BrowserFavorite("https://www.kurviger.de/fr", "www.kurviger.de", "fr-FR"),
                        new BrowserFavorite("https://calimoto.com/fr/sorties-moto", "www.calimoto.com", "fr-FR"),
                        new BrowserFavorite("https://plan.tomtom.com/fr", "plan.tomtom.com", "fr-FR"),
                        new BrowserFavorite("https://www.myrouteapp.com/fr", "www.myrouteapp.com", "fr-FR"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "fr-FR"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "fr-FR"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "fr-FR"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/bicyclette", "fr-FR"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "fr-FR"),
                        new BrowserFavorite("https://www.komoot.fr/plan", "www.komoot.fr", "fr-FR"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "fr-FR"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "fr-FR"),
                        new BrowserFavorite("https://www.google.fr/maps", "www.google.fr/maps", "fr-FR"),
                        new BrowserFavorite("https://www.routeyou.com/fr", "www.routeyou.com", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchFR.html", "www.booking.com", "fr-FR"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "fr-FR"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "fr-FR"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "fr-FR"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "fr-FR"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "fr-FR"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "fr-FR"),
                        new BrowserFavorite("https://fr.wikiloc.com", "www.wikiloc.com", "fr-FR"),

                        // IT
                        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=it&u=www.route-planner-tools.example", "www.route-planner-tools.example", "it-IT"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "it-IT"),
                        new BrowserFavorite("https://www.camping.info/it", "www.camping.info", "it-IT"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "it-IT"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "it-IT"),
                        new BrowserFavorite("https://www.kurviger.de/it", "www.kurviger.de", "it-IT"),
                        new BrowserFavorite("https://calimoto.com/it/scopri-itinerari-motociclistici", "www.calimoto.com", "it-IT"),
                        new BrowserFavorite("https://plan.tomtom.com/it", "plan.tomtom.com", "it-IT"),
                        new BrowserFavorite("https://www.myrouteapp.com/it", "www.myrouteapp.com", "it-IT"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "it-IT"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "it-IT"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "it-IT"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/bicicletta", "it-IT"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "it-IT"),
                        new BrowserFavorite("https://www.komoot.it/plan", "www.komoot.it", "it-IT"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "it-IT"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "it-IT"),
                        new BrowserFavorite("https://www.google.it/maps", "www.google.it/maps", "it-IT"),
                        new BrowserFavorite("https://www.routeyou.com/it", "www.routeyou.com", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchIT.html", "www.booking.com", "it-IT"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "it-IT"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "it-IT"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "it-IT"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "it-IT"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "it-IT"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "it-IT"),
                        new BrowserFavorite("https://it.wikiloc.com", "www.wikiloc.com", "it-IT"),

                        // NL
                        new BrowserFavorite("https://translate.google.com/translate?sl=nl&tl=en&u=www.route-planner-tools.example", "www.route-planner-tools.example", "nl-NL"),
                        new BrowserFavorite("https://www.wetteronline.de/wetterradar?wrx=51,10.5&wrf=true", "www.wetteronline.de", "nl-NL"),
                        new BrowserFavorite("https://www.camping.info/en", "www.camping.info", "nl-NL"),
                        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "nl-NL"),
                        new BrowserFavorite("https://graphhopper.com/maps", "www.graphhopper.com", "nl-NL"),
                        new BrowserFavorite("https://kurviger.de/en", "www.kurviger.de", "nl-NL"),
                        new BrowserFavorite("https://calimoto.com/en/motorcycle-trips", "www.calimoto.com", "nl-NL"),
                        new BrowserFavorite("https://plan.tomtom.com/nl", "plan.tomtom.com", "nl-NL"),
                        new BrowserFavorite("https://www.myrouteapp.com/en", "www.myrouteapp.com", "nl-NL"),
                        new BrowserFavorite("https://maps.adac.de/", "www.adac.de", "nl-NL"),
                        new BrowserFavorite("https://www.dmdnavigation.com", "www.dmdnavigation.com", "nl-NL"),
                        new BrowserFavorite("https://www.falk.de/routenplaner", "www.falk.de", "nl-NL"),
                        new BrowserFavorite("https://www.falk.de/routenplaner-fahrrad", "www.falk.de/bicycle", "nl-NL"),
                        new BrowserFavorite("https://www.furkot.com", "www.furkot.com", "nl-NL"),
                        new BrowserFavorite("https://www.komoot.com/plan", "www.komoot.com", "nl-NL"),
                        new BrowserFavorite("https://www.locusmap.app/en", "www.locus.app", "nl-NL"),
                        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "nl-NL"),
                        new BrowserFavorite("https://www.google.com/maps", "www.google.com/maps", "nl-NL"),
                        new BrowserFavorite("https://www.routeyou.com/", "www.routeyou.com", "nl-NL"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelSearchEN.html", "www.booking.com", "nl-NL"),
                        new BrowserFavorite("https://www.camping.info", "www.camping.info", "nl-NL"),
                        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "nl-NL"),
                        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "nl-NL"),
                        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "nl-NL"),
                        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "nl-NL"),
                        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "nl-NL"),
                        new BrowserFavorite("https://nl.wikiloc.com", "www.wikiloc.com", "nl-NL"),

                    };
                }

                // Returns the shared cached list. It holds only fixed sites; the culture-dependent
                // portal favorite is never stored here.
                return infoSitesFavorites;
            }
        }

        /// <summary>
        /// Gibt die Liste der Infoseiten der aktuellen Oberflächensprache zurück.
        /// Falls keine Infoseiten vorhanden sind, wird die englische Liste zurück geliefert.
        /// </summary>
        /// <param name="uiCulture">Aktuelle Oberflächensprache</param>
        public static IEnumerable<BrowserFavorite> GetInfoSitesByUiCulture(string uiCulture)
        {
            // Uses the same exact, case-insensitive culture match as the hotel-map lookup. Because
            // nl-NL has its own 27-entry group here, a Dutch interface gets Dutch info sites even
            // though its hotel maps fall back to English.
            var list = InfoSitesFavorites.Where(s => s.UiCulture.Equals(uiCulture, StringComparison.InvariantCultureIgnoreCase));

            // Decides on the fallback by counting the filtered entries once. Any culture code
            // without a group, including null and the empty string, lands in the branch below.
            if (list == null || list.Count() == 0)
            {
                // Unlike the hotel-map lookup, the fallback is assigned to the same variable
                // instead of being returned. This way both paths reach the portal prepend that
                // follows. For "pt-PT", for example, this selects the 27 en-EN entries.
                list = InfoSitesFavorites.Where(s => s.UiCulture.Equals("en-EN", StringComparison.InvariantCultureIgnoreCase));
            }

            // The portal favorite is built from the caller's original uiCulture, not from the
            // culture of the list actually chosen, so the two can differ. For "pt-PT" the result
            // has 28 items: the first is tagged pt-PT and addresses the pt-PT portal page,
            // followed by 27 en-EN sites. For "pl-PL" the first item addresses the en-GB page
            // instead. GetPortalFavorite runs immediately when this method is called, while the
            // appended list part stays lazy and is filtered again on each enumeration.
            return new[] { GetPortalFavorite(uiCulture) }.Concat(list);
        }

        /// <summary>
        /// Basis-URL des TOTD-Webportals.
        /// </summary>
        public const string PortalBaseUrl = "https://portal.route-planner-tools.example";

        /// <summary>
        /// Anzeigetext des Portal-Favoriten.
        /// </summary>
        private const string PortalDisplayText = "portal.route-planner-tools.example";

        /// <summary>
        /// Fallback-Kultur für die Portal-URL, falls keine Culture-Zuordnung vorhanden ist.
        /// </summary>
        private const string PortalFallbackCulture = "en-GB";

        /// <summary>
        /// Kulturen, für die das Portal eine eigene Lokalisierung anbietet.
        /// </summary>
        private static readonly Dictionary<string, string> portalCultureByUiCulture = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "de-DE", "de-DE" },
            { "en-US", "en-US" },
            { "en-EN", "en-GB" },
            { "fr-FR", "fr-FR" },
            { "es-ES", "es-ES" },
            { "it-IT", "it-IT" },
            { "nl-NL", "nl-NL" },
            { "pt-PT", "pt-PT" },
            { "ro-RO", "ro-RO" },
            { "ru-RU", "ru-RU" },
            { "zh-CN", "zh-CN" },
            { "ja-JP", "ja-JP" }
        };

        /// <summary>
        /// Gibt die Portal-URL für die aktuelle Oberflächensprache zurück.
        /// Für Kulturen ohne eigene Zuordnung wird die Lokalisierung mit dem Fallback-Code verwendet.
        /// </summary>
        /// <param name="uiCulture">Aktuelle Oberflächensprache.</param>
        public static string GetPortalUrl(string uiCulture)
        {
            // Receives the portal culture either from the map or from the fallback constant. Only
            // these two sources ever reach the URL, never the raw uiCulture, so the query string
            // holds only culture codes written in this class.
            string portalCulture;
            // The emptiness test must come first. Dictionary.TryGetValue throws
            // ArgumentNullException for a null key, and the short-circuiting || keeps null from
            // reaching it. Lookup ignores case through the comparer given to the map, so "FR-fr"
            // resolves to "fr-FR". Because of that comparer, adding a key that differs from an
            // existing one only in case would make the static initializer throw, and the class
            // would fail on first use.
            if (string.IsNullOrEmpty(uiCulture) || !portalCultureByUiCulture.TryGetValue(uiCulture, out portalCulture))
            {
                // Culture codes the portal map does not list, such as "pl-PL", and null or empty
                // input all resolve to en-GB here.
                portalCulture = PortalFallbackCulture;
            }

            // Appends the culture-switch path to the base address. For "en-EN" the query becomes
            // culture=en-GB with returnUrl=%2F, the percent-encoded root path "/". portalCulture
            // is concatenated without escaping, which works because every value it can hold is a
            // plain code made of letters and a hyphen.
            return PortalBaseUrl + "/Language/SetCulture?culture=" + portalCulture + "&returnUrl=%2F";
        }

        /// <summary>
        /// Gibt den Portal-Favoriten für die aktuelle Oberflächensprache zurück.
        /// </summary>
        /// <param name="uiCulture">Aktuelle Oberflächensprache.</param>
        public static BrowserFavorite GetPortalFavorite(string uiCulture)
        {
            // Creates a fresh BrowserFavorite on every call, with the constant portal display text
            // and the raw uiCulture as its culture tag. That tag may be null, or a code with no
            // group in any catalogue; only the address is normalised through GetPortalUrl. For
            // "en-EN", for example, the tag stays en-EN while the address uses en-GB.
            return new BrowserFavorite(GetPortalUrl(uiCulture), PortalDisplayText, uiCulture);
        }

        /// <summary>
        /// Prüft, ob die übergebene URL eine Portal-Adresse ist.
        /// </summary>
        /// <param name="url">Zu prüfende URL.</param>
        public static bool IsPortalUrl(string url)
        {
            // A case-insensitive prefix test against the portal base address, so every address
            // GetPortalUrl produces passes. Among the items GetInfoSitesByUiCulture returns, only
            // the prepended portal favorite passes, since the fixed info-site addresses start with
            // a different host. Null or empty input returns false before StartsWith is reached,
            // where a null would otherwise throw.
            return !string.IsNullOrEmpty(url) &&
                   url.StartsWith(PortalBaseUrl, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the point-of-interest catalogue: six groups (de-DE, en-US, en-EN, es-ES, fr-FR,
        /// it-IT) of 15 entries each, 90 in all. It is returned whole with no language filter in
        /// this class, so any per-language selection falls to the caller, and there is no nl-NL
        /// group to select. The cached list itself is handed out, as with the other two catalogues.
        /// </summary>
        public static List<BrowserFavorite> PoiSearchFavorites
        {
            // Getter with the same build-once pattern as the other two catalogues. The backing
            // field is assigned only in this getter.
            get
            {
                // The first access constructs all 90 entries; later accesses skip this block and
                // return the existing list.
                if (poiSearchFavorites == null)
                {
                    // Each group pairs three general entries (web search, map search and hotel
                    // booking) with the same twelve regional hotel maps and translated texts found
                    // in the hotel-map catalogue. These are separate objects in a separate list,
                    // so editing one catalogue leaves the other unchanged. The en-US group lists
                    // the regional maps first, starting with the USA, and the three general
                    // entries last. Every other group begins with the general entries.
                    poiSearchFavorites = new List<BrowserFavorite>()
                    {
                        // DE
                        new BrowserFavorite("https://www.google.de", "Google", "de-DE"),
                        new BrowserFavorite("https://www.google.de/maps", "Google Maps", "de-DE"),
                        new BrowserFavorite("https://www.booking.com/de", "booking.com", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Nordeuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Zentraleuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Südeuropa", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in der Schweiz", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spanien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels auf den Balearen", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels auf den Kanaren", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Korsika", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sizilien", "de-DE"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in den USA", "de-DE"),

                        // EN
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in the USA", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Northern Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Central Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Southern Europe", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Switzerland", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spain", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels in the Balearic Islands", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels in the Canary Islands", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italy", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinia", "en-US"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicily", "en-US"),
                        new BrowserFavorite("https://www.booking.com/en-us", "booking.com", "en-US"),
                        new BrowserFavorite("https://www.google.com/maps", "Google Maps", "en-US"),
                        new BrowserFavorite("https://www.google.com", "Google", "en-US"),

                        // EN
                        new BrowserFavorite("https://www.google.com", "Google", "en-EN"),
                        new BrowserFavorite("https://www.google.com/maps", "Google Maps", "en-EN"),
                        new BrowserFavorite("https://www.booking.com/en-us", "booking.com", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Northern Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Central Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Southern Europe", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Switzerland", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spain", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels in the Balearic Islands", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels in the Canary Islands", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italy", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardinia", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicily", "en-EN"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels in the USA", "en-EN"),

                        // ES
                        new BrowserFavorite("https://www.google.es", "Google", "es-ES"),
                        new BrowserFavorite("https://www.google.es/maps", "Google Maps", "es-ES"),
                        new BrowserFavorite("https://www.booking.com/es", "booking.com", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hoteles en el norte de Europa", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hoteles en Europa Central", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hoteles en el sur de Europa", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hoteles en Suiza", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hoteles en España", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hoteles en las Islas Baleares", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hoteles en Canarias", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hoteles en Italia", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hoteles en Córcega", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hoteles en Cerdeña", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hoteles en Sicilia", "es-ES"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hoteles en USA", "es-ES"),

                        // FR
                        new BrowserFavorite("https://www.google.fr", "Google", "fr-FR"),
                        new BrowserFavorite("https://www.google.fr/maps", "Google Maps", "fr-FR"),
                        new BrowserFavorite("https://www.booking.com/fr", "booking.com", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hôtels en Europe du Nord", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hôtels en Europe centrale", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hôtels en Europe du Sud", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hôtels en Suisse", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hôtels en Espagne", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hôtels aux Baléares", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hôtels aux îles Canaries", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hôtels en Italie", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hôtels en Corse", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hôtels en Sardaigne", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hôtels en Sicile", "fr-FR"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hôtels aux États-Unis", "fr-FR"),

                        // IT
                        new BrowserFavorite("https://www.google.it", "Google", "it-IT"),
                        new BrowserFavorite("https://www.google.it/maps", "Google Maps", "it-IT"),
                        new BrowserFavorite("https://www.booking.com/it", "booking.com", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeNorth.html", "Hotels in Nord Europa", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeCentral.html", "Hotels in Europa centrale", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEuropeSouth.html", "Hotels in Europa meridionale", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSwitzerland.html", "Hotels in Svizzera", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapEspana.html", "Hotels in Spagna", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapBaleares.html", "Hotels nelle Isole Baleari", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCanaryIslands.html", "Hotels alle Isole Canarie", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapItalia.html", "Hotels in Italia", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapCorsica.html", "Hotels in Corsica", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSardinia.html", "Hotels in Sardegna", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapSicily.html", "Hotels in Sicilia", "it-IT"),
                        new BrowserFavorite("https://www.route-planner-tools.example/static-pages/HotelMapUSA.html", "Hotels negli Stati Uniti", "it-IT"),
                    };
                }
                // Returns the cached list. As with the other catalogues, callers receive the
                // shared instance, and any change they make persists for the rest of the process.
                return poiSearchFavorites;
            }
        }
    }
}
