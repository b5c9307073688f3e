/*
 * Shows traffic incidents as pushpins on a map while the manager is open. Open registers for
 * map-view-changed messages and stores the view model and map. Close unregisters, removes the pins
 * and drops both references, and IsOpen guards both methods so repeated calls do nothing. On every
 * view change, existing incident pins are removed. If the zoom is at least 9, the visible bounds,
 * integer zoom, UI culture code and Azure Maps key are then sent to the traffic API. A request
 * counter discards responses that arrive after a newer view change has started, and errors in each
 * step are written to Trace instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.AzureMaps.Api;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using Pushpin = Microsoft.Maps.MapControl.WPF.Pushpin;

namespace DorsaTia.Managers
{
    public class TrafficIncidentManager
    {
        private static TrafficIncidentManager current;
        private MainViewModel MainViewModel { get; set; }
        private CustomMap Map { get; set; }
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Incremented on each view change; a request keeps its own copy, and its results are used
        /// only if no later change has incremented the counter since.
        /// </summary>
        private int requestVersion;

        public static TrafficIncidentManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new TrafficIncidentManager();
                }

                return current;
            }
        }

        private TrafficIncidentManager()
        {

        }

        /// <summary>
        /// Opens the traffic incidents manager.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        /// <param name="map">The map.</param>
        public void Open(MainViewModel mainViewModel, CustomMap map)
        {
            try
            {
                if (!IsOpen)
                {
                    // Registers this instance as the recipient, which is what Close passes to
                    // Unregister.
                    Messenger.Default.Register<MainMapViewChangedMessage>(this, OnMainMapViewChanged);
                    MainViewModel = mainViewModel;
                    Map = map;
                    IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrafficIncidentManager.Open failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Closes the traffic incidents manager.
        /// </summary>
        public void Close()
        {
            try
            {
                if (IsOpen)
                {
                    Messenger.Default.Unregister<MainMapViewChangedMessage>(this);
                    // Pins are removed before Map is set to null, since CleanupIncidents needs the
                    // map instance.
                    CleanupIncidents(Map);
                    MainViewModel = null;
                    Map = null;
                    IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrafficIncidentManager.Close failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Cleanups the incidents.
        /// </summary>
        /// <param name="map">The map.</param>
        public void CleanupIncidents(CustomMap map)
        {
            try
            {
                // Only pushpins whose DataContext is a TrafficIncidentViewModel match, so other
                // pins on the map stay in place.
                var incidents = map.Children.OfType<Pushpin>().Where(p => p != null && p.DataContext is TrafficIncidentViewModel);
                if (incidents != null && !incidents.IsNullOrEmpty())
                {
                    // ToList copies the matches first, so Children is not modified while the lazy
                    // query is still enumerating it.
                    foreach (var incident in incidents.ToList())
                    {
                        map.Children.Remove(incident);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrafficIncidentManager.CleanupIncidents failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// async void message handler; exceptions from the fetch are caught inside
        /// GetTrafficIncidents.
        /// </summary>
        private async void OnMainMapViewChanged(MainMapViewChangedMessage message)
        {
            await GetTrafficIncidents();
        }

        private async Task GetTrafficIncidents()
        {
            try
            {
                // Old pins are removed on every change, even when the zoom is below 9 and no
                // request follows.
                CleanupIncidents(Map);
                // The counter is incremented before the zoom check, so zooming out also
                // invalidates any request still in flight.
                var version = ++requestVersion;

                if (Map.ZoomLevel < 9) return; // Don't show too much detail!

                LocationRect mapBounds = Map.BoundingRectangle;
                // The zoom level is truncated to an int, so 12.7 is sent as 12.
                var incidents = await DorsaTia.AzureMaps.Api.TrafficApi.GetTrafficIncidents(mapBounds.Southwest.GetAzureApiPositon(), mapBounds.Northeast.GetAzureApiPositon(), (int)Map.ZoomLevel, UiCulture.CurrentCulture.ISOCode, ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps));
                if (version != requestVersion) return; // A newer view change superseded this request
                if (incidents?.tm != null && !incidents.tm.poi.IsNullOrEmpty())
                {
                    // Add the incidents to the map
                    foreach (var poi in incidents.tm.poi.Where(i => i.d != null && i.c != null))
                    {
                        // Entries missing d or c are skipped by the filter above; ic is cast to
                        // the incident type enum to choose the pin template.
                        var template = TrafficIncidentHelperAzure.GetTemplateByType((TrafficIncidentHelperAzure.TrafficIncidentType)poi.ic);
                        // The position's y is used as latitude and its x as longitude.
                        Pushpin incident = new Pushpin
                        {
                            Location = new Location { Latitude = poi.p.y, Longitude = poi.p.x },
                            Template = template,
                            ClipToBounds = true
                        };
                        // This DataContext is what CleanupIncidents matches on when it removes the
                        // pins later.
                        incident.DataContext = new TrafficIncidentViewModel(poi);
                        Map.Children.Add(incident);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteFindRoutesInMapSectionCommand failed: {ex}", "Error");
            }
        }
    }
}
