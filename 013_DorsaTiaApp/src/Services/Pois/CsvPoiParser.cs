using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Parses POI CSV rows into <see cref="PoiImportItem"/>s, driven by the
/// per-column formatting model (<see cref="ColumnFormats"/>).
/// </summary>
public sealed class CsvPoiParser
{
    /// <summary>Maximum column slots.</summary>
    public const int ColumnSlots = 12;

    /// <summary>
    /// Matches only numbers with a fractional part, e.g. "-12.5" but not "12". Counting these
    /// matches is how lines with coordinates are recognised.
    /// </summary>
    private static readonly Regex RegexDouble = new(@"-?\d+(?:\.\d+)", RegexOptions.Compiled);
    /// <summary>
    /// Matches a number with or without a fractional part, e.g. "-12.5" or "12".
    /// </summary>
    private static readonly Regex RegexNumber = new(@"-?\d+(?:\.\d+)?", RegexOptions.Compiled);
    /// <summary>
    /// Recognises a leading, optionally quoted POINT (...) field whose closing quote is required.
    /// </summary>
    private static readonly Regex RegexPoint = new("^\\\"*POINT\\ \\([-0-9. ]*\\)\\\"", RegexOptions.Compiled);
    private static readonly HashSet<char> ValidCharacters = new()
    {
        '.', ' ', '#', '@', '€', '?', '=', '!', 'ß', '\\', '/', '$', '%', '&',
        '(', ')', '[', ']', '{', '}', ':', '-', '_', '+', '*', '<', '>', ',', ';', '\''
    };

    /// <summary>Field separator used while parsing. Garmin POI CSVs use a comma.</summary>
    public char Delimiter { get; set; } = ',';

    /// <summary>
    /// One slot per CSV column. A column may map to a non-unique value (e.g. two columns can both
    /// be <see cref="PoiColumnFormat.Hyperlink"/>).
    /// </summary>
    public List<PoiColumnFormat> ColumnFormats { get; } = Enumerable.Repeat(PoiColumnFormat.Undefined, ColumnSlots).ToList();

    /// <summary>The Garmin POI CSV layout: lon, lat, name, description.</summary>
    public void ApplyGarminDefaults()
    {
        for (int i = 0; i < ColumnFormats.Count; i++) ColumnFormats[i] = PoiColumnFormat.Undefined;
        ColumnFormats[0] = PoiColumnFormat.Longitude;
        ColumnFormats[1] = PoiColumnFormat.Latitude;
        ColumnFormats[2] = PoiColumnFormat.Name;
        ColumnFormats[3] = PoiColumnFormat.Description;
    }

    /// <summary>
    /// Column N (0-based) maps directly to format value N+1; values that are not defined stay Undefined.
    /// </summary>
    public void ApplyTd8Defaults()
    {
        // For example, column 0 gets format value 1 and column 3 gets value 4, when those values
        // are defined.
        for (int i = 0; i < ColumnFormats.Count; i++)
            ColumnFormats[i] = Enum.IsDefined(typeof(PoiColumnFormat), i + 1) ? (PoiColumnFormat)(i + 1) : PoiColumnFormat.Undefined;
    }

    public void ClearColumnFormats()
    {
        for (int i = 0; i < ColumnFormats.Count; i++) ColumnFormats[i] = PoiColumnFormat.Undefined;
    }

    public bool HasType => ColumnFormats.Contains(PoiColumnFormat.Type);

    public bool HasCategory => ColumnFormats.Contains(PoiColumnFormat.Category);

    /// <summary>
    /// Reads a text/CSV POI file, detecting its encoding (byte-order mark where present, otherwise
    /// UTF-8 if valid, else Latin-1) so mojibake in names is avoided.
    /// </summary>
    public static string[] ReadLines(string file)
    {
        var raw = File.ReadAllBytes(file);
        Encoding enc = Encoding.UTF8;
        // A byte-order mark takes precedence: UTF-8, then UTF-16 little-endian, then big-endian.
        if (raw.Length >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF) enc = new UTF8Encoding(true);
        else if (raw.Length >= 2 && raw[0] == 0xFF && raw[1] == 0xFE) enc = Encoding.Unicode;
        else if (raw.Length >= 2 && raw[0] == 0xFE && raw[1] == 0xFF) enc = Encoding.BigEndianUnicode;
        else
        {
            // The strict decoder throws on invalid UTF-8. Latin-1 is then used because it maps
            // every byte.
            try { new UTF8Encoding(false, true).GetString(raw); }
            catch (DecoderFallbackException) { enc = Encoding.Latin1; }
        }

        // CRLF is normalised to LF; a lone CR stays inside the line.
        string txt = enc.GetString(raw).Replace("\r\n", "\n");
        var lines = txt.Split('\n');
        // A trailing newline would otherwise leave an empty last line.
        if (lines.Length > 0 && lines[^1].Length == 0) lines = lines[..^1];
        return lines;
    }

    /// <summary>
    /// Splits raw lines into field lists, honouring quotes and handling POINT(lon lat) quirks.
    /// </summary>
    public List<List<string>> ParseRecords(string[] lines)
    {
        var result = new List<List<string>>();
        if (lines == null || lines.Length == 0) return result;
        var parsed = PreParseRecords(lines);
        for (int i = 0; i < parsed.Count; i++)
        {
            string line = parsed[i];
            string? next = (i + 1) < parsed.Count ? parsed[i + 1] : null;
            // A following line with fewer than two numbers, with or without a fraction, is treated
            // as a continuation and appended, so a row with whole-number coordinates is not. It is
            // still visited on its own, where ParseRecord discards it for lacking coordinates.
            if (next != null && RegexNumber.Matches(next).Count < 2) line += next;
            var record = ParseRecord(line, Delimiter);
            if (record != null && record.Count > 0) result.Add(record);
        }
        return result;
    }

