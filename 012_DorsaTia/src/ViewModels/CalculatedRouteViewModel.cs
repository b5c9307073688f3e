/*
 * Wraps a GPX route for display and editing. CalculatedRouteViewModel holds the route and, when it
 * is built, fills in missing point time stamps and duration. It then passes the route's property
 * changes on as notifications for its own pass-through and display-text properties, and setting
 * PauseInMinutes pushes the pause into the route and raises a full refresh. The Validate and
 * UpdateTimeStamps methods rewrite point times from distance, profile speed or a start-to-end
 * span. CalculatedRouteAbstract captures distance, point count and end points so that two routes
 * can be compared with Matches.
 */
#region Using Directives

using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;

#endregion

namespace DorsaTia.ViewModels;

public class CalculatedRouteAbstract
{
	#region Public Properties

	public string Name { get; }

	public double Distance { get; }

	public int Points { get; }

	public Location Start { get; }

	public Location End { get; }

	#endregion

	#region Constructor

	public CalculatedRouteAbstract(string name, double distance, int points, Location start, Location end)
	{
		Name = name;
		Distance = distance;
		Points = points;
		Start = start.Clone();
		End = end.Clone();
	}

	#endregion

	#region Public Methods

	public override string ToString()
	{
		// The name is left out of this text.
		return $"{Distance}, {Points}, {Start.ToFormattedString()}, {End.ToFormattedString()}";
	}

	/// <summary>
	/// Distances are compared after rounding to two decimals, so 12.344 and 12.341 both become
	/// 12.34 and match; point counts must be equal and both end points must pass IsMatch, while
	/// Name is not compared.
	/// </summary>
	public bool Matches(CalculatedRouteAbstract other)
	{
		return
			Math.Round(Distance, 2) == Math.Round(other.Distance, 2) &&
			Points == other.Points &&
			Start.IsMatch(other.Start) &&
			End.IsMatch(other.End);
	}

	#endregion
}

public class CalculatedRouteViewModel : ViewModelBase
{
	/// <summary>
	/// Backing field for PauseInMinutes; null means no pause was set.
	/// </summary>
	private int? pauseInMinutes;

	#region Public Properties

	/// <summary>
	/// A new GUID is generated for each instance, so a clone gets a different value.
	/// </summary>
	public string? GUID { get; } = Guid.NewGuid().ToString();

	public string? Name { get; private set; }

	public Color Color { get; }

	public double TotalDistance { get; private set; }

	/// <summary>
	/// Recomputes from the current points with GetTotalDistance and raises no change notification
	/// of its own.
	/// </summary>
	internal void UpdateTotalDistance()
	{
		TotalDistance = RoutePoints.GetTotalDistance();
	}

	internal void SetName(string name)
	{
		Name = name;
	}

	public GpxRouteEx? Route { get; }

	public GpxPointCollection<GpxRoutePoint>? RoutePoints => Route?.RoutePoints;

