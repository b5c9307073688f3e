/*
 * Turns the tile download counters into progress values for a status display. PendingDownloads and
 * ActiveDownloads are the inputs. Any change to either recomputes the progress value, adjusts the
 * maximum and sets IsActive, and IsDownloadComplete compares progress with the maximum.
 */
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using System.Device.Location;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;

namespace DorsaTia.ViewModels
{
    public class TileCacheStatusViewModel : ViewModelBase
    {
        #region Fields

        private MapModeEnum mapModeEnum;
        private int pendingDownloads;
        private int activeDownloads;

        private int downloadProgressMaxValue;
        private int downloadProgressValue;

        private bool isActive;

        #endregion

        #region Properties

        public MapModeEnum MapModeEnum
        {
            get => mapModeEnum;
            set => SetProperty(ref mapModeEnum, value);
        }

        public int PendingDownloads
        {
            get => pendingDownloads;
            set => SetProperty(ref pendingDownloads, value);
        }

        public int ActiveDownloads
        {
            get => activeDownloads;
            // Besides the normal change, IsDownloadComplete is raised as well, because it is
            // computed from values that change together.
            set { SetProperty(ref activeDownloads, value); OnPropertyChanged(nameof(IsDownloadComplete)); }
        }

        public int DownloadProgressMaxValue
        {
            get => downloadProgressMaxValue;
            set { SetProperty(ref downloadProgressMaxValue, value); OnPropertyChanged(nameof(IsDownloadComplete)); }
        }

        public int DownloadProgressValue
        {
            get => downloadProgressValue;
            set { SetProperty(ref downloadProgressValue, value); OnPropertyChanged(nameof(IsDownloadComplete)); }
        }

        /// <summary>
        /// The value is true whenever progress equals the maximum, which includes the idle case
        /// where both are 0.
        /// </summary>
        public bool IsDownloadComplete
        {
            get => DownloadProgressValue == DownloadProgressMaxValue;
        }

        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value);
        }

        #endregion

        #region Events

        /// <summary>
        /// The progress is the negated sum of the two counters, and the maximum keeps the most
        /// negative value seen. For example, 5 pending plus 2 active gives -7 and a maximum of -7.
        /// After that, 3 plus 2 gives -5 with the maximum still at -7, and 10 plus 2 gives -12,
        /// which lowers the maximum to -12. A sum of 0 resets both values to 0.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(PendingDownloads) || propertyName == nameof(ActiveDownloads))
            {
                // Setting this raises a change for DownloadProgressValue, which is not one of the
                // two counters, so the method does not call itself again.
                DownloadProgressValue = (PendingDownloads + ActiveDownloads) * -1;

                if (DownloadProgressValue == 0)
                {
                    DownloadProgressMaxValue = 0;
                }
                // We initialize the MaxValue one time
                else if (DownloadProgressMaxValue == 0)
                {
                    DownloadProgressMaxValue = (PendingDownloads + ActiveDownloads) * -1;
                }
                // We set the MaxValue to a higher value, if we are already in the queue processing.
                else if (DownloadProgressMaxValue > DownloadProgressValue)
                {
                    DownloadProgressMaxValue = (PendingDownloads + ActiveDownloads) * -1;
                }

                // Compares the plain sum, not the negated progress value, so the view counts as
                // active while any download is pending or running.
                IsActive = PendingDownloads + ActiveDownloads > 0;
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion
    }
}
