using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using DeepL.Model;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Common;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using Location = Microsoft.Maps.MapControl.WPF.Location;
using Point = System.Windows.Point;
using Resources = DorsaTia.Properties.Resources;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// Metadata and helper methods about a route.
	/// </summary>
	public partial class RouteViewModel : ViewModelBase, IInfoProvider
	{
		/// <summary>
		/// Returns the length of the route in meter.
		/// </summary>
		/// <param name="routePoint"></param>
		/// <returns></returns>
		public double GetDistanceFromStart(EditGpxRoutePointViewModel routePoint)
		{
			if (RoutePoints.Count < 2 || routePoint == null)
				return 0;

			try
			{
				if (!HasCalculatedPoints)
				{
					if (RoutePoints.Count == 2)
					{
						var first = RoutePoints.First();
						var last = RoutePoints.Last();
						// With exactly two points, the full straight-line distance is returned
						// whichever point was passed in, even the first.
						return last.GetDistanceFrom(first);
					}
					else if (RoutePoints.Count > 2)
					{
						var index = RoutePoints.IndexOf(routePoint);
						// GetRange(0, index + 1) takes the points up to and including routePoint.
						// If routePoint is not in the list, IndexOf returns -1 and First() on the
						// empty range throws, and the catch returns 0. For the first point the
						// range holds only that point, which also yields 0.
						var routePoints = RoutePoints.ToList().GetRange(0, index + 1);
						double result = 0;
						var previousPoint = routePoints.First();
						foreach (var point in routePoints.SkipFirst())
						{
							// Straight-line legs between consecutive waypoints are summed. For
							// points A, B, C, D and routePoint D, this gives AB + BC + CD.
							result += Math.Abs(point.GetDistanceFrom(previousPoint));
							previousPoint = point;
						}
						return result;
					}
					return 0;
				}
				else
				{
					int? id = 0;
					// The last waypoint has no segment of its own, so its position is found
					// through the final calculated point of the preceding segment.
					if (routePoint.IsLast == true && routePoint.Previous != null && routePoint.Previous.HasCalculatedRoute)
						id = CalculatedPoints.ToList().IndexOf(routePoint.Previous.CurrentCalculatedRoute.RoutePoints.Last());
					else if (routePoint.CurrentCalculatedRoute != null && routePoint.CurrentCalculatedRoute.RoutePoints != null && routePoint.CurrentCalculatedRoute.RoutePoints.Any())
						id = CalculatedPoints.ToList().IndexOf(routePoint.CurrentCalculatedRoute.RoutePoints.First());

					double result = 0;
					// An id of 0 means the segment starts at the first calculated point, and -1
					// means it was not found. Both leave the result at 0.
					if (id > 0)
					{
						// The range covers calculated points up to and including index id.
						var routePoints = CalculatedPoints.ToList().GetRange(0, (int)id + 1);
						var previousPoint = routePoints.First();
						foreach (var point in routePoints.SkipFirst())
						{
							result += Math.Abs(point.GetDistanceFrom(previousPoint));
							previousPoint = point;
						}
					}
					return result;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteViewModel.GetDistanceFromStart failed: {ex}", "Error");
			}
			return 0;
		}

		/// <summary>
		/// Returns a duplicate of this view-model.
		/// </summary>
		/// <param name="guid">The id to be used for binding views.</param>
		/// <returns></returns>
		public RouteViewModel Clone(string guid = null)
		{
			try
			{
				// An empty guid keeps this route's GUID, so the clone binds to the same views as
				// the original.
				if (string.IsNullOrEmpty(guid))
					guid = this.GUID;

				var result = new RouteViewModel(guid);
				// When hydration fails, the failure state and a copy of the header are carried
				// over so the clone reports the same problem.
				if (!EnsureHydrated())
				{
					result.MarkHydrationFailed(GpxSourceFilePath, HydrationFailureMessage);
					result.header = this.header == null ? null : this.header.Clone();
				}

				result.IsSelected = this.IsSelected;
				result.Identifier = this.Identifier;
				result.Name = this.Name;
				result.Description = this.Description;
				result.Color = this.Color;
				result.SortingId = this.SortingId;
				result.TimeType = this.TimeType;
				result.VersionNumber = this.VersionNumber;
				result.VehicleId = this.VehicleId;
				result.RoutingProfileId = this.RoutingProfileId;
				result.HashTags = this.HashTags;

				// Each point is cloned and re-parented to the new route so that edits to the copy
				// never touch this route's points.
				foreach (var point in this.RoutePoints)
				{
					var clone = point.Clone();
					clone.Route = result;
					result.RoutePoints.Add(clone);
				}

				return result;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteViewModel.Clone failed: {ex}", "Error");
			}
			return null;
		}

		public RouteViewModel GetClone(int sortingId)
		{
			try
			{
				var clone = Clone(System.Guid.NewGuid().ToString());
				clone.SortingId = sortingId;
				// The colour is derived from the new sorting id so the copy looks different on the
				// map.
				clone.Color = ColorHelper.GetColor(sortingId);
				// The copy is no longer tied to the source file it was loaded from.
				clone.GpxSourceFilePath = null;
				clone.HashTags = HashTags;
				return clone;
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to clone this route: " + ex.Message, new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
			}
			return null;
		}

		public RouteViewModel GetPartialClone(int index, int count, int sortingId)
		{
			try
			{
				var result = Clone(System.Guid.NewGuid().ToString());
				result.SortingId = sortingId;
				// A range outside the point list throws here and is reported through the message
				// box.
				var routePoints = result.RoutePoints.ToList().GetRange(index, count);
				foreach (var point in result.RoutePoints.ToList())
				{
					// Points are filtered by reference against the kept range. The loop walks a
					// ToList snapshot so that removing from RoutePoints while iterating is
					// allowed.
					if (!routePoints.Contains(point))
					{
						result.RoutePoints.Remove(point);
					}
				}
				var last = result.routePoints.LastOrDefault();
				if (last != null)
				{
					// The new last point would otherwise keep a segment leading to a waypoint that
					// was cut away.
					if (last.HasCalculatedRoute)
					{
						// Remove the calculated routes from the last point.

						last.ClearCalculatedRoutes();
					}
				}

				result.UpdateRoutePointColorsAndNumbers();
				return result;
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show("Failed to clone this route: " + ex.Message, new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
			}
			return null;
		}

		/// <summary>
		/// Returns the ITN string representation of this route.
		/// </summary>
		/// <returns></returns>
		public List<string> GetITNs(bool isAppendPOINameToRoutePointsEnabled)
		{
			var lines = new List<string>();
			try
			{
				if (RoutePoints == null || RoutePoints.Count < 2)
				{
					Trace.WriteLine($"RouteViewModel.GetITNs: '{Name}' hat weniger als zwei Punkte - es entsteht keine ITN-Datei.", "Error");
					return lines;
				}

				foreach (var point in RoutePoints)
				{
					// Coordinates become integers scaled by 100000 with the separator removed in
					// any culture. For example, 48.137154 becomes "4813715". A negative value
					// keeps its sign.
					var lat = Math.Round(point.Latitude, 5).ToString("0.00000").Replace(",", "").Replace(".", "");
					var lon = Math.Round(point.Longitude, 5).ToString("0.00000").Replace(",", "").Replace(".", "");

					// 0 => via,
					// 2 => to,
					// 4 => from,

					var id = 0;
					// First and last are checked in that order, so any point in between stays 0
					// (via).
					if (RoutePoints.IsFirst(point))
						id = 4;
					else if (RoutePoints.IsLast(point))
						id = 2;

					var name = !String.IsNullOrEmpty(point.Name)
						? point.Name
						: point.WaterMarkDisplayText;

					if (isAppendPOINameToRoutePointsEnabled)
					{
						// Ist es keine offizielle POI, wird das Label
						// "POI:<Name>" hinzugefügt.

						LocationRect pointLocationRect = point.Location.GetLocationRect(0.011632);

						if (MainViewModel.Current.POIs.Any(p =>
						{
							// POI's have square area for detecting whether routes are passing
							// through the small area around the location.

							return p.Location.GetLocationRect().Intersects(pointLocationRect);
						}))
						{
							var poi = MainViewModel.Current.POIs.First(p =>
							{
								return p.Location.GetLocationRect().Intersects(pointLocationRect);
							});

							// The name is tagged only once. A name that already mentions the POI
							// gets a short " (POI)" suffix, and any other name gets the full "
							// (POI:name)" suffix.
							if (String.IsNullOrEmpty(name))
								name = $"POI:{poi.Name}";
							else if (name.Contains(poi.Name) && !name.Contains(" (POI"))
								name += " (POI)";
							else if (!name.Contains($" (POI:{poi.Name})"))
								name += $" (POI:{poi.Name})";
						}
					}

					// Longitude comes before latitude, and each line ends with a trailing pipe.
					lines.Add($"{lon}|{lat}|{name}|{id}|");
				}
				// The route name, in quotes, closes the list after all point lines.
				lines.Add($"\"{Name}\"");
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteViewModel.GetITNs failed: {ex}", "Error");
			}
			return lines;
		}

		public string GetDisplayColorHex()
		{
			return ColorExtensions.GetHexString(this.Color);
		}

		public void SetDisplayColorHex(string colorHex)
		{
			this.Color = ColorHelper.FromHexString(colorHex);
		}

		/// <summary>
		/// Removes duplicate checkpoints where the first and second, second and third
		/// are the same, for example.
		/// </summary>
		public void ValidateRoutePoints()
		{
			if (RoutePoints.Count < 2)
				return;

			var result = new List<EditGpxRoutePointViewModel>();
			var previous = RoutePoints.FirstOrDefault();
			foreach (var point in RoutePoints.Skip(1))
			{
				// Only neighbouring points are compared, so a repeated location that is not
				// adjacent stays. A run of three identical points drops the second and third.
				if (point.Location.IsMatch(previous.Location))
				{
					result.Add(point); // mark for removal.
				}
				previous = point;
			}

			// Removal happens after the scan so the collection is not changed while it is being
			// enumerated.
			foreach (var point in result)
				RoutePoints.Remove(point); // remove point.

			UpdateRoutePointColorsAndNumbers();
		}

		public void UpdateRoutePointColorsAndNumbers()
		{
			if (RoutePoints.Count > 0)
			{
				var i = 0;
				foreach (var point in RoutePoints)
				{
					// The colour is taken from the zero-based index, while Number is set after the
					// increment and is therefore one-based.
					point.Color = point.ErmittleAnzeigefarbe(i++, this);
					point.Number = i;
					if (point.Pushpin != null)
					{
						point.Pushpin.Background = new SolidColorBrush(point.Color);
					}
				}
			}
		}

		public bool MatchesLocation(Location location, double maxDistance)
		{
			if (location == null)
				return false;

			// Once any segment is calculated, matching uses the road geometry and not the straight
			// lines between waypoints.
			if (RoutePoints.Any(p => p.HasCalculatedRoute))
				return GpxPointHelper.MatchesLocation(location, CalculatedPoints.ToList(), maxDistance);
			else
				return GpxPointHelper.MatchesLocation(location, RoutePoints.ToList(), maxDistance);
		}

		/// <summary>
		/// Returns true whether this route qualifies as a round trip. A route qualifies as a
		/// round trip if it contains more than four route points and the first and last points
		/// are located in the proximity to each other by a maximum of two meter.
		/// </summary>
		/// <returns></returns>
		public bool IsRoundTrip()
		{
			// Five or more points are required, and the ends must lie within 2 metres of each
			// other.
			if (RoutePoints == null || RoutePoints.Count() <= 4)
				return false;

			var first = RoutePoints.First().RoutePoint;
			var last = RoutePoints.Last().RoutePoint;

			var distance = first.GetDistanceFrom(last);
			return distance < 2;
		}

		/// <summary>
		/// Returns whether all intermediate routes are calculated.
		/// </summary>
		public bool IsCalculationComplete
		{
			get
			{
				// A complete route of n waypoints has n-1 segments, since the last point has none.
				// An empty route gives 0 == -1 and is never complete.
				var result = RoutePoints.Count(p => p.HasCalculatedRoutes) == RoutePoints.Count - 1;
				if (result) return true;
				return false;
			}
		}

		/// <summary>
		/// Returns the RouteMetricsViewModel.
		/// </summary>
		public RouteMetricsViewModel RouteMetrics
		{
			get
			{
				if (routeMetrics == null)
					routeMetrics = new RouteMetricsViewModel();
				return routeMetrics;
			}
		}

		public bool HasRouteMetrics
		{
			get
			{
				return RouteMetrics.IsValid;
			}
		}

		/// <summary>
		/// Adds a new route point using the specified location.
		/// </summary>
		/// <param name="location"></param>
		/// <returns></returns>
		public EditGpxRoutePointViewModel AddRoutePointFromLocation(Location location)
		{
			if (location == null || !location.IsValid())
				return null;

			// The point's number is one-based and its colour index is zero-based. Both are taken
			// before Add, so they match the point's final position.
			var point = new EditGpxRoutePointViewModel(
				new GpxRoutePoint()
				{
					Latitude = location.Latitude,
					Longitude = location.Longitude
				}, RoutePoints.Count + 1, null, ColorHelper.GetColor(RoutePoints.Count));
			RoutePoints.Add(point);
			return point;
		}

		/// <summary>
		/// Returns a route point which should hold a pushpin.
		/// </summary>
		/// <param name="location"></param>
		/// <returns></returns>
		public GpxRoutePoint TryFindMatchingRoutePoint(Location location)
		{
			if (CalculatedPoints == null)
				return null;

			// A point matches if it lies within 0.5 of the location, in the units GpxPointHelper
			// uses.
			return GpxPointHelper.TryGetFirstMatchingRoutePoint(location, CalculatedPoints.ToList(), 0.5);
		}

		private string GetWarningSummaryForTrace()
		{
			try
			{
				var warnings = GetWarnings();
				if (warnings.IsNullOrEmpty())
					return "Grund: keine Warnung vermerkt - siehe die Zeilen von RoutingManager.GetRoutePointRangeIterativeSearch weiter oben.";

				var messages = warnings
					.Where(w => w != null && !string.IsNullOrWhiteSpace(w.Text))
					.Select(w => string.IsNullOrWhiteSpace(w.Hint) ? w.Text.Trim() : $"{w.Text.Trim()} {w.Hint.Trim()}")
					.Distinct()
					.ToList();

				if (messages.Count == 0)
					return "Grund: keine Warnung vermerkt - siehe die Zeilen von RoutingManager.GetRoutePointRangeIterativeSearch weiter oben.";

				return "Grund: " + string.Join(" | ", messages);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RouteViewModel.GetWarningSummaryForTrace failed: {ex}", "Error");
				return string.Empty;
			}
		}

		/// <summary>
		/// Wird von ValidateRoutingSegments gesetzt, wenn die Route keine
		/// CurrentCalculatedRoute hatte.
		/// </summary>
		public bool LastValidationFoundNothingCalculated { get; private set; }

		/// <summary>
		/// Validates the segments of the route. The method outwards the calculated
		/// route of every checkpoint and assigns the start time and the end times
		/// respectively.
		/// </summary>
		public void ValidateRoutingSegments(GpxTimeType timeType)
		{
			try
			{
				LastValidationFoundNothingCalculated = false;

				if (RoutePoints.Count == 0)
					return;

				// Hält bei hydrierbaren Routen nun nicht serialisierbare berechnete
				// Routensegmente. Deshalb wird dieser persistente Verweis adaptiert.

				RoutePoints.ToList().ForEach(p => p.TryReselectCurrentCalculatedRoute());

				var points = RoutePoints.Where(p => p.CurrentCalculatedRoute != null).ToList();
				if (!points.Any())
				{

					LastValidationFoundNothingCalculated = true;

					if (!String.IsNullOrEmpty(Name))
					{
						var warningSummary = GetWarningSummaryForTrace();
						Trace.WriteLine($"RouteViewModel.ValidateRoutingSegments: Route '{Name}' should have calculated routes. {warningSummary}", Properties.Resources.Text_Error);
					}
					return;
				}

				// The start time comes from the first waypoint with a valid time. Failing that, it
				// is the first timed point of the first segment. With neither, no times are
				// assigned.
				var start = RoutePoints.FirstOrDefault(p => p.Time.HasValue && p.Time.IsValid())?.Start;
				if (start == null)
				{
					if (RoutePoints.FirstOrDefault()?.HasCalculatedRoute ?? false)
					{
						start = RoutePoints.First().CurrentCalculatedRoute.RoutePoints.FirstOrDefault(p => p.Time.HasValue)?.Time;
					}
				}
				if (start.HasValue)
				{
					foreach (var point in points)
					{
						// A user-defined speed gives the duration as distance divided by speed, in
						// hours. For example, 150 at 60 gives 2.5 hours. A speed of zero would
						// make the duration infinite, and AddHours would throw into the catch.
						if (point.RoutingProfile != null && point.RoutingProfile.HasUserDefinedAverageSpeed)
						{
							point.Start = start;
							point.CurrentCalculatedRoute.Route.Start = point.Start;
							point.CurrentCalculatedRoute.Validate(point.RoutingProfile);

							// Berechne Dauer aus Gesamtlänge / Durchschnittsgeschwindigkeit.
							// Bleibt konstant auch ohne berechnete Zeiten.

							double duration = (double)point.CurrentCalculatedRoute.TotalDistance / point.RoutingProfile.RoutingAverageDrivingSpeed.Value;
							point.End = start.Value.AddHours(duration);
							point.CurrentCalculatedRoute.Route.End = point.End;
							point.CurrentCalculatedRoute.Route.Duration = point.Duration;
							point.Speed = point.RoutingProfile.RoutingAverageDrivingSpeed.Value;
						}
						else
						{
							point.Start = start;
							// Without a user-defined speed, the segment's own Duration is used.
							point.End = start + point.Duration;

							// Erst wenn keine Durchschnittsgeschwindigkeit / Reisegeschwindigkeit
							// zur Verfügung steht, wird die globale Standardeinstellung verwendet.

							if (point.CurrentCalculatedRoute.AverageSpeed.HasValue)
								point.Speed = point.CurrentCalculatedRoute.AverageSpeed.Value;
							else
								point.Speed = Settings.Default.AverageDrivingSpeed;

							point.CurrentCalculatedRoute.Route.Start = point.Start;
							point.CurrentCalculatedRoute.Route.End = point.End;
							point.CurrentCalculatedRoute.Validate();
						}
						// Segments are chained, so each one starts where the previous one ended.
						start = point.End;
					}

					// Synchronize start and end.

					var first = RoutePoints.Last(p => p.CurrentCalculatedRoute != null);
					var last = RoutePoints.Last();
					if (first != last)
						last.Start = first.End;

				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ValidateRoutingSegments failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Method can be invoked to align the pushpins to the top left corner of the
		/// AnchorFrame element every time the map's CenterChanged or ZoomChanged events
		/// are invoked, for example.
		/// </summary>
		public void AlignPushpins()
		{
			if (RoutePoints.Any())
			{
				RoutePoints.ToList().ForEach(p => p.AlignPushpin());
			}
		}

		public EditGpxRoutePointViewModel GetPrecedingRoutePoint(double latitude, double longitude)
		{
			var referencePoint = new GpxPoint() { Latitude = latitude, Longitude = longitude };

			var dict = new Dictionary<EditGpxRoutePointViewModel, double>();
			// When shaping points are enabled, only via points are candidates.
			foreach (var item in (MainViewModel.IsShapingPointsEnabled
				? RoutePoints.Where(p => p.IsViaPoint == true).ToList()
				: RoutePoints.ToList()))
			{
				// Ignores points that don't have any calculated points
				// so a distance to their calculated points could be determined.

				if (item.HasCalculatedRoute)
				{
					// Each candidate is scored by the closest of its calculated points to the
					// reference location.
					var distance = item.CurrentCalculatedRoute.RoutePoints.Select(p => p.GetDistanceFrom(referencePoint)).Min();
					dict.Add(item, distance);
				}
			}

			// Note: The dictionary does not necessarily contain any items if none of the points has a calculated route.

			if (dict.Any())
			{
				var minDistance = dict.Select(c => c.Value).Min();
				// On a tie, whichever entry the dictionary yields first is returned.
				return dict.FirstOrDefault(c => c.Value == minDistance).Key; // Some route is closest to the specified location.
			}
			return null; // No preceeding route point found.
		}

		/// <summary>
		/// Returns the closest route point to an map view's cursor mouse pointer using the latitude
		/// and longitude as a reference point.
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		/// <returns></returns>
		public GpxRoutePoint GetPrecedingCalculatedRoutePoint(double latitude, double longitude)
		{
			var referencePoint = new GpxPoint() { Latitude = latitude, Longitude = longitude };

			var dict = new Dictionary<GpxRoutePoint, double>();
			foreach (var item in RoutePoints)
			{
				// Ignores points that don't have any calculated points
				// so a distance to their calculated points could be determined.

				if (item.HasCalculatedRoute)
				{
					var distance1 = item.CurrentCalculatedRoute.RoutePoints.Select(p => p.GetDistanceFrom(referencePoint)).Min();
					// The exact distance is recomputed to pick the point. The same computation
					// yields the same value, so a match is always found.
					var routePoint = item.CurrentCalculatedRoute.RoutePoints.FirstOrDefault(p => p.GetDistanceFrom(referencePoint) == distance1);
					// Add throws if two segments share the same GpxRoutePoint instance.
					dict.Add(routePoint, distance1);
				}
			}

			// Note: The dictionary does not necessarily contain any items if none of the points has a calculated route.

			if (dict.Any())
			{
				var minDistance = dict.Select(c => c.Value).Min();
				return dict.FirstOrDefault(c => c.Value == minDistance).Key; // Some route is closest to the specified location.
			}
			return null;
		}
	}
}
