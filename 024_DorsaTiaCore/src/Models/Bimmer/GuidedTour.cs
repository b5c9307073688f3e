/*
 * Maps a guided-tour response XML document onto plain classes for XmlSerializer, with GuidedTour
 * as the root. A tour holds wrapped lists of countries, localized names and descriptions,
 * pictures, entry points and routes. Each route holds waypoints, each waypoint holds wrapped
 * locations, and each location holds a parsed address and a geographic position. Every element is
 * bound to the same response namespace, while most attributes stay unqualified. All values,
 * coordinates and picture sizes included, are kept as strings, and the only logic is the root's
 * constructor defaults.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorsaTia.Core.Models.Bimmer
{
  /// <summary>
  /// Pairs a text with the language code it is written in, for GuidedTour.Names and Country.Name.
  /// XmlRoot only applies when Name is serialized on its own; as a member, the property's
  /// XmlElement or the list's item name decides the tag.
  /// </summary>
  [XmlRoot(ElementName = "Name", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class Name
  {
    /// <summary>
    /// Unqualified attribute, so it carries no namespace prefix even though the Text child is
    /// namespaced.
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
    [XmlElement(ElementName = "Name", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public Name Name { get; set; }
  }

  [XmlRoot(ElementName = "Length", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class Length
  {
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
    [XmlElement(ElementName = "Text", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Text { get; set; }
    [XmlAttribute(AttributeName = "Language_Code")]
    public string Language_Code { get; set; }
  }

  /// <summary>
  /// Width and Height arrive as raw text, so a value such as "640" must be parsed by the caller
  /// before numeric use.
  /// </summary>
  [XmlRoot(ElementName = "Picture", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class Picture
  {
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
    [XmlAttribute(AttributeName = "Route")]
    public string Route { get; set; }
    /// <summary>
    /// XmlText binds the element's character content, so &lt;EntryPoint
    /// Route="r1"&gt;abc&lt;/EntryPoint&gt; yields Route "r1" and Text "abc".
    /// </summary>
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

  /// <summary>
  /// CountryCode here is a plain string, separate from the Country type used in
  /// GuidedTour.Countries.
  /// </summary>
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

  [XmlRoot(ElementName = "Address", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class Address
  {
    [XmlElement(ElementName = "ParsedAddress", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public ParsedAddress ParsedAddress { get; set; }
  }

  /// <summary>
  /// Latitude and Longitude stay as text exactly as the XML gives them; no numeric format or range
  /// is checked here.
  /// </summary>
  [XmlRoot(ElementName = "GeoPosition", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class GeoPosition
  {
    [XmlElement(ElementName = "Latitude", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Latitude { get; set; }
    [XmlElement(ElementName = "Longitude", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Longitude { get; set; }
  }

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
    /// XmlArray makes Locations a wrapper element whose children are named after the item type:
    /// &lt;Locations&gt;&lt;Location&gt;…&lt;/Location&gt;&lt;/Locations&gt;.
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
    /// These two attributes carry the response namespace, so in the XML they must be
    /// namespace-qualified; an unprefixed Destination attribute has no namespace and would not
    /// bind.
    /// </summary>
    [XmlAttribute(AttributeName = "Destination", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Destination { get; set; }
    [XmlAttribute(AttributeName = "Criteria", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Criteria { get; set; }
    /// <summary>
    /// XmlElement on a list means no wrapper: each WayPoint element sits directly inside Route,
    /// once per item, unlike the wrapped lists of GuidedTour.
    /// </summary>
    [XmlElement(ElementName = "WayPoint", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public List<WayPoint> WayPoints { get; set; }
  }

  [XmlRoot(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
  public class GuidedTour
  {
    /// <summary>
    /// XmlSerializer runs this constructor before reading and then overwrites only what the XML
    /// contains, so a document without use, access, Id or TripType keeps these defaults, including
    /// a fresh random Id.
    /// </summary>
    public GuidedTour()
    {
      Use = "MOTORCAR";
      Access = "EVERYDAY";
      // A new GUID per instance means two tours built in code never share an Id unless one is
      // assigned.
      Id = System.Guid.NewGuid().ToString();
      TripType = "6";
    }

    [XmlElement(ElementName = "Id", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string Id { get; set; }
    [XmlElement(ElementName = "TripType", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string TripType { get; set; }
    /// <summary>
    /// Each wrapped list stays null when its wrapper element is absent, and a null list is left out
    /// when serializing, so check for null before iterating.
    /// </summary>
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
    /// use and access are lowercase, unqualified attributes on the root element, written next to
    /// its namespaced child elements.
    /// </summary>
    [XmlAttribute(AttributeName = "use")]
    public string Use { get; set; }
    [XmlAttribute(AttributeName = "access")]
    public string Access { get; set; }
  }
}
