namespace DorsaTia.App.Services.Import;

/// <summary>
/// Ordnerlayout und Datei-Operationen des Gesamtaustauschs.
/// </summary>
public static partial class Gesamtaustausch
{
    public const string DatabaseOrdner = "Database";
    public const string TracksOrdner = "Tracks";
    public const string RoutesOrdner = "Routes";
    public const string PoisOrdner = "POIs";
    public const string PoisDatei = "POIs.gpx";

    public const string GarageOrdner = "Garage";
    public const string RoutingProfilesOrdner = "RoutingProfiles";
    public const string IconsOrdner = "Icons";
    public const string PoiIconsUnterordner = "POI";
    public const string RoutingOverlaysOrdner = "RoutingOverlays";
    public const string ExportSettingsOrdner = "ExportRouteSettings";
    public const string ExportProfilesDatei = "ExportProfiles.json";

    public const int ExportSchritte = 5;
    public const int ImportSchritte = 17;

    /// <summary>Wahr, wenn der Ordner fehlt oder kein Eintrag darin ist.</summary>
    public static bool IstLeer(string ordner)
        => !Directory.Exists(ordner) || !Directory.EnumerateFileSystemEntries(ordner, "*", SearchOption.AllDirectories).Any();

    /// <summary>
    /// Leert einen Ordner (und legt ihn an, falls er fehlt). Scheitert ein einzelner Eintrag, wird das
    /// protokolliert und mit den übrigen Einträgen fortgefahren. Gibt zurück, ob der Ordner danach leer ist.
    /// </summary>
    public static bool Leere(string ordner)
    {
        // Creating the folder first means a missing folder counts as emptied and the enumerations
        // below cannot throw for it.
        Directory.CreateDirectory(ordner);
        static void Entsorge(string pfad, Action wegschaffen)
        {
            // A single locked or protected entry must not stop the rest from being deleted; the
            // return value tells the caller whether anything stayed.
            try { wegschaffen(); }
            catch (Exception e) { DebugLog.Write($"Gesamtaustausch.Leere: {pfad}: {e.Message}"); }
        }
        var info = new DirectoryInfo(ordner);
        foreach (var datei in info.EnumerateFiles())
            Entsorge(datei.Name, () => datei.Delete());
        // Files are removed before subfolders, and each subfolder is deleted recursively as a
        // whole.
        foreach (var unter in info.EnumerateDirectories())
            Entsorge(unter.Name + "\\", () => unter.Delete(true));
        // Checked again on disk, because failed deletions were only logged.
        return IstLeer(ordner);
    }

    /// <summary>
    /// Kopiert nur die Dateien eines Ordners (eine Ebene), keine Unterordner. Ganze Bäume kopiert
    /// <see cref="KopiereBaum"/>. Gibt die Zahl der kopierten oder ersetzten Dateien zurück.
    /// </summary>
    /// <param name="zielLeeren">Löscht vorher die Dateien im Zielordner, anstatt nur hinzuzukopieren.</param>
    /// <param name="ueberschreiben">Ersetzt auch bereits vorhandene Dateien. Ohne diesen Schalter bleibt eine
    /// bereits vorhandene Datei unverändert.</param>
    public static int KopiereDateien(string quelle, string ziel, bool zielLeeren = false, bool ueberschreiben = true)
    {
        if (!Directory.Exists(quelle)) return 0;
        Directory.CreateDirectory(ziel);
        // Only top-level files in the target are removed; subfolders there stay untouched.
        if (zielLeeren)
            foreach (var alt in Directory.GetFiles(ziel))
                try { File.Delete(alt); }
                catch (Exception e) { DebugLog.Write($"Gesamtaustausch.KopiereDateien: {alt}: {e.Message}"); }
        var zahl = 0;
        foreach (var datei in Directory.GetFiles(quelle))
        {
            var nach = Path.Combine(ziel, Path.GetFileName(datei));
            // Without overwriting, existing files are skipped before File.Copy, so they are not
            // counted and do not raise an exception.
            if (!ueberschreiben && File.Exists(nach)) continue;
            try
            {
                File.Copy(datei, nach, ueberschreiben);
                // Counted only after a successful copy, so failed files are logged but not
                // included in the result.
                zahl++;
            }
            catch (Exception e) { DebugLog.Write($"Gesamtaustausch.KopiereDateien: {datei} -> {nach}: {e.Message}"); }
        }
        return zahl;
    }

