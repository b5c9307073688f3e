using DorsaTia.App.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Ergebnis einer strecken­bezogenen POI-Suche: welche POIs in der DB neu angelegt wurden, wie viel
/// bereits vorhanden waren und wie viele Treffer die Suche insgesamt geliefert hat.
/// </summary>
public sealed record AlongRouteResult(List<POI> Created, int SkippedDuplicates, int RawHits)
{
  /// <summary>Leeres Ergebnis (keine Datenbank oder keine Treffer).</summary>
  public static readonly AlongRouteResult Empty = new([], 0, 0);

  /// <summary>Anzahl der angelegten und der als Duplikat übersprungenen POIs.</summary>
  public int Total => Created.Count + SkippedDuplicates;
}

/// <summary>
/// Findet entlang eines GPS-Tracks oder einer Route POIs (<see cref="IPoiSearchProvider" />) und legt
/// sie über den gemeinsamen POI-Import-Pfad in der Datenbank an. Blitzer werden über Overpass
/// (<see cref="OverpassPoiSearch" />) und die lokale Datenbank gesucht.
/// </summary>
/// <remarks>
/// Der Abstand der Suchzentren wird aus der Fahrzeug-Reichweite abgeleitet, beträgt aber mindestens
/// <see cref="DefaultSearchDistanceKm" />.
/// Eine Strecke zählt als „lang genug“, wenn sie mindestens <see cref="MinTrackPoints" /> Trackpunkte
/// bzw. <see cref="MinRoutePoints" /> Routenpunkte hat und mindestens <see cref="MinDistanceKm" /> km
/// lang ist – kurze Tracks, die fast nur aus Start- und Endpunkt bestehen, ergeben keine sinnvolle
/// Streckensuche.
/// </remarks>
public sealed class AlongRouteFinder
{
  /// <summary>Standard-Suchabdeckung, wenn in der Fahrzeugverwaltung keine größere Reichweite hinterlegt ist.</summary>
  public const double DefaultSearchDistanceKm = 100;

  /// <summary>Suchradius um jedes Zentrum.</summary>
  public const double SearchRadiusKm = 5;

  /// <summary>Maximale Ergebnisse pro Suchzentrum.</summary>
  public const int MaxResultsPerCenter = 1;

  /// <summary>
  /// Korridorbreite (Halbbreite) entlang der Strecke für die Blitzer-Suche – enger als die allgemeine
  /// POI-Suche (<see cref="SearchRadiusKm" />), da Blitzer-Markierungen genau auf der Fahrbahn liegen und die
  /// BBox-Suche sonst zu viele benachbarte Punkte in den Ergebnissen liefert.
  /// </summary>
  public const double SpeedCameraCorridorKm = 0.1;

  /// <summary>Mindest-Punktezahl, damit ein aufgezeichneter Track als lang genug gilt.</summary>
  public const int MinTrackPoints = 100;

  /// <summary>Mindest-Punktezahl für eigenständig geplante bzw. importierte Routen.</summary>
  public const int MinRoutePoints = 2;

  /// <summary>Mindestlänge einer sinnvoll durchsuchbaren Strecke.</summary>
  public const double MinDistanceKm = 2;

  /// <summary>Rückgabelimit für die Blitzer-BBox-Suche.</summary>
  public const int SpeedCameraLimit = 1000;

  /// <summary>OSM-Tag-Filter für Blitzer (Overpass / OpenStreetMap).</summary>
  public const string SpeedCameraOsmFilter =
    "relation[\"type\"=\"enforcement\"][\"enforcement\"=\"maxspeed\"]";

  private readonly OverpassPoiSearch _search;
  private readonly IPoiSearchProvider _provider;

  public Exception? LastOnlineFailure { get; private set; }

  public AlongRouteFinder(OverpassPoiSearch? search = null,
                          IPoiSearchProvider? provider = null)
  {
    _search = search ?? new OverpassPoiSearch();
    // Without an injected provider, the HereMaps source is used for fuel and charging searches.
    _provider = provider ?? PoiSearchProviders.Create(PoiSearchSourceKind.HereMaps);
  }

