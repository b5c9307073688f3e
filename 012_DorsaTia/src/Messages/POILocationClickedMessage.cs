/*
 * Notice that a POI's location was clicked, carrying the POI view model.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages;

public class POILocationClickedMessage
{
    #region Public Constructors

    public POILocationClickedMessage(PoiViewModel poi)
    {
        POI = poi;
    }

    #endregion Public Constructors

    #region Public Properties

    public PoiViewModel POI { get; }

    #endregion Public Properties
}
