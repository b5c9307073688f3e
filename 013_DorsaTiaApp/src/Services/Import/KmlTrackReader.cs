/*
 * Reads KML or KMZ files into tracks. Oeffne produces a readable stream, and for a KMZ this is the
 * embedded KML copied into memory. ReadTracks then parses the XML and collects the coordinates of
 * every LineString under a Placemark into one segment, using LiesKoordinaten to turn the
 * coordinate text into points. XML that cannot be parsed yields an empty list, and
 * ContainsPlacemark turns any exception into false.
 */
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.Services.Import;

/// <summary>
/// Liest KML und KMZ und setzt jedes Placemark mit LineString in einen Track um. Placemarks ohne LineString
/// werden hier ignoriert.
/// </summary>
public static class KmlTrackReader
{
    public static List<GpxTrack> ReadTracks(string datei)
    {
        // Oeffne returns null for a missing file or a KMZ with no KML entry, which gives an empty
        // list here; the using disposes the stream once parsing is done.
        using var strom = Oeffne(datei);
        return strom == null ? new List<GpxTrack>() : ReadTracks(strom);
    }

    public static List<GpxTrack> ReadTracks(Stream strom)
    {
        var ergebnis = new List<GpxTrack>();
        XDocument dok;
        try { dok = XDocument.Load(strom); }
        catch { return ergebnis; }

        // Elements are matched by local name only, so the KML namespace does not matter.
        foreach (var mark in dok.Descendants().Where(e => e.Name.LocalName == "Placemark"))
        {
            var punkte = new List<GpxTrackPoint>();
            // Descendants finds nested LineStrings as well, and their points are concatenated into
            // a single list, so several lines in one Placemark become one segment.
            foreach (var linie in mark.Descendants().Where(e => e.Name.LocalName == "LineString"))
            {
                var text = linie.Elements().FirstOrDefault(e => e.Name.LocalName == "coordinates")?.Value;
                if (!string.IsNullOrWhiteSpace(text))
                    punkte.AddRange(LiesKoordinaten(text));
            }
            // Placemarks without LineString coordinates, or whose tuples all fail to parse,
            // produce no track.
            if (punkte.Count == 0) continue;

            // Only a direct name child is read; without one the track name stays null.
            var track = new GpxTrack { Name = mark.Elements().FirstOrDefault(e => e.Name.LocalName == "name")?.Value?.Trim() };
            var segment = new GpxTrackSegment();
            foreach (var p in punkte) segment.TrackPoints.Add(p);
            track.Segments.Add(segment);
            ergebnis.Add(track);
        }
        return ergebnis;
    }

    /// <summary>Ob mindestens eine der Dateien ein Placemark enthält.</summary>
    public static bool ContainsPlacemark(IEnumerable<string> dateien) => dateien.Any(ContainsPlacemark);

    /// <summary>Ob eine einzelne KML/KMZ ein Placemark enthält.</summary>
    public static bool ContainsPlacemark(string datei)
    {
        try
        {
            using var strom = Oeffne(datei);
            if (strom == null) return false;
            return XDocument.Load(strom).Descendants().Any(e => e.Name.LocalName == "Placemark");
        }
        catch { return false; }
    }

    // Öffnet eine KML-Datei direkt oder liest das KML-Dokument aus einer KMZ; null, wenn nichts Lesbares da ist.
    private static Stream? Oeffne(string datei)
    {
        if (!File.Exists(datei)) return null;
        if (!string.Equals(Path.GetExtension(datei), ".kmz", StringComparison.OrdinalIgnoreCase))
            return File.OpenRead(datei);

        // KMZ ist ein ZIP-Archiv: bevorzugt doc.kml, sonst die erste .kml-Datei darin.
        var archiv = ZipFile.OpenRead(datei);
        var eintrag = archiv.Entries.FirstOrDefault(e => string.Equals(e.Name, "doc.kml", StringComparison.OrdinalIgnoreCase))
                    ?? archiv.Entries.FirstOrDefault(e => e.Name.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
        if (eintrag == null) { archiv.Dispose(); return null; }
        // The entry is copied into memory so the archive can be disposed before the caller reads
        // the returned stream.
        var speicher = new MemoryStream();
        using (var aus = eintrag.Open()) aus.CopyTo(speicher);
        archiv.Dispose();
        speicher.Position = 0;
        return speicher;
    }

    private static IEnumerable<GpxTrackPoint> LiesKoordinaten(string text)
    {
        // KML-Koordinaten sind „lon,lat[,hoehe]", durch Leerraum getrennt.
        foreach (var paar in text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var felder = paar.Split(',');
            if (felder.Length < 2) continue;
            // Invariant culture parses a decimal point regardless of locale. For example,
            // "8.5,47.3,410" gives lon 8.5, lat 47.3 and elevation 410, while "8.5" alone or a
            // non-numeric field skips that tuple.
            if (!double.TryParse(felder[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)) continue;
            if (!double.TryParse(felder[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)) continue;

            var punkt = new GpxTrackPoint { Latitude = lat, Longitude = lon };
            if (felder.Length > 2 && double.TryParse(felder[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var hoehe))
                punkt.Elevation = hoehe;
            yield return punkt;
        }
    }
}