  /// <summary>
  /// Leitet die Abdeckung (km) aus der Fahrzeug-Reichweite ab. Liegt die Reichweite nicht über dem Standard
  /// (<see cref="DefaultSearchDistanceKm"/>) oder ist keine Reichweite hinterlegt (<c>null</c>), wird der
  /// Standard verwendet.
  /// </summary>
  public static double ResolveSearchDistanceKm(Vehicle? vehicle)
  {
    var searchDistanceKm = DefaultSearchDistanceKm;
    // A range only replaces the default when it is larger, e.g. 80 gives 100 and 450 gives 450.
    if (vehicle?.Range is int range && range > searchDistanceKm)
      searchDistanceKm = range;

    return searchDistanceKm;
  }

  /// <summary>
  /// Prüft, ob ein Track oder eine Route lang genug für eine sinnvolle Streckensuche ist.
  /// </summary>
  /// <param name="pointCount">Anzahl der Punkte (Trackpunkte oder Routenpunkte).</param>
  /// <param name="distanceKm">Gesamtlänge der Strecke in Kilometern.</param>
  /// <param name="isTrack"><c>true</c> für einen aufgezeichneten GPS-Track (höhere Mindestpunktezahl),
  /// <c>false</c> für geplante/importierte Routen.</param>
  public static bool IsLongEnough(int pointCount, double distanceKm, bool isTrack)
  {
    var minPoints = isTrack ? MinTrackPoints : MinRoutePoints;
    // Both limits must hold, e.g. a track with 150 points over 1.5 km is too short.
    return pointCount >= minPoints && distanceKm >= MinDistanceKm;
  }

  /// <summary>Gesamtlänge der Strecke in Kilometern (Summe der Abschnittslängen).</summary>
  public static double LineLengthKm(IReadOnlyList<GeoLocation> line)
  {
    var totalM = 0.0;
    // Lines with fewer than two points give 0 km.
    for (var i = 1; i < line.Count; i++)
      totalM += line[i - 1].DistanceTo(line[i]);

    return totalM / 1000.0;
  }

  /// <summary>
  /// Einzelnes Suchzentrum entlang der Strecke: der GPS-Trackpunkt bzw. Routenpunkt sowie dessen
  /// kumulierte Streckendistanz vom Start – letztere für die Ausweichsuche weiter entlang der Strecke.
  /// </summary>
  public readonly record struct SearchCenter(GeoLocation Location, double DistanceFromStartKm);

  /// <summary>
  /// Wählt die Suchzentren entlang des Tracks/der Route aus – alle
  /// <paramref name="searchDistanceKm" /> ein Punkt, der als Zentrum für eine POI-Suche mit festem
  /// Radius (<see cref="SearchRadiusKm" />, max. <see cref="MaxResultsPerCenter" /> Treffer) dient – jedes
  /// Zentrum mit seiner kumulierten Streckendistanz vom Start. Der Endpunkt wird immer als Zentrum angehängt.
  /// </summary>
  /// <remarks>
  /// Die Anzahl der Zentren ist <c>ceil(Streckenlänge / searchDistanceKm)</c> (mindestens 1) plus der Endpunkt.
  /// Zentrum <c>i</c> ist der erste Punkt mit kumulierter Länge ≥ <c>i · searchDistanceKm</c>.
  /// </remarks>
  public static List<SearchCenter> GetSearchCenterPoints(IReadOnlyList<GeoLocation> line, double searchDistanceKm)
  {
    var list = new List<SearchCenter>();
    // Missing input or a spacing of zero or less would give no meaningful centers, so an empty
    // list is returned.
    if (line == null || line.Count == 0 || searchDistanceKm <= 0)
      return list;

    // Kumulierte Länge bis Punkt i in Kilometern
    var cumulative = new double[line.Count];
    for (var i = 1; i < line.Count; i++)
      cumulative[i] = cumulative[i - 1] + (line[i - 1].DistanceTo(line[i]) / 1000.0);

    // cumulative[0] stays 0, so the first center is always the start point.
    var totalKm = cumulative[^1];

    // Anzahl Zentren = ceil(Streckenlänge / Suchabstand) – mindestens 1.
    var centerCount = Math.Max(1, (int)Math.Ceiling(totalKm / searchDistanceKm));

    // Zu jeder Streckenposition k·searchDistanceKm (k = 0, 1, …, centerCount-1) der erste
    // Streckenpunkt mit kumulierter Länge ≥ dieser Position; jedes Zentrum wird mit seiner kumulierten
    // Streckendistanz gespeichert.
    var progressStepKm = searchDistanceKm;
    var progressKm = 0.0;
    for (var k = 0; k < centerCount; k++)
    {
      // For k < centerCount the position is below the total length, so a point is normally found.
      // With a zero-length line, centerCount is 1 and position 0 yields index 0.
      var index = FirstIndexAtOrBeyond(cumulative, progressKm);
      if (index >= 0)
        list.Add(new SearchCenter(line[index], cumulative[index]));

      progressKm += progressStepKm;
    }

    // Der Endpunkt der Strecke wird immer abgefragt.
    list.Add(new SearchCenter(line[^1], totalKm));

    return list;
  }

