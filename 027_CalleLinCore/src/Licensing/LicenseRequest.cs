namespace CalleLin.Core.Licensing;

/// <summary>
/// License-Verwaltungs-Request (nutzt die Cloud-Funktion `/api/license/`).
///
/// Antwort: <see cref="LicenseResponse"/> (InfoText + Error + LicenseInfo + UserInfo).
/// </summary>
public class LicenseRequest
{
    /// <summary>
    /// Serialized as numbers, so new actions must be appended at the end to keep existing values.
    /// </summary>
    public enum ActionEnum { Undefined, Check, Add, Delete, Update, Invalidate, Activate, Login, Restore, CheckV7, Credentials, RegistrationDate }

    public ActionEnum Action { get; set; }
    public string? Culture { get; set; }
    public UserInfo? UserInfo { get; set; }
    public LicenseInfo? LicenseInfo { get; set; }
}
