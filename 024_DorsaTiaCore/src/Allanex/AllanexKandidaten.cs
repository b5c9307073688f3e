using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Allanex;

/// <summary>
/// Nachschlageeinträge der <see cref="AllanexRegeln.Tabelle"/>: ab wie viel Luftlinie (Kilometer) soll wie oft gestoppt werden.
/// </summary>
public sealed record KakimeterEintrag(int Stufe, double AbEntfernungKm, int Stopps);

/// <summary>
/// Sortieren, Auswählen und Zusammenstellen der Bausteine eines ALLANEX-Laufs — ohne POI-Datenbank,
/// ohne Online-Lookup, ohne Routing-Motor: arbeitet ausschließlich mit gegebenen POIs und Punkten.
/// </summary>
public static class AllanexKandidaten
{
  /// <summary>Mindestabstand eines POI zu vorhandenen Routenpunkten.</summary>
  public const double MindestabstandZuWegpunktenKm = 5;

  /// <summary>Beim POI-Suchlauf werden die Routenpunkte zuvor zufällig auf höchstens diese Zahl reduziert.</summary>
  public const int MaxRoutenpunktePoiSuche = 10000;

  /// <summary>Beim Overlay-Suchlauf werden die Routenpunkte zuvor zufällig auf höchstens diese Zahl reduziert.</summary>
  public const int MaxRoutenpunkteOverlaySuche = 500;

  /// <summary>Korridor um den Routenpunkt, in dem POI-Kandidaten gesucht werden.</summary>
  public static double PoiSuchabstandKm(int stufe) => AllanexRegeln.ZwischenroutenKorridorKm(stufe);

  /// <summary>Mindestabstand um den Routenpunkt beim Overlay-Suchlauf.</summary>
  public static double OverlayAbstandKm(int stufe) => AllanexRegeln.OverlayRadiusKm(stufe);

  /// <summary>
  /// Reduziert eine Liste zufällig auf höchstens <paramref name="max"/> Einträge, indem zufällig gewählte
  /// Elemente entfernt werden; das jeweils letzte Element wird dabei nie entfernt.
  /// </summary>
  public static List<T> RandomReduce<T>(List<T> liste, int max, Random zufall)
  {
    ArgumentNullException.ThrowIfNull(liste);
    ArgumentNullException.ThrowIfNull(zufall);
    // A negative max is treated as 0, which empties the list apart from the removal rule above.
    max = Math.Max(0, max);
    // The list passed in is changed in place and returned; callers hand in a copy made with
    // ToList.
    if (liste.Count <= max) { return liste; }
    // Each pass removes one element, so exactly Count - max elements go; with 7 entries and max 4,
    // three are removed.
    for (var i = liste.Count; i > max; i--)
    {
      // The upper bound of Random.Next is exclusive, so the index ranges over 0..i-2 and the
      // element at i-1, the current last one, is never removed.
      var index = zufall.Next(0, i - 1); //Zufallszahl von 0 bis i -2
      liste.RemoveAt(index);             //Element löschen
    }
    return liste;
  }

