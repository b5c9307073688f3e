/*
 * Small DateTime helpers: an inclusive range test, a plausibility check on nullable dates, and
 * truncation to whole minutes.
 */
using System;

namespace DorsaTia.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool IsBewteenTwoDates(this DateTime dt, DateTime start, DateTime end)
        {
            return dt >= start && dt <= end;
        }

        public static bool IsValid(this DateTime? dt)
        {
            if (dt != null && dt.HasValue)
            {
                var d = dt.Value;
                // A date is accepted only within ten years either side of today's midnight, with
                // both bounds included; null gives false.
                if(d >= DateTime.Today.AddYears(-10))
                    if(d <= DateTime.Today.AddYears(10))
                        return true;
            }

            return false;
        }

        public static DateTime? RemoveSeconds(this DateTime? dt)
        {
            if (!dt.HasValue)
                return null;

            var d = dt.Value;

            // Seconds become 0 and sub-second parts are dropped; Kind is not passed on, so the
            // result is Unspecified.
            return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
        }
    }
}
