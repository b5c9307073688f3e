using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.MapRendering;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// Keeps the drawn <see cref="Pushpin"/> set in step with what is visible in
    /// the viewport.
    /// </summary>
    /// <remarks>
    /// Items are indexed into a <see cref="SpatialTileIndex{T}"/> built when the
    /// data is set, queried per viewport, and thinned by
    /// <see cref="ScreenDeclutter"/> with the <see cref="KeepAlways"/> predicate.
    /// </remarks>
    public class MapPushpinManager
    {
        /// <summary>
        /// Only this map's Children are added to or removed from; other children are left alone
        /// unless they are pushpins indexed by this manager.
        /// </summary>
        private readonly Map map;

        /// <summary>
        /// Pushpins this manager believes it has put on the map; kept in step with map.Children by
        /// Update and Clear.
        /// </summary>
        private readonly HashSet<Pushpin> drawn = new HashSet<Pushpin>();

        /// <summary>
        /// Every pushpin indexed by the last <see cref="SetItems"/> call.
        /// </summary>
        private readonly HashSet<Pushpin> known = new HashSet<Pushpin>();

        private SpatialTileIndex<Pushpin> index;

        /// <summary>
        /// -1 means no SetItems since construction or Reset, which ItemCount reports as 0.
        /// </summary>
        private int indexedCount = -1;

        public MapPushpinManager(Map map, string name = null)
        {
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            this.map = map;
            Name = name ?? "Pushpins";
        }

        public int DrawnCount => drawn.Count;

        public string Name { get; set; }

        public Func<Pushpin, bool> KeepAlways { get; set; }

        /// <summary>
        /// Replaces the indexed set.
        /// </summary>
        public void SetItems(IEnumerable<KeyValuePair<GeoPoint, Pushpin>> items)
        {
            // A fresh index each call, so items from an earlier call are never queried again;
            // passing null leaves an empty index rather than none.
            index = new SpatialTileIndex<Pushpin>(0.05);
            known.Clear();

            if (items != null)
            {
                foreach (var item in items)
                {
                    index.Add(item.Key, item.Value);
                    known.Add(item.Value);
                }
            }

            indexedCount = index.Count;
        }

        public bool HasItems => index != null && index.Count > 0;

        public int ItemCount => indexedCount >= 0 ? indexedCount : 0;

        public void Update(GeoBounds viewport, int zoomLevel)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            List<Pushpin> visible;
            int inViewport = 0;

            // Below the zoom that policy allows, nothing is asked of the index at
            // all.
            if (index == null || !RenderPolicy.ShouldDrawPois(zoomLevel))
            {
                visible = new List<Pushpin>();
            }
            else
            {
                // The index is queried with a 0.2 margin around the viewport, so inViewport can
                // count pins slightly outside it.
                visible = index.Query(viewport, 0.2);
                inViewport = visible.Count;

                // Thinning uses the map's fractional ZoomLevel, not the rounded zoomLevel argument
                // used for the policy check.
                visible = ScreenDeclutter.Thin(visible, ToGeoPoint, KeepAlways, map.ZoomLevel, 40.0);
            }

            var visibleSet = new HashSet<Pushpin>(visible);

            // Remove everything that left the viewport.
            int removed = 0;
            // Iterates a copy because drawn is modified inside the loop.
            foreach (Pushpin pin in drawn.ToList())
            {
                if (!visibleSet.Contains(pin))
                {
                    if (map.Children.Contains(pin))
                    {
                        map.Children.Remove(pin);
                    }

                    drawn.Remove(pin);
                    removed++;
                }
            }

            // Defensive sweep: a pushpin of ours that is no longer wanted must not
            // survive even if the drawn set lost track of it.
            if (known.Count > 0)
            {
                // Copied to a list because map.Children is modified while iterating; only pushpins
                // in known are touched.
                foreach (Pushpin child in map.Children.OfType<Pushpin>().ToList())
                {
                    if (!visibleSet.Contains(child) && known.Contains(child))
                    {
                        map.Children.Remove(child);
                        drawn.Remove(child);
                        removed++;
                    }
                }
            }

            int added = 0;
            foreach (Pushpin pin in visibleSet)
            {
                if (!map.Children.Contains(pin))
                {
                    map.Children.Add(pin);
                    added++;
                }

                // Runs even when the pin was already a child, so drawn regains pins it had lost
                // track of.
                drawn.Add(pin);
            }

            stopwatch.Stop();
            MapRenderDiagnostics.Log(string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0}: {1} ms | Bestand {2} -> im Ausschnitt {3} -> gezeichnet {4} | +{5} / -{6} | Zoom {7} ({8:F2}){9}",
                Name,
                stopwatch.ElapsedMilliseconds,
                ItemCount,
                inViewport,
                visibleSet.Count,
                added,
                removed,
                zoomLevel,
                map.ZoomLevel,
                RenderPolicy.ShouldDrawPois(zoomLevel) ? string.Empty : " UNTER ZOOMSCHWELLE"));
        }

        private static GeoPoint ToGeoPoint(Pushpin pushpin)
        {
            Location location = pushpin.Location;
            // A pushpin without a location is treated as sitting at 0,0 for thinning.
            return location == null ? new GeoPoint(0, 0) : new GeoPoint(location.Latitude, location.Longitude);
        }

        /// <summary>
        /// Removes what this manager drew but keeps the indexed set, so the same
        /// pushpins can be shown again.
        /// </summary>
        public void Clear()
        {
            // Unlike Update, only the drawn set is swept; known stays so a later Update can
            // redraw.
            foreach (Pushpin pin in drawn.ToList())
            {
                if (map.Children.Contains(pin))
                {
                    map.Children.Remove(pin);
                }
            }

            drawn.Clear();
        }

        /// <summary>
        /// Clears the drawn set and forgets the indexed items.
        /// </summary>
        public void Reset()
        {
            Clear();
            index = null;
            known.Clear();
            indexedCount = -1;
        }
    }
}
