/*
 * Writes one three-point route through the writers that ExportFormatRegistry hands out and reads
 * each output back: GPX through GpxReader, ITN as text lines and JSON through JsonDocument. Input
 * builds the shared RouteExportInput. Write picks the writer for a format, checks its extension
 * and collects the bytes in memory. ItnLines turns ITN bytes into lines. Further tests cover the
 * ITN fallback to route points, the via-point track and the texts of the auto-split distance
 * options.
 */
using System.Text;
using System.Text.Json;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using Xunit;

namespace DorsaTia.Tests.Core;

public class ExportFormatRegistryTests
{
    /// <summary>
    /// The first point has an altitude of 520 and the last a negative longitude, so the JSON
    /// altitude check and the ITN sign each have a case; 48.123456 and -0.123454 also exercise
    /// rounding after scaling by 1e5.
    /// </summary>
    private static readonly GeoLocation[] Points =
    {
        new(48.123456, 11.5, 520), new(48.2, 11.6), new(48.3, -0.123454)
    };

    /// <summary>
    /// Route points always come from Points and only the waypoint list varies, so a test can give
    /// ITN fewer than two waypoints.
    /// </summary>
    private static RouteExportInput Input(IReadOnlyList<GeoLocation> waypoints)
    {
        var route = new GpxRoute(Points.Select(p => new GpxRoutePoint(p.Latitude, p.Longitude))) { Name = "Tour" };
        return new RouteExportInput("Tour", route, null, Points, waypoints);
    }

    /// <summary>
    /// The writer depends on both the format and the input; the extension it reports is compared
    /// without a leading dot.
    /// </summary>
    private static byte[] Write(ExportRouteFormat format, RouteExportInput input, string extension)
    {
        var writer = ExportFormatRegistry.GetWriter(format, input);
        Assert.Equal(extension, writer.Extension);
        var stream = new MemoryStream();
        writer.Write(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Skips the three BOM bytes before decoding and drops empty entries, so a trailing newline
    /// leaves no blank line; lines are split on the platform's newline.
    /// </summary>
    private static string[] ItnLines(byte[] bytes) =>
        Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void RouteExportsToGpxItnAndJson()
    {
        var input = Input(Points);

        // GPX: metadata and the route, readable again
        using (var rd = new GpxReader(new MemoryStream(Write(ExportRouteFormat.AllPoints, input, "gpx"))))
        {
            // The reader is read to the end, and the last route and metadata it meets are kept.
            GpxRoute? route = null;
            GpxMetadata? meta = null;
            while (rd.Read())
            {
                if (rd.ObjectType == GpxObjectType.Route) route = rd.Route;
                if (rd.ObjectType == GpxObjectType.Metadata) meta = rd.Metadata;
            }
            Assert.Equal("Tour", meta!.Name);
            Assert.Equal("Tour", route!.Name);
            Assert.Equal(Points.Select(p => (p.Latitude, p.Longitude)), route.RoutePoints.Select(p => (p.Latitude, p.Longitude)));
        }

        // ITN: UTF-8 with BOM, lon|lat|name|type| x 1e5 rounded, 4 = start, 0 = via, 2 = end, then the name
        byte[] itn = Write(ExportRouteFormat.ITN, input, "itn");
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, itn.Take(3));
        var lines = ItnLines(itn);
        Assert.Equal("\"Tour\"", lines[^1]);
        // Worked values: 11.5 × 1e5 gives 1150000, 48.123456 × 1e5 is 4812345.6 and rounds to
        // 4812346, and -0.123454 × 1e5 is -12345.4 and rounds to -12345.
        Assert.Equal(new[]
        {
            (1150000, 4812346, "Waypoint 1", "4"),
            (1160000, 4820000, "Waypoint 2", "0"),
            (-12345, 4830000, "Waypoint 3", "2")
        }, lines[..^1].Select(l => l.Split('|')).Select(f => (int.Parse(f[0]), int.Parse(f[1]), f[2], f[3])));

        // JSON: name, points with altitude, waypoints
        using var json = JsonDocument.Parse(Write(ExportRouteFormat.JSON, input, "json"));
        var root = json.RootElement;
        Assert.Equal("Tour", root.GetProperty("name").GetString());
        var pts = root.GetProperty("points");
        Assert.Equal(3, pts.GetArrayLength());
        Assert.Equal(48.123456, pts[0].GetProperty("lat").GetDouble());
        Assert.Equal(520, pts[0].GetProperty("altitude").GetDouble());
        // A point without altitude leaves out the property entirely.
        Assert.False(pts[1].TryGetProperty("altitude", out _));
        Assert.Equal(-0.123454, pts[2].GetProperty("lon").GetDouble());
        Assert.Equal(3, root.GetProperty("waypoints").GetArrayLength());
    }

    [Fact]
    public void ItnFallsBackToRoutePointsWhenFewerThanTwoWaypoints()
    {
        // With a single waypoint, ITN uses the three route points instead, so the first line
        // starts at Points[0] and not at the given Points[1].
        var lines = ItnLines(Write(ExportRouteFormat.ITN, Input(new[] { Points[1] }), "itn"));

        Assert.Equal(new[] { "4", "0", "2" }, lines.Take(3).Select(l => l.Split('|')[3]));
        Assert.StartsWith("1150000|4812346|", lines[0]);
    }

    [Fact]
    public void ViaPointsTrackKeepsEveryCalculatedPoint()
    {
        // Two via-points with three calculated points about 11 m apart between them.
        var route = new GpxRoute(new[]
        {
            new GpxRoutePoint(48.0, 11.0),
            new GpxRoutePoint(48.0001, 11.0) { Source = "calc" },
            new GpxRoutePoint(48.0002, 11.0) { Source = "calc" },
            new GpxRoutePoint(48.0003, 11.0) { Source = "calc" },
            new GpxRoutePoint(48.0004, 11.0),
        }) { Name = "Tour" };

        using var rd = new GpxReader(new MemoryStream(Write(ExportRouteFormat.ViaPoints, new RouteExportInput("Tour", route, null, Points, Points), "gpx")));
        GpxTrack? track = null;
        while (rd.Read())
            if (rd.ObjectType == GpxObjectType.Track) track = rd.Track;

        // Latitudes are compared in order across every segment, which shows that all five points,
        // including the three marked calc, reach the track.
        Assert.Equal(route.RoutePoints.Select(p => p.Latitude), track!.Segments.SelectMany(s => s.TrackPoints).Select(p => p.Latitude));
    }

    [Fact]
    public void TrackAutoSplitDistanceOptionsEachShowTheirDistance()
    {
        // Options from MinDistance25 upward are taken by enum value; eight distinct texts are
        // expected, and each text must contain its minimum distance as ToString writes it.
        var options = Enum.GetValues<TrackAutoSplitOptionEnum>().Where(o => o >= TrackAutoSplitOptionEnum.MinDistance25).ToList();
        var texts = options.Select(TrackAutoSplitOptionHelper.GetDisplayText).ToList();

        Assert.Equal(8, texts.Distinct().Count());
        Assert.All(options, o => Assert.Contains(TrackAutoSplitOptionHelper.GetMinDistance(o).ToString(), TrackAutoSplitOptionHelper.GetDisplayText(o)));
    }
}
