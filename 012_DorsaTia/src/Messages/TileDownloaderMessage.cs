/*
 * Snapshot of tile download progress for one map mode. When built from a queue it counts the items
 * still waiting and those running, and it derives from these whether downloading is complete.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.MapTileSystem;
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class TileDownloaderMessage
    {
        #region Public Constructors

        /// <summary>
        /// Idle form: both counts are zero and the downloads are reported as complete.
        /// </summary>
        public TileDownloaderMessage(MapModeEnum mapModeEnum)
        {
            MapModeEnum = mapModeEnum;

            PendingDownloads = 0;
            ActiveDownloads = 0;
            IsDownloadsComplete = true;
        }

        public TileDownloaderMessage(MapModeEnum mapModeEnum, List<TileDownloadItem> downloadQueue)
        {
            MapModeEnum = mapModeEnum;

            // A null or empty queue leaves both counts at zero, so the message reports complete.
            if (downloadQueue != null && downloadQueue.Any())
            {
                PendingDownloads = downloadQueue.Count(i => i.Status == TileDownloadItem.StatusEnum.Created);
                ActiveDownloads = downloadQueue.Count(i => i.Status == TileDownloadItem.StatusEnum.Active);
            }

            // Complete only when nothing is waiting or running; for example, 3 created and 0
            // active items give false.
            IsDownloadsComplete = (PendingDownloads == 0 && ActiveDownloads == 0);
        }

        #endregion Public Constructors

        #region Public Properties

        public MapModeEnum MapModeEnum { get; }

        public int PendingDownloads { get; }

        public int ActiveDownloads { get; }

        public bool IsDownloadsComplete { get; }

        #endregion Public Properties
    }
}
