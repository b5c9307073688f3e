/*
 * Request to open a track stored in the database, carrying the track entity itself.
 */
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class OpenTrackFromDatabaseMessage
    {
        #region Public Constructors

        public OpenTrackFromDatabaseMessage(Track track)
        {
            Track = track;
        }

        #endregion Public Constructors

        #region Public Properties

        public Track Track { get; }

        #endregion Public Properties
    }
}
