using System.Formats.Tar;
using System.Globalization;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models.Bimmer;

namespace DorsaTia.App.Services.Import;

/// <summary>
/// Liest BMW-Routen: ein tar.gz-Paket mit einer oder mehreren DeliveryPackage-XML-Dateien (oder eine
/// einzelne XML-Datei). Jede Route des Pakets wird eine <see cref="GpxRoute"/> mit dem Namen und der
/// Beschreibung der Tour; ihre WayPoints werden die Routenpunkte.
/// </summary>
public static class BimmerRouteImporter
{
    public static Task<IReadOnlyList<GpxRoute>> ReadRoutesAsync(string datei)
        => Task.Run(() => ReadRoutes(datei));

    /// <summary>
    /// Eine fehlende oder nicht lesbare Datei gibt eine leere Liste; ein Fehler in einer XML-Datei
    /// behält die bis dahin gelesenen Routen.
    /// </summary>
    public static IReadOnlyList<GpxRoute> ReadRoutes(string datei)
    {
        var ergebnis = new List<GpxRoute>();
        if (string.IsNullOrEmpty(datei) || !File.Exists(datei)) return ergebnis;
        try
        {
            if (datei.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                using var xml = File.OpenRead(datei);
                ergebnis.AddRange(ReadRoutes(xml));
                return ergebnis;
            }

            using var strom = File.OpenRead(datei);
            using var gzip = new GZipStream(strom, CompressionMode.Decompress);
            using var tar = new TarReader(gzip);
            TarEntry? eintrag;
            while ((eintrag = tar.GetNextEntry()) != null)
            {
                // Nur XML-Dateien des Pakets; das Vorschaubild wird übergangen.
                if (eintrag.DataStream == null
                    || !eintrag.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    continue;
                ergebnis.AddRange(ReadRoutes(eintrag.DataStream));
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"BimmerRouteImporter: '{datei}' nicht lesbar: {ex.Message}");
        }
        return ergebnis;
    }

    /// <summary>Routen eines DeliveryPackage-XML-Dokuments.</summary>
    public static List<GpxRoute> ReadRoutes(Stream xml)
    {
        var routen = new List<GpxRoute>();
        var serializer = new XmlSerializer(typeof(DeliveryPackage));
        // DTDs are ignored and no resolver is set, so the package cannot pull in external entities.
        using var reader = XmlReader.Create(xml,
            new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
        if (serializer.Deserialize(reader) is not DeliveryPackage paket || paket.GuidedTour?.Routes == null)
            return routen;

        string? name = paket.GuidedTour.Names?.FirstOrDefault()?.Text;
        string? beschreibung = paket.GuidedTour.Descriptions?.FirstOrDefault()?.Text;
        foreach (var bmwRoute in paket.GuidedTour.Routes)
        {
            var route = new GpxRoute { Name = name, Description = beschreibung };
            int index = 0;
            foreach (var wegpunkt in bmwRoute.WayPoints ?? new List<WayPoint>())
            {
                var position = wegpunkt.Locations?.FirstOrDefault()?.GeoPosition;
                if (position == null) continue;
                var punktName = wegpunkt.Locations![0].Address?.ParsedAddress?.ParsedStreetAddress?.ParsedStreetName?.StreetName
                                ?? $"Waypoint {index + 1}";
                route.RoutePoints.Add(new GpxRoutePoint
                {
                    Name = punktName,
                    Latitude = double.Parse(position.Latitude, CultureInfo.InvariantCulture),
                    Longitude = double.Parse(position.Longitude, CultureInfo.InvariantCulture),
                });
                index++;
            }
            // Eine gültige Route braucht mindestens Start und Ziel.
            if (route.RoutePoints.Count >= 2)
                routen.Add(route);
        }
        return routen;
    }
}
