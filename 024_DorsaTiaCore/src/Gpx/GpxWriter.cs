/*
 * Serializes the GPX object model into one GPX 1.1 XML document through a single XmlWriter. The
 * constructor opens the document and the gpx root with its namespace declarations, each public
 * Write method appends one complete element, and Dispose closes the root and flushes. The public
 * methods share private helpers: WritePointBody writes the standard children of wpt, rtept and
 * trkpt, while WriteText, WriteGarmin and WriteApp skip null or empty values so unset fields leave
 * no empty elements. Extension blocks are opened only after boolean checks find at least one value
 * for them. Nothing is reordered, so callers must call the Write methods in GPX 1.1 order:
 * metadata, way points, routes, tracks.
 */
using System.Text;
using System.Xml;

namespace DorsaTia.Core.Gpx;

/// <summary>
/// Writes a GPX 1.1 file object by object: metadata first, then way points, routes and tracks in
/// the order they are written. The gpx root is opened by the constructor and closed by Dispose;
/// the stream itself stays open.
/// </summary>
public class GpxWriter : IDisposable
{
    /// <summary>
    /// Written into the creator attribute and matched as a prefix by IsCreatorDorsaTia, so changing
    /// it means files carrying the old value are no longer recognized.
    /// </summary>
    private const string Creator = "DorsaTia";

    /// <summary>
    /// One writer for the whole document; every helper writes into it, so each public method must
    /// close every element it opens before the next call.
    /// </summary>
    private readonly XmlWriter writer;
    /// <summary>
    /// Lets Dispose run its closing steps once only.
    /// </summary>
    private bool disposed;

    public GpxWriter(Stream stream)
    {
        // CloseOutput = false leaves the caller's stream open after Dispose; UTF8Encoding(false)
        // writes no byte order mark, so the file starts directly with the XML declaration.
        writer = XmlWriter.Create(stream, new XmlWriterSettings
        {
            Indent = true,
            CloseOutput = false,
            Encoding = new UTF8Encoding(false)
        });

        // The false argument writes standalone="no" into the XML declaration.
        writer.WriteStartDocument(false);
        // The root stays open until Dispose; every later element becomes a descendant of it.
        writer.WriteStartElement("gpx", GpxNamespaces.Gpx11);
        writer.WriteAttributeString("version", "1.1");
        writer.WriteAttributeString("creator", Creator);
        // Declaring the extension prefixes once on the root lets each later WriteStartElement with
        // the same prefix and namespace reuse them instead of repeating xmlns on every extension
        // element.
        writer.WriteAttributeString("xmlns", GpxNamespaces.GarminExtensionsPrefix, null, GpxNamespaces.GarminExtensions);
        writer.WriteAttributeString("xmlns", GpxNamespaces.GarminTripPrefix, null, GpxNamespaces.GarminTrip);
        writer.WriteAttributeString("xmlns", GpxNamespaces.AppPrefix, null, GpxNamespaces.App);
    }

    /// <summary>
    /// True when the creator attribute of a read file names this program as its writer.
    /// </summary>
    public static bool IsCreatorDorsaTia(string creator)
    {
        // Ordinal, case-sensitive prefix test: "DorsaTia" or "DorsaTiaX" match, while "dorsatia"
        // and null do not.
        return creator != null && creator.StartsWith(Creator, StringComparison.Ordinal);
    }

