using System.Text;
using System.Text.Json;

namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Die Kartenstile im Benutzerverzeichnis: je ein Dokument je Stil plus der Schalter fuer
/// den aktuellen. Gespeichert wird nur, was der Benutzer angelegt oder veraendert hat;
/// Werksvorlagen sind schreibgeschuetzt.
/// </summary>
public sealed class OfflineStyleStore
{
    /// <summary>Dateiendung einer Stil-Datei.</summary>
    public const string FileExtension = ".tdstyle.json";

    /// <summary>Dateiendung einer exportierten Stil-Datei.</summary>
    public const string ExportExtension = ".tdstyle";

    private const string ActiveFile = "active.json";

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented          = true,
        PropertyNameCaseInsensitive = true,
    };

    public OfflineStyleStore(string folder)
    {
        Folder = folder ?? throw new ArgumentNullException(nameof(folder));
    }

    public string Folder { get; }

    /// <summary>Alle Benutzerstile – die Dateien laufen durch <see cref="Deserialize"/>, Ruinen entfallen.</summary>
    public List<OfflineMapStyle> LoadUserStyles()
    {
        var styles = new List<OfflineMapStyle>();
        if (!Directory.Exists(Folder))
            return styles;
        // Only files with the full ".tdstyle.json" extension are listed; exported ".tdstyle" files
        // and the active file are skipped.
        foreach (var file in Directory.GetFiles(Folder, "*" + FileExtension))
        {
            try
            {
                var style = Deserialize(File.ReadAllText(file, Encoding.UTF8));
                // A file marked as factory style is never loaded as a user style.
                if (style is { IsFactory: false })
                    styles.Add(style);
            }
            catch (Exception ex)
            {
                // An unreadable file is logged and skipped, so one broken file cannot hide the
                // other styles.
                System.Diagnostics.Trace.WriteLine($"OfflineStyleStore: {file} nicht lesbar: {ex.Message}", "Warning");
            }
        }
        // Sorted by name, case-insensitively and in the current culture, so the order can change
        // with the culture.
        return styles.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>Schreibt einen Benutzerstil; Werksvorlagen bleiben unangetastet.</summary>
    public void Save(OfflineMapStyle style)
    {
        // A null style throws the same read-only error as a factory style.
        if (style == null || style.IsFactory)
            throw new InvalidOperationException("Werksvorlagen sind schreibgeschuetzt.");
        Directory.CreateDirectory(Folder);
        var target = PathFor(style.Id);
        var tmp    = target + ".tmp";
        // Writing to a temp file first and then swapping it in means a failed write never leaves a
        // half-written style file.
        File.WriteAllText(tmp, Serialize(style), new UTF8Encoding(false));
        if (File.Exists(target))
            File.Replace(tmp, target, null);
        else
            File.Move(tmp, target);
    }

    public void Delete(string id)
    {
        var file = PathFor(id);
        if (File.Exists(file))
            File.Delete(file);
    }

    /// <summary>Aktuell gewaehlter Stil – null, wenn keiner gespeichert oder die Datei nicht lesbar ist.</summary>
    public string? ReadActiveId()
    {
        try
        {
            var file = Path.Combine(Folder, ActiveFile);
            if (!File.Exists(file))
                return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(file, Encoding.UTF8));
            // A missing property or a non-string value leads to null (by return or through the
            // catch).
            return doc.RootElement.TryGetProperty("ActiveStyleId", out var id) ? id.GetString() : null;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"OfflineStyleStore.ReadActiveId: {ex.Message}", "Warning");
            return null;
        }
    }

    public void WriteActiveId(string id)
    {
        Directory.CreateDirectory(Folder);
        var json = JsonSerializer.Serialize(new Dictionary<string, string> { ["ActiveStyleId"] = id }, Options);
        File.WriteAllText(Path.Combine(Folder, ActiveFile), json, new UTF8Encoding(false));
    }

    /// <summary>Stil als Datei exportieren – ohne Werksvorlagen-Zeichen.</summary>
    public static void Export(OfflineMapStyle style, string file)
    {
        // Exports a copy, so the caller's style keeps its factory flag.
        var copy = style.Clone();
        copy.IsFactory = false;
        File.WriteAllText(file, Serialize(copy), new UTF8Encoding(false));
    }

    /// <summary>Stil aus einer Datei – gilt als Benutzerstil, haengt Kennung frisch dran.</summary>
    public static OfflineMapStyle Import(string file)
    {
        var style = Deserialize(File.ReadAllText(file, Encoding.UTF8));
        if (style == null)
            throw new InvalidDataException("Keine Kartenstil-Datei.");
        // A fresh id means importing the same file twice gives two styles, and an import never
        // overwrites an existing one.
        style.Id = Guid.NewGuid().ToString("N");
        style.IsFactory = false;
        if (string.IsNullOrWhiteSpace(style.Name))
            style.Name = Path.GetFileNameWithoutExtension(file);
        return style;
    }

    public static string Serialize(OfflineMapStyle style) => JsonSerializer.Serialize(style, Options);

    /// <summary>
    /// Stil aus JSON – null bei fehlenden Varianten oder Elementlisten. Der Name wird gekuerzt,
    /// beide Varianten laufen durch <see cref="OfflineStyleCatalog.Normalize"/>.
    /// </summary>
    public static OfflineMapStyle? Deserialize(string json)
    {
        var style = JsonSerializer.Deserialize<OfflineMapStyle>(json, Options);
        if (style == null || style.Day == null || style.Night == null || style.Day.Elements == null || style.Night.Elements == null)
            return null;
        style.Name = (style.Name ?? "").Trim();
        // Names are cut to 80 characters after trimming.
        if (style.Name.Length > 80)
            style.Name = style.Name[..80];
        // The second argument is false for the day variant and true for the night variant.
        OfflineStyleCatalog.Normalize(style.Day, false);
        OfflineStyleCatalog.Normalize(style.Night, true);
        return style;
    }

    private string PathFor(string id)
    {
        // Nur Zeichen, die nie ein Pfadtrenner werden – der Dateiname kommt aus einer Datei.
        var clean = new string((id ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
        if (clean.Length == 0)
            throw new ArgumentException("Ungueltige Kennung.", nameof(id));
        return Path.Combine(Folder, clean + FileExtension);
    }
}
