/*
 * Models a guided-tour delivery document for XmlSerializer. A DeliveryPackage wraps one
 * GuidedTour, which lists countries, names, descriptions, pictures, entry points and routes, and
 * each Route holds waypoints with their locations. Almost every element is bound to one fixed XML
 * namespace. The constructors of GuidedTour and DeliveryPackage preset fixed header values, so a
 * newly built object serializes with them unless a caller overwrites them.
 */
using System.Xml.Serialization;

#pragma warning disable CA1812 // Instanziertes Objekt von der XmlSerializer erzeugt
namespace CalleLin.Core.Models.Bimmer;
#pragma warning restore CA1812

/// <summary>
/// XmlRoot applies only when WayPoint is itself serialized as the document root. When it is nested
/// inside a Route, the element name comes from Route.WayPoints.
/// </summary>
[XmlRoot(ElementName = "WayPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
public class WayPoint
{
    [XmlElement(ElementName = "Id", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Id { get; set; }

    /// <summary>
    /// XmlArray writes a Locations wrapper element. Its children are named after the item type,
    /// Location, because no XmlArrayItem name is given.
    /// </summary>
    [XmlArray(ElementName = "Locations", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Location> Locations { get; set; }

    [XmlElement(ElementName = "Importance", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Importance { get; set; }
}

[XmlRoot(ElementName = "Route", Namespace = "http://com/ptvag/gtour/response/jaxb")]
public class Route
{
    /// <summary>
    /// Both attributes carry the namespace, so the serializer writes them with a namespace prefix
    /// rather than as plain unqualified attributes.
    /// </summary>
    [XmlAttribute(AttributeName = "Destination", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Destination { get; set; }

    [XmlAttribute(AttributeName = "Criteria", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Criteria { get; set; }

    /// <summary>
    /// XmlElement on a list emits each waypoint as a repeated WayPoint element directly under
    /// Route, with no wrapper, unlike the XmlArray lists used elsewhere.
    /// </summary>
    [XmlElement(ElementName = "WayPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<WayPoint> WayPoints { get; set; }
}

[XmlRoot(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
public class GuidedTour
{
    /// <summary>
    /// XmlSerializer runs this constructor before reading a document, so these values survive only
    /// when the input lacks the matching attribute or element.
    /// </summary>
    public GuidedTour()
    {
        Use = "MOTORCAR";
        Access = "EVERYDAY";
        // Each new instance gets a fresh GUID string as its Id.
        Id = Guid.NewGuid().ToString();
        TripType = "6";
    }

    [XmlElement(ElementName = "Id", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Id { get; set; }

    [XmlElement(ElementName = "TripType", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string TripType { get; set; }

    [XmlArray(ElementName = "Countries", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Country> Countries { get; set; }

    [XmlArray(ElementName = "Names", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Name> Names { get; set; }

    [XmlElement(ElementName = "Length", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public Length Length { get; set; }

    [XmlElement(ElementName = "Duration", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public Duration Duration { get; set; }

    [XmlArray(ElementName = "Descriptions", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Description> Descriptions { get; set; }

    [XmlArray(ElementName = "Pictures", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Picture> Pictures { get; set; }

    [XmlArray(ElementName = "EntryPoints", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<EntryPoint> EntryPoints { get; set; }

    [XmlArray(ElementName = "Routes", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<Route> Routes { get; set; }

    /// <summary>
    /// Use and Access have no namespace, so they are written as unqualified attributes, unlike the
    /// attributes on Route.
    /// </summary>
    [XmlAttribute(AttributeName = "use")]
    public string Use { get; set; }

    [XmlAttribute(AttributeName = "access")]
    public string Access { get; set; }
}

[XmlRoot(ElementName = "DeliveryPackage", Namespace = "http://com/ptvag/gtour/response/jaxb")]
public class DeliveryPackage
{
    /// <summary>
    /// Presets the package header attributes. As with GuidedTour, values read from a document
    /// replace them.
    /// </summary>
    public DeliveryPackage()
    {
        Origin = "Dorsatia";
        MinorVersion = "1";
        MajorVersion = "1";
        Category = "1100";
        Coverage = "EU";
        UpdateType = "BulkUpdate";
        Char_Set = "UTF-8";
        Category_Code_Desc = "../definitions/category.xml";
        XY_Type = "WGS84";
        Supplier_Code_Desc = "../definitions/supplier.xml";
        Country_Code_Desc = "../definitions/country.xml";
        Language_Code_Desc = "../definitions/language.xml";
        MapVersion = "PTV City Map";
        // CreationTime joins today's date as yyyy-MM-dd, a T, the current clock time as
        // HH:mm:ss.fff and a fixed +01:00 suffix.
        CreationTime = DateTime.Today.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss.fff") + "+01:00";
        VersionNo = "1.3.15";
    }


    [XmlElement(ElementName = "Origin", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Origin { get; set; }

    /// <summary>
    /// A single GuidedTour child element, which stays null unless a caller assigns one.
    /// </summary>
    [XmlElement(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public GuidedTour GuidedTour { get; set; }

    /// <summary>
    /// Xmlns has no constructor default, so it stays null unless set, and a null string attribute
    /// is left out when serializing.
    /// </summary>
    [XmlAttribute(AttributeName = "xmlns")]
    public string Xmlns { get; set; }

    [XmlAttribute(AttributeName = "MinorVersion")]
    public string MinorVersion { get; set; }

    [XmlAttribute(AttributeName = "MajorVersion")]
    public string MajorVersion { get; set; }

    [XmlAttribute(AttributeName = "Category")]
    public string Category { get; set; }

    [XmlAttribute(AttributeName = "Coverage")]
    public string Coverage { get; set; }

    [XmlAttribute(AttributeName = "UpdateType")]
    public string UpdateType { get; set; }

    [XmlAttribute(AttributeName = "Char_Set")]
    public string Char_Set { get; set; }

    [XmlAttribute(AttributeName = "Category_Code_Desc")]
    public string Category_Code_Desc { get; set; }

    [XmlAttribute(AttributeName = "XY_Type")]
    public string XY_Type { get; set; }

    [XmlAttribute(AttributeName = "Supplier_Code_Desc")]
    public string Supplier_Code_Desc { get; set; }

    [XmlAttribute(AttributeName = "Country_Code_Desc")]
    public string Country_Code_Desc { get; set; }

    [XmlAttribute(AttributeName = "Language_Code_Desc")]
    public string Language_Code_Desc { get; set; }

    [XmlAttribute(AttributeName = "MapVersion")]
    public string MapVersion { get; set; }

    [XmlAttribute(AttributeName = "CreationTime")]
    public string CreationTime { get; set; }

    [XmlAttribute(AttributeName = "VersionNo")]
    public string VersionNo { get; set; }
}
