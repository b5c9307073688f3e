// ReSharper disable InconsistentNaming

namespace DorsaTia.Core.Licensing;

/// <summary>
/// An instance that is sent back to the client that has passed a <see cref="LicenseRequest"/>
/// </summary>
public class LicenseResponse
{
    /// <summary>
    /// Text string to be shown to the user
    /// </summary>
    public string InfoText { get; set; }

    /// <summary>
    /// Error string if something resulted in an error.
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// info about the user license
    /// </summary>
    public LicenseInfo LicenseInfo { get; set; }
    /// <summary>
    /// Set independently of LicenseInfo, and either may be null.
    /// </summary>
    public UserInfo UserInfo { get; set; }

    /// <summary>
    /// An empty Error string counts as no error, exactly like null.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);
    /// <summary>
    /// An empty InfoText counts as nothing to show.
    /// </summary>
    public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
}
