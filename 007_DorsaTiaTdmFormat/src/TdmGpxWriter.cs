using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DorsaTia.TdmFormat;

/// <summary>
/// Writes TDM data into plain GPX documents. Existing TDM content is
/// replaced, other extensions stay untouched.
/// </summary>
public static class TdmGpxWriter
{
    /// <summary>
    /// Writes (or replaces) the document-level TDM block in metadata.
    /// </summary>
    public static void WriteDocumentInfo(XDocument document, TdmOrigin origin)
    {
        WriteDocumentInfo(document, origin, null);
    }

    /// <summary>
    /// Writes (or replaces) the document-level TDM block including the symbol
    /// library (format 3); null and empty catalogs write no SymbolCatalog.
    /// </summary>
    public static void WriteDocumentInfo(XDocument document, TdmOrigin origin, IEnumerable<TdmSymbolImage> symbolCatalog)
    {
        if (document == null)
            throw new ArgumentNullException(nameof(document));
        if (document.Root == null)
            throw new ArgumentException("Das GPX-Dokument hat kein Wurzelelement.", nameof(document));

        // Declared on the root so the TDM block serializes with the tdmr prefix instead of a
        // per-element xmlns.
        EnsureNamespaceDeclaration(document);

        // Everything lives under gpx/metadata - created on demand, always bound
        // to the document's GPX namespace (works for GPX 1.0 and 1.1 alike).
        XElement metadata = TdmXml.FindChild(document.Root, TdmConstants.ElementMetadata);
        if (metadata == null)
        {
            // New metadata takes the root's namespace, so it stays a GPX element in 1.0 and 1.1
            // files.
            metadata = new XElement(document.Root.Name.Namespace + TdmConstants.ElementMetadata);
            // AddFirst because GPX schemas require metadata as the first child of gpx.
            document.Root.AddFirst(metadata);
        }

        // Always written as the current format version, whatever version the file was read with.
        var tdm = new XElement(TdmConstants.Ns + TdmConstants.ElementTdm,
            new XAttribute(TdmConstants.AttributeVersion, TdmNumbers.Write(TdmConstants.FormatVersion)));

        if (origin != null && !origin.IsEmpty)
        {
            var originElement = new XElement(TdmConstants.Ns + TdmConstants.ElementOrigin);
            if (!string.IsNullOrEmpty(origin.App))
                originElement.Add(new XAttribute(TdmConstants.AttributeApp, origin.App));
            if (!string.IsNullOrEmpty(origin.Version))
                originElement.Add(new XAttribute(TdmConstants.AttributeVersion, origin.Version));
            tdm.Add(originElement);
        }

        XElement catalogElement = BuildSymbolCatalog(symbolCatalog);
        if (catalogElement != null)
            tdm.Add(catalogElement);

        // Replaces any existing Tdm block wholesale, so an origin or catalog not passed in is
        // dropped.
        TdmXml.Replace(metadata, TdmConstants.ElementTdm, tdm);
    }

    /// <summary>
    /// Builds the symbol library element (format 3); null for empty catalogs.
    /// Entries failing validation are omitted, the catalog is written with its
    /// canonical attribute order (id, mime, width, height).
    /// </summary>
    private static XElement BuildSymbolCatalog(IEnumerable<TdmSymbolImage> images)
    {
        if (images == null)
            return null;

        var catalog = new XElement(TdmConstants.Ns + TdmConstants.ElementSymbolCatalog);
        var ids = new HashSet<string>(StringComparer.Ordinal);
        long bytes = 0;
        int count = 0;

        foreach (TdmSymbolImage image in images)
        {
            if (image == null)
                continue;

            // Checked before validation, so at most 32 images are written; invalid entries past
            // the limit are not even examined.
            if (count >= TdmConstants.SymbolMaxImages)
                break;

            if (image.Validate() != TdmSymbolProblem.None)
                continue;

            // Ids and data are trimmed on output, so dedup works on the trimmed id: "a" and " a"
            // collide and only the first is kept.
            string id = image.Id.Trim();
            if (!ids.Add(id))
                continue;

            string base64 = image.Base64.Trim();
            long next = bytes + base64.Length;
            // Break, not continue: once the budget is exceeded no later image is written, keeping
            // the output order a prefix of the input.
            if (next > TdmConstants.SymbolMaxCatalogBase64Chars)
                break;

            bytes = next;

            var element = new XElement(TdmConstants.Ns + TdmConstants.ElementSymbolImage,
                new XAttribute(TdmConstants.AttributeId, id),
                new XAttribute(TdmConstants.AttributeMime, TdmConstants.SymbolMimePng),
                new XAttribute(TdmConstants.AttributeWidth, TdmNumbers.Write(image.Width)),
                new XAttribute(TdmConstants.AttributeHeight, TdmNumbers.Write(image.Height)));

            string name = TdmXml.Clean(image.Name);
            if (name != null)
                element.Add(new XAttribute(TdmConstants.AttributeName, name));

            element.Add(base64);
            catalog.Add(element);
            count++;
        }

        // Returns null when every entry was filtered out, so no empty SymbolCatalog element is
        // written.
        return catalog.HasElements ? catalog : null;
    }

