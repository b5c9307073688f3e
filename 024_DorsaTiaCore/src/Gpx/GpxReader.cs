/*
 * Turns a GPX stream into a pull-style sequence of objects: the first Read reports the root's
 * version and creator, and each later Read takes one whole child of the root into an XElement and
 * maps it to a metadata, way point, route or track model. Point, header, link and extension
 * parsing is shared by way points, route points and track points through ReadPoint, ReadHeader and
 * the small Child, Text and Extension helpers. The reader carries state between calls: the root
 * name, and the TDM symbol catalog taken from metadata that later way points look up. The static
 * helpers count objects or check a stream with their own XmlReader, apart from any instance.
 */
using System.Xml;
using System.Xml.Linq;
using DorsaTia.TdmFormat;

namespace DorsaTia.Core.Gpx;

/// <summary>
/// Reads a GPX 1.1 (or 1.0) file object by object. Each <see cref="Read"/> moves to the next
/// object: first the root attributes, then metadata, way points, routes and tracks in file order;
/// <see cref="ObjectType"/> names the kind and the matching property holds it. Elements are
/// matched by local name, so GPX 1.0 and 1.1 files read alike; unknown elements are skipped.
/// </summary>
public class GpxReader : IDisposable
{
    private readonly XmlReader reader;
    /// <summary>
    /// False until the first Read, which must consume the root element before the loop can see its
    /// children.
    /// </summary>
    private bool rootRead;
    /// <summary>
    /// Keeps the root's namespace so ReadSymbolCatalog can rebuild a document whose root matches
    /// the file's.
    /// </summary>
    private XName rootName;
    /// <summary>
    /// Stays null until a metadata element yields a non-empty catalog, so way points read before
    /// that get no symbol image.
    /// </summary>
    private Dictionary<string, string> symbolCatalog;

    public GpxReader(Stream stream)
    {
        // CloseInput is false, so disposing this reader leaves the caller's stream open; DTDs are
        // ignored rather than processed, so files with a DOCTYPE still load.
        reader = XmlReader.Create(stream, new XmlReaderSettings
        {
            CloseInput = false,
            IgnoreComments = true,
            IgnoreWhitespace = true,
            IgnoreProcessingInstructions = true,
            DtdProcessing = DtdProcessing.Ignore
        });
    }

    /// <summary>
    /// The object properties are never cleared; after a Track is read, WayPoint still holds the
    /// last way point, so callers must check ObjectType first.
    /// </summary>
    public GpxObjectType ObjectType { get; private set; }
    public GpxAttributes Attributes { get; private set; }
    public GpxMetadata Metadata { get; private set; }
    public GpxWayPoint WayPoint { get; private set; }
    public GpxRoute Route { get; private set; }
    public GpxTrack Track { get; private set; }

    /// <summary>
    /// Moves to the next object; false at the end of the file.
    /// </summary>
    public bool Read()
    {
        if (!rootRead)
        {
            rootRead = true;
            // If neither finds a root, Finish reports None; because rootRead is already set, later
            // calls go to the loop, find the reader at EOF and return false again.
            if (!reader.ReadToFollowing("gpx") && !MoveToRoot())
                return Finish();

            rootName = XName.Get(reader.LocalName, reader.NamespaceURI);
            // GetAttribute is called while the reader sits on the root start tag; a missing
            // attribute gives null.
            Attributes = new GpxAttributes
            {
                Version = reader.GetAttribute("version"),
                Creator = reader.GetAttribute("creator")
            };
            ObjectType = GpxObjectType.Attributes;

            if (reader.IsEmptyElement)
                reader.Read();
            else
                reader.Read();
            return true;
        }

        // Only root children reach the switch, because XNode.ReadFrom consumes each element with
        // its whole subtree; end tags and other nodes are stepped over one at a time.
        while (!reader.EOF)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.Read();
                continue;
            }

