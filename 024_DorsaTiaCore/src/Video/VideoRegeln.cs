using System.Globalization;

namespace DorsaTia.Core.Video;

/// <summary>
/// Die reinen Regeln der Videoausgabe: Bildfolge, Dateiname und der ffmpeg-Aufruf,
/// der aus Bildern ein MP4 macht. Bewusst ohne Dateizugriff pruefbar.
/// </summary>
public static class VideoRegeln
{
    /// <summary>Dateimuster fuer ffmpeg; vierstellig, damit eine lange Tour weit genug zaehlt.</summary>
    public const string Bildmuster = "frame_%04d.png";

    /// <summary>
    /// Must match Bildmuster; five-digit numbers still work but are no longer four digits long.
    /// </summary>
    public static string Bildname(int nummer) => $"frame_{nummer:0000}.png";

    /// <summary>Bildzahl fuer Standbildsekunden am Anfang oder Ende.</summary>
    public static int StandbildBilder(int sekunden, int bildrate) =>
        Math.Max(0, sekunden) * Math.Max(1, bildrate);

    /// <summary>
    /// Bilder des ganzen Videos: gezeichnete Positionen plus Anfangs- und Endstandbild.
    /// </summary>
    public static int Bilderzahl(int gezeichnetePunkte, VideoEinstellungen einstellungen) =>
        StandbildBilder(einstellungen.StandbildAnfangSekunden, einstellungen.Bildrate) +
        Math.Max(0, gezeichnetePunkte) +
        StandbildBilder(einstellungen.StandbildEndeSekunden, einstellungen.Bildrate);

    public static double LaufzeitSekunden(int gezeichnetePunkte, VideoEinstellungen einstellungen) =>
        (double)Bilderzahl(gezeichnetePunkte, einstellungen) / Math.Max(1, einstellungen.Bildrate);

    /// <summary>Schritt zwischen gezeichneten Punkten fuer etwa die gewuenschte Bildzahl; mindestens 1.</summary>
    public static int Ausduennungsfaktor(int punktzahl, int gewuenschteBilder)
    {
        if (punktzahl <= 0 || gewuenschteBilder <= 0) return 1;
        // Rounds up, so the frame count never exceeds the requested number; example: 1000 points
        // at 300 frames gives step 4, i.e. 250 frames.
        return Math.Max(1, (int)Math.Ceiling((double)punktzahl / gewuenschteBilder));
    }

    /// <summary>Indizes der gezeichneten Punkte: jeder faktor-te Punkt, der letzte Punkt immer dabei.</summary>
    public static IReadOnlyList<int> Bildpunkte(int punktzahl, int faktor)
    {
        if (punktzahl <= 0) return [];
        if (punktzahl == 1) return [0];

        var schritt = Math.Max(1, faktor);
        var auswahl = new List<int>();
        for (var normal = 0; normal < punktzahl; normal += schritt)
        {
            auswahl.Add(normal);
        }
        // The end point is appended only if the step did not land on it exactly, so there are no
        // duplicates.
        if (auswahl[^1] != punktzahl - 1)
        {
            auswahl.Add(punktzahl - 1);
        }
        return auswahl;
    }

    /// <summary>
    /// Befehlszeile fuer ffmpeg zur Anzeige; Argumente mit Leerzeichen, Pfadzeichen oder
    /// Platzhaltern stehen in Anfuehrungszeichen.
    /// </summary>
    public static string FfmpegBefehlszeile(string eingabeOrdner, string zieldatei, VideoEinstellungen einstellungen)
    {
        // Only for display; the process is started with the argument list, not with this string.
        return string.Join(' ', FfmpegArgumente(eingabeOrdner, zieldatei, einstellungen, false)
            .Select(a => a.Contains(' ') || a.Contains('*') || a.Contains('%') ||
                         a.Contains('\\') || a.Contains('/')
                ? "\"" + a + "\"" : a));
    }

    /// <summary>Argumente fuer ffmpeg, auf Wunsch mit Fortschrittsausgabe auf die Standardausgabe.</summary>
    public static IReadOnlyList<string> FfmpegArgumente(
        string eingabeOrdner,
        string zieldatei,
        VideoEinstellungen einstellungen,
        bool mitFortschritt)
    {
        // Input and output rate are equal, so every image file becomes exactly one video frame.
        var rate = Math.Max(1, einstellungen.Bildrate).ToString(CultureInfo.InvariantCulture);
        var argumente = new List<string>
        {
            "-y",
            "-framerate", rate,
            "-i", Path.Combine(eingabeOrdner, Bildmuster),
            "-c:v", "libx264",
            "-r", rate,
            "-pix_fmt", "yuv420p",
            "-vf", "crop=trunc(iw/2)*2:trunc(ih/2)*2",
            "-b:v", einstellungen.BitrateMBit.ToString(CultureInfo.InvariantCulture) + "M",
            "-maxrate", einstellungen.MaxBitrateMBit.ToString(CultureInfo.InvariantCulture) + "M",
            "-bufsize", einstellungen.PufferMBit.ToString(CultureInfo.InvariantCulture) + "M"
        };
        if (mitFortschritt)
        {
            argumente.Add("-progress");
            // Progress as key=value lines on stdout; -nostats suppresses the normal stderr status
            // line.
            argumente.Add("pipe:1");
            argumente.Add("-nostats");
        }
        argumente.Add(zieldatei);
        return argumente;
    }

