/*
 * Searches for gas stations along the current route or track, stores each result as a local POI
 * and places it on the map. FindGasStations first checks the edition and the selected route or
 * track, then searches using a distance taken from the selected vehicle. Each result is matched to
 * an existing database POI or saved as a new one, then turned into a view model with a push pin
 * and added to the map. Once all are placed, the icon, type and category managers are refreshed
 * and the route or track is redisplayed. Errors inside the try block are traced and shown in a
 * dialog.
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
    public class GasStationHelper
    {
        /// <summary>
        /// Finds all Gas stations along the current track or route.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        public static async Task FindGasStations(MainViewModel mainViewModel)
        {
            // This check sits outside the try block; since the method is async, the exception
            // faults the returned Task rather than surfacing synchronously.
            if (mainViewModel == null)
                throw new ArgumentNullException(nameof(mainViewModel));

            try
            {
                // In the free edition the method continues only if ShowGoPro returns true, and
                // otherwise returns quietly.
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                    return;

                // Each line is one && test, because && binds tighter than ||. A track is rejected
                // below 100 points or below a distance of 2.0, and a route below 2 points or below
                // a distance of 2.0. If neither a route nor a track is set, this passes but no
                // search runs.
                if (mainViewModel.CurrentTrack != null && mainViewModel.CurrentTrack.TrackPoints.Count < 100 ||
                    mainViewModel.CurrentTrack != null && mainViewModel.CurrentTrack.Distance < 2.0 ||
                    mainViewModel.CurrentRoute != null && mainViewModel.CurrentRoute.RoutePoints.Count < 2 ||
                    mainViewModel.CurrentRoute != null && mainViewModel.CurrentRoute.Distance < 2.0)
                {
                    MessageDialog.Show(mainViewModel.Parent, DorsaTia.Properties.Resources.Tooltip_SelectValidTrackOrRoute);
                    return;
                }

                mainViewModel.IsPOIsVisible = true;

                POIEntityType poiEntityType = POIEntityType.Items.First(t => t.CategoryId == "700-7600-0000");

                POIPowerSearchViewModel powerSearchViewModel = new POIPowerSearchViewModel(mainViewModel);
                var poiViewModels = new System.Collections.Generic.List<PoiViewModel>();
                // Worked: a vehicle Range of 300 raises the distance to 300, while a Range of 50
                // or a null Range leaves 100. A null Range leaves 100 because comparing null with
                // > yields false.
                double distanceToRoute = 100.0;
                if ((double?)mainViewModel.RoutingOptionsViewModel.SelectedVehicle.Range > distanceToRoute)
                    distanceToRoute = mainViewModel.RoutingOptionsViewModel.SelectedVehicle.Range.Value;

                // If both a route and a track are valid, the route is used; if neither is valid,
                // no search runs and the list stays empty.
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
                    var poiType = POITypeManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_GasStationPetrolGasolineStation, false);
                    var poiCategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POIEntityType_GasStationPetrolGasolineStation, false);

                    foreach (PoiViewModel poiViewModel in poiViewModels)
                    {
                        // A station is treated as already stored when both coordinates lie within
                        // 0.001 of the result. For example, a longitude of 11.5820 against 11.5826
                        // differs by 0.0006 and reuses the stored row.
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
                            // The save happens per new POI, so the row is persisted before
                            // PoiViewModel wraps it.
                            mainViewModel.DB.SaveChanges();
                        }

                        PoiViewModel poiVM = new PoiViewModel(poi);
                        poiVM.POIType = poiType;
                        poiVM.POIType.ThumbnailName = "gas-station-white.png";

                        poiVM.POICategory = poiCategory;
                        poiVM.POICategory.ThumbnailName = "gas-station-white.png";

                        poiVM.CreatePushPin(null);
                        poiVM.IsVisible = true;

                        mainViewModel.Map.TryAddOrReplacePOI(poiVM);
                    }
                    // These refreshes run after the loop rather than per POI, so newly added
                    // types, categories and icons appear together.
                    POIIconManager.Current.RefreshAllIcons();
                    POITypeManager.Current.Refresh();
                    POICategoryManager.Current.Refresh();

                    if (mainViewModel.CurrentRoute?.IsValid == true)
                    {
                        // Reached only when results were found, and it follows the same
                        // route-first rule as the search.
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
                // The trace records the whole exception, including its stack; the user sees only
                // the message text.
                Trace.WriteLine(string.Format("GasStationHelper.FindGasStations failed: {0}", ex), "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
    }
}
