using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Core.Maps;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Shows the stored surface tiles of the visible map area as green rectangles, each with its
    /// file name at the north-west corner. The work (which tiles, in blocks, cancelling) is done by
    /// DorsaTia.Core.Maps.SurfaceTileAnzeige; this class is its WPF map side: two map layers over
    /// the map, the tiles and the labels.
    /// </summary>
    public class SurfaceTileViewer : ISurfaceTileKarte
    {
        private static SurfaceTileViewer instance;

        public static SurfaceTileViewer Instance => instance ?? (instance = new SurfaceTileViewer());

        private readonly SurfaceTileAnzeige anzeige;
        private Map map;
        private MapLayer tileLayer;
        private MapLayer labelLayer;

        private SurfaceTileViewer()
        {
            anzeige = new SurfaceTileAnzeige(this, new SurfaceTileOrdner(PathHelper.GetSurfaceDataFolder()));
        }

        public bool IsShown => anzeige.IsShown;

        public bool IsRunning => anzeige.IsRunning;

        /// <summary>Shows the tiles of the visible area of the map (or cancels a running display).</summary>
        public Task ShowTilesAsync(Map map)
        {
            this.map = map;
            return anzeige.ShowTilesAsync();
        }

        public void Cancel()
        {
            anzeige.Cancel();
        }

        /// <summary>Removes all tiles from the map.</summary>
        public Task ClearAsync()
        {
            return anzeige.ClearAsync();
        }

        public (double minLat, double minLon, double maxLat, double maxLon)? SichtbarerAusschnitt()
        {
            LocationRect rect = null;
            map?.Dispatcher.Invoke(() => rect = map.BoundingRectangle);
            if (rect == null)
                return null;

            return (rect.South, rect.West, rect.North, rect.East);
        }

        public Task EbenenSicherstellenAsync()
        {
            return OnUiThreadAsync(() =>
            {
                if (tileLayer == null)
                {
                    tileLayer = new MapLayer();
                    labelLayer = new MapLayer();
                    map.Children.Add(tileLayer);
                    map.Children.Add(labelLayer);
                }
            });
        }

        public void NurKachelnEntfernen()
        {
            // Both layers stay in the map, so drawing can go on without creating them again.
            map?.Dispatcher.Invoke(() =>
            {
                tileLayer?.Children.Clear();
                labelLayer?.Children.Clear();
            });
        }

        public Task BlockZeichnenAsync(IReadOnlyList<SurfaceTile> kacheln, CancellationToken abbruch)
        {
            return OnUiThreadAsync(() =>
            {
                if (abbruch.IsCancellationRequested || tileLayer == null)
                    return;

                foreach (var kachel in kacheln)
                {
                    var box = kachel.Box;
                    tileLayer.Children.Add(new MapPolygon
                    {
                        Locations = new LocationCollection
                        {
                            new Location(box.MaxLat, box.MinLon),
                            new Location(box.MaxLat, box.MaxLon),
                            new Location(box.MinLat, box.MaxLon),
                            new Location(box.MinLat, box.MinLon)
                        },
                        Fill = new SolidColorBrush(Color.FromArgb(0x80, 0x90, 0xEE, 0x90)),
                        Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x80, 0x00)),
                        StrokeThickness = 1
                    });

                    var label = new TextBlock
                    {
                        Text = kachel.Dateiname,
                        Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0x80, 0x00))
                    };
                    MapLayer.SetPosition(label, new Location(box.MaxLat, box.MinLon));
                    labelLayer.Children.Add(label);
                }
            });
        }

        public Task AllesEntfernenAsync()
        {
            return OnUiThreadAsync(() =>
            {
                if (tileLayer != null)
                {
                    map?.Children.Remove(tileLayer);
                    map?.Children.Remove(labelLayer);
                }

                // The next display creates fresh layers.
                tileLayer = null;
                labelLayer = null;
            });
        }

        private Task OnUiThreadAsync(Action action)
        {
            if (map == null)
                return Task.CompletedTask;

            return map.Dispatcher.InvokeAsync(action).Task;
        }
    }
}
