using System;
using System.Globalization;

namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// The one numeric discipline of the seam. Doubles are written with the shortest round-trip notation,
    /// the invariant culture, and no locale separators - a locale format (a "1,5") must never reach a
    /// stable field - while Girth is a byte count and carries no fraction. Transport is not this file's
    /// business: a Garmin device's native " 3,3 " pading clears at the proof's read step, and this API
    /// returns the trimmed value.
    /// </summary>
    public static class TdmNumbers
    {
        /// <summary>True for a value that can legally be written: finite.</summary>
        public static bool IsWritable(double value)
        {
            // Finite means not NaN and not positive or negative infinity. The largest and smallest
            // finite doubles are still writable.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// The value as it is written: shortest float text that round-trips, invariant culture - "never
        /// NaN/Infinity". Null where the value is not writable in a file at all, so the caller omits the
        /// field rather than inventing one.
        /// </summary>
        public static string Write(double value)
        {
            if (!IsWritable(value)) { return null; }
            // "R" with the invariant culture always uses '.' as the decimal point and never
            // inserts group separators, whatever the thread culture.
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            // 15 significant digits can round-trip without being a valid round-trip spelling; prefer the
            // shorter text when it is strictly the same value.
            double shorter;
            // The "R" text is re-parsed to check that it gives back exactly the same value. If it
            // does not, the 17 significant digits of "G17" are used, which always round-trip a
            // double.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out shorter)
                && shorter == value)
            {
                return text;
            }
            return value.ToString("G17", CultureInfo.InvariantCulture);
        }

        /// <summary>An integer field (Girth): invariant, never fractional.</summary>
        public static string Write(int value)
        {
            // The invariant culture keeps a negative sign as '-' regardless of the thread culture.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a decimal field invariant-first ("3.3"), with a German-style fraction ("3,3") accepted as
        /// a read fallback for a file whose own culture wrote it. False where the text is no number.
        /// </summary>
        public static bool TryRead(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text)) { return false; }
            string trimmed = text.Trim();
            if (trimmed.Length == 0) { return false; }
            // The invariant culture is tried first, so "3.3" and "1e5" are read without the
            // fallback.
            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { return true; }
            // If the text has exactly one comma and no point, the comma is treated as the decimal
            // mark. For example, "3,3" is read as 3.3, while "1,234.5" and "1,2,3" are rejected.
            if (LooksLikeGermanDecimal(trimmed)
                && double.TryParse(trimmed.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            // Resets the output value, since the failed second parse may have written to it.
            value = 0;
            return false;
        }

        /// <summary>An integer field (Girth), invariant.</summary>
        public static bool TryRead(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text)) { return false; }
            string trimmed = text.Trim();
            if (trimmed.Length == 0) { return false; }
            return int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// "3,3" is a German decimal; "1,234.5" would be grouping and is not accepted - a comma is a
        /// fraction only when there is exactly one and no point decimal anywhere.
        /// </summary>
        private static bool LooksLikeGermanDecimal(string text)
        {
            int commas = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Any point means the text is not read as a German decimal, whatever commas it
                // has.
                if (c == '.') { return false; }
                if (c == ',') { commas++; }
            }
            return commas == 1;
        }
    }
}