  /// <summary>
  /// Sammelt die POI-Kandidaten im Ausschnitt zu den (zuvor auf <see cref="MaxRoutenpunktePoiSuche"/> reduzierten)
  /// Routenpunkten ein — duplikatfrei, gefiltert nach Typ und Kategorie (POIs ohne Typ bzw. Kategorie bleiben drin).
  /// </summary>
  public static List<AllanexPoi> PoisEntlangDerRoute(
      IEnumerable<AllanexPoi> pois,
      AllanexAusschnitt ausschnitt,
      IReadOnlyList<GeoLocation> routenpunkte,
      double maxAbstandKm,
      string? typenCsv,
      string? kategorienCsv,
      Random zufall)
  {
    var kandidaten = new List<AllanexPoi>();
    // Missing route points or missing POIs give an empty list instead of an exception.
    if (routenpunkte is null || routenpunkte.Count == 0 || pois is null) { return kandidaten; }
    var hatTyp = !string.IsNullOrEmpty(typenCsv);
    var hatKategorie = !string.IsNullOrEmpty(kategorienCsv);
    var relevante = new List<AllanexPoi>();
    foreach (var poi in pois)
    {
      if (!ausschnitt.Enthaelt(poi.Latitude, poi.Longitude)) { continue; }
      // The check is a substring test on the raw CSV text, not a split into items, and it is
      // case-sensitive.
      if (hatTyp && poi.TypName is not null && !typenCsv!.Contains(poi.TypName, StringComparison.Ordinal)) { continue; }
      if (hatKategorie && poi.KategorieName is not null && !kategorienCsv!.Contains(poi.KategorieName, StringComparison.Ordinal)) { continue; }
      relevante.Add(poi);
    }
    if (relevante.Count == 0) { return kandidaten; }
    // Reference equality, so two distinct POI objects with equal values are both kept.
    var gesehen = new HashSet<AllanexPoi>(ReferenceEqualityComparer.Instance); // gleicher AllanexPoi-Verweis
    // Candidates are collected in the order of the reduced route points, so a POI appears where it
    // is first in range.
    foreach (var routenpunkt in RandomReduce(routenpunkte.ToList(), MaxRoutenpunktePoiSuche, zufall))
    {
      foreach (var poi in relevante)
      {
        if (gesehen.Contains(poi)) { continue; }
        if (AbstandKm(routenpunkt, poi.Ort) > maxAbstandKm) { continue; }
        gesehen.Add(poi);
        kandidaten.Add(poi);
      }
    }
    return kandidaten;
  }

  /// <summary>
  /// Schließt POIs aus, die höchstens <see cref="MindestabstandZuWegpunktenKm"/> von einem der gegebenen
  /// Routenpunkte entfernt liegen.
  /// </summary>
  public static List<AllanexPoi> OhneNaheRoutenpunkte(IEnumerable<AllanexPoi> kandidaten, IEnumerable<GeoLocation> routenpunkte)
  {
    var wp = routenpunkte.ToList();
    // A POI at exactly the minimum distance is also excluded, because the comparison is
    // less-or-equal.
    return kandidaten.Where(k => !wp.Any(p => AbstandKm(p, k.Ort) <= MindestabstandZuWegpunktenKm)).ToList();
  }

  /// <summary>
  /// Sucht unter <paramref name="punkte"/> den Punkt mit dem kleinsten Abstand zu <paramref name="punkt"/>,
  /// der mindestens <paramref name="abstandKm"/> entfernt liegt; <c>null</c>, wenn es keinen gibt.
  /// </summary>
  public static GeoLocation? PunktImMindestabstand(GeoLocation? punkt, IReadOnlyList<GeoLocation>? punkte, double abstandKm)
  {
    if (punkt is null || punkte is null || punkte.Count == 0) { return null; }
    GeoLocation? ort = null;
    double bisher = double.MaxValue;
    foreach (var kandidat in punkte)
    {
      var abstand = AbstandKm(kandidat, punkt);
      // A point at exactly abstandKm still qualifies; if two points are equally near, the first
      // one in the list wins.
      if (abstand < abstandKm || abstand >= bisher) { continue; }
      ort = kandidat;
      bisher = abstand;
    }
    return ort;
  }

  /// <summary>
  /// Teilt <paramref name="eintraege"/> in Blöcke von <paramref name="jeBlock"/> Elementen auf; ein kürzerer
  /// Rest kommt als eigener, zuletzt angehängter Block dazu — jedes Element kommt in genau einen Block.
  /// </summary>
  public static List<T[]> BatchWithTail<T>(IReadOnlyList<T>? eintraege, int jeBlock)
  {
    var bloecke = new List<T[]>();
    if (eintraege is null || jeBlock <= 0) { return bloecke; }
    var gesamt = eintraege.Count;
    // Example: 10 entries with jeBlock 3 give three full blocks and a tail block of 1.
    var vollerBlockAnzahl = gesamt / jeBlock;
    var gezaehlt = 0;
    for (var i = 0; i < vollerBlockAnzahl; i++)
    {
      gezaehlt += jeBlock;
      bloecke.Add(eintraege.Skip(i * jeBlock).Take(jeBlock).ToArray());
    }
    // With no remainder there is no tail block, so the last block is then a full one.
    if (gezaehlt < gesamt)
    {
      bloecke.Add(eintraege.Skip(gezaehlt).Take(gesamt - gezaehlt).ToArray());
    }
    return bloecke;
  }

