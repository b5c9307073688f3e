/*
 * Builds the localized choice lists for distance units and average speeds, and finds the list
 * entry closest to a given speed. AverageSpeeds picks the kilometre or mile list, each rebuilt
 * with current translations on every call. Every row label comes from Row; the mile list passes
 * its mph figures through Einheiten.MphAlsKmh so the stored value matches the kilometre list's
 * unit, while the label keeps the mph number. Naechster is meant to take one of these lists.
 */
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Resources;

namespace DorsaTia.App.ViewModels;

/// <summary>
///     Die waehlbaren Durchschnittstempo-Angebote.
/// </summary>
public static class RoutingSpeedCatalog
{
    /// <summary>
    ///     Standard-Durchschnittstempo in km/h.
    /// </summary>
    public const int DefaultSpeed = 50;

    /// <summary>
    ///     Den Listeneintrag, der <paramref name="kmh" /> am naechsten liegt; traegt die Liste den
    ///     Wert nicht, wird der Eintrag mit dem kleinsten Tempo-Abstand geliefert.
    /// </summary>
    public static RpItem<int> Naechster(IEnumerable<RpItem<int>> liste, int kmh)
    {
        // The input is materialized once so the helper and the later lookup work on the same
        // sequence.
        var items = liste.ToList();
        // The nearest value is chosen by the helper from the values alone; the entry is matched to
        // it in the next step.
        var wert = Einheiten.NaechsterTempoWert(items.Select(e => e.Value), kmh);
        // With duplicate values the first entry wins; if no entry holds the returned value, the
        // result is null.
        return items.FirstOrDefault(e => e.Value == wert);
    }

    /// <summary>
    ///     Die angebotenen Distanzeinheiten.
    /// </summary>
    public static IReadOnlyList<RpItem<string>> DistanceUnits() =>
    [
        new("km", T("Rt_Unit_Kilometer")),
        new("mi", T("Rt_Unit_Mile"))
    ];

    /// <summary>
    ///     Die zur gewaehlten Distanzeinheit gehoerende Tempo-Liste.
    /// </summary>
    public static IReadOnlyList<RpItem<int>> AverageSpeeds(string distanceUnit) =>
        string.Equals(distanceUnit, "mi", StringComparison.OrdinalIgnoreCase) ? Miles() : Kilometres();

    /// <summary>
    /// Entries run in ascending speed order, grouped by category; value 0 is the automatic entry,
    /// which is not routed through Row.
    /// </summary>
    private static IReadOnlyList<RpItem<int>> Kilometres()
    {
        // The unit text is looked up once and reused for every row of this list.
        var kat = T("");
        return
        [
            new(0, T("Rt_Text_SpeedAutomatic")),
            Hike(1, kat, T("Rt_Speed_ShoppingWithGirlfriend")),
            Hike(2, kat, T("Rt_Speed_Slow")),
            Hike(3, kat, T("Rt_Speed_Relaxed")),
            Hike(5, kat, T("Rt_Speed_Standard")),
            Hike(6, kat, T("Rt_Speed_Advanced")),
            Hike(7, kat, "Luis Trenker"),
            Hike(8, kat, "Reinhold Messner"),
            Hike(9, kat, "Usain Bolt"),
            Bike(10, kat, T("Rt_Speed_Relaxed")),
            Bike(15, kat, T("Rt_Speed_Standard")),
            Bike(20, kat, T("Rt_Speed_Fast")),
            Bike(25, kat, T("Rt_Speed_Faster")),
            Bike(30, kat, "Lars Ulrich"),
            Bike(35, kat, "Lance Armstrong"),
            Moto(45, kat, "Peter Fonda"),
            Moto(DefaultSpeed, kat, "John Doe"),
            Moto(55, kat, "Ben Quick"),
            Moto(60, kat, "Rocky Rhodes"),
            Moto(65, kat, "Steve McQueen"),
            Moto(70, kat, "Sonny Crockett"),
            Moto(75, kat, "Paul Walker"),
            Moto(80, kat, "Evel Knievel"),
            Prix(85, kat, "James Bond"),
            Prix(90, kat, "Walter Röhrl"),
            Prix(95, kat, "Valentino Rossi"),
            Prix(100, kat, "Michael Schumacher")
        ];
    }

