/*
 * Notice that track points were deleted, carrying the deleted GPX track points; the list is stored
 * as given and may be null.
 */
using System.Collections.Generic;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Messages
{
    public class TrackPointItemsChangedMessage
    {
        #region Public Constructors

        public TrackPointItemsChangedMessage(List<GpxTrackPoint> deletedTrackPoints)
        {
            DeletedTrackPoints = deletedTrackPoints;
        }

        #endregion Public Constructors

        #region Public Properties

        public List<GpxTrackPoint> DeletedTrackPoints { get; }

        #endregion Public Properties
    }
}
