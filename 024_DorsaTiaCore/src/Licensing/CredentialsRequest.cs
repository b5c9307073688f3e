// ReSharper disable InconsistentNaming

namespace DorsaTia.Core.Licensing;

/// <summary>
/// A Request for email, server will figure out if it is user name or email
/// and will act accordingly.
/// </summary>
public class CredentialsRequest
{
    /// <summary>
    /// Undefined comes first, so it is the underlying value 0 and an Action left unset reads as
    /// Undefined. Inserting a member here renumbers every member after it.
    /// </summary>
    public enum ActionEnum
    {
        Undefined,
        Check,              // check LICH
        EmailCredentials,   // email user credentials (username, password, license key, expire date)
        ResetPassword,      // reset the password
        ResetEmail          // ask for transfer to new installation of TD
    }

    /// <summary>
    /// The action what server is supposed to do with the data of the instance
    /// </summary>
    public ActionEnum Action { get; set; }

    /// <summary>
    /// License key hash
    /// </summary>
    public string LICH { get; set; }
    /// <summary>
    /// The server decides whether the text identifies a user name or an email, so either one may be
    /// sent.
    /// </summary>
    public string Name { get; set; } // Username
    public string Email { get; set; }

    /// <summary>
    /// Current password hash
    /// </summary>
    public string PWH { get; set; }

    /// <summary>
    /// Culture (language ID (en, ed, es, fr, ru, ja, zh, it)
    /// </summary>
    public string Culture { get; set; }
}
