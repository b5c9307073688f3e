/*
 * Writes the points as a separator-delimited text table. A comment line with the name comes first,
 * then the column header. Each point gets one row with a 1-based index, its coordinates, an
 * optional altitude and the running distance from the first point.
 */
using System.Globalization;
using System.Text;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

public static class CsvExporter
{
    public static void Export(Stream stream, string name, IReadOnlyList<GeoLocation> points, string separator = ";")
    {
        using var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true);
        var ci = CultureInfo.InvariantCulture;

        writer.WriteLine($"# {name}");
        writer.WriteLine($"Index{separator}Latitude{separator}Longitude{separator}Altitude (m){separator}Distance from start (km)");

        double cumDist = 0;
        for (int i = 0; i < points.Count; i++)
        {
            // This is a running sum of each leg's distance, divided by 1000 for the km column. The
            // first row is therefore always 0.000.
            if (i > 0)
                cumDist += points[i - 1].DistanceTo(points[i]) / 1000.0;

            var alt = points[i].Altitude?.ToString("F1", ci) ?? "";
            writer.WriteLine($"{i + 1}{separator}{points[i].Latitude.ToString("F6", ci)}{separator}{points[i].Longitude.ToString("F6", ci)}{separator}{alt}{separator}{cumDist.ToString("F3", ci)}");
        }
    }
}
