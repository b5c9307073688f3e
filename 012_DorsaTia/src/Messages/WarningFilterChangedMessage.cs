/*
 * Notice that a warning filter was switched, naming the GPX warning type and whether it is now
 * checked.
 */
using DorsaTia.Core.Gpx;

namespace DorsaTia.Messages
{
    public class WarningFilterChangedMessage
    {

        #region Public Constructors

        public WarningFilterChangedMessage(GpxWarningType warningType, bool isChecked)
        {
            WarningType = warningType;
            IsChecked = isChecked;
        }

        #endregion Public Constructors

        #region Public Properties

        public GpxWarningType WarningType { get; }
        public bool IsChecked { get; }
        #endregion Public Properties
    }
}
