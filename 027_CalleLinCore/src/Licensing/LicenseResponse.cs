/*
 * Holds the deserialized reply of PostLicenseAsync. HasError and HasInfoText treat null and empty
 * strings alike as absent.
 */
namespace CalleLin.Core.Licensing;

/// <summary>
/// Standard-Response der `/api/license/`-Funktion.
/// </summary>
public class LicenseResponse
{
    public string? InfoText { get; set; }

    public string? Error { get; set; }
    public LicenseInfo? LicenseInfo { get; set; }
    public UserInfo? UserInfo { get; set; }

    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
}
