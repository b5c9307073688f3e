// ReSharper disable InconsistentNaming

namespace DorsaTia.Core.Licensing;

/// <summary>
/// An instance containing information about the calling user that wants
/// to obtain or modify a license.
/// </summary>
public class LicenseRequest
{

    /// <summary>
    /// Undefined is the underlying value 0, so a request with no Action set reads as Undefined. The
    /// member order fixes each value, so new actions belong at the end.
    /// </summary>
    public enum ActionEnum
    {
        Undefined,
        Check,
        Add,
        Delete,
        Update,
        Invalidate,
        Activate,
        Login,
        Restore,
        CheckV7,
        Credentials,
        RegistrationDate
    }

    /// <summary>
    /// The action what server is supposed to do with the data of the instance
    /// </summary>
    public ActionEnum Action { get; set; }

    /// <summary>
    /// Culture (language ID (en, ed, es, fr, ru, ja, zh, it)
    /// </summary>
    public string Culture { get; set; }

    /// <summary>
    /// The user information
    /// </summary>
    public UserInfo UserInfo { get; set; }

    /// <summary>
    /// The license info
    /// </summary>
    public LicenseInfo LicenseInfo { get; set; }
}