            // ReadFrom leaves the reader on the node after the element's end, so an unknown
            // element such as a root-level extensions block is consumed and the loop goes on.
            var element = (XElement)XNode.ReadFrom(reader);
            switch (element.Name.LocalName)
            {
                case "metadata":
                    Metadata = ReadMetadata(element);
                    // Must follow the metadata parse; way points after it can then resolve their
                    // symbol references against the catalog.
                    ReadSymbolCatalog(element);
                    ObjectType = GpxObjectType.Metadata;
                    return true;
                case "wpt":
                    WayPoint = ReadWayPoint(element);
                    ObjectType = GpxObjectType.WayPoint;
                    return true;
                case "rte":
                    Route = ReadRoute(element);
                    ObjectType = GpxObjectType.Route;
                    return true;
                case "trk":
                    Track = ReadTrack(element);
                    ObjectType = GpxObjectType.Track;
                    return true;
            }
        }

        return Finish();
    }

    public void Dispose()
    {
        reader.Dispose();
    }

    /// <summary>
    /// Number of way points, routes and tracks in the file; count receives the same number.
    /// </summary>
    public static int GetNumberOfElements(string filename, ref int count)
    {
        // Counts only way points, routes and tracks; the ref parameter and the return value carry
        // the same number.
        count = GetNumberOfElements(filename, new List<GpxObjectType> { GpxObjectType.WayPoint, GpxObjectType.Route, GpxObjectType.Track });
        return count;
    }

    /// <summary>
    /// Number of the objects of the given kinds (way point, route, track) in the file; the file
    /// is scanned without building the objects.
    /// </summary>
    public static int GetNumberOfElements(string filename, List<GpxObjectType> types)
    {
        // Opens the file independently of any GpxReader instance and reads it to the end.
        using var stream = File.OpenRead(filename);
        using var xml = XmlReader.Create(stream, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore });

        int count = 0;
        while (xml.Read())
        {
            // Depth 1 means direct children of the root; a wpt nested inside an extensions element
            // sits deeper and is not counted.
            if (xml.NodeType != XmlNodeType.Element || xml.Depth != 1)
                continue;

            GpxObjectType type = xml.LocalName switch
            {
                "wpt" => GpxObjectType.WayPoint,
                "rte" => GpxObjectType.Route,
                "trk" => GpxObjectType.Track,
                _ => GpxObjectType.None
            };
            // Unknown elements map to None and are never counted, even if the caller's list
            // contains None.
            if (type != GpxObjectType.None && types.Contains(type))
                count++;
        }
        return count;
    }

    /// <summary>
    /// True when the stream is well-formed XML with a gpx root element.
    /// </summary>
    public static bool IsGpxStreamValid(Stream stream)
    {
        try
        {
            // CloseInput is false, so the caller's stream stays open, but its position has moved
            // and it must be rewound before it is reused.
            using var xml = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false, DtdProcessing = DtdProcessing.Ignore });
            if (xml.MoveToContent() != XmlNodeType.Element || xml.LocalName != "gpx")
                return false;

            // Reading to the end makes a well-formedness error anywhere in the file throw an
            // XmlException, which turns into false; other exceptions, such as I/O errors, are not
            // caught.
            while (xml.Read())
            {
            }
            return true;
        }
        catch (XmlException)
        {
            return false;
        }
    }

    private bool MoveToRoot()
    {
        // ReadToFollowing stops at the end when the root carries a prefix or the document has
        // no gpx element at all.
        return reader.NodeType == XmlNodeType.Element && reader.LocalName == "gpx";
    }

    /// <summary>
    /// Both end paths of Read come here, so ObjectType is None whenever Read returns false.
    /// </summary>
    private bool Finish()
    {
        ObjectType = GpxObjectType.None;
        return false;
    }

    private static GpxMetadata ReadMetadata(XElement element)
    {
        // Text gives null for missing or blank children, and ParseDateTime receives that null when
        // there is no time element.
        var metadata = new GpxMetadata
        {
            Name = Text(element, "name"),
            Description = Text(element, "desc"),
            Keywords = Text(element, "keywords"),
            Time = GpxNumber.ParseDateTime(Text(element, "time"))
        };

        XElement author = Child(element, "author");
        if (author != null)
        {
            // ReadLink returns null when the author has no link, so Link stays null rather than
            // holding an empty link.
            metadata.Author = new GpxPerson { Name = Text(author, "name"), Link = ReadLink(Child(author, "link")) };
            XElement email = Child(author, "email");
            if (email != null)
                metadata.Author.Email = new GpxEmail { Id = (string)email.Attribute("id"), Domain = (string)email.Attribute("domain") };
        }

        XElement copyright = Child(element, "copyright");
        if (copyright != null)
        {
            metadata.Copyright = new GpxCopyright
            {
                Author = (string)copyright.Attribute("author"),
                Year = GpxNumber.ParseInt(Text(copyright, "year")),
                Licence = Text(copyright, "license")
            };
        }

        metadata.Link = ReadLink(Child(element, "link"));

        XElement bounds = Child(element, "bounds");
        if (bounds != null)
        {
            // A bounds element missing an attribute gets 0 for it; for example, minlat absent with
            // maxlat "48.2" gives the range 0 to 48.2.
            metadata.Bounds = new GpxBounds
            {
                MinLatitude = GpxNumber.ParseDouble((string)bounds.Attribute("minlat")) ?? 0,
                MinLongitude = GpxNumber.ParseDouble((string)bounds.Attribute("minlon")) ?? 0,
                MaxLatitude = GpxNumber.ParseDouble((string)bounds.Attribute("maxlat")) ?? 0,
                MaxLongitude = GpxNumber.ParseDouble((string)bounds.Attribute("maxlon")) ?? 0
            };
        }

        return metadata;
    }

    /// <summary>
    /// Keeps the TDM symbol images of the metadata so way points can take their own symbol.
    /// </summary>
    private void ReadSymbolCatalog(XElement metadata)
    {
        // A copy of the metadata is wrapped under a root named like the file's root, falling back
        // to the GPX 1.1 namespace, so the TDM reader gets a whole GPX-shaped document and the
        // original element is left alone.
        var document = new XDocument(new XElement(rootName ?? XName.Get("gpx", GpxNamespaces.Gpx11), new XElement(metadata)));
        TdmDocumentInfo info = TdmGpxReader.ReadDocumentInfo(document);
        if (info?.SymbolCatalog == null || info.SymbolCatalog.Count == 0)
            return;

        // Ids are trimmed and compared ordinally; with duplicate ids the later image wins. An
        // empty catalog returns early and leaves an earlier catalog in place.
        symbolCatalog = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var image in info.SymbolCatalog)
            symbolCatalog[image.Id.Trim()] = image.Base64;
    }

    private GpxWayPoint ReadWayPoint(XElement element)
    {
        var wayPoint = new GpxWayPoint();
        ReadPoint(element, wayPoint);

        // Garmin's address and phone numbers come only from the WaypointExtension; ReadPoint has
        // already taken the values it shares with track points.
        XElement garmin = Extension(element, GpxNamespaces.GarminExtensions, "WaypointExtension");
        if (garmin != null)
        {
            wayPoint.Address = ReadAddress(Child(garmin, "Address"));
            foreach (XElement phone in garmin.Elements().Where(e => e.Name.LocalName == "PhoneNumber"))
                wayPoint.Phones.Add(new GpxPhone { Number = phone.Value.Trim(), Category = (string)phone.Attribute("Category") });
        }

        TdmPoiData poi = TdmGpxReader.ReadPoi(element);
        if (poi != null)
        {
            wayPoint.TdmrPhone = poi.Phone;
            // The reference is trimmed like the catalog keys; if no key matches, TdmrSymbolBase64
            // stays unset.
            if (!string.IsNullOrEmpty(poi.SymbolRef) && symbolCatalog != null
                && symbolCatalog.TryGetValue(poi.SymbolRef.Trim(), out var base64))
                wayPoint.TdmrSymbolBase64 = base64;
        }

        return wayPoint;
    }

    private static GpxRoute ReadRoute(XElement element)
    {
        var route = new GpxRoute();
        // The route's header fields and colour come from ReadHeader; the App Route extension is
        // read again below only for its warnings.
        ReadHeader(element, route, "RouteExtension");

        XElement app = Extension(element, GpxNamespaces.App, "Route");
        if (app != null)
        {
            foreach (XElement w in app.Elements().Where(e => e.Name.LocalName == "Warning"))
            {
                var warning = new GpxWarning
                {
                    Severity = (string)w.Attribute("severity"),
                    Text = Text(w, "Text"),
                    OriginCoordinate = ReadCoordinate(Child(w, "Origin")),
                    ToCoordinate = ReadCoordinate(Child(w, "To"))
                };
                // Enum.TryParse returns false for a missing or unknown type, which leaves
                // WarningType at its default.
                if (Enum.TryParse((string)w.Attribute("type"), out GpxWarningType type))
                    warning.WarningType = type;
                route.Warnings.Add(warning);
            }
        }

        foreach (XElement rtept in element.Elements().Where(e => e.Name.LocalName == "rtept"))
        {
            var routePoint = new GpxRoutePoint();
            ReadPoint(rtept, routePoint);

            XElement via = Extension(rtept, GpxNamespaces.GarminTrip, "ViaPoint");
            if (via != null)
            {
                // ReadPoint has already set IsViaPoint from the App Point data; a Garmin ViaPoint
                // then forces it to true, and ??= keeps any App DepartureTime ahead of Garmin's.
                routePoint.IsViaPoint = true;
                routePoint.DepartureTime ??= GpxNumber.ParseDateTime(Text(via, "DepartureTime"));
            }
            if (Extension(rtept, GpxNamespaces.GarminTrip, "ShapingPoint") != null)
                routePoint.IsShapingPoint = true;

            XElement subclass = Extension(rtept, GpxNamespaces.GarminExtensions, "RoutePointExtension");
            if (subclass != null)
            {
                // Each rpt is a subclass point on the road toward the next route point; a missing
                // lat or lon becomes 0.
                foreach (XElement rpt in subclass.Elements().Where(e => e.Name.LocalName == "rpt"))
                {
                    routePoint.RoutePoints.Add(new GpxPoint(
                        GpxNumber.ParseDouble((string)rpt.Attribute("lat")) ?? 0,
                        GpxNumber.ParseDouble((string)rpt.Attribute("lon")) ?? 0));
                }
            }

            // The shared App Point values were taken in ReadPoint; these five text fields exist
            // only on route points.
            XElement appPoint = Extension(rtept, GpxNamespaces.App, "Point");
            if (appPoint != null)
            {
                routePoint.Address = Text(appPoint, "Address");
                routePoint.Warnings = Text(appPoint, "Warnings");
                routePoint.CustomColorHex = Text(appPoint, "CustomColorHex");
                routePoint.ItineraryItems = Text(appPoint, "ItineraryItems");
                routePoint.Vehicle = Text(appPoint, "Vehicle");
            }

            route.RoutePoints.Add(routePoint);
        }

        return route;
    }

    private static GpxTrack ReadTrack(XElement element)
    {
        var track = new GpxTrack();
        ReadHeader(element, track, "TrackExtension");

        foreach (XElement trkseg in element.Elements().Where(e => e.Name.LocalName == "trkseg"))
        {
            var segment = new GpxTrackSegment();
            foreach (XElement trkpt in trkseg.Elements().Where(e => e.Name.LocalName == "trkpt"))
            {
                var trackPoint = new GpxTrackPoint();
                ReadPoint(trkpt, trackPoint);

                // Otherwise the speed as Garmin's TrackPointExtension writes it, else the GPX 1.0
                // speed element.
                XElement tpx = Extension(trkpt, GpxNamespaces.GarminTrackPoint, "TrackPointExtension");
                // Text is skipped when tpx is null because it would dereference a missing element.
                // For example, with no App speed and a Garmin speed of "4.2", MeasuredSpeed
                // becomes 4.2.
                trackPoint.MeasuredSpeed ??= GpxNumber.ParseDouble(tpx == null ? null : Text(tpx, "speed"))
                                             ?? GpxNumber.ParseDouble(Text(trkpt, "speed"));

                segment.TrackPoints.Add(trackPoint);
            }
            track.Segments.Add(segment);
        }

        return track;
    }

    /// <summary>
    /// garminElement picks the Garmin extension name, RouteExtension or TrackExtension, for the
    /// caller's kind.
    /// </summary>
    private static void ReadHeader(XElement element, GpxTrackOrRoute item, string garminElement)
    {
        item.Name = Text(element, "name");
        item.Comment = Text(element, "cmt");
        item.Description = Text(element, "desc");
        item.Source = Text(element, "src");
        item.Number = GpxNumber.ParseInt(Text(element, "number"));
        item.Type = Text(element, "type");
        foreach (XElement link in element.Elements().Where(e => e.Name.LocalName == "link"))
            item.Links.Add(ReadLink(link));

        XElement garmin = Extension(element, GpxNamespaces.GarminExtensions, garminElement);
        // A missing or unknown colour name fails TryParse and leaves DisplayColor null.
        if (garmin != null && Enum.TryParse(Text(garmin, "DisplayColor"), out GpxColor color))
            item.DisplayColor = color;

        // The App extension's local name follows the item's runtime type, so the same method
        // serves routes and tracks.
        XElement app = Extension(element, GpxNamespaces.App, item is GpxRoute ? "Route" : "Track");
        if (app != null)
        {
            item.DisplayColorHex = Text(app, "DisplayColorHex");
            item.HashTags = Text(app, "HashTags");
            item.VehicleId = Text(app, "VehicleId");
            item.RoutingProfileId = Text(app, "RoutingProfileId");
            item.VideoId = Text(app, "VideoId");
        }
    }

    /// <summary>
    /// lat/lon, the GPX child elements, the Garmin point values and the program's own data.
    /// </summary>
    private static void ReadPoint(XElement element, GpxPoint point)
    {
        // Missing or unparsable coordinates become 0 rather than null, unlike the optional values
        // below.
        point.Latitude = GpxNumber.ParseDouble((string)element.Attribute("lat")) ?? 0;
        point.Longitude = GpxNumber.ParseDouble((string)element.Attribute("lon")) ?? 0;
        point.Elevation = GpxNumber.ParseDouble(Text(element, "ele"));
        point.Time = GpxNumber.ParseDateTime(Text(element, "time"));
        point.MagneticVar = GpxNumber.ParseDouble(Text(element, "magvar"));
        point.GeoidHeight = GpxNumber.ParseDouble(Text(element, "geoidheight"));
        point.Name = Text(element, "name");
        point.Comment = Text(element, "cmt");
        point.Description = Text(element, "desc");
        point.Source = Text(element, "src");
        foreach (XElement link in element.Elements().Where(e => e.Name.LocalName == "link"))
            point.Links.Add(ReadLink(link));
        // GPX 1.0: url and urlname instead of link
        string url = Text(element, "url");
        // A GPX 1.0 url is added after any GPX 1.1 links, so a point can have both.
        if (url != null)
            point.Links.Add(new GpxLink { Href = url, Text = Text(element, "urlname") });
        point.Symbol = Text(element, "sym");
        point.Type = Text(element, "type");
        point.FixType = Text(element, "fix");
        point.Satelites = GpxNumber.ParseInt(Text(element, "sat"));
        point.Hdop = GpxNumber.ParseDouble(Text(element, "hdop"));
        point.Vdop = GpxNumber.ParseDouble(Text(element, "vdop"));
        point.Pdop = GpxNumber.ParseDouble(Text(element, "pdop"));
        point.AgeOfData = GpxNumber.ParseDouble(Text(element, "ageofdgpsdata"));
        point.DgpsId = GpxNumber.ParseInt(Text(element, "dgpsid"));

        XElement extensions = Child(element, "extensions");
        if (extensions == null)
            return;

        // Garmin way point and track point extensions share these values.
        foreach (XElement garmin in extensions.Elements().Where(e => e.Name.NamespaceName == GpxNamespaces.GarminExtensions))
        {
            // ??= means the first Garmin extension element with a value wins, while categories
            // collect from all of them.
            point.Proximity ??= GpxNumber.ParseDouble(Text(garmin, "Proximity"));
            point.Temperature ??= GpxNumber.ParseDouble(Text(garmin, "Temperature"));
            point.Depth ??= GpxNumber.ParseDouble(Text(garmin, "Depth"));
            point.DisplayMode ??= Text(garmin, "DisplayMode");
            XElement categories = Child(garmin, "Categories");
            if (categories != null)
                foreach (XElement category in categories.Elements().Where(e => e.Name.LocalName == "Category"))
                    point.Categories.Add(category.Value.Trim());
        }

        // Only the first App Point element is used, and it overwrites every field below, including
        // with null when a child is absent.
        XElement app = extensions.Elements().FirstOrDefault(e => e.Name.NamespaceName == GpxNamespaces.App && e.Name.LocalName == "Point");
        if (app == null)
            return;

        point.Speed = GpxNumber.ParseDouble(Text(app, "Speed"));
        point.MeasuredSpeed = GpxNumber.ParseDouble(Text(app, "MeasuredSpeed"));
        point.Bearing = GpxNumber.ParseDouble(Text(app, "Bearing"));
        point.SpeedLimit = GpxNumber.ParseInt(Text(app, "SpeedLimit"));
        point.TruckSpeedLimit = GpxNumber.ParseInt(Text(app, "TruckSpeedLimit"));
        point.PauseInMinutes = GpxNumber.ParseInt(Text(app, "PauseInMinutes"));
        point.IsSnappedToRoad = GpxNumber.ParseBool(Text(app, "IsSnappedToRoad"));
        point.IsRefinedRoutePoint = GpxNumber.ParseBool(Text(app, "IsRefinedRoutePoint"));
        point.IsAllanexRoutePoint = GpxNumber.ParseBool(Text(app, "IsAllanexRoutePoint"));
        point.IsViaPoint = GpxNumber.ParseBool(Text(app, "IsViaPoint"));
        point.IsShapingPoint = GpxNumber.ParseBool(Text(app, "IsShapingPoint"));
        point.DepartureTime = GpxNumber.ParseDateTime(Text(app, "DepartureTime"));
        point.PoiGuid = Text(app, "PoiGuid");
        point.HashTags = Text(app, "HashTags");
        point.Attachment = Text(app, "Attachment");
        point.RoutingProfile = Text(app, "RoutingProfile");
    }

    /// <summary>
    /// Null in, null out, so callers can pass a Child result without checking it.
    /// </summary>
    private static GpxAddress ReadAddress(XElement element)
    {
        if (element == null)
            return null;
        return new GpxAddress
        {
            StreetAddress = Text(element, "StreetAddress"),
            City = Text(element, "City"),
            State = Text(element, "State"),
            Country = Text(element, "Country"),
            PostalCode = Text(element, "PostalCode")
        };
    }

    /// <summary>
    /// Same null-in, null-out rule as ReadAddress; a present element without lat or lon gives 0 for
    /// the missing value.
    /// </summary>
    private static GpxPoint ReadCoordinate(XElement element)
    {
        if (element == null)
            return null;
        return new GpxPoint(
            GpxNumber.ParseDouble((string)element.Attribute("lat")) ?? 0,
            GpxNumber.ParseDouble((string)element.Attribute("lon")) ?? 0);
    }

    /// <summary>
    /// Returns null for a missing element, so callers that pass Child results keep null links.
    /// </summary>
    private static GpxLink ReadLink(XElement element)
    {
        if (element == null)
            return null;
        return new GpxLink
        {
            Href = (string)element.Attribute("href"),
            Text = Text(element, "text"),
            MimeType = Text(element, "type")
        };
    }

    /// <summary>The extension element with this namespace and local name, or null.</summary>
    private static XElement Extension(XElement element, string ns, string localName)
    {
        // Only the direct extensions child is searched, and the namespace must match exactly,
        // unlike Child, which looks at the local name only.
        XElement extensions = Child(element, "extensions");
        return extensions?.Elements().FirstOrDefault(e => e.Name.NamespaceName == ns && e.Name.LocalName == localName);
    }

    /// <summary>
    /// Matches by local name in any namespace and takes the first match, which is how GPX 1.0 and
    /// 1.1 elements read alike.
    /// </summary>
    private static XElement Child(XElement element, string localName) =>
        element.Elements().FirstOrDefault(e => e.Name.LocalName == localName);

    /// <summary>Trimmed text of the child element; null when it is missing or empty.</summary>
    private static string Text(XElement element, string localName)
    {
        // Value joins all descendant text, so a whitespace-only child such as "  " becomes null
        // and the parse helpers never see it.
        string value = Child(element, localName)?.Value.Trim();
        return string.IsNullOrEmpty(value) ? null : value;
    }
}
