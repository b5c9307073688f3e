/*
 * Central table of constants for the TDM GPX extension: namespace URIs and prefixes, element and
 * attribute local names, the rating range, symbol library limits and app identifiers. The
 * XNamespace fields are combined with the element name strings (for example Ns + ElementTdm) to
 * build the qualified names used when reading and writing, so each name is declared only here.
 */
using System.Xml.Linq;

namespace DorsaTia.TdmFormat;

/// <summary>
/// Namespace URIs, prefixes and limits of the TDM GPX extension.
/// </summary>
public static class TdmConstants
{
    /// <summary>
    /// Namespace declarations are matched against this string by exact comparison, so changing it
    /// stops files written with the old value from being detected as TDM data.
    /// </summary>
    public const string NamespaceUri = "http://www.routeplanner.example/xmlschemas/TdmRouteExtension/v1";
    /// <summary>
    /// Only the xmlns binding on the root uses the prefix; elements are matched by namespace, so a
    /// document that binds the URI to another prefix still reads correctly.
    /// </summary>
    public const string Prefix = "tdmr";
    /// <summary>Current version of the TDM model.</summary>
    public const int FormatVersion = 3;

    public const string GpxNamespaceUri = "http://www.topografix.com/GPX/1/1";
    public const string GarminTripNamespaceUri = "http://www.garmin.com/xmlschemas/TripExtensions/v1";
    public const string GarminTripPrefix = "trp";

    public static readonly XNamespace Ns = XNamespace.Get(NamespaceUri);
    public static readonly XNamespace GpxNs = XNamespace.Get(GpxNamespaceUri);
    public static readonly XNamespace GarminTripNs = XNamespace.Get(GarminTripNamespaceUri);

    /// <summary>
    /// These two markers are qualified with GarminTripNs, not Ns, and a point never carries both.
    /// </summary>
    public const string ElementViaPoint = "ViaPoint";
    public const string ElementShapingPoint = "ShapingPoint";

    /// <summary>
    /// The writer creates metadata in the root element's own namespace rather than GpxNs, so both
    /// GPX 1.0 and 1.1 files keep a consistent namespace.
    /// </summary>
    public const string ElementGpx = "gpx";
    public const string ElementMetadata = "metadata";
    public const string ElementExtensions = "extensions";
    public const string ElementRte = "rte";
    public const string ElementRtept = "rtept";
    public const string ElementTrkseg = "trkseg";
    public const string ElementWpt = "wpt";

    public const string ElementTdm = "Tdm";
    public const string ElementOrigin = "Origin";
    public const string ElementRouteDefaults = "RouteDefaults";
    public const string ElementRoutingProfile = "RoutingProfile";
    public const string ElementMap = "Map";
    public const string ElementNativeKey = "NativeKey";
    public const string ElementPoi = "Poi";
    public const string ElementSymbolCatalog = "SymbolCatalog";
    public const string ElementSymbolImage = "SymbolImage";

    public const string ElementName = "Name";
    public const string ElementProvider = "Provider";
    public const string ElementTravelMode = "TravelMode";
    public const string ElementOptimization = "Optimization";
    public const string ElementPreference = "Preference";
    public const string ElementAvoids = "Avoids";
    public const string ElementVariant = "Variant";

    public const string ElementId = "Id";
    public const string ElementCategory = "Category";
    public const string ElementSymbol = "Symbol";
    public const string ElementSymbolKey = "SymbolKey";
    public const string ElementSymbolRef = "SymbolRef";
    public const string ElementAddress = "Address";
    public const string ElementPhone = "Phone";
    public const string ElementWebsite = "Website";
    public const string ElementComment = "Comment";
    public const string ElementHashTags = "HashTags";
    public const string ElementRating = "Rating";
    public const string ElementColor = "Color";
    public const string ElementSource = "Source";

    /// <summary>
    /// Attributes are written without a namespace, unlike the child elements.
    /// </summary>
    public const string AttributeVersion = "version";
    public const string AttributeApp = "app";
    public const string AttributeId = "id";
    public const string AttributeMime = "mime";
    public const string AttributeWidth = "width";
    public const string AttributeHeight = "height";
    public const string AttributeName = "name";

    /// <summary>
    /// Inclusive range: a rating of 6 or -1 is dropped on read and never written.
    /// </summary>
    public const int RatingMin = 0;
    public const int RatingMax = 5;

    // Symbol library (format 3): POIs reference images by Id; every
    // constraint is declared here once.
    public const string SymbolMimePng = "image/png";
    public const int SymbolMaxPixels = 64;
    public const int SymbolMaxImageBytes = 16384;
    /// <summary>
    /// Reading and writing both stop once this many valid images have been kept.
    /// </summary>
    public const int SymbolMaxImages = 32;
    /// <summary>
    /// A running total of Base64 characters; the first image that would exceed it ends the loop.
    /// For example, 500000 characters already kept plus a 30000-character image gives 530000, so
    /// that image and every later one is dropped.
    /// </summary>
    public const int SymbolMaxCatalogBase64Chars = 524288;

    public const string AppTd8 = "TD8";
    public const string AppTdm = "TDM";
    public const string AppTdp = "TDP";
    public const string AppGsr = "GSR";
}
