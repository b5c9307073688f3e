/*
 * Turns routes into GPX tracks and back, splits routes into several tracks for export, creates or
 * extends routes that join another route, moves route points onto roads, and builds ALLANEX detour
 * routes. Route-to-track conversion adds each route point and then the inner points of its current
 * calculated leg, refined by midpoint insertion until no gap exceeds TrackPointMinimumDistance.
 * The split methods pick contact points among the route's calculated points and cut that list
 * between them by index or DistanceFromStart, so they need calculated points and route metrics.
 * The ALLANEX path runs GetSimplifiedRoute, GetArtificalRoutePointsAsync, routing and optional
 * RemoveDeadEnds in that order, sharing MainViewModel.Current and ProgressInfoManager.Current.
 */
using DorsaTia.Core.Gpx;

using Microsoft.Maps.MapControl.WPF;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using DorsaTia.CustomControls;

using LocationExtensions = DorsaTia.Extensions.LocationExtensions;

namespace DorsaTia.Helpers
{
	/// <summary>
	/// Has only static members; the one piece of shared state is the randomDistance generator used
	/// by GetRandomLocation.
	/// </summary>
	public class RoutingHelper
	{
		/// <summary>
		/// Largest gap, in the units of DistanceFromPrevious, that RefineRoutePoints leaves between
		/// consecutive points of a calculated leg; wider gaps get midpoints until every gap is at
		/// or below it.
		/// </summary>
		public const double TrackPointMinimumDistance = 0.25d;
		/// <summary>
		/// Type given by GetRandomLocation to a point built from a matched POI.
		/// </summary>
		public const string RoutePointTypePOI = "POI";
		/// <summary>
		/// Largest move, in kilometres as RejectImplausibleSnapResults logs it, accepted from
		/// snapping; a point moved further is put back.
		/// </summary>
		public const double SnapToRoadMaxDistance = 0.5d;   // 500 metres

		#region Public Methods

		/// <summary>
		/// Creates a two-point route from the given location to the first point of currentRoute and
		/// makes it the selected and current route. Null arguments are logged and ignored; any
		/// exception, for instance from First() on a route without points, is logged and no route
		/// is added.
		/// </summary>
		public static async Task CreatePrecedingRoute(MainViewModel mainViewModel, RouteViewModel currentRoute,
			Location location)
		{
			if (mainViewModel == null || currentRoute == null || location == null)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(CreatePrecedingRoute)} failed: Invalid Parameters", "Error");
				return;
			}

