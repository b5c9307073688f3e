using Microsoft.Data.Sqlite;
using System;
using System.Globalization;

namespace DorsaTia.Data.Repositories
{
    /// <summary>
    /// Converts values between entity properties and SQLite columns, writing nulls as DBNull and
    /// reading dates stored in several encodings.
    /// </summary>
    internal static class SqlHelpers
    {
        // Format used when writing datetimes.
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        // Formats tried when reading datetimes back: with and without fractional seconds,
        // with space or 'T' separator, with minute precision, or just a date.
        private static readonly string[] ParseFormats =
        {
            "yyyy-MM-dd HH:mm:ss.fff",
            "yyyy-MM-dd HH:mm:ss.ffffff",
            "yyyy-MM-dd HH:mm:ss.fffffff",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.fff",
            "yyyy-MM-ddTHH:mm:ss.ffffff",
            "yyyy-MM-ddTHH:mm:ss.fffffff",
            "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd"
        };

        /// <summary>
        /// Empty strings are stored as NULL too, so an empty value reads back as null rather than
        /// as "".
        /// </summary>
        public static object ToDb(string s) =>
            string.IsNullOrEmpty(s) ? (object)DBNull.Value : s;

        public static object ToDb(double? d) =>
            d == null ? (object)DBNull.Value : d.Value;

        public static object ToDb(int? i) =>
            i == null ? (object)DBNull.Value : i.Value;

        /// <summary>
        /// Dates are stored as text in DateFormat. Any Kind and offset are dropped, so a UTC value
        /// reads back as Unspecified.
        /// </summary>
        public static object ToDb(DateTime? d) =>
            d == null ? (object)DBNull.Value : d.Value.ToString(DateFormat, CultureInfo.InvariantCulture);

        /// <summary>
        /// Non-text columns are returned through ToString, so a numeric cell still reads as a
        /// string.
        /// </summary>
        public static string GetString(SqliteDataReader r, int i) =>
            r.IsDBNull(i) ? null : r.GetValue(i)?.ToString();

        public static double? GetDouble(SqliteDataReader r, int i) =>
            r.IsDBNull(i) ? (double?)null : Convert.ToDouble(r.GetValue(i), CultureInfo.InvariantCulture);

        public static int? GetInt(SqliteDataReader r, int i) =>
            r.IsDBNull(i) ? (int?)null : Convert.ToInt32(r.GetValue(i), CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns null for NULL, blank or unparseable cells instead of throwing.
        /// </summary>
        public static DateTime? GetDateTime(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i)) return null;
            var raw = r.GetValue(i);

            // Checked first so an already-typed value skips the text parsing below.
            if (raw is System.DateTime dt) return dt;

            // Numeric storage — handle the plausible encodings before falling back to text.
            // Large integers are .NET ticks, smaller ones Unix epoch seconds.
            if (raw is long l)
                return l > 1_000_000_000_000
                    ? new System.DateTime(l, DateTimeKind.Unspecified)
                    : DateTimeOffset.FromUnixTimeSeconds(l).DateTime;

            // Julian day number, converted through the OLE Automation date (days since 1899-12-30).
            if (raw is double d)
                return System.DateTime.FromOADate(d - 2415018.5);

            var s = raw.ToString();
            if (string.IsNullOrWhiteSpace(s)) return null;

            // Primary: try each known format in order (cheap and deterministic).
            if (System.DateTime.TryParseExact(s, ParseFormats,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
                return exact;

            // Secondary: permissive parser handles any format the primary list missed.
            if (System.DateTime.TryParse(s,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var fuzzy))
                return fuzzy;

            return null;
        }

        /// <summary>
        /// Extension method so callers can chain parameter setup. Pass the ToDb result so nulls
        /// become DBNull.
        /// </summary>
        public static SqliteParameter Add(this SqliteCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            cmd.Parameters.Add(p);
            return p;
        }
    }
}
