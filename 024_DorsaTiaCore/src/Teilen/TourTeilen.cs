using System.Globalization;
using DorsaTia.Core.Helpers;


namespace DorsaTia.Core.Teilen;

public sealed class TeilenBild(byte[] jpeg, int breite, int hoehe)
{
    public byte[] Jpeg { get; } = jpeg;

    public int Breite { get; } = breite;

    public int Hoehe { get; } = hoehe;
}

public sealed class TeilenRoutenpunkt
{
    public int Nummer { get; set; }
    public string Name { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double? Elevation { get; set; }
    public bool IstShaping { get; set; }
    public bool IstVia { get; set; }
    public bool IstErster { get; set; }
    public bool IstLetzter { get; set; }
    public bool IstRand => IstErster || IstLetzter;
    public int? PauseMinuten { get; set; }
    public bool HatPause => PauseMinuten.HasValue && PauseMinuten.Value > 0;
    public DateTime? Start { get; set; }
    public DateTime? Ende { get; set; }
    public double? DistanzVomStartKm { get; set; }
    public bool HatBerechneteStrecke { get; set; }
    public double StreckeKm { get; set; }
    public TimeSpan? Fahrzeit { get; set; }
    public IReadOnlyList<(double Lat, double Lon)> StreckenPunkte { get; set; } = Array.Empty<(double, double)>();
    public string PoiGuid { get; set; }
    public string Adresse { get; set; }

    public bool HatWarnungen => !string.IsNullOrEmpty(Warnungen);

    public string Fahrzeug { get; set; }
    public string ProfilName { get; set; }
    public string ProfilTempo { get; set; }
    public string ProfilMeidet { get; set; }
    public string ProfilOptimierungen { get; set; }
    public string Warnungen { get; set; }

    /// <summary>
    /// Invariant culture with a fixed seven decimals keeps the dot as the decimal mark in every UI
    /// language, e.g. 48.1 gives "48.1000000".
    /// </summary>
    public string KoordinatenText => Latitude.ToString("0.0000000", CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
}

public sealed class TeilenRoute
{
    public string Name { get; set; } = "";
    public DateTime? Start { get; set; }
    public DateTime? Ankunft { get; set; }
    public string AnkunftText { get; set; } = "";
    public string Einheit { get; set; } = "km";
    public List<TeilenRoutenpunkt> Punkte { get; } = new();
    public double DistanzKm { get; set; }
    public string DistanzText { get; set; } = "";
    public string DauerText { get; set; } = "";
    public string MaxHoeheText { get; set; } = "";
    public string HoeheAufText { get; set; } = "";
    public string HoeheAbText { get; set; } = "";
    public string HoeheGesamtText { get; set; } = "";
    public string KurvenText { get; set; } = "";
    public string KurvigkeitText { get; set; } = "";
    public string SchwierigkeitText { get; set; } = "";
    public string KakimeterText { get; set; } = "";

    public bool HatWarnungen => Punkte.Any(p => p.HatWarnungen);
    public string FahrzeugZeile { get; set; }
    public string ProfilZeile { get; set; }

    /// <summary>
    /// Distances are always stored in km. Multiply by this factor for display: 100 km shows as
    /// 62.14 in "mi"; any other unit uses 1.
    /// </summary>
    public double EinheitFaktor => string.Equals(Einheit, "mi", StringComparison.OrdinalIgnoreCase) ? 0.621371192 : 1.0;

    public double DistanzVomStart(TeilenRoutenpunkt punkt)
    {
        // A point without a cumulative distance counts as being at the start.
        return punkt.DistanzVomStartKm ?? 0;
    }
}

public readonly record struct TeilenTrackpunkt(double Latitude, double Longitude, DateTime? Zeit, double DistanzVomStartKm);

public sealed class TeilenTrack
{
    public string Name { get; set; } = "";
    public DateTime? Start { get; set; }
    public double DistanzKm { get; set; }
    public string DauerText { get; set; } = "";
    public string Einheit { get; set; } = "km";
    public List<TeilenTrackpunkt> Punkte { get; } = new();
    public bool HatMetriken { get; set; }
    public double DurchschnittKmh { get; set; }
    public double MaximumKmh { get; set; }
    public double? MaxHoehe { get; set; }
    public double? Kurven { get; set; }
    public string SchwierigkeitText { get; set; } = "";
}

public sealed class TeilenPoi
{
    public string Guid { get; set; }
    public string Name { get; set; }
    public string Typ { get; set; }
    public string Kategorie { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double? Elevation { get; set; }
    public string Adresse { get; set; }
    public string Beschreibung { get; set; }
    public string Kommentar { get; set; }
    public string Telefon { get; set; }
    public string WebSite { get; set; }
    public TeilenBild Bild { get; set; }

    public bool HatAdresse => !string.IsNullOrEmpty(Adresse);
    public bool HatBeschreibung => !string.IsNullOrEmpty(Beschreibung);
    public bool HatKommentar => !string.IsNullOrEmpty(Kommentar);
    public bool HatTelefon => !string.IsNullOrEmpty(Telefon);
    public bool HatWebSite => !string.IsNullOrEmpty(WebSite);

    public double? DistanzZumStartKm { get; set; }
    public double? DistanzZumVorigenRoutenpunktKm { get; set; }
    public double? DistanzZumTrackKm { get; set; }
    public double? DistanzZurRouteKm { get; set; }

    /// <summary>
    /// Five decimals with a ", " separator, unlike the route point's seven decimals with ",". The
    /// group-separator pattern has no visible effect below 1000.
    /// </summary>
    public string KoordinatenText => Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + ", " + Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
}

public sealed class KeineOrtsaufloesung : ITeilenOrtsaufloesung
{
    /// <summary>
    /// Null object whose lookups complete immediately with null, so callers must handle a null
    /// place name or address.
    /// </summary>
    public static readonly KeineOrtsaufloesung Instanz = new KeineOrtsaufloesung();

    public Task<string> OrtsnameAsync(double latitude, double longitude)
    {
        return Task.FromResult<string>(null);
    }

    public Task<string> AdresseAsync(double latitude, double longitude)
    {
        return Task.FromResult<string>(null);
    }
}

public sealed class TeilenTexte
{
    public string Roadbook { get; set; } = "Roadbook";
    public string Wegpunkt { get; set; } = "Routepoint";
    public string Zeit { get; set; } = "Time";
    public string Minuten { get; set; } = "Minutes";
    public string Dauer { get; set; } = "Duration";
    public string Ankunft { get; set; } = "Arrival";
    public string Gesamt { get; set; } = "Total";
    public string Distanz { get; set; } = "Distance";
    public string Stunden { get; set; } = "Hours";
    public string Pause { get; set; } = "Break";
    public string Kilometer { get; set; } = "Kilometres";
    public string Meilen { get; set; } = "Miles";
    public string Start { get; set; } = "Start";
    public string Ende { get; set; } = "End";
    public string Metriken { get; set; } = "Metrics";
    public string Schwierigkeit { get; set; } = "Difficulty";
    public string Trackpunkte { get; set; } = "Trackpoints";
    public string Durchschnitt { get; set; } = "Average Speed";
    public string Maximal { get; set; } = "Maximum Speed";
    public string MaxHoehe { get; set; } = "Maximum Elevation";
    public string Kurven { get; set; } = "Curves";
    public string PointsOfInterest { get; set; } = "Points of interest";
    public string Pois { get; set; } = "POIs";
    public string DistanzVomStart { get; set; } = "Distance from start";
    public string TextDistanz { get; set; } = "Distance";
    public string WasserzeichenWegpunkt { get; set; } = "Waypoint";

    public string Wasserzeichen(TeilenRoutenpunkt p)
    {
        return $"{WasserzeichenWegpunkt}: {p.Nummer}";
    }
}

public sealed class TeilenPoiZuordnung(
    IReadOnlyDictionary<string, Teilen.TeilenPoi> poisNachGuid,
    IReadOnlyList<Teilen.TeilenPoi> kartenPois)
{
    public static readonly TeilenPoiZuordnung Leer = new TeilenPoiZuordnung(null, null);

    /// <summary>
    /// Half-width of the search box in degrees, applied equally to latitude and longitude. In km
    /// the box therefore gets narrower east-west as latitude rises.
    /// </summary>
    public static readonly double SuchwinkelGrad = 0.01798643211837461;

    private readonly IReadOnlyDictionary<string, TeilenPoi> _nachGuid = poisNachGuid ?? new Dictionary<string, TeilenPoi>();
    private readonly IReadOnlyList<TeilenPoi> _kartenPois = kartenPois ?? Array.Empty<TeilenPoi>();

    public TeilenPoi NachGuid(string guid)
    {
        // Null or empty guids return null without a dictionary lookup.
        return !string.IsNullOrEmpty(guid) && _nachGuid.TryGetValue(guid, out TeilenPoi poi) ? poi : null;
    }

    public string Postfix(TeilenRoutenpunkt punkt)
    {
        Teilen.TeilenPoi poi = NachGuid(punkt.PoiGuid);
        if (poi is null)
        {
            // The coordinate search runs only when the guid finds no POI. The box prefilter keeps
            // the distance calculation off far-away POIs.
            List<TeilenPoi> treffer = _kartenPois.Where(p => Math.Abs(p.Latitude - punkt.Latitude) <= SuchwinkelGrad && Math.Abs(p.Longitude - punkt.Longitude) <= SuchwinkelGrad).ToList();
            if (treffer.Count > 0)
            {
                // OrderBy is stable, so when distances are equal the POI listed first wins.
                poi = treffer.OrderBy(p => PoiAbstaende.Km(p.Latitude, p.Longitude, punkt.Latitude, punkt.Longitude)).First();
            }
        }

        if (poi is null || string.IsNullOrEmpty(poi.Name))
        {
            return null;
        }

        // Unlike the other branches, this returns a full label (the POI name plus marker), not a
        // suffix.
        if (string.IsNullOrEmpty(punkt.Name))
        {
            return poi.Name + " (POI)";
        }

        // These Contains checks are ordinal and case-sensitive. The " (POI" check stops a marker
        // being appended to a name that already carries one.
        if (punkt.Name.Contains(poi.Name) && !punkt.Name.Contains(" (POI"))
        {
            return " (POI)";
        }

        return !punkt.Name.Contains(" (POI") ? " (POI:" + poi.Name + ")" : null;
    }

    public List<TeilenPoi> MitReferenzierten(IEnumerable<TeilenPoi> sichtbare, TeilenRoute route)
    {
        // Copied so the caller's sequence is never modified. Visible POIs keep their order, and
        // referenced ones are appended in route order.
        List<TeilenPoi> liste = sichtbare.ToList();

        foreach (TeilenRoutenpunkt punkt in route.Punkte)
        {
            TeilenPoi poi = NachGuid(punkt.PoiGuid);
            // Matching is by Guid only, so a visible POI with a null Guid never counts as already
            // present.
            if (poi != null && !liste.Any(p => p.Guid != null && p.Guid == poi.Guid))
            {
                liste.Add(poi);
            }
        }

        return liste;
    }
}

public static class TeilenRouteBauer
{
    public const double ErsatzTempoKmh = 50;

    /// <summary>
    /// Only user points become TeilenRoutenpunkt entries. The "calc" points between two user points
    /// feed into that leg's distance and polyline.
    /// </summary>
    public static TeilenRoute AusGpxRoute(Gpx.GpxRoute route, string einheit, DateTime jetzt, string ankunftBeschriftung, string ankunftNichtVerfuegbar)
    {
        TeilenRoute tour = new TeilenRoute { Name = route.Name ?? "", Einheit = string.IsNullOrEmpty(einheit) ? "km" : einheit };
        Gpx.GpxPointCollection<Gpx.GpxRoutePoint> punkte = route.RoutePoints;
        List<int> index = NutzerIndizes(route);
        double kumuliert = 0;
        double gesamt = 0;

        for (int i = 0; i < index.Count; i++)
        {
            int quelle = index[i];
            Gpx.GpxRoutePoint punkt = punkte[quelle];
            // DistanzVomStartKm is taken before this leg is added, so the first point is always at
            // 0.
            TeilenRoutenpunkt ziel = new TeilenRoutenpunkt
            {
                Nummer = i + 1,
                Name = punkt.Name,
                Latitude = punkt.Latitude,
                Longitude = punkt.Longitude,
                Elevation = punkt.Elevation,
                IstShaping = punkt.IsShapingPoint ?? false,
                IstVia = punkt.IsViaPoint ?? false,
                IstErster = i == 0,
                IstLetzter = i == index.Count - 1,
                PauseMinuten = punkt.PauseInMinutes,
                Start = punkt.Time,
                DistanzVomStartKm = kumuliert,
                PoiGuid = punkt.PoiGuid,
                Adresse = punkt.HasAddress ? punkt.Address : null,
                Warnungen = punkt.HasWarnings ? punkt.Warnings : null
            };

            if (i < index.Count - 1)
            {
                int ende = index[i + 1];
                Gpx.GpxRoutePoint weiter = punkte[ende];

                List<ValueTuple<double, double>> abschnitt = new List<ValueTuple<double, double>>
                {
                    new ValueTuple<double, double>(punkt.Latitude, punkt.Longitude)
                };
                double strecke = 0;
                Gpx.GpxRoutePoint aktuell = punkt;

                // Walks every source point after this one up to and including the next user point.
                // StreckenPunkte therefore starts at this point and ends at the next.
                for (int j = quelle + 1; j <= ende; j++)
                {
                    Gpx.GpxRoutePoint naechster = punkte[j];
                    strecke += PoiAbstaende.Km(aktuell.Latitude, aktuell.Longitude, naechster.Latitude, naechster.Longitude);
                    abschnitt.Add((naechster.Latitude, naechster.Longitude));
                    aktuell = naechster;
                }

                ziel.HatBerechneteStrecke = true;
                ziel.StreckeKm = strecke;
                ziel.StreckenPunkte = abschnitt;
                ziel.Ende = weiter.Time;
                // If either timestamp is missing, travel time is estimated at ErsatzTempoKmh, e.g.
                // 25 km takes 30 minutes.
                ziel.Fahrzeit = punkt.Time.HasValue && weiter.Time.HasValue ? (weiter.Time.Value - punkt.Time.Value) : TimeSpan.FromHours(strecke / ErsatzTempoKmh);

                kumuliert += strecke;
                gesamt += strecke;
            }
            else
            {
                // The last point has no leg, so it stays out of the duration sum and its pause is
                // not counted.
                ziel.Ende = punkt.Time;
            }

            tour.Punkte.Add(ziel);
        }

        tour.DistanzKm = gesamt;
        // Without a timestamp on the first point, the route is taken to start at jetzt.
        DateTime start = tour.Punkte.FirstOrDefault()?.Start ?? jetzt;
        tour.Start = start;

        List<TeilenRoutenpunkt> mitZeile = tour.Punkte.Where(p => p.HatBerechneteStrecke).ToList();
        // A route with fewer than two user points has no legs, so Ankunft stays null and the "not
        // available" text is used.
        if (mitZeile.Count > 0)
        {
            // Sums leg times plus the pauses of points that start a leg. Legs of 1 h and 30 min
            // with a 15-minute pause at the first point give 1 h 45 min.
            TimeSpan dauer = TimeSpan.FromSeconds(mitZeile.Sum(p => (p.Fahrzeit ?? TimeSpan.Zero).TotalSeconds + TimeSpan.FromMinutes(p.PauseMinuten ?? 0).TotalSeconds));
            tour.Ankunft = start + dauer;
        }

        tour.AnkunftText = tour.Ankunft.HasValue ? (ankunftBeschriftung + ": " + Einheiten.DatumZeit(tour.Ankunft.Value)) : ankunftNichtVerfuegbar;
        return tour;
    }

    /// <summary>
    /// Returns indices of points whose Source is not "calc" (case-insensitive).
    /// </summary>
    public static List<int> NutzerIndizes(Gpx.GpxRoute route)
    {
        List<int> index = new List<int>();
        for (int i = 0; i < route.RoutePoints.Count; i++)
        {
            string kind = route.RoutePoints[i].Source;
            if (string.IsNullOrEmpty(kind) || !kind.Equals("calc", StringComparison.OrdinalIgnoreCase))
            {
                index.Add(i);
            }
        }

        // If every point is "calc", all indices are used so the route still has points. An empty
        // route gives an empty list.
        if (index.Count == 0)
        {
            index.AddRange(Enumerable.Range(0, route.RoutePoints.Count));
        }

        return index;
    }

    /// <summary>
    /// Null-safe, and it counts user points only, not calculated ones.
    /// </summary>
    public static bool HatMehrAlsEinenPunkt(Gpx.GpxRoute route)
    {
        return route != null && NutzerIndizes(route).Count > 1;
    }
}
