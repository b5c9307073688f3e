/*
 * Renders routes, tracks and routing overlays on the map by turning them into keyed polyline
 * sources (points plus colour, thickness, opacity, tag and a per-line customisation callback). The
 * sources are kept in lastRouteSources, lastTrackSources and lastRoutingOverlays and handed to a
 * MapElementManager together with the current map bounds, truncated zoom level and centre
 * latitude. A 150 ms DispatcherTimer debounces viewport changes so that all managers and the POI
 * rendering are refreshed together once the view settles. When polylines are cleared from the map,
 * a static event handler drops the stored sources and clears the managers. Speed and elevation
 * colouring, by contrast, add run-coloured polylines and start/stop pushpins straight to
 * Map.Children.
 */
namespace DorsaTia.ViewModels
{
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Messaging;
	using DorsaTia.Core.Gpx;
	using Microsoft.Maps.MapControl.WPF;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Threading;
	using DorsaTia.Contracts;
	using DorsaTia.CustomControls;
	using DorsaTia.Extensions;
	using DorsaTia.MapRendering;
	using DorsaTia.Mapper;
	using DorsaTia.Messages;
	using DorsaTia.Models;
	using DorsaTia.Properties;

	/// <summary>
	/// Main view model class.
	/// </summary>
	public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
	{
		/// <summary>
		/// Displays a single route (viewport based).
		/// </summary>
		/// <param name="route">The route.</param>
		/// <param name="opacity">The opacity.</param>
		/// <param name="showPushpins">if set to <c>true</c> [show pushpins].</param>
		private void DisplaySingleRouteViewportBased(RouteViewModel route, int opacity, bool showPushpins)
		{
			try
			{
				// The route's position in Routes picks the template style when the whole route is
				// drawn as one line.
				int routeIndex = Routes.IndexOf(route);
				// Only located points count, and this count caps pushpin creation below.
				int count = route.RoutePoints.Count(p => p.HasLocation);
				List<Pushpin> pushpins = new List<Pushpin>();
				// The percentage becomes a fraction for the source, e.g. 80 becomes 0.8.
				double sourceOpacity = opacity / 100d;

				// Sources are appended, not replaced, so several routes accumulate here until
				// ResetPolylineBookkeeping sets the list back to null.
				if (lastRouteSources == null) lastRouteSources = new List<PolylineSource>();

				if (!showPushpins)
				{
					// Whole-route mode: a single source keyed "Route:<GUID>:all" covers every
					// located point and calculated leg.
					MapPolyline template = CreateRoutePolyline(route, routeIndex, true);
					bool dashed = route.HasWarnings && Settings.Default.IsHighliteWarningsEnabled;
					List<GeoPoint> points = CollectRoutePoints(route, null);
					// Fewer than two points cannot form a line, so such a route adds no source;
					// this source only gets the mouse-down handler.
					if (points.Count >= 2) lastRouteSources.Add(BuildRouteSource("Route:" + route.GUID + ":all", points, template, sourceOpacity, dashed, true));
				}
				else
				{
					foreach (EditGpxRoutePointViewModel current in route.RoutePoints.Where(p => p.HasLocation))
					{
						// Pushpins are built only for routes with fewer than 500 located points,
						// e.g. 499 gets pins and 500 gets none; the legs are still drawn.
						if (IsPushpinsEnabled && count < 500)
						{
							current.Color = current.ErmittleAnzeigefarbe(current.Number - 1, route);
							if (current.Pushpin != null) current.Pushpin.Background = new SolidColorBrush(current.Color);
							SetPushpinTemplate(current);
							pushpins.Add(current.Pushpin);
						}

						// Per-point mode: each leg gets its own source so that its colour and
						// dashing follow that point's index and warnings, and the key suffix makes
						// each leg unique.
						MapPolyline template = CreateRoutePolyline(route, current.Number - 1, Settings.Default.IsCustomRoutePointColorsEnabled);
						bool dashed = current.HasWarnings && Settings.Default.IsHighliteWarningsEnabled;
						List<GeoPoint> points = CollectRoutePoints(route, current);
						if (points.Count >= 2) lastRouteSources.Add(BuildRouteSource("Route:" + route.GUID + ":" + current.Number, points, template, sourceOpacity, dashed, false));
					}
				}

				foreach (Pushpin pushpin in pushpins) Map.TryAddPushPin(pushpin);
				// Count() here includes points without a location, so a route with one located and
				// one unlocated point does not recentre the map.
				if (route.IsValid && route.RoutePoints.Count() == 1 && !Map.BoundingRectangeContainsLocation(route.RoutePoints.First().Location)) Map.Center = route.RoutePoints.First().Location;
				DisplayRangeMarker();

				Messenger.Default.Send(new DisplaySingleTrackOrRouteOnMapMessage(route));
			}
			catch (Exception ex)
			{
				// Failures are only traced; sources and pushpins added before the exception stay
				// in place.
				Trace.WriteLine($"DisplaySingleRouteViewportBased failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Collects all points of a route (or of a single route point), locations and calculated route points.
		/// </summary>
		private List<GeoPoint> CollectRoutePoints(RouteViewModel route, EditGpxRoutePointViewModel singlePoint)
		{
			List<GeoPoint> result = new List<GeoPoint>();
			// A null singlePoint selects every located point; otherwise only that point's leg is
			// collected.
			List<EditGpxRoutePointViewModel> routePoints = singlePoint == null ? route.RoutePoints.Where(p => p.HasLocation).ToList() : new List<EditGpxRoutePointViewModel> { singlePoint };
			foreach (EditGpxRoutePointViewModel current in routePoints)
			{
				result.Add(new GeoPoint(current.RoutePoint.Latitude, current.RoutePoint.Longitude));
				if (current.HasCalculatedRoute)
				{
					// The alternative route is used only when alternative display is on, the
					// route's alternative index is above zero and the point has one; otherwise the
					// current calculated route is used.
					IEnumerable<GpxRoutePoint> calculated = IsDisplayAlternativeRoutesEnabled && route.AlternativeRouteIndex > 0 && current.AlternativeRoute != null ? current.AlternativeRoute.RoutePoints : current.CurrentCalculatedRoute.RoutePoints;
					foreach (GpxRoutePoint calculatedRoutePoint in calculated) result.Add(new GeoPoint(calculatedRoutePoint.Latitude, calculatedRoutePoint.Longitude));
				}
				// The next located point closes each leg; for A, B, C with no calculated routes
				// the result is A, B, B, C, C, and for single point C (no next, nothing
				// calculated) just C, which the two-point check then rejects.
				EditGpxRoutePointViewModel next = route.RoutePoints.Where(p => p.HasLocation).GetNext(current);
				if (next != null) result.Add(new GeoPoint(next.RoutePoint.Latitude, next.RoutePoint.Longitude));
			}
			return result;
		}

		/// <summary>
		/// Builds a polyline source copying style attributes from a template (template owned) polyline.
		/// </summary>
		private PolylineSource BuildRouteSource(string key, List<GeoPoint> points, MapPolyline template, double opacity, bool dashed, bool singleClickHandlerOnly)
		{
			// A template stroke that is not a SolidColorBrush yields red.
			SolidColorBrush stroke = template.Stroke as SolidColorBrush;
			Color color = stroke != null ? stroke.Color : Colors.Red;
			double thickness = template.StrokeThickness;
			object tag = template.Tag;
			// The dash array is captured by the Customize callback, so every dashed line shares
			// the StrokeDashArrayWarning instance.
			DoubleCollection dashArray = dashed ? StrokeDashArrayWarning : null;
			return new PolylineSource
			{
				Key = key,
				Points = points,
				Color = color,
				Thickness = thickness,
				Opacity = opacity,
				Tag = tag != null ? tag.ToString() : null,
				Customize = line =>
				{
					if (dashArray != null) line.StrokeDashArray = dashArray;
					line.PreviewMouseLeftButtonDown += MapPolyline_PreviewMouseLeftButtonDown;
					// Per-point legs also get the mouse-up handler; whole-route sources only react
					// to mouse-down.
					if (!singleClickHandlerOnly) line.PreviewMouseLeftButtonUp += MapPolyline_PreviewMouseLeftButtonUp;
				}
			};
		}

		private void UpdateRouteRendering()
		{
			try
			{
				MapElementManager manager = RouteManager;
				if (manager == null || Map == null) return;
				// With no stored sources the manager is cleared, so route lines disappear rather
				// than staying from an earlier update.
				if (lastRouteSources == null || lastRouteSources.Count == 0)
				{
					manager.Clear();
					return;
				}
				// The zoom level is truncated (12.7 becomes 12), and a missing centre is passed as
				// latitude 0.
				manager.Update(lastRouteSources, Map.BoundingRectangle.ToGeoBounds(), (int)Map.ZoomLevel, Map.Center != null ? Map.Center.Latitude : 0, SettingsViewModel.CurrentRouteDisplayOption);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"UpdateRouteRendering failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Registers the MapChildrenCleared handler once. The handler clears the polyline bookkeeping whenever
		/// polylines are cleared from the map.
		/// </summary>
		private void EnsureMapClearedHandler()
		{
			// The flag keeps repeated calls from subscribing again, which would run the reset once
			// per subscription on every clear.
			if (isMapClearedHandlerRegistered) return;
			CustromMapExtensions.MapChildrenCleared += OnMapChildrenCleared;
			isMapClearedHandlerRegistered = true;
		}

		private void OnMapChildrenCleared(Type clearedType)
		{
			// Only an exact MapPolyline type match resets the bookkeeping; clearing pushpins or
			// other children leaves the sources alone.
			if (typeof(MapPolyline) == clearedType) ResetPolylineBookkeeping();
		}

		/// <summary>
		/// Clears the polyline bookkeeping of track and route rendering.
		/// </summary>
		private void ResetPolylineBookkeeping()
		{
			lastTrackSources = null;
			lastRouteSources = null;
			// The backing fields are used, so a manager that was never created is simply skipped.
			if (trackManager != null) trackManager.Clear();
			if (routeManager != null) routeManager.Clear();
		}

		private void UpdateTrackRendering(bool resetBookkeeping)
		{
			try
			{
				MapElementManager manager = TrackManager;
				if (manager == null || Map == null) return;
				// A reset clears the manager first, so the following Update rebuilds every track
				// line instead of reusing existing ones.
				if (resetBookkeeping) manager.Clear();
				if (lastTrackSources == null || lastTrackSources.Count == 0)
				{
					manager.Clear();
					return;
				}
				manager.Update(lastTrackSources, Map.BoundingRectangle.ToGeoBounds(), (int)Map.ZoomLevel, Map.Center != null ? Map.Center.Latitude : 0, SettingsViewModel.CurrentTrackDisplayOption);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"UpdateTrackRendering failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Displays the routing overlays of a corridor (viewport based).
		/// </summary>
		/// <param name="routingOverlays">The routing overlays of one corridor.</param>
		/// <param name="cleanupLegacy">if set to <c>true</c> the polylines tagged by the legacy routing overlay rendering are removed.</param>
		private void DisplayRoutingOverlaysViewportBased(List<RoutingOverlayViewModel> routingOverlays, bool cleanupLegacy = true)
		{
			try
			{
				MapElementManager manager = RoutingOverlayManager;
				if (manager == null) return;
				if (cleanupLegacy)
				{
					// Polylines tagged "RoutingOverlay…" that sit directly in Map.Children are
					// removed before the manager is cleared.
					RemoveRoutingOverlaysFromMap();
					manager.Clear();
				}
				// The list is stored even when nothing is selected, so later viewport refreshes
				// re-evaluate the same overlays.
				lastRoutingOverlays = routingOverlays;
				if (routingOverlays == null || !routingOverlays.Any(o => o.IsSelected) || !RoutingOverlaysViewModel.IsRoutingOverlayActive)
				{
					manager.Clear();
					return;
				}
				// The display option comes from Settings.Default's track option, not from
				// SettingsViewModel.
				manager.Update(BuildRoutingOverlaySources(routingOverlays), Map.BoundingRectangle.ToGeoBounds(), (int)Map.ZoomLevel, Map.Center != null ? Map.Center.Latitude : 0, Settings.Default.CurrentTrackDisplayOption);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"DisplayRoutingOverlaysViewportBased failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Builds the polyline sources of the selected routing overlays - one source per section delimited by "EOS" (End Of Sequence).
		/// </summary>
		private IEnumerable<PolylineSource> BuildRoutingOverlaySources(List<RoutingOverlayViewModel> routingOverlays)
		{
			List<PolylineSource> sources = new List<PolylineSource>();
			foreach (RoutingOverlayViewModel routingOverlay in routingOverlays.Where(o => o.IsSelected))
			{
				Color color = routingOverlay.Color.HasValue ? routingOverlay.Color.Value : Settings.Default.RoutingOverlayColor;
				List<GeoPoint> points = new List<GeoPoint>();
				int sectionIndex = 0;
				foreach (GpxPoint point in routingOverlay.Points)
				{
					// "EOS" points are separators and add no coordinate; P1, P2, EOS, P3, EOS, P4,
					// P5 gives sections 0 [P1,P2], 1 [P3] and 2 [P4,P5], and section 1 is then
					// dropped.
					if (point.Description == "EOS")
					{
						AddOverlaySection(sources, routingOverlay, color, points, sectionIndex++);
						points = new List<GeoPoint>();
					}
					else
					{
						points.Add(new GeoPoint(point.Latitude, point.Longitude));
					}
				}
				// The points after the last separator, or all points when there is none, form the
				// final section.
				AddOverlaySection(sources, routingOverlay, color, points, sectionIndex);
			}
			return sources;
		}

		private void AddOverlaySection(List<PolylineSource> sources, RoutingOverlayViewModel routingOverlay, Color color, List<GeoPoint> points, int sectionIndex)
		{
			// The section index was already consumed, so a dropped section leaves a gap in the
			// keys, e.g. ":0" and ":2".
			if (points.Count < 2) return;
			// The key is unique per section, while the tag omits the index and shares the prefix
			// that RemoveRoutingOverlaysFromMap matches.
			sources.Add(new PolylineSource
			{
				Key = "RoutingOverlay:" + routingOverlay.Name + ":" + sectionIndex,
				Points = points,
				Color = color,
				Thickness = Settings.Default.RoutingOverlayThickness,
				Opacity = Settings.Default.RoutingOverlayOpacity,
				Tag = "RoutingOverlay:" + routingOverlay.Name
			});
		}

		/// <summary>
		/// Gets the viewport refresh timer (created on demand; only used while viewport rendering is enabled).
		/// </summary>
		private DispatcherTimer ViewportRefreshTimer
		{
			get
			{
				if (viewportRefreshTimer == null)
				{
					// The timer is created once with its Tick handler wired at creation, so the
					// handler is never attached twice.
					viewportRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
					viewportRefreshTimer.Tick += ViewportRefreshTimer_Tick;
				}
				return viewportRefreshTimer;
			}
		}

		private void ViewportRefreshTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes each request fire exactly one refresh instead of repeating
			// every 150 ms.
			ViewportRefreshTimer.Stop();
			RefreshViewportRendering();
		}

		/// <summary>
		/// Debounces a viewport change: the geometry is refreshed a moment after the map view has settled.
		/// </summary>
		internal void RequestViewportRefresh()
		{
			if (!Settings.Default.IsViewportRenderingEnabled || IsInitializing) return;
			// Stop then Start restarts the interval, so calls at 0, 100 and 200 ms produce one
			// refresh at about 350 ms.
			ViewportRefreshTimer.Stop();
			ViewportRefreshTimer.Start();
		}

		/// <summary>
		/// Refreshes the geometry of all polyline managers (tracks, routes, routing overlays) and the POI clusters
		/// so that the map shows exactly what is needed for the current viewport, zoom level and options.
		/// </summary>
		private void RefreshViewportRendering()
		{
			if (!Settings.Default.IsViewportRenderingEnabled || IsInitializing || Map == null) return;
			// Refreshes pass cleanupLegacy false, so the map children and the manager are not
			// cleared on every viewport change.
			if (lastRoutingOverlays != null) DisplayRoutingOverlaysViewportBased(lastRoutingOverlays, false);
			UpdateTrackRendering(false);
			UpdateRouteRendering();
			UpdatePoiRendering();
		}

		/// <summary>
		/// Removes all polylines tagged by the legacy routing overlay rendering ("RoutingOverlay:&lt;name&gt;") from the map.
		/// </summary>
		private void RemoveRoutingOverlaysFromMap()
		{
			// The matches are copied to a list first because removing children while enumerating
			// Map.Children would break the enumeration.
			List<MapPolyline> overlayLines = Map.Children.OfType<MapPolyline>().Where(l => l.Tag != null && l.Tag.ToString().StartsWith("RoutingOverlay")).ToList();
			if (overlayLines != null && overlayLines.Any()) foreach (MapPolyline overlayLine in overlayLines) Map.Children.Remove(overlayLine);
		}

		private void DisplayBreaksOnMap(CurrentTrackViewModel currentTrack)
		{
			try
			{
				if (IsBreaksVisible)
				{
					List<GpxTrackPointBreak> breaks = GpxTrackPointAnalysis.GetBreaks(currentTrack.TrackPoints);
					if (breaks != null && breaks.Count > 0)
					{
						// Each break gets a pushpin labelled with its total minutes in a fixed
						// colour.
						foreach (GpxTrackPointBreak current in breaks) AddBreakPushpinToMap(Map, current, current.TotalMinutes, "#008000");
					}
				}
			}
			catch (Exception exc)
			{
				// Unlike the viewport methods, errors here are shown to the user in a message box.
				MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void CalculateSpeedMapping(CurrentTrackViewModel currentTrack, bool setMapCenter = true)
		{
			List<KeyValuePair<int, GpxTrackPoint>> rangeIndexList = CalculateSpeedRangeIndex(currentTrack);

			// At least two range entries are needed to draw any line; otherwise nothing, pushpins
			// included, is added.
			if (rangeIndexList.Count > 1)
			{
				int currentIndex = rangeIndexList.First().Key;
				// Consecutive points with the same range index form one run, and each run becomes
				// one polyline coloured by that index.
				MapPolyline currentPolyline = CreatePolyLine(SpeedToColorMapping.GetColorFromRangeIndex(currentIndex), currentTrack.GUID);
				GpxTrackPoint firstPoint = rangeIndexList.First().Value;
				GpxTrackPoint lastPoint = rangeIndexList.Last().Value;
				currentPolyline.Locations.Add(new Location(firstPoint.Latitude, firstPoint.Longitude));
				foreach (KeyValuePair<int, GpxTrackPoint> current in rangeIndexList.Skip(1))
				{
					// The last point always closes the current polyline instead of extending it,
					// so the final run is closed inside this loop and added after it.
					if (currentIndex == current.Key && current.Value != lastPoint)
					{
						currentPolyline.Locations.Add(new Location(current.Value.Latitude, current.Value.Longitude));
					}
					else
					{
						int index = Map.Children.Add(currentPolyline);
						// The opacity is truncated to a whole percentage before scaling, e.g. 75.9
						// becomes 0.75.
						Map.Children[index].Opacity = (int)StrokeOpacity / 100d;
						// The new polyline takes the colour of this point's key, which starts the
						// new run.
						currentPolyline = CreatePolyLine(SpeedToColorMapping.GetColorFromRangeIndex(current.Key), currentTrack.GUID);
						// firstPoint still holds the previous point, so adjacent runs share a
						// vertex; keys 1, 1, 2, 2 give [P0,P1] in colour 1, [P1,P2] in colour 2
						// and then [P2,P3] in colour 2.
						currentPolyline.Locations.Add(new Location(firstPoint.Latitude, firstPoint.Longitude));
						currentPolyline.Locations.Add(new Location(current.Value.Latitude, current.Value.Longitude));
					}
					firstPoint = current.Value;
					currentIndex = current.Key;
				}
				int lastIndex = Map.Children.Add(currentPolyline);
				Map.Children[lastIndex].Opacity = (int)StrokeOpacity / 100d;

				if (IsPushpinsEnabled)
				{
					// Pins are numbered across all non-empty segments: the first segment gets 1
					// and 2, the second 3 and 4.
					int num = 1;
					foreach (GpxTrackSegment segment in currentTrack.Track.Segments.Where(s => s.TrackPoints?.Count > 0))
					{
						AddCustomPushpinToMap(Map, segment.TrackPoints?.FirstOrDefault(), num++.ToString(), StartPushpinTemplate);
						AddCustomPushpinToMap(Map, segment.TrackPoints?.LastOrDefault(), num++.ToString(), StopPushpinTemplate);
					}
				}
			}
		}

		private void CalculateElevationMapping(CurrentTrackViewModel currentTrack, bool setMapCenter = true)
		{
			// Runs, shared vertices, the closing last point, opacity and pushpins follow
			// CalculateSpeedMapping, with colours taken from the elevation mapping.
			List<KeyValuePair<int, GpxTrackPoint>> rangeIndexList = CalculateElevationRangeIndex(currentTrack);

			if (rangeIndexList.Count > 1)
			{
				int currentIndex = rangeIndexList.First().Key;
				MapPolyline currentPolyline = CreatePolyLine(ElevationToColorMapping.GetColorFromRangeIndex(currentIndex), currentTrack.GUID);
				GpxTrackPoint firstPoint = rangeIndexList.First().Value;
				GpxTrackPoint lastPoint = rangeIndexList.Last().Value;
				currentPolyline.Locations.Add(new Location(firstPoint.Latitude, firstPoint.Longitude));
				foreach (KeyValuePair<int, GpxTrackPoint> current in rangeIndexList.Skip(1))
				{
					// The last point always closes the current polyline instead of extending it,
					// so the final run is closed inside this loop and added after it.
					if (currentIndex == current.Key && current.Value != lastPoint)
					{
						currentPolyline.Locations.Add(new Location(current.Value.Latitude, current.Value.Longitude));
					}
					else
					{
						int index = Map.Children.Add(currentPolyline);
						Map.Children[index].Opacity = (int)StrokeOpacity / 100d;
						currentPolyline = CreatePolyLine(ElevationToColorMapping.GetColorFromRangeIndex(current.Key), currentTrack.GUID);
						currentPolyline.Locations.Add(new Location(firstPoint.Latitude, firstPoint.Longitude));
						currentPolyline.Locations.Add(new Location(current.Value.Latitude, current.Value.Longitude));
					}
					firstPoint = current.Value;
					currentIndex = current.Key;
				}
				int lastIndex = Map.Children.Add(currentPolyline);
				Map.Children[lastIndex].Opacity = (int)StrokeOpacity / 100d;

				if (IsPushpinsEnabled)
				{
					int num = 1;
					foreach (GpxTrackSegment segment in currentTrack.Track.Segments.Where(s => s.TrackPoints?.Count > 0))
					{
						AddCustomPushpinToMap(Map, segment.TrackPoints?.FirstOrDefault(), num++.ToString(), StartPushpinTemplate);
						AddCustomPushpinToMap(Map, segment.TrackPoints?.LastOrDefault(), num++.ToString(), StopPushpinTemplate);
					}
				}
			}
		}
	}
}