    /// <summary>
    /// Writes (or replaces) the route defaults of a rte element: routing
    /// profile and map reference. Null or empty parts mean their removal.
    /// </summary>
    public static void WriteRouteDefaults(XElement rte, TdmRouteDefaults defaults)
    {
        if (rte == null)
            throw new ArgumentNullException(nameof(rte));

        EnsureNamespaceDeclaration(rte.Document);

        XElement element = null;
        if (defaults != null && !defaults.IsEmpty)
        {
            element = new XElement(TdmConstants.Ns + TdmConstants.ElementRouteDefaults);

            XElement profile = BuildProfile(defaults.RoutingProfile);
            if (profile != null)
                element.Add(profile);

            XElement map = BuildMap(defaults.Map);
            if (map != null)
                element.Add(map);

            // Defaults whose parts all build to nothing are removed, not written as an empty
            // element.
            if (!element.HasElements)
                element = null;
        }

        // A null element makes Replace remove any existing RouteDefaults.
        TdmXml.Replace(rte, TdmConstants.ElementRouteDefaults, element);
    }

    /// <summary>
    /// Writes (or removes, for null/empty data) the per-point routing profile
    /// override of a rtept element.
    /// </summary>
    public static void WriteRoutePointProfile(XElement rtept, TdmRoutingProfileData profile)
    {
        if (rtept == null)
            throw new ArgumentNullException(nameof(rtept));

        EnsureNamespaceDeclaration(rtept.Document);
        TdmXml.Replace(rtept, TdmConstants.ElementRoutingProfile, BuildProfile(profile));
    }

    /// <summary>
    /// Writes the structural marker of a routing point (format 2):
    /// ViaPoint or ShapingPoint in the Garmin Trip namespace; None leaves the
    /// point unchanged. The other flavour is removed first (ViaPoint and
    /// ShapingPoint are exclusive - never both on one point).
    /// </summary>
    public static void WriteRoutePointMarker(XElement rtept, TdmRoutePointMark mark)
    {
        if (rtept == null)
            throw new ArgumentNullException(nameof(rtept));

        // None is a no-op, not a removal; existing markers stay untouched.
        if (mark == TdmRoutePointMark.None)
            return;

        EnsureNamespaceDeclaration(rtept.Document);
        EnsureGarminTripNamespaceDeclaration(rtept.Document);

        string wanted = mark == TdmRoutePointMark.Via ? TdmConstants.ElementViaPoint : TdmConstants.ElementShapingPoint;
        string unwanted = mark == TdmRoutePointMark.Via ? TdmConstants.ElementShapingPoint : TdmConstants.ElementViaPoint;

        // Removing the other marker first keeps the two exclusive; otherwise the reader's
        // Shaping-first check could mask a new Via.
        foreach (XElement element in TdmXml.FindAnyInExtensions(rtept, unwanted))
            element.Remove();

        List<XElement> existing = TdmXml.FindAnyInExtensions(rtept, wanted);

        if (existing.Count > 0)
        {
            // Keeps the first existing marker and drops duplicates, leaving exactly one.
            for (int i = 1; i < existing.Count; i++)
                existing[i].Remove();
            return;
        }

        XElement extensions = TdmXml.FindExtensions(rtept);
        if (extensions == null)
            extensions = TdmXml.CreateExtensions(rtept);

        // Created in the Garmin Trip namespace so the trp declaration added above supplies its
        // prefix.
        extensions.Add(new XElement(TdmConstants.GarminTripNs + wanted));
    }

    /// <summary>
    /// Binds the Garmin Trip Extensions prefix on the document root so that
    /// ViaPoint/ShapingPoint elements can be written without prefix juggling.
    /// </summary>
    public static void EnsureGarminTripNamespaceDeclaration(XDocument document)
    {
        if (document == null || document.Root == null)
            return;

        XElement root = document.Root;

        foreach (XAttribute attribute in root.Attributes())
        {
            // Any existing declaration of the URI, under any prefix, is reused.
            if (attribute.IsNamespaceDeclaration
                && attribute.Value == TdmConstants.GarminTripNamespaceUri)
                return;
        }

        // If trp is already bound to another URI it is left alone and no second binding is added.
        if (root.Attribute(XNamespace.Xmlns + TdmConstants.GarminTripPrefix) != null)
            return;

        root.Add(new XAttribute(XNamespace.Xmlns + TdmConstants.GarminTripPrefix,
            TdmConstants.GarminTripNamespaceUri));
    }