  /// <summary>Position des ersten Punkts, dessen kumulierte Länge <c>≥ km</c> ist, sonst -1.</summary>
  public static int FirstIndexAtOrBeyond(IReadOnlyList<double> cumulativeKm, double km)
  {
    // The cumulative lengths never decrease, so the first match is the earliest point at or beyond
    // km.
    for (var i = 0; i < cumulativeKm.Count; i++)
      if (cumulativeKm[i] >= km)
        return i;

    return -1;
  }

  /// <summary>Liefert den ersten Punkt, der mindestens <paramref name="km"/> vom Start entfernt ist, oder <c>null</c>, wenn die Strecke kürzer ist.</summary>
  public static GeoLocation? PointAtDistance(IReadOnlyList<GeoLocation> line, double km)
  {
    double distance = 0;
    // An empty line has no point. A distance of zero or less maps to the start point.
    if (line.Count == 0)
      return null;
    if (km <= 0)
      return line[0];

    for (var i = 1; i < line.Count; i++)
    {
      distance += line[i - 1].DistanceTo(line[i]) / 1000.0;
      if (distance >= km)
        return line[i];
    }

    return null;
  }

  /// <summary>Umschließende Box (Südwest-/Nordost-Ecke) eines Tracks / einer Route.</summary>
  public static (double MinLat, double MinLon, double MaxLat, double MaxLon) BoundsOf(IReadOnlyList<GeoLocation> line)
  {
    // LINQ Min/Max throw on an empty sequence, so callers must pass at least one point.
    return (
      line.Min(p => p.Latitude),
      line.Min(p => p.Longitude),
      line.Max(p => p.Latitude),
      line.Max(p => p.Longitude));
  }

  /// <summary>
  /// Prüft, ob zwei Positionen am selben Ort liegen (Koordinaten ~±0,001°, entspricht etwa 111 m) –
  /// damit zwei nahe beieinander liegende Zentren des Tracks deren Treffer nicht doppelt in die DB
  /// schreiben.
  /// </summary>
  public static bool IsSamePlace(double lat1, double lon1, double lat2, double lon2)
  {
    // The test is strict and done per axis. 0.001° of latitude is about 111 m, while the same
    // longitude span is shorter away from the equator.
    return Math.Abs(lat1 - lat2) < 0.001
           && Math.Abs(lon1 - lon2) < 0.001;
  }

  /// <summary>
  /// Liefert den ersten vorhandenen POI desselben Typs und derselben Kategorie, der laut
  /// <see cref="IsSamePlace" /> am selben Ort liegt, sonst <c>null</c>.
  /// </summary>
  public static POI? FindExisting(
    IEnumerable<POI> candidates, int? typeId, int? categoryId, double lat, double lon)
    => candidates.FirstOrDefault(p =>
         p.POITypeId == typeId
         && p.POICategoryId == categoryId
         && p.Latitude is not null && p.Longitude is not null
         && IsSamePlace(p.Latitude.Value, p.Longitude.Value, lat, lon));

