/*
 * Represents one leg of a calculated route. FromSegment sums great-circle distances from the start
 * user point, through the leg's shape points, to the end user point. It takes the times from the
 * user points when both are set, and otherwise estimates the time at 50 km/h. Each observable
 * field raises a change for DisplayText, and some also raise one for Name. DisplayText combines
 * the label, the distance in the current unit, the formatted duration, the start-end times and the
 * pause. A unit change resets DistanceUnit and refreshes every binding.
 */
using System.Text;

using CommunityToolkit.Mvvm.ComponentModel;

using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;


namespace DorsaTia.App.ViewModels.RouteEditor;

/// <summary>
/// Per-leg view-model. Holds the intermediate "shape" points of the leg plus
/// the leg's resulting distance/duration/start/end.
/// </summary>
public partial class CalculatedRouteViewModel : ViewModelBase, IEinheitenAbhaengig
{
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(Name))]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private int _index;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(Name))]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private int _totalCount;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private double _distanceKm;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private TimeSpan _drivingTime;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private DateTime? _start;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private DateTime? _end;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private int? _pauseInMinutes;

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DisplayText))]
  private string? _distanceUnit = "km";

  void IEinheitenAbhaengig.EinheitGeaendert()
  {
    DistanceUnit = Einheiten.DistanzEinheit;
    // An empty property name signals that all properties changed, so bindings re-read values such
    // as the Einheiten time format, not just the unit.
    OnPropertyChanged(string.Empty);
  }

  /// <summary>
  /// Builds a leg from start (the entry user point), the slice of CalculatedWithIndex points belonging to this leg,
  /// and end (the next user point). DistanceKm is summed from haversine between consecutive points; Start/End
  /// are taken from the user points when available.
  /// </summary>
  public static CalculatedRouteViewModel FromSegment(
      GpxRoutePoint startUserPoint,
      List<GpxRoutePoint> segmentPoints,
      GpxRoutePoint endUserPoint,
      int index,
      int totalCount,
      string distanceUnit = "km")
  {
    var vm = new CalculatedRouteViewModel
    {
      Index = index,
      TotalCount = totalCount,
      DistanceUnit = distanceUnit,
    };
    vm.SegmentPoints.AddRange(segmentPoints);

    // The distance chain runs start, then each segment point, then end; with an empty segment list
    // it is just the start-to-end distance.
    double meters = 0;
    var prev = startUserPoint;
    foreach (var p in segmentPoints)
    {
      meters += HaversineMeters(prev.Latitude, prev.Longitude, p.Latitude, p.Longitude);
      prev = p;
    }
    meters += HaversineMeters(prev.Latitude, prev.Longitude, endUserPoint.Latitude, endUserPoint.Longitude);
    vm.DistanceKm = meters / 1000.0;

    // Both times are needed; otherwise Start and End stay null, DisplayText omits the time range,
    // and the duration is estimated (25 km gives 0.5 h).
    if (startUserPoint.Time is { } s && endUserPoint.Time is { } e)
    {
      vm.Start = s;
      vm.End = e;
      vm.DrivingTime = e - s;
    }
    else
    {
      // Fallback: 50 km/h.
      vm.DrivingTime = TimeSpan.FromHours(vm.DistanceKm / 50.0);
    }

    return vm;
  }

  private static double HaversineMeters(double lat1, double lon1, double lat2, double lon2)
  {
    // R is the mean Earth radius in meters; Math.Min keeps rounding from pushing the Asin argument
    // above 1, which would yield NaN.
    const double R = 6371000.0;
    double dLat = (lat2 - lat1) * Math.PI / 180.0;
    double dLon = (lon2 - lon1) * Math.PI / 180.0;
    double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
               Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) *
               Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
    return R * 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
  }

  public static string FormatDuration(TimeSpan span)
  {
    // A zero span gives an empty string, so DisplayText shows no duration.
    if (span.TotalMilliseconds == 0)
      return string.Empty;

    // Under a minute, the raw TotalSeconds is printed, which may include a fraction, e.g. "45.5
    // sec".
    if (span.TotalDays < 1 && span.TotalHours < 1 && span.TotalMinutes < 1)
      return $"{span.TotalSeconds} sec";
    // Under an hour, only whole minutes are shown, e.g. 42:30 gives "42" plus the localized
    // minutes word.
    if (span.Days < 1 && span.Hours < 1)
      return $"{span.Minutes} {Loc.Instance["Ed_Minutes"]}";

    // For example, 1 day 2 h 5 min gives "1 <day> 02:05", and 3 h 7 min gives "03:07".
    StringBuilder sb = new();
    if (span.Days == 1)
      sb.Append($"{span.Days} {Loc.Instance["Ed_Day"]} ");
    else if (span.Days >= 2)
      sb.Append($"{span.Days} {Loc.Instance["Ed_Days"]} ");

    sb.Append($"{span.Hours:00}:{span.Minutes:00}");
    return sb.ToString();
  }

  /// <summary>1-based leg label, e.g. "1/3". Empty when TotalCount is zero or less.</summary>
  public string Name => TotalCount <= 0 ? string.Empty : $"{Index + 1}/{TotalCount}";

  /// <summary>
  /// Filled only by FromSegment, which copies the caller's slice.
  /// </summary>
  public List<GpxRoutePoint> SegmentPoints { get; } = [];

  public string DisplayText
  {
    get
    {
      var routeName = string.IsNullOrEmpty(Name) ? string.Empty : Name + " - ";
      var pause = PauseInMinutes is > 0 ? $" +{PauseInMinutes} min" : string.Empty;

      // DistanceKm always stays in kilometers; it is converted only here for display.
      var km = Einheiten.DistanzWert(DistanceKm, Einheiten.IstMeilen(DistanceUnit));
      var routeKmDur = $"{km:0.##} {DistanceUnit} {FormatDuration(DrivingTime)}";
      // Legs under 1 km, or legs without both times, drop the start-end clock range.
      if (DistanceKm < 1 || Start is null || End is null)
        return routeName + routeKmDur + pause;

      return $"{routeName}{routeKmDur} {Einheiten.Zeit(Start.Value)}-{Einheiten.Zeit(End.Value)}{pause}";
    }
  }
}
