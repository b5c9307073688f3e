/*
 * Static helpers for GPX route points and map clicks: they build points from map locations, find
 * matching or nearest points, accumulate distance from the start, measure total and per-step
 * distances, and pick which route or track a click lies on. Coordinate lookups round latitude and
 * longitude to a number of decimals and, in the TryGetFirstMatchingRoutePoint overloads, loosen
 * that precision step by step until something matches. GetNearestRoutePoint for plain point lists,
 * and TryGetRange which builds on it, rely on DistanceFromStart, which CalculateDistanceFromStart
 * fills in for the whole list when any value is missing. FindMatchingRoute and FindMatchingTrack
 * filter candidates by header bounds, match at two decimals, and return the candidate whose
 * matched point lies closest to the click.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Helpers
{
	public class RoutePointHelper
	{
		/// <summary>
		/// Margin passed to the header-bounds check so that clicks just outside a route's or a
		/// track's bounds still count.
		/// </summary>
		private const double MapClickTolerance = 0.02;

		public static GpxRoutePoint NewGpxRoutePoint(string source, Location location)
		{
			return new GpxRoutePoint
			{
				Source = source,
				Latitude = location.Latitude,
				Longitude = location.Longitude
			};
		}

		/// <summary>
		/// Same as the overload above but leaves Source unset.
		/// </summary>
		public static GpxRoutePoint NewGpxRoutePoint(Location location)
		{
			return new GpxRoutePoint
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude
			};
		}

		/// <summary>
		/// A point counts as contained only when longitude, latitude and Time are all exactly
		/// equal, with no rounding. A null point, or a null or empty list, yields false rather than
		/// an exception.
		/// </summary>
		public static bool ContainsRoutePoint(GpxRoutePoint routePoint, List<GpxRoutePoint> routePoints)
		{
			if (routePoint == null || routePoints == null || routePoints.Count == 0)
			{
				return false;
			}
			return routePoints.Any(p =>
			{
				if (p.Longitude == routePoint.Longitude && p.Latitude == routePoint.Latitude)
				{
					if (p.Time == routePoint.Time)
					{
						return true;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Ranks the route's calculated points by distance to the given point and returns the first
		/// editable route point whose current calculated segment contains the closest one. Returns
		/// null when the route has no route points or no calculated points, or when no segment
		/// holds that point.
		/// </summary>
		public static EditGpxRoutePointViewModel GetNearestRoutePoint(EditGpxRoutePointViewModel routePoint, RouteViewModel route)
		{
			if (routePoint == null || route == null || !route.RoutePoints.Any() || !route.HasCalculatedPoints)
			{
				return null;
			}
			List<GpxRoutePoint> candidates = route.CalculatedPoints.OrderBy(p => p.GetDistanceFrom(routePoint.RoutePoint)).ToList();
			if (candidates != null && candidates.Any())
			{
				return route.RoutePoints.FirstOrDefault(p => p.CurrentCalculatedRoute.RoutePoints.Contains(candidates.First()));
			}
			return null;
		}

		public static EditGpxRoutePointViewModel GetNearestRoutePoint(Location location, RouteViewModel route)
		{
			if (location == null || route == null || !route.RoutePoints.Any())
			{
				return null;
			}
			// Entries without a RoutePoint are skipped; the full list is sorted only to take its
			// first element.
			List<EditGpxRoutePointViewModel> candidates = route.RoutePoints.Where(p => p.RoutePoint != null).OrderBy(p => p.GetDistanceFrom(location)).ToList();
			if (candidates != null && candidates.Any())
			{
				return candidates.First();
			}
			return null;
		}

		public static GpxRoutePoint GetNearestRoutePoint(List<GpxRoutePoint> points, GpxRoutePoint other)
		{
			if (other == null || points == null || !points.Any())
			{
				return null;
			}
			// If even one point lacks DistanceFromStart, the whole list is renumbered, overwriting
			// any existing values.
			if (points.Any(p => !p.DistanceFromStart.HasValue))
			{
				CalculateDistanceFromStart(points);
			}
			// Only points at or beyond the other point's distance qualify, so the result is the
			// next point along the line, not the closest overall. For distances 0, 100 and 250 and
			// other at 120, the point at 250 is returned. If other has no DistanceFromStart, the
			// lifted >= comparison is false for every point and null results.
			List<GpxRoutePoint> candidates = points.Where(p => p.DistanceFromStart >= other.DistanceFromStart).OrderBy(p => Math.Abs(p.DistanceFromStart.Value - other.DistanceFromStart.Value)).ToList();
			if (candidates != null && candidates.Any())
			{
				return candidates.First();
			}
			return null;
		}

		/// <summary>
		/// With calculated segments, all their points are numbered as one continuous line. Each
		/// route point with a segment takes the distance of its segment's first point, and the last
		/// route point takes the last known distance of the final segment. Route points without a
		/// segment keep their old value, except the last. Without segments, straight-line distances
		/// between consecutive route points are summed. The list must be non-empty, because First
		/// throws otherwise.
		/// </summary>
		public static void CalculateDistanceFromStart(List<EditGpxRoutePointViewModel> points)
		{
			if (points.Any(p => p.HasCalculatedRoute))
			{
				CalculateDistanceFromStart(points.Where(p => p.HasCalculatedRoute).SelectMany(p => p.CurrentCalculatedRoute.RoutePoints).ToList());
				List<EditGpxRoutePointViewModel> coordinatesWithCalculatedRoute = points.Where(p => p.HasCalculatedRoute).ToList();
				foreach (EditGpxRoutePointViewModel p in coordinatesWithCalculatedRoute)
				{
					p.RoutePoint.DistanceFromStart = p.CurrentCalculatedRoute.RoutePoints.First().DistanceFromStart;
					p.DistanceFromStart = p.RoutePoint.DistanceFromStart;
				}
				points.Last().DistanceFromStart = coordinatesWithCalculatedRoute.Last().CurrentCalculatedRoute.RoutePoints.Last(p => p.DistanceFromStart.HasValue).DistanceFromStart;
				return;
			}
			double distance = 0;
			EditGpxRoutePointViewModel previousPoint = points.First();
			previousPoint.DistanceFromStart = 0;
			foreach (EditGpxRoutePointViewModel p in points.SkipFirst())
			{
				// Math.Abs keeps the running total non-decreasing even if GetDistanceFrom returns
				// a negative value.
				distance += Math.Abs(p.GetDistanceFrom(previousPoint));
				p.DistanceFromStart = distance;
				previousPoint = p;
			}
		}

		/// <summary>
		/// Writes the cumulative straight-line distance into every point. Points spaced 10 and 15
		/// apart get 0, 10 and 25. An empty list makes First throw.
		/// </summary>
		public static void CalculateDistanceFromStart(List<GpxRoutePoint> points)
		{
			double distance = 0;
			GpxRoutePoint previousPoint = points.First();
			previousPoint.DistanceFromStart = 0;
			foreach (GpxRoutePoint p in points.SkipFirst())
			{
				distance += Math.Abs(p.GetDistanceFrom(previousPoint));
				p.DistanceFromStart = distance;
				previousPoint = p;
			}
		}

		public static GpxRoutePoint TryGetFirstMatchingRoutePoint(GpxRoutePoint routePoint, List<GpxRoutePoint> routePoints)
		{
			GpxRoutePoint result = null;
			// Tries seven decimals first and drops one per pass down to one, so the first hit is
			// the most precise match available. A null result means nothing matched even at one
			// decimal, which for latitude is roughly an 11 km grid.
			for (int i = 7; i > 0; i--)
			{
				result = TryGetRoutePoint(routePoint, routePoints, i);
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		public static GpxRoutePoint TryGetFirstMatchingRoutePoint(Location location, List<GpxRoutePoint> routePoints)
		{
			GpxRoutePoint result = null;
			for (int i = 7; i > 0; i--)
			{
				result = TryGetRoutePoint(location, routePoints, i);
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		public static EditGpxRoutePointViewModel TryGetFirstMatchingRoutePoint(Location location, List<EditGpxRoutePointViewModel> routePoints)
		{
			EditGpxRoutePointViewModel result = null;
			for (int i = 7; i > 0; i--)
			{
				result = TryGetRoutePoint(location, routePoints, i);
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Copies the collection into a list and delegates. Fewer than two points give 0.
		/// </summary>
		public static double GetTotalDistance(GpxPointCollection<GpxRoutePoint> routePoints)
		{
			if (routePoints == null || routePoints.Count < 2)
			{
				return 0;
			}
			return GetTotalDistance(routePoints.ToList());
		}

		/// <summary>
		/// Sums the distances between neighbours in list order. Unlike CalculateDistanceFromStart,
		/// the step values are not passed through Math.Abs.
		/// </summary>
		public static double GetTotalDistance(List<GpxRoutePoint> routePoints)
		{
			if (routePoints == null || routePoints.Count < 2)
			{
				return 0;
			}
			double totalDistance = 0;
			GpxRoutePoint previousPoint = routePoints.First();
			foreach (GpxRoutePoint p in routePoints.Skip(1))
			{
				totalDistance += p.GetDistanceFrom(previousPoint);
				previousPoint = p;
			}
			return totalDistance;
		}

		/// <summary>
		/// When every candidate and the query point carry a Time, matching is by exact time alone.
		/// Precision is then ignored, and there is no fallback to coordinates if no time matches.
		/// </summary>
		private static GpxRoutePoint TryGetRoutePoint(GpxRoutePoint routePoint, List<GpxRoutePoint> routePoints, int precision)
		{
			if (routePoint != null)
			{
				if (!routePoints.Any(p => p.Time == null))
				{
					if (routePoint.Time != null)
					{
						return routePoints.FirstOrDefault(p => p.Time.Value == routePoint.Time);
					}
				}
			}
			// Math.Round compares rounded values, so close points can fail at high precision. For
			// 47.123456 and 47.123449, precision 4 gives 47.1235 against 47.1234, and they only
			// match at precision 3.
			return routePoints.FirstOrDefault(p => Math.Round(p.Latitude, precision) == Math.Round(routePoint.GetLocation().Latitude, precision) && Math.Round(p.Longitude, precision) == Math.Round(routePoint.GetLocation().Longitude, precision));
		}

		private static GpxRoutePoint TryGetRoutePoint(Location location, List<GpxRoutePoint> routePoints, int precision)
		{
			return routePoints.FirstOrDefault(p => Math.Round(p.Latitude, precision) == Math.Round(location.Latitude, precision) && Math.Round(p.Longitude, precision) == Math.Round(location.Longitude, precision));
		}

		/// <summary>
		/// Track-point counterpart used by FindMatchingTrack at a fixed precision of 2.
		/// </summary>
		private static GpxTrackPoint TryGetTrackPoint(Location location, List<GpxTrackPoint> trackPoints, int precision)
		{
			return trackPoints.FirstOrDefault(p => Math.Round(p.Latitude, precision) == Math.Round(location.Latitude, precision) && Math.Round(p.Longitude, precision) == Math.Round(location.Longitude, precision));
		}

		/// <summary>
		/// Compares against each view model's RoutePoint coordinates.
		/// </summary>
		private static EditGpxRoutePointViewModel TryGetRoutePoint(Location location, List<EditGpxRoutePointViewModel> trackpoints, int precision)
		{
			return trackpoints.FirstOrDefault(p => Math.Round(p.RoutePoint.Latitude, precision) == Math.Round(location.Latitude, precision) && Math.Round(p.RoutePoint.Longitude, precision) == Math.Round(location.Longitude, precision));
		}

		/// <summary>
		/// True only when both the rounded latitude and the rounded longitude are equal.
		/// </summary>
		public static bool DoRoutePointLocationsMatch(GpxRoutePoint a, GpxRoutePoint b, int precision)
		{
			Location aGeom = a.GetLocation();
			Location bGeom = b.GetLocation();
			bool latMatches = Math.Round(aGeom.Latitude, precision) == Math.Round(bGeom.Latitude, precision);
			bool lonMatches = Math.Round(aGeom.Longitude, precision) == Math.Round(bGeom.Longitude, precision);
			if (latMatches)
			{
				return lonMatches;
			}
			return false;
		}

		/// <summary>
		/// Candidate routes must not be header-only, must contain the click within their header
		/// bounds widened by MapClickTolerance, and must have calculated points. In each candidate,
		/// the first point matching the click at two decimals (by list order, not distance) is
		/// measured against the click. Routes are keyed by that distance, so a later route at
		/// exactly the same distance is dropped in favour of the earlier one. Any exception is
		/// logged and null is returned.
		/// </summary>
		public static RouteViewModel FindMatchingRoute(Location location, ObservableCollection<RouteViewModel> routes)
		{
			try
			{
				if (location == null || !location.IsValid())
				{
					Trace.WriteLine("RoutePointManager.TryGetFirstMatchingRoute failed: lastClickedMapLocation is not valid", "Error");
					return null;
				}
				if (routes == null || !routes.Any())
				{
					Trace.WriteLine("RoutePointManager.TryGetFirstMatchingRoute failed: routes is null or empty", "Error");
					return null;
				}
				Dictionary<double, RouteViewModel> distances = new Dictionary<double, RouteViewModel>();
				foreach (RouteViewModel route in routes
					.Where(r => !r.IsHeaderOnly)
					.Where(r => r.IsWithinHeaderBounds(location.Latitude, location.Longitude, MapClickTolerance))
					.Where(r => r.HasCalculatedPoints))
				{
					IEnumerable<GpxRoutePoint> points = route.CalculatedPoints;
					if (points != null)
					{
						GpxRoutePoint routePoint = TryGetRoutePoint(location, points.ToList(), 2);
						if (routePoint != null)
						{
							double distance = routePoint.GetDistanceFrom(new GpxPoint(location.Latitude, location.Longitude));
							if (!distances.ContainsKey(distance))
							{
								distances.Add(distance, route);
							}
						}
					}
				}
				if (distances != null && distances.Any())
				{
					// The smallest key identifies the route whose matched point lies nearest the
					// click.
					double distance2 = distances.Select((KeyValuePair<double, RouteViewModel> c) => c.Key).Min();
					if (distance2.IsValid() && distances.ContainsKey(distance2))
					{
						return distances[distance2];
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutePointHelper.FindMatchingRoute failed: {ex}", "Error");
			}
			return null;
		}

		/// <summary>
		/// Works like FindMatchingRoute but has no header-only filter and skips tracks whose
		/// TrackPoints are null or empty. Ties at equal distance keep the earlier track, and
		/// exceptions are logged and yield null.
		/// </summary>
		public static TrackViewModel FindMatchingTrack(Location location, ObservableCollection<TrackViewModel> tracks)
		{
			try
			{
				if (location == null || !location.IsValid())
				{
					Trace.WriteLine("TrackPointManager.TryGetFirstMatchingTrack failed: lastClickedMapLocation is not valid", "Error");
					return null;
				}
				if (tracks == null || !tracks.Any())
				{
					Trace.WriteLine("TrackPointManager.TryGetFirstMatchingTrack failed: tracks is null or empty", "Error");
					return null;
				}
				Dictionary<double, TrackViewModel> distances = new Dictionary<double, TrackViewModel>();
				foreach (TrackViewModel track in
					from t in tracks
					where t.IsWithinHeaderBounds(location.Latitude, location.Longitude, MapClickTolerance)
					select t into t
					where t.TrackPoints?.Any() ?? false
					select t)
				{
					GpxTrackPoint trackPoint = TryGetTrackPoint(location, track.TrackPoints, 2);
					if (trackPoint != null)
					{
						double trackDistance = trackPoint.GetDistanceFrom(new GpxPoint(location.Latitude, location.Longitude));
						if (!distances.ContainsKey(trackDistance))
						{
							distances.Add(trackDistance, track);
						}
					}
				}
				if (distances != null && distances.Any())
				{
					double distance = distances.Select((KeyValuePair<double, TrackViewModel> c) => c.Key).Min();
					if (distance.IsValid() && distances.ContainsKey(distance))
					{
						return distances[distance];
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"TrackPointHelper.FindMatchingTrack failed: {ex}", "Error");
			}
			return null;
		}

		/// <summary>
		/// Maps a and b onto the nearest points at or beyond their DistanceFromStart, which may
		/// renumber the list, and returns the inclusive slice between them in either order. If A
		/// lands at index 5 and B at index 2, the indices are swapped and GetRange(2, 4) returns
		/// indices 2 to 5. Returns null if either end has no match.
		/// </summary>
		public static List<GpxRoutePoint> TryGetRange(List<GpxRoutePoint> points, GpxRoutePoint a, GpxRoutePoint b)
		{
			GpxRoutePoint A = GetNearestRoutePoint(points, a);
			GpxRoutePoint B = GetNearestRoutePoint(points, b);
			if (A == null || B == null)
			{
				return null;
			}
			int indexA = points.IndexOf(A);
			int indexB = points.IndexOf(B);
			if (indexA == indexB)
			{
				return new List<GpxRoutePoint> { A };
			}
			if (indexA > indexB)
			{
				Swapper.Swap(ref indexA, ref indexB);
			}
			return points.GetRange(indexA, indexB - indexA + 1);
		}

		/// <summary>
		/// Returns the smallest positive distance between each point and its predecessor from
		/// GetPrevious. Zero gaps from repeated positions are ignored. With fewer than two points,
		/// or only zero gaps, double.MaxValue is returned.
		/// </summary>
		public static double GetMinimumDistance(List<EditGpxRoutePointViewModel> routePoints)
		{
			double minDistance = double.MaxValue;
			foreach (EditGpxRoutePointViewModel p in routePoints.SkipFirst())
			{
				EditGpxRoutePointViewModel previousPoint = routePoints.GetPrevious(p);
				double distance = p.GetDistanceFrom(previousPoint);
				if (distance > 0 && minDistance > distance)
				{
					minDistance = distance;
				}
			}
			return minDistance;
		}

		/// <summary>
		/// Returns the largest distance between neighbours, or 0 when there are fewer than two
		/// points or only zero gaps.
		/// </summary>
		public static double GetMaximumDistance(List<EditGpxRoutePointViewModel> routePoints)
		{
			double maxDistance = 0;
			foreach (EditGpxRoutePointViewModel p in routePoints.SkipFirst())
			{
				EditGpxRoutePointViewModel previousPoint = routePoints.GetPrevious(p);
				double distance = p.GetDistanceFrom(previousPoint);
				if (distance > 0 && distance > maxDistance)
				{
					maxDistance = distance;
				}
			}
			return maxDistance;
		}
	}
}
