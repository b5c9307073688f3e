/*
 * Tests GpxReader and GpxWriter as a pair. A GPX 1.1 sample with route and track extensions is
 * read, written to memory and read again, and both readings must give the same names, coordinates,
 * colours, via and shaping flags, sub-points and UTC times. ReadAll drives the reader as a pull
 * loop and files each object by its ObjectType into a GpxContent record. WriteAndReadBack feeds
 * that record to the writer and rereads the output. Further tests cover the GPX 1.0 url, urlname
 * and speed elements, and check that route sub-points count toward the route length.
 */
using System.Text;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using Xunit;

namespace DorsaTia.Tests.Core;

public class GpxReadWriteTests
{
    /// <summary>
    /// In this sample the Start point carries a departure time and two sub-points in its route
    /// point extension, the middle point is a shaping point and the end is a via point; these are
    /// the features the round trip must keep.
    /// </summary>
    private const string Gpx11 = """
        <?xml version="1.0" encoding="UTF-8"?>
        <gpx version="1.1" creator="Test" xmlns="http://www.topografix.com/GPX/1/1"
             xmlns:gpxx="http://www.garmin.com/xmlschemas/GpxExtensions/v3"
             xmlns:trp="http://www.garmin.com/xmlschemas/TripExtensions/v1">
          <metadata><name>Alpentour</name></metadata>
          <wpt lat="47.5" lon="11.25"><ele>812.5</ele><name>Tankstelle</name><sym>Gas Station</sym></wpt>
          <rte>
            <name>Pässe</name>
            <extensions><gpxx:RouteExtension><gpxx:DisplayColor>Magenta</gpxx:DisplayColor></gpxx:RouteExtension></extensions>
            <rtept lat="47.1" lon="11.1"><name>Start</name>
              <extensions>
                <trp:ViaPoint><trp:DepartureTime>2024-05-01T07:30:00Z</trp:DepartureTime></trp:ViaPoint>
                <gpxx:RoutePointExtension><gpxx:rpt lat="47.11" lon="11.12"/><gpxx:rpt lat="47.12" lon="11.14"/></gpxx:RoutePointExtension>
              </extensions>
            </rtept>
            <rtept lat="47.2" lon="11.2"><extensions><trp:ShapingPoint/></extensions></rtept>
            <rtept lat="47.3" lon="11.3"><name>Ziel</name><extensions><trp:ViaPoint/></extensions></rtept>
          </rte>
          <trk>
            <name>Aufzeichnung</name>
            <extensions><gpxx:TrackExtension><gpxx:DisplayColor>DarkBlue</gpxx:DisplayColor></gpxx:TrackExtension></extensions>
            <trkseg>
              <trkpt lat="47.1" lon="11.1"><ele>600</ele><time>2024-05-01T08:00:00Z</time></trkpt>
              <trkpt lat="47.101" lon="11.102"><ele>605.25</ele><time>2024-05-01T08:00:10Z</time></trkpt>
            </trkseg>
          </trk>
        </gpx>
        """;

    /// <summary>
    /// Holds one reading: Attributes and Metadata stay null if the reader reports none, and the
    /// lists stay empty until objects arrive.
    /// </summary>
    private sealed record GpxContent(GpxAttributes? Attributes, GpxMetadata? Metadata, List<GpxWayPoint> WayPoints, List<GpxRoute> Routes, List<GpxTrack> Tracks);

    private static GpxContent ReadAll(Stream stream)
    {
        // The scalar members are replaced through a with copy, while the three lists are shared by
        // every copy and filled in place.
        var content = new GpxContent(null, null, new(), new(), new());
        using var rd = new GpxReader(stream);
        // Read moves to the next top-level object and returns false at the end; for each step only
        // the property named by ObjectType is taken, and object types not listed fall through the
        // switch.
        while (rd.Read())
        {
            switch (rd.ObjectType)
            {
                case GpxObjectType.Attributes: content = content with { Attributes = rd.Attributes }; break;
                case GpxObjectType.Metadata: content = content with { Metadata = rd.Metadata }; break;
                case GpxObjectType.WayPoint: content.WayPoints.Add(rd.WayPoint); break;
                case GpxObjectType.Route: content.Routes.Add(rd.Route); break;
                case GpxObjectType.Track: content.Tracks.Add(rd.Track); break;
            }
        }
        return content;
    }

    private static GpxContent WriteAndReadBack(GpxContent content)
    {
        var stream = new MemoryStream();
        // The writer is disposed before the stream is rewound, so its output is complete when
        // ReadAll reads it; content.Attributes is never passed to the writer.
        using (var w = new GpxWriter(stream))
        {
            w.WriteMetadata(content.Metadata);
            content.WayPoints.ForEach(w.WriteWayPoint);
            content.Routes.ForEach(w.WriteRoute);
            content.Tracks.ForEach(w.WriteTrack);
        }
        stream.Position = 0;
        return ReadAll(stream);
    }