    /// <summary>
    /// Same categories and descriptions as the kilometre list, but with mph steps; for example
    /// Mi(30, …) stores MphAlsKmh(30) as its value and shows "30" in its label.
    /// </summary>
    private static IReadOnlyList<RpItem<int>> Miles()
    {
        // Unit text shared by every row, captured by the local function Mi.
        var u = T("");
        return
        [
            new(0, T("Rt_Text_SpeedAutomatic")),
            Mi(1, "Rt_Speed_Hiking", T("Rt_Speed_ShoppingWithGirlfriend")),
            Mi(2, "Rt_Speed_Hiking", T("Rt_Speed_Slow")),
            Mi(3, "Rt_Speed_Hiking", T("Rt_Speed_Relaxed")),
            Mi(5, "Rt_Speed_Hiking", T("Rt_Speed_Standard")),
            Mi(6, "Rt_Speed_Hiking", T("Rt_Speed_Advanced")),
            Mi(7, "Rt_Speed_Hiking", "Luis Trenker"),
            Mi(8, "Rt_Speed_Hiking", "Reinhold Messner"),
            Mi(9, "Rt_Speed_Hiking", "Usain Bolt"),
            Mi(10, "Rt_Speed_Bicycle", T("Rt_Speed_Relaxed")),
            Mi(11, "Rt_Speed_Bicycle", T("Rt_Speed_Standard")),
            Mi(12, "Rt_Speed_Bicycle", T("Rt_Speed_Fast")),
            Mi(15, "Rt_Speed_Bicycle", T("Rt_Speed_Faster")),
            Mi(19, "Rt_Speed_Bicycle", "Lars Ulrich"),
            Mi(20, "Rt_Speed_Bicycle", "Lance Armstrong"),
            Mi(28, "Rt_Speed_Motorbike", "Peter Fonda"),
            Mi(30, "Rt_Speed_Motorbike", "John Doe"),
            Mi(33, "Rt_Speed_Motorbike", "Ben Quick"),
            Mi(35, "Rt_Speed_Motorbike", "Rocky Rhodes"),
            Mi(38, "Rt_Speed_Motorbike", "Steve McQueen"),
            Mi(40, "Rt_Speed_Motorbike", "Sonny Crockett"),
            Mi(45, "Rt_Speed_Motorbike", "Paul Walker"),
            Mi(DefaultSpeed, "Rt_Speed_Motorbike", "Evel Knievel"),
            Mi(55, "Rt_Speed_GrandPrix", "James Bond"),
            Mi(60, "Rt_Speed_GrandPrix", "Walter Röhrl"),
            Mi(65, "Rt_Speed_GrandPrix", "Valentino Rossi"),
            Mi(70, "Rt_Speed_GrandPrix", "Michael Schumacher")
        ];

        // Converts the mph step to the stored value and passes the original mph as the displayed
        // number.
        RpItem<int> Mi(int mph, string kategorie, string wer) =>
            Row(Einheiten.MphAlsKmh(mph), u, kategorie, wer, mph);
    }

    /// <summary>
    /// Hike, Bike, Moto and Prix only fix the category key; the value is shown unchanged.
    /// </summary>
    private static RpItem<int> Hike(int v, string unit, string who) => Row(v, unit, "Rt_Speed_Hiking", who);

    private static RpItem<int> Bike(int v, string unit, string who) => Row(v, unit, "Rt_Speed_Bicycle", who);

    private static RpItem<int> Moto(int v, string unit, string who) => Row(v, unit, "Rt_Speed_Motorbike", who);

    private static RpItem<int> Prix(int v, string unit, string who) => Row(v, unit, "Rt_Speed_GrandPrix", who);

    /// <summary>
    /// Label format is "number unit (category: description)"; the number is anzeige when given,
    /// otherwise value, and only the category key is translated here.
    /// </summary>
    private static RpItem<int> Row(int value, string unit, string categoryKey, string who, int? anzeige = null) =>
        new(value, $"{anzeige ?? value} {unit} ({T(categoryKey)}: {who})");

    /// <summary>
    /// Every text in this class goes through this indexer, so labels follow the language active
    /// when a list is built.
    /// </summary>
    private static string T(string key) => Loc.Instance[key];
}
