/*
 * Draws points of interest, routes and routing overlays onto the view model's map control. POIs
 * take one of two paths. With viewport rendering on, BuildPoiIndex hands the located pushpins to a
 * lazily created MapPushpinManager, and UpdatePoiRendering refreshes it for the current bounds and
 * zoom and then applies a zoom threshold to the pushpins in Map.Children. Otherwise pushpins are
 * added to or removed from Map.Children directly. The shared field poiIndexListCount holds
 * POIs.Count from the last index build, or -1 after a reset, so a changed count forces a rebuild.
 * Routes are drawn as coloured polylines with optional start and stop pins, and routing overlays
 * are cut into separate polylines at points whose description is "EOS".
 */
namespace DorsaTia.ViewModels
{
    #region using directives
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Maps.MapControl.WPF;
    using DorsaTia.Contracts;
    using DorsaTia.CustomControls;
    using DorsaTia.Extensions;
    using DorsaTia.MapRendering;
    using DorsaTia.Core.Gpx;
    #endregion
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Overlay & POI-Rendering

        /// <summary>
        /// POI-Renderer: wird beim ersten Zugriff fuer die Karte angelegt; ausgewaehlte und Vorschau-POIs bleiben immer sichtbar
        /// </summary>
        private MapPushpinManager PoiManager
        {
            // Returns null for as long as Map is null, so every caller checks the result; once Map
            // exists, the first call creates the manager and later calls return the same instance.
            get
            {
                if (poiManager == null && Map != null)
                {
                    poiManager = new MapPushpinManager(Map, "POIs");
                    // The predicate below is handed to the manager as KeepAlways, so the preview
                    // POI and the selected POI can be treated differently from the other pins.
                    poiManager.KeepAlways = IsPoiExemptFromDeclutter;
                }

                return poiManager;
            }
        }

        /// <summary>
        /// Returns true only for a pushpin whose DataContext is a PoiViewModel that is a preview
        /// item or is the very instance held in SelectedPOI (reference identity, not equality); a
        /// null pushpin or any other DataContext gives false.
        /// </summary>
        private bool IsPoiExemptFromDeclutter(Pushpin pushpin)
        {
            PoiViewModel poi = pushpin?.DataContext as PoiViewModel;
            if (poi == null) {
                return false;
            }

            if (poi.IsPreviewItem) {
                return true;
            }

            return POILiveViewModel != null && ReferenceEquals(POILiveViewModel.SelectedPOI, poi);
        }

        /// <summary>
        /// Baut den POI-Index aus den gefilterten POIs neu auf
        /// </summary>
        private void BuildPoiIndex()
        {
            // If Map is not set yet there is no manager, and the index is left unbuilt with
            // poiIndexListCount unchanged.
            MapPushpinManager manager = PoiManager;
            if (manager == null) {
                return;
            }

            // Materialised once so the item list can be sized; the filter decides which POIs reach
            // the manager at all.
            List<PoiViewModel> visiblePois = POILiveViewModel.GetFilteredPOIs().ToList();
            List<KeyValuePair<GeoPoint, Pushpin>> items = new List<KeyValuePair<GeoPoint, Pushpin>>(visiblePois.Count);
            foreach (PoiViewModel poi in visiblePois) {
                // POIs without a pushpin or without a location are skipped and keep their previous
                // IsVisible value; every POI that is indexed is flagged visible.
                if (poi.Pushpin != null && poi.Location != null) {
                    poi.IsVisible = true;

                    items.Add(new KeyValuePair<GeoPoint, Pushpin>(new GeoPoint(poi.Location.Latitude, poi.Location.Longitude), poi.Pushpin));
                }
            }

            // SetItems receives the whole set each time, so a rebuild replaces what the manager
            // held before.
            manager.SetItems(items);
            // Stores the count of the full POIs list, not of the filtered list, because that is
            // the value UpdatePoiRendering compares against; for example, 40 POIs of which 25 pass
            // the filter store 40.
            poiIndexListCount = POIs == null ? 0 : POIs.Count;
        }

