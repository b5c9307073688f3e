/*
 * Request to open a POI database entity, optionally centring the map on it; centring is off unless
 * asked for.
 */
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class OpenPOIFromDatabaseMessage
    {
        #region Public Constructors

        public OpenPOIFromDatabaseMessage(POI poi, bool centerMap = false)
        {
            POI = poi;
            CenterMap = centerMap;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool CenterMap { get; }

        public POI POI { get; }

        #endregion Public Properties
    }
}
