using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Device.Location;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Windows.Devices.Geolocation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using DorsaTia.Extensions;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Properties;
using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Static helpers around one shared location watcher and cached position; callers share this
    /// state across the whole process.
    /// </summary>
    public class LocationHelper
    {
        #region private properties

        /// <summary>
        /// Created lazily by the GeoCoordinateWatcher property and set back to null by
        /// RestartWatcher, so the next read builds a fresh watcher.
        /// </summary>
        private static GeoCoordinateWatcher geoCoordinateWatcher;
        /// <summary>
        /// The last position read from the watcher. GetMyLocation reuses it while it counts as
        /// valid, so later calls skip the watcher.
        /// </summary>
        private static Location myLocation;

        /// <summary>
        /// Where the user-wide location consent is stored by Windows.
        /// </summary>
        private const string LocationConsentPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";

        /// <summary>
        /// The Windows settings page for location privacy.
        /// </summary>
        private const string LocationSettingsUri = "ms-settings:privacy-location";

        // win32 error codes returned by GetCurrentPackageFamilyName
        private const int PackageApiNoPackage = 15700;
        /// <summary>
        /// Returned together with the required length when the buffer passed in is missing or too
        /// short.
        /// </summary>
        private const int PackageApiBufferTooSmall = 122;

        /// <summary>
        /// Only used to find the package entry in the consent store for logging; an unpackaged
        /// process reports PackageApiNoPackage.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GetCurrentPackageFamilyName(ref int length, StringBuilder buffer);

        #endregion

        #region public properties

        /// <summary>
        /// Gets the geo coordinate watcher.
        /// </summary>
        /// <returns></returns>
        public static GeoCoordinateWatcher GeoCoordinateWatcher
        {
            get
            {
                // The first access creates and starts the watcher; RestartWatcher nulls the field
                // so the next access starts again.
                if (geoCoordinateWatcher == null)
                {
                    geoCoordinateWatcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
                    // Does not suppress the permission prompt. The result is ignored here because
                    // callers check Status and Permission afterwards.
                    geoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(10));
                }

                // return the GeoCoordinateWatcher
                return geoCoordinateWatcher;
            }
        }

        #endregion

        /// <summary>
        /// Shifts the given instance in place, so every holder of this Location sees the new
        /// coordinates. A null location is left alone.
        /// </summary>
        public static void Move(Location location, double bearing, double distance)
        {
            // no location                            
            if (location == null)
            {
                return;
            }

            // get the new location
            var destination = RoutingHelper.GetDestination(location, bearing, distance);

            //update location
            location.Latitude = destination.Latitude;
            location.Longitude = destination.Longitude;
        }

        /// <summary>
        /// Try to create a valid location from formatted string.
        /// </summary>
        /// <param name="formattedString">E.g. "52.01234,8.01234"</param>
        /// <returns>A valid location or null with invalid input.</returns>
        public static Location FromFormattedString(string formattedString)
        {
            // any data
            if (string.IsNullOrEmpty(formattedString))
            {
                // Null also comes back when the text has fewer than two parts or a part does
                // not parse as a number.
                return null;
            }

            // split location
            var splits = formattedString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            double latitude;
            double longitude;
            if (splits.Length < 2 ||
                !double.TryParse(splits[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out latitude) ||
                !double.TryParse(splits[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out longitude))
            {
                return null;
            }

            // create location
            return new Location(latitude, longitude);
        }

        /// <summary>
        /// Gets my location.
        /// </summary>
        /// <returns>The detected location, the default location of the culture, or null when location services are disabled.</returns>
        public static Location GetMyLocation()
        {
            // Any exception falls through to the culture default below, not to null.
            try
            {
                // do we have permissions 
                if (!Settings.Default.IsLocationServicesEnabled)
                {                                      
                    // The only path that returns null; every other failure returns
                    // UiCulture.DefaultLocation.
                    return null;
                }

                // have a measurement or force to provide a new one
                if (!myLocation.IsValid())
                {
                    // no data yet
                    if (GeoCoordinateWatcher.Status == GeoPositionStatus.NoData)
                    {
                        // try for max 2 sec
                        var cnt = 20;
                        // Up to 20 tries with a 100 ms pause between them, stopping early once the
                        // watcher reports Ready.
                        while (cnt > 0)
                        {
                            if (GeoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(10)) &&
                                GeoCoordinateWatcher.Status == GeoPositionStatus.Ready)
                            {
                                break;
                            }

                            cnt--;
                            Trace.WriteLine($"LocationHelper.GetMyLocation Retry: {cnt} {DateTime.Now.ToString("HH:mm:ss:FFFF")}", "Info");

                            // give som time to update
                            Thread.Sleep(100);
                        }
                    }

                    // check for permission
                    if (!GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted))
                    {
                        // The user is only asked before any position was ever stored. After one
                        // success, later refusals quietly fall back to the culture default.
                        if (myLocation == null && ShowLocationSearchHint())
                        {
                            // start again with a new watcher
                            RestartWatcher();
                            // A new watcher is needed because the old one keeps the permission it
                            // read when it started.
                            GeoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(10));

                            // permission granted now
                            if (GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted))
                            {
                                myLocation =
                                    new Location(GeoCoordinateWatcher.Position.Location.Latitude,
                                        GeoCoordinateWatcher
                                            .Position.Location.Longitude);

                                // done
                                return myLocation;
                            }
                         }
                        // permission is still missing
                    }
                    else
                    {
                        // update position
                        myLocation =
                            new Location(GeoCoordinateWatcher.Position.Location.Latitude, GeoCoordinateWatcher
                                .Position.Location.Longitude);

                        // done
                        return myLocation;
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged, and the caller still gets the culture default.
                Trace.WriteLine($"LocationHelper.GetMyLocation failed: {ex}", "Error");
            }          

            Trace.WriteLine("LocationHelper.GetMyLocation Leave: " + DateTime.Now.ToString("HH:mm:ss:FFFF"), "Info");

            // default location from culture cities            
            return UiCulture.DefaultLocation;
        }

        /// <summary>
        /// Gets my current location.
        /// </summary>
        /// <param name="showAutomaticLocationDetectionHint">if set to <c>true</c> the user is asked for location access when it is missing.</param>
        /// <returns>The detected location or the default location of the culture.</returns>
        public static Location GetCurrentLocation(bool showAutomaticLocationDetectionHint = false)
        {
            try
            {
                Trace.WriteLine("LocationHelper.GetCurrentLocation Enter: " + DateTime.Now.ToString("HH:mm:ss:FFFF"), "Info");

                // no data yet
                if (GeoCoordinateWatcher.Status == GeoPositionStatus.NoData)
                {
                    // try for max 1 sec
                    var cnt = 10;
                    // Up to 10 tries, 100 ms apart. Status is checked before TryStart, so a
                    // watcher that is already Ready returns at once.
                    while (cnt > 0)
                    {
                        if (GeoCoordinateWatcher.Status == GeoPositionStatus.Ready)
                        {
                            break;
                        }

                        GeoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(10));
                        cnt--;
                        Trace.WriteLine($"LocationHelper.GetCurrentLocation Retry: {cnt} {DateTime.Now.ToString("HH:mm:ss:FFFF")}", "Info");


                        // give som time to update
                        Thread.Sleep(100);
                    }
                }

                // check for permission
                if (!GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted))
                {
                    // Without the flag a missing permission never opens a dialog; the culture
                    // default is returned instead.
                    if (!showAutomaticLocationDetectionHint || !ShowLocationSearchHint())
                    {
                        return UiCulture.DefaultLocation;
                    }                  
                    
                    // Retries with a fresh watcher after the Windows prompt granted access,
                    // because the old watcher keeps its earlier permission state.
                    RestartWatcher();
                    GeoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(10));
                    if (!GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted))
                    {                        
                        return UiCulture.DefaultLocation;
                    }                 
                    
                }

                // return the position
                return new Location(GeoCoordinateWatcher.Position.Location.Latitude,
                    GeoCoordinateWatcher.Position.Location.Longitude);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper.GetGetCurrentLocationMyLocation failed: {ex}", "Error");
            }

            Trace.WriteLine("LocationHelper.GetCurrentLocation Leave: " + DateTime.Now.ToString("HH:mm:ss:FFFF"), "Info");

            // default location from culture cities
            return UiCulture.DefaultLocation;
        }

        /// <summary>
        /// The package family name of this process, or null when the application is not packaged.
        /// </summary>
        private static string GetOwnPackageFamilyName()
        {
            try
            {
                int length = 0;
                var retVal = GetCurrentPackageFamilyName(ref length, null);
                // Only the "buffer too small" answer with a positive length means the process is
                // packaged. Any other code, including PackageApiNoPackage, gives null.
                if (retVal == PackageApiNoPackage || retVal != PackageApiBufferTooSmall || length <= 0)
                {
                    return null;
                }

                var sb = new StringBuilder(length);
                // The length from the first call includes the terminating null, so the buffer fits
                // the whole name.
                return GetCurrentPackageFamilyName(ref length, sb) == 0 ? sb.ToString() : null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper.GetOwnPackageFamilyName failed: {ex}", "Warning");
                return null;
            }
        }

        /// <summary>
        /// The 'Value' of one consent entry; null when the entry does not exist.
        /// </summary>
        private static string ReadConsentValue(string subKey)
        {
            try
            {
                // A null subKey reads the user-wide switch itself; otherwise the entry of one
                // application below it.
                var path = subKey == null ? LocationConsentPath : $@"{LocationConsentPath}\{subKey}";
                using (var key = Registry.CurrentUser.OpenSubKey(path))
                {
                    // A missing key or a value that is not a string both give null.
                    return key?.GetValue("Value") as string;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper.ReadConsentValue failed: {ex}", "Warning");
                return null;
            }
        }

        /// <summary>
        /// Logs the location consent stored by Windows.
        /// </summary>
        private static void TraceLocationConsent()
        {
            var machineWide = ReadConsentValue(null);
            var ownPackage = GetOwnPackageFamilyName();
            // Unpackaged desktop apps are stored under the "NonPackaged" entry of the consent
            // store.
            var ownEntry = ReadConsentValue(ownPackage ?? "NonPackaged");

            // Diagnostics only; the values read here do not change any decision.
            Trace.WriteLine($"LocationHelper: location consent - machine wide='{machineWide ?? "(not set)"}', for this application='{ownEntry ?? "(not set)"}', package='{ownPackage ?? "(unpackaged build)"}'", "Warning");
        }

        /// <summary>
        /// Throws the watcher away, so that the next access creates a new one.
        /// </summary>
        private static void RestartWatcher()
        {
            try
            {
                // Errors on Stop or Dispose are only logged, and the field is cleared in every
                // case.
                geoCoordinateWatcher?.Stop();
                geoCoordinateWatcher?.Dispose();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper.RestartWatcher failed: {ex}", "Warning");
            }

            geoCoordinateWatcher = null;
        }

        /// <summary>
        /// Asks for location access the WinRT way.
        /// </summary>
        /// <returns>True, when Windows granted it.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryRequestLocationAccess()
        {
            try
            {
                // Called synchronously from the UI thread, so the wait below must keep the
                // dispatcher alive.
                var request = Geolocator.RequestAccessAsync().AsTask();
                if (!request.IsCompleted)
                {
                    // pump messages, so that the Windows prompt can be anwsered
                    var frame = new DispatcherFrame();
                    // Ends the nested frame on a pool thread once the request completes, even when
                    // it faulted.
                    request.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                    // A nested message loop instead of a blocking wait, so the Windows consent
                    // prompt stays responsive and the UI thread does not deadlock.
                    Dispatcher.PushFrame(frame);
                }

                // Rethrows a faulted request into the catch below, which reports false.
                var access = request.GetAwaiter().GetResult();
                Trace.WriteLine($"LocationHelper: Geolocator.RequestAccessAsync answered '{access}'", "Info");
                return access == GeolocationAccessStatus.Allowed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper.TryRequestLocationAccess failed: {ex}", "Warning");
                return false;
            }
        }

        /// <summary>
        /// Shows the search hint: first the Windows permission prompt itself, and only when that does not grant access the own system settings.
        /// </summary>
        /// <returns>True, when the prompt granted access.</returns>
        private static bool ShowLocationSearchHint()
        {
            // Logs the stored consent before asking, so a refusal can be traced later.
            TraceLocationConsent();

            // the Windows prompt first
            if (TryRequestLocationAccess())
            {
                Trace.WriteLine("LocationHelper: location access was granted in the Windows dialog", "Info");
                return true;
            }

            // Stays null when no splash screen exists; the message box is then shown without an
            // owner.
            Window owner = null;
            try
            {
                // the system settings window has to be in front, so that the hint can not hide behind it
                SplashScreenHelper.Current.SendToBack();
                owner = SplashScreenHelper.Current.Window;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper: could not push the splash screen back: {ex}", "Warning");
            }

            var result = owner != null
                ? MessageBox.Show(owner, Resources.Hint_LocationServicesDisabled, Resources.Text_Error, MessageBoxButton.YesNo, MessageBoxImage.Hand)
                : MessageBox.Show(Resources.Hint_LocationServicesDisabled, Resources.Text_Error, MessageBoxButton.YesNo, MessageBoxImage.Hand);

            // Any answer other than Yes leaves the settings closed.
            if (result != MessageBoxResult.Yes)
            {
                // user wants to keep the current Setting
                return false;
            }

            try
            {
                // The ms-settings URI only opens through the shell, so UseShellExecute is
                // required.
                Process.Start(new ProcessStartInfo(LocationSettingsUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"LocationHelper: could not open '{LocationSettingsUri}': {ex}", "Error");
                try
                {
                    // Fallback when the settings URI cannot be launched; its own failure is only
                    // logged.
                    Process.Start(Settings.Default.UrlLocationSearch);
                }
                catch (Exception inner)
                {
                    Trace.WriteLine($@"LocationHelper: fallback page failed too: {inner}", "Error");
                }
            }

            // Opening settings never counts as granted, because the user changes it later in
            // another window.
            return false;
        }


        /// <summary>
        /// Returns double.MaxValue when either side is null, so a nearest-point search never picks
        /// a missing location.
        /// </summary>
        public static double GetDistance(Location a, Location b)
        {
            // distance is unknown until a usable location is picked
            if (a == null || b == null)
            {
                return double.MaxValue;
            }

            var temp = new GpxPoint
            {
                Latitude = a.Latitude,
                Longitude = a.Longitude
            };

            var temp2 = new GpxPoint
            {
                Latitude = b.Latitude,
                Longitude = b.Longitude
            };

            // Measured by GpxTools between two temporary points built from the coordinates.
            return temp2.GetDistanceFrom(temp);


        }

        /// <summary>
        /// Gets the mid point of to locations.
        /// Taken from https://stackoverflow.com/questions/6671183/calculate-the-center-point-of-multiple-latitude-longitude-coordinate-pairs
        /// </summary>
        /// <param name="a">The first location.</param>
        /// <param name="b">The second location.</param>
        /// <returns></returns>
        public static Location GetMidPoint(Location a, Location b)
        {
            // Both arguments must be non-null; there is no null check here.
            return GetMidPoint(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
        }

        /// <summary>
        /// Gets the mid point of to locations.
        /// Taken from https://stackoverflow.com/questions/6671183/calculate-the-center-point-of-multiple-latitude-longitude-coordinate-pairs
        /// </summary>
        /// <param name="lat1">The lat1.</param>
        /// <param name="lon1">The lon1.</param>
        /// <param name="lat2">The lat2.</param>
        /// <param name="lon2">The lon2.</param>
        /// <returns></returns>
        public static Location GetMidPoint(double lat1, double lon1, double lat2, double lon2)
        {
            // The longitude difference is taken in degrees before conversion. lon2 itself is only
            // needed through dLon.
            var dLon = ConvertToRadians(lon2 - lon1);

            lat1 = ConvertToRadians(lat1);
            lat2 = ConvertToRadians(lat2);
            lon1 = ConvertToRadians(lon1);


            var bx = Math.Cos(lat2) * Math.Cos(dLon);

            var by = Math.Cos(lat2) * Math.Sin(dLon);

            var lat3 = Math.Atan2(
                Math.Sin(lat1) + Math.Sin(lat2),
                Math.Sqrt((Math.Cos(lat1) + bx) * (Math.Cos(lat1) + bx) + by * by));


            // Example: (0, 0) and (0, 90) give bx = 0, by = 1, so lon3 = atan2(1, 1) = 45° and
            // lat3 = 0. The midpoint on the great circle is (0, 45).
            var lon3 = lon1 + Math.Atan2(by, Math.Cos(lat1) + bx);

            return new Location(ConvertRadiansToDegrees(lat3), ConvertRadiansToDegrees(lon3));
        }

        /// <summary>
        /// Converts to radians.
        /// Taken from https://stackoverflow.com/questions/6671183/calculate-the-center-point-of-multiple-latitude-longitude-coordinate-pairs
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns></returns>
        public static double ConvertToRadians(double angle)
        {
            return Math.PI / 180 * angle;
        }

        /// <summary>
        /// Converts to degrees.
        /// Taken from https://stackoverflow.com/questions/6671183/calculate-the-center-point-of-multiple-latitude-longitude-coordinate-pairs
        /// </summary>
        /// <param name="radians">The radians.</param>
        /// <returns></returns>
        public static double ConvertRadiansToDegrees(double radians)
        {
            return 180 / Math.PI * radians;
        }
      
        /// <summary>
        /// Removes duplicates from route.
        /// </summary>
        /// <param name="route">The route.</param>
        public static void RemoveDuplicates(RouteViewModel route, double tolerance = 0 /* Meters */ )
        {
            // A route without a point list is left unchanged.
            if (route == null || route.RoutePoints == null)
            {
                return;
            }

            // for the moment no property existing for duplicates
            // so have the be removed from the list
            var pois = new List<EditGpxRoutePointViewModel>();

            // check duplicate pois
            foreach (var item in route.RoutePoints)
            {
                // Points without a location are dropped from the route, not kept.
                if (item == null || item.Location == null)
                {
                    continue;
                }

                var exists = false;

                // check duplicates
                foreach (var poi in pois)
                {
                    if (poi == null || poi.Location == null)
                    {
                        continue;
                    }

                    // The first occurrence wins and the original order is kept. Comparing against
                    // every kept point makes this quadratic in the number of points.
                    if (IsSame(item.Location, poi.Location, tolerance))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    pois.Add(item);
                }
            }

            // The list is cleared and refilled, so holders of route.RoutePoints see the filtered
            // points.
            route.RoutePoints.Clear();
            route.RoutePoints.AddRange(pois);

            // renumber the pois
            route.RenumberRoutepoints();
        }

        private static bool IsSame(Location a, Location b, double tolerance)
        {
            // A tolerance of 0 means exact coordinate equality.
            if (tolerance == 0)
            {
                return a.Latitude == b.Latitude && a.Longitude == b.Longitude;
            }

            // The distance in meters between both points must lie within the tolerance.
            var distance = GetDistance(a, b) * 1000;

            return distance <= tolerance;
        }
    }
}
