/*
 * Empty signal that a POI import has finished; it carries no data.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class OnPOIImportFinishedMessage
    {
        #region Public Constructors

        public OnPOIImportFinishedMessage()
        {
        }

        #endregion Public Constructors
    }
}
