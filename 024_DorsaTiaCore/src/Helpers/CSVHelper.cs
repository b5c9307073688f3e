/*
 * Pulls typed values out of a delimited string of fields that start with a name, such as
 * dist=12.5;unit=Miles split on ';', where the name includes its separator, as in dist=. Each
 * TryGet method splits on the given delimiters, takes the first part that starts with the name,
 * removes the name and parses the rest. Those methods return null when values is empty, no part
 * matches or parsing fails. A null or empty name throws ArgumentException. TryGetDoubles instead
 * parses every part of a plain list with invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Helpers
{
    public class CSVHelper
    {
        public static string TryGetString(string name, string values, params char[] delimiters)
        {
            if (string.IsNullOrEmpty(name))
            {
                // The name is checked first, so this throws even when values is empty.
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            // Empty parts are dropped, so ;;dist=1; is read the same as dist=1.
            var parts = values.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            // StartsWith here is case-sensitive and uses the current culture; only the first
            // matching part is used.
            if (parts.Any(p => p.StartsWith(name)))
            {
                // Replace removes every occurrence of name, not just the prefix: with name a, the
                // part abba becomes bb.
                return parts.First(p => p.StartsWith(name)).Replace(name, "");
            }
            return null;
        }

        public static DateTime? TryGetDateTime(string name, string values, params char[] delimiters)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            var parts = values.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            DateTime date;
            // DateTime.TryParse uses the current culture, so the same text may parse differently
            // under different regional settings.
            if (parts.Any(p => p.StartsWith(name)) && DateTime.TryParse(parts.First(p => p.StartsWith(name)).Replace(name, ""), out date))
            {
                return date;
            }
            return null;
        }

        public static TimeSpan? TryGetTimeSpan(string name, string values, params char[] delimiters)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            var parts = values.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            TimeSpan span;
            // TimeSpan.TryParse accepts forms such as 01:30:00 or 1.02:00:00, which is one day and
            // two hours.
            if (parts.Any(p => p.StartsWith(name)) && TimeSpan.TryParse(parts.First(p => p.StartsWith(name)).Replace(name, ""), out span))
            {
                return span;
            }
            return null;
        }

        public static double? TryGetDouble(string name, string values, params char[] delimiters)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            var parts = values.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            double d;
            // Unlike TryGetDoubles, this parse uses the current culture, so whether a comma or a
            // point marks decimals depends on the machine.
            if (parts.Any(p => p.StartsWith(name)) && double.TryParse(parts.First(p => p.StartsWith(name)).Replace(name, ""), out d))
            {
                return d;
            }
            return null;
        }

        public static int? TryGetInt(string name, string values, params char[] delimiters)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            var parts = values.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            int i;
            // int.TryParse rejects decimals and values outside the int range, so 12.5 or
            // 3000000000 give null.
            if (parts.Any(p => p.StartsWith(name)) && int.TryParse(parts.First(p => p.StartsWith(name)).Replace(name, ""), out i))
            {
                return i;
            }
            return null;
        }

        public static List<double> TryGetDoubles(string text, params char[] delimiters)
        {
            List<double> doubleValues = new List<double>();
            if (string.IsNullOrEmpty(text))
            {
                // Unlike the TryGet methods, empty text throws instead of returning null or an
                // empty list.
                throw new ArgumentException("text");
            }
            var parts = text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            // Text made only of delimiters, such as ,, split on ',', ends here with an empty list.
            if (parts == null || parts.Length == 0)
            {
                return doubleValues;
            }
            foreach (var part in parts)
            {
                // Any part that is not a number throws FormatException and fails the whole call;
                // the text " 1.5 , 2 " split on ',' gives 1.5 and 2.
                doubleValues.Add(double.Parse(part.Trim(), CultureInfo.InvariantCulture.NumberFormat));
            }
            return doubleValues;
        }

        /// <summary>
        /// Reads the unit by its enum name ("Kilometres", "Miles"); a missing or unknown name gives null.
        /// </summary>
        public static GpxDistanceUnit? TryGetGpxDistanceUnit(string name, string values, params char[] delimiters)
        {
            var text = TryGetString(name, values, delimiters);
            GpxDistanceUnit unit;
            // The parse is case-sensitive, so miles gives null while Miles gives the Miles value.
            if (!string.IsNullOrEmpty(text) && Enum.TryParse(text, out unit))
            {
                return unit;
            }
            return null;
        }
    }
}