  /// <summary>
  /// Fasst Treffer am selben Ort (<see cref="IsSamePlace"/>) zusammen; der jeweils erste Treffer bleibt erhalten.
  /// </summary>
  public static List<PoiImportItem> MergeByPosition(IEnumerable<PoiImportItem> items)
  {
    var distinct = new List<PoiImportItem>();
    foreach (var item in items)
    {
      // The scan is linear per item, so the cost is quadratic in the number of hits. Input order
      // decides which duplicate survives.
      if (distinct.Any(r => IsSamePlace(r.Latitude, r.Longitude, item.Latitude, item.Longitude)))
        continue;

      distinct.Add(item);
    }

    return distinct;
  }

  /// <summary>Gemeinsamer Descriptor für die POI-Art: OSM-Filter, Sprachschlüssel des Namens, Icon.</summary>
  public static (string Filter, string NameKey, string Icon) Descriptor(AlongRouteSearchKind kind) => kind switch
  {
    AlongRouteSearchKind.GasStations => ("node[\"amenity\"=\"fuel\"]", "Veh_PoiGasStation", "gas-station-white.png"),
    AlongRouteSearchKind.ChargingStations => ("node[\"amenity\"=\"charging_station\"]", "Veh_PoiChargingStation", "ev-station-white.png"),
    _ => (SpeedCameraOsmFilter, "Veh_PoiSpeedCamera", "speed-camera.png"),
  };

  /// <summary>POI-Typ-Name im aktuellen Sprachpaket – für Blitzer bleibt der Name fest.</summary>
  public static string TypeNameFor(AlongRouteSearchKind kind)
    => kind == AlongRouteSearchKind.SpeedCameras
         ? "OSM"
         : Localization.Loc.Instance[Descriptor(kind).NameKey];

  /// <summary>POI-Kategorie-Name im aktuellen Sprachpaket.</summary>
  public static string CategoryNameFor(AlongRouteSearchKind kind) => Localization.Loc.Instance[Descriptor(kind).NameKey];

  /// <summary>
  /// Sucht Tankstellen entlang der Strecke im Abstand der gegebenen Fahrzeug-Reichweite (siehe
  /// <see cref="ResolveSearchDistanceKm"/>) per POI-Search-Provider und gibt die gefundenen Treffer zurück
  /// (noch ohne Abgleich mit der Datenbank, siehe <see cref="Commit"/>). Am Start- und Endpunkt wird je einmal
  /// abgefragt.
  /// </summary>
  /// <remarks>
  /// Liefert ein Zentrum keinen Treffer, wird in Schritten von 10 km weiter entlang der Strecke erneut
  /// gesucht, höchstens (Abstand / 10)-mal, bis ein Treffer gefunden ist.
  /// </remarks>
  public Task<List<PoiImportItem>> FindGasStationsAsync(
    IReadOnlyList<GeoLocation> line, Vehicle? vehicle,
    System.Action<int, int>? progress = null, Func<bool>? isCancelled = null,
    CancellationToken ct = default)
    => FindAlongLineAsync(AlongRouteSearchKind.GasStations, line, ResolveSearchDistanceKm(vehicle), progress, isCancelled, ct);

  /// <summary>
  /// Strecken-Ladesäulensuche, analog der <see cref="FindGasStationsAsync"/>-Suche im Abstand der
  /// gegebenen Fahrzeug-Reichweite (siehe <see cref="ResolveSearchDistanceKm"/>).
  /// </summary>
  public Task<List<PoiImportItem>> FindChargingStationsAsync(
    IReadOnlyList<GeoLocation> line, Vehicle? vehicle,
    System.Action<int, int>? progress = null, Func<bool>? isCancelled = null,
    CancellationToken ct = default)
    => FindAlongLineAsync(AlongRouteSearchKind.ChargingStations, line, ResolveSearchDistanceKm(vehicle), progress, isCancelled, ct);

