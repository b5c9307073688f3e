using GalaSoft.MvvmLight.Messaging;

using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Overlays;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.MapTileSystem;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.CustomControls
{
    public class CustomMap : Map
    {
        public static Copyright CopyrightControl;

        public CustomMap()
        {
            try
            {
                // The registration is made on Loaded rather than directly in the constructor. Mode
                // changes are therefore handled once the control has a Parent for OnMapModeChanged
                // to search from.
                Loaded += (s, e) =>
                {    
                    Messenger.Default.Register<MapModeChangedMessage>(this, OnMapModeChanged);
                };

                Unloaded += (s, e) =>
                {
                    // Unregistering drops the messenger's registration of this instance for this
                    // message type.
                    Messenger.Default.Unregister<MapModeChangedMessage>(this);
                };

                this.LoadingError += (s, e) =>
                {
                    // The work runs on a pool thread that marshals straight back with
                    // Dispatcher.Invoke, because Children and Mode belong to the UI thread. The
                    // event handler returns without waiting for it.
                    var t = Task.Run(() =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // save MapPolylines and Pushpins
                            try
                            {
                                // Both lists are copied with ToList before Children is cleared, so
                                // these shapes survive the Clear and can be added again. Child
                                // types other than MapPolyline and Pushpin are not kept.
                                var polylineList = this.Children.OfType<MapPolyline>().ToList();
                                var markerList = this.Children.OfType<Pushpin>().ToList();

                                if (!Children.IsNullOrEmpty())
                                {
                                    Children.Clear();
                                }

                                this.Mode = new MercatorMode();

                                // The layer is added before the saved shapes are re-added, so the
                                // polylines and pushpins are stacked above it.
                                var mapLayer = new MapLayerOpenStreetMap();
                                Children.Add(mapLayer);
                                mapLayer.Opacity = 1;

                                // The logo is searched in this control's own tree and hidden while
                                // the fallback layer is shown. OnMapModeChanged makes it visible
                                // again.
                                var mapLogo = VisualTreeHelperEx.FindControlInVisualTree(this, "Microsoft.Maps.MapControl.WPF.Overlays.Logo") as Logo;
                                if (mapLogo != null)
                                {
                                    mapLogo.Visibility = Visibility.Collapsed;
                                }

                                if (!polylineList.IsNullOrEmpty())
                                {
                                    foreach (var polyline in polylineList)
                                    {
                                        Children.Add(polyline);
                                    }
                                }

                                if (!markerList.IsNullOrEmpty())
                                {
                                    foreach (var marker in markerList)
                                    {
                                        Children.Add(marker);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Failures inside the UI-thread work are only traced, so the map
                                // stays in whatever state the steps before the failure left it.
                                Trace.WriteLine(String.Format("CustomMap: base.Dispatcher.Invoke failed: {0}", exception), "Error");
                            }
                        });
                    });
                };
            }
            catch (Exception ex)
            {
                // This guards only the attaching of the handlers; exceptions raised later inside
                // the handlers are not caught here.
                Trace.WriteLine(String.Format("CustomMap() failed: {0}", ex), "Error");
            }
        }

        private void OnMapModeChanged(MapModeChangedMessage message)
        {
            try
            {
                // The overlays are searched under the parent element rather than under this
                // control.
                var parent = this.Parent;

                var mapLogo = VisualTreeHelperEx.FindControlInVisualTree(parent, "Microsoft.Maps.MapControl.WPF.Overlays.Logo") as Logo;
                if (mapLogo != null)
                {
                    // Each mode change creates a new view and view model, which replace the
                    // previous logo content. Refresh receives the new mode before the logo is made
                    // visible.
                    var mapLogoView = new MapLogoView();
                    mapLogoView.Margin = new Thickness(15, 0, 0, 5);

                    var mapLogoViewModel = new MapLogoViewModel();
                    mapLogoView.DataContext = mapLogoViewModel;

                    mapLogo.Content = mapLogoView;

                    mapLogoViewModel.Refresh(message.MapMode);
                    mapLogo.Visibility = Visibility.Visible;
                }

                var copyright = VisualTreeHelperEx.FindControlInVisualTree(parent, "Microsoft.Maps.MapControl.WPF.Overlays.Copyright");
                if (copyright != null)
                {
                    // The match is stored in the shared static field, and the credit list is then
                    // searched inside it.
                    CopyrightControl = copyright as Copyright;
                    var itemsControl = VisualTreeHelperEx.FindControlInVisualTree(CopyrightControl, "System.Windows.Controls.ItemsControl") as ItemsControl;
                    if (itemsControl != null)
                    {
                        if (!itemsControl.Items.IsNullOrEmpty())
                        {
                            lock (itemsControl)
                            {
                                itemsControl.Items.Clear();
                            }
                        }

                        if (itemsControl.Items != null)
                        {
                            // The items are cleared before the new credits are added, so the
                            // overlay shows only the credits of the new mode. An empty credit list
                            // leaves the overlay blank.
                            itemsControl.Items.Clear();
                            var copyrights = GetCopyrights(message.MapMode);

                            if (!copyrights.IsNullOrEmpty())
                            {
                                foreach (var c in copyrights)
                                {
                                    itemsControl.Items.Add(c);
                                }
                            }
                        }
                    }
                }

                // Tiles in an open SurfaceTileViewer are redrawn for the new mode. The call is not
                // awaited, so this method finishes without waiting for it.
                if (SurfaceTileViewer.Instance.IsShown)
                {
                    SurfaceTileViewer.Instance.ShowTilesAsync(this);
                }
            }
            catch (Exception e)
            {
                Trace.Write(String.Format("CustomMap.OnMapModeChanged failed: {0}", e), "Error");
            }
        }

        /// <summary>
        /// Returns the credit lines for a mode. Each line is built as "© {year} {provider}", with
        /// the year taken from DateTime.Now at the time of the call. A label therefore shows the
        /// current local year followed by the provider name.
        /// </summary>
        private List<String> GetCopyrights(MapModeEnum mapMode)
        {
            List<String> copyrights = new List<String>();

            string microsoftCopyright = String.Format("© {0} Microsoft", DateTime.Now.Year);
            string tomTomCopyright = String.Format("© {0} TomTom", DateTime.Now.Year);
            string hereCopyright = String.Format("© {0} Here", DateTime.Now.Year);
            string googleCopyright = String.Format("© {0} Google", DateTime.Now.Year);
            string openStreetMapCopyright = String.Format("© {0} OpenStreetMap", DateTime.Now.Year);
            string michelinCopyright = String.Format("© {0} Michelin", DateTime.Now.Year);
            string germanCopyright = String.Format("© {0} BKG", DateTime.Now.Year);
            string esriCopyright = String.Format("© {0} ESRI", DateTime.Now.Year);
            string stadiaCopyright = String.Format("© {0} STADIA", DateTime.Now.Year);
            string mapTilerCopyright = String.Format("© {0} Maptiler", DateTime.Now.Year);
            string openTopMapCopyright = String.Format("© {0} OpenTopMap", DateTime.Now.Year);

            // Modes that share a provider fall through to one case. Where a case adds several
            // credits, the order in which it adds them is the order the overlay shows.
            switch (mapMode)
            {
                case MapModeEnum.Road:
                case MapModeEnum.Aerial:
                case MapModeEnum.AerialNoLabels:
                    copyrights.Add(microsoftCopyright);
                    break;

                // These modes list three credits, Microsoft first and the OpenStreetMap credit
                // last.
                case MapModeEnum.AzureRoad:
                case MapModeEnum.AzureSatellite:
                case MapModeEnum.AzureSatelliteNoLables:
                    copyrights.Add(microsoftCopyright);
                    copyrights.Add(tomTomCopyright);
                    copyrights.Add(openStreetMapCopyright);
                    break;

                case MapModeEnum.GoogleMapsRoadMode:
                case MapModeEnum.GoogleMapsTerrain:
                case MapModeEnum.GoogleMapsHybrid:
                    copyrights.Add(googleCopyright);
                    break;

                case MapModeEnum.HereStandard:
                case MapModeEnum.HereTraffic:
                case MapModeEnum.HereRoad:
                case MapModeEnum.HereRoadVR:
                case MapModeEnum.HereRoadPOIs:
                case MapModeEnum.HereRoadDark:
                case MapModeEnum.HereRoadLite:
                case MapModeEnum.HereSatellite:
                case MapModeEnum.HereTopo:
                case MapModeEnum.HereTerrain:
                    copyrights.Add(hereCopyright);
                    break;

                case MapModeEnum.Michelin:
                    copyrights.Add(michelinCopyright);
                    break;

                case MapModeEnum.TopPlus:
                    copyrights.Add(germanCopyright);
                    break;

                case MapModeEnum.WorldTopoMap:
                    copyrights.Add(tomTomCopyright);
                    break;

                case MapModeEnum.NatGeo:
                case MapModeEnum.Generic:
                case MapModeEnum.WorldMap:
                    copyrights.Add(esriCopyright);
                    break;

                case MapModeEnum.WaterColor:
                    copyrights.Add(stadiaCopyright);
                    break;

                case MapModeEnum.OSMOutdoorMap:
                    copyrights.Add(openStreetMapCopyright);
                    copyrights.Add(mapTilerCopyright);
                    break;

                case MapModeEnum.OSMTopoMap:
                    copyrights.Add(openStreetMapCopyright);
                    copyrights.Add(openTopMapCopyright);
                    break;

                // The offline mode uses two fixed texts with no year.
                case MapModeEnum.OfflineMap:
                    copyrights.Add("© OpenStreetMap contributors");
                    copyrights.Add("© Protomaps");
                    break;
                    
                // Any mode not listed above, including Generic-like values not named here, gets a
                // single OpenStreetMap credit.
                default:
                    // OpenStreetMap
                    copyrights.Add(openStreetMapCopyright);
                    break;
            }

            // The list is never null and, through the default case, always holds at least one
            // entry.
            return copyrights;
        }
    }
}
