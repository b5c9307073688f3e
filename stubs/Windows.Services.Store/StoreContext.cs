// Stand-in for the Windows Runtime Windows.Services.Store API (Windows only, the Microsoft Store
// app service). No store is here: the update list is empty and an install request ends with
// OtherError, so the caller reports that no update is available or possible.

namespace Windows.Services.Store
{
    public enum StorePackageUpdateState
    {
        Pending = 0,
        Downloading = 1,
        Deploying = 2,
        Completed = 3,
        Canceled = 4,
        OtherError = 5,
        ErrorLowBattery = 6,
        ErrorWiFiRecommended = 7,
        ErrorWiFiRequired = 8
    }

    public sealed class StorePackageUpdate
    {
        public bool Mandatory { get; }
    }

    public sealed class StorePackageUpdateResult
    {
        public StorePackageUpdateState OverallState { get; internal set; }
    }

    public sealed class StoreContext
    {
        private StoreContext() { }

        public static StoreContext GetDefault() => new StoreContext();

        public Task<IReadOnlyList<StorePackageUpdate>> GetAppAndOptionalStorePackageUpdatesAsync()
        {
            return Task.FromResult<IReadOnlyList<StorePackageUpdate>>(Array.Empty<StorePackageUpdate>());
        }

        public Task<StorePackageUpdateResult> RequestDownloadAndInstallStorePackageUpdatesAsync(IEnumerable<StorePackageUpdate> storePackageUpdates)
        {
            return Task.FromResult(new StorePackageUpdateResult { OverallState = StorePackageUpdateState.OtherError });
        }
    }
}
