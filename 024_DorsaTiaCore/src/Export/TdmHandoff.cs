namespace DorsaTia.Core.Export;

/// <summary>
/// Übergabe einer Route an TDM.
/// </summary>
public static class TdmHandoff
{
    /// <summary>
    /// Protokoll, über das die Übergabe läuft - tdm://route?file=... .
    /// </summary>
    public const string Protokoll = "tdm";

    /// <summary>
    /// Wirt der Protokolladresse.
    /// </summary>
    public const string Wirt = "route";

    /// <summary>
    /// Ersatzname, wenn der Anzeigename leer oder ungültig ist.
    /// </summary>
    public const string ErsatzName = "Route";

    /// <summary>
    /// Höchstlänge eines Dateinamens ohne Endung.
    /// </summary>
    public const Int32 NameHoechstlaenge = 60;

    /// <summary>
    /// Alter in Tagen, ab dem eine Datei im Übergabeordner abgelaufen ist.
    /// </summary>
    public const Int32 AufbewahrungTage = 30;

    /// <summary>
    /// Anzeigename, der zu einem brauchbaren Dateinamen wird.
    /// </summary>
    public static String BereinigeDateiname(String? anzeigeName)
    {
        // Splitting on invalid characters and joining again removes them; for example "a/b"
        // becomes "ab" on systems where '/' is invalid.
        var grob = String.Concat((anzeigeName ?? ErsatzName).Split(Path.GetInvalidFileNameChars()));
        // A name made only of invalid characters or whitespace falls back to ErsatzName.
        var name = String.IsNullOrWhiteSpace(grob) ? ErsatzName : grob;

        // Truncation happens after cleaning, so the result is at most 60 characters and the ".gpx"
        // extension is appended afterwards.
        return name.Length > NameHoechstlaenge ? name.Substring(0, NameHoechstlaenge) : name;
    }

    /// <summary>
    /// Adresse der Übergabe per Protokoll.
    /// </summary>
    public static String BaueAdresse(String zielPfad) => $"{Protokoll}://{Wirt}?file={Uri.EscapeDataString(zielPfad)}";

    /// <summary>
    /// Ob die Datei für die nächste Übergabe aus dem Ordner geräumt wird.
    /// </summary>
    public static Boolean IstAbgelaufen(DateTime letzteSchreibzeitUtc, DateTime jetztUtc) => letzteSchreibzeitUtc < jetztUtc.AddDays(-AufbewahrungTage);

    /// <summary>
    /// Alter einer Datei in ganzen Tagen, als Text.
    /// </summary>
    internal static String Tage(DateTime schreibzeitUtc, DateTime jetztUtc) => (jetztUtc - schreibzeitUtc).TotalDays.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Wege der Übergabe.
    /// </summary>
    public enum Weg
    {
        /// <summary>
        /// Über das Protokoll.
        /// </summary>
        Protokoll,

        /// <summary>
        /// Über eine lokale Fassung.
        /// </summary>
        LokaleFassung,

        /// <summary>
        /// Dateimanager mit ausgewählter Datei.
        /// </summary>
        Dateimanager,
    }

    /// <summary>
    /// Ob die Datei unter beiden Namen dieselbe ist.
    /// </summary>
    public static Boolean IstDieselbeDatei(String quelle, String ziel)
    {
        try
        {
            // Case is ignored on every platform, so two paths that differ only in case count as
            // the same file even on case-sensitive file systems.
            return String.Equals(Path.GetFullPath(quelle), Path.GetFullPath(ziel), StringComparison.InvariantCultureIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Übergabeordner im Temp-Ordner, in den die App schreibt.
    /// </summary>
    public static String StandardUebergabeordner() => Path.Combine(Path.GetTempPath(), "DorsaTia", "TDM");

    /// <summary>
    /// Zielpfad für den Anzeigenamen.
    /// </summary>
    public static String BaueZielpfad(String ordner, String anzeigeName) => Path.Combine(ordner, BereinigeDateiname(anzeigeName) + ".gpx");

    /// <summary>
    /// Ergebnis der Übergabe.
    /// </summary>
    public sealed record Ergebnis(String? Grund, Weg Uebergabeweg, String? Zielpfad)
    {
        /// <summary>
        /// Ob die Übergabe gelungen ist.
        /// </summary>
        public Boolean Erfolg => String.IsNullOrEmpty(Grund);

        /// <summary>
        /// Übergabe, die TDM angenommen hat.
        /// </summary>
        public static Ergebnis Gelungen(Weg weg, String zielpfad) => new(null, weg, zielpfad);

        /// <summary>
        /// Übergabe, die in keinem Weg gelungen ist.
        /// </summary>
        public static Ergebnis Gescheitert(String grund, String? zielpfad = null) => new(grund, Weg.Protokoll, zielpfad);
    }
}
