/*
 * Describes how far a single travel day may go, capped either by hours or by distance, and offers
 * a fixed catalogue of such caps for kilometres and miles. Values builds the catalogue once. On
 * every read it returns a new list holding only the entries whose unit matches the current
 * distance-unit setting. Each option fixes its localized unit name and label in the constructor.
 * The GetDaily methods then use whichever cap is set and derive the other quantity from an average
 * speed, which is taken in the option's own unit per hour with no conversion.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Helpers;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class TravelDayOption
    {
        /// <summary>
        /// Cache of every option in both units. It is filled on first access and not changed
        /// afterwards by this class.
        /// </summary>
        private static List<TravelDayOption> values;
        public static List<TravelDayOption> Values
        {
            get
            {
                if (values == null)
                {
                    // Each unit gets hour caps from 1 to 24 followed by ascending distance caps.
                    // No entry sets both limits.
                    values = new List<TravelDayOption>
                    {
                        new TravelDayOption(1, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(2, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(3, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(4, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(5, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(6, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(7, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(8, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(9, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(10, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(11, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(12, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(13, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(14, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(15, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(16, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(17, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(18, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(19, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(20, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(21, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(22, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(23, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(24, null, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 10, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 25, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 50, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 75, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 100, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 150, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 200, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 250, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 300, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 350, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 400, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 450, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 500, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 550, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 600, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 650, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 700, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 750, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 800, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 850, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 900, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 950, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(null, 1000, GpxDistanceUnit.Kilometres),
                        new TravelDayOption(1, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(2, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(3, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(4, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(5, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(6, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(7, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(8, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(9, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(10, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(11, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(12, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(13, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(14, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(15, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(16, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(17, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(18, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(19, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(20, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(21, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(22, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(23, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(24, null, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 10, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 25, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 50, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 75, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 100, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 150, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 175, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 200, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 225, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 250, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 275, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 300, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 325, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 350, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 400, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 450, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 500, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 550, GpxDistanceUnit.Miles),
                        new TravelDayOption(null, 600, GpxDistanceUnit.Miles)
                    };
                }

                // The enum is cast to int to compare it with the stored setting. ToList returns a
                // fresh list on each read, but its elements are the cached objects, so changes
                // made through their setters are seen by later readers. A setting that matches
                // neither unit yields an empty list.
                return values.Where(o => (int)o.DistanceUnitEnum == Settings.Default.CurrentDistanceUnit).ToList();
            }
        }

        /// <summary>
        /// Cap in hours. GetDailyHours and GetDailyHoursDisplayText return it directly when it is
        /// set.
        /// </summary>
        public double? MaxDuration { get; set; }
        /// <summary>
        /// Cap in the unit of DistanceUnitEnum. GetDailyDistance and GetDailyDistanceDisplayText
        /// return it directly when it is set.
        /// </summary>
        public double? MaxDistance { get; set; }
        /// <summary>
        /// Localized unit name chosen by the constructor. It is not updated if DistanceUnitEnum is
        /// reassigned later.
        /// </summary>
        public string DistanceUnit { get; set; }
        public GpxDistanceUnit DistanceUnitEnum { get; set; }
        /// <summary>
        /// Computed once in the constructor from the arguments. Assigning the other properties
        /// later does not refresh it, and it stays null when both caps are null.
        /// </summary>
        public string DisplayText { get; set; }

        public TravelDayOption(int? maxDuration, int? maxDistance, GpxDistanceUnit distanceUnitEnum)
        {
            // Widens int? to double? while keeping null, so an absent cap stays absent.
            MaxDuration = maxDuration.HasValue ? maxDuration.GetValueOrDefault() : (double?)null;
            MaxDistance = maxDistance.HasValue ? maxDistance.GetValueOrDefault() : (double?)null;
            DistanceUnitEnum = distanceUnitEnum;

            // Any unit other than Kilometres gets the miles name.
            if (DistanceUnitEnum == GpxDistanceUnit.Kilometres)
            {
                DistanceUnit = Resources.Text_Kilometres;
            }
            else
            {
                DistanceUnit = Resources.Text_Miles;
            }

            // Example: a duration of 8 with no distance gives "8", then the hours text, " - " and
            // the maximum-time-per-day text.
            if (MaxDuration != null && MaxDistance == null)
            {
                DisplayText = string.Format("{0} {1} - {2}",
                      MaxDuration,
                      Resources.Text_Hours,
                      Resources.Text_MaximumTravelTimePerDay);
            }
            else if (MaxDuration == null && MaxDistance != null)
            {
                DisplayText =
                  string.Format("{0} {1} - {2}",
                      MaxDistance,
                      DistanceUnit,
                      Resources.Text_MaximumTravelDistancePerDay);
            }
            else if (MaxDuration != null && MaxDistance != null)
            {
                // No entry in Values reaches this branch, since none of them passes both caps.
                DisplayText =
                  string.Format("{0} {1} - {2} {3} - {4}",
                      MaxDuration,
                      Resources.Text_Hours,
                      MaxDistance,
                      DistanceUnit,
                      Resources.Text_MaximumTimeAndDistancePerDay);
            }
        }

        /// <summary>
        /// A distance cap is returned as is; otherwise the hour cap is multiplied by averageSpeed.
        /// If neither cap is set, MaxDuration.Value throws InvalidOperationException. A unit other
        /// than the two handled here returns null.
        /// </summary>
        public double? GetDailyDistance(double averageSpeed)
        {
            double? distance = null;
            if (MaxDistance != null)
            {
                distance = MaxDistance.Value;
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Kilometres)
            {
                // Rounded to two decimals: 7 hours at 43.333 gives 303.331, which returns 303.33.
                distance = Math.Round(MaxDuration.Value * averageSpeed, 2);
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Miles)
            {
                // Same formula as for kilometres, with averageSpeed taken to already be in miles
                // per hour.
                distance = Math.Round(MaxDuration.Value * averageSpeed, 2);
            }

            return distance;
        }

        /// <summary>
        /// Mirrors GetDailyDistance but returns text, with the number formatted by string.Format
        /// under the current culture.
        /// </summary>
        public string GetDailyDistanceDisplayText(double averageSpeed)
        {
            string distance = null;
            if (MaxDistance != null)
            {
                // The capped case uses the resource unit names, while the computed cases below use
                // the literal abbreviations km and mi.
                string distUnit = DistanceUnitEnum == GpxDistanceUnit.Kilometres ? Resources.Text_Kilometre : Resources.Text_Miles;
                distance = string.Format("{0} {1}", MaxDistance.Value, distUnit);
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Kilometres)
            {
                // Example: 5 hours at 60 gives "300 km".
                distance = string.Format("{0} km", Math.Round(MaxDuration.Value * averageSpeed, 2));
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Miles)
            {
                distance = string.Format("{0} mi", Math.Round(MaxDuration.Value * averageSpeed, 2));
            }

            return distance;
        }

        /// <summary>
        /// An hour cap is returned as is; otherwise the distance cap is divided by averageSpeed.
        /// For example, 300 at 60 gives 5 hours.
        /// </summary>
        public double? GetDailyHours(double averageSpeed)
        {
            double? hours = null;
            if (MaxDuration != null)
            {
                return MaxDuration.Value;
            }
            
            if (DistanceUnitEnum == GpxDistanceUnit.Kilometres)
            {
                // The round trip through TimeSpan limits the value to TimeSpan's range and
                // precision. An averageSpeed of 0 makes the quotient infinite or NaN, and
                // FromHours then throws.
                hours = TimeSpan.FromHours(MaxDistance.Value / averageSpeed).TotalHours;
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Miles)
            {
                hours = TimeSpan.FromHours(MaxDistance.Value / averageSpeed).TotalHours;
            }

            return hours;
        }

        /// <summary>
        /// Uses the same precedence as GetDailyHours, but formats the span with
        /// TimeCalculationsHelper. For example, 250 at 100 becomes a span of 2 hours 30 minutes
        /// before formatting.
        /// </summary>
        public string GetDailyHoursDisplayText(double averageSpeed)
        {
            if (MaxDuration != null)
            {
                return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(MaxDuration.Value));
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Kilometres)
            {
                return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(MaxDistance.Value / averageSpeed));
            }
            else if (DistanceUnitEnum == GpxDistanceUnit.Miles)
            {
                return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromHours(MaxDistance.Value / averageSpeed));
            }

            // Reached only when no hour cap is set and the unit is neither kilometres nor miles.
            return null;
        }
    }
}