    /// <summary>
    /// Writes (or removes, for null/empty data) the POI information of a wpt
    /// element.
    /// </summary>
    public static void WritePoi(XElement wpt, TdmPoiData poi)
    {
        if (wpt == null)
            throw new ArgumentNullException(nameof(wpt));

        EnsureNamespaceDeclaration(wpt.Document);

        XElement element = null;
        if (poi != null && !poi.IsEmpty)
        {
            element = new XElement(TdmConstants.Ns + TdmConstants.ElementPoi);

            TdmXml.AddValue(element, TdmConstants.ElementId, poi.Id);
            TdmXml.AddValue(element, TdmConstants.ElementCategory, poi.Category);
            TdmXml.AddValue(element, TdmConstants.ElementSymbol, poi.Symbol);

            // Format 3: a symbol from the catalog's image library is referenced
            // via Id (SymbolRef) - never the legacy key catalog at the same time.
            if (!string.IsNullOrEmpty(poi.SymbolRef))
                TdmXml.AddValue(element, TdmConstants.ElementSymbolRef, poi.SymbolRef);
            else if (!string.IsNullOrEmpty(poi.SymbolKey))
                TdmXml.AddValue(element, TdmConstants.ElementSymbolKey, poi.SymbolKey);

            TdmXml.AddValue(element, TdmConstants.ElementAddress, poi.Address);
            TdmXml.AddValue(element, TdmConstants.ElementPhone, poi.Phone);
            TdmXml.AddValue(element, TdmConstants.ElementWebsite, poi.Website);
            TdmXml.AddValue(element, TdmConstants.ElementComment, poi.Comment);
            TdmXml.AddValue(element, TdmConstants.ElementHashTags, poi.HashTags);

            // Out-of-range ratings are omitted rather than clamped, mirroring the reader.
            if (poi.Rating != null
                && poi.Rating.Value >= TdmConstants.RatingMin
                && poi.Rating.Value <= TdmConstants.RatingMax)
            {
                TdmXml.AddValue(element, TdmConstants.ElementRating, TdmNumbers.Write(poi.Rating.Value));
            }

            TdmXml.AddValue(element, TdmConstants.ElementColor, poi.Color);
            TdmXml.AddValue(element, TdmConstants.ElementSource, poi.Source);

            // A POI whose fields all produce no element is removed instead of written empty.
            if (!element.HasElements)
                element = null;
        }

        TdmXml.Replace(wpt, TdmConstants.ElementPoi, element);
    }

    /// <summary>
    /// Binds the TDM prefix on the document root (idempotent).
    /// </summary>
    public static void EnsureNamespaceDeclaration(XDocument document)
    {
        if (document == null || document.Root == null)
            return;

        XElement root = document.Root;

        foreach (XAttribute attribute in root.Attributes())
        {
            if (attribute.IsNamespaceDeclaration
                && attribute.Value == TdmConstants.NamespaceUri)
                return;
        }

        // An existing tdmr binding to a different URI is not overwritten.
        if (root.Attribute(XNamespace.Xmlns + TdmConstants.Prefix) != null)
            return;

        root.Add(new XAttribute(XNamespace.Xmlns + TdmConstants.Prefix, TdmConstants.NamespaceUri));
    }

    private static XElement BuildProfile(TdmRoutingProfileData profile)
    {
        if (profile == null || profile.IsEmpty)
            return null;

        var element = new XElement(TdmConstants.Ns + TdmConstants.ElementRoutingProfile);

        TdmXml.AddValue(element, TdmConstants.ElementName, profile.Name);
        TdmXml.AddValue(element, TdmConstants.ElementProvider, profile.Provider);
        TdmXml.AddValue(element, TdmConstants.ElementTravelMode, profile.TravelMode);
        TdmXml.AddValue(element, TdmConstants.ElementOptimization, profile.Optimization);
        TdmXml.AddValue(element, TdmConstants.ElementPreference, profile.Preference);
        TdmXml.AddValue(element, TdmConstants.ElementAvoids, profile.Avoids);

        return element.HasElements ? element : null;
    }

    private static XElement BuildMap(TdmMapReference map)
    {
        if (map == null || map.IsEmpty)
            return null;

        // Native keys sorted by app name for deterministic output.
        var nativeKeyElements = new List<XElement>();
        if (map.NativeKeys != null)
        {
            // Ordered by app name so repeated writes of the same data give identical XML.
            foreach (KeyValuePair<string, string> entry in map.NativeKeys.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(entry.Key) || string.IsNullOrEmpty(entry.Value))
                    continue;

                nativeKeyElements.Add(new XElement(TdmConstants.Ns + TdmConstants.ElementNativeKey,
                    new XAttribute(TdmConstants.AttributeApp, entry.Key),
                    entry.Value));
            }
        }

        // Decided after filtering native keys, so a map whose only keys are empty is not written.
        if (string.IsNullOrEmpty(map.Provider) && string.IsNullOrEmpty(map.Variant)
            && string.IsNullOrEmpty(map.Name) && nativeKeyElements.Count == 0)
            return null;

        var element = new XElement(TdmConstants.Ns + TdmConstants.ElementMap);

        // Provider and Variant are always written; "Other" is the fallback.
        TdmXml.AddValue(element, TdmConstants.ElementProvider,
            string.IsNullOrEmpty(map.Provider) ? "Other" : map.Provider);
        TdmXml.AddValue(element, TdmConstants.ElementVariant,
            string.IsNullOrEmpty(map.Variant) ? "Other" : map.Variant);
        TdmXml.AddValue(element, TdmConstants.ElementName, map.Name);

        foreach (XElement nativeKeyElement in nativeKeyElements)
            element.Add(nativeKeyElement);

        return element;
    }
}