  /// <summary>
  /// Führt die Strecken-POI-Suche über den POI-Search-Provider für die Art durch – je Suchzentrum
  /// höchstens <see cref="MaxResultsPerCenter" /> Treffer; Treffer am selben Ort werden nur einmal übernommen.
  /// </summary>
  public async Task<List<PoiImportItem>> FindAlongLineAsync(
    AlongRouteSearchKind kind, IReadOnlyList<GeoLocation> line, double searchDistanceKm,
    System.Action<int, int>? progress = null, Func<bool>? isCancelled = null,
    CancellationToken ct = default)
  {
    var found = new List<PoiImportItem>();
    // At least two points are needed to form a line to search along.
    if (line == null || line.Count < 2)
      return found;

    var entityType = EntityTypeFor(kind);
    var centers = GetSearchCenterPoints(line, searchDistanceKm);
    // The number of fallback steps grows with the spacing, e.g. 100 km gives 10 extra searches at
    // +10 … +100 km and 350 km gives 35. Below 10 km there is no fallback.
    var maxFallbacks = (int)Math.Floor(searchDistanceKm / 10.0);

    var done = 0;
    foreach (var center in centers)
    {
      // Token cancellation throws, while isCancelled only stops the loop and returns the hits
      // collected so far.
      ct.ThrowIfCancellationRequested();
      if (isCancelled?.Invoke() == true)
        break;

      // Suche mit festem Radius am Zentrum. Ohne Treffer wird in 10-km-Schritten weiter entlang der
      // Strecke gesucht, höchstens maxFallbacks-mal bzw. bis zum Ende der Strecke.
      var hits = await SafeSearchAroundAsync(entityType, kind, center.Location, ct);
      // The fallback runs only when the center itself gave nothing. A failed search also counts as
      // no hits, because SafeSearchAroundAsync returns an empty list.
      if (hits.Count == 0)
      {
        var delta = 0.0;
        for (var loop = 0; loop < maxFallbacks; loop++)
        {
          if (isCancelled?.Invoke() == true)
            break;

          delta += 10.0;
          var fallback = PointAtDistance(line, center.DistanceFromStartKm + delta);
          // PointAtDistance returns null beyond the end of the line, which ends the fallback
          // before maxFallbacks is reached.
          if (fallback == null)
            break;

          hits = await SafeSearchAroundAsync(entityType, kind, fallback, ct);
          if (hits.Count > 0)
            break;
        }
      }
      // Hits from different centers or fallbacks can lie at the same spot. The first one found is
      // kept.
      foreach (var hit in hits)
        if (!found.Any(f => IsSamePlace(f.Latitude, f.Longitude, hit.Latitude, hit.Longitude)))
          found.Add(hit);

      // Progress counts centers only, not fallback searches, and is not reported for the center at
      // which the loop breaks.
      progress?.Invoke(++done, centers.Count);
    }

    return found;
  }

  //--------------------------------------------------------------------------
  // POI-Art → Descriptor
  //--------------------------------------------------------------------------

  /// <summary>Anbieter-Kategorie für die Art (Kategorie-ID, -Name und Anzeigetext); für Blitzer <c>null</c>.</summary>
  public static PoiEntityType? EntityTypeFor(AlongRouteSearchKind kind) => kind switch
  {
    AlongRouteSearchKind.GasStations    => PoiCategoryCatalog.ById("700-7600-0000") ?? new PoiEntityType
    {
      CategoryId = "700-7600-0000", CategoryName = "Petrol-Gasoline Station", DisplayText = CategoryNameFor(kind),
    },
    AlongRouteSearchKind.ChargingStations => PoiCategoryCatalog.ById("700-7600-0322") ?? new PoiEntityType
    {
      CategoryId = "700-7600-0322", CategoryName = "EV Charging Station", DisplayText = CategoryNameFor(kind),
    },
    // Blitzer haben keine Anbieter-Kategorie – sie laufen über FindSpeedCamerasAsync (BBox-Suche + lokale DB-Suche).
    _ => null,
  };

