using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DorsaTia.TdmFormat;

/// <summary>
/// Reads TDM data out of plain GPX documents. Missing elements yield null,
/// never an exception.
/// </summary>
public static class TdmGpxReader
{
    /// <summary>
    /// Reads the document-level TDM block. Null when the file carries no TDM
    /// information at all.
    /// </summary>
    public static TdmDocumentInfo ReadDocumentInfo(XDocument document)
    {
        if (document == null || document.Root == null)
            return null;

        XElement metadata = TdmXml.FindChild(document.Root, TdmConstants.ElementMetadata);
        XElement tdm = TdmXml.FindInExtensions(metadata, TdmConstants.ElementTdm);

        // Without metadata/extensions/Tdm the version cannot be read, so any TDM-namespace element
        // elsewhere marks the file as version 1 with no origin and an empty catalog.
        if (tdm == null)
        {
            // A stray TDM element collected somewhere else: still count as
            // TDM data, with version 1.
            return HasAnyTdmElement(document) ? new TdmDocumentInfo { Version = 1, Origin = null } : null;
        }

        var info = new TdmDocumentInfo();

        int version;
        // A missing or unparsable version attribute counts as the current format, not as 1.
        info.Version = TdmNumbers.TryRead(TdmXml.ReadAttribute(tdm, TdmConstants.AttributeVersion), out version)
            ? version
            : TdmConstants.FormatVersion;

        XElement origin = TdmXml.FindTdmChild(tdm, TdmConstants.ElementOrigin);
        if (origin != null)
        {
            var o = new TdmOrigin
            {
                App = TdmXml.ReadAttribute(origin, TdmConstants.AttributeApp),
                Version = TdmXml.ReadAttribute(origin, TdmConstants.AttributeVersion)
            };
            // An Origin element with neither attribute is treated as absent, so Origin stays null.
            if (!o.IsEmpty)
                info.Origin = o;
        }

        // Always a list, never null, even when no catalog element exists.
        info.SymbolCatalog = ReadSymbolCatalog(tdm);
        return info;
    }

    /// <summary>
    /// Symbol library (format 3.0): dedicated PNG images for user symbols.
    /// Malformed and duplicate entries are skipped; the image count and the
    /// total Base64 size are limited.
    /// </summary>
    private static List<TdmSymbolImage> ReadSymbolCatalog(XElement tdm)
    {
        var images = new List<TdmSymbolImage>();
        XElement catalog = TdmXml.FindTdmChild(tdm, TdmConstants.ElementSymbolCatalog);
        if (catalog == null)
            return images;

        var ids = new HashSet<string>(StringComparer.Ordinal);
        long bytes = 0;

        foreach (XElement element in catalog.Elements(TdmConstants.Ns + TdmConstants.ElementSymbolImage))
        {
            // Counts accepted images only, so skipped entries do not use up the limit of 32.
            if (images.Count >= TdmConstants.SymbolMaxImages)
                break;

            var image = new TdmSymbolImage
            {
                Id = TdmXml.ReadAttribute(element, TdmConstants.AttributeId),
                Mime = TdmXml.ReadAttribute(element, TdmConstants.AttributeMime),
                Name = TdmXml.ReadAttribute(element, TdmConstants.AttributeName),
                Base64 = TdmXml.Clean(element.Value)
            };

            int width;
            image.Width = TdmNumbers.TryRead(TdmXml.ReadAttribute(element, TdmConstants.AttributeWidth), out width) ? width : 0;

            int height;
            image.Height = TdmNumbers.TryRead(TdmXml.ReadAttribute(element, TdmConstants.AttributeHeight), out height) ? height : 0;

            // Validation runs before the duplicate check so an invalid entry cannot claim an id
            // and block a later valid one with the same id.
            if (image.Validate() != TdmSymbolProblem.None || !ids.Add(image.Id))
                continue;

            // Per-catalog budget over all images.
            long next = bytes + image.Base64.Length;
            // Stops rather than skipping: later, smaller images are not read once one overflows,
            // matching the writer's behaviour.
            if (next > TdmConstants.SymbolMaxCatalogBase64Chars)
                break;

            bytes = next;
            images.Add(image);
        }

        return images;
    }

    /// <summary>
    /// Reads the route defaults of a rte element: routing profile and map
    /// reference. Null when the route carries no defaults at all.
    /// </summary>
    public static TdmRouteDefaults ReadRouteDefaults(XElement rte)
    {
        XElement defaults = TdmXml.FindInExtensions(rte, TdmConstants.ElementRouteDefaults);
        if (defaults == null)
            return null;

        return new TdmRouteDefaults
        {
            RoutingProfile = ReadProfileElement(TdmXml.FindTdmChild(defaults, TdmConstants.ElementRoutingProfile)),
            Map = ReadMapElement(TdmXml.FindTdmChild(defaults, TdmConstants.ElementMap))
        };
    }

    /// <summary>
    /// Reads the per-point routing profile override of a rtept element.
    /// Null when the point carries no override.
    /// </summary>
    public static TdmRoutingProfileData ReadRoutePointProfile(XElement rtept)
    {
        return ReadProfileElement(TdmXml.FindInExtensions(rtept, TdmConstants.ElementRoutingProfile));
    }

