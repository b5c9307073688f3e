using System;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// Tells the ViewModel when the user is actively moving the map, so new data is
    /// kicked off once instead of on every change event.
    /// </summary>
    /// <remarks>
    /// Movement starts with wheel scrolling, a left mouse button press over the
    /// map, or a change of the <see cref="Map.Center"/>/<see cref="Map.ZoomLevel"/>
    /// properties, which are polled on a timer.
    /// </remarks>
    public static class MapInteractionGate
    {
        /// <summary>
        /// The view has to be still this long before movement counts as finished.
        /// </summary>
        private static readonly TimeSpan SettleDelay = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// How often the map's center and zoom level are polled.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// All state is static, so only one map is tracked at a time; attaching another detaches
        /// the first.
        /// </summary>
        private static Map attachedMap;

        private static DispatcherTimer poller;

        private static double lastZoom = double.NaN;

        private static double lastLatitude = double.NaN;

        private static double lastLongitude = double.NaN;

        /// <summary>
        /// UTC timestamp of the last observed movement; the settle delay is measured from here.
        /// </summary>
        private static DateTime lastChange = DateTime.MinValue;

        private static bool wasMoving;

        /// <summary>
        /// Volatile because other threads may read IsInteracting and ViewGeneration while the
        /// dispatcher writes them.
        /// </summary>
        private static volatile bool isInteracting;

        /// <summary>
        /// Incremented only on the dispatcher thread, so ++ on a volatile field needs no further
        /// locking here.
        /// </summary>
        private static volatile int viewGeneration;

        /// <summary>
        /// The view generation, incremented once per gesture.
        /// </summary>
        public static int ViewGeneration => viewGeneration;

        /// <summary>
        /// Whether a view generation captured earlier still matches the current
        /// gesture state.
        /// </summary>
        public static bool IsStillCurrent(int generation) => generation == viewGeneration;

        public static bool IsInteracting => isInteracting;

        public static int CurrentZoomLevel
        {
            get
            {
                Map map = attachedMap;
                if (map == null)
                {
                    // -1 means no map attached or the zoom level could not be read.
                    return -1;
                }

                try
                {
                    return (int)System.Math.Round(map.ZoomLevel);
                }
                catch
                {
                    return -1;
                }
            }
        }

        public static event Action InteractionEnded;

        public static void Attach(Map map)
        {
            if (map == null || attachedMap == map)
            {
                return;
            }

            if (attachedMap != null)
            {
                Detach(attachedMap);
            }

            attachedMap = map;

            map.PreviewMouseLeftButtonDown += OnUserStartsMoving;
            map.PreviewMouseWheel += OnUserStartsMoving;

            // Background priority runs polls after input and rendering work on the map's
            // dispatcher.
            poller = new DispatcherTimer(DispatcherPriority.Background, map.Dispatcher)
            {
                Interval = PollInterval
            };
            poller.Tick += OnPoll;
            poller.Start();
        }

        private static void Detach(Map map)
        {
            map.PreviewMouseLeftButtonDown -= OnUserStartsMoving;
            map.PreviewMouseWheel -= OnUserStartsMoving;

            if (poller != null)
            {
                poller.Stop();
                poller.Tick -= OnPoll;
                poller = null;
            }

            // Clearing wasMoving makes the next gesture on a new map start a new generation.
            isInteracting = false;
            wasMoving = false;
        }

        /// <summary>
        /// Mouse press and wheel mark movement immediately, before the next poll would notice a
        /// changed view.
        /// </summary>
        private static void OnUserStartsMoving(object sender, InputEventArgs e)
        {
            BeginMovement();
        }

        private static void BeginMovement()
        {
            lastChange = DateTime.UtcNow;

            // Only the first message of a gesture adopts a new generation.
            if (!wasMoving)
            {
                // Callers that captured the old value see IsStillCurrent return false from the
                // first moment of a new gesture.
                viewGeneration++;
            }

            wasMoving = true;
            isInteracting = true;
        }

        private static void OnPoll(object sender, EventArgs e)
        {
            try
            {
                Map map = attachedMap;
                if (map == null)
                {
                    return;
                }

                double zoom = map.ZoomLevel;
                Location center = map.Center;
                double latitude = center == null ? double.NaN : center.Latitude;
                double longitude = center == null ? double.NaN : center.Longitude;

                // NaN compares unequal to a known value, so the very first tick
                // counts as movement.
                bool changed = !NearlyEqual(zoom, lastZoom)
                               || !NearlyEqual(latitude, lastLatitude)
                               || !NearlyEqual(longitude, lastLongitude);

                lastZoom = zoom;
                lastLatitude = latitude;
                lastLongitude = longitude;

                DateTime now = DateTime.UtcNow;

                // Returning here keeps the gate moving until a tick sees no change for at least
                // SettleDelay, i.e. at least two unchanged 100 ms polls.
                if (changed)
                {
                    BeginMovement();
                    return;
                }

                // A still view with no gesture pending keeps isInteracting false without raising
                // InteractionEnded again.
                if (!wasMoving)
                {
                    isInteracting = false;
                    return;
                }

                if (now - lastChange < SettleDelay)
                {
                    return;
                }

                wasMoving = false;
                isInteracting = false;

                // Raised once per gesture, on the dispatcher thread, after the view has been still
                // for SettleDelay.
                Action handler = InteractionEnded;
                handler?.Invoke();
            }
            catch (Exception ex)
            {
                // Any failure resets to the idle state so a broken poll cannot leave IsInteracting
                // stuck at true.
                System.Diagnostics.Trace.WriteLine(string.Format("MapInteractionGate.OnPoll failed: {0}", ex), "Error");
                isInteracting = false;
                wasMoving = false;
            }
        }

        private static bool NearlyEqual(double a, double b)
        {
            if (double.IsNaN(a) && double.IsNaN(b))
            {
                // Two unknown values are the same state; not a change, otherwise the
                // gate would never settle.
                return true;
            }

            // A tolerance of 1e-7 ignores floating noise; one NaN and one number compare as
            // changed because the difference is NaN.
            return System.Math.Abs(a - b) < 0.0000001;
        }
    }
}
