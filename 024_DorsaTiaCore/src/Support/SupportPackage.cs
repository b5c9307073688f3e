using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace DorsaTia.Core.Support
{
    /// <summary>
    /// Baut das Analysepaket fuer den Support-Mail-Weg:
    /// support.json, log.txt, crash.txt, route.gpx, screenshot.png und settings.json
    /// werden in einem ZIP zusammengelegt, damit es als EIN Mail-Anhang geht.
    /// Der Kern kennt kein WinForms: der Screenshot kommt von der Shell, die Einstellungen
    /// ebenfalls. Ein Eintrag, der nicht geht, faellt weg, der Rest bleibt.
    /// </summary>
    public static class SupportPackage
    {
        public const long MaxLogBytes = 2L * 1024 * 1024;   // Log und Crash je die letzten 2 MB
        public const long MaxZipBytes = 50L * 1024 * 1024;  // Mail-/Formularlimit: 50 MB Paket

        // Dateinamen im Paket.
        public const string EntryInfo = "support.json";
        public const string EntryScreenshot = "screenshot.png";
        public const string EntryRoute = "route.gpx";
        public const string EntryLog = "log.txt";
        public const string EntryCrash = "crash.txt";
        public const string EntrySettings = "settings.json";

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };

        /// <summary>Baut das ZIP. Fuehrende Pflichtteile (support.json) werden nie weggelassen.</summary>
        public static SupportPackageResult Build(SupportPackageContent content)
        {
            if (content == null) throw new ArgumentNullException("content");
            if (content.Info == null) throw new ArgumentException("Info fehlt.", "content");

            string own = content.OwnEmail;
            SupportPackageResult result = new SupportPackageResult();

            // 1) support.json: Beschreibung maskieren, eigene Mail im Klaren.
            SupportInfo info = content.Info;
            // Build masks Info.Description in place on the caller's object, so the caller's
            // SupportInfo comes back masked too.
            info.Description = Mask(info.Description, own);
            byte[] infoBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info, Json));

            // 2) settings.json: nur was gesetzt ist, Werte maskiert.
            byte[] settingsBytes = null;
            if (content.Settings != null && content.Settings.Count > 0)
            {
                SortedDictionary<string, object> masked = new SortedDictionary<string, object>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, object> kv in content.Settings)
                {
                    string s = kv.Value as string;
                    masked[kv.Key] = s != null ? (object)Mask(s, own) : kv.Value;
                }
                settingsBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(masked, Json));
            }

            // 3) log.txt: letzte 2 MB, maskiert.
            byte[] logBytes = null;
            if (!string.IsNullOrEmpty(content.LogPath))
            {
                bool truncated;
                string log = ReadTail(content.LogPath, MaxLogBytes, out truncated);
                if (log != null)
                {
                    if (truncated) result.Notes.Add("log truncated to last " + (MaxLogBytes / 1024 / 1024) + " MB");
                    logBytes = Encoding.UTF8.GetBytes(Mask(log, own));
                }
                else
                {
                    result.Notes.Add("log missing");
                }
            }

            // 4) crash.txt: letzte 2 MB, maskiert (optional).
            byte[] crashBytes = null;
            if (!string.IsNullOrEmpty(content.CrashPath))
            {
                bool truncated;
                string crash = ReadTail(content.CrashPath, MaxLogBytes, out truncated);
                if (crash != null) crashBytes = Encoding.UTF8.GetBytes(Mask(crash, own));
            }

            // 5) route.gpx: roh, wenn eine da ist.
            byte[] routeBytes = null;
            if (!string.IsNullOrEmpty(content.RouteGpxPath))
            {
                try
                {
                    if (File.Exists(content.RouteGpxPath)) routeBytes = File.ReadAllBytes(content.RouteGpxPath);
                }
                catch (Exception ex)
                {
                    result.Notes.Add("route unreadable: " + ex.GetType().Name);
                }
                if (routeBytes == null) result.Notes.Add("route missing");
            }

            // 6) screenshot.png kommt fertig gezeichnet von der Shell (schon herunterskaliert).
            byte[] screenshot = content.ScreenshotPng;

            // --- ZIP zusammenlegen. Die Eintraege koennen ueber 50 MB geraten: dann
            // faellt der route.gpx weg (logs sind wichtiger), ist auch das noch
            // zu viel, das log.txt, und zuletzt der Screenshot.
            long Sum()
            {
                // Dazu grob der ZIP-Eintragsheader; das ist eine Schaetzung, keine Obergrenze.
                long s = Len(infoBytes) + Len(settingsBytes) + Len(logBytes) + Len(crashBytes) + Len(routeBytes) + Len(screenshot);
                // The overhead is a guess: 64 KB fixed plus 0.1% of the payload. For 40 MB of
                // entries that is 40 MB + 64 KB + 40 KB, about 40.1 MB. Compression usually
                // shrinks the real archive below this.
                return s + 64L * 1024 + s / 1000;
            }
            // The drop order is route, then log, then screenshot. support.json, settings.json and
            // crash.txt are never dropped, so a large crash file can still trip the exception
            // below.
            if (Sum() > MaxZipBytes && routeBytes != null) { routeBytes = null; result.Notes.Add("route dropped (size limit)"); }
            if (Sum() > MaxZipBytes && logBytes != null) { logBytes = null; result.Notes.Add("log dropped (size limit)"); }
            if (Sum() > MaxZipBytes && screenshot != null) { screenshot = null; result.Notes.Add("screenshot dropped (size limit)"); }

            byte[] zip;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    Add(archive, result, EntryInfo, infoBytes, CompressionLevel.Optimal);
                    // PNG data is already compressed, so storing it uncompressed saves CPU time
                    // without making the archive noticeably larger.
                    Add(archive, result, EntryScreenshot, screenshot, CompressionLevel.NoCompression); // PNG ist schon komprimiert
                    Add(archive, result, EntryRoute, routeBytes, CompressionLevel.Optimal);
                    Add(archive, result, EntryLog, logBytes, CompressionLevel.Optimal);
                    Add(archive, result, EntryCrash, crashBytes, CompressionLevel.Optimal);
                    Add(archive, result, EntrySettings, settingsBytes, CompressionLevel.Optimal);
                }
                zip = ms.ToArray();
            }
            result.ZipBytes = zip;

            // The size check runs on the finished archive because Sum() is only an estimate. When
            // it throws, result.ZipBytes is already set but result is never returned.
            if (zip.Length > MaxZipBytes)
            {
                throw new InvalidOperationException("Support-Paket ueberschreitet " + (MaxZipBytes / 1024 / 1024) + " MB.");
            }
            return result;
        }

        private static long Len(byte[] b) { return b == null ? 0 : b.Length; }

        private static void Add(ZipArchive zip, SupportPackageResult result, string name, byte[] bytes, CompressionLevel level)
        {
            if (bytes == null) return;
            ZipArchiveEntry entry = zip.CreateEntry(name, level);
            using (Stream s = entry.Open())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            result.Entries.Add(name);
        }

        // --- Log/Crash einlesen: nur die letzten maxBytes. ---------------------

        /// <summary>Liest den Dateianhang. Bei ueberschreitung die letzten maxBytes (truncated=true).</summary>
        public static string ReadTail(string path, long maxBytes, out bool truncated)
        {
            truncated = false;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
                // Write and Delete sharing let the app keep logging to the file, or rotate it,
                // while it is read here. The length is taken once, so bytes appended after that
                // are not read.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    long len = fs.Length;
                    long offset = 0;
                    if (len > maxBytes)
                    {
                        offset = len - maxBytes;
                        truncated = true;
                    }
                    fs.Seek(offset, SeekOrigin.Begin);
                    // The buffer holds at most maxBytes. A maxBytes above int.MaxValue would make
                    // the array too large, and the catch below would turn that into null.
                    byte[] buf = new byte[len - offset];
                    int total = 0;
                    while (total < buf.Length)
                    {
                        int read = fs.Read(buf, total, buf.Length - total);
                        // A file that shrinks while it is being read ends the loop early, and only
                        // the first total bytes are decoded.
                        if (read <= 0) break;
                        total += read;
                    }

                    // Bei Kuerzung bis hinter das erste Zeilenende vor; sonst ein
                    // vorangestelltes UTF-8-Byte-Order-Mark ueberspringen.
                    int skip = 0;
                    // A cut at an arbitrary byte can land inside a line or a multi-byte UTF-8
                    // sequence, so the text is advanced past the first LF. If there is no LF at
                    // all, skip reaches total and the text after the marker is empty.
                    if (truncated)
                    {
                        while (skip < total && buf[skip] != 0x0A) skip++;
                        if (skip < total) skip++;
                    }
                    else if (total >= 3 && buf[0] == 0xEF && buf[1] == 0xBB && buf[2] == 0xBF)
                    {
                        skip = 3;
                    }
                    string txt = Encoding.UTF8.GetString(buf, skip, total - skip);
                    return truncated ? "[... truncated, last " + (maxBytes / 1024 / 1024) + " MB ...]" + Environment.NewLine + txt : txt;
                }
            }
            catch
            {
                // Every failure, whether the file is missing, locked or unreadable, becomes null.
                // Build treats null as "log missing" and never tells these cases apart.
                return null;
            }
        }

        // --- Maskieren: Secrets, Lizenzen, fremde E-Mails, Benutzerpfade. ------

        private static readonly Regex RxAuth = new Regex(@"\b(Bearer|TdLic)\s+[A-Za-z0-9._~+/=-]{8,}", RegexOptions.Compiled);
        /// <summary>
        /// Example shape: two characters, a five-character group, then at least two groups of 4 to
        /// 6 characters, for instance AB-CDEFG-HIJK-LMNOP.
        /// </summary>
        private static readonly Regex RxLicenseLong = new Regex(@"\b[A-Z0-9]{2}-[A-Z0-9]{5}(?:-[A-Z0-9]{4,6}){2,}\b", RegexOptions.Compiled);
        // Bindestriche zaehlen mit zum Umfeld, damit Teile laengerer Bezeichner nicht
        // als Kurzschluessel gelten; ein TD-Ticket bleibt stehen.
        private static readonly Regex RxLicenseShort =
            new Regex(@"(?<![A-Za-z0-9-])(?=[0-9-]*[A-Z])[A-Z0-9]{4}-[A-Z0-9]{4}(?![A-Za-z0-9-])", RegexOptions.Compiled);
        /// <summary>
        /// The lookarounds exclude path, URL and punctuation neighbours, so a 32+ character run is
        /// only taken as a token when it stands on its own. Runs inside paths or dotted names stay
        /// untouched.
        /// </summary>
        private static readonly Regex RxToken = new Regex(@"(?<![A-Za-z0-9_./\\{}|~@^`\[\]-])[A-Za-z0-9_-]{32,}(?![A-Za-z0-9_./\\{}|~@^`\[\]-])", RegexOptions.Compiled);
        private static readonly Regex RxEmail = new Regex(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}", RegexOptions.Compiled);
        /// <summary>
        /// Only the first path segment after Users is replaced, and the root prefix is kept. For
        /// example, C:\Users\anna\x becomes C:\Users\%USER%\x.
        /// </summary>
        private static readonly Regex RxUserPath = new Regex(@"(?<root>(?:[A-Za-z]:[\\/]|file:///[A-Za-z]:/|/)Users[\\/])[^\\/\s""'<>|]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static bool IsTicketPrefix(string s, Match m)
        {
            // The rule reads three characters before the match, so a key written as TD-ABCD-1234
            // stays readable as a ticket reference.
            return m.Index >= 3 && string.CompareOrdinal(s, m.Index - 3, "TD-", 0, 3) == 0;
        }

        // Eine Polyline besteht aus langen Folgen im Zeichensatz des Token-Musters;
        // ohne diesen Schutz wuerde "[REDACTED]" die Strecke zerstoeren. Entscheidend
        // ist der Kontext direkt vor dem Wert ("polyline" oder "shape").
        private static bool IsPolylineContext(string s, Match m)
        {
            int from = Math.Max(0, m.Index - 16);
            // Only the 16 characters directly before the value are checked, so a keyword further
            // away does not protect a long run.
            string ctx = s.Substring(from, m.Index - from);
            return ctx.IndexOf("polyline", StringComparison.OrdinalIgnoreCase) >= 0
                || ctx.IndexOf("\"shape\"", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsHexHashOrGuidLike(string v)
        {
            foreach (char ch in v)
            {
                // Only lower- and upper-case hex digits and '-' count. A single other character
                // makes the run a candidate for redaction.
                bool hex = (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F') || ch == '-';
                if (!hex) return false;
            }
            return true;
        }

        /// <summary>Maskiert Secrets, fremde E-Mails und fremde Benutzerpfade. Hashes, GUIDs und Polylines bleiben lesbar.</summary>
        public static string Mask(string text, string ownEmail = null)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // The order matters. Auth headers are masked first so their values are replaced whole
            // before the generic token rule sees them. Long license keys come before short ones so
            // the short pattern does not split them.
            string s = RxAuth.Replace(text, m => m.Groups[1].Value + " [REDACTED]");
            s = RxLicenseLong.Replace(s, "[LICENSE]");
            // The lambda reads cur, a snapshot of the string being replaced. Index positions in
            // the match refer to that snapshot, not to s after the replacement.
            string cur = s;
            s = RxLicenseShort.Replace(cur, m =>
                IsTicketPrefix(cur, m) ? m.Value : "[LICENSE]");
            string cur2 = s;
            s = RxToken.Replace(cur2, m =>
                IsHexHashOrGuidLike(m.Value) || IsPolylineContext(cur2, m) ? m.Value : "[REDACTED]");
            // The own address is compared ignoring case and left readable. With ownEmail null,
            // every address is masked.
            s = RxEmail.Replace(s, m => string.Equals(m.Value, ownEmail, StringComparison.OrdinalIgnoreCase) ? m.Value : "[EMAIL]");
            s = RxUserPath.Replace(s, "${root}%USER%");
            return s;
        }
    }
}
