/*
 * Maps a guided-tour XML document onto classes for System.Xml.Serialization. DeliveryPackage sits
 * at the top and holds a GuidedTour, which holds names, countries, descriptions, pictures, entry
 * points, and routes made of waypoints and their locations. Every element uses one fixed namespace
 * URI, and the serializer binds an element only when both its name and its namespace match.
 * Wrapped lists use XmlArray, which gives a container element whose children are named after the
 * item class, while Route.WayPoints is written as repeated elements with no wrapper. GuidedTour
 * and DeliveryPackage fill in default values in their constructors, and the serializer overwrites
 * those defaults when reading a document that supplies them.
 */
using System;
using System.Xml.Serialization;

namespace DorsaTia.Models.Bimmer
{
    /// <summary>
    /// The XmlRoot settings on these classes apply only when a type is serialized as the document
    /// root; inside a tour, the XmlElement or XmlArray attribute on the referencing property
    /// decides the element name.
    /// </summary>
    [XmlRoot(ElementName = "Name", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Name
    {

        /// <summary>
        /// This attribute has no namespace, unlike the elements in this file, so it is written
        /// unprefixed; together with Text it gives one name per language.
        /// </summary>
        [XmlAttribute(AttributeName = "Language_Code")]
        public string Language_Code { get; set; }

        [XmlElement(ElementName = "Text", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "Country", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Country
    {

        [XmlElement(ElementName = "CountryCode", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string CountryCode { get; set; }

        /// <summary>
        /// This is a single Name element, not a list, so a country holds only one localized name
        /// here.
        /// </summary>
        [XmlElement(ElementName = "Name", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public Name Name { get; set; }
    }

    [XmlRoot(ElementName = "Length", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Length
    {

        /// <summary>
        /// Only the Unit attribute is mapped, so any text content of the element is not read into
        /// this class; the same holds for Duration.
        /// </summary>
        [XmlAttribute(AttributeName = "Unit")]
        public string Unit { get; set; }
       
    }

    [XmlRoot(ElementName = "Duration", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Duration
    {

        [XmlAttribute(AttributeName = "Unit")]
        public string Unit { get; set; }
        
    }

    [XmlRoot(ElementName = "Description", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Description
    {

        /// <summary>
        /// Description has the same shape as Name; the serializer writes attributes before child
        /// elements whatever the declaration order, so both produce the same XML layout.
        /// </summary>
        [XmlElement(ElementName = "Text", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Text { get; set; }

        [XmlAttribute(AttributeName = "Language_Code")]
        public string Language_Code { get; set; }
    }

    [XmlRoot(ElementName = "Picture", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Picture
    {

        /// <summary>
        /// All four picture values are kept as text, so nothing is checked or converted on reading,
        /// and a caller must parse Width and Height itself.
        /// </summary>
        [XmlElement(ElementName = "Reference", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Reference { get; set; }

        [XmlElement(ElementName = "Encoding", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Encoding { get; set; }


        [XmlElement(ElementName = "Width", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Width { get; set; }

        [XmlElement(ElementName = "Height", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Height { get; set; }

    }

    [XmlRoot(ElementName = "EntryPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class EntryPoint
    {

        /// <summary>
        /// Route comes from an attribute and the element's own inner text lands in Text; an
        /// EntryPoint with Route attribute r1 and inner text abc yields Route r1 and Text abc.
        /// </summary>
        [XmlAttribute(AttributeName = "Route")]
        public string Route { get; set; }

        [XmlText]
        public string Text { get; set; }

    }

    [XmlRoot(ElementName = "ParsedStreetName", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class ParsedStreetName
    {

        [XmlElement(ElementName = "StreetName", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string StreetName { get; set; }

    }

    [XmlRoot(ElementName = "ParsedStreetAddress", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class ParsedStreetAddress
    {


        [XmlElement(ElementName = "ParsedStreetName", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public ParsedStreetName ParsedStreetName { get; set; }
    }

    [XmlRoot(ElementName = "ParsedPlace", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class ParsedPlace
    {

        [XmlElement(ElementName = "PlaceLevel2", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string PlaceLevel2 { get; set; }

        [XmlElement(ElementName = "PlaceLevel3", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string PlaceLevel3 { get; set; }

        [XmlElement(ElementName = "PlaceLevel4", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string PlaceLevel4 { get; set; }

    }

    [XmlRoot(ElementName = "PostalCode", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class PostalCode
    {

        [XmlElement(ElementName = "NT_Postal", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string NT_Postal { get; set; }

    }

    [XmlRoot(ElementName = "ParsedAddress", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class ParsedAddress
    {

        [XmlElement(ElementName = "ParsedStreetAddress", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public ParsedStreetAddress ParsedStreetAddress { get; set; }

        [XmlElement(ElementName = "ParsedPlace", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public ParsedPlace ParsedPlace { get; set; }

        [XmlElement(ElementName = "PostalCode", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public PostalCode PostalCode { get; set; }

        [XmlElement(ElementName = "CountryCode", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string CountryCode { get; set; }

    }

    /// <summary>
    /// Reaching a street name takes
    /// Address.ParsedAddress.ParsedStreetAddress.ParsedStreetName.StreetName; any element missing
    /// from the input leaves its object null, so each step needs a null check.
    /// </summary>
    [XmlRoot(ElementName = "Address", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Address
    {

        [XmlElement(ElementName = "ParsedAddress", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public ParsedAddress ParsedAddress { get; set; }

    }

    [XmlRoot(ElementName = "GeoPosition", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class GeoPosition
    {

        /// <summary>
        /// Coordinates stay as text; converting them to numbers with the current culture can
        /// misread a dot decimal separator, so the invariant culture suits documents written with
        /// dots.
        /// </summary>
        [XmlElement(ElementName = "Latitude", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Latitude { get; set; }

        [XmlElement(ElementName = "Longitude", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Longitude { get; set; }

    }

    /// <summary>
    /// This class shares its name with Location from the WPF map control library, so any file that
    /// imports both namespaces must qualify the name.
    /// </summary>
    [XmlRoot(ElementName = "Location", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Location
    {

        [XmlElement(ElementName = "Address", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public Address Address { get; set; }

        [XmlElement(ElementName = "GeoPosition", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public GeoPosition GeoPosition { get; set; }

    }

    [XmlRoot(ElementName = "WayPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class WayPoint
    {
        [XmlElement(ElementName = "Id", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Id { get; set; }

        /// <summary>
        /// This is a wrapped list: a Locations element with one Location child per entry, named
        /// after this class, so renaming the class changes the XML it reads and writes.
        /// </summary>
        [XmlArray(ElementName = "Locations", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Location> Locations { get; set; }

        [XmlElement(ElementName = "Importance", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Importance { get; set; }
    }

    [XmlRoot(ElementName = "Route", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class Route
    {

        /// <summary>
        /// Destination and Criteria carry the namespace, unlike the other attributes here, so the
        /// serializer writes them with a prefix and reads them back only when that prefix resolves
        /// to the same URI.
        /// </summary>
        [XmlAttribute(AttributeName = "Destination", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Destination { get; set; }

        [XmlAttribute(AttributeName = "Criteria", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Criteria { get; set; }

        /// <summary>
        /// XmlElement on a list produces repeated WayPoint elements directly under Route, in list
        /// order, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "WayPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<WayPoint> WayPoints { get; set; }
    }

    [XmlRoot(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public class GuidedTour
    {
        /// <summary>
        /// The serializer also calls this constructor when reading, so elements missing from the
        /// input keep these defaults, and every instance starts with a fresh GUID as Id until an Id
        /// element overwrites it.
        /// </summary>
        public GuidedTour()
        {
            Use = "MOTORCAR";
            Access = "EVERYDAY";
            Id = Guid.NewGuid().ToString();
            TripType = "6";
        }

        [XmlElement(ElementName = "Id", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Id { get; set; }

        [XmlElement(ElementName = "TripType", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string TripType { get; set; }

        /// <summary>
        /// The lists start null; on writing, a null list produces no wrapper element, while an
        /// empty list produces an empty wrapper, and on reading, an absent wrapper leaves the
        /// property null.
        /// </summary>
        [XmlArray(ElementName = "Countries", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Country> Countries { get; set; }

        [XmlArray(ElementName = "Names", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Name> Names { get; set; }

        [XmlElement(ElementName = "Length", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public Length Length { get; set; }

        [XmlElement(ElementName = "Duration", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public Duration Duration { get; set; }

        [XmlArray(ElementName = "Descriptions", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Description> Descriptions { get; set; }

        [XmlArray(ElementName = "Pictures", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Picture> Pictures { get; set; }

        [XmlArray(ElementName = "EntryPoints", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<EntryPoint> EntryPoints { get; set; }

        [XmlArray(ElementName = "Routes", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public System.Collections.Generic.List<Route> Routes { get; set; }

        /// <summary>
        /// These attribute names are lowercase, unlike the element names, and XML name matching is
        /// case-sensitive, so the spelling must match the document exactly.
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
        /// These root attribute defaults are written unchanged unless the caller replaces them, and
        /// none of them has a namespace, so all are written unprefixed.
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
            // The value joins today's date and the current clock time with milliseconds, then adds
            // a fixed +01:00 suffix that does not come from the machine's time zone; at
            // 14:05:09.123 the time part reads T14:05:09.123+01:00.
            CreationTime = $"{DateTime.Today.ToString("yyyy-MM-dd")}T{DateTime.Now.ToString("HH:mm:ss.fff")}+01:00";
            VersionNo = "1.3.15";
        }

        [XmlElement(ElementName = "Origin", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public string Origin { get; set; }

        /// <summary>
        /// The constructor does not create a GuidedTour, so it stays null until assigned, and a
        /// null element is left out when writing.
        /// </summary>
        [XmlElement(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
        public GuidedTour GuidedTour { get; set; }
        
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

        /// <summary>
        /// The creation time is kept as a string, so reading a document never parses or checks its
        /// format.
        /// </summary>
        [XmlAttribute(AttributeName = "CreationTime")]
        public string CreationTime { get; set; }

        [XmlAttribute(AttributeName = "VersionNo")]
        public string VersionNo { get; set; }
    }
}
