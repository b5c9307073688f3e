/*
 * Request to refresh POIs, optionally with a list of them; when no argument is given, POIs is
 * null.
 */
using System.Collections.Generic;
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class RefreshPOIsMessage
    {
        #region Public Constructors

        public RefreshPOIsMessage(List<POI> pois = null)
        {
            POIs = pois;
        }

        #endregion Public Constructors

        #region Public Properties

        public List<POI> POIs { get; }

        #endregion Public Properties
    }
}
