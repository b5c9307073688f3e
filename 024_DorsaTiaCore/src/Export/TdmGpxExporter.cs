/*
 * Writes a GpxRoute as a TD8 route file: the route, the points of interest near it and,
 * optionally, a track are written as plain GPX into memory, then loaded as an XDocument so the TDM
 * details can be added, and finally written to the caller's stream. The TDM details are the
 * origin, the route default, one profile and one mark per original route point, and the corridor
 * POIs with their symbols. Each of these comes from the options object. Most steps that feed the
 * TDM details catch their own failures and log them through Trace, so one bad part leaves the rest
 * of the file intact.
 */
using System.Diagnostics;
using System.Xml.Linq;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

using DorsaTia.TdmFormat;

using static DorsaTia.Core.Export.TdmFormatHelper;

namespace DorsaTia.Core.Export;

/// <summary>
///     Writes a <see cref="GpxRoute" /> as a TD8 route file (".gpx") with the TDM extensions.
/// </summary>
/// <remarks>
///     The xml writing and the whole tdmr handling live in the standalone DorsaTia.TdmFormat package.
///     This class only bridges the Core types to it.
/// </remarks>
public static class TdmGpxExporter
{
    /// <summary>
    ///     Width of the corridor a point of interest may lie away from the route.
    /// </summary>
    public const double DefaultPoiCorridorKm = 2.0;

    /// <summary>
    /// Main export path; a null options object is replaced by defaults rather than rejected, while
    /// a null stream or route throws.
    /// </summary>
    public static void Export(Stream stream, String name, GpxRoute route, TdmExportOptions options)
    {
        if (stream is null)
            throw new ArgumentNullException(nameof(stream));
        if (route is null)
            throw new ArgumentNullException(nameof(route));
        options ??= new TdmExportOptions();

        var geometry = route.ToGpxPoints();
        // Without a POI list no waypoints are written at all; the corridor filter runs against the
        // route's point geometry.
        var picked = options.Pois is not null ? SelectPoisAlongRoute(options.Pois, geometry, options.PoiCorridorKm) : new List<GpxWayPoint>();

        Byte[] bytes;

        using (var buffer = new MemoryStream())
        {
            // The writer must be disposed before the buffer is read, so the bytes taken below hold
            // the complete document.
            using (var writer = new GpxWriter(buffer))
            {
                writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(name));

                foreach (var poi in picked)
                    writer.WriteWayPoint(poi);

                writer.WriteRoute(route);

                // The else belongs to the inner check: a track is only embedded when requested and
                // the route has at least one calculated point; otherwise only a trace message is
                // written.
                if (options.EmbedTrack)
                    if (HatBerechnetePunkte(route))
                        writer.WriteTrack(BuildTrackFromGeometry(name, geometry));
                    else
                        Trace.WriteLine("TdmGpxExporter: Die Route hat keine berechneten Punkte - es wird kein Track angehaengt.", "Info");
            }

            bytes = buffer.ToArray();
        }

        XDocument document;

        // Reloading the finished GPX as XML lets the TDM step edit elements the writer produced,
        // such as the wpt and rte entries.
        using (var reader = new MemoryStream(bytes))
            document = XDocument.Load(reader);

        PflegeTdmAngabenEin(document, route, options);

