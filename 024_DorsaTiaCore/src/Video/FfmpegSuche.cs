namespace DorsaTia.Core.Video;

/// <summary>
/// Wo nach einer ffmpeg-Binärdatei gesucht wird, und in welcher Reihenfolge.
/// </summary>
public static class FfmpegSuche
{
    /// <summary>
    /// Der Unterordner im App-Datenordner — der erste Suchort überall.
    /// </summary>
    public const string Ordnername = "FFMPEG";

    /// <summary>Unter Windows "ffmpeg.exe", sonst "ffmpeg".</summary>
    public static string Dateiname(bool istWindows)
        => istWindows ? "ffmpeg.exe" : "ffmpeg";

    /// <summary>
    /// Suchorte in Reihenfolge: App-Datenordner, dann <paramref name="pfadEintraege"/>, dann
    /// die festen Orte der Plattform. Leere Einträge fallen weg; Liste ohne Doubletten,
    /// Reihenfolge erhalten.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> Suchorte(
        string appDatenOrdner, System.Collections.Generic.IReadOnlyList<string>? pfadEintraege,
        bool istWindows, bool istMac)
    {
        // The app data folder comes first, so a copy placed there wins over PATH and system
        // installs.
        var ausbeute = new System.Collections.Generic.List<string> { System.IO.Path.Combine(appDatenOrdner, Ordnername) };
        if (pfadEintraege is not null) ausbeute.AddRange(pfadEintraege);
        // Windows has no fixed locations, so only the app folder and the PATH entries are searched
        // there.
        if (!istWindows) ausbeute.AddRange(istMac ? MacOrte : LinuxOrte);
        var gesehen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        // Duplicates are compared trimmed and case-insensitively, but the untrimmed first
        // occurrence is kept in its place.
        return ausbeute.Where(o => !string.IsNullOrWhiteSpace(o) && gesehen.Add(o.Trim())).ToList();
    }

    /// <summary>
    /// Erster Treffer nach <see cref="Suchorte"/>; <paramref name="gibtEsDie"/> prüft, ob
    /// die Datei existiert. null: ffmpeg fehlt.
    /// </summary>
    public static string? Finde(
        string appDatenOrdner, System.Collections.Generic.IReadOnlyList<string>? pfadEintraege,
        bool istWindows, bool istMac, System.Func<string, bool> gibtEsDie)
    {
        System.ArgumentNullException.ThrowIfNull(gibtEsDie);
        string name = Dateiname(istWindows);
        foreach (string ordner in Suchorte(appDatenOrdner, pfadEintraege, istWindows, istMac))
        {
            string kandidat;
            // An entry that Path.Combine rejects is skipped so the search carries on.
            try { kandidat = System.IO.Path.Combine(ordner, name); }
            catch (System.ArgumentException) { continue; }
            // The first existing candidate wins, so the order from Suchorte decides.
            if (gibtEsDie(kandidat)) return kandidat;
        }
        return null;
    }

    /// <summary>Zielordner für ein abgelegtes ffmpeg.</summary>
    public static string EmpfohlenerOrdner(string appDatenOrdner)
        => System.IO.Path.Combine(appDatenOrdner, Ordnername);

    /// <summary>
    /// Feste Suchorte auf dem Mac: Homebrew und die Unix-Bin-Verzeichnisse.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<string> MacOrte =
        ["/opt/homebrew/bin", "/usr/local/bin", "/usr/bin"];

    /// <summary>
    /// Feste Suchorte unter Linux.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<string> LinuxOrte =
        ["/usr/bin", "/usr/local/bin", "/snap/bin"];
}
