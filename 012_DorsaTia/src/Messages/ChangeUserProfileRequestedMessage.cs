/*
 * Request to change the user profile, optionally naming the mode to switch to.
 */
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class ChangeUserProfileRequestedMessage
    {
        #region Public Constructors

        public ChangeUserProfileRequestedMessage(UserProfileModeEnum mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Leaves Mode null, so HasMode is false until a mode is set.
        /// </summary>
        public ChangeUserProfileRequestedMessage()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        public UserProfileModeEnum? Mode { get; set; }

        /// <summary>
        /// True only once a mode has been given, whether in the constructor or later.
        /// </summary>
        public bool HasMode => Mode.HasValue;

        #endregion Public Properties
    }
}