    /// <summary>Fortschritt in Prozent aus einer ffmpeg-Progresszeile; null bei jeder fremden Zeile.</summary>
    public static int? FortschrittAusZeile(string zeile, int bilderGesamt)
    {
        if (string.IsNullOrWhiteSpace(zeile) || bilderGesamt <= 0) return null;
        var val = zeile.Trim();
        if (!val.StartsWith("frame=", StringComparison.Ordinal)) return null;
        // Only the frame= lines are read; the result is clamped to 0 to 100 even if ffmpeg reports
        // more frames.
        return int.TryParse(val.AsSpan(6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var bild)
            ? Math.Clamp((int)Math.Round(100.0 * bild / bilderGesamt), 0, 100)
            : null;
    }

    /// <summary>
    /// Spielzeit eines Videos in vollen Sekunden: der Ausduennungsfaktor fasst Punkte zusammen, die Bildrate teilt.
    /// </summary>
    public static TimeSpan Spielzeit(int punkte, int skipFactor, int bildrate)
    {
        if (punkte <= 0) return TimeSpan.Zero;
        var bilder = (int)Math.Ceiling((double)punkte / Math.Max(1, skipFactor));
        // Integer division truncates to whole seconds; example: 95 frames at 30 fps gives 3 s.
        return TimeSpan.FromSeconds((long)(bilder / Math.Max(1, bildrate)));
    }

    /// <summary>
    /// Wie oft das Bild mit dem Index geschrieben wird: das erste und das letzte Bild
    /// stehen zusaetzlich als Standbild fuer die eingestellten Sekunden.
    /// </summary>
    public static int Wiederholungen(int bildIndex, int bilderGesamt, VideoEinstellungen einstellungen)
    {
        // Indices outside the range are never written, which keeps the sum in DateienGesamt
        // consistent.
        if (bilderGesamt <= 0 || bildIndex < 0 || bildIndex >= bilderGesamt) return 0;
        var w = 1;
        if (bildIndex == 0 && einstellungen.StandbildAnfangSekunden > 0)
        {
            // The start still image replaces the single write instead of adding to it; example: 2
            // s at 30 fps gives 60, not 61.
            w = StandbildBilder(einstellungen.StandbildAnfangSekunden, einstellungen.Bildrate);
        }
        if (bildIndex == bilderGesamt - 1 && einstellungen.StandbildEndeSekunden > 0)
        {
            // The end is added; with only one frame it gets start and end still images together.
            w += StandbildBilder(einstellungen.StandbildEndeSekunden, einstellungen.Bildrate);
        }
        return w;
    }

    /// <summary>Anzahl der Bilddateien samt Wiederholungen.</summary>
    public static int DateienGesamt(int bilderGesamt, VideoEinstellungen einstellungen)
    {
        var sum = 0;
        for (var index = 0; index < bilderGesamt; index++)
        {
            sum += Wiederholungen(index, bilderGesamt, einstellungen);
        }
        return sum;
    }

    /// <summary>
    /// Standarddateiname fuer den Videoexport: Track-Name ohne ".gpx" am Ende, verbotene
    /// Zeichen durch „_“ ersetzt, dazu „.mp4“. Ein leerer Name wird zu „DorsaTia.mp4“.
    /// </summary>
    public static string VideoDateiname(string? name)
    {
        var basis = string.IsNullOrWhiteSpace(name) ? "DorsaTia" : name.Trim();
        if (basis.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase))
        {
            // Cuts exactly four characters, the length of ".gpx".
            basis = basis[..^4];
        }
        // Adds Windows-forbidden characters to the platform list so names stay portable across
        // systems.
        var verboten = new HashSet<char>(Path.GetInvalidFileNameChars()) { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };
        // Leading and trailing spaces and dots are removed, because Windows does not allow a
        // trailing dot or space.
        var gesaeubert = new string(basis.Select(c => verboten.Contains(c) || char.IsControl(c) ? '_' : c).ToArray()).Trim(' ', '.');
        if (gesaeubert.Length == 0) gesaeubert = "DorsaTia";
        return gesaeubert + ".mp4";
    }

    /// <summary>
    /// Winkel der Fahrzeugbilder: alle 10°.
    /// </summary>
    public static IReadOnlyList<int> Fahrzeugwinkel() =>
        Enumerable.Range(0, 36).Select(i => i * 10).ToList();

    /// <summary>Der nächste Winkelschritt zum Kurs (0 Grad = norden, im Uhrzeigersinn).</summary>
    public static int NaechsterFahrzeugwinkel(double kurs)
    {
        var normal = (kurs % 360 + 360) % 360;
        // Example: 355 degrees rounds to 360 and becomes 0 through % 360; 5 degrees rounds up to
        // 10.
        return (int)(Math.Round(normal / 10.0, MidpointRounding.AwayFromZero) * 10) % 360;
    }
}
