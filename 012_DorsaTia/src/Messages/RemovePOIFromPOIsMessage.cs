/*
 * Request to remove a POI, given as its view model, from the POI collection.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class RemovePOIFromPOIsMessage
    {
        #region Public Constructors

        public RemovePOIFromPOIsMessage(PoiViewModel poi)
        {
            POI = poi;
        }

        #endregion Public Constructors

        #region Public Properties

        public PoiViewModel POI { get; }

        #endregion Public Properties
    }
}
