using System;

namespace DorsaTia.Common.Downloads
{
    /// <summary>
    /// Notices of the shared offline-map store for the host: another program holds the download
    /// lock of a region, or a pack file is in use. The library only raises them; the host assigns
    /// the handlers and shows the message. A handler that throws is ignored.
    /// </summary>
    public static class OfflineSharingEvents
    {
        /// <summary>(regionId, app holding the lock)</summary>
        public static Action<string, string> DownloadBlockedByOtherApp { get; set; }

        /// <summary>(regionId)</summary>
        public static Action<string> FileInUse { get; set; }

        public static void RaiseBlocked(string regionId, string app)
        {
            try { DownloadBlockedByOtherApp?.Invoke(regionId, app); } catch { }
        }

        public static void RaiseFileInUse(string regionId)
        {
            try { FileInUse?.Invoke(regionId); } catch { }
        }
    }
}