        SchreibeDokument(document, stream);
    }

    /// <summary>
    /// Convenience overload; an empty or null routing profile becomes null profile data, so the
    /// route default then falls back to options.RoutingProfile.
    /// </summary>
    public static void Export(
        Stream stream,
        String name,
        GpxRoute route,
        Boolean embedTrack,
        IEnumerable<GpxWayPoint> pois,
        GpxTdmRoutingProfile routingProfile,
        Double poiCorridorKm = DefaultPoiCorridorKm
    ) =>
        Export(
            stream,
            name,
            route,
            new TdmExportOptions
            {
                EmbedTrack = embedTrack,
                Pois = pois,
                PoiCorridorKm = poiCorridorKm,
                RoutingProfileData = routingProfile is { IsEmpty: false }
                    ? new TdmRoutingProfileData
                    {
                        Name = routingProfile.Name,
                        Provider = routingProfile.Provider,
                        TravelMode = routingProfile.TravelMode,
                        Optimization = routingProfile.Optimization,
                        Preference = routingProfile.Preference,
                        Avoids = routingProfile.Avoids
                    }
                    : null
            }
        );

    private static void PflegeTdmAngabenEin(XDocument dokument, GpxRoute route, TdmExportOptions options)
    {
        // The version is taken from the options if set, otherwise from this assembly.
        var origin = new TdmOrigin
        {
            App = "TD8",
            Version = options.OriginVersion ?? StandardVersion()
        };

        var punkte = PrimaerePunkte(route);

        // why: je Punkt der ursprünglichen Route eine Marke. Denn die Routenpunkte einer berechneten Route
        //      sind Hilfspunkte und stehen nicht in der Formpunkt-Tabelle.
        var marken = ErzeugePunktMarken(punkte, options.FormpunkteAus);

        // Both parts are wrapped so that an exception yields null instead of aborting the export.
        var routenstandard = OhneAbsturz(() => ErzeugeRoutenStandard(options), "Routenstandard");
        var punktProfile = OhneAbsturz(() => ErzeugePunktProfile(punkte, options), "Punktprofile");

        var pois = new List<TdmPoiEintrag>();
        var symbole = new List<TdmSymbolImage>();

        if (options.PoiKandidatenQuelle is not null)
        {
            // Route geometry is read back from the first rte element of the written document, not
            // from the GpxRoute object.
            var geometrie = SammleRoutenPunkte(dokument.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "rte"));
            var imKorridor = SammlePoisImKorridor(geometrie, options);

            if (options.SymbolKatalogQuelle is not null)
                symbole = OhneAbsturz(() => options.SymbolKatalogQuelle(imKorridor), "Symbolkatalog") ?? new List<TdmSymbolImage>();

            // This runs after the symbol catalog was built from all corridor POIs, so symbols also
            // cover POIs that end up merged into existing waypoints.
            pois = EntferneDoppelteUndVeredele(dokument, imKorridor);
        }

        TdmFormatHelper.PflegeTdmAngabenEin(dokument, origin, routenstandard, punktProfile, pois, options.VorherigeKarte, options.KarteVomNutzerGewechselt, marken, symbole);
    }

    /// <summary>
    /// Each POI is added once, at the first route point within corridorKm, so a POI near many
    /// points is not duplicated. The cost grows with POIs times route points, and an empty geometry
    /// returns an empty list.
    /// </summary>
    public static List<GpxWayPoint> SelectPoisAlongRoute(IEnumerable<GpxWayPoint> pois, GpxPointCollection<GpxPoint> routeGeometry, Double corridorKm)
    {
        var result = new List<GpxWayPoint>();

        if (routeGeometry.Count is 0)
            return result;

        foreach (var poi in pois)
        foreach (var point in routeGeometry)
        {
            if (poi.GetDistanceFrom(point) <= corridorKm)
            {
                result.Add(poi);

                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Always returns an object; when no profile details can be built, every property is null.
    /// </summary>
    public static GpxTdmRoutingProfile? FromRoutingProfile(RoutingProfile? profile)
    {
        var angaben = ErzeugeProfilAngaben(profile);

        return new GpxTdmRoutingProfile
        {
            Name = angaben?.Name,
            Provider = angaben?.Provider,
            TravelMode = angaben?.TravelMode,
            Optimization = angaben?.Optimization,
            Preference = angaben?.Preference,
            Avoids = angaben?.Avoids
        };
    }

    /// <summary>
    /// True when any route point has the source "calc", compared without case.
    /// </summary>
    public static Boolean HatBerechnetePunkte(GpxRoute route) =>
        route.RoutePoints.Any(point => String.Equals(point.Source, "calc", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    ///     Das Profil, das gilt, wo der Routenpunkt nichts anderes vorgibt - beim Wegpunkt und beim Routenstandard.
    /// </summary>
    private static TdmRoutingProfileData? StandardProfil(TdmExportOptions options) =>
        options.RoutingProfileData ?? ErzeugeProfilAngaben(options.RoutingProfile);

    private static String StandardVersion()
    {
        var version = typeof(TdmGpxExporter).Assembly.GetName().Version ?? new Version(0, 0, 0);

        return $"{version.Major}.{version.Minor}.{version.Build}";
    }

    /// <summary>
    ///     Die Routenpunkte der ursprünglichen Route, ohne die berechneten Punkte.
    /// </summary>
    private static List<GpxRoutePoint> PrimaerePunkte(GpxRoute route) =>
        route.RoutePoints.Where(point => !String.Equals(point.Source, "calc", StringComparison.OrdinalIgnoreCase)).ToList();

    private static TdmRouteDefaults? ErzeugeRoutenStandard(TdmExportOptions options)
    {
        var vorgaben = new TdmRouteDefaults
        {
            RoutingProfile = StandardProfil(options),
            Map = options.MapMode is { } mode ? ErzeugeKartenangabe(mode) : null
        };

        // An empty default is returned as null so no empty element is handed on.
        return vorgaben.IsEmpty ? null : vorgaben;
    }

    /// <summary>
    ///     Je Punkt sein eigenes Profil; der erste Punkt bekommt ohne eigene Vorgabe das Standardprofil.
    /// </summary>
    private static List<TdmRoutingProfileData?> ErzeugePunktProfile(List<GpxRoutePoint> punkte, TdmExportOptions options)
    {
        // The result runs parallel to punkte, one entry per point, with null where a point takes
        // no profile.
        var result = new List<TdmRoutingProfileData?>();

        for (var index = 0; index < punkte.Count; index++)
        {
            var point = punkte[index];

            var first = index == 0;

            if (!BekommtPunktEinProfil(index, point.IsViaPoint, point.IsShapingPoint))
            {
                result.Add(null);

                continue;
            }

            TdmRoutingProfileData? profil = null;

            // A per-point profile name is only resolved when known profiles were supplied and the
            // name is not blank.
            if (options.VorhandeneProfile is not null && !String.IsNullOrWhiteSpace(point.RoutingProfile))
                profil = ErzeugeProfilAngaben(RoutePointProfileResolver.Aufloesen(point.RoutingProfile, options.VorhandeneProfile).Profil);

            // Only the first point falls back to the standard profile; later points without their
            // own profile stay null.
            profil ??= first ? StandardProfil(options) : null;

            result.Add(profil);
        }

        return result;
    }

    private static List<TdmRoutePointMark> ErzeugePunktMarken(List<GpxRoutePoint> punkte, Boolean formpunkteAus)
    {
        var result = new List<TdmRoutePointMark>(punkte.Count);

        for (var index = 0; index < punkte.Count; index++)
        {
            var point = punkte[index];
            // A null or zero pause counts as no pause.
            var pause = point.PauseInMinutes is > 0;

            // The point count is passed so the mark can tell the last point from the others.
            result.Add(BestimmePunktMarke(index, punkte.Count, point.IsViaPoint, point.IsShapingPoint, pause, formpunkteAus));
        }

        return result;
    }

    private static List<TdmPoiEintrag> SammlePoisImKorridor(List<TdmLatLon> geometrie, TdmExportOptions options)
    {
        var result = new List<TdmPoiEintrag>();

        if (geometrie.Count is 0 || options.PoiKandidatenQuelle is null)
            return result;

        try
        {
            var korridorKm = options.PoiCorridorKm;

            // why: grobe Grad-Box um die Route ~ Korridorbreite;
            var grad = korridorKm / 111.0 + 0.01;

            var suedGrenze = geometrie.Min(p => p.Lat) - grad;
            var nordGrenze = geometrie.Max(p => p.Lat) + grad;
            var westGrenze = geometrie.Min(p => p.Lon) - grad;
            var ostGrenze = geometrie.Max(p => p.Lon) + grad;

            var kandidaten = options.PoiKandidatenQuelle(suedGrenze, nordGrenze, westGrenze, ostGrenze);

            // A null answer from the candidate source counts as no POIs.
            if (kandidaten is null)
                return result;

            result = FiltereEntlangDerRoute(kandidaten, geometrie, korridorKm);
        }
        catch (Exception exception)
        {
            // Any failure is logged and an empty list returned, so the export continues without
            // corridor POIs.
            Trace.WriteLine($"{nameof(TdmGpxExporter)}.{nameof(SammlePoisImKorridor)} failed: {exception}", "Error");
        }

        return result;
    }

    /// <summary>
    ///     Laesst die <c>wpt</c>, die schon auf der Route sitzen, stehen, statt dieselbe Stelle zweimal
    ///     hinzuschreiben.
    /// </summary>
    /// <remarks>
    ///     Eine gleichauf liegende Position wird nicht hinzugefuegt, sondern mit den Angaben des Pois gefuellt.
    /// </remarks>
    private static List<TdmPoiEintrag> EntferneDoppelteUndVeredele(XDocument dokument, List<TdmPoiEintrag> pois)
    {
        var restlichePois = new List<TdmPoiEintrag>();

        try
        {
            // Without POIs there is nothing to merge; without existing waypoints every POI is kept
            // unchanged.
            if (pois.Count is 0)
                return restlichePois;

            var vorhandene = dokument.Root?.Elements().Where(e => e.Name.LocalName == "wpt").ToList() ?? new List<XElement>();

            if (vorhandene.Count is 0)
                return pois;

            foreach (var poi in pois)
            {
                var schonDa = vorhandene.FirstOrDefault(w => IstDieselbePosition(w, poi));

                if (schonDa is null)
                {
                    restlichePois.Add(poi);
                    continue;
                }

                // The matching waypoint is filled in place with the POI's data, and the POI is
                // left out of the returned list so the position is not written twice.
                TdmGpxWriter.WritePoi(schonDa, poi.Daten);
            }

            return restlichePois;
        }
        catch (Exception exception)
        {
            Trace.WriteLine($"{nameof(TdmGpxExporter)}.{nameof(EntferneDoppelteUndVeredele)} failed: {exception}", "Error");

            // On failure the full input list is returned, so the POIs are still handed on.
            return pois;
        }
    }

    private static Boolean IstDieselbePosition(XElement wpt, TdmPoiEintrag poi)
    {
        // A waypoint whose lat or lon cannot be read is never treated as the same position.
        if (!TdmNumbers.TryRead((String?)wpt.Attribute("lat"), out double lat) || !TdmNumbers.TryRead((String?)wpt.Attribute("lon"), out double lon))
            return false;

        // Both axes must lie within the tolerance independently, a square rather than a circle
        // around the POI.
        return Math.Abs(lat - poi.Latitude) <= PositionsToleranzGrad && Math.Abs(lon - poi.Longitude) <= PositionsToleranzGrad;
    }

    private const Double PositionsToleranzGrad = 0.00002; // etwa zwei Meter

    /// <summary>
    /// Runs a step and returns its result, or logs a warning naming the step and returns the
    /// default value (null) when it throws.
    /// </summary>
    private static T? OhneAbsturz<T>(Func<T?> arbeit, String was)
    {
        try
        {
            return arbeit();
        }
        catch (Exception exception)
        {
            Trace.WriteLine($"{nameof(TdmGpxExporter)}: {was} liess sich nicht ermitteln - der Rest der tdmr-Angaben wird trotzdem geschrieben: {exception}", "Warning");

            return default;
        }
    }

    /// <summary>
    /// Copies every geometry point, with elevation and time, into a single segment of one track
    /// named like the route.
    /// </summary>
    private static GpxTrack BuildTrackFromGeometry(String name, GpxPointCollection<GpxPoint> geometry)
    {
        var track = new GpxTrack
        {
            Name = name
        };

        var segment = new GpxTrackSegment();

        foreach (var point in geometry)
        {
            segment.TrackPoints.Add(
                new GpxTrackPoint
                {
                    Latitude = point.Latitude,
                    Longitude = point.Longitude,
                    Elevation = point.Elevation,
                    Time = point.Time
                }
            );
        }

        track.Segments.Add(segment);

        return track;
    }
}
