/*
 * Computes the read-only values that describe a route for display and export, and reorders or
 * thins its points. When IsHeaderOnly is set, Start, End, Duration, DurationWithTraffic and
 * Distance read from header. Otherwise they walk RoutePoints, where each point holding a
 * calculated route contributes that leg's durations. Arrival adds the summed durations to Start,
 * and most export filenames fall back to Start's date. ClipRoutePoints and Reverse rebuild
 * RoutePoints in place and renumber the points; Clip then sends a RouteChangedMessage, while
 * Reverse recomputes timestamps and colors.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
	public partial class RouteViewModel : ViewModelBase, IInfoProvider
	{
		#region Properties

		/// <summary>
		/// Every path, including the catch, returns a value: the header date, the first point's
		/// Start, or DateTime.Now. The filename getters below read Start.Value on it.
		/// </summary>
		public DateTime? Start
		{
			get
			{
				if (IsHeaderOnly)
				{
					if (header != null && header.Date != null)
						return header.Date;
					else
						return DateTime.Now;
				}

				try
				{
					// Without a time type, or with Undefined, point times are not consulted and
					// the route is treated as starting now.
					if (!TimeType.HasValue || TimeType == DorsaTia.Core.Gpx.GpxTimeType.Undefined)
						return DateTime.Now;

					if (RoutePoints.FirstOrDefault() != null && RoutePoints.First().Start != null)
						return RoutePoints.FirstOrDefault().Start;
					else
						return DateTime.Now;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel Start.Get failed: {ex}");
				}

				return DateTime.Now;
			}
		}

		public DateTime? End
		{
			get
			{
				if (IsHeaderOnly)
				{
					// A header-only end is the header date plus the header duration, and is null
					// when either is missing.
					if (header != null && header.Date != null && header.Duration != null)
						return header.Date.Value.Add(header.Duration.Value);

					return null;
				}

				try
				{
					if (!TimeType.HasValue || TimeType == DorsaTia.Core.Gpx.GpxTimeType.Undefined)
					{
						// Without point times, the end is projected from now by the traffic
						// duration; a duration of 365 days or more is not projected and ends in
						// null.
						if (DurationWithTraffic != null && DurationWithTraffic.Value.TotalDays < 365)
							return DateTime.Now.AddSeconds(DurationWithTraffic.Value.TotalSeconds);

						if (Duration != null && DurationWithTraffic != null && DurationWithTraffic.Value.TotalDays < 365)
							return DateTime.Now.AddSeconds(Duration.Value.TotalSeconds);

						return null;
					}
					else
					{
						// Takes the End of the last point that has one, so trailing points without
						// an End are skipped.
						if (RoutePoints.LastOrDefault(p => p.End != null)?.End != null)
							return RoutePoints.LastOrDefault(p => p.End != null).End;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel End.Get failed: {ex}");
				}

				return null;
			}
		}

		public TimeSpan? Duration
		{
			get
			{
				if (IsHeaderOnly)
				{
					return header?.Duration;
				}

				try
				{
					// A single calculated leg without a duration makes the total unknown rather
					// than too small, and points without a calculated route are skipped. With no
					// calculated legs the sum is 0, giving TimeSpan.Zero. Example: legs of 600 s
					// and 900 s give 1500 s, which is 25 minutes.
					if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.Duration == null))
						return null;

					double? duration = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute).Sum(r => r.Duration.Value.TotalSeconds);

					if (duration != null)
						return TimeSpan.FromSeconds((double)duration);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel Duration.Get failed: {ex}");
				}

				return null;
			}
		}

		/// <summary>
		/// Sums DurationWithPause the same way as Duration, but has no header-only branch, so a
		/// header-only route is summed over its points.
		/// </summary>
		public TimeSpan? DurationWithPause
		{
			get
			{
				try
				{
					if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.DurationWithPause == null))
						return null;

					double? duration = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute).Sum(r => r.DurationWithPause.Value.TotalSeconds);

					if (duration != null)
						return TimeSpan.FromSeconds((double)duration);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel DurationWithPause.Get failed: {ex}");
				}

				return null;
			}
		}

		public TimeSpan? DurationWithTraffic
		{
			get
			{
				// Header-only routes report the header duration here as well, the same value as
				// Duration.
				if (IsHeaderOnly)
				{
					return header?.Duration;
				}

				try
				{
					if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.DurationWithTraffic == null))
						return null;

					double? duration = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute).Sum(r => r.DurationWithTraffic.Value.TotalSeconds);

					if (duration != null)
						return TimeSpan.FromSeconds((double)duration);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel DurationWithTraffic.Get failed: {ex}");
				}

				return null;
			}
		}

		public TimeSpan? DurationWithTrafficWithPause
		{
			get
			{
				try
				{
					if (RoutePoints.Any(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.DurationWithTrafficWithPause == null))
						return null;

					double? duration = RoutePoints.Where(p => p.HasCalculatedRoute).Select(p => p.CurrentCalculatedRoute).Sum(r => r.DurationWithTrafficWithPause.Value.TotalSeconds);

					if (duration != null)
						return TimeSpan.FromSeconds((double)duration);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine($"RouteViewModel DurationWithTrafficWithPause.Get failed: {ex}");
				}

				return null;
			}
		}

		public DateTime? Arrival
		{
			get
			{
				// Needs at least one calculated leg and uses the fullest duration available:
				// traffic with pause, then pause, then plain Duration; DurationWithTraffic alone
				// is never used. Example: Start 08:00 plus 2 h 30 min of traffic with pause gives
				// 10:30.
				if (RoutePoints.Any(p => p.HasCalculatedRoute))
				{
					if (Start != null && DurationWithTrafficWithPause != null)
						return Start.Value.AddTicks(DurationWithTrafficWithPause.Value.Ticks);

					if (Start != null && DurationWithPause != null)
						return Start.Value.AddTicks(DurationWithPause.Value.Ticks);

					if (Start != null && Duration != null)
						return Start.Value.AddTicks(Duration.Value.Ticks);
				}

				return null;
			}
		}

		public string ArrivalDisplayText
		{
			get
			{
				// Day.month.year with a 24-hour clock, for example "Text_Arrival: 05.03.yyyy
				// 14:07" in that pattern.
				if (Arrival != null)
					return Resources.Text_Arrival + ": " + Arrival.Value.ToString("dd.MM.yyyy HH:mm");

				return Resources.Text_ArrivalNotAvailable;
			}
		}

		public DateTime DateTimeMinimum
		{
			get
			{
				// DateTime.Now already has Local kind, so ToLocalTime returns it unchanged.
				return DateTime.Now.ToLocalTime();
			}
		}


		public string FilenameGPX
		{
			get
			{
				// The route name plus extension, with invalid characters removed. The
				// yyyy-MM-dd-Route name built from Start is used only if that leaves an empty
				// string; the other text formats below follow the same pattern.
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".gpx");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.gpx";
			}
		}

		public string FilenameJSON
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".json");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.json";
			}
		}

		public string FilenameHTML
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".html");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.html";
			}
		}

		public string FilenameXML
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".xml");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.xml";
			}
		}

		public string FilenameDOCX
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".docx");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.docx";
			}
		}

		public string FilenameXLSX
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".xlsx");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.xlsx";
			}
		}
		public string FilenameITN
		{
			get
			{
				string filename = FilenameHelper.RemoveInvalidCharactersFromFilename(name + ".itn");

				if (!string.IsNullOrEmpty(filename))
					return filename;

				return Start.Value.ToString("yyyy-MM-dd") + "-Route.itn";
			}
		}

		public string FilenameJPG
		{
			get
			{
				// Image and video names use only the start date and ignore the route name.
				return Start.Value.ToString("yyyy-MM-dd") + "-Route.jpg";
			}
		}

		public string FilenamePNG
		{
			get
			{
				return Start.Value.ToString("yyyy-MM-dd") + "-Route.png";
			}
		}

		public string FilenameMP4
		{
			get
			{
				return Start.Value.ToString("yyyy-MM-dd") + "-Route.mp4";
			}
		}

		public bool? IsRoundtrip
		{
			get
			{
				try
				{
					if (Distance > 0 && StartPoint != null && EndPoint != null)
					{
						double distance = StartPoint.GetDistanceFrom(EndPoint);

						// Start and end must be less than 1 apart, and the route must be more than
						// twice that gap. Example: a route of 40 with a gap of 0.5 is a roundtrip;
						// a route of 0.8 with the same gap is not, because 0.8 is not greater than
						// 1.0.
						if (distance < Distance && distance < 1 && Distance > distance * 2)
							return true;
						else
							return false;
					}
				}
				catch (Exception)
				{
				}

				return null;
			}
		}

		public bool? IsMountainous
		{
			get
			{
				try
				{
					if (Distance > 0 && RouteMetrics != null)
					{
						if (RouteMetrics.ElevationDeltaTotal != null)
						{
							// Min throws on an empty sequence when no point has an elevation; the
							// catch then yields null.
							double? minElevation = RoutePoints?.Where(p => p.Elevation != null).Select(p => p.Elevation.Value).Min();

							if (minElevation != null)
							{
								// Needs an elevation range over 1000 and more than 30 of total
								// elevation change per unit of distance. Example: a range of 1200
								// and a total change of 1500 over a distance of 40 gives 37.5, so
								// the route is mountainous.
								if (RouteMetrics.MaxElevation.Value - minElevation.Value > 1000)
								{
									if (RouteMetrics.ElevationDeltaTotal / Distance > 30)
										return true;
									else
										return false;
								}

								return false;
							}
						}
					}
				}
				catch (Exception)
				{
				}

				return null;
			}
		}

		public double Distance
		{
			get
			{
				if (IsHeaderOnly)
				{
					if (header == null || header.Distance == null)
						return 0;

					return header.Distance.Value;
				}

				// Zero or one point has no leg, so the distance is 0.
				if (RoutePoints?.Count < 2 )
					return 0;

				double d = 0;
				// Sums the straight distances between consecutive points. Example: gaps of 2 and 3
				// between three points give 5.
				EditGpxRoutePointViewModel lastrp = RoutePoints.First();
				foreach (EditGpxRoutePointViewModel rp in RoutePoints.Skip(1))
				{
					d += rp.GetDistanceFrom(lastrp);
					lastrp = rp;
				}

				return d;
			}
		}

		public double AverageSpeed
		{
			get
			{
				return 50;
			}
		}
		#endregion Properties

		#region Methods

		public override string ToString()
		{
			try
			{
				// Any exception raised while reading the properties falls back to the plain type
				// name.
				return $"Route: {Name} IsSelected={IsSelected} Start: {Start} End: {End} Duration: {Duration} Traffic: {DurationWithTraffic} Version: {VersionNumber}";
			}
			catch (Exception) { return "RouteViewModel"; }
		}

		public void ClipRoutePoints()
		{
			if (RoutePoints?.Count > Settings.Default.RoutingPointsMaximum)
			{
				// Rounded step between kept points, for example 250 points with a maximum of 100
				// gives 2.5, rounded up to 3, keeping points 0, 3, 6 and so on (84
				// points). Rounding up keeps at most the maximum, and the last
				// point is kept only when the step lands on it.
				int interval = (int)Math.Ceiling(RoutePoints.Count / ((double)Settings.Default.RoutingPointsMaximum));

				// The points are copied first because RoutePoints is cleared and refilled from
				// this copy.
				List<EditGpxRoutePointViewModel> tmpPoints = new List<EditGpxRoutePointViewModel>();
				tmpPoints.AddRange(RoutePoints);

				RoutePoints.Clear();
				int number = 1;
				for (int i = 0; i < tmpPoints.Count; i += interval)
				{
					// Kept points are renumbered from 1 in their new order.
					tmpPoints[i].Number = number++;
					RoutePoints.Add(tmpPoints[i]);
				}

				// A single message is sent after the rebuild, not one per added point.
				Messenger.Default.Send(new RouteChangedMessage(this));
			}
		}

		/// <summary>
		/// Compares all parameter of two routes.
		/// </summary>
		/// <param name="route">The other route to compare for.</param>
		/// <returns>Returns false if no route is given or the other route has less than two routepoints.</returns>
		public bool EqualsRoute(RouteViewModel route)
		{
			if (route == null ||
				route.RoutePoints == null || route.RoutePoints.Count < 2)
				return false;

			// Only check for basic parameter
			if (Name == route.Name &&
				Distance.EqualsWithPrecision(route.Distance, 3) &&
				RoutePoints.Count == route.RoutePoints.Count &&
				RoutePoints.First().Name == route.RoutePoints.First().Name &&
				RoutePoints.First().Longitude.EqualsWithPrecision(route.RoutePoints.First().Longitude, 4) &&
				RoutePoints.First().Latitude.EqualsWithPrecision(route.RoutePoints.First().Latitude, 4) &&
				RoutePoints.Last().Name == route.RoutePoints.Last().Name &&
				RoutePoints.Last().Longitude.EqualsWithPrecision(route.RoutePoints.Last().Longitude, 4) &&
				RoutePoints.Last().Latitude.EqualsWithPrecision(route.RoutePoints.Last().Latitude, 4))
			{
				// Only the name, the distance, the point count and the names and coordinates of
				// the first and last points must match; intermediate points are not compared.
				return true;
			}

			return false;
		}

		public void Reverse()
		{
			if (IsValid && RoutePoints != null && RoutePoints.Count > 1)
			{
				// The reversed order is stored in tmp before RoutePoints is cleared, so it
				// survives the Clear.
				List<EditGpxRoutePointViewModel> tmp = new List<EditGpxRoutePointViewModel>();
				// RoutePoints umkehren
				tmp.AddRange(RoutePoints.Reverse());

				RoutePoints.Clear();
				foreach (EditGpxRoutePointViewModel rp in tmp)
				{
					RoutePoints.Add(rp);
				}

				// Für alle bisher berechneten Routen zusätzlich noch die berechneten Routen umkehren.
				foreach (EditGpxRoutePointViewModel rp in RoutePoints)
				{
					// A point's calculated routes describe the leg to its next point. After
					// reversal, the leg from rp to nextrp was stored on nextrp, so rp takes
					// nextrp's routes and reverses each one. Walking front to back lets rp read
					// nextrp's routes before nextrp's own entries are replaced in the following
					// iteration.
					EditGpxRoutePointViewModel nextrp = RoutePoints.GetNext(rp);
					if (nextrp != null && nextrp.HasCalculatedRoute)
					{
						rp.ClearCalculatedRoutes();
						rp.CurrentCalculatedRoute = nextrp.CurrentCalculatedRoute;

						foreach (CalculatedRouteViewModel calroute in nextrp.CalculatedRoutes)
						{
							calroute.Reverse();
							rp.CalculatedRoutes.Add(calroute);
						}
					}
					// The last point has no following leg, so it keeps no calculated routes.
					if (RoutePoints.IsLast(rp))
						rp.ClearCalculatedRoutes();
				}

				// Alle Zeiten neu berechnen.
				GpxPointHelper.UpdateTimeStamps(RoutePoints.ToList(), RoutePoints.Last().Start);
				UpdateRoutePointColorsAndNumbers();
			}
		}

		#endregion Methods
	}
}
