using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Core.Allanex;

/// <summary>
/// Grund, warum ein ALLANEX-Lauf nicht durchgeführt werden kann.
/// </summary>
public enum AllanexSperre
{
  /// <summary>
  /// The order of the values after Frei follows the order of the checks in Pruefe.
  /// </summary>
  Frei,
  /// <summary>Die installierte Basiskarte führt keine Kurvendaten.</summary>
  KeineKurvendaten,
  /// <summary>Kein Kurven-POI-Layer ausgewählt.</summary>
  KeinKurvenLayer,
  /// <summary>Offline-Routing nicht bereit.</summary>
  KeinOfflineRouting,
}

/// <summary>
/// Die reinen Regeln eines ALLANEX-Laufs: Voraussetzungen, Routing-Vorlage, Stoppzahl-Tabelle,
/// Korridore und Radien sowie die zufällige Auswahl. Plattformfrei, ohne Kartendaten und Routing-Motor.
/// </summary>
public static class AllanexRegeln
{
  public const int WenigeRoutenpunkteGrenze = 12;
  public const int TrackWegpunkte = 6;

  /// <summary>Kleinste/ größte Kakimeter-Stufe.</summary>
  public const int KleinsteStufe = 1;
  public const int GroessteStufe = 5;

  /// <summary>Mindestlänge der Route und größte erlaubte Luftlinie (Kilometer).</summary>
  public const double MindestRoutenlaengeKm = 25;
  public const double HoechsteLuftlinieKm = 800;

  /// <summary>Kurvigkeits-Stufen 5/6/7.</summary>
  public const int KurvigkeitNiedrig = 5;
  public const int KurvigkeitNormal = 6;
  public const int KurvigkeitHoch = 7;

  /// <summary>Prüft die Voraussetzungen einer Berechnung, die Kurvendaten zuerst. Mit der Scenic-Präferenz
  /// entfällt die Pflicht, mindestens eine Kategorie zu wählen.</summary>
  public static AllanexSperre Pruefe(
      bool kurvendatenInstalliert, bool mindestensEineKategorie, bool offlineRoutingBereit,
      bool scenicPraeferenz = false)
  {
    // Only the first failing condition is reported, and the curve data check comes first.
    if (!kurvendatenInstalliert) { return AllanexSperre.KeineKurvendaten; }
    if (!scenicPraeferenz && !mindestensEineKategorie) { return AllanexSperre.KeinKurvenLayer; }
    if (!offlineRoutingBereit) { return AllanexSperre.KeinOfflineRouting; }
    return AllanexSperre.Frei;
  }

  /// <summary>Die Routing-Vorlage: ein passendes Profil aus den geladenen Profilen, sonst die hier
  /// nachgebaute Vorlage.</summary>
  public static RoutingProfile RoutingProfil(IEnumerable<RoutingProfile>? profile)
      => profile?.FirstOrDefault(p => p.RoutingType == (int)RoutingTypeEnum.Valhalla && p.RoutingOptimizations == (int)RoutingOptimizationEnum.Allanex)
         ?? new RoutingProfile
         {
           DisplayName = "ALLANEX",
           RoutingType = (int)RoutingTypeEnum.Valhalla,
           RoutingTravelMode = (int)TravelModeEnum.Motorcycle,
           RoutingOptimizations = (int)RoutingOptimizationEnum.Allanex,
           RoutingPreferenceEnum = (int)RoutingPreferenceEnum.Time_01,
           RoutingDistanceUnit = Einheiten.DistanzEinheit,
         };

  /// <summary>Stufentabelle der einzuschließenden Zufalls-Streckenpunkte.
  /// Spalte 1 = Stufe, Spalte 2 = ab Luftlinien-Kilometern, Spalte 3 = Anzahl.</summary>
  public static readonly IReadOnlyList<KakimeterEintrag> Tabelle =
  [
    new(1,   0,   0), new(1,  25, 1), new(1,  50, 2), new(1, 100, 2), new(1, 250, 2), new(1, 500,  3),
    new(2,   0,   0), new(2,  25, 1), new(2,  50, 2), new(2, 100, 2), new(2, 250, 3), new(2, 500,  4),
    new(3,   0,   0), new(3,  25, 2), new(3,  50, 3), new(3, 100, 4), new(3, 250, 4), new(3, 500,  5),
    new(4,   0,   0), new(4,  25, 2), new(4,  50, 4), new(4, 100, 4), new(4, 250, 5), new(4, 500,  6),
    new(5,   0,   0), new(5,  25, 3), new(5,  50, 4), new(5, 100, 5), new(5, 250, 8), new(5, 500, 10),
  ];

