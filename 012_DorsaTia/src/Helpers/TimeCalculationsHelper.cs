using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Durations and times as display texts, and time differences between points.
    /// </summary>
    public static class TimeCalculationsHelper
    {
        /// <summary>
        /// "hh:mm h"; the hours may exceed 24. For a multi-day tour a duration of a day or more
        /// is shown as "d Days, hh:mm h" (e.g. 26:30 becomes "1 Day, 02:30 h").
        /// </summary>
        public static string GetDisplayTextFromTimeSpan(TimeSpan timeSpan, bool isMultiDayTour = true)
        {
            if (timeSpan < TimeSpan.Zero)
            {
                timeSpan = timeSpan.Negate();
            }

            if (isMultiDayTour && timeSpan.TotalDays >= 1)
            {
                int days = (int)timeSpan.TotalDays;
                return $"{days} {(days == 1 ? Resources.Text_Day : Resources.Text_Days)}, {timeSpan.Hours:00}:{timeSpan.Minutes:00} {Resources.Text_Hours}";
            }

            return $"{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00} {Resources.Text_Hours}";
        }

        /// <summary>
        /// As above; no duration gives the default text.
        /// </summary>
        public static string GetDisplayTextFromTimeSpan(TimeSpan? timeSpan, string defaultText, bool isMultiDayTour = true)
        {
            return timeSpan.HasValue ? GetDisplayTextFromTimeSpan(timeSpan.Value, isMultiDayTour) : defaultText;
        }

        /// <summary>
        /// "dd.MM.yyyy HH:mm" (with seconds if asked); no time gives the default text.
        /// </summary>
        public static string GetDisplayTextFromDateTime(DateTime? dateTime, string defaultText, bool showSeconds = false)
        {
            if (!dateTime.HasValue)
            {
                return defaultText;
            }

            return dateTime.Value.ToString(showSeconds ? "dd.MM.yyyy HH:mm:ss" : "dd.MM.yyyy HH:mm");
        }

        /// <summary>
        /// The time from start to end (end minus start).
        /// </summary>
        public static TimeSpan GetDuration(DateTime end, DateTime start)
        {
            return end - start;
        }

        /// <summary>
        /// The time between the times of two route points; zero when one of them has no time.
        /// </summary>
        public static TimeSpan GetDuration(EditGpxRoutePointViewModel first, EditGpxRoutePointViewModel last)
        {
            if (first?.Time == null || last?.Time == null)
            {
                return TimeSpan.Zero;
            }

            return last.Time.Value - first.Time.Value;
        }

        /// <summary>
        /// Driving time for a distance at an average speed (same distance unit), as display text.
        /// No speed gives an empty text.
        /// </summary>
        public static string GetAverageDrivingTime(double distance, double averageDrivingSpeed)
        {
            if (averageDrivingSpeed <= 0)
            {
                return string.Empty;
            }

            return GetDisplayTextFromTimeSpan(TimeSpan.FromHours(distance / averageDrivingSpeed), false);
        }

        /// <summary>
        /// Reverses the order of the time stamps over the points: the first point gets the last
        /// time and so on. After a route was reversed its times run backwards; this makes them run
        /// forward again and keeps each gap with its leg.
        /// </summary>
        public static void ReverseTimeStamps(List<GpxPoint> points)
        {
            if (points == null || points.Count < 2)
            {
                return;
            }

            List<DateTime?> times = points.Select(p => p.Time).ToList();
            times.Reverse();
            for (int i = 0; i < points.Count; i++)
            {
                points[i].Time = times[i];
            }
        }
    }
}
