/*
 * Represents a pause on a GPS track: one place, taken from a track point, plus a start and end
 * time whose gap is its length. A break is built from one or two points. The one-point form stays
 * invalid until TryAddTrackPoint supplies a differing time at nearly the same place, which sets
 * End and IsValid or shifts the earlier time into Start. CheckIsBreak tests two points against a
 * distance and a minute range without creating an object. Duration and TotalMinutes report zero
 * while the break is invalid.
 */
using DorsaTia.Core.Gpx;
using System;
using DorsaTia.Extensions;

namespace DorsaTia.Models
{
    public class GpxTrackPointBreak
    {
        public DateTime? Start { get; private set; }
        public DateTime? End { get; private set; }
        public double Longitude { get; }    
        public double Latitude { get; }
        public double? Elevation { get; }
        public bool IsValid { get; private set; }
        public TimeSpan Duration
        {
            get
            {
                if (IsValid)
                {
                    // Taking the absolute value means the order of Start and End does not change
                    // the length.
                    return TimeSpan.FromMinutes(Math.Abs((End.Value - Start.Value).TotalMinutes));
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }
        public double TotalMinutes
        {
            get
            {
                return Duration.TotalMinutes;
            }
        }
        public GpxTrackPointBreak(GpxTrackPoint trackPoint)
        {
            // Time.Value throws when the point has no time, so this form needs a timestamped
            // point; End stays unset and IsValid stays false.
            Start = trackPoint.Time.Value;
            Longitude = trackPoint.Longitude;
            Latitude = trackPoint.Latitude;
            // A missing elevation is stored as 0, not as null.
            Elevation = trackPoint.Elevation.HasValue ? trackPoint.Elevation.Value : 0;
        }
        public GpxTrackPointBreak(GpxTrackPoint trackPoint1, GpxTrackPoint trackPoint2)
        {
            if(trackPoint1.Time.HasValue)
            {
                Start = trackPoint1.Time.Value;
            }
            Longitude = trackPoint1.Longitude;
            Latitude = trackPoint1.Latitude;
            Elevation = trackPoint1.Elevation.HasValue ? trackPoint1.Elevation.Value : 0;
            if(trackPoint2.Time.HasValue)
            {
                End = trackPoint2.Time.Value;
            }
            IsValid = false;
            if(Start.HasValue)
            {
                if(End.HasValue)
                {
                    // The break is valid only when both times exist and lie at least one minute
                    // apart; 10:00:00 and 10:00:45 differ by 0.75 minutes, so that pair is
                    // invalid.
                    IsValid = Math.Abs((End.Value - Start.Value).TotalMinutes) >= 1;
                }
            }
        }
        public static bool CheckIsBreak(GpxTrackPoint trackPoint1, GpxTrackPoint trackPoint2, double distance, double minMinutes, double maxMinutes)
        {
            // When both points are at the same place within the given distance, the absolute time
            // difference is used, so point order does not matter; with bounds 5 and 60, times
            // 10:00 and 10:20 give 20 and return true.
            if (trackPoint1.GetLocation().IsMatch(trackPoint2.GetLocation(), distance))
            {
                if (trackPoint1.Time.HasValue)
                {
                    if (trackPoint2.Time.HasValue)
                    {
                        double difference = Math.Abs((trackPoint1.Time.Value - trackPoint2.Time.Value).TotalMinutes);
                        return difference >= minMinutes && difference <= maxMinutes;
                    }
                }
            }
            else
            {
                if (trackPoint1.Time.HasValue)
                {
                    if (trackPoint2.Time.HasValue)
                    {
                        // Otherwise the points must still be less than 1 apart by GetDistanceFrom,
                        // and the time difference is signed, so trackPoint2 must be the later
                        // point to pass.
                        if (trackPoint2.GetDistanceFrom(trackPoint1) < 1)
                        {
                            double difference = (trackPoint2.Time.Value - trackPoint1.Time.Value).TotalMinutes;
                            return difference >= minMinutes && difference <= maxMinutes;
                        }
                    }
                }
            }
            // A missing time on either point, or failing both location tests, returns false.
            return false;
        }
        public bool MatchesLocation(GpxTrackPoint trackPoint)
        {
            // Each axis is compared separately against a 0.1 tolerance, so the matching area is a
            // square, not a circle.
            return Math.Abs(this.Latitude - trackPoint.Latitude) < 0.1 && Math.Abs(this.Longitude - trackPoint.Longitude) < 0.1;
        }
        public bool MatchesLocation(GpxTrackPoint trackPoint1, GpxTrackPoint trackPoint2)
        {
            // This overload ignores the instance and compares only the two given points.
            return Math.Abs(trackPoint1.Latitude - trackPoint2.Latitude) < 0.1 && Math.Abs(trackPoint1.Longitude - trackPoint2.Longitude) < 0.1;
        }
        public bool TryAddTrackPoint(GpxTrackPoint trackPoint)
        {
            // A point outside the tolerance leaves the break unchanged and returns the current
            // IsValid.
            if(MatchesLocation(trackPoint))
            {
                if(End.HasValue == false)
                {
                    // The first time that differs from Start closes the break; a time equal to
                    // Start falls through the tick comparisons below and changes nothing.
                    if(Start.Equals(trackPoint.Time) == false)
                    {
                        End = trackPoint.Time.Value;
                        IsValid = true;
                        return IsValid;
                    }
                }
                // A later time becomes the new End; an earlier time moves the old Start into End,
                // replacing the previous End, and becomes the new Start.
                if(Start.Value.Ticks < trackPoint.Time.Value.Ticks)
                {
                    End = trackPoint.Time.Value;
                    IsValid = true;
                }
                else if(Start.Value.Ticks > trackPoint.Time.Value.Ticks)
                {
                    End = Start;
                    Start = trackPoint.Time.Value;
                    IsValid = true;
                }
            }
            return IsValid;
        }
        public override string ToString()
        {
            // Start.Value throws when Start is unset, while an unset End prints as empty.
            return $"Start: {Start.Value.ToShortTimeString()} End: {End?.ToShortTimeString()} Duration: {TotalMinutes}  Elevation: {Elevation} Logitude: {Longitude} Latitude: {Latitude}";
        }
    }
}