    [Fact]
    public void Gpx11WithGarminExtensionsSurvivesReadWriteRead()
    {
        var first = ReadAll(new MemoryStream(Encoding.UTF8.GetBytes(Gpx11)));
        var again = WriteAndReadBack(first);

        // Every assertion runs on both readings, so a value that only the writer loses fails in
        // the second pass.
        foreach (var gpx in new[] { first, again })
        {
            Assert.Equal("Alpentour", gpx.Metadata!.Name);

            var wpt = Assert.Single(gpx.WayPoints);
            Assert.Equal(("Tankstelle", 47.5, 11.25, 812.5, "Gas Station"), (wpt.Name, wpt.Latitude, wpt.Longitude, wpt.Elevation!.Value, wpt.Symbol));

            var rte = Assert.Single(gpx.Routes);
            Assert.Equal("Pässe", rte.Name);
            Assert.Equal(GpxColor.Magenta, rte.DisplayColor);
            Assert.Equal(3, rte.RoutePoints.Count);
            // IsViaPoint is nullable: the shaping point at index 1 has no ViaPoint extension and
            // reads as null, not false.
            Assert.Equal(new bool?[] { true, null, true }, rte.RoutePoints.Select(p => p.IsViaPoint));
            Assert.True(rte.RoutePoints[1].IsShapingPoint);
            Assert.Equal(new DateTime(2024, 5, 1, 7, 30, 0, DateTimeKind.Utc), rte.RoutePoints[0].DepartureTime);
            Assert.Equal(new[] { (47.11, 11.12), (47.12, 11.14) }, rte.RoutePoints[0].RoutePoints.Select(p => (p.Latitude, p.Longitude)));
            Assert.Equal(("Ziel", 47.3, 11.3), (rte.RoutePoints[2].Name, rte.RoutePoints[2].Latitude, rte.RoutePoints[2].Longitude));

            var trk = Assert.Single(gpx.Tracks);
            Assert.Equal(("Aufzeichnung", GpxColor.DarkBlue), (trk.Name, trk.DisplayColor!.Value));
            var pts = Assert.Single(trk.Segments).TrackPoints;
            Assert.Equal(new double?[] { 600, 605.25 }, pts.Select(p => p.Elevation));
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 10, DateTimeKind.Utc), pts[1].Time);
            // Kind is checked on its own because DateTime equality ignores Kind, so a time read
            // back as Local or Unspecified would still pass the line before.
            Assert.Equal(DateTimeKind.Utc, pts[1].Time!.Value.Kind);
        }
    }

    [Fact]
    public void Gpx10UrlUrlnameAndSpeedAreRead()
    {
        const string gpx10 = """
            <?xml version="1.0"?>
            <gpx version="1.0" creator="Old" xmlns="http://www.topografix.com/GPX/1/0">
              <wpt lat="48.0" lon="9.5"><name>Burg</name><url>https://example.org/burg</url><urlname>Burgseite</urlname></wpt>
              <trk><trkseg><trkpt lat="48.0" lon="9.5"><speed>12.5</speed></trkpt></trkseg></trk>
            </gpx>
            """;

        var gpx = ReadAll(new MemoryStream(Encoding.UTF8.GetBytes(gpx10)));

        Assert.Equal("1.0", gpx.Attributes!.Version);
        var wpt = Assert.Single(gpx.WayPoints);
        // In GPX 1.0 url and urlname sit directly on the waypoint; the reader is expected to merge
        // them into one link with Href and Text.
        var link = Assert.Single(wpt.Links);
        Assert.Equal(("https://example.org/burg", "Burgseite"), (link.Href, link.Text));
        Assert.Equal(12.5, gpx.Tracks[0].Segments[0].TrackPoints[0].MeasuredSpeed);
    }

    [Fact]
    public void RouteLengthFollowsSubPointsAndMatchesGeoLocationDistance()
    {
        var a = new GpxRoutePoint(47.0, 11.0);
        a.RoutePoints.Add(new GpxPoint(47.05, 11.2));
        var b = new GpxRoutePoint(47.1, 11.0);
        var route = new GpxRoute(new[] { a, b });

        // ToGpxPoints yields each route point followed by its own sub-points, so the order is a,
        // a's sub-point, b.
        var points = route.ToGpxPoints();

        Assert.Equal(new[] { (47.0, 11.0), (47.05, 11.2), (47.1, 11.0) }, points.Select(p => (p.Latitude, p.Longitude)));
        double expected = (new GeoLocation(47.0, 11.0).DistanceTo(new GeoLocation(47.05, 11.2))
                           + new GeoLocation(47.05, 11.2).DistanceTo(new GeoLocation(47.1, 11.0))) / 1000;
        // GetLength is in kilometres, while DistanceTo gives metres, hence the division by 1000
        // above; a length that skipped the sub-point and ran straight from a to b (0.1 degree of
        // latitude) would be about 11 km and fail.
        Assert.Equal(expected, points.GetLength(), 9); // kilometres
        Assert.InRange(expected, 30, 34); // ~2 x 16 km: the haversine itself is sane
    }
}