    /// <summary>
    /// Reads the structural marker of a routing point (format 2): ViaPoint or
    /// ShapingPoint in the Garmin Trip namespace. None when the point carries
    /// no marker.
    /// </summary>
    public static TdmRoutePointMark ReadRoutePointMarker(XElement rtept)
    {
        if (rtept == null)
            return TdmRoutePointMark.None;

        // Shaping is checked first, so a point carrying both markers reads as Shaping.
        if (TdmXml.FindAnyInExtensions(rtept, TdmConstants.ElementShapingPoint).Count > 0)
            return TdmRoutePointMark.Shaping;

        if (TdmXml.FindAnyInExtensions(rtept, TdmConstants.ElementViaPoint).Count > 0)
            return TdmRoutePointMark.Via;

        return TdmRoutePointMark.None;
    }

    /// <summary>
    /// Reads the POI information of a wpt element.
    /// Null when the point carries no POI at all.
    /// </summary>
    public static TdmPoiData ReadPoi(XElement wpt)
    {
        XElement poi = TdmXml.FindInExtensions(wpt, TdmConstants.ElementPoi);
        if (poi == null)
            return null;

        var data = new TdmPoiData
        {
            Id = TdmXml.ReadValue(poi, TdmConstants.ElementId),
            Category = TdmXml.ReadValue(poi, TdmConstants.ElementCategory),
            Symbol = TdmXml.ReadValue(poi, TdmConstants.ElementSymbol),
            SymbolKey = TdmXml.ReadValue(poi, TdmConstants.ElementSymbolKey),
            SymbolRef = TdmXml.ReadValue(poi, TdmConstants.ElementSymbolRef),
            Address = TdmXml.ReadValue(poi, TdmConstants.ElementAddress),
            Phone = TdmXml.ReadValue(poi, TdmConstants.ElementPhone),
            Website = TdmXml.ReadValue(poi, TdmConstants.ElementWebsite),
            Comment = TdmXml.ReadValue(poi, TdmConstants.ElementComment),
            HashTags = TdmXml.ReadValue(poi, TdmConstants.ElementHashTags),
            Source = TdmXml.ReadValue(poi, TdmConstants.ElementSource),
            Color = TdmXml.ReadValue(poi, TdmConstants.ElementColor)
        };

        int rating;
        if (TdmNumbers.TryRead(TdmXml.ReadValue(poi, TdmConstants.ElementRating), out rating))
        {
            // A parsed rating outside 0..5 leaves Rating unset instead of failing the whole POI.
            if (rating >= TdmConstants.RatingMin && rating <= TdmConstants.RatingMax)
                data.Rating = rating;
        }

        return data;
    }

    /// <summary>
    /// Whether this GPX document carries TDM information at all.
    /// </summary>
    public static bool IsTdmGpx(XDocument document)
    {
        if (document == null || document.Root == null)
            return false;

        foreach (XElement element in document.Root.DescendantsAndSelf())
        {
            if (element.Name.Namespace == TdmConstants.Ns)
                return true;

            foreach (XAttribute attribute in element.Attributes())
            {
                // A bare namespace declaration with no TDM elements already counts, unlike
                // HasAnyTdmElement.
                if (attribute.IsNamespaceDeclaration
                    && attribute.Value == TdmConstants.NamespaceUri)
                    return true;
            }
        }
        return false;
    }

    private static TdmRoutingProfileData ReadProfileElement(XElement profile)
    {
        if (profile == null)
            return null;

        return new TdmRoutingProfileData
        {
            Name = TdmXml.ReadValue(profile, TdmConstants.ElementName),
            Provider = TdmXml.ReadValue(profile, TdmConstants.ElementProvider),
            TravelMode = TdmXml.ReadValue(profile, TdmConstants.ElementTravelMode),
            Optimization = TdmXml.ReadValue(profile, TdmConstants.ElementOptimization),
            Preference = TdmXml.ReadValue(profile, TdmConstants.ElementPreference),
            Avoids = TdmXml.ReadValue(profile, TdmConstants.ElementAvoids)
        };
    }

    private static TdmMapReference ReadMapElement(XElement map)
    {
        if (map == null)
            return null;

        var data = new TdmMapReference
        {
            Provider = TdmXml.ReadValue(map, TdmConstants.ElementProvider),
            Variant = TdmXml.ReadValue(map, TdmConstants.ElementVariant),
            Name = TdmXml.ReadValue(map, TdmConstants.ElementName),
            NativeKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        };

        // Dictionary is case-insensitive; for app names differing only in case, the first in
        // document order is kept.
        foreach (XElement element in map.Elements(TdmConstants.Ns + TdmConstants.ElementNativeKey))
        {
            string app = TdmXml.ReadAttribute(element, TdmConstants.AttributeApp);
            string value = TdmXml.Clean(element.Value);
            if (!string.IsNullOrEmpty(app) && !string.IsNullOrEmpty(value) && !data.NativeKeys.ContainsKey(app))
                data.NativeKeys.Add(app, value);
        }

        return data;
    }

    private static bool HasAnyTdmElement(XDocument document)
    {
        // Only elements count here; a declaration alone does not make the file TDM.
        foreach (XElement element in document.Root.DescendantsAndSelf())
        {
            if (element.Name.Namespace == TdmConstants.Ns)
                return true;
        }
        return false;
    }
}
