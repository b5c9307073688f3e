// Stand-in for System.Device.Location (System.Device.dll of the old .NET Framework, not on .NET).
// The location sensor is a device that is not here: the watcher reports no data, TryStart answers
// false and the permission stays Denied, so callers take their no-position path.

namespace System.Device.Location
{
    public enum GeoPositionAccuracy
    {
        Default = 0,
        High = 1
    }

    public enum GeoPositionStatus
    {
        Ready = 0,
        Initializing = 1,
        NoData = 2,
        Disabled = 3
    }

    public enum GeoPositionPermission
    {
        Unknown = 0,
        Granted = 1,
        Denied = 2
    }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = double.NaN;
            Longitude = double.NaN;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T position)
        {
            Location = position;
        }

        public T Location { get; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            DesiredAccuracy = desiredAccuracy;
        }

        public GeoPositionAccuracy DesiredAccuracy { get; }

        public GeoPositionStatus Status => GeoPositionStatus.NoData;

        public GeoPositionPermission Permission => GeoPositionPermission.Denied;

        public GeoPosition<GeoCoordinate> Position { get; } = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);

        /// <summary>No location device is here: nothing starts.</summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
