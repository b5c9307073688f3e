// ReSharper disable InconsistentNaming

namespace DorsaTia.Core.Licensing;

/// <summary>
/// An instance containing information about the calling user that wants
/// to create a user account or update the user data in some way.
/// </summary>
public class UserRequest
{
    /// <summary>
    /// Undefined is 0, the value an unset Action takes. Add new members at the end to keep existing
    /// values.
    /// </summary>
    public enum ActionEnum
    {
        Undefined,
        Read,
        Check,
        Add,
        Delete,
        UpdateUserName,
        UpdateEmail,
        UpdatePassword,
        CheckUserData
    }

    /// <summary>
    /// The action what server is supposed to do with the data of the instance
    /// </summary>
    public ActionEnum Action { get; set; }

    public UserInfo UserInfo { get; set; }
}
