/*
 * Builds a route view model from GPX data and supports loading its body later. A route can start
 * as a header-only shell built from a LastLoadedGpxFile. Its GpxHydrationState holds HydrateCore,
 * which reads the route body from the source file and hands it to InitializeFromGpxRoute. That
 * method turns the GPX points into numbered route points with attached calculated segments while
 * change notifications are held back. The header is kept as a baseline for IsHeaderModified and is
 * written out by WriteHeaderTo, so shell cloning and bounds checks work without a load; a second
 * constructor builds a two-point route from a point list.
 */
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Media;
using DorsaTia.AzureMaps.Api;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.GraphHopper.Api;
using DorsaTia.HERE.Api;
using DorsaTia.Helpers;
using DorsaTia.HttpServer;
using DorsaTia.Managers;
using DorsaTia.Migrations;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Valhalla;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	public partial class RouteViewModel : ViewModelBase, IInfoProvider
	{
		#region Methods

		/// <summary>
		/// Builds the route from parsed GPX data. Every non-"calc" point becomes a numbered route
		/// point, and the "calc" points that follow it become its single calculated segment. Timing
		/// from the route comment is applied to each segment. The method then shapes the route and
		/// refreshes once in the finally block.
		/// </summary>
		void InitializeFromGpxRoute(GpxRoute gpxRoute, string creator)
        {
			var mainViewModel = MainViewModel;
			// Bulk-Unterdrückung bis zum Ende des Aufbaus.
			var masterWasSuspended = mainViewModel?.IsPropertyChangedSuspended ?? false;
			// Both flags are saved before being set, so a call made during an outer bulk update
			// restores that outer state instead of clearing it.
			var selfWasBulk = isBulkUpdating;
			isBulkUpdating = true;
			try
			{
				// A route-level vehicle or profile wins; otherwise the first point's value is
				// used, which is null when there are no points.
				VehicleId = gpxRoute.VehicleId != null ? gpxRoute.VehicleId : gpxRoute.RoutePoints.FirstOrDefault()?.Vehicle;
				RoutingProfileId = gpxRoute.RoutingProfileId != null ? gpxRoute.RoutingProfileId : gpxRoute.RoutePoints.FirstOrDefault()?.RoutingProfile;
				if (!String.IsNullOrEmpty(gpxRoute.HashTags))
				{
					HashTags = gpxRoute.HashTags;
				}

				// If the file gives no hash tags and none are already set, the main view model's
				// current hash-tag filter is used.
				if (String.IsNullOrEmpty(HashTags) && mainViewModel != null)
				{
					HashTags = mainViewModel.HashTagFilter;
				}

				// Zero or one point keeps the default new-route name and builds no route points at
				// all.
				if (gpxRoute == null || gpxRoute.RoutePoints == null || gpxRoute.RoutePoints.Count <= 1)
				{
					Name = Resources.Text_NewRoute;
				}
				else
				{
					CSVHelper.TryGetDateTime("Start=", gpxRoute.Comment, new char[] { '|' });
					CSVHelper.TryGetDateTime("End=", gpxRoute.Comment, new char[] { '|' });
					var duration = CSVHelper.TryGetTimeSpan("Duration=", gpxRoute.Comment, new char[] { '|' });
					var durationWithTraffic = CSVHelper.TryGetTimeSpan("DurationWithTraffic=", gpxRoute.Comment, new char[] { '|' });
					// The factor turns each segment's duration into its traffic duration. For
					// example, Duration=3600 s and DurationWithTraffic=4500 s give 1.25, so a
					// 40-minute segment gets 50 minutes with traffic. A base duration under one
					// second leaves the factor at 1.0, which avoids dividing by zero.
					double factor = 1.0;
					if (duration.HasValue && durationWithTraffic.HasValue)
					{
						if (duration.Value.TotalSeconds >= 1.0)
						{
							factor = durationWithTraffic.Value.TotalSeconds / duration.Value.TotalSeconds;
						}
					}

					var timeType = CSVHelper.TryGetString("TimeType=", gpxRoute.Comment, new char[] { '|' });
					if (!string.IsNullOrEmpty(timeType))
					{
						// Enum.Parse throws on a name that is not a GpxTimeType member;
						// HydrateCore catches such an exception and reports failure.
						TimeType = (GpxTimeType)Enum.Parse(typeof(GpxTimeType), timeType);
					}

					// Main view model notifications stay suspended while points are added; the
					// finally block restores whatever value was there before.
					if (mainViewModel != null)
						mainViewModel.IsPropertyChangedSuspended = true;

					int index = 0;
					foreach (var routePoint in gpxRoute.RoutePoints)
					{
						// "calc" points never become route points themselves; they are only
						// gathered into the preceding point's segment.
						if (routePoint.Source != "calc")
						{
							// Numbers start at 1 and colors follow the count of non-calc points,
							// so skipped calc points leave no gaps in numbering or colors.
							var newEditGpxRoutePoint = new EditGpxRoutePointViewModel(routePoint, index + 1, routePoint.Name, ColorHelper.GetColor(index));
							if (mainViewModel != null)
							{
								// The vehicle is matched by GUID in the garage and stays null when
								// no vehicle matches.
								newEditGpxRoutePoint.Vehicle = mainViewModel.RoutingOptionsViewModel.GarageViewModel.Vehicles.FirstOrDefault(v => v.GUID == routePoint.Vehicle);
							}
							ReadRoutingProfile(routePoint, newEditGpxRoutePoint);
							RoutePoints.Add(newEditGpxRoutePoint);
							index++;
							// PunktAufbauProbe, when set, receives the running count of route
							// points built so far.
							PunktAufbauProbe?.Invoke(index);

							var next = gpxRoute.RoutePoints.NextOrDefault(routePoint);
							if (next != null && next.Source == "calc")
							{
								var newRoute = new GpxRouteEx(gpxRoute.Comment);
								newRoute.Start = newEditGpxRoutePoint.Start;
								// The end time is the Time of the next non-calc point, so the calc
								// points in between do not set the segment's length.
								newRoute.End = gpxRoute.RoutePoints.Where(p => p.Source != "calc").GetNext(routePoint)?.Time;
								newRoute.Duration = null;
								newRoute.DurationWithTraffic = null;
								newRoute.ItineraryItemsBase64 = routePoint.ItineraryItems;
								if (newRoute.Start.HasValue && newRoute.End.HasValue)
								{
									newRoute.Duration = newRoute.End.Value - newRoute.Start.Value;
									if (factor != 1.0)
									{
										newRoute.DurationWithTraffic = TimeSpan.FromSeconds(newRoute.Duration.Value.TotalSeconds * factor);
									}
									else
									{
										newRoute.DurationWithTraffic = newRoute.Duration;
									}
								}

								// For points [A, c1, c2, B], A's next point is c1 at index 1. The
								// first non-calc point from there is B at index 3, so count is 2
								// and c1 and c2 form A's segment. With no later non-calc point,
								// every point to the end of the list is taken.
								int firstIndex = gpxRoute.RoutePoints.IndexOf(next);
								var nextRoutePoint = gpxRoute.RoutePoints.Skip(firstIndex).FirstOrDefault(p => p.Source != "calc");
								int count = nextRoutePoint != null ? gpxRoute.RoutePoints.IndexOf(nextRoutePoint) - firstIndex : gpxRoute.RoutePoints.Count - firstIndex;
								newRoute.RoutePoints.AddRange(gpxRoute.RoutePoints.Skip(firstIndex).Take(count));
								newEditGpxRoutePoint.CalculatedRoutes.Add(new CalculatedRouteViewModel(newRoute, "1/1", ColorHelper.GetColor(index)));
								newEditGpxRoutePoint.TryReselectCurrentCalculatedRoute();
							}
							else if (routePoint.RoutePoints != null && routePoint.RoutePoints.Any())
							{
								// Support reading GpxPoints from route points
								var newRoute = new GpxRouteEx(routePoint.Name);
								// Without following calc points, points nested inside the route
								// point itself become its segment. They are copied into a new
								// route and then removed from the source point.
								foreach (var point in routePoint.RoutePoints)
								{
									newRoute.RoutePoints.Add(new GpxRoutePoint
									{
										Latitude = point.Latitude,
										Longitude = point.Longitude,
										Elevation = point.Elevation,
										Time = point.Time,
										Name = point.Name,
										Bearing = point.Bearing,
										Speed = point.Speed,
										Source = point.Source
									});
								}
								routePoint.RoutePoints.Clear();

								if (newRoute.RoutePoints.Any())
								{
									routePoint.RoutePoints.Clear();

									newRoute.Start = newEditGpxRoutePoint.Start;
									// Unlike the calc branch, the end time here comes from the
									// very next point in the full list, whether it is calc or not.
									newRoute.End = gpxRoute.RoutePoints.GetNext(routePoint)?.Time;
									if (newRoute.Start.HasValue && newRoute.End.HasValue)
									{
										newRoute.Duration = newRoute.End.Value - newRoute.Start.Value;
										if (factor != 1.0)
										{
											newRoute.DurationWithTraffic = TimeSpan.FromSeconds(newRoute.Duration.Value.TotalSeconds * factor);
										}
										else
										{
											newRoute.DurationWithTraffic = newRoute.Duration;
										}
									}
									newEditGpxRoutePoint.CalculatedRoutes.Add(new CalculatedRouteViewModel(newRoute, "1/1", ColorHelper.GetColor(index)));
									newEditGpxRoutePoint.TryReselectCurrentCalculatedRoute();
								}
							}
						}
					}

					// Without a name in the file, the name becomes "Route: " plus the short date
					// of Start, or today's date when Start has no value.
					string str = Start.HasValue ? Start.Value.ToShortDateString() : DateTime.Today.ToShortDateString();
					Name = !String.IsNullOrEmpty(gpxRoute.Name) ? gpxRoute.Name : "Route: " + str;
					Description = gpxRoute.Description;

					// Segment validation with arrival timing runs only when at least one route
					// point has a calculated route.
					if (RoutePoints.Any(p => p.HasCalculatedRoute))
					{
						ValidateRoutingSegments(GpxTimeType.Arrival);
					}
				}

				// The Disabled option runs DoAutoShaping. When the creator is the Garmin desktop
				// app and shaping points are enabled, via points become pauses of 5 and lose their
				// shaping and refined flags, and auto-shaping runs only if there are no via
				// points. Every other case auto-shapes.
				if (Settings.Default.ShapingPointOption == (int)ShapingPointOptionEnum.Disabled)
				{
					DoAutoShaping();
				}
				else if ((creator == @"Garmin Desktop App") && MainViewModel.IsShapingPointsEnabled)
				{
					if (RoutePoints.Any(p => p.IsViaPoint == true))
					{
						foreach (var point in RoutePoints.Where(p => p.IsViaPoint == true).ToList())
						{
							point.SetPause(5);
							point.IsShapingPoint = false;
							point.IsRefinedRoutePoint = false;
						}
					}
					else
					{
						DoAutoShaping();
					}
				}
				else
				{
					DoAutoShaping();
				}
			}
			finally
			{
				// Suspension exakt wie gesetzt wieder aufheben, dann einmalig auffrischen.
				if (mainViewModel != null)
					mainViewModel.IsPropertyChangedSuspended = masterWasSuspended;
				// The refresh runs only when no outer bulk update was active, so nested builds
				// refresh once at the outermost level. Refresh errors are logged and not rethrown,
				// so they cannot replace an exception coming from the try block.
				isBulkUpdating = selfWasBulk;
				if (!isBulkUpdating)
				{
					try
					{
						RefreshRoutePointsAndArrival();
					}
					catch (Exception ex)
					{
						Trace.WriteLine(string.Format("RouteViewModel.InitializeFromGpxRoute: Auffrischen nach dem Aufbau fehlgeschlagen: {0}", ex), "Error");
					}
				}
			}
        }

		#endregion

		/// <summary>
		/// Metadata of the list entry this route was created from.
		/// </summary>
		public LastLoadedGpxFile Header
		{
			get { return this.header; }
		}

		/// <summary>
		/// Die Lade-Zustandsmaschine fuer das nachgeladene Profil.
		/// </summary>
		GpxHydrationState Hydration
		{
			// A route built without a header gets an empty state here on first access, so the
			// flags below never read a null state.
			get { return this.hydration ?? (this.hydration = new GpxHydrationState()); }
		}

		/// <summary>
		/// True for a route that exists only as its list header (nothing of the body
		/// loaded).
		/// </summary>
		public bool IsHeaderOnly
		{
			get { return Hydration.IsHeaderOnly; }
		}

		/// <summary>
		/// True erst wenn das Profil wirklich aufgebaut ist.
		/// </summary>
		public bool IsHydrated
		{
			get { return Hydration.IsHydrated; }
		}

		/// <summary>
		/// True when the last hydration attempt failed.
		/// </summary>
		public bool HasHydrationFailed
		{
			get { return Hydration.HasFailed; }
		}

		/// <summary>
		/// Status text of the last failed hydration attempt.
		/// </summary>
		public string HydrationFailureMessage
		{
			get { return Hydration.FailureMessage; }
		}

		/// <summary>
		/// Header-Only-Profil. Die Metadaten bleiben in header; der Voll-Aufbau wird
		/// bei Bedarf ueber LazyGpxLoader.ReadRoute ausgefuehrt.
		/// </summary>
		public RouteViewModel(LastLoadedGpxFile headerInfo)
		{
			if (headerInfo == null)
				throw new ArgumentNullException(nameof(headerInfo));

			this.header = headerInfo.Clone();
			// An empty header Guid is replaced with a freshly generated GUID.
			GUID = String.IsNullOrEmpty(headerInfo.Guid) ? System.Guid.NewGuid().ToString() : headerInfo.Guid;
			Identifier = headerInfo.Identifier;
			GpxSourceFilePath = headerInfo.Filename;
			SortingId = headerInfo.SortingId;
			Name = headerInfo.Name;
			Description = headerInfo.Description;
			HashTags = headerInfo.HashTags;
			if (!string.IsNullOrEmpty(headerInfo.ColorHex))
			{
				Color = ColorHelper.FromHexString(headerInfo.ColorHex);
			}
			else
			{
				// Without a stored hex color, a palette color is picked by SortingId.
				Color = ColorHelper.GetColor(headerInfo.SortingId);
			}
			// The state gets the file name and HydrateCore, whose bool result reports whether
			// loading succeeded.
			hydration = new GpxHydrationState(headerInfo.Filename, this.HydrateCore);
			// IsDirty is cleared after all the setters above, so the new shell starts out
			// unmodified.
			IsDirty = false;
		}

		/// <summary>
		/// Resets the failed state so the next hydration attempt runs again. Does NOT
		/// load.
		/// </summary>
		public void RetryHydration()
		{
			Hydration.ResetFailure();
		}

		/// <summary>
		/// Laedt bei Bedarf und liefert, ob das Profil danach aufgebaut ist.
		/// </summary>
		public bool EnsureHydrated()
		{
			return Hydration.Ensure();
		}

		/// <summary>
		/// Records a failed hydration attempt.
		/// </summary>
		internal void MarkHydrationFailed(string filename, string message)
		{
			// This replaces the whole state with a failed one, which HasHydrationFailed and
			// HydrationFailureMessage then report until RetryHydration resets it.
			hydration = GpxHydrationState.CreateFailed(filename, message);
		}

		/// <summary>
		/// Voller Aufbau aus der Datei. Name, Description, HashTags und IsDirty
		/// bleiben auf den Header-Werten.
		/// </summary>
		bool HydrateCore()
		{
			// The route is read at the header's IndexInFile, or 0 without a header. A null result
			// or one with no points counts as failure.
			var loaded = LazyGpxLoader.ReadRoute(GpxSourceFilePath, header?.IndexInFile ?? 0, Name);
			if (loaded?.RoutePoints == null || loaded.RoutePoints.Count == 0)
			{
				Trace.WriteLine($"RouteViewModel.HydrateCore: '{Name}' konnte nicht nachgeladen werden: {GpxSourceFilePath}", "Error");
				return false;
			}

			// These values are saved because InitializeFromGpxRoute overwrites Name, Description
			// and HashTags; they are put back only after a successful build.
			var name = Name;
			var description = Description;
			var hashTags = HashTags;
			var isDirty = IsDirty;

			var creator = LazyGpxLoader.ReadCreator(GpxSourceFilePath);
			// Existing points are cleared so the rebuild does not append to them; on an exception
			// they are cleared again so no partial route remains.
			routePoints?.Clear();
			try
			{
				InitializeFromGpxRoute(loaded, creator);
			}
			catch (Exception ex)
			{
				routePoints?.Clear();
				Trace.WriteLine($"RouteViewModel.HydrateCore: Aufbau von '{Name}' fehlgeschlagen: {ex}", "Error");
				return false;
			}

			Name = name;
			Description = description;
			HashTags = hashTags;
			IsDirty = isDirty;

			// The values below are derived from the route points, so bindings are told to re-read
			// them once the body exists.
			OnPropertyChanged("IsValid");
			OnPropertyChanged("Distance");
			OnPropertyChanged("Duration");
			OnPropertyChanged("Start");
			OnPropertyChanged("End");
			OnPropertyChanged("HasCalculatedPoints");
			OnPropertyChanged("CanCreateRoutingOverlay");
			OnPropertyChanged("HasElevationData");
			OnPropertyChanged("HasMissingElevationData");
			return true;
		}

		/// <summary>
		/// True when the route is dirty or its Name/Description/HashTags/Color differ
		/// from the header. Without a header it always counts as modified.
		/// Does NOT trigger hydration.
		/// </summary>
		public bool IsHeaderModified
		{
			get
			{
				if (header == null)
					return true;

				// Text fields are compared exactly with ordinal comparison; the color is compared
				// as a hex string, ignoring case.
				return IsDirty ||
					!string.Equals(header.Name, Name, StringComparison.Ordinal) ||
					!string.Equals(header.Description, Description, StringComparison.Ordinal) ||
					!string.Equals(header.HashTags, HashTags, StringComparison.Ordinal) ||
					!string.Equals(header.ColorHex, Color.GetHexString(), StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Re-syncs the header metadata baseline with the current Name/Description/
		/// HashTags/Color and clears IsDirty.
		/// </summary>
		internal void MarkHeaderBaseline()
		{
			if (header == null)
				return;

			// After this baseline update, IsHeaderModified reports false until a field changes
			// again or the route becomes dirty.
			header.Name = Name;
			header.Description = Description;
			header.HashTags = HashTags;
			header.ColorHex = Color.GetHexString();
			IsDirty = false;
		}

		/// <summary>
		/// Aktualisiert den übergebenen Zielkopf aus den Metadaten dieses Profils.
		/// </summary>
		/// <param name="target">Zielkopf.</param>
		internal void WriteHeaderTo(LastLoadedGpxFile target)
		{
			if (target == null)
				return;

			// A hydrated route recomputes Identifier before it is copied; a header-only route
			// keeps the one taken from its header.
			if (!IsHeaderOnly)
				UpdateIdentifier();
			target.HeaderVersion = 1;
			target.Type = GpxItemType.Route;
			target.Guid = GUID;
			target.Identifier = Identifier;
			target.Name = Name;
			target.Description = Description;
			target.HashTags = HashTags;
			target.Filename = GpxSourceFilePath;
			target.IsSelected = IsSelected;
			target.SortingId = SortingId;
			target.ColorHex = Color.GetHexString();
			target.IndexInFile = header?.IndexInFile ?? 0;
			// A header-only route copies its statistics and bounds from the header; without a
			// header, those target fields are left as they were.
			if (IsHeaderOnly)
			{
				// Unhydriertes Profil: die Kennwerte kommen aus dem Header.
				if (header != null)
				{
					target.Date = header.Date;
					target.Duration = header.Duration;
					target.Distance = header.Distance;
					target.PointCount = header.PointCount;
					target.HasCalculatedPoints = header.HasCalculatedPoints;
					target.HasElevationData = header.HasElevationData;
					target.MinLatitude = header.MinLatitude;
					target.MinLongitude = header.MinLongitude;
					target.MaxLatitude = header.MaxLatitude;
					target.MaxLongitude = header.MaxLongitude;
				}
				return;
			}

			target.Date = Start;
			target.Duration = Duration;
			target.Distance = Distance;
			target.PointCount = routePoints?.Count ?? 0;
			target.HasCalculatedPoints = HasCalculatedPoints;
			target.HasElevationData = HasElevationData;
			// Bounds come from the route points' locations, skipping null ones. With no location
			// at all, the target's bounds stay unchanged.
			if (routePoints != null && routePoints.Count > 0)
			{
				var locations = routePoints
					.Select(p => p.GetLocation())
					.Where(l => l != null)
					.ToList();
				if (locations.Count > 0)
				{
					target.MinLatitude = locations.Min(l => l.Latitude);
					target.MinLongitude = locations.Min(l => l.Longitude);
					target.MaxLatitude = locations.Max(l => l.Latitude);
					target.MaxLongitude = locations.Max(l => l.Longitude);
				}
			}
		}

		/// <summary>
		/// Returns a new header-only route with the same metadata and VersionNumber. It returns
		/// null for a hydrated route or when building the shell throws, and the error is logged.
		/// </summary>
		internal RouteViewModel CloneAsShell()
		{
			try
			{
				if (!IsHeaderOnly)
					return null;

				var shellHeader = new LastLoadedGpxFile();
				WriteHeaderTo(shellHeader);
				return new RouteViewModel(shellHeader)
				{
					VersionNumber = VersionNumber,
				};
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RouteViewModel.CloneAsShell failed: {0}", ex), "Error");
				return null;
			}
		}

		/// <summary>
		/// True when a header-backed (not yet hydrated) route's envelope, widened by
		/// the tolerance, contains the given coordinate. Hydrated routes and headers
		/// without bounds data always pass. Never triggers a load itself.
		/// </summary>
		public bool IsWithinHeaderBounds(double latitude, double longitude, double tolerance)
		{
			if (!IsHeaderOnly)
				return true;

			if (header?.MinLatitude == null || header.MinLongitude == null ||
				header.MaxLatitude == null || header.MaxLongitude == null)
				return true;

			// For example, with latitude bounds 47 to 48 and a tolerance of 0.5, latitude 46.6
			// passes and 46.4 fails; longitude is checked the same way.
			return latitude >= header.MinLatitude.Value - tolerance &&
				latitude <= header.MaxLatitude.Value + tolerance &&
				longitude >= header.MinLongitude.Value - tolerance &&
				longitude <= header.MaxLongitude.Value + tolerance;
		}

		/// <summary>
		/// Resolves a point's stored routing profile to an existing entry in RoutingProfiles by
		/// GUID. The stored value is either a bare GUID or JSON. When nothing matches, the profile
		/// is null.
		/// </summary>
		void ReadRoutingProfile(GpxRoutePoint routePoint, EditGpxRoutePointViewModel newEditGpxRoutePoint)
		{
			try
			{
				if (routePoint.HasRoutingProfile)
				{
					if (routePoint.RoutingProfile.IsGuid())
					{
						newEditGpxRoutePoint.RoutingProfile = this
							.MainViewModel
							.RoutingOptionsViewModel
							.RoutingProfilesViewModel
							.RoutingProfiles
							.FirstOrDefault(v => v.GUID == routePoint.RoutingProfile);
					}
					else
					{
						try
						{
							var routingProfile = JsonConvert.DeserializeObject<RoutingProfileViewModel>(routePoint.RoutingProfile);
							if (routingProfile != null)
							{
								newEditGpxRoutePoint.RoutingProfile = this
									.MainViewModel
									.RoutingOptionsViewModel
									.RoutingProfilesViewModel
									.RoutingProfiles
									.FirstOrDefault(v => v.GUID == routingProfile.GUID);
							}
						}
						catch (Exception ex)
						{
							try
							{
								// This handles the older JSON shape: the profile is converted and
								// validated, and only its GUID is used for the lookup. The first
								// error is logged even when this fallback succeeds.
								var routingProfileLegacy602 = JsonConvert.DeserializeObject<RoutingProfileV602>(routePoint.RoutingProfile);
								if (routingProfileLegacy602 != null)
								{
									var routingProfile = new RoutingProfileViewModel(routingProfileLegacy602);
									if (routingProfile != null)
									{
										routingProfile.Validate();
										newEditGpxRoutePoint.RoutingProfile = this
											.MainViewModel
											.RoutingOptionsViewModel
											.RoutingProfilesViewModel
											.RoutingProfiles
											.FirstOrDefault(v => v.GUID == routingProfile.GUID);
									}
								}
							}
							catch (Exception migrationEx)
							{
								Trace.WriteLine($"Migrating a RoutingProfile from Version 6.0.2 to 6.1.0 failed: {migrationEx}", "Error");
							}

							Trace.WriteLine($"ReadRoutingProfiles failed: {ex}", "Error");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// This catches anything else, including failures along the MainViewModel lookup
				// chain, and only logs it, so a bad profile never stops the route from being
				// built.
				Trace.WriteLine("RoutViewModel.ReadRoutingProfile failed: " + ex.Message);
			}
		}
		#region Constructor

		/// <summary>
		/// The list must not be empty, because First throws otherwise; a one-element list makes
		/// first and last from the same point.
		/// </summary>
		public RouteViewModel(int sortingId, string name, string description, List<GpxRoutePoint> routePoints, Color color)
		{
			this.GUID = System.Guid.NewGuid().ToString();
			this.SortingId = sortingId;
			this.HashTags = MainViewModel.Current.HashTagFilter;
			this.Name = name;
			this.Description = description;
			this.Color = color;

			var first = new EditGpxRoutePointViewModel(routePoints.First(), 1, routePoints.First().Name, ColorHelper.GetColor(0));
			var last = new EditGpxRoutePointViewModel(routePoints.Last(), 2, routePoints.Last().Name, ColorHelper.GetColor(1));
			RoutePoints.Add(first);
			RoutePoints.Add(last);
			var duration = TimeCalculationsHelper.GetDuration(first, last).TotalSeconds;
			// The segment is labelled with the current distance unit's name, starts at first.Time
			// with arrival timing, and uses the same duration both with and without traffic.
			var route = new GpxRouteEx(Settings.Default.CurrentDistanceUnit == (int)GpxDistanceUnit.Kilometres ? GpxDistanceUnit.Kilometres.ToString() : GpxDistanceUnit.Miles.ToString(), first.Time, GpxTimeType.Arrival, duration, duration);
			// Every point after the first, including the last, is cloned into the segment.
			foreach (var p in routePoints.Skip(1))
			{
				route.RoutePoints.Add(p.Clone());
			}

			var calc = new CalculatedRouteViewModel(route, "1/1", ColorHelper.GetColor(0));
			first.CalculatedRoutes.Add(calc);
			// The segment belongs to the first point and is made current before auto-shaping runs.
			first.CurrentCalculatedRoute = calc;
			this.DoAutoShaping();
		}
		#endregion
	}
}
