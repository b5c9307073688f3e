/*
 * Empty signal that settings changed; it does not say which ones.
 */
namespace DorsaTia.Messages
{
    public class SettingsChangedMessage
    {
        #region Public Constructors

        public SettingsChangedMessage()
        {
        }

        #endregion Public Constructors
    }
}
