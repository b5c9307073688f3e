// Part of the vCardLib replacement (see vCardLib.csproj): reads vCard text (BEGIN:VCARD ... END:VCARD).
using System.Globalization;
using System.Text;
using vCardLib.Models;

namespace vCardLib.Deserialization
{
    /// <summary>Reads the cards of vCard text.</summary>
    public static class vCardDeserializer
    {
        /// <summary>
        /// Reads every card of the text. Folded lines are joined; each property line is
        /// "[group.]NAME[;PARAM...]:VALUE". Text outside BEGIN:VCARD/END:VCARD is ignored.
        /// </summary>
        public static IEnumerable<vCard> FromContent(string content)
        {
            var cards = new List<vCard>();
            if (string.IsNullOrEmpty(content))
                return cards;

            vCard current = null;
            foreach (var line in Unfold(content))
            {
                int colon = IndexOfValueColon(line);
                if (colon <= 0)
                    continue;
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1);
                string[] keyParts = key.Split(';');
                string nameWithGroup = keyParts[0];
                int dot = nameWithGroup.LastIndexOf('.');
                bool hasGroup = dot >= 0;
                string name = (hasGroup ? nameWithGroup.Substring(dot + 1) : nameWithGroup).ToUpperInvariant();
                var parameters = keyParts.Skip(1).ToArray();

                if (name == "BEGIN" && value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase))
                {
                    current = new vCard();
                    continue;
                }
                if (current == null)
                    continue;
                if (name == "END" && value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase))
                {
                    cards.Add(current);
                    current = null;
                    continue;
                }

                if (IsQuotedPrintable(parameters))
                    value = DecodeQuotedPrintable(value, Charset(parameters));

                if (hasGroup)
                {
                    current.CustomFields.Add(new KeyValuePair<string, string>(key, value));
                    continue;
                }

                switch (name)
                {
                    case "VERSION":
                        break;
                    case "FN":
                        current.FormattedName = Unescape(value);
                        break;
                    case "TITLE":
                        current.Title = Unescape(value);
                        break;
                    case "NOTE":
                        current.Note = Unescape(value);
                        break;
                    case "URL":
                        current.Url ??= Unescape(value);
                        break;
                    case "TEL":
                        {
                            string number = Unescape(value).Trim();
                            string plain = number.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? number.Substring(4) : number;
                            current.PhoneNumbers.Add(new TelephoneNumber { Number = number, Value = plain, Type = Types(parameters) });
                            break;
                        }
                    case "ADR":
                        current.Addresses.Add(ReadAddress(value, Types(parameters)));
                        break;
                    case "GEO":
                        if (TryReadGeo(value, out var geo))
                            current.Geo = geo;
                        break;
                    default:
                        current.CustomFields.Add(new KeyValuePair<string, string>(key, value));
                        break;
                }
            }
            // A last card without END:VCARD still counts.
            if (current != null)
                cards.Add(current);
            return cards;
        }

        private static IEnumerable<string> Unfold(string content)
        {
            var lines = new List<string>();
            var sb = new StringBuilder();
            bool softBreak = false;
            foreach (var raw in content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (sb.Length > 0 && (raw.StartsWith(" ") || raw.StartsWith("\t")))
                {
                    sb.Append(raw, 1, raw.Length - 1);
                    continue;
                }
                if (softBreak)
                {
                    // Quoted-printable soft line break: the value goes on in the next line.
                    sb.Append(raw);
                }
                else
                {
                    if (sb.Length > 0) lines.Add(sb.ToString());
                    sb.Clear();
                    sb.Append(raw);
                }
                softBreak = sb.Length > 0 && sb[sb.Length - 1] == '=' &&
                            sb.ToString().IndexOf("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase) >= 0;
                if (softBreak) sb.Length--;
            }
            if (sb.Length > 0) lines.Add(sb.ToString());
            return lines;
        }

        /// <summary>The colon that ends the key; colons inside quoted parameter values do not count.</summary>
        private static int IndexOfValueColon(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) return i;
            }
            return -1;
        }

        private static string Types(string[] parameters)
        {
            var types = new List<string>();
            foreach (var p in parameters)
            {
                int eq = p.IndexOf('=');
                if (eq < 0) types.Add(p);                                   // vCard 2.1: TEL;CELL
                else if (p.Substring(0, eq).Equals("TYPE", StringComparison.OrdinalIgnoreCase))
                    types.Add(p.Substring(eq + 1).Trim('"'));
            }
            return string.Join(",", types).ToLowerInvariant();
        }

        private static bool IsQuotedPrintable(string[] parameters) =>
            parameters.Any(p => p.IndexOf("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase) >= 0);

        private static string Charset(string[] parameters)
        {
            foreach (var p in parameters)
            {
                int eq = p.IndexOf('=');
                if (eq > 0 && p.Substring(0, eq).Equals("CHARSET", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(eq + 1).Trim('"');
            }
            return "utf-8";
        }

        private static string DecodeQuotedPrintable(string value, string charset)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '=' && i + 2 < value.Length &&
                    byte.TryParse(value.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                {
                    bytes.Add(b);
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
                }
            }
            Encoding encoding;
            try { encoding = Encoding.GetEncoding(charset); }
            catch (ArgumentException) { encoding = Encoding.UTF8; }
            return encoding.GetString(bytes.ToArray());
        }

        /// <summary>Splits a structured value at unescaped semicolons.</summary>
        private static List<string> SplitComponents(string value)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    sb.Append(value[i]).Append(value[i + 1]);
                    i++;
                }
                else if (value[i] == ';')
                {
                    parts.Add(Unescape(sb.ToString()));
                    sb.Clear();
                }
                else sb.Append(value[i]);
            }
            parts.Add(Unescape(sb.ToString()));
            return parts;
        }

        private static string Unescape(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf('\\') < 0)
                return value;
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    sb.Append(next == 'n' || next == 'N' ? '\n' : next);
                }
                else sb.Append(value[i]);
            }
            return sb.ToString();
        }

        /// <summary>ADR: post office box; extended address; street; locality; region; postal code; country.</summary>
        private static Address ReadAddress(string value, string type)
        {
            var c = SplitComponents(value);
            string Part(int i) => i < c.Count ? c[i].Replace('\n', ' ').Trim() : string.Empty;
            var street = string.Join(" ", new[] { Part(2), Part(1) }.Where(s => s.Length > 0));
            var address = new Address
            {
                Street = street,
                Locality = Part(3),
                Region = Part(4),
                PostalCode = Part(5),
                Country = Part(6),
                Type = type
            };
            var place = string.Join(" ", new[] { address.PostalCode, address.Locality }.Where(s => s.Length > 0));
            address.StreetAddress = string.Join(", ",
                new[] { street, place, address.Region, address.Country }.Where(s => s.Length > 0));
            return address;
        }

        /// <summary>GEO: "lat;lon" (vCard 3.0) or "geo:lat,lon" (vCard 4.0).</summary>
        private static bool TryReadGeo(string value, out Geo geo)
        {
            geo = default;
            string v = value.Trim();
            if (v.StartsWith("geo:", StringComparison.OrdinalIgnoreCase))
                v = v.Substring(4).Split(';')[0];
            var parts = v.Split(new[] { ';', ',' });
            if (parts.Length < 2 ||
                !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon) ||
                lat < -90 || lat > 90 || lon < -180 || lon > 180)
                return false;
            geo = new Geo(lat, lon);
            return true;
        }
    }
}