  private async Task<List<PoiImportItem>> SafeSearchAroundAsync(
    PoiEntityType? entityType, AlongRouteSearchKind kind, GeoLocation center, CancellationToken ct)
  {
    try
    {
      var hits = await _provider.SearchAroundAsync(
        entityType!, center.Latitude, center.Longitude,
        SearchRadiusKm * 1000, MaxResultsPerCenter, ct);

      foreach (var hit in hits)
      {
        hit.TypeName = TypeNameFor(kind);
        hit.CategoryName = CategoryNameFor(kind);
      }

      // This is copied only when the provider reports a failure, so an earlier failure stays
      // visible after a later successful search.
      if (_provider.LastFailure != null)
        LastOnlineFailure = _provider.LastFailure;

      return hits;
    }
    catch (OperationCanceledException)
    {
      // Cancellation is rethrown so that the general catch below does not turn it into an empty
      // result.
      throw;
    }
    catch (Exception ex)
    {
      DebugLog.Write($"{nameof(AlongRouteFinder)}: Umkreissuche bei {center} fehlgeschlagen: {ex.Message}");
      // Any other error is logged and treated as "no hits", so the caller carries on with the
      // fallback or the next center.
      return [];
    }
  }

  /// <summary>
  /// Sucht Blitzer entlang der Strecke online (Overpass) und in der lokalen Datenbank; Treffer am selben
  /// Ort werden zusammengefasst.
  /// </summary>
  public async Task<List<PoiImportItem>> FindSpeedCamerasAsync(
    IReadOnlyList<GeoLocation> line,
    TdDatabase db,
    Func<bool>? isCancelled = null,
    CancellationToken ct = default)
  {
    // The failure is reset per speed-camera search. SafeSearchAroundAsync only sets it when the
    // provider reports one and never clears it.
    LastOnlineFailure = null;
    var result = new List<PoiImportItem>();

    if (line == null || line.Count < 2)
      return result;

    var typeName = TypeNameFor(AlongRouteSearchKind.SpeedCameras);
    var categoryName = CategoryNameFor(AlongRouteSearchKind.SpeedCameras);

    // Overpass-Suche in der umschließenden Box der Strecke.
    var (minLat, minLon, maxLat, maxLon) = BoundsOf(line);
    try
    {
      var online = await _search.SearchInBoundingBoxAsync(
        SpeedCameraOsmFilter, typeName, categoryName,
        minLat, minLon, maxLat, maxLon, SpeedCameraLimit, ct);

      // Enger Korridor entlang der Strecke: die BBox allein liefert auch Blitzer, die ohne Entfernungsfilter
      // in den Ergebnissen aufträten.
      foreach (var item in online)
      {
        // Stopping here keeps the items already accepted. The local database search below still
        // runs.
        if (isCancelled?.Invoke() == true)
          break;

        if (PoiCorridorSearch.MinDistanceMeters(new GeoLocation(item.Latitude, item.Longitude), line)
            <= DefaultSearchDistanceKm)
          result.Add(item);
      }
    }
    catch (OperationCanceledException)
    {
      // Only cancellation escapes. Other Overpass errors are recorded in LastOnlineFailure, and
      // the local search continues.
      throw;
    }
    catch (Exception ex)
    {
      LastOnlineFailure = ex;
      DebugLog.Write($"{nameof(AlongRouteFinder)}.{nameof(FindSpeedCamerasAsync)} (Overpass) fehlgeschlagen: {ex}");
    }

    // Local results are added after the online ones, so at equal positions the Overpass item is
    // the one MergeByPosition keeps.
    result.AddRange(FindSpeedCamerasInLocalDatabase(db, line, typeName, categoryName));

    return MergeByPosition(result);
  }