	/// <summary>
	/// A route needs at least two points to be usable; fewer points, or a missing route or point
	/// collection, makes it invalid.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return Route != null && Route.RoutePoints != null && Route.RoutePoints.Count >= 2;
		}
	}

	#endregion

	#region Constructor

	public CalculatedRouteViewModel(GpxRouteEx route, string name, Color color)
	{
		Name = name;
		Color = color;
		Route = route;
		// Subscribing lets Route_PropertyChanged pass route changes on as this view model's
		// notifications.
		Route.PropertyChanged += Route_PropertyChanged;
		UpdateTotalDistance();
		// For a route measured in miles the computed distance is divided by 1.60934, so 16.0934
		// becomes 10.
		if (route.DistanceUnit == GpxDistanceUnit.Miles)
		{
			TotalDistance /= 1.60934;
		}

		// Time stamps are filled only when the route has a start and at least one point lacks a
		// time; then every point is overwritten, not just the missing ones.
		if (route.Start.HasValue)
		{
			if (route.RoutePoints.Any(p => !p.Time.HasValue))
			{
				double secondsPerPoint = 5;
				DateTime timeStamp = route.Start.Value;
				if (route.End.HasValue)
				{
					// With an end, the span is divided by the point count: a 100-second span over
					// 10 points gives 10 seconds per point, so the last point lands at start plus
					// 90 seconds; without an end, 5 seconds per point is used.
					secondsPerPoint = (route.End.Value - route.Start.Value).TotalSeconds / Route.RoutePoints.Count;
				}
				foreach (GpxRoutePoint point in route.RoutePoints)
				{
					point.Time = timeStamp;
					timeStamp = timeStamp.AddSeconds(secondsPerPoint);
				}
			}
		}

		// A missing or zero duration is derived from the first and last points that carry a time;
		// if no point has one, the duration stays as it was.
		if (!route.Duration.HasValue || route.Duration.Value.TotalSeconds == 0)
		{
			var first = route.RoutePoints.FirstOrDefault(p => p.Time.HasValue);
			var last = route.RoutePoints.LastOrDefault(p => p.Time.HasValue);
			if (first != null && last != null)
			{
				route.Duration = last.Time - first.Time;
			}
		}
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// Each route property change is turned into the names of this view model's dependent
	/// properties, with DisplayText raised for all of them; a route Distance change is reported as
	/// TotalDistance.
	/// </summary>
	private void Route_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "Start")
		{
			OnPropertyChanged("Start");
			OnPropertyChanged("StartDisplayText");
			OnPropertyChanged("DisplayText");
		}
		if (e.PropertyName == "Duration")
		{
			OnPropertyChanged("Duration");
			OnPropertyChanged("DurationDisplayText");
			OnPropertyChanged("DrivingTime");
			OnPropertyChanged("DisplayText");
		}
		if (e.PropertyName == "DurationWithTraffic")
		{
			OnPropertyChanged("DurationWithTraffic");
			OnPropertyChanged("DurationWithTrafficDisplayText");
			OnPropertyChanged("DisplayText");
		}
		if (e.PropertyName == "End")
		{
			OnPropertyChanged("End");
			OnPropertyChanged("EndDisplayText");
			OnPropertyChanged("DisplayText");
		}
		if (e.PropertyName == "Distance")
		{
			OnPropertyChanged("TotalDistance");
			OnPropertyChanged("DisplayText");
		}
	}

	#endregion

	/// <summary>
	/// Catches the PauseInMinutes notification raised by its setter: the route receives the pause,
	/// with null stored as 0, and Refresh raises the dependent notifications before the base
	/// notification for PauseInMinutes itself.
	/// </summary>
	public override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		if (propertyName == "PauseInMinutes")
		{
			Route!.PauseInMinutes = PauseInMinutes ?? 0;
			Refresh();
		}

		base.OnPropertyChanged(propertyName);
	}

	#region Public Methods

	/// <summary>
	/// Built fresh on each read from the name, the stored TotalDistance and the first and last
	/// points; null when fewer than two points exist.
	/// </summary>
	public CalculatedRouteAbstract? RouteAbstract
	{
		get
		{
			if (RoutePoints == null || RoutePoints.Count < 2) return null;
			return new CalculatedRouteAbstract(Name!, TotalDistance, RoutePoints.Count, RoutePoints.First().GetLocation(), RoutePoints.Last().GetLocation());
		}
	}

	public TimeSpan? CalculateDuration()
	{
		if (RoutePoints == null || RoutePoints.Count < 2) return null;
		// Span from the first point's time to the last point's time; both points must carry a
		// time.
		return RoutePoints.Last().Time!.Value - RoutePoints.First().Time!.Value;
	}

	public int? PauseInMinutes
	{
		get => pauseInMinutes;
		set => SetProperty(ref pauseInMinutes, value);
	}

	public DateTime? Start => Route?.Start;

	public string? StartDisplayText => Route?.StartDisplayText;

	public DateTime? End => Route?.End;

	public string? EndDisplayText => Route?.EndDisplayText;

	public TimeSpan? Duration => Route?.Duration;

	public TimeSpan? DurationWithPause => Route?.DurationWithPause;

	public string? DurationDisplayText => Route?.DurationDisplayText;

	public TimeSpan? DurationWithTraffic => Route?.DurationWithTraffic;

	public TimeSpan? DurationWithTrafficWithPause => Route?.DurationWithTrafficWithPause;

	public string? DurationWithTrafficDisplayText => Route?.DurationWithTrafficDisplayText;

	/// <summary>
	/// Prefers the traffic-aware duration over the plain one, and is empty when neither is set.
	/// </summary>
	public string DrivingTime
	{
		get
		{
			if (DurationWithTraffic != null)
			{
				return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(DurationWithTraffic.Value, false);
			}

			if (Duration != null)
			{
				return TimeCalculationsHelper.GetDisplayTextFromTimeSpan(Duration.Value, false);
			}

			return string.Empty;
		}
	}

	/// <summary>
	/// Averages only the points that have a speed; null when the route or its points are absent or
	/// no point has a speed.
	/// </summary>
	public double? AverageSpeed
	{
		get
		{
			if (Route != null && Route.RoutePoints != null)
			{
				if (Route.RoutePoints.Any(p => p.Speed != null))
				{
					return Route.RoutePoints.Where(p => p.Speed != null).Select(p => p.Speed!.Value).Average();
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Built from name, distance with up to two decimals, routing unit and driving time, with a "
	/// +N min" suffix only for a positive pause; any exception is traced and the text becomes null.
	/// </summary>
	public string? DisplayText
	{
		get
		{
			try
			{
				string pause = string.Empty;
				if (PauseInMinutes.HasValue)
				{
					if (PauseInMinutes.Value > 0)
					{
						pause = $" +{PauseInMinutes} min";
					}
				}
				// Below one distance unit, or without both start and end, the time range is left
				// out.
				if (TotalDistance < 1 || !Start.HasValue || !End.HasValue)
				{
					return $"{Name} - {TotalDistance:0.##} {Settings.Default.RoutingUnit} {DrivingTime}{pause}";
				}

				if (MainViewModel.Current.CurrentRoute != null)
				{
					var start = Route.Start;
					var end = Route.End;
					if (start.HasValue && end.HasValue)
					{
						// When the main view model's current route reports pause time for this
						// segment, start and end are shifted by it: with 900 seconds, a 10:00 to
						// 11:00 segment shows 10:15 to 11:15.
						var totalPauseInSeconds = MainViewModel.Current.CurrentRoute.GetTotalPauseTimeInSeconds(this);
						if (totalPauseInSeconds > 0)
						{
							var s = start.Value.AddSeconds(totalPauseInSeconds).ToShortTimeString();
							var e = end.Value.AddSeconds(totalPauseInSeconds).ToShortTimeString();
							return $"{Name} - {TotalDistance:0.##} {Settings.Default.RoutingUnit} {DrivingTime} {s}-{e}{pause}";
						}
					}
				}
				return $"{Name} - {TotalDistance:0.##} {Settings.Default.RoutingUnit} {DrivingTime} {StartDisplayText}-{EndDisplayText}{pause}";
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"CalculatedRouteViewModel.DisplayText failed: {ex}", "Error");
			}
			return null;
		}
	}

	/// <summary>
	/// Raises notifications so bindings re-read the pass-through and display properties from the
	/// route; PauseInMinutes is not included, so OnPropertyChanged does not call back into Refresh.
	/// </summary>
	public void Refresh()
	{
		OnPropertyChanged("Start");
		OnPropertyChanged("End");
		OnPropertyChanged("Duration");
		OnPropertyChanged("DurationWithTraffic");
		OnPropertyChanged("TotalDistance");
		OnPropertyChanged("StartDisplayText");
		OnPropertyChanged("EndDisplayText");
		OnPropertyChanged("DurationWithTrafficDisplayText");
		OnPropertyChanged("DrivingTime");
		OnPropertyChanged("DisplayText");
	}

	/// <summary>
	/// Spreads the route's duration over the route points in proportion to the distance between them,
	/// or clears the time stamps when the route has no usable start, end, duration or distance
	/// </summary>
	public void Validate()
	{
		// Each point's time is the previous time plus the duration's share for its leg: with a
		// 60-minute duration over 30 distance units, a 10-unit leg adds 20 minutes.
		if (RoutePoints.Count >= 2 && Start != null && End != null && Duration != null && TotalDistance > 0)
		{
			GpxRoutePoint previous = RoutePoints.First();
			previous.Time = Start!.Value;
			foreach (var point in RoutePoints.Skip(1))
			{
				double distanceFraction = point.GetDistanceFrom(previous) / TotalDistance;
				double fractionMilliseconds = Duration.Value.TotalMilliseconds * distanceFraction;
				point.Time = previous.Time!.Value.AddMilliseconds(fractionMilliseconds);
				previous = point;
			}
		}
		else
		{
			foreach (var point in RoutePoints)
			{
				point.Time = null;
			}
		}
	}

	/// <summary>
	/// Sets the time stamps and speeds of the route points from the profile's average driving speed,
	/// removes points without distance to the previous one, or clears the time stamps when the route has no usable start or distance
	/// </summary>
	public void Validate(RoutingProfileViewModel routingProfile)
	{
		if (RoutePoints.Count >= 2 && Start != null && TotalDistance > 0)
		{
			// A positive profile speed comes first, then the application default, then 50 as the
			// last fallback.
			var averageSpeed = (routingProfile.RoutingAverageDrivingSpeed != null && routingProfile.RoutingAverageDrivingSpeed > 0) ? routingProfile.RoutingAverageDrivingSpeed.Value : Settings.Default.AverageDrivingSpeed;
			if (averageSpeed <= 0) averageSpeed = 50;

			GpxRoutePoint previous = RoutePoints.First();
			previous.Time = Start!.Value;

			// Looping over a copy lets zero-distance points be removed from RoutePoints during the
			// loop; a removed point leaves previous unchanged, so the next leg is measured from
			// the last kept point.
			foreach (var point in RoutePoints.ToList().Skip(1))
			{
				point.Speed = averageSpeed;

				var distance = point.GetDistanceFrom(previous);
				if (distance == 0)
				{
					RoutePoints.Remove(point);
				}
				else
				{
					// Distance divided by speed gives hours: 25 units at 50 per hour adds 30
					// minutes to the previous time.
					double durationHours = distance / averageSpeed;
					point.Time = previous.Time!.Value.AddHours(durationHours);
					point.DistanceFromPrevious = distance;
					previous = point;
				}
			}
		}
		else
		{
			foreach (var point in RoutePoints)
			{
				point.Time = null;
			}
		}
	}

	/// <summary>
	/// Renames and retimes every point evenly from start, but only when both start and end are
	/// given and some point already has a time; points are named name.0, name.1 and so on.
	/// </summary>
	public void UpdateTimeStamps(string name, DateTime? start, DateTime? end)
	{
		if (start.HasValue && end.HasValue)
		{
			if (Route.RoutePoints.Any(p => p.Time != null))
			{
				var points = Route.RoutePoints.Count;
				// Both the span and the step per point are floored to whole milliseconds: 1000 ms
				// over 3 points gives 333 ms steps, so the last point sits at start plus 666 ms.
				double totalMilliseconds = Math.Floor((end.Value - start.Value).TotalMilliseconds);
				double fractionMilliseconds = Math.Floor(totalMilliseconds / points);
				DateTime timeStamp = start.Value;
				var p = 0;
				foreach (GpxRoutePoint point in Route.RoutePoints)
				{
					point.Name = $"{name}.{p++}";
					point.Time = timeStamp;
					timeStamp = timeStamp.AddMilliseconds(fractionMilliseconds);
				}
			}
		}
	}

	/// <summary>
	/// Reverses in place by copying the points out, clearing the collection and adding them back,
	/// so the same point objects stay in the route; with fewer than two points the route is left as
	/// it is.
	/// </summary>
	public void Reverse()
	{
		if (Route == null || Route.RoutePoints == null || Route.RoutePoints.Count < 2) return;

		List<GpxRoutePoint> points = [];
		points.AddRange(Enumerable.Reverse(Route.RoutePoints));

		Route.RoutePoints.Clear();
		foreach (GpxRoutePoint point in points)
		{
			Route.RoutePoints.Add(point);
		}
	}

	/// <summary>
	/// Builds a new view model over the route's clone, which reruns the constructor's distance,
	/// time-stamp and duration steps; any failure is traced and yields null.
	/// </summary>
	public CalculatedRouteViewModel? Clone()
	{
		try
		{
			return new CalculatedRouteViewModel(Route!.Clone(), Name!, Color);
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"CalculatedRouteViewModel.Clone failed: {ex}", "Error");
		}
		return null;
	}

	public bool HasWarnings => Route?.Warnings?.IsNullOrEmpty() == false;

	/// <summary>
	/// Turns each route warning into a WarningViewModel tied to the given point, copying origin and
	/// destination coordinates into new GpxPoint objects when present; the list is empty when there
	/// are no warnings.
	/// </summary>
	public List<WarningViewModel> GetWarnings(EditGpxRoutePointViewModel routePoint)
	{
		List<WarningViewModel> results = [];
		if (Route?.Warnings != null && !Route.Warnings.IsNullOrEmpty())
		{
			foreach (var w in Route.Warnings)
			{
				GpxPoint? origin = w.OriginCoordinate == null ? null : new GpxPoint() { Latitude = w.OriginCoordinate.Latitude, Longitude = w.OriginCoordinate.Longitude };
				GpxPoint? to = w.ToCoordinate == null ? null : new GpxPoint() { Latitude = w.ToCoordinate.Latitude, Longitude = w.ToCoordinate.Longitude };
				results.Add(new WarningViewModel() { RoutePoint = routePoint, Text = w.Text, Severity = w.Severity, WarningType = w.WarningType, Origin = origin, To = to });
			}
		}
		return results;
	}

	/// <summary>
	/// Compares the two routes' abstracts; a null other gives false, and any exception is traced
	/// and also gives false.
	/// </summary>
	public bool Matches(CalculatedRouteViewModel? other)
	{
		try
		{
			if (other == null) return false;
			if (RouteAbstract.Matches(other.RouteAbstract)) return true;
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"CalculatedRouteViewModel.Matches {ex}", "Error");
		}
		return false;
	}

	#endregion
}
