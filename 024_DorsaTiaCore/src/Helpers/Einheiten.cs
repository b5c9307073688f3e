using System.Globalization;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Die Masseinheiten der Anzeige — Kilometer und Meter oder Meilen und Fuss — und wie Werte in
/// ihnen formatiert werden (Tempo in km/h oder mph, Hoehe in m oder ft, Temperatur in °C oder °F).</summary>
public static class Einheiten
{
    public const double FussProMeter = 3.280839895013123;
    public const double FussProMeile = 5280d;

    /// <summary>Unter diesem Wert (in Meilen) wird eine kurze Distanz in Fuss angezeigt.</summary>
    public const double MeilenFuerFussAnzeige = 0.1;

    private const double KilometerFuerMeile = 1.609344;
    private const double MeilenFuerKilometer = 0.621371192237334;

    /// <summary>
    /// volatile because the switch can be flipped from one thread while another is formatting.
    /// </summary>
    private static volatile bool _meilen;
    private static readonly AsyncLocal<bool?> Testwert = new AsyncLocal<bool?>();

    public const int MaxStellen = 2;

    /// <summary>Ob in Meilen angezeigt wird; ein in Tests gesetzter Wert geht vor.</summary>
    public static bool Meilen { get => Testwert.Value ?? _meilen; set => _meilen = value; }

    /// <summary>Setzt den Schalter und meldet Geaendert nur, wenn er wirklich kippt.</summary>
    public static void Setze(string distanceUnit)
    {
        var meilen = IstMeilen(distanceUnit);
        // Compares against the stored field, not Meilen, so a test override does not suppress or
        // trigger the event.
        if (meilen == _meilen)
        {
            return;
        }

        _meilen = meilen;
        // Raised on the thread that called Setze; subscribers must marshal to a UI thread
        // themselves.
        Geaendert?.Invoke();
    }

    public static event Action? Geaendert;

    /// <summary>Nur "mi" (ohne Beachtung der Gross-/Kleinschreibung) schaltet auf Meilen.</summary>
    public static bool IstMeilen(string? distanceUnit)
        => string.Equals(distanceUnit, "mi", StringComparison.OrdinalIgnoreCase);

    /// <summary>Setzt den Schalter fuer den laufenden Ablauf; Dispose stellt den vorherigen Wert wieder her.</summary>
    public static IDisposable FuerTest(bool meilen)
    {
        // Saves the earlier value so nested FuerTest scopes unwind correctly when disposed in
        // reverse order.
        var vorher = Testwert.Value;
        Testwert.Value = meilen;
        return new Rueckgabe(() => Testwert.Value = vorher);
    }

    public static string DistanzEinheit => DistanzEinheitFuer(Meilen);
    public static string HoehenEinheit => HoehenEinheitFuer(Meilen);
    public static string TempoEinheit => TempoEinheitFuer(Meilen);
    public static string TemperaturEinheit => Meilen ? "°F" : "°C";

    public static string DistanzEinheitFuer(bool meilen) => meilen ? "mi" : "km";
    public static string HoehenEinheitFuer(bool meilen) => meilen ? "ft" : "m";
    public static string TempoEinheitFuer(bool meilen) => meilen ? "mph" : "km/h";

    public static double DistanzWert(double km)
        => DistanzWert(km, Meilen);

    public static double DistanzWert(double km, bool meilen)
        => meilen ? km * MeilenFuerKilometer : km;

    /// <summary>Rechnet eine in der Anzeigeeinheit eingegebene Distanz in Kilometer um.</summary>
    public static double KmAusAnzeige(double wert)
        => Meilen ? wert * KilometerFuerMeile : wert;

    public static double HoeheWert(double meter)
        => HoeheWert(meter, Meilen);

    public static double HoeheWert(double meter, bool meilen)
        => meilen ? meter * FussProMeter : meter;

    public static double TempoWert(double kmh)
        => TempoWert(kmh, Meilen);

    public static double TempoWert(double kmh, bool meilen)
        => meilen ? kmh * MeilenFuerKilometer : kmh;

    /// <summary>
    /// Example: 30 mph -&gt; 30 * 1.609344 = 48.28 -&gt; 48 km/h.
    /// </summary>
    public static int MphAlsKmh(int mph)
        => (int)Math.Round(mph * KilometerFuerMeile);

    /// <summary>
    /// Maps a stored mph value to the nearest converted entry of MphStufen, e.g. 31 mph -&gt; 50
    /// km/h -&gt; nearest of 48 (30 mph) and 53 (33 mph) is 48. Zero or negative gives 0.
    /// </summary>
    public static int AltesMphAlsKmh(int mph)
        => mph > 0 ? NaechsterTempoWert(MphStufen.Select(MphAlsKmh), MphAlsKmh(mph)) : 0;

