/*
 * Extension methods on CustomMap keep the map's children (pushpins, polylines and tile layers) in
 * step with the POI list held by MainViewModel.Current. A pushpin counts as a POI pin when its
 * DataContext is a PoiViewModel, and pins and list entries are matched by GUID. Most POI methods
 * return early while MainViewModel.Current is null. Edits to a type or category go through
 * TryUpdatePOIs, then RefreshPushpins, then TryUpdatePOI, which removes by GUID with
 * TryRemovePOIByGUID and re-adds with TryAddPOI. ClearChildren raises MapChildrenCleared so other
 * code can react.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;

namespace DorsaTia.Extensions
{
    #region CustormMapExtensions

    public static class CustromMapExtensions
    {
        #region Methods

        public static bool BoundingRectangeContainsLocation(this CustomMap map, Location location)
        {
            if (map == null || location == null)
            {
                return false;
            }

            // A point counts as inside when the rectangle GetLocationRect builds for it intersects
            // the map's current view, so a point lying exactly on the view's edge also passes.
            return map.BoundingRectangle.Intersects(location.GetLocationRect());
        }

        public static bool BoundingRectangeContainsRoutePoint(this CustomMap map, EditGpxRoutePointViewModel routePoint)
        {
            if (map == null || routePoint == null || routePoint.Location == null)
            {
                return false;
            }

            // The null check tests Location, but the rectangle is built from GetLocation().
            return map.BoundingRectangle.Intersects(routePoint.GetLocation().GetLocationRect());
        }

        public static bool BoundingRectangeContainsTrackPoint(this CustomMap map, EditGpxTrackPointViewModel trackPoint)
        {
            if (map == null || trackPoint == null || trackPoint.Location == null)
            {
                return false;
            }

            return map.BoundingRectangle.Intersects(trackPoint.Location.GetLocationRect());
        }

        public static bool BoundingRectangeContainsGpxPoint(this CustomMap map, GpxPoint gpxPoint)
        {
            if (map == null || gpxPoint == null)
            {
                return false;
            }

            return map.BoundingRectangle.Intersects(gpxPoint.GetLocation().GetLocationRect());
        }

        public static bool ContainsPOI(this CustomMap map, PoiViewModel poi)
        {
            if (MainViewModel.Current == null)
            {
                return false;
            }

            // The map and poi are not null-checked here, so a null map or poi throws rather than
            // returning false.
            return map.Children.OfType<Pushpin>().Any(p => (p.DataContext as PoiViewModel)?.GUID == poi.GUID);
        }

        public static void RefreshPOI(this CustomMap map, PoiViewModel poi)
        {
            // A POI with no pin on the map is left untouched. When a pin exists, removing first
            // clears matching GUIDs from both the map and the list, so TryAddPOI's GUID checks
            // pass again.
            if (map.ContainsPOI(poi))
            {
                map.TryRemovePOIByGUID(poi.GUID);
                map.TryAddPOI(poi);
            }
        }

        /// <summary>
        /// Raised only by ClearChildren, with the type argument that was cleared, even when no
        /// child of that type was present.
        /// </summary>
        public static event Action<Type> MapChildrenCleared;

        /// <summary>
        /// Removes all pushpins whose data context is of a given type from the map.
        /// </summary>
        public static void RemoveItemsOfType<T>(this CustomMap map)
        {
            // Matches are copied with ToList before the loop, so the loop does not enumerate
            // Children while it removes from it.
            foreach (var pushpin in map.Children.OfType<Pushpin>().Where(p => p.DataContext is T).ToList())
            {
                map.Children.Remove(pushpin);
            }
        }

        public static void TryRemovePOI(this CustomMap map, PoiViewModel poi)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // Pins and list entries are handled independently, so a POI listed in POIs without a
            // pin is still removed from the list.
            if (map.Children.OfType<Pushpin>().Any(p => (p.DataContext as PoiViewModel)?.GUID == poi.GUID))
            {
                var items = map.Children.OfType<Pushpin>().Where(p => (p.DataContext as PoiViewModel)?.GUID == poi.GUID).ToList();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        map.Children.Remove(item);
                    }
                }
            }

            if (MainViewModel.Current.POIs.Any(p => p.GUID == poi.GUID))
            {
                foreach (var match in MainViewModel.Current.POIs.Where(p => p.GUID == poi.GUID).ToList())
                {
                    MainViewModel.Current.POIs.Remove(match);
                }
            }
        }

        public static void TryRemovePOIByGUID(this CustomMap map, string guid)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // POIs entries are purged only inside this branch. If no pin with the GUID is on the
            // map, a list entry with that GUID stays.
            if (map.Children.OfType<Pushpin>().Any(p => (p.DataContext as PoiViewModel)?.GUID == guid))
            {
                var items = map.Children.OfType<Pushpin>().Where(p => (p.DataContext as PoiViewModel)?.GUID == guid).ToList();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        map.Children.Remove(item);
                    }
                }

                var matches = MainViewModel.Current.POIs.Where(m => m.GUID == guid).ToList();
                if (matches != null)
                {
                    foreach (var match in matches)
                    {
                        MainViewModel.Current.POIs.Remove(match);
                    }
                }
            }
        }

        public static void TryAddPOI(this CustomMap map, PoiViewModel poi)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // Add the pushpin only if no pushpin has the GUID or the location of the current poi
            if (!map.Children.OfType<Pushpin>().Any(p => (p.DataContext as PoiViewModel)?.GUID == poi.GUID)
                    && !map.Children.OfType<Pushpin>().Any(p => p.Location.IsMatch(poi.Location)))
            {
                map.Children.Add(poi.Pushpin);
            }

            // Add the poi only if no existing POI has the same GUID or location
            if (!MainViewModel.Current.POIs.Any(p => p.GUID == poi.GUID)
                    && !MainViewModel.Current.POIs.Any(p => p.Location.IsMatch(poi.Location)))
            {
                MainViewModel.Current.POIs.Add(poi);
            }
        }

        public static void TryAddOrReplacePOI(this CustomMap map, PoiViewModel poi)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // TryRemovePOI drops pins and POIs entries with this GUID; the GUID check below
            // guards the add.
            map.TryRemovePOI(poi);
            // The pin is added with no duplicate check, because TryRemovePOI has just removed
            // every pin whose DataContext carries this GUID.
            map.Children.Add(poi.Pushpin);

            // Check if any existing POI has the same GUID
            if (!MainViewModel.Current.POIs.Any(p => p.GUID == poi.GUID))
            {
                MainViewModel.Current.POIs.Add(poi);
            }
        }

        public static bool ContainsPushpin(this CustomMap map, Pushpin pushpin)
        {
            // Matches the given instance by Equals. It does not compare GUIDs or locations.
            return map.Children.OfType<Pushpin>().Any(p => p.Equals(pushpin));
        }

        public static bool ContainsPolyline(this CustomMap map, MapPolyline polyline)
        {
            return map.Children.OfType<MapPolyline>().Any(p => p.Equals(polyline));
        }

        public static void TryRemovePushpin(this CustomMap map, Pushpin pushpin)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // The pin is removed from the map only if it is currently a child.
            if (map.ContainsPushpin(pushpin))
            {
                map.Children.Remove(pushpin);
            }

            if (!MainViewModel.Current.POIs.Any(p => p.Pushpin != null && p.Pushpin == pushpin))
            {
                var items = MainViewModel.Current.POIs.Where(p => p.Pushpin != null && p.Pushpin == pushpin).ToList();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        MainViewModel.Current.POIs.Remove(item);
                    }
                }

            }
        }


        public static void TryRemovePolyline(this CustomMap map, MapPolyline polyline)
        {
            if (map.ContainsPolyline(polyline))
            {
                map.Children.Remove(polyline);
            }
        }

        public static void TryAddPolyline(this CustomMap map, MapPolyline polyline)
        {
            if (!map.ContainsPolyline(polyline))
            {
                map.Children.Add(polyline);
            }
        }

        public static void TryAddPushPin(this CustomMap map, Pushpin pushpin)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // A null pin is ignored, and a pin already on the map is not added twice.
            if (pushpin == null)
            {
                return;
            }

            if (!map.ContainsPushpin(pushpin))
            {
                map.Children.Add(pushpin);
            }
        }

        public static void TryUpdatePOI(this CustomMap map, DataModel.POI poi)
        {
            // Only the first pin with the GUID gets the new view model. The pin itself is kept, so
            // only its bindings change, and nothing happens when no pin matches.
            var pushpin = map.Children.OfType<Pushpin>().FirstOrDefault(p => (p.DataContext as PoiViewModel)?.GUID == poi.GUID);
            if (pushpin != null)
            {
                pushpin.DataContext = new PoiViewModel(poi);
            }
        }

        public static void TryUpdatePOI(this CustomMap map, PoiViewModel poi)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // Only a POI that already has a pushpin can be updated. A POI without one must go
            // through TryAddPOI or TryAddOrReplacePOI.
            if (poi == null || poi.Pushpin == null)
            {
                return;
            }

            // Removal comes before the pin is rebuilt, so stale pins and list entries with this
            // GUID are gone and TryAddPOI can add the fresh pin. Another POI at a matching
            // location can still block the add.
            map.TryRemovePOIByGUID(poi.GUID);

            // The pin is rebuilt with the main window passed in before it is placed on the map.
            poi.CreatePushPin(MainViewModel.GetMainWindow());
            map.TryAddPOI(poi);
        }

        public static void TryUpdatePOIs(this CustomMap map, POITypeViewModel poiTypeViewModel)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // Returns at once when no POI pin on the map has a type set, even when the argument is
            // null.
            if (!map.Children.OfType<Pushpin>().Any(p => p.DataContext is PoiViewModel && (p.DataContext as PoiViewModel).POIType != null))
            {
                return;
            }

            if (poiTypeViewModel != null && poiTypeViewModel.POIType != null)
            {
                // GUIDs are collected into a list before refreshing, because each refresh replaces
                // pins in Children.
                var guids = map.Children.OfType<Pushpin>()
                    .Where(p => p.DataContext is PoiViewModel && (p.DataContext as PoiViewModel).POIType != null
                        && (p.DataContext as PoiViewModel).POIType.Id == poiTypeViewModel.POIType.Id)
                    .Select(p => (p.DataContext as PoiViewModel).GUID).ToList();
                // Only pins whose POIType Id equals the given type's Id are refreshed. A null view
                // model or null type falls through to refreshing every POI pin.
                RefreshPushpins(map, guids);
            }
            else
            {
                var guids = map.Children.OfType<Pushpin>()
                    .Where(p => p.DataContext is PoiViewModel)
                    .Select(p => (p.DataContext as PoiViewModel).GUID).ToList();
                RefreshPushpins(map, guids);
            }
        }

        public static void TryUpdatePOIs(this CustomMap map, POICategoryViewModel poiCategoryViewModel)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // The early exit tests POIType, as in the type overload, before any category
            // filtering.
            if (!map.Children.OfType<Pushpin>().Any(p => p.DataContext is PoiViewModel && (p.DataContext as PoiViewModel).POIType != null))
            {
                return;
            }

            if (poiCategoryViewModel != null && poiCategoryViewModel.POICategory != null)
            {
                var guids = map.Children.OfType<Pushpin>()
                    .Where(p => p.DataContext is PoiViewModel && (p.DataContext as PoiViewModel).POICategory != null
                        && (p.DataContext as PoiViewModel).POICategory.Id == poiCategoryViewModel.POICategory.Id)
                    .Select(p => (p.DataContext as PoiViewModel).GUID).ToList();
                // Pins are filtered by POICategory Id. A null category view model or category
                // refreshes every POI pin.
                RefreshPushpins(map, guids);
            }
            else
            {
                var guids = map.Children.OfType<Pushpin>()
                    .Where(p => p.DataContext is PoiViewModel)
                    .Select(p => (p.DataContext as PoiViewModel).GUID).ToList();
                RefreshPushpins(map, guids);
            }
        }

        private static void RefreshPushpins(CustomMap map, List<String> guids)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            if (guids != null && guids.Any())
            {
                // Each pin is looked up again by GUID, because earlier iterations replace pins. A
                // GUID listed twice is refreshed twice, and a GUID whose pin has gone is skipped.
                foreach (var guid in guids)
                {
                    var poi = map.Children.OfType<Pushpin>().FirstOrDefault(p => p.DataContext is PoiViewModel && (p.DataContext as PoiViewModel).GUID == guid)?.DataContext as PoiViewModel;
                    if (poi != null)
                    {
                        // The view model re-reads its type and category, builds a pin without a
                        // window, and then TryUpdatePOI swaps it in, rebuilding the pin again with
                        // the main window.
                        poi.RefreshTypeAndCategory();
                        poi.CreatePushPin(null);
                        map.TryUpdatePOI(poi);
                    }
                }
            }
        }

        public static void ForceRefresh(this CustomMap map)
        {
            if (map != null)
            {
                // Removing and re-adding the last tile layer moves it to the end of Children. When
                // there is no tile layer, the map mode is set instead.
                var tileLayers = map.Children.OfType<MapTileLayer>();
                var tileLayer = tileLayers.ToList().LastOrDefault();
                if (tileLayer != null)
                {
                    map.Children.Remove(tileLayer);
                    map.Children.Add(tileLayer);
                }
                else
                {
                    // The free edition always falls back to OpenStreetMap. Other editions cast the
                    // saved MapMode setting to MapModeEnum.
                    if (MainViewModel.IsFreeEdition)
                    {
                        // Unlike the map, MainViewModel.Current is not checked for null before
                        // this call.
                        MainViewModel.Current.SetMapMode(MapModeEnum.OpenStreetMap, true);
                    }
                    else
                    {
                        MainViewModel.Current.SetMapMode((MapModeEnum)Properties.Settings.Default.MapMode, true);
                    }
                }
            }
        }

        public static void EnsureMapIsVisible(this CustomMap map)
        {
            if (map != null)
            {
                var tileLayers = map.Children.OfType<MapTileLayer>();
                var tileLayer = tileLayers.ToList().LastOrDefault();
                // Unlike ForceRefresh, an existing tile layer is left where it is. A map mode is
                // set only when no tile layer is present.
                if (tileLayer == null)
                {
                    if (MainViewModel.IsFreeEdition)
                    {
                        MainViewModel.Current.SetMapMode(MapModeEnum.OpenStreetMap, true);
                    }
                    else
                    {
                        MainViewModel.Current.SetMapMode((MapModeEnum)Properties.Settings.Default.MapMode, true);
                    }
                }
            }
        }

        public static void RefreshTracksOrRoutes(this CustomMap map)
        {
            try
            {
                // Both lists are snapshots taken before any change, so re-adding does not disturb
                // the loops.
                var routes = map.Children.OfType<MapPolyline>().ToList();
                var points = map.Children.OfType<Pushpin>().ToList();

                foreach (var point in routes)
                {
                    // Each child is removed and appended, which keeps the relative order within
                    // each group. Because pushpins are handled second, every pushpin ends up after
                    // every polyline in Children.
                    map.TryRemovePolyline(point);
                    map.TryAddPolyline(point);
                }

                foreach (var point in points)
                {
                    // While MainViewModel.Current is null, TryRemovePushpin and TryAddPushPin both
                    // return early, so pushpins are left unchanged in that case.
                    map.TryRemovePushpin(point);
                    map.TryAddPushPin(point);
                }
            }
            catch (Exception)
            { }
        }

        public static void ClearChildren<T>(this CustomMap map)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            var items = map.Children.OfType<T>().ToList();
            if (items != null && items.Any())
            {
                // Every map child is a UIElement, so the cast holds whatever T is. The items are
                // copied with ToList first, so removal does not disturb the loop.
                foreach (var uc in items.Cast<UIElement>())
                {
                    map.Children.Remove(uc);
                }
            }

            // The event fires whenever MainViewModel.Current is set, even if nothing was removed.
            MapChildrenCleared?.Invoke(typeof(T));
        }

        public static void ClearPushpinsSkipWarnings(this CustomMap map)
        {
            if (MainViewModel.Current == null)
            {
                return;
            }

            // Warning pins are recognised by their Tag, not their DataContext, and are left on the
            // map. Unlike ClearChildren, no MapChildrenCleared event is raised.
            var items = map.Children.OfType<Pushpin>().Where(p => p.Tag is not WarningViewModel).ToList();
            if (items != null && items.Any())
            {
                foreach (var uc in items.Cast<UIElement>())
                {
                    map.Children.Remove(uc);
                }
            }
        }

        public static void RemoveChildren<T>(this CustomMap map)
        {
            // Unlike ClearChildren, this does not require MainViewModel.Current and does not raise
            // MapChildrenCleared. Failures are written to Trace and are not rethrown.
            try
            {
                var items = map.Children.OfType<T>();
                if (items.Any(c => c is UIElement))
                {
                    foreach (var uc in items.Cast<UIElement>().ToList())
                    {
                        map.Children.Remove(uc);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CustomMapExtensions.RemoveChildren failed: {ex}", "Error");
            }
        }

        #endregion
    }

    #endregion
}
