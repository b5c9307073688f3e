/*
 * Request to show details for a POI, given as its view model.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class ShowPOIDetailsMessage
    {
        #region Public Constructors

        public ShowPOIDetailsMessage(PoiViewModel poi)
        {
            POI = poi;
        }

        #endregion Public Constructors

        #region Public Properties

        public PoiViewModel POI { get; }

        #endregion Public Properties
    }
}