  /// <summary>Blitzer in der lokalen Datenbank entlang der Strecke, anhand Typ und Kategorie erkannt.</summary>
  public static List<PoiImportItem> FindSpeedCamerasInLocalDatabase(
    TdDatabase db,
    IReadOnlyList<GeoLocation> line,
    string typeName,
    string categoryName)
  {
    var result = new List<PoiImportItem>();
    // With no database or an empty line there is nothing to search. An empty line would also make
    // BoundsOf throw.
    if (db == null || line.Count == 0)
      return result;

    try
    {
      var (minLat, minLon, maxLat, maxLon) = BoundsOf(line);
      var bounds = new GeoBounds(minLat, minLon, maxLat, maxLon);
      foreach (var poi in PoiCorridorSearch.AlongLine(
                 PoiCorridorSearch.Candidates(db, bounds, [typeName], [categoryName]),
                 line,
                 SpeedCameraCorridorKm))
      {
        result.Add(new PoiImportItem
        {
          Guid = poi.GUID ?? Guid.NewGuid().ToString(),
          Name = poi.Name,
          Latitude = poi.Latitude!.Value,
          Longitude = poi.Longitude!.Value,
          Address = poi.Address,
          Description = poi.Description,
          TypeName = typeName,
          CategoryName = categoryName,
          Source = poi.Source,
        });
      }
    }
    catch (Exception ex)
    {
      // On failure the items collected before the error are still returned.
      DebugLog.Write($"{nameof(AlongRouteFinder)}.{nameof(FindSpeedCamerasInLocalDatabase)} fehlgeschlagen: {ex}");
    }

    return result;
  }

  /// <summary>
  /// Legt die gefundenen POIs über den POI-Import-Pfad in der Datenbank an und lässt Duplikate
  /// (gleicher Typ & gleiche Kategorie am selben Ort) weg. Erzeugt bei Bedarf POI-Typ und -Kategorie
  /// der Art und setzt deren Icon.
  /// </summary>
  public static AlongRouteResult Commit(
    TdDatabase db, AlongRouteSearchKind kind, IReadOnlyList<PoiImportItem> items)
  {
    // Returning early also avoids creating a POI type or category when there is nothing to store.
    if (db == null || items.Count == 0)
      return AlongRouteResult.Empty;

    var typeName = TypeNameFor(kind);
    var categoryName = CategoryNameFor(kind);
    var iconName = Descriptor(kind).Icon;

    // For speed cameras the type name is the fixed "OSM", while the category name comes from the
    // current language pack.
    var poiType = db.PoiTypes.GetOrAdd(typeName);
    var poiCategory = db.PoiCategories.GetOrAdd(categoryName);

    // The bundled icon is ensured before the type and category refer to it by name.
    PoiIcons.EnsureBundledIcon(iconName);
    // The comparison ignores case and writes only when the icon differs, so repeated commits do
    // not update unchanged rows.
    if (!string.Equals(poiType.ThumbnailName, iconName, StringComparison.OrdinalIgnoreCase))
    {
      poiType.ThumbnailName = iconName;
      db.PoiTypes.Update(poiType);
    }
    if (!string.Equals(poiCategory.ThumbnailName, iconName, StringComparison.OrdinalIgnoreCase))
    {
      poiCategory.ThumbnailName = iconName;
      db.PoiCategories.Update(poiCategory);
    }

    // This is loaded once before any insert. New rows are tracked only in created, not here.
    var existingInTypeGeo = db.Pois.GetByType(poiType.Id).ToList();
    var created = new List<POI>();
    var skipped = 0;

    foreach (var item in items)
    {
      // Each item is checked against the POIs loaded before the loop and against those created in
      // this batch. The loaded list is never updated on insert, so without the second check two
      // close items in one batch would both be written.
      if (FindExisting(existingInTypeGeo, poiType.Id, poiCategory.Id, item.Latitude, item.Longitude) != null
          || created.Any(c => IsSamePlace(c.Latitude!.Value, c.Longitude!.Value, item.Latitude, item.Longitude)))
      {
        skipped++;
        continue;
      }

      var poi = new POI
      {
        GUID = string.IsNullOrEmpty(item.Guid) ? Guid.NewGuid().ToString() : item.Guid,
        Name = item.Name,
        Description = item.Description,
        Address = item.Address,
        WebSite = item.WebSite,
        Phone = item.Phone,
        Comment = item.Comment,
        Latitude = item.Latitude,
        Longitude = item.Longitude,
        Source = item.Source,
        POITypeId = poiType.Id,
        POICategoryId = poiCategory.Id,
        POIType = poiType,
        POICategory = poiCategory,
      };
      db.Pois.Insert(poi);
      created.Add(poi);
    }

    // RawHits counts every item passed in, so Created.Count plus SkippedDuplicates always equals
    // it.
    return new AlongRouteResult(created, skipped, items.Count);
  }
}
