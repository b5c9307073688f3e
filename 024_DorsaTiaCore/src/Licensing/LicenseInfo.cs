using System;

// ReSharper disable InconsistentNaming

namespace DorsaTia.Core.Licensing;

/// <summary>
/// Information about the calling user's current license
/// </summary>
public class LicenseInfo
{
    /// <summary>
    /// Sequential number of the license.
    /// </summary>
    public int Serial { get; set; }

    /// <summary>
    /// Date of license issue in format "2012-10-28 14:20:16"
    /// </summary>
    public string CreatedAt { get; set; }

    /// <summary>
    /// Date of license installation in format yyyy-MM-dd. Empty if license not yet installed.
    /// </summary>
    public string InstalledAt { get; set; }

    /// <summary>
    /// License key. (can't be derived from <see cref="CreatedAt"/> because the latter may change)
    /// </summary>
    public string LicenseKey { get; set; }

    /// <summary>
    /// SHA1 of <see cref="Serial"/>-<see cref="CreatedAt"/>-<see cref="LicenseKey"/>
    /// </summary>
    public string SHA1 { get; set; }

    /// <summary>
    /// Current Windows user name on the client, if available.
    /// </summary>
    public string WindowsUserName { get; set; }

    /// <summary>
    /// Current machine name on the client, if available.
    /// </summary>
    public string Machine { get; set; }

    /// <summary>
    /// One of the LAN MAC addresses currently present on the Client
    /// </summary>
    public string MacAddress { get; set; }

    /// <summary>
    /// external IP address
    /// </summary>
    public string IPAddress { get; set; }

    /// <summary>
    /// TD version or "NTD version"
    /// </summary>
    public string TDVersion { get; set; }

    /// <summary>
    /// Number of days that this license is valid after installation, i.e. the end of validity
    /// is "<see cref="InstalledAt"/> + days where days  = the validity in days"
    /// </summary>
    public int ValidDays { get; set; }

    /// <summary>
    /// How often may the user upload AFTER the license installation date?
    /// Null or lower than 0 means "Infinite".
    /// Value of 0 means no upload possible.
    /// Value greater than 0 means that many uploads.
    /// </summary>
    public int? UploadLimit { get; set; }

    /// <summary>
    /// Number of days before this license expires.
    /// </summary>
    public int? RemainingDays
    {
        get
        {
            if (string.IsNullOrEmpty(InstalledAt)) return null;

            // TryParse uses the current culture, so the accepted formats of InstalledAt depend on
            // the client's settings.
            if (!DateTime.TryParse(InstalledAt, out var date)) return null;

            // The cast truncates toward zero. For example, installed 10.4 days ago with ValidDays
            // 30 gives 30 - 10 = 20. The result can go negative once expired.
            return ValidDays - (int) (DateTime.Today - date).TotalDays;
        }
    }

    /// <summary>
    /// True if the remaining days still exceed zero (0).
    /// </summary>
    public bool? IsValid => RemainingDays.HasValue && RemainingDays.Value > 0;

    /// <summary>
    /// Parsed as (Value &gt; 0) == false. An expired license has zero or fewer remaining days. When
    /// not installed, both this and IsValid are false, never null.
    /// </summary>
    public bool? HasExpired => RemainingDays.HasValue && RemainingDays.Value > 0 == false;
}
