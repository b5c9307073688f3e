using System;
using System.Xml.Serialization;

namespace DorsaTia.Core.Models.Bimmer;

/// <summary>Über die XML-Datei von sourcedir</summary>
[XmlRoot(ElementName = "DeliveryPackage", Namespace = "http://com/ptvag/gtour/response/jaxb")]
public class DeliveryPackage
{
    /// <summary>Herkunft DeliveryPackage/Origin</summary>
    [XmlElement(ElementName = "Origin", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public string? Origin { get; set; } = "Dorsatia";

    /// <summary>Startpunkt DeliveryPackage/GuidedTour/RoutePointGuidedTour/Node</summary>
    [XmlElement(ElementName = "GuidedTour", Namespace = "http://com/ptvag/gtour/response/jaxb")]
    public GuidedTour? GuidedTour { get; set; }

    /// <summary>xmlns = "http://com/ptvag/gtour/response/jaxb"</summary>
    [XmlAttribute(AttributeName = "xmlns")]
    public string? Xmlns { get; set; }

    /// <summary>MinorVersion = "1"</summary>
    [XmlAttribute(AttributeName = "MinorVersion")]
    public string? MinorVersion { get; set; } = "1";

    /// <summary>MajorVersion = "1"</summary>
    [XmlAttribute(AttributeName = "MajorVersion")]
    public string? MajorVersion { get; set; } = "1";

    /// <summary>Category = "1100"</summary>
    [XmlAttribute(AttributeName = "Category")]
    public string? Category { get; set; } = "1100";

    /// <summary>Coverage = "EU"</summary>
    [XmlAttribute(AttributeName = "Coverage")]
    public string? Coverage { get; set; } = "EU";

    /// <summary>UpdateType = "BulkUpdate"</summary>
    [XmlAttribute(AttributeName = "UpdateType")]
    public string? UpdateType { get; set; } = "BulkUpdate";

    /// <summary>Char_Set = "UTF-8"</summary>
    [XmlAttribute(AttributeName = "Char_Set")]
    public string? Char_Set { get; set; } = "UTF-8";

    /// <summary>Category_Code_Desc = "../definitions/category.xml"</summary>
    [XmlAttribute(AttributeName = "Category_Code_Desc")]
    public string? Category_Code_Desc { get; set; } = "../definitions/category.xml";

    /// <summary>XY_Type = "WGS84"</summary>
    [XmlAttribute(AttributeName = "XY_Type")]
    public string? XY_Type { get; set; } = "WGS84";

    /// <summary>Supplier_Code_Desc = "../definitions/supplier.xml"</summary>
    [XmlAttribute(AttributeName = "Supplier_Code_Desc")]
    public string? Supplier_Code_Desc { get; set; } = "../definitions/supplier.xml";

    /// <summary>Country_Code_Desc = "../definitions/country.xml"</summary>
    [XmlAttribute(AttributeName = "Country_Code_Desc")]
    public string? Country_Code_Desc { get; set; } = "../definitions/country.xml";

    /// <summary>Language_Code_Desc = "../definitions/language.xml"</summary>
    [XmlAttribute(AttributeName = "Language_Code_Desc")]
    public string? Language_Code_Desc { get; set; } = "../definitions/language.xml";

    /// <summary>MapVersion = "PTV City Map"</summary>
    [XmlAttribute(AttributeName = "MapVersion")]
    public string? MapVersion { get; set; } = "PTV City Map";

    /// <summary>CreationTime = "2025-08-25T13:00:11.270+02:00"</summary>
    [XmlAttribute(AttributeName = "CreationTime")]
    public string? CreationTime { get; set; } = DateTime.Today.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss.fff") + "+01:00";

    /// <summary>VersionNo = 1.3.15</summary>
    [XmlAttribute(AttributeName = "VersionNo")]
    public string? VersionNo { get; set; } = "1.3.15";
}
