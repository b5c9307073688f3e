/*
 * Round-trips the TDM extensions of a GPX 1.1 document through TdmGpxWriter, serialization to text
 * and TdmGpxReader. The data covers document origin and symbol catalog, route defaults, a
 * per-point routing profile and a point marker. A second test checks that invalid symbol images
 * are not written, and that a document with nothing written reads back as null.
 */
using System.Xml.Linq;
using DorsaTia.TdmFormat;
using Xunit;

namespace DorsaTia.Tests;

public class TdmFormatTests
{
    /// <summary>
    /// Elements built outside this namespace would not be found by the Element lookups below.
    /// </summary>
    private static readonly XNamespace Gpx = "http://www.topografix.com/GPX/1/1";

    // A 1x1 PNG (signature, IHDR 1x1, IDAT, IEND).
    private const string Png1x1 =
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    [Fact]
    public void RouteDefaultsPointProfileMarkerAndSymbolsSurviveWriteAndRead()
    {
        var rtept1 = new XElement(Gpx + "rtept", new XAttribute("lat", "47.1"), new XAttribute("lon", "11.1"));
        var rtept2 = new XElement(Gpx + "rtept", new XAttribute("lat", "47.2"), new XAttribute("lon", "11.2"));
        var rte = new XElement(Gpx + "rte", new XElement(Gpx + "name", "Tour"), rtept1, rtept2);
        var doc = new XDocument(new XElement(Gpx + "gpx", new XAttribute("version", "1.1"), rte));

        // Document-level info is written onto the document, while route and point data go onto the
        // rte and rtept elements below.
        TdmGpxWriter.WriteDocumentInfo(doc, new TdmOrigin { App = "Planner", Version = "1.0" },
            new[] { new TdmSymbolImage { Id = "fuel", Mime = "image/png", Width = 1, Height = 1, Base64 = Png1x1 } });
        TdmGpxWriter.WriteRouteDefaults(rte, new TdmRouteDefaults
        {
            RoutingProfile = new TdmRoutingProfileData { Name = "Curvy", Provider = "Valhalla", TravelMode = "Motorcycle" }
        });
        TdmGpxWriter.WriteRoutePointProfile(rtept2, new TdmRoutingProfileData { Name = "Fast", Optimization = "Time" });
        TdmGpxWriter.WriteRoutePointMarker(rtept1, TdmRoutePointMark.Shaping);

        // Parsing the printed XML makes the reader work on serialized text, so namespaces and
        // attributes must survive output.
        XDocument back = XDocument.Parse(doc.ToString());
        var points = back.Root!.Element(Gpx + "rte")!.Elements(Gpx + "rtept").ToList();

        Assert.True(TdmGpxReader.IsTdmGpx(back));
        TdmDocumentInfo info = TdmGpxReader.ReadDocumentInfo(back);
        Assert.Equal("Planner", info.Origin.App);
        Assert.Equal("fuel", info.FindSymbol("fuel").Id);
        TdmRouteDefaults defaults = TdmGpxReader.ReadRouteDefaults(back.Root.Element(Gpx + "rte"));
        Assert.Equal("Curvy", defaults.RoutingProfile.Name);
        Assert.Equal("Valhalla", defaults.RoutingProfile.Provider);
        Assert.Equal("Fast", TdmGpxReader.ReadRoutePointProfile(points[1]).Name);
        // No profile was written on the first point, so the reader returns null rather than an
        // empty profile.
        Assert.Null(TdmGpxReader.ReadRoutePointProfile(points[0]));
        Assert.Equal(TdmRoutePointMark.Shaping, TdmGpxReader.ReadRoutePointMarker(points[0]));
        // A point with no marker reads as None.
        Assert.Equal(TdmRoutePointMark.None, TdmGpxReader.ReadRoutePointMarker(points[1]));
    }

    [Fact]
    public void InvalidSymbolImagesAreNotWritten()
    {
        var doc = new XDocument(new XElement(Gpx + "gpx"));
        TdmGpxWriter.WriteDocumentInfo(doc, null, new[]
        {
            new TdmSymbolImage { Id = "", Mime = "image/png", Width = 1, Height = 1, Base64 = Png1x1 },
            new TdmSymbolImage { Id = "bad", Mime = "image/png", Width = 1, Height = 1, Base64 = "not base64" }
        });

        // An empty id and non-base64 data are both dropped. The info block itself still exists,
        // since SymbolCatalog is read from it without a null check.
        Assert.Empty(TdmGpxReader.ReadDocumentInfo(doc).SymbolCatalog);
        // A document no writer touched has no info, so the result is null.
        Assert.Null(TdmGpxReader.ReadDocumentInfo(new XDocument(new XElement(Gpx + "gpx"))));
    }
}
