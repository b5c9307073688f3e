/*
 * Request to view database POIs; a single POI is wrapped in a new one-item list, while a given
 * list is stored as it is.
 */
using System.Collections.Generic;
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class ViewPOIsFromDatabaseMessage
    {
        #region Public Constructors

        public ViewPOIsFromDatabaseMessage(POI poi)
        {
            POIs = new List<POI>
            {
                poi
            };
        }

        public ViewPOIsFromDatabaseMessage(List<POI> pois)
        {
            POIs = pois;
        }

        #endregion Public Constructors

        #region Public Properties

        public List<POI> POIs { get; }

        #endregion Public Properties
    }
}
