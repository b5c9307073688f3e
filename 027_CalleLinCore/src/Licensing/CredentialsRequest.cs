/*
 * Defines the body that CloudLicenseService.PostCredentialsAsync sends and the reply it
 * deserializes, which may carry an info text, an error and the matching user and license records.
 */
namespace CalleLin.Core.Licensing;

/// <summary>
/// Credentials-Request (Prüfung der Zugangsdaten, Passwort/E-Mail-Reset).
/// </summary>
public class CredentialsRequest
{
    /// <summary>
    /// Undefined sits at 0, so a request whose Action is never set sends Undefined.
    /// </summary>
    public enum ActionEnum { Undefined, Check, EmailCredentials, ResetPassword, ResetEmail }

    public ActionEnum Action { get; set; }
    public string? LICH { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? PWH { get; set; }
    public string? Culture { get; set; }
}

public class CredentialsResponse
{
    public string? InfoText { get; set; }
    public string? Error { get; set; }
    public UserInfo? UserInfo { get; set; }
    public LicenseInfo? LicenseInfo { get; set; }

    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
}
