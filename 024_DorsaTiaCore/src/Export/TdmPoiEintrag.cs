using DorsaTia.TdmFormat;

namespace DorsaTia.Core.Export;

/// <summary>
/// Einfache POI-Datenstruktur für die TdmPoiEditor-Komponente
/// Speichert alle TdmPoi-Daten ohne spezielle UI-Abhängigkeiten
/// </summary>
public class TdmPoiEintrag
{
    /// <summary>Geografische Breite</summary>
    public double Latitude { get; set; }

    /// <summary>Geografische Länge</summary>
    public double Longitude { get; set; }

    /// <summary>Höhe in Metern</summary>
    public double? Elevation { get; set; }

    /// <summary>Name des POI</summary>
    public string Name { get; set; }

    /// <summary>Beschreibung des POI</summary>
    public string Description { get; set; }

    /// <summary>Kommentar zum POI</summary>
    public string Comment { get; set; }

    /// <summary>Symbol (z.B. "Flag", "Pin", etc.)</summary>
    public string Symbol { get; set; }

    /// <summary>Typ-String (z.B. "Tankstelle", "Restaurant", etc.)</summary>
    public string Type { get; set; }

    /// <summary>TDM-spezifische POI-Daten (Info, PhoneNumber, etc.)</summary>
    public TdmPoiData Daten { get; set; }
}
