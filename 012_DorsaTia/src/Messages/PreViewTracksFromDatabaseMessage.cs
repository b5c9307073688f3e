/*
 * Request to preview database tracks; a single track is wrapped in a new one-item list so
 * receivers get the same shape either way.
 */
using System.Collections.Generic;
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class PreViewTracksFromDatabaseMessage
    {
        #region Public Constructors

        public PreViewTracksFromDatabaseMessage(Track track)
        {
            Tracks = new List<Track>
            {
                track
            };
        }

        public PreViewTracksFromDatabaseMessage(List<Track> tracks)
        {
            // The list is stored as given, not copied, so later changes to the caller's list show
            // through, and null stays null.
            Tracks = tracks;
        }

        #endregion Public Constructors

        #region Public Properties

        public List<Track> Tracks { get; }

        #endregion Public Properties
    }
}
