/*
 * Supplies a fixed, per-culture list of browser favorites and builds a culture-specific entry that
 * opens the portal. A caller passes any culture name to FuerKultur, and Td8Kultur reduces it to
 * one of a small set of supported culture codes. The static table Alle is then filtered to the
 * rows tagged with that code, and the generic English block is used when no row matches. PortalUrl
 * turns the same code into the portal's culture through a lookup table, and that entry is placed
 * first in the returned list. All state is static and read-only, so the methods need no setup and
 * no particular call order.
 */
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Infoseiten;

/// <summary>
/// Account-unabhängige Favoritenliste (Übersetzungen, Wetter, Routing, Hotels) je UI-Kultur.
/// </summary>
public static class InfoSitesFavorites
{
    /// <summary>
    /// Base of every address that PortalUrl builds. The SetCulture path is appended directly after
    /// it, so it must not end with a slash or the result would contain a double slash.
    /// </summary>
    public const string PortalBaseUrl = "https://portal.dorsatia.com";

    /// <summary>Anzeigeadresse des Portal-Eintrags.</summary>
    public const string PortalDisplayText = "portal.dorsatia.com";

    /// <summary>Fallback bei unbekannter UI-Kultur.</summary>
    public const string PortalFallbackCulture = "en-GB";

    /// <summary>
    /// Master table of favorites: each row holds a URL, its display text and the culture code it
    /// belongs to, and FuerKultur selects rows by that third value, ignoring case. Row order within
    /// a culture is the order callers receive, because filtering keeps declaration order. Culture
    /// tags must match, ignoring case, a code that Td8Kultur returns; rows with any other tag are
    /// never selected. The en-EN block is also the fallback for cultures without rows, such as
    /// pt-PT or ja-JP. The display text is independent of the URL, as the static-page rows show.
    /// </summary>
    public static readonly IReadOnlyList<BrowserFavorite> Alle = new[]
    {
        new BrowserFavorite("https://www.dorsatia.de", "www.dorsatia.de", "de-DE"),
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

        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchDE.html", "www.booking.com", "de-DE"),
        new BrowserFavorite("https://www.camping.info/de", "www.camping.info", "de-DE"),
        new BrowserFavorite("https://stellplatz.info/", "www.stellplatz.info", "de-DE"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "de-DE"),

        new BrowserFavorite("https://www.openstreetmap.org/directions", "www.openstreetmap.org", "de-DE"),
        new BrowserFavorite("https://www.google.de/maps", "www.google.de/maps", "de-DE"),

        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "de-DE"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "de-DE"),

        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=en&u=www.dorsatia.de", "www.dorsatia.de", "en-US"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchEN.html", "www.booking.com", "en-US"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "en-US"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "en-US"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "en-US"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "en-US"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "en-US"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "en-US"),
        new BrowserFavorite("https://www.wikiloc.com", "www.wikiloc.com", "en-US"),

        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=en&u=www.dorsatia.de", "www.dorsatia.de", "en-EN"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchEN.html", "www.booking.com", "en-EN"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "en-EN"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "en-EN"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "en-EN"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "en-EN"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "en-EN"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "en-EN"),
        new BrowserFavorite("https://www.wikiloc.com", "www.wikiloc.com", "en-EN"),

        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=es&u=www.dorsatia.de", "www.dorsatia.de", "es-ES"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchES.html", "www.booking.com", "es-ES"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "es-ES"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "es-ES"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "es-ES"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "es-ES"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "es-ES"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "es-ES"),
        new BrowserFavorite("https://es.wikiloc.com", "www.wikiloc.com", "es-ES"),

        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=fr&u=www.dorsatia.de", "www.dorsatia.de", "fr-FR"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchFR.html", "www.booking.com", "fr-FR"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "fr-FR"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "fr-FR"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "fr-FR"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "fr-FR"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "fr-FR"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "fr-FR"),
        new BrowserFavorite("https://fr.wikiloc.com", "www.wikiloc.com", "fr-FR"),

        new BrowserFavorite("https://translate.google.com/translate?sl=de&tl=it&u=www.dorsatia.de", "www.dorsatia.de", "it-IT"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchIT.html", "www.booking.com", "it-IT"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "it-IT"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "it-IT"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "it-IT"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "it-IT"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "it-IT"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "it-IT"),
        new BrowserFavorite("https://it.wikiloc.com", "www.wikiloc.com", "it-IT"),

        new BrowserFavorite("https://translate.google.com/translate?sl=nl&tl=en&u=www.dorsatia.de", "www.dorsatia.de", "nl-NL"),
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
        new BrowserFavorite("https://www.dorsatia.de/static-pages/HotelSearchEN.html", "www.booking.com", "nl-NL"),
        new BrowserFavorite("https://www.camping.info", "www.camping.info", "nl-NL"),
        new BrowserFavorite("https://www.acsi.eu", "www.acsi.eu", "nl-NL"),
        new BrowserFavorite("https://www.icloud.com/photos", "www.icloud.com/photos", "nl-NL"),
        new BrowserFavorite("https://www.icloud.com/contacts", "www.icloud.com/contacts", "nl-NL"),
        new BrowserFavorite("https://overpass-turbo.eu", "www.overpass-turbo.eu", "nl-NL"),
        new BrowserFavorite("https://transeurotrail.org", "www.transeurotrail.org", "nl-NL"),
        new BrowserFavorite("https://nl.wikiloc.com", "www.wikiloc.com", "nl-NL"),
    };

    /// <summary>
    /// Reduces a free-form culture name to one of twelve codes that the rest of this class
    /// understands, and never returns null. Region parts other than en-US are discarded, so "de-AT"
    /// and "de-CH" both give "de-DE", and "en-GB" or "en-AU" give "en-EN".
    /// </summary>
    public static string Td8Kultur(string? cultureName)
    {
        // Null, empty or whitespace-only input falls back to the generic English code instead of
        // throwing, so FuerKultur tolerates a missing culture.
        if (string.IsNullOrWhiteSpace(cultureName))
            return "en-EN";

        // Trimming first lets " en-US " still match the exact US check below, and it keeps leading
        // spaces out of the language part.
        var trimmed = cultureName.Trim();
        // en-US is the only region kept distinct, because it has its own block in Alle and maps to
        // itself in the portal table. The comparison ignores case, so "EN-us" matches too, but a
        // longer tag such as "en-US-x" is not equal and ends up as "en-EN".
        if (trimmed.Equals("en-US", StringComparison.OrdinalIgnoreCase))
            return "en-US";

        // Only a hyphen separates language from region. "de_AT" has no hyphen, so the whole string
        // "de_at" becomes the language part, matches no case and ends as "en-EN". Invariant
        // lowercasing makes "DE-de" map like "de-DE". A lone "-" splits into an empty first part,
        // which also lands in the default.
        var lang = trimmed.Split('-')[0].ToLowerInvariant();
        // Unknown languages become "en-EN". Five codes produced here (pt-PT, ro-RO, ru-RU, zh-CN,
        // ja-JP) have no rows in Alle. For those, FuerKultur returns the en-EN rows but still
        // builds the portal entry with the culture's own code.
        return lang switch
        {
            "de" => "de-DE",
            "en" => "en-EN",
            "fr" => "fr-FR",
            "es" => "es-ES",
            "it" => "it-IT",
            "nl" => "nl-NL",
            "pt" => "pt-PT",
            "ro" => "ro-RO",
            "ru" => "ru-RU",
            "zh" => "zh-CN",
            "ja" => "ja-JP",
            _ => "en-EN",
        };
    }

    /// <summary>
    /// Translates a code from Td8Kultur into the culture value sent to the portal's SetCulture
    /// path. Every key maps to itself except "en-EN", which becomes "en-GB". Keys are compared
    /// ignoring case. A code missing here gets PortalFallbackCulture in PortalUrl, so a culture
    /// added to Td8Kultur also needs a row here to get its own portal language.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> PortalKulturJeSprache =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["de-DE"] = "de-DE",
            ["en-US"] = "en-US",
            ["en-EN"] = "en-GB",
            ["fr-FR"] = "fr-FR",
            ["es-ES"] = "es-ES",
            ["it-IT"] = "it-IT",
            ["nl-NL"] = "nl-NL",
            ["pt-PT"] = "pt-PT",
            ["ro-RO"] = "ro-RO",
            ["ru-RU"] = "ru-RU",
            ["zh-CN"] = "zh-CN",
            ["ja-JP"] = "ja-JP",
        };

    /// <summary>
    /// Builds the portal address that switches the portal's language and then returns to its root
    /// page. It expects a code as produced by Td8Kultur; a raw name such as "de-AT" is not a key
    /// and yields the fallback. Example: "en-EN" looks up "en-GB", giving
    /// culture=en-GB&amp;returnUrl=%2F, and null gives the same result through the fallback.
    /// </summary>
    public static string PortalUrl(string? td8Kultur)
    {
        // Set either by TryGetValue or by the fallback branch, so it always has a value before
        // use. The null-forgiving operator on the out argument only satisfies nullable analysis,
        // since every value in the table is a non-null string.
        string cultureKey;
        // The empty check must come first, because a null key makes a Dictionary lookup throw.
        // Whitespace-only input passes this check but fails the lookup, so it also falls back.
        if (string.IsNullOrEmpty(td8Kultur) || !PortalKulturJeSprache.TryGetValue(td8Kultur, out cultureKey!))
            cultureKey = PortalFallbackCulture;

        // returnUrl carries "/" percent-encoded as %2F so that it is read as one query value. The
        // culture value is inserted unencoded, which works because every value it can take
        // consists only of letters and a hyphen.
        return $"{PortalBaseUrl}/Language/SetCulture?culture={cultureKey}&returnUrl=%2F";
    }

    /// <summary>
    /// Returns the favorites to show for a culture: the portal entry first, then the rows of the
    /// matching block in table order. Example: "fr-CA" becomes "fr-FR", picks the fr-FR rows and
    /// prepends a portal entry for fr-FR. "pt-BR" becomes "pt-PT", finds no rows, takes the en-EN
    /// rows instead, and still prepends a portal entry tagged pt-PT whose URL asks for pt-PT.
    /// </summary>
    public static IReadOnlyList<BrowserFavorite> FuerKultur(string cultureName)
    {
        // Normalizing first means a null or blank argument is handled despite the non-nullable
        // parameter, yielding the en-EN rows.
        var kultur = Td8Kultur(cultureName);
        // ToList copies the matching references into a new list for each call. This is required
        // because the insert below must not alter the shared static table. The result keeps the
        // order of Alle.
        var list = Alle.Where(f =>
            f.UiCulture.Equals(kultur, StringComparison.OrdinalIgnoreCase)).ToList();

        // Happens for codes that Td8Kultur can return but Alle has no rows for; with the current
        // table these are pt-PT, ro-RO, ru-RU, zh-CN and ja-JP.
        if (list.Count == 0)
        {
            // The fallback is the generic English block, not en-US, so these users see the same
            // rows as an en-GB user. If no en-EN rows existed, the list would stay empty and only
            // the portal entry would be returned.
            list = Alle.Where(f =>
                f.UiCulture.Equals("en-EN", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Inserted after the fallback decision, so the portal entry uses the normalized code of
        // the request rather than en-EN. Its culture tag and the portal language therefore follow
        // the requested culture even when the rest of the list is English. Index 0 puts it ahead
        // of every table row.
        list.Insert(0, new BrowserFavorite(PortalUrl(kultur), PortalDisplayText, kultur));
        return list;
    }
}