    public void WriteMetadata(GpxMetadata metadata)
    {
        // A null metadata writes nothing, not even an empty metadata element.
        if (metadata == null)
            return;

        writer.WriteStartElement("metadata", GpxNamespaces.Gpx11);
        WriteText("name", metadata.Name);
        WriteText("desc", metadata.Description);

        if (metadata.Author != null)
        {
            writer.WriteStartElement("author", GpxNamespaces.Gpx11);
            WriteText("name", metadata.Author.Name);
            if (metadata.Author.Email != null)
            {
                writer.WriteStartElement("email", GpxNamespaces.Gpx11);
                // id and domain are required email attributes in GPX, so a missing part becomes an
                // empty string rather than being left out.
                writer.WriteAttributeString("id", metadata.Author.Email.Id ?? string.Empty);
                writer.WriteAttributeString("domain", metadata.Author.Email.Domain ?? string.Empty);
                writer.WriteEndElement();
            }
            WriteLink(metadata.Author.Link);
            writer.WriteEndElement();
        }

        if (metadata.Copyright != null)
        {
            writer.WriteStartElement("copyright", GpxNamespaces.Gpx11);
            writer.WriteAttributeString("author", metadata.Copyright.Author ?? string.Empty);
            // year is optional and written only when set; the license text comes from the Licence
            // property.
            if (metadata.Copyright.Year.HasValue)
                WriteText("year", GpxNumber.ToGpxString(metadata.Copyright.Year.Value));
            WriteText("license", metadata.Copyright.Licence);
            writer.WriteEndElement();
        }

        WriteLink(metadata.Link);
        if (metadata.Time.HasValue)
            WriteText("time", GpxNumber.ToGpxString(metadata.Time.Value));
        WriteText("keywords", metadata.Keywords);

        // All four bounds attributes are required, so they are written together whenever Bounds
        // exists.
        if (metadata.Bounds != null)
        {
            writer.WriteStartElement("bounds", GpxNamespaces.Gpx11);
            writer.WriteAttributeString("minlat", GpxNumber.ToGpxString(metadata.Bounds.MinLatitude));
            writer.WriteAttributeString("minlon", GpxNumber.ToGpxString(metadata.Bounds.MinLongitude));
            writer.WriteAttributeString("maxlat", GpxNumber.ToGpxString(metadata.Bounds.MaxLatitude));
            writer.WriteAttributeString("maxlon", GpxNumber.ToGpxString(metadata.Bounds.MaxLongitude));
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    public void WriteWayPoint(GpxWayPoint wayPoint)
    {
        if (wayPoint == null)
            return;

        // WritePointBody must follow the start element at once, because it writes the lat and lon
        // attributes, and XmlWriter accepts attributes only before child content.
        writer.WriteStartElement("wpt", GpxNamespaces.Gpx11);
        WritePointBody(wayPoint);

        // Any one set field causes the WaypointExtension block to be written; a null Categories or
        // Phones list counts as empty, because the lifted comparison null > 0 is false.
        bool garmin = wayPoint.Proximity.HasValue || wayPoint.Temperature.HasValue || wayPoint.Depth.HasValue
                      || !string.IsNullOrEmpty(wayPoint.DisplayMode) || wayPoint.Categories?.Count > 0
                      || wayPoint.Address != null || wayPoint.Phones?.Count > 0;
        bool app = HasAppData(wayPoint);

        // The extensions element is opened only when a block has content, so a plain way point
        // ends after its standard children.
        if (garmin || app)
        {
            writer.WriteStartElement("extensions", GpxNamespaces.Gpx11);
            if (garmin)
            {
                writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "WaypointExtension", GpxNamespaces.GarminExtensions);
                WriteGarmin("Proximity", GpxNumber.ToGpxString(wayPoint.Proximity));
                WriteGarmin("Temperature", GpxNumber.ToGpxString(wayPoint.Temperature));
                WriteGarmin("Depth", GpxNumber.ToGpxString(wayPoint.Depth));
                WriteGarmin("DisplayMode", wayPoint.DisplayMode);
                // The Categories wrapper appears only for a non-empty list; a null or empty
                // category inside it is skipped by WriteGarmin.
                if (wayPoint.Categories?.Count > 0)
                {
                    writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "Categories", GpxNamespaces.GarminExtensions);
                    foreach (var category in wayPoint.Categories)
                        WriteGarmin("Category", category);
                    writer.WriteEndElement();
                }
                WriteAddress(wayPoint.Address);
                if (wayPoint.Phones != null)
                {
                    foreach (var phone in wayPoint.Phones)
                    {
                        writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "PhoneNumber", GpxNamespaces.GarminExtensions);
                        // A phone with a null number still gets an empty PhoneNumber element; its
                        // Category attribute is left out when null or empty.
                        if (!string.IsNullOrEmpty(phone.Category))
                            writer.WriteAttributeString("Category", phone.Category);
                        writer.WriteString(phone.Number ?? string.Empty);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            if (app)
                WriteAppPoint(wayPoint, null);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    public void WriteRoute(GpxRoute route)
    {
        if (route == null)
            return;

        writer.WriteStartElement("rte", GpxNamespaces.Gpx11);
        // Routes pass their warnings into the header's app block; tracks pass null.
        WriteTrackOrRouteHeader(route, "RouteExtension", route.Warnings);

        foreach (var routePoint in route.RoutePoints)
        {
            writer.WriteStartElement("rtept", GpxNamespaces.Gpx11);
            WritePointBody(routePoint);

            // Comparing with true maps null to false, so only an explicit true yields a trip
            // element.
            bool via = routePoint.IsViaPoint == true;
            bool shaping = routePoint.IsShapingPoint == true;
            bool subclass = routePoint.RoutePoints?.Count > 0;
            // The route-only strings also count as app data, because WriteAppPoint writes them
            // when it is given the route point.
            bool app = HasAppData(routePoint) || !string.IsNullOrEmpty(routePoint.Address)
                       || !string.IsNullOrEmpty(routePoint.Warnings) || !string.IsNullOrEmpty(routePoint.CustomColorHex)
                       || !string.IsNullOrEmpty(routePoint.ItineraryItems) || !string.IsNullOrEmpty(routePoint.Vehicle);

            if (via || shaping || subclass || app)
            {
                writer.WriteStartElement("extensions", GpxNamespaces.Gpx11);
                // The Garmin trip extension: a via point may carry its departure time.
                if (via)
                {
                    writer.WriteStartElement(GpxNamespaces.GarminTripPrefix, "ViaPoint", GpxNamespaces.GarminTrip);
                    if (routePoint.DepartureTime.HasValue)
                        writer.WriteElementString(GpxNamespaces.GarminTripPrefix, "DepartureTime", GpxNamespaces.GarminTrip, GpxNumber.ToGpxString(routePoint.DepartureTime.Value));
                    writer.WriteEndElement();
                }
                else if (shaping)
                {
                    writer.WriteStartElement(GpxNamespaces.GarminTripPrefix, "ShapingPoint", GpxNamespaces.GarminTrip);
                    writer.WriteEndElement();
                }
                // Each rpt keeps only latitude and longitude of the subclass point; its other data
                // is not written.
                if (subclass)
                {
                    writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "RoutePointExtension", GpxNamespaces.GarminExtensions);
                    foreach (var p in routePoint.RoutePoints)
                    {
                        writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "rpt", GpxNamespaces.GarminExtensions);
                        writer.WriteAttributeString("lat", GpxNumber.ToGpxString(p.Latitude));
                        writer.WriteAttributeString("lon", GpxNumber.ToGpxString(p.Longitude));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                if (app)
                    WriteAppPoint(routePoint, routePoint);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    public void WriteTrack(GpxTrack track)
    {
        if (track == null)
            return;

        writer.WriteStartElement("trk", GpxNamespaces.Gpx11);
        // Tracks have no warnings, so their app block depends on the other header fields alone.
        WriteTrackOrRouteHeader(track, "TrackExtension", null);

        foreach (var segment in track.Segments)
        {
            writer.WriteStartElement("trkseg", GpxNamespaces.Gpx11);
            foreach (var trackPoint in segment.TrackPoints)
            {
                writer.WriteStartElement("trkpt", GpxNamespaces.Gpx11);
                WritePointBody(trackPoint);

                // Only temperature and depth are checked for track points, so a trkpt gets a
                // TrackPointExtension for these two values and nothing else.
                bool garmin = trackPoint.Temperature.HasValue || trackPoint.Depth.HasValue;
                bool app = HasAppData(trackPoint);
                if (garmin || app)
                {
                    writer.WriteStartElement("extensions", GpxNamespaces.Gpx11);
                    if (garmin)
                    {
                        writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "TrackPointExtension", GpxNamespaces.GarminExtensions);
                        WriteGarmin("Temperature", GpxNumber.ToGpxString(trackPoint.Temperature));
                        WriteGarmin("Depth", GpxNumber.ToGpxString(trackPoint.Depth));
                        writer.WriteEndElement();
                    }
                    if (app)
                    {
                        // The same Point element that WriteAppPoint writes for a null route point,
                        // built inline.
                        writer.WriteStartElement(GpxNamespaces.AppPrefix, "Point", GpxNamespaces.App);
                        WriteAppFields(trackPoint);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Closes the gpx root, ends the document and flushes before the XmlWriter is released; the
    /// stream stays open because of CloseOutput = false. A second call returns at once, so the root
    /// is closed only once.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;

        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        writer.Dispose();
    }

    /// <summary>
    /// Writes the header children shared by rte and trk in GPX 1.1 order (name, cmt, desc, src,
    /// links, number, type) and then their extensions; it must run before any rtept or trkseg,
    /// since the schema puts extensions ahead of the points.
    /// </summary>
    private void WriteTrackOrRouteHeader(GpxTrackOrRoute item, string garminElement, List<GpxWarning> warnings)
    {
        WriteText("name", item.Name);
        WriteText("cmt", item.Comment);
        WriteText("desc", item.Description);
        WriteText("src", item.Source);
        if (item.Links != null)
            foreach (var link in item.Links)
                WriteLink(link);
        if (item.Number.HasValue)
            WriteText("number", GpxNumber.ToGpxString(item.Number.Value));
        WriteText("type", item.Type);

        // DisplayColor goes into the element named by garminElement, RouteExtension or
        // TrackExtension, as its ToString text.
        bool garmin = item.DisplayColor.HasValue;
        bool app = !string.IsNullOrEmpty(item.DisplayColorHex) || !string.IsNullOrEmpty(item.HashTags)
                   || !string.IsNullOrEmpty(item.VehicleId) || !string.IsNullOrEmpty(item.RoutingProfileId)
                   || !string.IsNullOrEmpty(item.VideoId) || warnings?.Count > 0;
        // Without any extension value no empty extensions element is written.
        if (!garmin && !app)
            return;

        writer.WriteStartElement("extensions", GpxNamespaces.Gpx11);
        if (garmin)
        {
            writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, garminElement, GpxNamespaces.GarminExtensions);
            WriteGarmin("DisplayColor", item.DisplayColor.Value.ToString());
            writer.WriteEndElement();
        }
        if (app)
        {
            // The app element name follows the runtime type: Route for a GpxRoute, Track for
            // anything else.
            writer.WriteStartElement(GpxNamespaces.AppPrefix, item is GpxRoute ? "Route" : "Track", GpxNamespaces.App);
            WriteApp("DisplayColorHex", item.DisplayColorHex);
            WriteApp("HashTags", item.HashTags);
            WriteApp("VehicleId", item.VehicleId);
            WriteApp("RoutingProfileId", item.RoutingProfileId);
            WriteApp("VideoId", item.VideoId);
            if (warnings != null)
            {
                foreach (var warning in warnings)
                {
                    writer.WriteStartElement(GpxNamespaces.AppPrefix, "Warning", GpxNamespaces.App);
                    // type is the ToString text of the warning type; severity is left out only
                    // when null, so an empty string still gives an empty attribute.
                    writer.WriteAttributeString("type", warning.WarningType.ToString());
                    if (warning.Severity != null)
                        writer.WriteAttributeString("severity", warning.Severity);
                    WriteApp("Text", warning.Text);
                    // Origin and To are written only for non-null coordinates.
                    WriteAppCoordinate("Origin", warning.OriginCoordinate);
                    WriteAppCoordinate("To", warning.ToCoordinate);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// lat/lon attributes and the GPX 1.1 child elements in schema order.
    /// </summary>
    private void WritePointBody(GpxPoint point)
    {
        writer.WriteAttributeString("lat", GpxNumber.ToGpxString(point.Latitude));
        writer.WriteAttributeString("lon", GpxNumber.ToGpxString(point.Longitude));
        // Each optional number goes through GpxNumber.ToGpxString and WriteText, so an element
        // appears only when the formatted text is non-empty.
        WriteText("ele", GpxNumber.ToGpxString(point.Elevation));
        // time, sat and dgpsid are checked with HasValue before formatting.
        if (point.Time.HasValue)
            WriteText("time", GpxNumber.ToGpxString(point.Time.Value));
        WriteText("magvar", GpxNumber.ToGpxString(point.MagneticVar));
        WriteText("geoidheight", GpxNumber.ToGpxString(point.GeoidHeight));
        WriteText("name", point.Name);
        WriteText("cmt", point.Comment);
        WriteText("desc", point.Description);
        WriteText("src", point.Source);
        if (point.Links != null)
            foreach (var link in point.Links)
                WriteLink(link);
        WriteText("sym", point.Symbol);
        WriteText("type", point.Type);
        WriteText("fix", point.FixType);
        if (point.Satelites.HasValue)
            WriteText("sat", GpxNumber.ToGpxString(point.Satelites.Value));
        WriteText("hdop", GpxNumber.ToGpxString(point.Hdop));
        WriteText("vdop", GpxNumber.ToGpxString(point.Vdop));
        WriteText("pdop", GpxNumber.ToGpxString(point.Pdop));
        WriteText("ageofdgpsdata", GpxNumber.ToGpxString(point.AgeOfData));
        if (point.DgpsId.HasValue)
            WriteText("dgpsid", GpxNumber.ToGpxString(point.DgpsId.Value));
    }

    /// <summary>
    /// Must check exactly the fields WriteAppFields writes: a field checked here but not written
    /// there produces an empty Point element, and a field written there but not checked here is
    /// lost when it is the only one set.
    /// </summary>
    private static bool HasAppData(GpxPoint p) =>
        p.Speed.HasValue || p.MeasuredSpeed.HasValue || p.Bearing.HasValue || p.SpeedLimit.HasValue || p.TruckSpeedLimit.HasValue
        || p.PauseInMinutes.HasValue || p.IsSnappedToRoad.HasValue || p.IsRefinedRoutePoint.HasValue
        || p.IsAllanexRoutePoint.HasValue || p.IsViaPoint.HasValue || p.IsShapingPoint.HasValue
        || p.DepartureTime.HasValue || !string.IsNullOrEmpty(p.PoiGuid) || !string.IsNullOrEmpty(p.HashTags)
        || !string.IsNullOrEmpty(p.Attachment) || !string.IsNullOrEmpty(p.RoutingProfile);

    /// <summary>
    /// Writes one app Point element; the route-only strings follow the shared fields only when
    /// routePoint is given.
    /// </summary>
    private void WriteAppPoint(GpxPoint point, GpxRoutePoint routePoint)
    {
        writer.WriteStartElement(GpxNamespaces.AppPrefix, "Point", GpxNamespaces.App);
        WriteAppFields(point);
        if (routePoint != null)
        {
            WriteApp("Address", routePoint.Address);
            WriteApp("Warnings", routePoint.Warnings);
            WriteApp("CustomColorHex", routePoint.CustomColorHex);
            WriteApp("ItineraryItems", routePoint.ItineraryItems);
            WriteApp("Vehicle", routePoint.Vehicle);
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// SpeedLimit, TruckSpeedLimit, PauseInMinutes and DepartureTime are formatted only when set;
    /// unset values become null, which WriteApp skips.
    /// </summary>
    private void WriteAppFields(GpxPoint p)
    {
        WriteApp("Speed", GpxNumber.ToGpxString(p.Speed));
        WriteApp("MeasuredSpeed", GpxNumber.ToGpxString(p.MeasuredSpeed));
        WriteApp("Bearing", GpxNumber.ToGpxString(p.Bearing));
        WriteApp("SpeedLimit", p.SpeedLimit.HasValue ? GpxNumber.ToGpxString(p.SpeedLimit.Value) : null);
        WriteApp("TruckSpeedLimit", p.TruckSpeedLimit.HasValue ? GpxNumber.ToGpxString(p.TruckSpeedLimit.Value) : null);
        WriteApp("PauseInMinutes", p.PauseInMinutes.HasValue ? GpxNumber.ToGpxString(p.PauseInMinutes.Value) : null);
        WriteApp("IsSnappedToRoad", ToText(p.IsSnappedToRoad));
        WriteApp("IsRefinedRoutePoint", ToText(p.IsRefinedRoutePoint));
        WriteApp("IsAllanexRoutePoint", ToText(p.IsAllanexRoutePoint));
        // The via/shaping flags are kept here as well, because the trp elements cannot say
        // "false" and exist for route points only.
        WriteApp("IsViaPoint", ToText(p.IsViaPoint));
        WriteApp("IsShapingPoint", ToText(p.IsShapingPoint));
        WriteApp("DepartureTime", p.DepartureTime.HasValue ? GpxNumber.ToGpxString(p.DepartureTime.Value) : null);
        WriteApp("PoiGuid", p.PoiGuid);
        WriteApp("HashTags", p.HashTags);
        WriteApp("Attachment", p.Attachment);
        WriteApp("RoutingProfile", p.RoutingProfile);
    }

    /// <summary>
    /// Writes lower-case true or false as xs:boolean expects, where bool.ToString gives "True";
    /// null stays null, so no element is written.
    /// </summary>
    private static string ToText(bool? value) => value.HasValue ? (value.Value ? "true" : "false") : null;

    /// <summary>
    /// A null coordinate writes nothing.
    /// </summary>
    private void WriteAppCoordinate(string name, GpxPoint point)
    {
        if (point == null)
            return;
        writer.WriteStartElement(GpxNamespaces.AppPrefix, name, GpxNamespaces.App);
        writer.WriteAttributeString("lat", GpxNumber.ToGpxString(point.Latitude));
        writer.WriteAttributeString("lon", GpxNumber.ToGpxString(point.Longitude));
        writer.WriteEndElement();
    }

    /// <summary>
    /// The Address element is always written for a non-null address, even when all five parts are
    /// empty and skipped.
    /// </summary>
    private void WriteAddress(GpxAddress address)
    {
        if (address == null)
            return;
        writer.WriteStartElement(GpxNamespaces.GarminExtensionsPrefix, "Address", GpxNamespaces.GarminExtensions);
        WriteGarmin("StreetAddress", address.StreetAddress);
        WriteGarmin("City", address.City);
        WriteGarmin("State", address.State);
        WriteGarmin("Country", address.Country);
        WriteGarmin("PostalCode", address.PostalCode);
        writer.WriteEndElement();
    }

    private void WriteLink(GpxLink link)
    {
        if (link == null)
            return;
        writer.WriteStartElement("link", GpxNamespaces.Gpx11);
        // href is required, so a null Href becomes an empty attribute; text and type are optional
        // children.
        writer.WriteAttributeString("href", link.Href ?? string.Empty);
        WriteText("text", link.Text);
        WriteText("type", link.MimeType);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Null and empty values write nothing, so no empty GPX element can be produced through this
    /// helper.
    /// </summary>
    private void WriteText(string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
            writer.WriteElementString(name, GpxNamespaces.Gpx11, value);
    }

    /// <summary>
    /// Same skip rule, in the GarminExtensions namespace with its prefix.
    /// </summary>
    private void WriteGarmin(string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
            writer.WriteElementString(GpxNamespaces.GarminExtensionsPrefix, name, GpxNamespaces.GarminExtensions, value);
    }

    /// <summary>
    /// Same skip rule, in the App namespace with its prefix.
    /// </summary>
    private void WriteApp(string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
            writer.WriteElementString(GpxNamespaces.AppPrefix, name, GpxNamespaces.App, value);
    }
}