        /// <summary>
        /// Eine Rendering-Iteration der POIs fuer den aktuellen Kartenausschnitt und die Zoom-Stufe
        /// </summary>
        private void UpdatePoiRendering()
        {
            try
            {
                if (Map == null) {
                    return;
                }

                // The cast truncates the fractional zoom, so 12.7 becomes 12 for both the manager
                // and the threshold check.
                int zoomLevel = (int)Map.ZoomLevel;

                // Index nachziehen, wenn sich die Anzahl der POIs seit dem letzten Aufbau geaendert hat
                if (IsPOIsVisible && Properties.Settings.Default.IsViewportRenderingEnabled && POIs != null && POIs.Count != poiIndexListCount) {
                    BuildPoiIndex();
                }

                MapPushpinManager manager = PoiManager;
                // An empty manager is not asked to update, but the zoom threshold below still runs
                // over Map.Children.
                if (manager != null && manager.HasItems) {
                    manager.Update(Map.BoundingRectangle.ToGeoBounds(), zoomLevel);
                }

                // Runs after the manager update, so the threshold decides the final Visibility of
                // every non-preview POI pushpin found in Map.Children.
                ApplyPoiZoomThreshold(zoomLevel);
            }
            catch (Exception ex)
            {
                // Failures are only traced, so a failing pass leaves the map as it was and the
                // next pass tries again.
                Trace.WriteLine($"UpdatePoiRendering failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Zoom-Schwelle fuer POIs (siehe <see cref="DorsaTia.MapRendering.RenderPolicy.ShouldDrawPois"/>);
        /// Eintraege mit IsPreviewItem bleiben ausgenommen
        /// </summary>
        private void ApplyPoiZoomThreshold(int zoomLevel)
        {
            // With no POIs there is nothing to hide or show, and no diagnostics are written.
            if (POIs == null || POIs.Count == 0) {
                return;
            }

            bool drawPois = RenderPolicy.ShouldDrawPois(zoomLevel);
            int visibleCount = 0;
            int collapsedCount = 0;
            foreach (Pushpin pushpin in Map.Children.OfType<Pushpin>()) {
                PoiViewModel poi = pushpin.DataContext as PoiViewModel;
                // Preview POIs and pushpins that do not belong to a POI are left untouched, so the
                // threshold never hides the preview pin.
                if (poi == null || poi.IsPreviewItem) {
                    continue;
                }

                // A pin is shown only when the zoom policy allows POIs and the POI itself is
                // flagged visible; either condition failing collapses it.
                Visibility visibility = (drawPois && poi.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
                // Assigning only on change avoids setting Visibility on pins that already have the
                // target value.
                if (pushpin.Visibility != visibility) {
                    pushpin.Visibility = visibility;
                }

                if (visibility == Visibility.Visible) {
                    visibleCount++;
                }
                else {
                    collapsedCount++;
                }
            }

            // Logs only when at least one POI pushpin was counted, and only while diagnostics are
            // enabled.
            if (MapRenderDiagnostics.IsEnabled && (visibleCount > 0 || collapsedCount > 0)) {
                MapRenderDiagnostics.Log(string.Format(CultureInfo.InvariantCulture, "POI-Sichtbarkeit: Zoom {0} | Uebersichtsschwelle {1} | sichtbar {2} / ausgeblendet {3} (POI-Symbole in Map.Children)", zoomLevel, 6, visibleCount, collapsedCount));
            }
        }
        #endregion


        #region private functions

        private void DisplayAllRoutesOnMap()
		{
            try
            {
                // During initialisation nothing is drawn and the current map content stays.
                if(IsInitializing) {
                    return;
                }

                // Clearing the selection and CurrentRoute puts the view into the all-routes state
                // that DisplayPOIsOnMap checks before re-adding the home pin.
                RouteViewModel.ClearSelection(Routes);
                CurrentRoute = null;

                // Pushpins UND PolyLines explizit loeschen
                Map.ClearChildren<Microsoft.Maps.MapControl.WPF.Pushpin>();
                // Together with the pushpin clear this removes POI pins, the home pin and overlay
                // lines, which is why overlays and POIs are drawn again right after.
                Map.ClearChildren<MapPolyline>();

                // Overlays come back only when some exist and overlay display is switched on.
                if(RoutingOverlaysViewModel.HasRoutingOverlays && RoutingOverlaysViewModel.IsRoutingOverlayActive) {
                    DisplayRoutingOverlaysOnMap(RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }

                // Called without a center, so the map is not moved here; it is fitted to the
                // routes further down.
                DisplayPOIsOnMap();
                var allroutepoints = new List<GpxRoutePoint>();
                foreach (RouteViewModel route in Routes.Where(r => r.HasCalculatedPoints))
                {
                    try
                    {
                        // Routes without drawable points are traced and skipped, so they get
                        // neither a polyline nor pins.
                        if (!route.TryGetDrawablePoints(out List<GpxRoutePoint> drawablePoints, out var startPoint, out var endPoint)) {
                            Trace.WriteLine($"MainViewModel.DisplayAllRoutesOnMap: '{route.Name}' wird uebersprungen - keine Punkte vorhanden ({route.GpxSourceFilePath})", "Error");
                            continue;
                        }

                        MapPolyline MapRouteMap = CreatePolyLine(route.Color, route.GUID);
                        MapRouteMap.PreviewMouseLeftButtonDown += MapPolyline_PreviewMouseLeftButtonDown;
                        // The line runs start point, drawable points, end point in that order;
                        // only the drawable points are collected for the bounds fit.
                        MapRouteMap.Locations.Add(startPoint.RoutePoint.GetLocation());
                        foreach (GpxRoutePoint item in drawablePoints) {
                            MapRouteMap.Locations.Add(item.GetLocation());
                            allroutepoints.Add(item);
                        }

                        // After this, Opacity is set from StrokeOpacity, which is in percent, so
                        // 80 gives 0.8.
                        MapRouteMap.Locations.Add(endPoint.RoutePoint.GetLocation());

                        // Index der Route in Children ermittelt
                        int childIndex = Map.Children.Add(MapRouteMap);

                        // Opacity aus dem Settings-Slider (in Prozent)
                        Map.Children[childIndex].Opacity = (int)StrokeOpacity / 100d;

                        // Start and stop pins are added only while pushpins are enabled; the
                        // templates come from resources of Parent, so a missing key throws and
                        // that route is skipped by the catch below.
                        if(IsPushpinsEnabled)
                        {
                            var templateName = StartPushpinTemplate;
                            var templateStopName = StopPushpinTemplate;
                            Pushpin pushpin1 = new Pushpin()
                            {
                                Template = (ControlTemplate)Parent.FindResource(templateName),
                            };

                            Pushpin pushpin2 = new Pushpin()
                            {
                                Template = (ControlTemplate)Parent.FindResource(templateStopName),
                            };

                            // Both pins carry the zero-based SortingId plus one, so the route with
                            // SortingId 0 is labelled 1.
                            pushpin1.Content = route.SortingId + 1;
                            pushpin2.Content = route.SortingId + 1;
                            pushpin1.Background = new SolidColorBrush(route.Color);
                            pushpin2.Background = new SolidColorBrush(route.Color);
                            // The pins sit on the first and last polyline locations, which are the
                            // route's start and end points.
                            pushpin1.Location = MapRouteMap.Locations.First();
                            pushpin2.Location = MapRouteMap.Locations.Last();

                            Map.TryAddPushPin(pushpin1);
                            Map.TryAddPushPin(pushpin2);
                        }
                    }
                    catch (Exception polyEx)
                    {
                        // A failing route is traced and the loop goes on with the next route.
                        Trace.WriteLine($"MainViewModel.DisplayAllRoutesOnMap: '{route.Name}' konnte nicht gezeichnet werden: {polyEx}", "Error");
                    }
                }

                // Fits the view to the drawable points of all routes drawn.
                SetMapBoundsToTrackOrRoute(allroutepoints, false);
                
                DisplayRangeMarker();
            }
            catch (Exception ex)
            {
                // Failures outside the per-route loop are shown to the user rather than only
                // traced.
                MessageBoxEx.Show(ex.Message, new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        internal bool IsRouteOverViewActive()
		{
            // Uebersicht aktiv, wenn zu allen geladenen Routen Polylines in Map.Children enthalten sind
            try
            {
                // The overview needs at least two routes; zero or one route gives false.
                if (!Routes.Any() || Routes.Count == 1) {
                    return false;
                }

                // Only polylines whose Tag is a string that parses as a GUID count as route lines;
                // overlay lines with a "RoutingOverlay:" tag drop out here.
                List<MapPolyline> lines = Map.Children.OfType<MapPolyline>().Where(p => p.Tag is string && Guid.TryParse(p.Tag as string, out Guid dummy)).ToList();
                // At least two such lines must be present; then every route's GUID has to be among
                // the distinct tags, so three routes need all three GUIDs.
                if (lines != null && lines.Count() >= 2) {
                    var guids = lines.Select<MapPolyline, object>(r => r.Tag).Distinct().ToList();
                    return Routes.All(r => guids.Contains(r.GUID));
                }
            }
            catch (Exception e)
            {
                // Any exception is traced and treated as no overview.
                Trace.WriteLine($"MainViewModel.IsRouteOverViewActive failed: {e}", "Error");
            }

            return false;
		}

		internal void DisplayPOIsOnMap(Microsoft.Maps.MapControl.WPF.Location center = null)
        {
            try
            {
                if(IsInitializing) {
                    return;
                }

                // The map is re-centred only when a center is passed and the zoom lock is off.
                if(!IsZoomLocked && center != null) {
                    Map.Center = center;
                }

                // The home pin is added only when no route is current and either CurrentTrack is
                // null or no track is selected, and only if it has a location and is not already
                // on the map.
                if(CurrentRoute == null) {
                    if(CurrentTrack == null || !Tracks.Any(t => t.IsSelected)) {
                        if(HomePushpin.Location != null && !Map.Children.Contains(HomePushpin)) {
                            Map.Children.Add(HomePushpin);
                        }
                    }
                }

                if (IsPOIsVisible && Properties.Settings.Default.IsViewportRenderingEnabled)
                {
                    // The index is rebuilt before the render pass so the manager works with the
                    // current filtered set.
                    BuildPoiIndex();
                    UpdatePoiRendering();
                }
                else
                {
                    if(IsPOIsVisible)
                    {
                        // Removing before adding moves each filtered pin to the end of
                        // Map.Children instead of adding it twice.
                        foreach(PoiViewModel poi in POILiveViewModel.GetFilteredPOIs()) 
                        {
                            if(Map.Children.Contains(poi.Pushpin)) {
                                Map.Children.Remove(poi.Pushpin);
                            }

                            // und dann hinzufuegen
                            Map.Children.Add(poi.Pushpin);

                            poi.IsVisible = true;
                        }
                    }
                    else
                    {
                        // POIs ausgeblendet: vollstaendig aus Map.Children entfernen
                        if (poiManager != null) {
                            poiManager.Reset();
                        }
                        poiIndexListCount = -1;

                        foreach (PoiViewModel poi in POIs)
                        {
                            // IsVisible flags are cleared only while the POI list view is itself
                            // hidden; the pins are removed either way.
                            if(!POILiveViewModel.IsVisible) {
                                poi.IsVisible = false;
                            }

                            if (Map.Children.Contains(poi.Pushpin))
                            {
                                Map.Children.Remove(poi.Pushpin);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DisplayPOIsOnMap failed: {ex}", "Error");
            }
        }

		internal void DisplayPOIOnMap(PoiViewModel poiViewModel)
		{
			try
			{
				if (IsInitializing)
				{
					return;
				}

				// Recentres on the POI unless the zoom is locked or the POI has no location.
				if (poiViewModel.Location != null && !IsZoomLocked)
				{
					Map.Center = poiViewModel.Location;
				}

				// vorhandenen Pin desselben POI zuerst entfernen
				Microsoft.Maps.MapControl.WPF.Pushpin previousPreviewPin = Map.Children.OfType<Microsoft.Maps.MapControl.WPF.Pushpin>().FirstOrDefault(p => (p.DataContext as PoiViewModel)?.GUID == poiViewModel.GUID);
				// Any pin whose POI has the same GUID is removed first, which may be a different
				// pushpin instance from the one added below.
				if (previousPreviewPin != null)
				{
					Map.Children.Remove(previousPreviewPin);
				}

				// The POI joins POIs only when no existing entry's pushpin has a POI with the same
				// GUID, so repeated calls do not duplicate it.
				if (POIs.FirstOrDefault(p => (p.Pushpin.DataContext as PoiViewModel)?.GUID == poiViewModel.GUID) == null)
				{
					POIs.Add(poiViewModel);
				}

				// Adds the POI's own pin unless it is already on the map.
				if (!Map.Children.Contains(poiViewModel.Pushpin))
				{
					Map.Children.Add(poiViewModel.Pushpin);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"DisplayPOIOnMap failed: {ex}", "Error");
			}
		}

		internal void DisplayPOIsOnMap(List<PoiViewModel> pois, bool setMapBounds = true)
        {
            try
            {
                if(IsInitializing) {
                    return;
                }
                // A null or empty list returns before anything is removed, so the current POI pins
                // stay on the map.
                if(pois == null || pois.Count == 0) {
                    return;
                }

                // 1) Alle POI-Pushpins von der Map entfernen
                foreach(Pushpin mapPushpin in new List<Pushpin>(Map.Children.OfType<Microsoft.Maps.MapControl.WPF.Pushpin>().Where(p => p.DataContext is PoiViewModel || p.Tag is PoiViewModel)))
                {
                    // The foreach walks a copied list, so removing pins does not change the
                    // collection being enumerated; pins are matched by a POI in DataContext or in
                    // Tag.
                    Map.Children.Remove(mapPushpin);
                }

                // 2) POI-Pushpins neu hinzufuegen
                foreach(PoiViewModel vm in POIs.ToList())
                {
                    // Every pin in POIs is put back first, then any pin of the passed list not yet
                    // on the map is added.
                    if(Map.Children.Contains(vm.Pushpin)) {
                        Map.Children.Remove(vm.Pushpin);
                    }
                    Map.Children.Add(vm.Pushpin);
                }
                foreach(PoiViewModel vm in pois)
                {
                    if(!Map.Children.Contains(vm.Pushpin)) {
                        Map.Children.Add(vm.Pushpin);
                    }
                }

                // The bounds fit covers only the passed POIs, not the whole POIs list.
                if(!IsZoomLocked && setMapBounds) {
                    SetMapBoundsToPOIs(pois);
                }

                // Viewport neu rendern
                if (Properties.Settings.Default.IsViewportRenderingEnabled)
                {
                    UpdatePoiRendering();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DisplayPOIsOnMap failed: {ex}", "Error");
            }
        }

		// Zeigt das gewaehlte Overlay an; "EOS"-Punkte trennen die Segmente
		internal void DisplayRoutingOverlayOnMap(RoutingOverlayViewModel routingOverlay)
		{
			// Alles bisher Gezeichnete wegraeumen
			RemoveRoutingOverlaysFromMap();

			// The overlays drawn before are removed before this check, so a null, unselected or
			// inactive overlay leaves the map without overlay lines.
			if (routingOverlay == null || !routingOverlay.IsSelected || !RoutingOverlaysViewModel.IsRoutingOverlayActive)
			{
				return;
			}

			Color color = routingOverlay.Color.HasValue ? routingOverlay.Color.Value : Properties.Settings.Default.RoutingOverlayColor;
			MapPolyline MapRouteMap = CreatePolyLine(color, null);
			MapRouteMap.StrokeThickness = Properties.Settings.Default.RoutingOverlayThickness;
			MapRouteMap.Tag = "RoutingOverlay:" + routingOverlay.Name;

			foreach (GpxPoint point in routingOverlay.Points)
			{
				// Each "EOS" point closes the current line and starts a new one; points A, B, EOS,
				// C, D give two lines, A–B and C–D.
				if (point.Description == "EOS")
				{
					if (MapRouteMap != null)
					{
                        // fertige Line zur Map adden und eine neue Line beginnen
						var addedIndex = Map.Children.Add(MapRouteMap);
						Map.Children[addedIndex].Opacity = Properties.Settings.Default.RoutingOverlayOpacity;

						Color nextColor = routingOverlay.Color.HasValue ? routingOverlay.Color.Value : Properties.Settings.Default.RoutingOverlayColor;
						MapRouteMap = CreatePolyLine(nextColor, null);
						MapRouteMap.StrokeThickness = Properties.Settings.Default.RoutingOverlayThickness;
						MapRouteMap.Tag = "RoutingOverlay:" + routingOverlay.Name;
					}
				}
				else
				{
					// Points after the last "EOS" collect in a polyline that is added to the
					// map after the loop.
					MapRouteMap.Locations.Add(point.GetLocation());
				}
			}

			// The trailing line is added only when points followed the last "EOS".
			if (MapRouteMap.Locations.Count > 0)
			{
				var lastIndex = Map.Children.Add(MapRouteMap);
				Map.Children[lastIndex].Opacity = Properties.Settings.Default.RoutingOverlayOpacity;
			}
		}

		// Zeichnet alle selektierten Overlays in Reihenfolge der Liste (Tag-Praefix "RoutingOverlay:")
		internal void DisplayRoutingOverlaysOnMap(List<RoutingOverlayViewModel> routingOverlays)
		{
			// With viewport rendering on, the work is delegated and none of the direct drawing
			// below runs.
			if (Properties.Settings.Default.IsViewportRenderingEnabled)
			{
				DisplayRoutingOverlaysViewportBased(routingOverlays, true);
				return;
			}

            // Clears what the overlay manager holds as well as the directly added overlay lines,
            // so switching modes does not leave old lines.
            if (routingOverlayManager != null) {
                routingOverlayManager.Clear();
            }
			RemoveRoutingOverlaysFromMap();

			if (routingOverlays == null || !routingOverlays.Any(o => o.IsSelected) || !RoutingOverlaysViewModel.IsRoutingOverlayActive)
			{
				return;
			}

			// The first selected overlay names the tag of the first line; later lines take the
			// name of the overlay they start in.
			var overlay = routingOverlays.First(o => o.IsSelected);
			MapPolyline MapRouteMap = CreatePolyLine(Properties.Settings.Default.RoutingOverlayColor, null);
			MapRouteMap.StrokeThickness = Properties.Settings.Default.RoutingOverlayThickness;
			MapRouteMap.Tag = "RoutingOverlay:" + overlay.Name;

			// The open line carries over between overlays: if an overlay does not end with "EOS",
			// its last segment continues into the next overlay's points, and the stroke set here
			// is reset per overlay, so that joined line gets the later overlay's colour.
			foreach (RoutingOverlayViewModel routingOverlay in routingOverlays.Where(o => o.IsSelected))
			{
				if (routingOverlay.Color.HasValue)
				{
					MapRouteMap.Stroke = new SolidColorBrush(routingOverlay.Color.Value);
				}
				else
				{
					MapRouteMap.Stroke = new SolidColorBrush(Properties.Settings.Default.RoutingOverlayColor);
				}
				// "EOS"-Punkte trennen die Segmente
				foreach (GpxPoint point in routingOverlay.Points)
				{
					if (point.Description == "EOS")
					{
						if (MapRouteMap != null)
						{
							var addedIndex = Map.Children.Add(MapRouteMap);
							Map.Children[addedIndex].Opacity = Properties.Settings.Default.RoutingOverlayOpacity;

							Color nextColor = routingOverlay.Color.HasValue ? routingOverlay.Color.Value : Properties.Settings.Default.RoutingOverlayColor;
							MapRouteMap = CreatePolyLine(nextColor, null);
							MapRouteMap.StrokeThickness = Properties.Settings.Default.RoutingOverlayThickness;
							MapRouteMap.Tag = "RoutingOverlay:" + routingOverlay.Name;
						}
					}
					else
					{
						MapRouteMap.Locations.Add(point.GetLocation());
					}
				}
			}

			if (MapRouteMap.Locations.Count > 0)
			{
				var lastIndex = Map.Children.Add(MapRouteMap);
				Map.Children[lastIndex].Opacity = Properties.Settings.Default.RoutingOverlayOpacity;
			}
		}
		#endregion

		#region private functions

		/// <summary>
		/// Like the two properties below, it stays null until Map is set; EnsureMapClearedHandler
		/// runs before the manager is created, and the string passed names the manager.
		/// </summary>
		private MapElementManager RoutingOverlayManager
		{
			get
			{
				if (routingOverlayManager == null && Map != null)
				{
					EnsureMapClearedHandler();
					routingOverlayManager = new MapElementManager(Map, "Overlays");
				}
				return routingOverlayManager;
			}
		}

		/// <summary>
		/// Created on first access once Map exists; later calls return the cached instance.
		/// </summary>
		private MapElementManager TrackManager
		{
			get
			{
				if (trackManager == null && Map != null)
				{
					EnsureMapClearedHandler();
					trackManager = new MapElementManager(Map, "Tracks");
				}
				return trackManager;
			}
		}

		/// <summary>
		/// Created on first access once Map exists; later calls return the cached instance.
		/// </summary>
		private MapElementManager RouteManager
		{
			get
			{
				if (routeManager == null && Map != null)
				{
					EnsureMapClearedHandler();
					routeManager = new MapElementManager(Map, "Routen");
				}
				return routeManager;
			}
		}

        #endregion
    }
}