  /// <summary>
  /// Leitet aus den Routenpunkten Overlay-Anstoßpunkte ab: Die Routenpunkte werden zufällig auf höchstens
  /// <see cref="MaxRoutenpunkteOverlaySuche"/> reduziert und in Blöcke zerlegt, deren Größe sich aus
  /// <paramref name="maxAnzahl"/> ergibt. Aus jedem Block außer dem letzten wird ein zufälliger Punkt zwischen
  /// etwa einem und zwei Dritteln des Blocks gewählt; zu ihm wird der nächstliegende Overlay-Punkt im
  /// Mindestabstand <see cref="OverlayAbstandKm"/> gesucht. Nur gefundene Punkte kommen in die Liste.
  /// </summary>
  public static List<GeoLocation> OrteAusOverlays(
      IReadOnlyList<GeoLocation>? routenpunkte,
      IReadOnlyList<GeoLocation>? overlayPunkte,
      int maxAnzahl, int stufe, Random zufall)
  {
    var ergebnisse = new List<GeoLocation>();
    if (overlayPunkte is null || overlayPunkte.Count == 0 || routenpunkte is null || routenpunkte.Count == 0) { return ergebnisse; }
    if (maxAnzahl <= 0) { return ergebnisse; }
    var alle = RandomReduce(routenpunkte.ToList(), MaxRoutenpunkteOverlaySuche, zufall);
    // Example: 500 points and maxAnzahl 4 give blocks of 125 and no tail, so only three blocks are
    // used. If maxAnzahl is larger than the number of points, the block size becomes 0 and no
    // blocks are made.
    var bloecke = BatchWithTail(alle, alle.Count / maxAnzahl);
    var zufallspunkte = new List<GeoLocation>();
    // Je Block außer dem letzten genau ein Routenpunkt aus dem mittleren Drittel.
    for (var blockIndex = 0; blockIndex < bloecke.Count - 1; blockIndex++)
    {
      var block = bloecke[blockIndex];
      // For a block of 125 the index is drawn from 41..81. For blocks of 1 or 2 elements vonIndex
      // and bisIndex are both 0 and Next returns 0.
      var vonIndex = block.Length / 3;
      var bisIndex = vonIndex * 2;
      var index = zufall.Next(vonIndex, bisIndex);
      zufallspunkte.Add(block[index]);
    }
    var abstandKm = OverlayAbstandKm(stufe);
    foreach (var punkt in zufallspunkte)
    {
      var ort = PunktImMindestabstand(punkt, overlayPunkte, abstandKm);
      if (ort is not null) { ergebnisse.Add(ort); }
    }
    return ergebnisse;
  }

  /// <summary>Sortiert Routenpunkte nach dem Abstand vom ersten; Punkte mit gleichem Abstand kommen nur einmal vor.</summary>
  public static List<GpxRoutePoint> SortiereNachAbstand(IEnumerable<GpxRoutePoint> punkte)
  {
    var liste = punkte.ToList();
    if (liste.Count == 0) { return liste; }
    var anfang = liste[0];
    // Keyed by the exact double distance, so only the first point with a given distance is kept;
    // the start point has distance 0 and stays first.
    var nachAbstand = new Dictionary<double, GpxRoutePoint>();
    foreach (var punkt in liste)
    {
      var abstand = AbstandKm(Ort(punkt), Ort(anfang));
      if (!nachAbstand.ContainsKey(abstand)) { nachAbstand.Add(abstand, punkt); }
    }
    return nachAbstand.OrderBy(e => e.Key).Select(e => e.Value).ToList();
  }

