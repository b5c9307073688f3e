using DorsaTia.Data;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Das GPI-Kommentarfeld kennt nur Text - Hashtags, Typ und Web-Adresse werden daher als angehaengte
/// Markierungszeilen gespeichert und beim Lesen wieder abgetrennt.
/// </summary>
public static class GpiMetadata
{
    /// <summary>Typ-Markierung.</summary>
    public const string TypeMarker = "@typ: ";

    /// <summary>Web-Adresse.</summary>
    public const string WebMarker = "@web: ";

    /// <summary>Baut das Kommentarfeld: Anmerkung (freier Text) + Hashtag-Zeile +
    /// Typ/Web-Zeilen (nur wo gesetzt) - null, wenn ueberhaupt nichts zu speichern ist.</summary>
    public static string? Compose(string? comment, string? hashTags, string? type, string? web)
    {
        var lines = new List<string>();
        // The comment is trimmed and CRLF is turned into LF so that Parse splits it consistently.
        if (!string.IsNullOrWhiteSpace(comment)) lines.Add(comment!.Trim().Replace("\r\n", "\n"));
        var tags = HashTagHelper.Parse(hashTags);
        if (tags.Count > 0) lines.Add(string.Join(" ", tags));
        // Type and web are forced onto one line each, because Parse reads each marker from a
        // single line.
        if (!string.IsNullOrWhiteSpace(type)) lines.Add(TypeMarker + SingleLine(type!));
        if (!string.IsNullOrWhiteSpace(web)) lines.Add(WebMarker + SingleLine(web!));
        // Returns null instead of an empty string when there is nothing to store.
        return lines.Count > 0 ? string.Join("\n", lines) : null;
    }

    /// <summary>Zerlegt das Kommentarfeld zurueck in (Anmerkung, HashTags, Typ, Web); HasMetadata nur,
    /// wenn tatsaechlich eine Markierungszeile vorliegt.</summary>
    public static Result Parse(string? commentRecord)
    {
        var result = new Result();
        if (string.IsNullOrEmpty(commentRecord)) return result;
        // von unten nach oben: Markierungszeilen stehen am Ende
        var lines = commentRecord.Replace("\r\n", "\n").Split('\n').ToList();
        while (lines.Count > 0)
        {
            var line = lines[^1].Trim();
            // Blank trailing lines are dropped and do not end the marker block.
            if (line.Length == 0) { lines.RemoveAt(lines.Count - 1); continue; }
            if (line.StartsWith(TypeMarker, StringComparison.Ordinal))
            {
                // When a marker appears twice, the one higher up overwrites the lower one, because
                // it is read later.
                result.Type = line[TypeMarker.Length..].Trim();
                result.HasMetadata = true;
            }
            else if (line.StartsWith(WebMarker, StringComparison.Ordinal))
            {
                result.Web = line[WebMarker.Length..].Trim();
                result.HasMetadata = true;
            }
            else if (IsHashTagLine(line))
            {
                result.HashTags = string.Join(" ", HashTagHelper.Parse(line));
                result.HasMetadata = true;
            }
            else break; // erste Zeile ohne Typ-/Web-/Hashtag-Prefix beendet die Markierungszeilen
            lines.RemoveAt(lines.Count - 1);
        }
        var rest = string.Join("\n", lines).Trim();
        result.Comment = rest.Length > 0 ? rest : null;
        return result;
    }

    /// <summary>Hashtag-Zeile erkannt - beginnt mit '#' und besteht nur aus gueltigen Hashtags.</summary>
    internal static bool IsHashTagLine(string line) =>
        !string.IsNullOrWhiteSpace(line) && line.TrimStart().StartsWith('#')
        && line.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(HashTagHelper.IsValidHashTag);

    /// <summary>Ersetzt Zeilenumbrueche durch Leerzeichen (Typ- und URL-Werte belegen genau eine Zeile).</summary>
    private static string SingleLine(string s) => s.Replace("\r", " ").Replace("\n", " ").Trim();

    public sealed class Result
    {
        /// <summary>Anmerkung nach Abzug der Markierungszeilen; null, wenn nichts uebrig bleibt.</summary>
        public string? Comment;
        public string? HashTags;
        /// <summary>Typ aus der Typ-Markierung.</summary>
        public string? Type;
        /// <summary>Web-Adresse aus der Web-Markierung.</summary>
        public string? Web;
        /// <summary>Nur true, wenn eine Markierungszeile (@typ/@web/Hashtags) vorlag.</summary>
        public bool HasMetadata;
    }
}
