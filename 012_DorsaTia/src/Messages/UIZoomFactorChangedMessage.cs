/*
 * Notice that the interface zoom factor changed, carrying the new factor as a double.
 */
namespace DorsaTia.Messages
{
    public class UIZoomFactorChangedMessage
    {
        #region Public Constructors

        public UIZoomFactorChangedMessage(double uIZoomFactor)
        {
            UIZoomFactor = uIZoomFactor;
        }

        #endregion Public Constructors

        #region Public Properties

        public double UIZoomFactor { get; }

        #endregion Public Properties
    }
}