    /// <summary>
    /// Kopiert einen Ordner einschließlich seiner Unterordner. Gibt die Zahl der kopierten oder ersetzten
    /// Dateien zurück. <paramref name="zielLoeschen"/> löscht vorab den gesamten Zielordner; sonst werden
    /// vorhandene Dateien überschrieben.
    /// </summary>
    public static int KopiereBaum(string quelle, string ziel, bool zielLoeschen)
    {
        if (!Directory.Exists(quelle)) return 0;
        // If the delete fails, the copy still goes ahead over the remaining target, replacing
        // files of the same name.
        if (zielLoeschen && Directory.Exists(ziel))
            try { Directory.Delete(ziel, recursive: true); }
            catch (Exception e) { DebugLog.Write($"Gesamtaustausch.KopiereBaum: {ziel}: {e.Message}"); }
        var zahl = 0;
        foreach (var datei in Directory.GetFiles(quelle, "*", SearchOption.AllDirectories))
        {
            // Keeps the subfolder layout: "a/b/x.gpx" below the source ends up as "a/b/x.gpx"
            // below the target.
            var relativ = Path.GetRelativePath(quelle, datei);
            var nach = Path.Combine(ziel, relativ);
            try
            {
                // Also creates the target root, since it may have just been deleted or may never
                // have existed.
                Directory.CreateDirectory(Path.GetDirectoryName(nach)!);
                File.Copy(datei, nach, overwrite: true);
                zahl++;
            }
            catch (Exception e) { DebugLog.Write($"Gesamtaustausch.KopiereBaum: {datei}: {e.Message}"); }
        }
        return zahl;
    }

    /// <summary>Ein Dateiname neben <paramref name="pfad"/>, der noch nicht belegt ist — „Tour (1).gpx", dann
    /// „Tour (2).gpx" usw.; ist <paramref name="pfad"/> frei, wird er unverändert zurückgegeben.</summary>
    public static string EindeutigerDateiname(string pfad)
    {
        if (!File.Exists(pfad)) return pfad;
        var ordner = Path.GetDirectoryName(pfad) ?? "";
        var name = Path.GetFileNameWithoutExtension(pfad);
        var endung = Path.GetExtension(pfad);
        // No upper bound: the loop ends at the first free number, e.g. with "Tour.gpx" and "Tour
        // (1).gpx" present it returns "Tour (2).gpx".
        for (var i = 1; ; i++)
        {
            // The number goes before the extension so the file keeps its type; an empty directory
            // part yields a relative name.
            var kandidat = Path.Combine(ordner, $"{name} ({i}){endung}");
            if (!File.Exists(kandidat)) return kandidat;
        }
    }

    /// <summary>
    /// GPX-Dateiname zu einem Namen: ungültige Dateinamenzeichen werden durch „_" ersetzt, abschließende Punkte
    /// entfernt. Bleibt nichts übrig, wird <paramref name="ersatz"/> verwendet.
    /// </summary>
    public static string GpxDateiname(string? name, string ersatz)
    {
        var stamm = string.IsNullOrWhiteSpace(name) ? ersatz : name.Trim();
        // Each invalid character becomes "_", e.g. "A/B." turns into "A_B". The trailing dots are
        // removed because Windows drops them from file names.
        var bereinigt = string.Join("_", stamm.Split(Path.GetInvalidFileNameChars())).Trim().TrimEnd('.');
        // A name made only of dots ends up empty here and is replaced by the fallback. The
        // fallback itself is not cleaned.
        return (bereinigt.Length > 0 ? bereinigt : ersatz) + ".gpx";
    }

    /// <summary>Die GPX-Dateien eines Ordners, ohne Rücksicht auf Groß-/Kleinschreibung sortiert.</summary>
    public static IReadOnlyList<string> GpxDateien(string ordner)
        => Directory.Exists(ordner)
            ? Directory.GetFiles(ordner).Where(f => f.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase))
                       .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList()
            : Array.Empty<string>();
}
