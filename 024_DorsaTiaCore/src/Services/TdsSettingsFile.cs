using System.Xml.Linq;

namespace DorsaTia.Core.Services;

/// <summary>
/// Auto-einspielbare Einstellungsdatei (<c>AutoSettings.tds</c>) im Settings-Datei-Format:
/// <see cref="Export"/> schreibt die Einträge, <see cref="Read"/>/<see cref="Parse(string)"/> lesen sie wieder ein.
/// </summary>
public static class TdsSettingsFile
{
    /// <summary>Dateiname der auto-einspielbaren Datei.</summary>
    public const string AutoSettingsFileName = "AutoSettings.tds";

    /// <summary>Schreibt die Einträge als importierbares <c>.tds</c> – dieselbe Form, die <see cref="Read"/>/<see cref="Parse(string)"/>
    /// verstehen (<c>serializeAs</c>-basiert).</summary>
    public static void Export(IReadOnlyList<SettingEntry> entries, string filePath)
    {
        // Element names must match what Parse reads, namely setting, the name and serializeAs
        // attributes, and the value child, for a round trip to work.
        var settings = new XElement("DorsaTia.Properties.Settings",
            entries.Select(e => new XElement("setting",
                new XAttribute("name", e.Name),
                new XAttribute("serializeAs", e.Kind),
                new XElement("value", e.Value))));
        var doc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement("configuration",
                new XElement("userSettings", settings)));
        var dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Save replaces an existing file at the path completely.
        doc.Save(filePath);
    }

    /// <summary>Liest die <c>setting</c>-Einträge einer <c>.tds</c>-Datei.</summary>
    public static IReadOnlyList<SettingEntry> Read(string filePath) => Parse(XDocument.Load(filePath));

    /// <inheritdoc cref="Read(string)"/>
    public static IReadOnlyList<SettingEntry> Parse(string xml) => Parse(XDocument.Parse(xml));

    private static IReadOnlyList<SettingEntry> Parse(XDocument doc)
    {
        var list = new List<SettingEntry>();
        // Descendants finds setting elements at any depth, so files with another section or root
        // still import.
        foreach (var elem in doc.Descendants("setting"))
        {
            var name = elem.Attribute("name")?.Value;
            // Entries without a name can't be applied and are skipped; duplicate names are all
            // kept, in file order.
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }

            var kind = elem.Attribute("serializeAs")?.Value;
            if (string.IsNullOrEmpty(kind))
            {
                // A missing serializeAs falls back to String, so hand-written entries still
                // import.
                kind = "String";
            }

            // A missing value element turns into an empty string, not null.
            var value = elem.Element("value")?.Value ?? "";
            list.Add(new SettingEntry(name, kind, value));
        }

        return list;
    }
}