  /// <summary>
  /// Setzt die vorhandenen Routenpunkte (ohne ALLANEX-Punkte) mit den gewählten POI- und Overlay-Punkten zusammen.
  /// Sind es mehr als <paramref name="stopps"/> zusätzliche Punkte, werden die ALLANEX-Punkte zufällig auf
  /// <paramref name="stopps"/> reduziert. Das Ergebnis wird nach dem Abstand vom ersten Punkt sortiert, beginnt mit
  /// dem Anfangs- und endet mit dem Endpunkt; alle Punkte werden an die Straße gebunden.
  /// </summary>
  public static List<GpxRoutePoint> StelleRoutenpunkteZusammen(
      IReadOnlyList<GpxRoutePoint> routenpunkte,
      IEnumerable<GpxRoutePoint>? poiPunkte,
      IEnumerable<GpxRoutePoint>? overlayPunkte,
      int stopps, Random zufall)
  {
    ArgumentNullException.ThrowIfNull(routenpunkte);
    // With fewer than two points there is no separate start and end, so a copy is returned
    // unchanged.
    if (routenpunkte.Count < 2) { return routenpunkte.ToList(); }
    var anfang = routenpunkte[0];
    var ende = routenpunkte[routenpunkte.Count - 1];
    var zwischen = routenpunkte.Where(p => !p.IsAllanexRoutePoint.GetValueOrDefault()).ToList();
    var mittlere = zwischen.Count;
    if (poiPunkte is not null) { zwischen.AddRange(poiPunkte); }
    if (overlayPunkte is not null) { zwischen.AddRange(overlayPunkte); }
    // The route's own points are never dropped; only the added ALLANEX points are cut down to
    // stopps.
    if (zwischen.Count > stopps + mittlere)
    {
      var stationaer = zwischen.Where(p => !p.IsAllanexRoutePoint.GetValueOrDefault()).ToList(); // vorhandene Routenpunkte
      // Allanex points already present in routenpunkte were filtered out above, so only the
      // newly passed points take part here.
      var zufall2 = RandomReduce(zwischen.Where(p => p.IsAllanexRoutePoint.GetValueOrDefault()).ToList(), stopps, zufall);
      stationaer.AddRange(zufall2);
      zwischen = stationaer;
    }
    zwischen = SortiereNachAbstand(zwischen);
    // Sorting by distance does not have to leave the end point last, so it is moved to the end;
    // Remove has no effect if it is absent.
    if (zwischen.Count == 0 || !ReferenceEquals(zwischen[zwischen.Count - 1], ende))
    {
      zwischen.Remove(ende);
      zwischen.Add(ende);
    }
    // The start point can be missing if it was itself a ALLANEX point or was dropped by the
    // distance deduplication.
    if (!zwischen.Contains(anfang)) { zwischen.Insert(0, anfang); }
    // This sets the flag on the caller's own point objects, not on copies.
    foreach (var punkt in zwischen) { punkt.IsSnappedToRoad = true; }
    return zwischen;
  }

  /// <summary>Routenpunkt auf den Koordinaten eines POI, mit dessen Namen.</summary>
  public static GpxRoutePoint AlsRoutenpunkt(AllanexPoi poi) => new()
  {
    Name = poi.Name,
    Latitude = poi.Latitude, Longitude = poi.Longitude,
    IsAllanexRoutePoint = true, IsViaPoint = true, IsShapingPoint = false,
  };

  /// <summary>An die Straße gebundener Routenpunkt auf einem Overlay-Anstoßpunkt.</summary>
  public static GpxRoutePoint AlsRoutenpunkt(GeoLocation ort) => new()
  {
    Latitude = ort.Latitude, Longitude = ort.Longitude, Elevation = ort.Altitude,
    IsAllanexRoutePoint = true, IsSnappedToRoad = true,
    IsViaPoint = true, IsShapingPoint = false,
  };

  internal static GeoLocation Ort(GpxRoutePoint p) => new(p.Latitude, p.Longitude);
  /// <summary>
  /// DistanceTo is taken to be in metres, so dividing by 1000 gives kilometres.
  /// </summary>
  internal static double AbstandKm(GeoLocation a, GeoLocation b) => a.DistanceTo(b) / 1000.0;
}