			try
			{
				// The clicked location comes first so the new route ends where currentRoute
				// starts; the list holds currentRoute's own first GpxRoutePoint object as its
				// second entry.
				var routePoints = new List<GpxRoutePoint>
					{
						new GpxRoutePoint{Latitude = location.Latitude, Longitude = location.Longitude},
						currentRoute.RoutePoints.First().RoutePoint
					};

				var wpResolver = new WayPointResolver();
				var startLocationName = await wpResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
				var routeName = Resources.Text_PrecedingRouteTo + ": " + currentRoute.Name;

				// Routes.Count serves as both id and colour index, so the id equals the position
				// the route takes when it is appended below.
				var route = new RouteViewModel(mainViewModel.Routes.Count, startLocationName, routeName, routePoints, ColorHelper.GetColor(mainViewModel.Routes.Count));

				if (route != null)
				{
					// Calculation is only queued, so the method returns before the new route has
					// calculated legs.
					if (MainViewModel.IsAutoRoutingEnabled)
					{
						RoutingManager.Current.CalculateRouteQueued(route);
					}

					// Selection is cleared before the new route is added and selected, leaving it
					// the only selected route.
					RouteViewModel.ClearSelection(mainViewModel.Routes);
					route.IsSelected = true;
					mainViewModel.Routes.Add(route);
					mainViewModel.CurrentRoute = route;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(CreatePrecedingRoute)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Mirror of CreatePrecedingRoute: the new route starts at currentRoute's last point and
		/// ends at the given location, so the resolved location name belongs to the end of the new
		/// route.
		/// </summary>
		public static async Task CreateSubsequentRoute(MainViewModel mainViewModel, RouteViewModel currentRoute,
			Location location)
		{
			if (mainViewModel == null || currentRoute == null || location == null)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(CreateSubsequentRoute)} failed: Invalid Parameters", "Error");
				return;
			}

			try
			{
				var routePoints = new List<GpxRoutePoint>
					{
						currentRoute.RoutePoints.Last().RoutePoint,
						new GpxRoutePoint{Latitude = location.Latitude, Longitude = location.Longitude}
					};

				var wpResolver = new WayPointResolver();
				var startLocationName = await wpResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
				var routeName = Resources.Text_SubsequentRouteTo + ": " + currentRoute.Name;

				var route = new RouteViewModel(mainViewModel.Routes.Count, startLocationName, routeName, routePoints, ColorHelper.GetColor(mainViewModel.Routes.Count));

				if (route != null)
				{
					if (MainViewModel.IsAutoRoutingEnabled)
					{
						RoutingManager.Current.CalculateRouteQueued(route);
					}

					RouteViewModel.ClearSelection(mainViewModel.Routes);
					route.IsSelected = true;
					mainViewModel.Routes.Add(route);
					mainViewModel.CurrentRoute = route;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(CreateSubsequentRoute)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Builds a one-segment TrackViewModel from a route: for each route point its own position
		/// stamped with its Start time, then the refined inner points of its current calculated
		/// leg. Legs with fewer than two calculated points add only the route point. Returns null
		/// for a null route, a route without points, or any exception, which is traced. Metrics are
		/// computed only when the new track lacks them.
		/// </summary>
		public static async Task<TrackViewModel> ConvertRouteToTrackAsync(RouteViewModel route)
		{
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0)
				{
					return null;
				}

				var gpxTrack = new GpxTrack();
				var gpxSegment = new GpxTrackSegment();
				gpxTrack.Segments.Add(gpxSegment);

				foreach (var rp in route.RoutePoints)
				{
					var tp = rp.RoutePoint.ToGpxTrackPoint();
					tp.Time = rp.Start;
					gpxSegment.TrackPoints.Add(tp);

					if (!rp.HasCalculatedRoute || rp.CurrentCalculatedRoute.RoutePoints.Count < 2)
					{
						continue;
					}

					// The leg is validated before its points are read; RefineRoutePoints then
					// writes DistanceFromPrevious onto those same point objects, since ToList
					// copies only the references.
					rp.CurrentCalculatedRoute.Validate();
					var refinedPoints = RefineRoutePoints(rp.CurrentCalculatedRoute.RoutePoints.ToList());

					foreach (var trp in refinedPoints)
					{
						// The leg's first and last calculated point are skipped; only inner points
						// and the midpoints inserted by refinement follow the route point.
						if (rp.CurrentCalculatedRoute.RoutePoints.IsFirst(trp) ||
							rp.CurrentCalculatedRoute.RoutePoints.IsLast(trp))
						{
							continue;
						}

						var trackPoint = trp.ToGpxTrackPoint();
						gpxSegment.TrackPoints.Add(trackPoint);
					}
				}

				// The result always gets id -1 and a fixed red colour; name, description and hash
				// tags are copied from the route.
				var color = System.Windows.Media.Color.FromRgb(255, 0, 00);
				var routeTrack = new TrackViewModel(-1, route.Start, null, gpxSegment, gpxTrack, color);

				routeTrack.Name = route.Name;
				routeTrack.Description = route.Description;
				routeTrack.HashTags = route.HashTags;

				if (!routeTrack.HasTrackMetrics)
				{
					await routeTrack.CalculateMetrics();
				}

				return routeTrack;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.ConvertRouteToTrack failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Konvertiert eine berechnete Route in einen GpxTrack.
		/// </summary>
		public static GpxTrack ConvertRouteToGpxTrackAsync(RouteViewModel route)
		{
			// Same point walk as ConvertRouteToTrackAsync, but returns a bare GpxTrack carrying
			// name, description and hash tags, with no view model, colour or metrics; null on
			// empty input or any exception.
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0)
				{
					return null;
				}

				var gpxTrack = new GpxTrack();
				var gpxSegment = new GpxTrackSegment();
				gpxTrack.Segments.Add(gpxSegment);

				foreach (var rp in route.RoutePoints)
				{
					var tp = rp.RoutePoint.ToGpxTrackPoint();
					tp.Time = rp.Start;
					gpxSegment.TrackPoints.Add(tp);

					if (!rp.HasCalculatedRoute || rp.CurrentCalculatedRoute.RoutePoints.Count < 2)
					{
						continue;
					}

					rp.CurrentCalculatedRoute.Validate();
					var refinedPoints = RefineRoutePoints(rp.CurrentCalculatedRoute.RoutePoints.ToList());

					foreach (var trp in refinedPoints)
					{
						if (rp.CurrentCalculatedRoute.RoutePoints.IsFirst(trp) ||
							rp.CurrentCalculatedRoute.RoutePoints.IsLast(trp))
						{
							continue;
						}

						var trackPoint = trp.ToGpxTrackPoint();
						gpxSegment.TrackPoints.Add(trackPoint);
					}
				}

				gpxTrack.Name = route.Name;
				gpxTrack.Description = route.Description;
				gpxTrack.HashTags = route.HashTags;

				return gpxTrack;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(ConvertRouteToGpxTrackAsync)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Chooses the split strategy from the export settings and returns one GpxTrack per part,
		/// or null when splitting is disabled, the route has no points, the chosen strategy has
		/// nothing to split at, or an exception occurs; a null settings object with a non-empty
		/// route ends in the catch.
		/// </summary>
		public static List<GpxTrack> ConvertRouteToTrackList(RouteViewModel route, ExportRouteSettings settings)
		{
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0 || !settings.IsTrackAutoSplitEnabled)
				{
					return null;
				}
				else if (settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.AllRoutePoints)
				{
					return SplitRouteToTracksAtAllPoints(route);
				}
				else if (settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.ViaPoints)
				{
					// Splitting at via points needs at least three edge or via points, which gives at
					// least two parts; with fewer, pauses are tried instead.
					if (route.RoutePoints.Count(p => p.IsEdge == true || p.IsViaPoint == true) >= 3)
					{
						return SplitRouteToTracksAtViaPoints(route);
					}
					else if (route.RoutePoints.Any(p => p.HasPause))
					{
						// backup plan: split at pauses
						return SplitRouteToTracksAtPausePoints(route);
					}
				}
				else if (settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.POIs && MainViewModel.Current.POIs.Any())
				{
					// With POIs selected but none loaded, this condition is false and evaluation
					// moves on to the distance comparison below.
					return SplitRouteToTracksAtPOIs(route, MainViewModel.Current.POIs.ToList());
				}
				else if (settings.TrackAutoSplitOption >= TrackAutoSplitOptionEnum.MinDistance25)
				{
					var minDistance = TrackAutoSplitOptionHelper.GetMinDistance(settings.TrackAutoSplitOption);
					return SplitRouteAtMinDistance(route, minDistance);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(ConvertRouteToTrackList)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Cuts the route into parts measured on DistanceFromStart. A route point's leg start
		/// becomes a contact point once the route point lies minDistance or more beyond the last
		/// contact point, and the route's last calculated point closes the list. Each part runs
		/// from one contact point up to, but not including, the next. Returns null when calculated
		/// points or metrics are missing or minDistance is not positive.
		/// </summary>
		private static List<GpxTrack> SplitRouteAtMinDistance(RouteViewModel route, double minDistance)
		{
			try
			{
				if (route == null || !route.HasCalculatedPoints || !route.HasRouteMetrics || minDistance <= 0)
				{
					return null;
				}

				List<GpxTrack> tracks = new List<GpxTrack>();
				var counter = 1;

				var contactPoints = new List<GpxRoutePoint>();
				contactPoints.Add(route.CalculatedPoints.First());

				// The last route point is skipped. Example with minDistance 25 and contact
				// distances equal to route point distances 0, 10, 30, 45, 60, 80: 30 ≥ 0 + 25
				// becomes a contact, 45 < 55 does not, 60 ≥ 55 does, 80 is skipped, giving parts
				// 0–30, 30–60 and 60 to the end.
				foreach (var routePoint in route.RoutePoints.SkipLast())
				{
					if (routePoint.DistanceFromStart >= minDistance + contactPoints.Last().DistanceFromStart)
					{
						contactPoints.Add(routePoint.CurrentCalculatedRoute.RoutePoints.First());
					}
				}

				// route endpoint is a contact point too
				var calculatedPoint4Split = route.CalculatedPoints.ToList();

				contactPoints.Add(calculatedPoint4Split.Last());

				// split at contact points
				foreach (var contactPoint in contactPoints)
				{
					var track = new GpxTrack();
					var gpxSegment = new GpxTrackSegment();
					track.Segments.Add(gpxSegment);

					// A contact point without a successor only closes the previous part and starts
					// none.
					var nextContactPoint = contactPoints.GetNext(contactPoint);
					if (nextContactPoint == null)
					{
						continue;
					}

					var sourceIndex = calculatedPoint4Split.IndexOf(contactPoint);
					var targetIndex = calculatedPoint4Split.IndexOf(nextContactPoint);
					// GetRange takes targetIndex - sourceIndex points, so a part includes its
					// start and stops before the next contact point; neighbouring parts share no
					// point, and coinciding contact points give an empty part that is skipped.
					var trackPoints = calculatedPoint4Split.GetRange(sourceIndex, targetIndex - sourceIndex);

					if (trackPoints.IsNullOrEmpty())
					{
						continue;
					}

					foreach (var trackPoint in trackPoints)
					{
						var gpxTrackPoint = new GpxTrackPoint
						{
							Latitude = trackPoint.Latitude,
							Longitude = trackPoint.Longitude
						};

						gpxSegment.TrackPoints.Add(gpxTrackPoint);
					}

					// counter rises only for parts actually added, so the numbering #1, #2, ...
					// has no gaps.
					track.Name = $"{route.Name} #{counter++}";
					track.Description = route.Description;
					track.HashTags = route.HashTags;

					tracks.Add(track);
				}

				return tracks;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(SplitRouteAtMinDistance)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Splits at POIs near the route. POIs within 1.0 of the route are ordered by distance from
		/// the route start, each is mapped to its nearest calculated point, and that point becomes
		/// a contact point unless it lies within 10 of the previous one. The route start always
		/// opens the list; the route end is added unless a contact already lies within 1.0 of the
		/// route distance. Returns null without calculated points, metrics, POIs or nearby POIs.
		/// </summary>
		private static List<GpxTrack> SplitRouteToTracksAtPOIs(RouteViewModel route, List<PoiViewModel> pois)
		{
			try
			{
				if (route == null || !route.HasCalculatedPoints || !route.HasRouteMetrics || pois.IsNullOrEmpty())
				{
					return null;
				}

				// UpdateDistanceToRoute writes onto the POI objects passed in;
				// ConvertRouteToTrackList passes MainViewModel's own POIs, so their distance
				// values change there as well.
				pois.ForEach(p => p.UpdateDistanceToRoute(route));
				var candidates = pois.Where(p => p.DistanceToRoute <= 1.0d).OrderBy(p => p.DistanceToTrackOrRouteStart.Value).ToList();

				if (candidates.IsNullOrEmpty())
				{
					return null;
				}

				// The first POI is less than 2 kms from the route startpoint
				if (candidates.First().DistanceToTrackOrRouteStart < 2d)
				{
					// route startpoint goes into the candidates list
					var startPOI = new PoiViewModel { Location = route.StartPoint.Location };
					// Example with the rule above: a first candidate 1.5 from the start puts a
					// point at the route start in front of the candidates; at 3.0 nothing is
					// inserted.
					candidates.Insert(0, startPOI);
				}

				// The last POI is more than 2 kms before the route endpoint
				if (candidates.Last().DistanceToTrackOrRouteStart < route.Distance - 2d)
				{
					// route endpoint goes into the candidates list
					var endPOI = new PoiViewModel { Location = route.EndPoint.Location };
					// Example: with route distance 100, a last candidate at 97 is below 98, so a
					// point at the route end is appended; at 99 it is not.
					candidates.Add(endPOI);
				}

				var tracks = new List<GpxTrack>();
				var counter = 1;

				var contactPoints = new List<GpxRoutePoint>();
				contactPoints.Add(route.CalculatedPoints.First());

				foreach (var candidate in candidates)
				{
					// The candidate is replaced by a calculated point so the split below can
					// locate it in the calculated point list by IndexOf.
					var contactcandidate = GpxPointHelper.TryGetNearestRoutePoint(
						new GpxRoutePoint { Latitude = candidate.Location.Latitude, Longitude = candidate.Location.Longitude },
						route.CalculatedPoints.ToList());

					if (contactcandidate == null)
					{
						continue;
					}

					// Contact points within 10 of the last accepted one are dropped, so clustered
					// POIs produce one cut rather than several tiny parts.
					if (contactPoints.Any() && contactPoints?.Last().GetDistanceFrom(contactcandidate) <= 10)
					{
						continue;
					}

					contactPoints.Add(contactcandidate);
				}

				// route endpoint is a contact point too
				var calculatedPoint4Split = route.CalculatedPoints.ToList();
				// A contact point within 1.0 of the route's total distance already serves as the
				// end, so the last calculated point is only added otherwise.
				if (!contactPoints.Any(p => p.DistanceFromStart.Value >= route.Distance - 1.0d))
				{
					contactPoints.Add(calculatedPoint4Split.Last());
				}

				// split at contact points
				foreach (var contactPoint in contactPoints.OrderBy(p => p.DistanceFromStart.Value))
				{
					var track = new GpxTrack();
					var gpxSegment = new GpxTrackSegment();
					track.Segments.Add(gpxSegment);

					var nextContactPoint = contactPoints.GetNext(contactPoint);
					if (nextContactPoint == null)
					{
						continue;
					}

					var sourceIndex = calculatedPoint4Split.IndexOf(contactPoint);
					var targetIndex = calculatedPoint4Split.IndexOf(nextContactPoint);
					var trackPoints = calculatedPoint4Split.GetRange(sourceIndex, targetIndex - sourceIndex);

					if (trackPoints.IsNullOrEmpty())
					{
						continue;
					}

					foreach (var trackPoint in trackPoints)
					{
						var gpxTrackPoint = new GpxTrackPoint
						{
							Latitude = trackPoint.Latitude,
							Longitude = trackPoint.Longitude
						};

						gpxSegment.TrackPoints.Add(gpxTrackPoint);
					}

					track.Name = $"{route.Name} #{counter++}";
					track.Description = route.Description;
					track.HashTags = route.HashTags;

					tracks.Add(track);
				}

				return tracks;
			}
			catch (Exception ex) 
			{ 
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(SplitRouteToTracksAtPOIs)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Makes one track per route point: the point itself with its Start time, then the refined
		/// inner points of its calculated leg, so the tracks follow the route's legs. A route point
		/// without a usable calculated leg yields a one-point track.
		/// </summary>
		private static List<GpxTrack> SplitRouteToTracksAtAllPoints(RouteViewModel route)
		{
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0)
				{
					return null;
				}

				var tracks = new List<GpxTrack>();
				var counter = 1;

				foreach (var rp in route.RoutePoints)
				{
					var track = new GpxTrack();
					var gpxSegment = new GpxTrackSegment();
					track.Segments.Add(gpxSegment);

					var tp = rp.RoutePoint.ToGpxTrackPoint();
					tp.Time = rp.Start;
					gpxSegment.TrackPoints.Add(tp);

					if (rp.HasCalculatedRoute && rp.CurrentCalculatedRoute.RoutePoints.Count >= 2)
					{
						rp.CurrentCalculatedRoute.Validate();
						var refinedPoints = RefineRoutePoints(rp.CurrentCalculatedRoute.RoutePoints.ToList());

						// SkipLast drops the final refined point before the IsFirst and IsLast
						// checks; inner points are copied as latitude and longitude only, without
						// time or elevation.
						foreach (var trp in refinedPoints.SkipLast())
						{
							if (rp.CurrentCalculatedRoute.RoutePoints.IsFirst(trp) ||
								rp.CurrentCalculatedRoute.RoutePoints.IsLast(trp))
							{
								continue;
							}

							var trackPoint = new GpxTrackPoint
							{
								Latitude = trp.Latitude,
								Longitude = trp.Longitude
							};

							gpxSegment.TrackPoints.Add(trackPoint);
						}
					}

					track.Name = $"{route.Name} #{counter++}";
					track.Description = route.Description;
					track.HashTags = route.HashTags;

					tracks.Add(track);
				}

				return tracks;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(SplitRouteToTracksAtAllPoints)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Splits between consecutive via or edge points, taking the calculated points whose
		/// DistanceFromStart lies between each pair. ConvertRouteToTrackList calls this only with
		/// at least three such points, which gives at least two tracks. Tracks carry positions
		/// only.
		/// </summary>
		private static List<GpxTrack> SplitRouteToTracksAtViaPoints(RouteViewModel route)
		{
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0 || !route.HasCalculatedPoints ||
					!route.HasRouteMetrics)
				{
					return null;
				}

				var tracks = new List<GpxTrack>();
				var viaPoints = route.RoutePoints.Where(p => p.IsViaPoint == true || p.IsEdge == true).ToList();

				if (viaPoints.IsNullOrEmpty())
				{
					return null;
				}

				var counter = 1;

				// Every point but the last opens a part ending at its successor; because
				// GetCalculatedPointRange includes both bounds, a calculated point exactly at a
				// boundary appears in both neighbouring tracks.
				foreach (var routePoint in viaPoints.SkipLast())
				{
					var track = new GpxTrack { Name = $"{route.Name} #{counter++}", Description = route.Description, HashTags = route.HashTags };
					var gpxSegment = new GpxTrackSegment();
					track.Segments.Add(gpxSegment);
					var nextRoutePoint = viaPoints.GetNext(routePoint);

					var calculatedPointRange = GetCalculatedPointRange(route, routePoint, nextRoutePoint);

					foreach (var trackPoint in calculatedPointRange)
					{
						gpxSegment.TrackPoints.Add(new GpxTrackPoint { Latitude = trackPoint.Latitude, Longitude = trackPoint.Longitude });
					}

					tracks.Add(track);
				}

				return tracks;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(SplitRouteToTracksAtViaPoints)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Like the via point split, but cuts at route points with a pause, bracketed by the
		/// route's start and end point. Example: pauses at two points give the list start, pause 1,
		/// pause 2, end, and so three tracks.
		/// </summary>
		private static List<GpxTrack> SplitRouteToTracksAtPausePoints(RouteViewModel route)
		{
			try
			{
				if (route?.RoutePoints == null || route.RoutePoints.Count == 0 || !route.HasCalculatedPoints ||
					!route.HasRouteMetrics)
				{
					return null;
				}

				var tracks = new List<GpxTrack>();
				var pausePoints = route.RoutePoints.Where(p => p.HasPause == true).ToList();

				if (pausePoints.IsNullOrEmpty())
				{
					return null;
				}

				pausePoints.Insert(0, route.StartPoint);
				pausePoints.Add(route.EndPoint);
				var counter = 1;

				foreach (var routePoint in pausePoints.SkipLast())
				{
					var track = new GpxTrack {  Name = $"{route.Name} #{counter++}", Description = route.Description, HashTags = route.HashTags};
					var gpxSegment = new GpxTrackSegment();
					track.Segments.Add(gpxSegment);
					var nextRoutePoint = pausePoints.GetNext(routePoint);

					var calculatedPointRange = GetCalculatedPointRange(route, routePoint, nextRoutePoint);

					foreach (var trackPoint in calculatedPointRange)
					{
						gpxSegment.TrackPoints.Add(new GpxTrackPoint { Latitude = trackPoint.Latitude, Longitude = trackPoint.Longitude });
					}

					tracks.Add(track);
				}

				return tracks;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(SplitRouteToTracksAtPausePoints)} failed: {ex}");
			}

			return null;
		}

		/// <summary>
		/// Returns the calculated points whose DistanceFromStart lies between from and to, both
		/// bounds included, or null when the route lacks calculated points or metrics or no point
		/// falls in the range. A null distance on either side makes the lifted comparison false and
		/// leaves that point out.
		/// </summary>
		private static List<GpxRoutePoint> GetCalculatedPointRange(RouteViewModel route, EditGpxRoutePointViewModel from, EditGpxRoutePointViewModel to)
		{
			if (route != null && route.HasCalculatedPoints && route.HasRouteMetrics)
			{
				var pointsInRange = route.CalculatedPoints
					.Where(p => p.DistanceFromStart >= from.DistanceFromStart && p.DistanceFromStart <= to.DistanceFromStart);

				if (pointsInRange != null && pointsInRange.Any())
				{
					return pointsInRange.ToList();
				}
			}

			return null;
		}

		/// <summary>
		/// Recomputes DistanceFromPrevious, then repeats RefineRoutePointsCore until no gap exceeds
		/// TrackPointMinimumDistance; each pass roughly halves every gap at or above it. Example
		/// with 0.25: a gap of 0.9 becomes two of about 0.45, then four of about 0.225, so two
		/// passes. A leg with no wide gap is returned as passed in.
		/// </summary>
		private static List<GpxRoutePoint> RefineRoutePoints(List<GpxRoutePoint> points)
		{
			CalculateDistanceFromPreviousPoint(points);

			if (points.Any(p => p.DistanceFromPrevious > TrackPointMinimumDistance))
			{
				var tmpPoints = points;
				do
				{
					tmpPoints = RefineRoutePointsCore(tmpPoints);
				}
				while (tmpPoints.Any(p => p.DistanceFromPrevious > TrackPointMinimumDistance));
				return tmpPoints;
			}

			return points;
		}

		/// <summary>
		/// Works on a copy so midpoints can be inserted into result while the loop enumerates the
		/// unchanged points list, which would throw if changed during enumeration. Each midpoint
		/// goes right before its point, found by IndexOf in the growing result.
		/// </summary>
		private static List<GpxRoutePoint> RefineRoutePointsCore(List<GpxRoutePoint> points)
		{
			var result = new List<GpxRoutePoint>();
			result.AddRange(points);

			foreach (var routePoint in points)
			{
				// Gaps below the minimum are kept, while a gap exactly at it is still split. The
				// first point has DistanceFromPrevious 0, so GetPrevious is never asked for its
				// predecessor.
				if (routePoint.DistanceFromPrevious < TrackPointMinimumDistance)
				{
					continue;
				}
				var previousRoutePoint = points.GetPrevious(routePoint);
				var midLocation = LocationHelper.GetMidPoint(previousRoutePoint.GetLocation(), routePoint.GetLocation());
				var newPoint = new GpxRoutePoint { Latitude = midLocation.Latitude, Longitude = midLocation.Longitude };
				// neu berechnete Distanz von Vorgänger muss berechnet werden
				newPoint.DistanceFromPrevious = newPoint.GetDistanceFrom(previousRoutePoint);

				// da Zeit relevant für Geschwindigkeitsberechnung ist.
				// Die Zeit ist im Mittel zwischen prop und first zu finden.
				if (routePoint.Time != null && previousRoutePoint.Time != null)
				{
					// Time is interpolated halfway: neighbours at 10:00:00 and 10:00:20 give
					// 10:00:10. Elevation and speed below are plain averages, each set only when
					// both neighbours have a value.
					newPoint.Time = previousRoutePoint.Time.Value.AddMilliseconds((routePoint.Time.Value - previousRoutePoint.Time.Value).TotalMilliseconds / 2.0d);
				}

				if (routePoint.Elevation != null && previousRoutePoint.Elevation != null)
				{
					newPoint.Elevation = (previousRoutePoint.Elevation.Value + routePoint.Elevation.Value) / 2.0d;
				}

				if (routePoint.Speed != null && previousRoutePoint.Speed != null)
				{
					newPoint.Speed = (previousRoutePoint.Speed.Value + routePoint.Speed.Value) / 2.0d;
				}

				// wird für die neuberechnung der Distanz innerhalb der Route benutzt.
				newPoint.DistanceFromStart = (previousRoutePoint.DistanceFromStart + routePoint.DistanceFromStart) / 2;
				// neu berechnete Distanz von Vorgänger muss berechnet werden
				routePoint.DistanceFromPrevious = routePoint.GetDistanceFrom(newPoint);
				// The point's DistanceFromPrevious now measures to the new midpoint, so the outer
				// loop in RefineRoutePoints sees the shortened gap rather than the original one.
				var index = result.IndexOf(routePoint);
				result.Insert(index, newPoint);
			}

			return result;
		}

		/// <summary>
		/// Sets DistanceFromPrevious on each point from its list predecessor, with 0 on the first;
		/// null or empty input is left alone. The values are written onto the point objects
		/// themselves.
		/// </summary>
		private static void CalculateDistanceFromPreviousPoint(List<GpxRoutePoint> points)
		{
			if (points == null || !points.Any())
			{
				return;
			}

			var prev = points.First();
			prev.DistanceFromPrevious = 0;

			foreach (var point in points.Skip(1))
			{
				point.DistanceFromPrevious = point.GetDistanceFrom(prev);
				prev = point;
			}
		}

		/// <summary>
		/// Wraps the plain track in a CurrentTrackViewModel so both overloads share one conversion.
		/// </summary>
		public static RouteViewModel ConvertTrackToRoute(TrackViewModel track, int routeId, int maxRoutePointNumber)
		{
			CurrentTrackViewModel currentTrack = new CurrentTrackViewModel(track);
			return ConvertTrackToRoute(currentTrack, routeId, maxRoutePointNumber);
		}

		/// <summary>
		/// With at most maxRoutePointNumber track points, every track point becomes a route point
		/// and no legs are attached. Otherwise the points are thinned to at most
		/// maxRoutePointNumber, and each leg between kept points gets a prebuilt calculated route
		/// holding the skipped track points, so the route needs no routing service. Notifications
		/// stay suspended while building, and finally restores the earlier flag, also on early
		/// returns. Returns null for invalid or empty tracks and on any exception.
		/// </summary>
		public static RouteViewModel ConvertTrackToRoute(CurrentTrackViewModel track, int routeId, int maxRoutePointNumber)
		{
			bool isListeningSuspended = MainViewModel.Current.IsPropertyChangedSuspended;
			try
			{
				RouteViewModel route = null;
				if (track == null || !track.IsValid || track.TrackPoints == null || track.TrackPoints.Count == 0)
				{
					return null;
				}

				track.ValidateTrackPoints();
				MainViewModel.Current.IsPropertyChangedSuspended = true;
				GpxRoute gpxRoute = new GpxRoute();
				if (track.TrackPoints.Count > maxRoutePointNumber)
				{
					List<GpxRoutePoint> trackRoutePoints = new List<GpxRoutePoint>();
					// Startpunkt hinzufügen
					trackRoutePoints.Add(track.TrackPoints.First().ToGpxRoutePoint());

					// Punkte ohne Abstand zum Vorgänger werden ausgelassen
					foreach (var trackpoint in track.TrackPoints.SkipFirst().Where(p => p.DistanceFromPrevious > 0))
					{
						trackRoutePoints.Add(trackpoint.ToGpxRoutePoint());
					}

					// Ceiling keeps the step at least 1 and spreads the taken points over the
					// whole track.
					int skipNr = (int)Math.Ceiling((double)trackRoutePoints.Count / (double)maxRoutePointNumber);
					// Example: 1000 usable points and maxRoutePointNumber 300 give skipNr
					// ceil(3.33) = 4 for GetNth; the loop stops at 299 route points so the end
					// point can still be added as number 300.
					foreach (GpxRoutePoint gpxPoint in trackRoutePoints.GetNth(skipNr))
					{
						gpxRoute.RoutePoints.Add(gpxPoint);
						// Platz für den Endpunkt lassen
						if (gpxRoute.RoutePoints.Count == maxRoutePointNumber - 1)
						{
							break;
						}
					}

					// Endpunkt einfügen, falls noch nicht vorhanden.
					if (!gpxRoute.RoutePoints.Contains(trackRoutePoints.Last()))
						gpxRoute.RoutePoints.Add(trackRoutePoints.Last());

					// Alle Source Tags auf null
					gpxRoute.RoutePoints.ToList().ForEach(p => p.Source = null);

					// Colour and names are passed as null; name and description are set further
					// down.
					route = new RouteViewModel(routeId, gpxRoute, null, null, null);
					// Routepoints auswerten 
					if (route.RoutePoints == null || !route.RoutePoints.Any())
					{
						return null;
					}

					// Und jetzt müssen wir die Zeiten auf den Routenpunkten einpflegen.
					foreach (var routePoint in route.RoutePoints.SkipLast())
					{
						var nextRoutePoint = route.RoutePoints.GetNext(routePoint);
						// Tempoints aus Datasource holen
						var legStartPoint = trackRoutePoints.First(p => p == routePoint.RoutePoint);
						var legEndPoint = trackRoutePoints.First(p => p == nextRoutePoint.RoutePoint);
						// Tempoints aus Datasource Index rausfinden.
						var index = trackRoutePoints.IndexOf(legStartPoint);
						var nextIndex = trackRoutePoints.IndexOf(legEndPoint);

						var points = trackRoutePoints.GetRange(index, nextIndex - index);
						// Dauer zwischen diesem und dem nächsten Routenpunkt
						double? duration = null;
						if (legEndPoint.Time.HasValue)
						{
							if (legStartPoint.Time.HasValue)
							{
								// Duration in seconds exists only when both leg ends have times,
								// with the end time passed to GetDuration first; a leg start
								// without time falls back to the current time.
								duration = TimeCalculationsHelper.GetDuration(legEndPoint.Time.Value, legStartPoint.Time.Value).TotalSeconds;
							}
						}

						// DateTime berechnen
						DateTime? startTime = (legStartPoint.Time.HasValue ? legStartPoint.Time.Value : DateTime.Now);
						GpxRouteEx calculatedRoute = new GpxRouteEx(Settings.Default.RoutingUnit, startTime, GpxTimeType.Departure, duration, duration);
						foreach (GpxRoutePoint tmpPoint in points)
						{
							calculatedRoute.RoutePoints.Add(tmpPoint.Clone());
						}

						// The leg is labelled "1/1" and installed as the only and current
						// calculated route of its start point; every leg gets the colour for the
						// total route point count.
						CalculatedRouteViewModel cal = new CalculatedRouteViewModel(calculatedRoute, "1/1", ColorHelper.GetColor(gpxRoute.RoutePoints.Count));
						routePoint.CalculatedRoutes.Add(cal);
						routePoint.CurrentCalculatedRoute = cal;

					}
				}

				else
				{
					foreach (GpxTrackPoint trackpoint in track.TrackPoints)
					{
						gpxRoute.RoutePoints.Add(trackpoint.ToGpxRoutePoint());
					}

					route = new RouteViewModel(routeId, gpxRoute, null, null, null);
				}

				// For a combination of several selected tracks, the route is named "first - last"
				// after the first and last selected track, and their descriptions are appended to
				// the route's current description, separated by a blank line.
				if (track.IsMultipleTrack)
				{
					var firstName = track.TrackViewModels.Where(t => t.IsSelected).First().Name;
					var lastName = track.TrackViewModels.Where(t => t.IsSelected).Last().Name;
					route.Name = firstName + " - " + lastName;

					var descriptions = track.TrackViewModels.Where(t => t.IsSelected).Select(t => t.Description).ToList();
					if (descriptions != null && descriptions.Any())
					{
						foreach (var description in descriptions)
						{
							route.Description += description;

							if (!descriptions.IsLast(description))
							{
								route.Description += Environment.NewLine + Environment.NewLine;
							}
						}
					}
				}
				else
				{
					route.Name = track.Name;
					route.Description = track.Description;
				}

				route.HashTags = track.HashTags;

				if (route.RoutePoints.Any())
				{
					// Every route point is marked refined, then first and last are reset to null,
					// so the endpoints keep the plain state.
					route.RoutePoints.ToList().ForEach(p => p.RoutePoint.IsRefinedRoutePoint = true);
					route.RoutePoints.First().IsRefinedRoutePoint = null;
					route.RoutePoints.Last().IsRefinedRoutePoint = null;
				}

				return route;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(ConvertTrackToRoute)} failed: {ex}");
				return null;
			}
			finally
			{
				MainViewModel.Current.IsPropertyChangedSuspended = isListeningSuspended;
			}
		}

		/// <summary>
		/// ALLANEX builds a winding detour: it removes earlier generated stops, adds random stops
		/// near the route, routes it while avoiding motorways and ferries, and can remove dead
		/// ends.
		/// </summary>
		public static async Task CreateAllanexRoute(MainViewModel mainViewModel, RouteViewModel currentRoute, bool cloneRoute)
		{
			// Works on a clone or on currentRoute itself, as cloneRoute says. Returns silently
			// with fewer than two route points; later errors are shown in a message box. finally
			// always sets property-change suspension to false, not to its earlier value, and
			// closes the progress display, also after cancellation.
			try
			{
				if (currentRoute.RoutePoints.IsNullOrEmpty() || currentRoute.RoutePoints.Count() < 2)
				{
					return;
				}

				if (Settings.Default.AllanexDisplayMap)
				{
					MainViewModel.Current.SetMapMode(MapModeEnum.AzureRoad, true);
				}

				string avoids = "motorways,ferries";
				mainViewModel.IsPropertyChangedSuspended = true;

				// Earlier ALLANEX points and all calculated legs are removed before new stops are
				// sought, so repeated runs do not pile up stops.
				var allanexRoute = GetSimplifiedRoute(mainViewModel, currentRoute, cloneRoute);
				AllanexViewModel.GetNumberOfAllanexStops(allanexRoute);

				// Three progress steps follow: finding stops, routing, finishing.
				// GetArtificalRoutePointsAsync opens and closes the same shared progress manager
				// for its own search.
				ProgressInfoManager.Current.Open(mainViewModel.Parent, 0, 3, 1, Resources.Progress_AllanexIsWorkingForYou + "...", true);

				// Step 1: Calculate a "cooked" Route to get an idea, where to find POIs or automatically generated RoutePoints
				List<GpxRoutePoint> artificalRoutePoints = await GetArtificalRoutePointsAsync(allanexRoute);
				// The run needs at least one generated stop; without one it reports that no route
				// was found and returns.
				if (!artificalRoutePoints.Any(p => p.IsAllanexRoutePoint == true))
				{
					ProgressInfoManager.Current.Close();
					MessageDialog.Show(MainViewModel.GetMainWindow(), Resources.Error_ALLANEXCouldNotFindARoute);
					return;
				}
				ProgressInfoManager.Current.IncrementProgress();

				// Route points are rebuilt from the returned list, numbered from 1, each with the
				// colour for its position.
				allanexRoute.RoutePoints.Clear();

				var counter = 0;
				foreach (var routePoint in artificalRoutePoints)
				{
					var editableRoutePoint = new EditGpxRoutePointViewModel(routePoint, counter + 1, null, ColorHelper.GetColor(counter++));
					allanexRoute.RoutePoints.Add(editableRoutePoint);
				}

				if (mainViewModel.IsAutomaticRoutingEnabled)
				{
					// Step 2: Calculate the route using routepoints generated above
					await RoutingManager.Current.CalculateRoute(allanexRoute, RoutingTypeEnum.Azure, TravelModeEnum.Motorcycle, (RoutingPreferenceEnum)Settings.Default.AllanexWindingnessLevel, avoids, 50);
					ProgressInfoManager.Current.IncrementProgress();

					if (ProgressInfoManager.Current.IsCancellationRequested)
					{
						return;
					}

					// Versuch 1: ALLANEX Stopps ohne berechnete Route entfernen und neu berechnen.
					if (!allanexRoute.IsCalculationValid)
					{
						// Candidates for removal are ALLANEX points, other than the last point,
						// whose leg could not be calculated; ToList takes a snapshot so removing
						// from RoutePoints does not disturb the loop. A second failure ends the
						// run with the error message.
						foreach (var routePoint in allanexRoute.RoutePoints.SkipLast().Where(p => p.IsAllanexPoint && p.CalculatedRoutes.IsNullOrEmpty()).ToList())
						{
							allanexRoute.RoutePoints.Remove(routePoint);
						}
						allanexRoute.ClearCalculatedRoutes();
						await RoutingManager.Current.CalculateRoute(allanexRoute, RoutingTypeEnum.Azure, TravelModeEnum.Motorcycle, (RoutingPreferenceEnum)Settings.Default.AllanexWindingnessLevel, avoids, 50);

						if (!allanexRoute.IsCalculationValid)
						{
							MessageDialog.Show(MainViewModel.GetMainWindow(), Resources.Error_ALLANEXCouldNotFindARoute);
							return;
						}
					}

					if (Settings.Default.AllanexTryAvoidUTurns)
					{
						// Versuch 2: eine Route ohne unnötige Kehren finden. 
						if (RemoveDeadEnds(allanexRoute))
						{
							// RemoveDeadEnds moves points in place; legs are cleared and
							// recalculated only when it reports a change, while metrics are
							// computed in both cases.
							allanexRoute.ClearCalculatedRoutes();
							await RoutingManager.Current.CalculateRoute(allanexRoute, RoutingTypeEnum.Azure, TravelModeEnum.Motorcycle, (RoutingPreferenceEnum)Settings.Default.AllanexWindingnessLevel, avoids, 50);
						}

						await RouteHelper.CalculateRouteMetricsAsync(allanexRoute, true);
					}
				}

				// Numbering is refreshed after points were removed or moved, then notifications
				// resume before the route is added and shown.
				allanexRoute.RenumberRoutepoints();
				ProgressInfoManager.Current.IncrementProgress();
				mainViewModel.IsPropertyChangedSuspended = false;

				RouteViewModel.ClearSelection(mainViewModel.Routes);

				// When cloneRoute was false the route is already in Routes and is not added again.
				if (!mainViewModel.Routes.Contains(allanexRoute))
				{
					mainViewModel.Routes.Add(allanexRoute);
				}

				allanexRoute.IsSelected = true;
				TryDisplayMatchingPOIsOnMap(allanexRoute);

				MainViewModel.Current.DisplayRouteOnMap(allanexRoute, true, false);
			}
			catch (Exception ex)
			{
				CustomControls.MessageBoxEx.Show($"{Resources.Text_ItSeemsThatAllanexHadAnAccident} {ex.Message}",
												 new object[] { Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand });
			}
			finally
			{
				mainViewModel.IsPropertyChangedSuspended = false;
				ProgressInfoManager.Current.Close();
			}
		}

		/// <summary>
		/// One generator shared by every GetRandomLocation call.
		/// </summary>
		private static readonly Random randomDistance = new Random();

		/// <summary>
		/// Builds the point list for an ALLANEX route: the user's own points plus up to
		/// numberOfStop generated stops from POIs along the route, routing overlays, or both, as
		/// AllanexWaypointType selects (0 both, 1 POIs, 2 overlays). The list is sorted by
		/// GpxPointHelper.SortByDistance, forced to end with the end point and start with the start
		/// point, and every point is marked snapped. Returns null for fewer than two route points
		/// or on error; its progress display is closed in finally.
		/// </summary>
		private static async Task<List<GpxRoutePoint>> GetArtificalRoutePointsAsync(RouteViewModel allanexRoute)
		{
			try
			{
				if (allanexRoute?.RoutePoints?.Count() < 2)
				{
					Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(GetArtificalRoutePointsAsync)} failed: Route must have at least two route points.", "Error");
					return null;
				}

				int kakimeterLevel = AllanexViewModel.GetKakimeterLevel();
				int numberOfStop = AllanexViewModel.GetNumberOfAllanexStops(allanexRoute);
				var startpoint = allanexRoute.StartPoint;
				var endpoint = allanexRoute.EndPoint;

				// Sammlung der GpxRoutePoints erstellen, die eine mögliche Fahrtroute aufmalen. Noch nicht ausgearbeitet. 
				// Nur die Punkte, die der Benutzer gesetzt hat
				var temp = allanexRoute.RoutePoints.Where(r => !r.IsAllanexPoint).Select(p => p.RoutePoint);
				// These are the user's GpxRoutePoint objects themselves, so the Contains and
				// IsLast checks on start and end below can find them.
				var tempPoints = temp.ToList();

				var userMarkerCount = allanexRoute.RoutePoints.Count(p => !p.IsAllanexPoint);

				// Eine temporäre Route berechnen 
				var tempAllanexRoute = allanexRoute.Clone(null);

				// Google for high resolution, high preciseness
				await RoutingManager.Current.CalculateRoute(tempAllanexRoute, RoutingTypeEnum.Google, TravelModeEnum.Car, RoutingPreferenceEnum.Time_01, "highways,ferry", 50);

				// Allanex Marker einfügen
				ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, numberOfStop, 1, Resources.Progress_ALLANEXIsSearchingLocations);
				// The temporary clone, routed above for car travel, only supplies calculated
				// points for the searches below and is not returned. POIs are sought within
				// kakimeterLevel * 5 of it; level 3 gives 15.
				if (Settings.Default.AllanexWaypointType == 0 || Settings.Default.AllanexWaypointType == 1)
				{
					var pois = GpxHelper.FindPOIsAlongRoute(MainViewModel.Current, tempAllanexRoute, kakimeterLevel * 5.0d,
															Settings.Default.AllanexPOIType, null);

					if (!pois.IsNullOrEmpty())
					{
						foreach (var candidate in pois.ToList())
						{
							// POIs within 5 of any existing route point are dropped, then
							// RandomReduce limits the rest to numberOfStop.
							if (allanexRoute.RoutePoints.Any(p => p.IsInRange(candidate.GetLocation(), 5)))
							{
								pois.Remove(candidate);
							}
						}

						var randomizedPOIs = pois.RandomReduce(numberOfStop);
						if (!randomizedPOIs.IsNullOrEmpty())
						{
							tempPoints.AddRange(randomizedPOIs.Select(p => new GpxRoutePoint
							{
								Name = p.Name,
								Latitude = p.Latitude.Value,
								Longitude = p.Longitude.Value,
								IsAllanexRoutePoint = true
							}));
						}
					}
				}

				if (Settings.Default.AllanexWaypointType == 0 || Settings.Default.AllanexWaypointType == 2)
				{
					var matches = TryFindMatchingLocationInOverlays(tempAllanexRoute, numberOfStop, kakimeterLevel);
					if (!matches.IsNullOrEmpty())
					{
						foreach (var match in matches.ToList())
						{
							match.IsAllanexRoutePoint = true;
							match.IsSnappedToRoad = true;
							tempPoints.Add(match);
						}
					}
				}

				// When both sources together exceed the budget, all user markers stay and only
				// generated stops are randomly reduced. Example: 2 user markers, 4 stops wanted, 3
				// POIs and 4 overlay matches give 9 points, cut to 2 + 4.
				if (tempPoints.Count() > numberOfStop + userMarkerCount)
				{
					var userMarkers = tempPoints.Where(p => p.IsAllanexRoutePoint != true).ToList();
					var allanexPoints = tempPoints.Where(p => p.IsAllanexRoutePoint == true).ToList().RandomReduce(numberOfStop);
					userMarkers.AddRange(allanexPoints);
					tempPoints = userMarkers;
				}

				tempPoints = GpxPointHelper.SortByDistance(tempPoints);

				// Sorting can place the end point elsewhere, so it is moved to the end of the
				// list.
				if (!tempPoints.IsLast(endpoint.RoutePoint))
				{
					tempPoints.Remove(endpoint.RoutePoint);
					tempPoints.Add(endpoint.RoutePoint);
				}

				var start = allanexRoute.StartPoint;
				var end = allanexRoute.EndPoint;

				if (!tempPoints.Contains(start.RoutePoint))
				{
					tempPoints.Insert(0, start.RoutePoint);
				}

				if (!tempPoints.Contains(end.RoutePoint))
				{
					tempPoints.Append(end.RoutePoint);
				}

				tempPoints.ForEach(p => p.IsSnappedToRoad = true);
				return tempPoints;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.{nameof(GetArtificalRoutePointsAsync)} failed: {ex}", "Error");
			}
			finally
			{
				ProgressInfoManager.Current.Close();
			}

			return null;
		}

		/// <summary>
		/// Replaces the triplet's middle point with an accessible location found by
		/// WayPointResolver, keeping the same object but overwriting name and coordinates and
		/// marking it as an ALLANEX point. Returns false when nothing is found or the lookup
		/// throws.
		/// </summary>
		private static async Task<bool> TryFindAccessibleLocation(GpxRoutePointTriplet triplet)
		{
			try
			{
				var point = await WayPointResolver.TryFindAccessibleLocation(triplet.Middle);
				if (point != null)
				{
					triplet.Middle.Name = point.Name;
					triplet.Middle.Latitude = point.Latitude;
					triplet.Middle.Longitude = point.Longitude;
					triplet.Middle.IsAllanexRoutePoint = true;
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RoutePointHelper.{nameof(TryFindAccessibleLocation)} failed: {ex}", "Error");
			}

			return false;
		}

		/// <summary>
		/// Picks up to one overlay point per section of the route: up to 500 calculated points are
		/// split into batches of points.Count / maxNumber, a random point from the middle third of
		/// each batch but the last is sampled, and the overlay point within 5 + allanexLevel * 5 of
		/// it becomes a match. Returns null without overlays, calculated points or overlay points.
		/// </summary>
		private static List<GpxRoutePoint> TryFindMatchingLocationInOverlays(RouteViewModel route, int maxNumber, int allanexLevel)
		{
			if (!MainViewModel.Current.RoutingOverlaysViewModel.HasRoutingOverlays)
				return null;

			if (!route.HasCalculatedPoints)
			{
				return null;
			}

			var candidates = MainViewModel.Current.RoutingOverlaysViewModel.RoutingOverlays.SelectMany(o => o.Points).Cast<GpxRoutePoint>().ToList();
			if (candidates.IsNullOrEmpty())
			{
				return null;
			}

			var matches = new List<GpxRoutePoint>();
			var calculatedPoints = new List<GpxRoutePoint>();
			var points = route.CalculatedPoints.ToList().RandomReduce(500);
			var random = new Random();
			var batches = points.BatchWithTail(points.Count / maxNumber);

			foreach (var batch in batches)
			{
				if (!batches.IsLast(batch))
				{
					// Example: a batch of 100 gives min 33 and max 66, and Random.Next excludes
					// the upper bound, so indices 33 to 65. A batch of fewer than three points
					// gives Next(0, 0), which returns 0.
					var numberOfPointsInGroup = batch.Count() / 3;
					var min = numberOfPointsInGroup;
					var max = (numberOfPointsInGroup * 2);

					var randomIndex = random.Next(min, max);
					var batchPoint = batch.ElementAt(randomIndex);
					calculatedPoints.Add(batchPoint);
				}
			}

			foreach (var calculatedPoint in calculatedPoints)
			{
				// With level 2 the search radius is 5 + 2 * 5 = 15. Samples without a nearby
				// overlay point add nothing, so fewer than maxNumber matches can result.
				var candidate = GpxPointHelper.TryGetRoutePointInMaxDistance(calculatedPoint, candidates, 5 + (allanexLevel * 5));
				if (candidate != null)
				{
					matches.Add(candidate);
				}
			}

			return matches;
		}

		/// <summary>
		/// Rejects a route whose distance is under 25 or whose first and last point lie more than
		/// 800 apart in a straight line, closing the progress display and showing a hint before
		/// returning false.
		/// </summary>
		public static bool EnsureRouteFitsALLANEXMinMaxDistance(RouteViewModel allanexRoute)
		{
			double distance = allanexRoute.RoutePoints.First().GetDistanceFrom(allanexRoute.RoutePoints.Last());
			if (allanexRoute.Distance < 25 || distance > 800)
			{
				ProgressInfoManager.Current.Close();
				MessageDialog.Show(Resources.Hint_AllanexRouteUnderMinDistance);
				return false;
			}

			return true;
		}

		private static void TryDisplayMatchingPOIsOnMap(RouteViewModel allanexRoute)
		{
		}
		#endregion

		/// <summary>
		/// Averages latitude and longitude arithmetically, without great-circle correction: (48,
		/// 11) and (50, 13) give (49, 12).
		/// </summary>
		public static Location GetMidLocation(Location a, Location b)
		{
			return new Location { Latitude = (a.Latitude + b.Latitude) / 2, Longitude = (a.Longitude + b.Longitude) / 2 };
		}

		/// <summary>
		/// Removes out-and-back stretches by moving route points to where shared road ends. A leg
		/// read backwards and the next leg read forwards run over the same road while their points
		/// pair up within 1; the next route point then moves to the last shared pair's point on the
		/// next leg. The ends are checked first: the last leg reversed against the first, moving
		/// the start and the last route point. Returns true when any point moved, which makes
		/// CreateAllanexRoute recalculate.
		/// </summary>
		public static bool RemoveDeadEnds(RouteViewModel route)
		{
			bool geaendert = false;
			if (route == null || route.RoutePoints == null || route.RoutePoints.Count(p => p.HasCalculatedRoute) < 2)
			{
				return geaendert;
			}

			EditGpxRoutePointViewModel startpoint = route.RoutePoints.Where(p => p.HasCalculatedRoute).First();
			EditGpxRoutePointViewModel endpoint = route.RoutePoints.Where(p => p.HasCalculatedRoute).Last();

			// Route from Start
			CalculatedRouteViewModel calcRoute1 = startpoint.CurrentCalculatedRoute;
			var deadEnds01 = TryGetFirstNotMatchingPoint(endpoint.CurrentCalculatedRoute.RoutePoints.AsEnumerable().Reverse().ToList(), calcRoute1.RoutePoints.ToList());
			// At the route ends a single shared pair is enough, while between legs more than one
			// pair is needed.
			if (deadEnds01.Count > 0)
			{
				geaendert = true;
				var last = deadEnds01.Last();
				startpoint.SetLocation(last.B.GetLocation());
				route.RoutePoints.Last().SetLocation(new Location(last.A.GetLocation()));
			}

			// Necessary routes: back and forth routes.
			foreach (var routePoint in route.RoutePoints.Where(p => p.HasCalculatedRoute))
			{
				var nextRoutePoint = route.RoutePoints.Where(p => p.HasCalculatedRoute).GetNext(routePoint);
				if (nextRoutePoint != null)
				{
					var calcRoute = routePoint.CurrentCalculatedRoute;
					var calcRouteNext = nextRoutePoint.CurrentCalculatedRoute;
					var deadEnds = TryGetFirstNotMatchingPoint(calcRoute.RoutePoints.AsEnumerable().Reverse().ToList(), calcRouteNext.RoutePoints.ToList());
					if (deadEnds.Count > 1)
					{
						geaendert = true;
						var last = deadEnds.Last();
						nextRoutePoint.SetLocation(last.B.GetLocation());
					}
				}
			}

			return geaendert;
		}

		/// <summary>
		/// Returns the pairs a[i], b[i] of the common leading stretch; empty when the first pair is
		/// already 1 or more apart.
		/// </summary>
		public static List<DeadEndPoint> TryGetFirstNotMatchingPoint(
			List<GpxRoutePoint> a, List<GpxRoutePoint> b)
		{
			var dead = new List<DeadEndPoint>();
			// Points are compared pair by pair up to the length of the shorter list; a pair less
			// than 1 apart counts as shared road, and the search stops at the first pair that does not.
			for (int i = 0; i < a.Count && i < b.Count; i++)
			{
				if (a[i].GetDistanceFrom(b[i]) < 1)
				{
					dead.Add(new DeadEndPoint(a[i], b[i]));
					// The walk also stops once the largest Distance among the collected pairs
					// exceeds 3; the pair that crossed it stays in the list as its last entry.
					if (dead.Select(m => m.Distance).Max() > 3)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}

			return dead;
		}

		/// <summary>
		/// Returns the route ALLANEX works on: a clone given a new GUID string and the colour for
		/// the next route index, or currentRoute itself. Start and end lose their ALLANEX flag so
		/// they are never removed, every point flagged by an earlier run is removed, and all
		/// calculated legs are cleared.
		/// </summary>
		private static RouteViewModel GetSimplifiedRoute(MainViewModel mainViewModel, RouteViewModel currentRoute, bool createClone)
		{
			RouteViewModel allanexRoute = null;

			if (createClone)
			{
				allanexRoute = currentRoute.Clone(Guid.NewGuid().ToString());
				allanexRoute.Color = ColorHelper.GetColor(mainViewModel.Routes.Count);
			}
			else
			{
				allanexRoute = currentRoute;
			}

			// cleanup routepoints, which were set by ALLANEX in previous runs
			allanexRoute.StartPoint.RoutePoint.IsAllanexRoutePoint = null;
			allanexRoute.EndPoint.RoutePoint.IsAllanexRoutePoint = null;

			var allanexRoutePoints = allanexRoute.RoutePoints.Where(p => p.RoutePoint.IsAllanexRoutePoint == true).ToList();
			if (!allanexRoutePoints.IsNullOrEmpty())
			{
				foreach (var allanexRoutePoint in allanexRoutePoints)
				{
					allanexRoute.RoutePoints.Remove(allanexRoutePoint);
				}
			}

			allanexRoute.ClearCalculatedRoutes();
			return allanexRoute;
		}

		/// <summary>
		/// Picks a point at maxDistance minus 3 to 9 (Random.Next excludes 10) along bearing from
		/// center, a tenth of that when the current Bing travel mode is walking. Example:
		/// maxDistance 50 gives 41 to 47, or 4.1 to 4.7 walking. A matched POI is returned instead,
		/// with type POI and its GUID as Source.
		/// </summary>
		public static GpxRoutePoint GetRandomLocation(Location center, double bearing, double maxDistance)
		{
			int minDistanceFactor = 3;
			int maxDistanceFactor = 10;
			double distance = maxDistance - randomDistance.Next(minDistanceFactor, maxDistanceFactor);
			if (TravelModesBing.IsCurrentTravelModeWalking)
			{
				distance /= 10;
			}
			Location location = GetDestination(center, bearing, distance);

			var poi = TryFindMatchingPOI(location, bearing, distance);
			if (poi != null)
			{
				return new GpxRoutePoint { Name = poi.Name, Type = RoutePointTypePOI, Source = poi.GUID, Latitude = poi.Latitude.Value, Longitude = poi.Longitude.Value };
			}
			return new GpxRoutePoint { Latitude = location.Latitude, Longitude = location.Longitude };
		}

		private static POI TryFindMatchingPOI(Location location, double bearing, double maxDistance)
		{
			return null;
		}

		/// <summary>
		/// Builds a zero-size LocationRect whose four edges all sit at the POI's coordinates;
		/// Latitude and Longitude must have values.
		/// </summary>
		private static LocationRect GetLocationRect(POI poi)
		{
			return new LocationRect(poi.Latitude.Value, poi.Longitude.Value, poi.Latitude.Value, poi.Longitude.Value);
		}


		/// <summary>
		/// zur Berechnung des Ziels auf kugelförmiger Oberfläche von einem Stützpunkt mit Azimut und Strecke
		/// </summary>
		/// <param name="distance">in Kilometern</param>
		public static Location GetDestination(Location startPoint, double bearing, double distance)
		{
			// R Erdradius in Kilometern, vereinfacht für Kugeloberfläche (Werte von 6364 bis 6388 vereinbaren)
			double earthRadius = 6371;

			// Kreisteilung in Radianten (1 Radiant (rad) entspricht etwa 57,2960 Grad (°).)

			double geo1 = startPoint.Latitude * (Math.PI / 180); // Breitengrad A in Radianten
			double geol = startPoint.Longitude * (Math.PI / 180); // Längengrad   A in Radianten
			// Spherical destination formula with angular distance distance / earthRadius. Example:
			// from (0, 0), bearing 90, distance 111.19 km the angle is about 0.01745 rad, one
			// degree, giving (0, 1).
			double tc1 = bearing * (Math.PI / 180); // Richtungswinkel in Radianten

			// Breitengrad B in Radianten
			double geo2 = Math.Asin(Math.Sin(geo1) * Math.Cos(distance / earthRadius)
								 + Math.Cos(geo1) * Math.Sin(distance / earthRadius) * Math.Cos(tc1));

			// Längengrad B in Radianten
			double geo22 = geol + Math.Atan2(Math.Sin(tc1) * Math.Sin(distance / earthRadius) * Math.Cos(geo1),
								 Math.Cos(distance / earthRadius) - Math.Sin(geo1) * Math.Sin(geo2));

			// Länge B in Grad
			Location retLocation = new Location(geo2 * (180 / Math.PI), geo22 * (180 / Math.PI));

			return retLocation;
		}

		/// <summary>
		/// Prepends the endpoint of the current route to the subsequent route that starts near the contact point.
		/// </summary>
		public static async Task UpdateSubsequentRouteAsync(MainViewModel mainViewModel, RouteViewModel currentRoute, EditGpxRoutePointViewModel contactPoint)
		{
			// Offers to extend the first filtered route whose first point lies within range 2 of
			// contactPoint by inserting currentRoute's last point in front of it, joining the two
			// routes. Does nothing when connected routes are disabled, no such route exists, it is
			// currentRoute itself, or the user declines. The inserted point gets number 1 and
			// colour 0; RenumberRoutepoints fixes numbering and calculation is queued.
			if (mainViewModel == null || currentRoute == null)
			{
				return;
			}

			if (mainViewModel.IsConnectedRoutesEnabled == false || contactPoint == null)
			{
				return;
			}

			try
			{
				var subsequentRoute = mainViewModel.FilteredRoutes
					.FirstOrDefault(r => r.RoutePoints.Any() && r.RoutePoints.First().IsInRange(contactPoint, 2));

				if (subsequentRoute != null && subsequentRoute != currentRoute)
				{
					if (CustomControls.MessageBoxEx.Show($"{Resources.Text_UpdateSubsequentRoute}\n{subsequentRoute.Name}",
										 new object[] { Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question })
										== MessageBoxResult.Yes)
					{
						var endpoint = currentRoute.RoutePoints.Last();
						var wpResolver = new WayPointResolver();
						var startLocationName = await wpResolver.TryFindLocationNameAsync(endpoint.Latitude, endpoint.Longitude);
						var routePoint = new EditGpxRoutePointViewModel(new GpxRoutePoint { Latitude = endpoint.Latitude, Longitude = endpoint.Longitude }, 1, startLocationName, ColorHelper.GetColor(0));
						subsequentRoute.RoutePoints.Insert(0, routePoint);
						subsequentRoute.RenumberRoutepoints();
						RoutingManager.Current.CalculateRouteQueued(subsequentRoute, true);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.UpdateSubsequentRoute failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Umgekehrt fuer das Vorweg
		/// </summary>
		public static async Task UpdatePrecedingRouteAsync(MainViewModel mainViewModel, RouteViewModel currentRoute, EditGpxRoutePointViewModel contactPoint)
		{
			// Counterpart for the route before: the first filtered route whose last point lies
			// within range 2 of contactPoint gets currentRoute's first point appended once the
			// user agrees, then is renumbered and queued for calculation. Exceptions are logged.
			if (mainViewModel == null || currentRoute == null)
			{
				return;
			}

			if (contactPoint == null)
			{
				return;
			}

			try
			{
				// This searches for a route whose end point lies at the contact point.
				var precedingRoute = mainViewModel.FilteredRoutes
					.FirstOrDefault(r => r.RoutePoints.Any() && r.RoutePoints.Last().IsInRange(contactPoint, 2));

				if (precedingRoute != null && precedingRoute != currentRoute)
				{
					if (CustomControls.MessageBoxEx.Show($"{Resources.Text_UpdateThePrecedingRoute}\n{precedingRoute.Name}",
										 new object[] { Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question })
										== MessageBoxResult.Yes)
					{
						// endpoint here is currentRoute's first point, which becomes the preceding
						// route's new end.
						var endpoint = currentRoute.RoutePoints.First();
						var wpResolver = new WayPointResolver();
						var startLocationName = await wpResolver.TryFindLocationNameAsync(endpoint.Latitude, endpoint.Longitude);
						var routePoint = new EditGpxRoutePointViewModel(new GpxRoutePoint { Latitude = endpoint.Latitude, Longitude = endpoint.Longitude }, 1, startLocationName, ColorHelper.GetColor(0));
						precedingRoute.RoutePoints.Add(routePoint);
						precedingRoute.RenumberRoutepoints();
						RoutingManager.Current.CalculateRouteQueued(precedingRoute, true);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.UpdatePrecedingRoute failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Snaps route points whose IsSnappedToRoad is null onto roads in batches of 80 through
		/// WayPointResolver.SnapPointsToRoadsAsync, then undoes snaps that moved a point too far.
		/// Unless forced, it needs a profile with snapping enabled and at least one unsnapped
		/// point; forcing first resets the snap state via ResetSnapToRoad. The route's own profile
		/// takes precedence over the one passed in.
		/// </summary>
		public static async Task SnapToRoadAsync(RouteViewModel route, RoutingProfileViewModel routingProfile, bool forceSnapToRoad = false)
		{
			if (route == null)
			{
				return;
			}

			if (!forceSnapToRoad)
			{
				if (routingProfile == null || !routingProfile.IsSnapToRoadEnabled)
				{
					return;
				}

				if (!route.RoutePoints.Any(p => p.IsSnappedToRoad == null))
				{
					return;
				}
			}
			else
			{
				route.ResetSnapToRoad();
			}

			try
			{
				var resolver = new WayPointResolver();
				// Positions are recorded before the first batch so RejectImplausibleSnapResults
				// can restore points after any batch, also when the user cancels midway.
				var locationsBeforeSnap = new List<KeyValuePair<EditGpxRoutePointViewModel, Location>>();

				foreach (EditGpxRoutePointViewModel p in route.RoutePoints.Where(p => p.IsSnappedToRoad == null))
				{
					locationsBeforeSnap.Add(new KeyValuePair<EditGpxRoutePointViewModel, Location>(p, new Location(p.Latitude, p.Longitude)));
				}

				foreach (var batch in route.RoutePoints.Where(p => p.IsSnappedToRoad == null).BatchWithTail(80))
				{
					if (ProgressInfoManager.Current.IsCancellationRequested)
					{
						// give already snapped points a chance to rejected the result.
						RejectImplausibleSnapResults(locationsBeforeSnap);
						return;
					}

					var routingProfileOrDefault = route.RoutingProfile ?? routingProfile;
					await resolver.SnapPointsToRoadsAsync(batch.ToList(), routingProfileOrDefault);
				}

				RejectImplausibleSnapResults(locationsBeforeSnap);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(RoutingHelper)}.SnapToRoad failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Puts back each point marked snapped that now lies more than SnapToRoadMaxDistance from
		/// its recorded position, realigns its pushpin and marks it false, so the null filter in
		/// SnapToRoadAsync skips it unless snapping is forced. Example: a move of 0.8 km is undone,
		/// one of 0.3 km stays.
		/// </summary>
		private static void RejectImplausibleSnapResults(
			List<KeyValuePair<EditGpxRoutePointViewModel, Location>> locationsBeforeSnap)
		{
			if (locationsBeforeSnap == null)
			{
				return;
			}

			foreach (var oldLocation in locationsBeforeSnap)
			{
				var routePoint = oldLocation.Key;
				var locationBeforeSnap = oldLocation.Value;

				if (routePoint == null || locationBeforeSnap == null)
				{
					continue;
				}

				// Only points marked as snapped are checked; false or null leaves them as they
				// are.
				if (!routePoint.IsSnappedToRoad.GetValueOrDefault()) continue;

				// The routing API has not failed but the result is implausible.
				// This can happen if a route point is on public transport level (railway station etc.),
				// or on a motorway, and the routing API picks up some connection road.
				// If such a point is snapped to the reulting road, it is better to leave it unchanged.
				double distance = locationBeforeSnap.DistanceFrom(new Location(routePoint.Latitude, routePoint.Longitude));
				if (distance <= SnapToRoadMaxDistance) continue;

				Trace.WriteLine(
					$"{nameof(RoutingHelper)}.SnapToRoad rejected: route point '{routePoint.Name}' " +
					$"of route '{routePoint.Route?.Name}' would have been moved {distance:F3} km " +
					$"({locationBeforeSnap.ToFormattedString()} -> {routePoint.Latitude}, {routePoint.Longitude}), " +
					$"which is beyond the limit of {SnapToRoadMaxDistance:F3} km. The route point is left unchanged.",
					"Warning");

				routePoint.Latitude = locationBeforeSnap.Latitude;
				routePoint.Longitude = locationBeforeSnap.Longitude;
				routePoint.AlignPushpin();
				routePoint.IsSnappedToRoad = false;
			}
		}
	}
}
