using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Compares two Garmin\ listings. Only IMG files of the form TD-*.img may
    /// be added; anything else present before the transfer must still be
    /// there afterwards.
    /// </summary>
    public static class GarminFileListDiff
    {
        public static Result Compare(
            IEnumerable<GarminFileEntry> before,
            IEnumerable<GarminFileEntry> after)
        {
            var b = ToMap(before);
            var a = ToMap(after);

            // Keys are compared case-insensitively, so a change only in letter case counts as
            // neither added nor removed.
            var added = a.Keys.Where(k => !b.ContainsKey(k)).OrderBy(k => k, StringComparer.Ordinal).ToList();
            var removed = b.Keys.Where(k => !a.ContainsKey(k)).OrderBy(k => k, StringComparer.Ordinal).ToList();
            var changed = a.Keys
                .Where(k => b.ContainsKey(k) && a[k] != b[k])
                .OrderBy(k => k, StringComparer.Ordinal).ToList();

            return new Result(added, removed, changed, new List<string>());
        }

        static bool IsOwnMapPath(string relativePath)
        {
            // Only top-level files directly in Garmin\ count; a TD-*.img in a subfolder is treated
            // as foreign.
            if (!relativePath.StartsWith("Garmin\\", StringComparison.OrdinalIgnoreCase)) return false;
            var rest = relativePath.Substring("Garmin\\".Length);
            return rest.IndexOf('\\') < 0 && GarminMapNaming.IsOwnMapFile(rest);
        }

        public static Result VerifyCopy(
            IEnumerable<GarminFileEntry> before,
            IEnumerable<GarminFileEntry> after,
            string fileName,
            long expectedSize)
        {
            var diff = Compare(before, after);
            var expected = "Garmin\\" + fileName;
            var problems = new List<string>();
            var warnings = new List<string>();

            var map = ToMap(after);
            if (!map.TryGetValue(expected, out var size))
            {
                problems.Add("Datei fehlt nach dem Kopieren: " + expected);
            }
            else if (size != expectedSize)
            {
                problems.Add("Falsche Groesse " + size + " statt " + expectedSize + ": " + expected);
            }

            // Added/changed things other than the map are not automatically
            // errors: the device writes logs and index files of its own. What
            // matters is that a Garmin TD-*.img was not added or changed
            // unexpectedly - that can only come from TD - and that nothing that
            // existed before disappeared. Anything else is reported, not
            // silently accepted.
            foreach (var p in diff.Added.Where(x => !Same(x, expected) && !Same(x, "Garmin\\")))
            {
                if (IsOwnMapPath(p)) problems.Add("Unerwartet neue TD-Karte: " + p);
                else warnings.Add("Neu (nicht durch TD): " + p);
            }
            // Nothing may disappear during a copy. An old map being replaced was already deleted
            // before the "before" listing? No: it is in "before", and its entry stays under the
            // same path, so it shows up as changed, not removed.
            foreach (var p in diff.Removed) problems.Add("Unerwartet verschwunden: " + p);
            foreach (var p in diff.Changed.Where(x => !Same(x, expected)))
            {
                if (IsOwnMapPath(p)) problems.Add("Unerwartet geaenderte TD-Karte: " + p);
                else warnings.Add("Geaendert (nicht durch TD): " + p);
            }

            return new Result(diff.Added.ToList(), diff.Removed.ToList(), diff.Changed.ToList(), problems, warnings);
        }

        public static Result VerifyRemove(
            IEnumerable<GarminFileEntry> before,
            IEnumerable<GarminFileEntry> after,
            string fileName)
        {
            var diff = Compare(before, after);
            var expected = "Garmin\\" + fileName;
            var problems = new List<string>();
            var warnings = new List<string>();

            if (ToMap(after).ContainsKey(expected))
                problems.Add("Datei noch vorhanden: " + expected);

            // Only the removed target is expected; any other disappearance is an error.
            foreach (var r in diff.Removed.Where(x => !Same(x, expected)))
                problems.Add("Unerwartet verschwunden: " + r);
            foreach (var a in diff.Added)
            {
                if (IsOwnMapPath(a)) problems.Add("Unerwartet neue TD-Karte: " + a);
                else warnings.Add("Neu (nicht durch TD): " + a);
            }
            foreach (var c in diff.Changed)
            {
                if (IsOwnMapPath(c)) problems.Add("Unerwartet geaenderte TD-Karte: " + c);
                else warnings.Add("Geaendert (nicht durch TD): " + c);
            }

            return new Result(diff.Added.ToList(), diff.Removed.ToList(), diff.Changed.ToList(), problems, warnings);
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static Dictionary<string, long> ToMap(IEnumerable<GarminFileEntry> list)
        {
            var d = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            // When two entries differ only in case, the last one wins.
            foreach (var e in list) d[e.RelativePath] = e.Size;
            return d;
        }

        /// <summary>
        /// Bounded, fixed-format log text. The fields are what the protocol
        /// needs to compare two states afterwards.
        /// </summary>
        public static string Format(IEnumerable<GarminFileEntry> list)
        {
            // A trailing CRLF is always added, so an empty list gives exactly "\r\n".
            return string.Join("\r\n", list.Select(e => e.RelativePath + "\t" + e.Size)) + "\r\n";
        }

        public sealed class Result
        {
            internal Result(List<string> added, List<string> removed, List<string> changed, List<string> problems, List<string> warnings = null)
            {
                Added = added;
                Removed = removed;
                Changed = changed;
                Problems = problems;
                Warnings = warnings ?? new List<string>();
            }
            public IReadOnlyList<string> Added { get; }
            public IReadOnlyList<string> Removed { get; }
            public IReadOnlyList<string> Changed { get; }
            /// <summary>Things that make the result a failure.</summary>
            public IReadOnlyList<string> Problems { get; }
            /// <summary>Changes on the device that this app did not make. Shown, but not an error.</summary>
            public IReadOnlyList<string> Warnings { get; }
            public bool IsOk => Problems.Count == 0;
        }
    }
}
