/*
 * Extends a GPX route with timing, distance, pause and itinerary data, and raises PropertyChanged
 * so that bound views refresh. Setters for Start, End, Duration, DurationWithTraffic and
 * PauseInMinutes also notify the computed values that depend on them, such as the with-pause sums
 * and the display texts. Constructors build a route either from pipe-separated "Key=" text or from
 * explicit seconds. The seconds-based constructors fill Start and End through CalculateStartStop,
 * which reads Duration and DurationWithTraffic, so those must be assigned first. Clone, Append,
 * distance accumulation and index numbering all work on the inherited RoutePoints list.
 */
using DorsaTia.Core.Helpers;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace DorsaTia.Core.Gpx;

public class GpxRouteEx : GpxRoute, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// CallerMemberName fills in the name only when it is omitted; the setters pass names
    /// explicitly so that derived read-only properties can be notified too.
    /// </summary>
    public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    private DateTime? start;
    /// <summary>
    /// When the journey starts
    /// </summary>
    public DateTime? Start
    {
        get => start;
        set
        {
            start = value;
            OnPropertyChanged(nameof(Start));
            // StartDisplayText has no setter of its own, so this is the only place its change is
            // announced.
            OnPropertyChanged(nameof(StartDisplayText));
        }
    }

    private DateTime? end;
    /// <summary>
    /// When the journey ends
    /// </summary>
    public DateTime? End
    {
        get => end;
        set
        {
            end = value;
            OnPropertyChanged(nameof(End));
            OnPropertyChanged(nameof(EndDisplayText));
        }
    }

    /// <summary>
    /// How long the route is in units
    /// </summary>
    public double? Distance { get; set; }
    
    /// <summary>
    /// How many curves there are on this route
    /// </summary>
    public double? Curves { get; set; }

    /// <summary>
    /// Unit of Distance (e.g. km or mi)
    /// </summary>
    public GpxDistanceUnit? DistanceUnit { get; set; }

    /// <summary>
    /// Kind of time the route's times are given in
    /// </summary>
    public GpxTimeType? TimeType { get; set; }

    private TimeSpan? duration;
    /// <summary>
    /// If this is a route, how long does it take? (end time - start time)
    /// </summary>
    public TimeSpan? Duration
    {
        get
        {
            try
            {
                // A stored value of null or zero counts as unset. In that case the value is
                // derived from the times of the first and last route points and cached in the
                // field without a notification. For example, points timed 10:00 and 10:45 give
                // 00:45:00.
                if (duration == null || duration?.TotalSeconds == 0)
                {
                    if (RoutePoints != null)
                    {
                        // Any timed point lets this branch run, but a value is produced only when
                        // both the first and the last point carry a time.
                        if (RoutePoints.Any(p => p.Time.HasValue))
                        {
                            DateTime? st = RoutePoints.ToList().First().Time;
                            DateTime? et = RoutePoints.ToList().Last().Time;
                            if(st.HasValue && et.HasValue)
                                duration = (et - st);
                        }
                    }
                }
                if(duration != null)
                    return TimeSpan.FromTicks(duration.Value.Ticks);
            }
            catch(Exception e)
            {
                // On any exception the error is traced and the stored field, which may be null, is
                // returned.
                Trace.WriteLine($"GpxRouteEx.Duration.Get failed: {e}", "Error");
            }

            return duration;
        }
        set
        {
            duration = value;
            OnPropertyChanged(nameof(Duration));
            OnPropertyChanged(nameof(DurationWithPause));
            OnPropertyChanged(nameof(DurationDisplayText));
        }
    }

    private TimeSpan? durationWithTraffic;
    /// <summary>
    /// If this is a route, how long does it take? (end time - start time)
    /// </summary>
    public TimeSpan? DurationWithTraffic
    {
        get
        {
            // When unset, this falls back to the duration field as it currently stands, not the
            // Duration getter, so the route-point fallback is not applied here. The copy is cached
            // without notifying.
            if (durationWithTraffic == null && duration == null)
                return null;
            
            if (durationWithTraffic == null && duration != null)
                durationWithTraffic = duration;

            return durationWithTraffic;
        }
        set
        {
            durationWithTraffic = value;

            OnPropertyChanged(nameof(DurationWithTraffic));
            OnPropertyChanged(nameof(DurationWithTrafficWithPause));
            OnPropertyChanged(nameof(DurationWithTrafficDisplayText));
        }
    }

    /// <summary>
    /// The duration of the route plus any pause/stop
    /// </summary>
    public TimeSpan? DurationWithPause
    {
        get
        {
            TimeSpan? tmp = Duration;
            // This is null when Duration is null, and Pause is added only when PauseInMinutes is
            // set. For example, 00:45:00 plus 15 minutes gives 01:00:00.
            return tmp == null ? null : PauseInMinutes == null ? tmp.Value :  tmp + Pause;
        }
    }

    /// <summary>
    /// The duration of the route plus any pause/stop
    /// </summary>
    public TimeSpan? DurationWithTrafficWithPause
    {
        get
        {
            TimeSpan? tmp = DurationWithTraffic;
            return tmp == null ? null : PauseInMinutes == null ? tmp.Value : tmp + Pause;
        }
    }

    private int? pauseInMinutes;

    /// <summary>
    /// if this is a route, how long is the pause between duration and durationWithTraffic and route start/stop?
    /// </summary>
    public int? PauseInMinutes
    {
        get => pauseInMinutes;
        set
        {
            pauseInMinutes = value;
            // The pause-dependent values and their display texts are notified along with
            // PauseInMinutes.
            OnPropertyChanged(nameof(PauseInMinutes));
            OnPropertyChanged(nameof(Pause));
            OnPropertyChanged(nameof(DurationWithPause));
            OnPropertyChanged(nameof(DurationWithTrafficWithPause));
            OnPropertyChanged(nameof(DurationDisplayText));
            OnPropertyChanged(nameof(DurationWithTrafficDisplayText));
        }
    }

    /// <summary>
    /// Converts whole minutes to a TimeSpan; for example, 90 becomes 01:30:00.
    /// </summary>
    public TimeSpan? Pause => PauseInMinutes == null ? null : TimeSpan.FromMinutes(PauseInMinutes.Value);

    private string itineraryItemsBase64;
    public string ItineraryItemsBase64
    {
        get => itineraryItemsBase64;
        set
        {
            // Unlike the other setters, this notifies only on an actual change.
            if (itineraryItemsBase64 != value)
            {
                itineraryItemsBase64 = value;
                OnPropertyChanged(nameof(ItineraryItemsBase64));
            }
        }
    }
    
    public GpxRouteEx(string csvValues)
    {
        // Null or empty input returns with every value unset, including DistanceUnit, because the
        // kilometre default below is never reached.
        if (string.IsNullOrEmpty(csvValues))
            return;

        Name = CSVHelper.TryGetString("Name=", csvValues, new[] { '|' });
        Start = CSVHelper.TryGetDateTime("Start=", csvValues, new[] { '|' });
        End = CSVHelper.TryGetDateTime("End=", csvValues, new[] { '|' });

        Duration = CSVHelper.TryGetTimeSpan("Duration=", csvValues, new[] { '|' });
        DurationWithTraffic = CSVHelper.TryGetTimeSpan("DurationWithTraffic=", csvValues, new[] { '|' });
        
        Distance = CSVHelper.TryGetDouble("Distance=", csvValues, new[] { '|' });
        DistanceUnit = CSVHelper.TryGetGpxDistanceUnit("DistanceUnit=", csvValues, new[] { '|' });
        
        string timeTypeStr = CSVHelper.TryGetString("TimeType=", csvValues, new[] { '|' });
        if (!string.IsNullOrEmpty(timeTypeStr))
        {
            // Enum.Parse matches the name case-sensitively and throws on an unknown name; that
            // exception leaves the constructor.
            TimeType = (GpxTimeType)Enum.Parse(typeof(GpxTimeType), timeTypeStr);
        }

        // fix missing data
        if (DurationWithTraffic == null)
        {
            // When only one of the two durations was given, it is copied to the other. When both
            // are missing, both stay null.
            DurationWithTraffic = Duration;
        }
        else if (Duration == null)
            Duration = DurationWithTraffic;

        if (DistanceUnit == null)
            DistanceUnit = GpxDistanceUnit.Kilometres;
    }

    /// <summary>
    /// creates a empty route
    /// </summary>
    /// <param name="distanceUnit"></param>
    /// <param name="time"></param>
    /// <param name="timeType"></param>
    /// <param name="duration"></param>
    /// <param name="durationWithTraffic"></param>
    public GpxRouteEx(string distanceUnit, DateTime? time, GpxTimeType timeType = GpxTimeType.Undefined, double? duration = null, double? durationWithTraffic = null)
    {
        // A null value or one at double.MaxValue or above becomes a zero TimeSpan, which the
        // Duration getter and CalculateStartStop treat as unset. Otherwise the value is read as
        // seconds, so 2700 becomes 00:45:00.
        Duration = duration == null || duration >= double.MaxValue ? new TimeSpan() : TimeSpan.FromSeconds(duration.Value);
        DurationWithTraffic = durationWithTraffic == null || durationWithTraffic == null || durationWithTraffic >= double.MaxValue ? new TimeSpan() : TimeSpan.FromSeconds(durationWithTraffic.Value);

        TimeType = timeType;
        // This call must follow the duration assignments because it reads both of them to compute
        // End.
        CalculateStartStop(time, timeType);

        // Only the exact string "mi" selects miles; anything else, including null, gives
        // kilometres.
        if (distanceUnit == "mi")
        {
            DistanceUnit = GpxDistanceUnit.Miles;
        }
        else
        {
            DistanceUnit = GpxDistanceUnit.Kilometres;
        }
    }

    public GpxRouteEx(List<GpxRoutePoint> routePoints, string distanceUnit, DateTime? time, GpxTimeType timeType, double? duration, double? durationWithTraffic)
    {
        // Points are cloned in before the durations are set. If duration is null, the resulting
        // zero Duration makes the getter derive the value from the points' first and last times.
        foreach (var routePoint in routePoints)
        {
            RoutePoints.Add(routePoint.Clone());   
        }

        Duration = duration == null || duration >= double.MaxValue ? new TimeSpan() : TimeSpan.FromSeconds(duration.Value);
        DurationWithTraffic = durationWithTraffic == null || durationWithTraffic >= double.MaxValue ? new TimeSpan() : TimeSpan.FromSeconds(durationWithTraffic.Value);

        CalculateStartStop(time, timeType);
        
        if (distanceUnit == "mi")
        {
            DistanceUnit = GpxDistanceUnit.Miles;
        }
        else
        {
            DistanceUnit = GpxDistanceUnit.Kilometres;
        }
    }

    private void CalculateStartStop(DateTime? time, GpxTimeType timeType)
    {
        
        // A zero Duration counts as unset, so the traffic duration is used when no plain duration
        // was given.
        if (time != null && Duration != null && Duration.Value.TotalSeconds != 0)
        {
            Start = time;
            // For example, a time of 08:00 with a Duration of 2700 seconds gives an End of 08:45.
            // When time is null, Start and End are left as they were.
            End = time.Value.AddSeconds(Duration.Value.TotalSeconds);
        }        
        else if (time != null && DurationWithTraffic != null)
        {
            Start = time;
            End = time.Value.AddSeconds(DurationWithTraffic.Value.TotalSeconds);
        }
    }
    
    /// <summary>
    /// Formats with the current culture's short time pattern, and gives an empty string when the
    /// value is unset.
    /// </summary>
    public string StartDisplayText => this.Start == null ? "" : Start.Value.ToShortTimeString();
    public string EndDisplayText => this.End == null ? "" : End.Value.ToShortTimeString();
    
    /// <summary>
    /// This text includes the pause and uses the default TimeSpan format, for example "01:00:00".
    /// </summary>
    public string DurationDisplayText => this.DurationWithPause == null ? "" : DurationWithPause.Value.ToString();
    public string DurationWithTrafficDisplayText => this.DurationWithTrafficWithPause == null ? "" : DurationWithTrafficWithPause.Value.ToString();
    
    public GpxRouteEx Clone()
    {
        try
        {
            // Name, Distance, PauseInMinutes and the other values are copied after construction.
            var tmp = new GpxRouteEx(DistanceUnit == GpxDistanceUnit.Miles ? "mi" : "km",
                Start,
                TimeType == null ? default(GpxTimeType) : TimeType.Value,
                Duration == null ? 0.0 : Duration.Value.TotalSeconds,
                DurationWithTraffic == null ? 0.0 : DurationWithTraffic.Value.TotalSeconds);

            tmp.Name = Name;
            tmp.Distance = Distance;
            tmp.Curves = Curves;
            tmp.PauseInMinutes = PauseInMinutes;
            tmp.ItineraryItemsBase64 = ItineraryItemsBase64;
            tmp.End = End;
            tmp.DisplayColorHex = DisplayColorHex;
            tmp.VehicleId = VehicleId;
            tmp.RoutingProfileId = RoutingProfileId;
            tmp.HashTags = HashTags;
            tmp.VideoId = VideoId;

            // Route points and warnings are added through their own Clone methods rather than by
            // sharing the list.
            foreach (var rp in RoutePoints)
                tmp.RoutePoints.Add(rp.Clone());

            foreach (var warning in Warnings)
                tmp.Warnings.Add(warning.Clone());

            return tmp;
        }
        catch(Exception e)
        {
            Trace.WriteLine($"GpxRouteEx.Clone failed: {e}", "Error");
        }

        // When any step throws, the error is traced and the caller receives null instead of a
        // partial copy.
        return null;
    }

    public void CalculateDistance()
    {
        // The guard is needed because CalculateDistanceFromStart calls First(), which throws on an
        // empty list. With no points, Distance becomes null.
        if (this.RoutePoints.Any())
            CalculateDistanceFromStart();
        Distance = this.RoutePoints.LastOrDefault()?.DistanceFromStart;
    }

    public void CalculateDistanceFromStart() 
    {
        double d = 0;
        // The first point is fixed at 0, and each later point stores the running sum of leg
        // distances.
        GpxRoutePoint lastRoutePoint = RoutePoints.First();
        lastRoutePoint.DistanceFromStart = 0;
        
        foreach (GpxRoutePoint routePoint in RoutePoints.Skip(1)) 
        {
            double oneDistance = routePoint.GetDistanceFrom(lastRoutePoint);
            if (oneDistance < 0)
            {
                // Negative leg distances are clamped to 0 so that the running total never
                // decreases. For example, legs of 1.2, -0.1 and 0.5 give 0, 1.2, 1.2 and 1.7.
                oneDistance = 0;
            }
            
            d += oneDistance;
            routePoint.DistanceFromStart = d;
            lastRoutePoint = routePoint;
        }
    }

    public void Append(GpxRouteEx other)
    {
        try
        {
            this.RoutePoints.AddRange(other.RoutePoints);

            // The lifted + operator makes the sum null if either side is null, for example
            // 00:30:00 plus null gives null. The getters are used, so values derived from
            // route-point times are included.
            Duration = Duration + other.Duration;
            DurationWithTraffic = DurationWithTraffic + other.DurationWithTraffic;
        }
        catch(Exception e)
        {
            Trace.WriteLine($"GpxRouteEx.Append failed: {e}", "Error");
        }
    }
    
    public void CreateRoutePointIndexes()
    {
        // Points are numbered 0 to n-1 in list order; a null or empty list is left untouched.
        if (RoutePoints?.Any() == true)
        {
            int cnt = 0;
            foreach (var routePoint in RoutePoints)
                routePoint.Index = cnt++;
        }
    }
}
