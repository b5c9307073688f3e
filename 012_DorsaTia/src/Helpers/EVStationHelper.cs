/*
 * Searches for charging stations along the current route or track, stores each result as a local
 * POI and shows it on the map. FindEVStations first checks the edition and the selected route or
 * track, then searches using a distance taken from the selected vehicle. For each result it reuses
 * or creates a database POI, wraps it in a view model with a push pin and hands it to the map.
 * After the loop it refreshes the icon, type and category managers once and asks the map to
 * redisplay the route or track. Failures inside the try block are logged and shown to the user,
 * not rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class EVStationHelper
    {
        /// <summary>
        /// Finds all EV Stations along the current track or route.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        public static async Task FindEVStations(MainViewModel mainViewModel)
        {
            // This is thrown before the try block, so the catch below does not handle it; because
            // the method is async, it faults the returned Task instead of throwing at the call
            // site.
            if (mainViewModel == null)
                throw new ArgumentNullException(nameof(mainViewModel));

            try
            {
                // In the free edition the search runs only when ShowGoPro returns true; otherwise
                // the method ends without any message.
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                    return;

                // && binds tighter than ||, so each line is one test: a track needs at least 100
                // points and a distance of at least 2.0, and a route needs at least 2 points and a
                // distance of at least 2.0. With neither a route nor a track set, this check
                // passes, no search runs below and nothing happens.
                if (mainViewModel.CurrentTrack != null && mainViewModel.CurrentTrack.TrackPoints.Count < 100 ||
                    mainViewModel.CurrentTrack != null && mainViewModel.CurrentTrack.Distance < 2.0 ||
                    mainViewModel.CurrentRoute != null && mainViewModel.CurrentRoute.RoutePoints.Count < 2 ||
                    mainViewModel.CurrentRoute != null && mainViewModel.CurrentRoute.Distance < 2.0)
                {
                    MessageDialog.Show(mainViewModel.Parent, DorsaTia.Properties.Resources.Tooltip_SelectValidTrackOrRoute);
                    return;
                }

                mainViewModel.IsPOIsVisible = true;

                POIEntityType poiEntityType = POIEntityType.Items.First(t => t.CategoryId == "700-7600-0322");

                POIPowerSearchViewModel powerSearchViewModel = new POIPowerSearchViewModel(mainViewModel);
                var poiViewModels = new System.Collections.Generic.List<PoiViewModel>();
                // Worked: a Range of 250 gives 250 and a Range of 80 keeps 100. A null Range also
                // keeps 100, because the lifted comparison with null is false.
                double distanceToRoute = 100.0;
                if ((double?)mainViewModel.RoutingOptionsViewModel.SelectedVehicle.Range > distanceToRoute)
                    distanceToRoute = mainViewModel.RoutingOptionsViewModel.SelectedVehicle.Range.Value;

                // A valid route takes precedence over a valid track; if neither is valid the list
                // stays empty and the block below is skipped.
                if (mainViewModel.CurrentRoute?.IsValid == true)
                {
                    poiViewModels = await powerSearchViewModel.FindPOIsAlongRoute(mainViewModel.CurrentRoute, poiEntityType, 1, distanceToRoute, 5);
                }
                else if (mainViewModel.CurrentTrack?.IsValid == true)
                {
                    poiViewModels = await powerSearchViewModel.FindPOIsAlongTrack(mainViewModel.CurrentTrack, poiEntityType, 1, distanceToRoute, 5);
                }

                if (!poiViewModels.IsNullOrEmpty())
                {
                    var poiType = POITypeManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_ChargingStation, false);
                    var poiCategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_ChargingStation, false);

                    foreach (PoiViewModel poiViewModel in poiViewModels)
                    {
                        // A stored charging-station POI is reused when its latitude and longitude
                        // each differ by less than 0.001 from the result. For example, a stored
                        // 48.1371 against 48.1375 differs by 0.0004 and matches, so repeating the
                        // search does not add duplicates.
                        POI poi = mainViewModel.DB.POIs.FirstOrDefault(p => p.POITypeId == poiType.Id && p.POICategoryId == poiCategory.Id && p.Latitude.HasValue && p.Longitude.HasValue && Math.Abs(p.Latitude.Value - poiViewModel.Location.Latitude) < 0.001 && Math.Abs(p.Longitude.Value - poiViewModel.Location.Longitude) < 0.001);
                        if (poi == null)
                        {
                            poi = mainViewModel.DB.POIs.Create();
                            poi.GUID = poiViewModel.GUID;
                            poi.Latitude = poiViewModel.Location.Latitude;
                            poi.Longitude = poiViewModel.Location.Longitude;
                            poi.Name = poiViewModel.Name;
                            poi.Description = poiViewModel.Description;
                            poi.WebSite = poiViewModel.WebSite;
                            poi.Address = poiViewModel.Address;
                            poi.POITypeId = poiType?.Id;
                            poi.POICategoryId = poiCategory?.Id;

                            mainViewModel.DB.POIs.Add(poi);
                            // Each new POI is saved at once, so its row exists before the view
                            // model is built from it.
                            mainViewModel.DB.SaveChanges();
                        }

                        PoiViewModel poiVM = new PoiViewModel(poi);
                        poiVM.POIType = poiType;
                        poiVM.POIType.ThumbnailName = "ev-station-white.png";

                        poiVM.POICategory = poiCategory;
                        poiVM.POICategory.ThumbnailName = "ev-station-white.png";

                        poiVM.CreatePushPin(null);
                        poiVM.IsVisible = true;

                        mainViewModel.Map.TryAddOrReplacePOI(poiVM);
                    }
                    // These refreshes run once after all POIs are placed, so the icons and the
                    // type and category lists include anything added above.
                    POIIconManager.Current.RefreshAllIcons();
                    POITypeManager.Current.Refresh();
                    POICategoryManager.Current.Refresh();

                    if (mainViewModel.CurrentRoute?.IsValid == true)
                    {
                        // The redisplay is sent only when the search returned results, with the
                        // same route-before-track preference as the search.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DisplaySingleTrackOrRouteOnMapMessage>(new DisplaySingleTrackOrRouteOnMapMessage(mainViewModel.CurrentRoute));
                    }
                    else if (mainViewModel.CurrentTrack?.IsValid == true)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DisplaySingleTrackOrRouteOnMapMessage>(new DisplaySingleTrackOrRouteOnMapMessage(mainViewModel.CurrentTrack));
                    }
                }
            }
            catch (Exception ex)
            {
                // The trace gets the full exception, while the dialog shows only its message.
                Trace.WriteLine(string.Format("EVStationHelper.FindEVStations failed: {0}", ex), "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
    }
}