    /// <summary>Der positive Wert aus der Liste, der kmh am naechsten liegt (bei Gleichstand der
    /// kleinere); ohne positive Werte kmh selbst.</summary>
    public static int NaechsterTempoWert(IEnumerable<int> liste, int kmh)
    {
        // Zero and negative speeds give 0 before the list is looked at.
        if (kmh <= 0)
        {
            return 0;
        }

        var zwischen = liste.Where(w => w > 0).ToList();
        return zwischen.Count == 0
            ? kmh
            : zwischen.OrderBy(w => Math.Abs(w - kmh)).ThenBy(w => w).First();
    }

    private static readonly int[] MphStufen =
        [1, 2, 3, 5, 6, 7, 8, 9, 10, 11, 12, 15, 19, 20, 28, 30, 33, 35, 38, 40, 45, 50, 55, 60, 65, 70];

    /// <summary>Zahl mit festen Nachkommastellen (0 bis MaxStellen) in der aktuellen Kultur.</summary>
    public static string Zahl(double wert, int stellen)
    {
        // Negative or too large digit counts are clamped rather than rejected.
        stellen = Math.Clamp(stellen, 0, MaxStellen);
        // Rounded away from zero first so 2.345 with two digits shows 2.35 regardless of how "N"
        // would round.
        return Math.Round(wert, stellen, MidpointRounding.AwayFromZero).ToString("N" + stellen.ToString(), CultureInfo.CurrentCulture);
    }

    public static string DistanzGerundet(double km, int stellen = 1)
        => ZahlKurz(DistanzWert(km), stellen) + " " + DistanzEinheit;

    /// <summary>Zahl mit hoechstens so vielen Nachkommastellen, ohne angehaengte Nullen.</summary>
    public static string ZahlKurz(double wert, int stellen = 2)
    {
        stellen = Math.Clamp(stellen, 0, MaxStellen);
        var gerundet = Math.Round(wert, stellen, MidpointRounding.AwayFromZero);
        // "#" placeholders drop trailing zeros: 2.50 shows as "2.5", 3.00 as "3".
        return gerundet.ToString(stellen == 0 ? "#,##0" : "#,##0." + new string('#', stellen), CultureInfo.CurrentCulture);
    }

    public static string Distanz(double km, int stellen = 2)
        => Distanz(km, Meilen, stellen);

    public static string Distanz(double km, bool meilen, int stellen = 2)
        => Zahl(DistanzWert(km, meilen), stellen) + " " + DistanzEinheitFuer(meilen);

    /// <summary>Kurze Distanzen in Metern bzw. unter MeilenFuerFussAnzeige in Fuss, sonst wie Distanz.</summary>
    public static string KurzeDistanz(double km)
        => KurzeDistanz(km, Meilen);

    public static string KurzeDistanz(double km, bool meilen)
    {
        if (meilen)
        {
            var meilenWert = DistanzWert(km, true);
            // Under 0.1 mi the value is shown in feet, e.g. 0.05 mi = 264 ft.
            return meilenWert >= MeilenFuerFussAnzeige
                ? Distanz(km, true)
                : Zahl(meilenWert * FussProMeile, 0) + " " + HoehenEinheitFuer(true);
        }

        // Under 1 km shown in whole metres, e.g. 0.4567 km -> "457 m".
        return km >= 1
            ? Distanz(km, false)
            : Zahl(km * 1000, 0) + " " + HoehenEinheitFuer(false);
    }

    public static string Hoehe(double meter, int stellen = 0)
        => Hoehe(meter, Meilen, stellen);

    public static string Hoehe(double meter, bool meilen, int stellen = 0)
        => Zahl(HoeheWert(meter, meilen), stellen) + " " + HoehenEinheitFuer(meilen);

    public static string Tempo(double kmh, int stellen = 0)
        => Tempo(kmh, Meilen, stellen);

    public static string Tempo(double kmh, bool meilen, int stellen = 0)
        => Zahl(TempoWert(kmh, meilen), stellen) + " " + TempoEinheitFuer(meilen);

    public static string Datum(DateTime wert) => wert.ToString("d", CultureInfo.CurrentCulture);
    public static string Zeit(DateTime wert) => wert.ToString("t", CultureInfo.CurrentCulture);
    public static string DatumZeit(DateTime wert) => wert.ToString("g", CultureInfo.CurrentCulture);
    public static string DatumZeitLang(DateTime wert) => wert.ToString("G", CultureInfo.CurrentCulture);

    /// <summary>Platzhalter fuer ein fehlendes Datum mit Uhrzeit, z. B. "--.--.---- --:--".</summary>
    public static string LeereDatumZeit
    {
        get
        {
            var trennzeichen = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            // Only the date separator follows the culture; the order and widths of the fields are
            // fixed.
            return $"--{trennzeichen}--{trennzeichen}---- --:--";
        }
    }

    private sealed class Rueckgabe : IDisposable
    {
        private readonly Action _aktion;

        public Rueckgabe(Action aktion)
        {
            _aktion = aktion;
        }

        public void Dispose() => _aktion();
    }
}
