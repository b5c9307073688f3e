// Stand-in for the Windows Runtime Windows.Devices.Geolocation API (Windows only). The location
// device is not here: Geolocator.RequestAccessAsync completes at once with Denied.

using Windows.Foundation;

namespace Windows.Devices.Geolocation
{
    public enum GeolocationAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        Denied = 2
    }

    public sealed class Geolocator
    {
        public static IAsyncOperation<GeolocationAccessStatus> RequestAccessAsync()
        {
            return new CompletedAsyncOperation<GeolocationAccessStatus>(GeolocationAccessStatus.Denied);
        }
    }
}

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    internal sealed class CompletedAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;

        public CompletedAsyncOperation(TResult result)
        {
            this.result = result;
        }

        public TResult GetResults() => result;
    }
}

namespace System
{
    /// <summary>Bridges an IAsyncOperation to a Task, as System.Runtime.WindowsRuntime does.</summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            return Task.FromResult(source.GetResults());
        }
    }
}