    private List<string> PreParseRecords(string[] lines)
    {
        // If every line contains the delimiter, no lines are joined.
        if (!lines.Any(r => !r.Contains(Delimiter))) return lines.ToList();
        var records = new List<string>();
        string? row = null;
        bool hasRow = false;
        foreach (string line in lines)
        {
            if (line.Contains(Delimiter))
            {
                // Each line containing the delimiter starts a new row, and lines without it are
                // glued into the current row. A row is emitted when the next delimited line starts.
                if (hasRow) records.Add(row!);
                row = line; hasRow = true;
            }
            else
            {
                row = row + "\r\n" + line;
            }
        }
        // The last row is still kept.
        if (hasRow && !string.IsNullOrEmpty(row)) records.Add(row);
        return records.Count > 0 ? records : lines.ToList();
    }

    public static List<string>? ParseRecord(string record, char delimiter)
    {
        if (string.IsNullOrEmpty(record)) return null;
        // Records with fewer than two decimal numbers are rejected as having no coordinates.
        if (RegexDouble.Matches(record).Count < 2) return null;
        if (RegexPoint.IsMatch(record))
        {
            string point = RegexPoint.Match(record).Value;
            var coords = RegexDouble.Matches(point);
            // The POINT field is replaced by leading lon and lat fields in that order, e.g. "POINT
            // (8.5 47.3)",Zoo becomes 8.5,47.3,Zoo, when it holds two decimal numbers.
            if (coords.Count >= 2)
            {
                record = record.Replace(point, "");
                record = $"{coords[0]}{delimiter}{coords[1]}{record}";
            }
        }

        var fields = new List<string>();
        bool insideString = false;
        var elem = new StringBuilder();
        int len = record.Length;
        int iter = 0;
        foreach (char c in record)
        {
            iter++;
            // Quote characters only toggle quoting and are dropped. Characters outside letters,
            // digits, line breaks and the allowed set are dropped silently.
            if (c == '"') insideString = !insideString;
            else if (char.IsLetter(c) || char.IsDigit(c) || c == '\r' || c == '\n' || (ValidCharacters.Contains(c) && !(c == delimiter && !insideString)))
                elem.Append(c);
            // The last character flushes the final field. Empty fields are kept, so every column
            // stays in its own slot.
            if ((!insideString && c == delimiter) || iter == len)
            {
                string element = elem.ToString().Trim();
                fields.Add(element);
                elem.Clear();
            }
        }
        return fields;
    }

    /// <summary>
    /// Maps one parsed record onto a POI using <see cref="ColumnFormats"/>.
    /// </summary>
    public PoiImportItem? ToPoi(List<string>? columns)
    {
        if (columns == null || columns.Count == 0) return null;

        string? Col(PoiColumnFormat f)
        {
            // When several columns share a format, the first one wins.
            int idx = ColumnFormats.IndexOf(f);
            return idx < 0 || idx >= columns.Count ? null : columns[idx];
        }

        var latStr = Col(PoiColumnFormat.Latitude);
        var lonStr = Col(PoiColumnFormat.Longitude);
        var nameStr = Col(PoiColumnFormat.Name);
        // Latitude, longitude and name are all required; missing columns yield null rather than
        // partial POIs.
        if (string.IsNullOrEmpty(latStr) || string.IsNullOrEmpty(lonStr) || string.IsNullOrEmpty(nameStr)) return null;
        if (!RegexDouble.IsMatch(latStr) || !RegexDouble.IsMatch(lonStr)) return null;
        // The invariant culture is used, so a decimal comma such as "47,3" is rejected.
        if (!double.TryParse(latStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double latOut)) return null;
        if (!double.TryParse(lonStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double lonOut)) return null;

        var poi = new PoiImportItem
        {
            Latitude = latOut,
            Longitude = lonOut,
            Name = nameStr,
            Address = Col(PoiColumnFormat.Address),
            Description = Col(PoiColumnFormat.Description),
            Phone = Col(PoiColumnFormat.Phone),
            Comment = Col(PoiColumnFormat.Comment),
            WebSite = Col(PoiColumnFormat.Hyperlink),
            TypeName = Col(PoiColumnFormat.Type),
            CategoryName = Col(PoiColumnFormat.Category)
        };

        var elev = Col(PoiColumnFormat.Elevation);
        // Elevation is optional; an unparsable value leaves it unset without rejecting the POI.
        if (!string.IsNullOrEmpty(elev) && double.TryParse(elev, NumberStyles.Float, CultureInfo.InvariantCulture, out double elevOut)) poi.Elevation = elevOut;
        return poi;
    }

    /// <summary>
    /// Parses a whole CSV file into POIs, stamping each with its source file.
    /// </summary>
    public List<PoiImportItem> ParseFile(string file)
    {
        var list = new List<PoiImportItem>();
        foreach (var columns in ParseRecords(ReadLines(file)))
        {
            var poi = ToPoi(columns);
            if (poi != null)
            {
                poi.SourceFile = file;
                list.Add(poi);
            }
        }
        return list;
    }
}
