/*
 * Finds speed cameras along the current route, stores new ones as OSM points of interest in the
 * speed camera category and shows them on the map. FindSpeedCameras checks the edition and the
 * size of the current track or route, asks POIPowerSearchViewModel for candidates, skips those
 * that already exist near the same spot, saves the rest in one SaveChanges call and refreshes the
 * POI managers. It then calls TryFindSpeedCamerasInLocalDatabase to place the stored speed cameras
 * along the track or route on the map and finally sends a message to display the route.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class SpeedCameraHelper
    {
        public static void FindSpeedCameras(MainViewModel mainViewModel)
        {
            // A null view model is thrown before the try block, so it reaches the caller instead
            // of the error message box.
            if (mainViewModel == null)
            {
                throw new ArgumentNullException(nameof(mainViewModel));
            }

            try
            {
                // In the free edition the search goes on only when ShowGoPro returns true.
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }

                // Rejects a track with fewer than 100 points or a distance below 2, and a route
                // with fewer than 2 points or a distance below 2; when both are null the check
                // passes.
                if (((mainViewModel.CurrentTrack != null && (mainViewModel.CurrentTrack.TrackPoints.Count < 100 || mainViewModel.CurrentTrack.Distance < 2d)) || (mainViewModel.CurrentRoute != null && (mainViewModel.CurrentRoute.RoutePoints.Count < 2 || mainViewModel.CurrentRoute.Distance < 2d))))
                {
                    MessageDialog.Show(mainViewModel.Parent, Resources.Tooltip_SelectValidTrackOrRoute);
                    return;
                }

                mainViewModel.IsPOIsVisible = true;
                POIPowerSearchViewModel viewModel = new POIPowerSearchViewModel(mainViewModel);
                // The search is given CurrentRoute only, even when the check above passed on a
                // track.
                List<PoiViewModel> poiViewModels = viewModel.TryFindSpeedCamerasAlongRoute(mainViewModel.CurrentRoute);
                if (!poiViewModels.IsNullOrEmpty())
                {
                    POIType poiType = POITypeManager.Current.GetItemAddIfNotExists("OSM", false);
                    POICategory poiCategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_SpeedCamera, false);
                    {
                        foreach (PoiViewModel poiViewModel in poiViewModels)
                        {
                            // A candidate is skipped when a stored POI of the same type and
                            // category lies within 0.001 in both latitude and longitude; a stored
                            // camera at 48.1000 and a candidate at 48.1008 differ by 0.0008, so
                            // the candidate is skipped.
                            if (!mainViewModel.DB.POIs.Any((p) => p.POITypeId == poiType.Id && p.POICategoryId == poiCategory.Id && p.Latitude.HasValue && p.Longitude.HasValue && Math.Abs(p.Latitude.Value - poiViewModel.Location.Latitude) < 0.001 && Math.Abs(p.Longitude.Value - poiViewModel.Location.Longitude) < 0.001))
                            {
                                POI poi = mainViewModel.DB.POIs.Create();
                                poi.GUID = poiViewModel.GUID;
                                poi.Latitude = poiViewModel.Location.Latitude;
                                poi.Longitude = poiViewModel.Location.Longitude;
                                poi.Name = poiViewModel.Name;
                                poi.Description = poiViewModel.Description;
                                poi.Address = poiViewModel.Address;
                                poi.POITypeId = poiType?.Id;
                                poi.POICategoryId = poiCategory?.Id;

                                mainViewModel.DB.POIs.Add(poi);

                                poiViewModel.POIType = poiType;
                                poiViewModel.POICategory = poiCategory;
                                poiViewModel.POICategory.ThumbnailName = "speed-camera.png";
                                poiViewModel.CreatePushPin(null);
                                poiViewModel.IsVisible = true;
                                mainViewModel.Map.TryAddOrReplacePOI(poiViewModel);
                            }
                        }
                        // Saving happens once after the loop, so all new POIs are committed
                        // together before the managers are refreshed.
                        mainViewModel.DB.SaveChanges();
                        POIIconManager.Current.RefreshAllIcons();
                        POITypeManager.Current.Refresh();
                        POICategoryManager.Current.Refresh();
                        // This also shows cameras stored by earlier searches, not only the ones
                        // added in this run.
                        TryFindSpeedCamerasInLocalDatabase(mainViewModel);
                        Messenger.Default.Send(new DisplaySingleTrackOrRouteOnMapMessage(mainViewModel.CurrentRoute));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the search itself, is traced and shown to the
                // user in a message box.
                System.Diagnostics.Trace.WriteLine($"SpeedCameraHelper.ExecuteFindSpeedCamerasCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Prefers the current track over the route, searches with 0.1 as the distance argument for
        /// the OSM type and speed camera category, and places each found POI on the map; errors are
        /// only traced.
        /// </summary>
        private static void TryFindSpeedCamerasInLocalDatabase(MainViewModel mainViewModel)
        {
            try
            {
                if (mainViewModel.CurrentTrack != null)
                {
                    List<POI> pois = GpxHelper.FindPOIsAlongTrack(mainViewModel, mainViewModel.CurrentTrack, 0.1, "OSM", Resources.POIEntityType_SpeedCamera);
                    if (!pois.IsNullOrEmpty())
                    {
                        foreach (POI poi in pois)
                        {
                            PoiViewModel poiViewModel = new PoiViewModel(poi);
                            poiViewModel.CreatePushPin(null);
                            poiViewModel.IsVisible = true;
                            mainViewModel.Map.TryAddOrReplacePOI(poiViewModel);
                        }
                    }
                }
                else if (mainViewModel.CurrentRoute != null)
                {
                    List<POI> pois = GpxHelper.FindPOIsAlongRoute(mainViewModel, mainViewModel.CurrentRoute, 0.1, "OSM", Resources.POIEntityType_SpeedCamera);
                    if (!pois.IsNullOrEmpty())
                    {
                        foreach (POI poi in pois)
                        {
                            PoiViewModel poiViewModel = new PoiViewModel(poi);
                            poiViewModel.CreatePushPin(null);
                            poiViewModel.IsVisible = true;
                            mainViewModel.Map.TryAddOrReplacePOI(poiViewModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"SpeedCameraHelper.TryFindSpeedCamerasInLocalDatabase failed: {ex}", "Error");
            }
        }
    }
}
