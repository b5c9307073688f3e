/*
 * Request to show details for a map pushpin, carrying the pushpin's view model.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class ShowPushpinDetailsMessage
    {
        #region Public Constructors

        public ShowPushpinDetailsMessage(PushpinViewModel pushpinViewModel)
        {
            PushpinViewModel = pushpinViewModel;
        }

        #endregion Public Constructors

        #region Public Properties

        public PushpinViewModel PushpinViewModel { get; }

        #endregion Public Properties
    }
}