  /// <summary>Anzahl der einzuschließenden Zufalls-Streckenpunkte nach Stufe und Luftlinie: der letzte
  /// Tabelleneintrag der Stufe, dessen Schwelle überschritten ist, sonst 1.</summary>
  public static int Stoppzahl(int stufe, double luftlinieKm)
  {
    int normiert = NormiereStufe(stufe);
    // The thresholds are exclusive. Example: stage 3 at exactly 50 km matches 0 and 25 and gives 2
    // stops; at 51 km it gives 3. At 0 km or less nothing matches, which gives 1, while just above
    // 0 km the result is 0.
    var treffer = Tabelle.Where(e => e.Stufe == normiert && luftlinieKm > e.AbEntfernungKm).ToList();
    return treffer.Count > 0 ? treffer[^1].Stopps : 1;
  }

  /// <summary><see cref="KleinsteStufe"/>..<see cref="GroessteStufe"/> — außerhalb auf Minimum/ Maximum geklemmt.</summary>
  public static int NormiereStufe(int stufe) => Math.Clamp(stufe, KleinsteStufe, GroessteStufe);

  /// <summary>Kurvigkeit 5–7; andere Werte werden zu 5.</summary>
  public static int NormiereKurvigkeit(int kurvigkeit) => kurvigkeit is KurvigkeitNiedrig or KurvigkeitNormal or KurvigkeitHoch
      ? kurvigkeit : KurvigkeitNiedrig;

  /// <summary>Kurvigkeit für das Offline-Routing: 6 → kurvig, 7 → sehr kurvig, sonst keine Vorgabe.</summary>
  public static Routing.RouteWindingness KurvigkeitOffline(int kurvigkeit) => kurvigkeit switch
  {
    KurvigkeitNormal => Routing.RouteWindingness.Curvy,
    KurvigkeitHoch => Routing.RouteWindingness.VeryCurvy,
    _ => Routing.RouteWindingness.None,
  };

  /// <summary>Breite des POI-Suchkorridors um einen Routenpunkt, je nach Routenlänge und Stufe.</summary>
  public static double PoiKorridorKm(double routenlaengeKm, int stufe) => (10 + routenlaengeKm / 100.0) * NormiereStufe(stufe);

  /// <summary>Radius eines Overlay-Suchlaufs: 5 km plus je Stufe 5 km.</summary>
  public static double OverlayRadiusKm(int stufe) => 5 + NormiereStufe(stufe) * 5;

  /// <summary>Korridor zu einem Zwischenrouten-Routenpunkt: Stufe×5 km.</summary>
  public static double ZwischenroutenKorridorKm(int stufe) => NormiereStufe(stufe) * 5.0;

  /// <summary>Routenlänge mindestens <see cref="MindestRoutenlaengeKm"/> und Luftlinie höchstens
  /// <see cref="HoechsteLuftlinieKm"/>.</summary>
  public static bool LaengePasst(double routenlaengeKm, double luftlinieKm)
      => routenlaengeKm >= MindestRoutenlaengeKm && luftlinieKm <= HoechsteLuftlinieKm;

  /// <summary>Wählt höchstens <paramref name="wieviele"/> Einträge zufällig aus — jedes Element gleich wahrscheinlich,
  /// in ursprünglicher Reihenfolge. Der Zufall wird von außen gereicht (<see cref="Random"/>): im Test mit festem
  /// Startwert reproduzierbar.</summary>
  public static IReadOnlyList<T> WaehleZufaellig<T>(IReadOnlyList<T>? kandidaten, int wieviele, Random zufall)
  {
    ArgumentNullException.ThrowIfNull(zufall);
    if (kandidaten is null || kandidaten.Count == 0 || wieviele <= 0) { return Array.Empty<T>(); }
    // The same list instance is returned, not a copy.
    if (wieviele >= kandidaten.Count) { return kandidaten; }
    // Fisher-Yates über alle Indizes — jedes Element gleich wahrscheinlich
    var indizes = Enumerable.Range(0, kandidaten.Count).ToArray();
    for (var i = indizes.Length - 1; i > 0; i--)
    {
      // Next(i + 1) includes i itself, which is what gives the uniform shuffle; using Next(i)
      // would skew the result.
      var andererIndex = zufall.Next(i + 1);
      (indizes[i], indizes[andererIndex]) = (indizes[andererIndex], indizes[i]);
    }
    // Sorting the chosen indices restores the original order of the selected elements.
    return indizes.Take(wieviele).OrderBy(i => i).Select(i => kandidaten[i]).ToList();
  }
}
