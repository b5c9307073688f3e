// Domänenmodelle der Lizenzpflege. Das Cloud-Backend definiert die
// Schlüsselnamen der JSON-Serialisierung — Groß-/Kleinschreibung
// beibehalten (siehe CloudLicenseService).
namespace CalleLin.Core.Licensing;

/// <summary>
/// Nutzerdaten im Cloud-Schema.
/// </summary>
public class UserInfo
{
    public string? Name { get; set; }

    public string? Email { get; set; }

    /// <summary>Passwort-Hash.</summary>
    public string? PWH { get; set; }

    /// <summary>Seriennummer der Lizenz.</summary>
    public string? License { get; set; }

    public string? CreatedAt { get; set; }

    public string? Password { get; set; }

    /// <summary>
    /// Password and License are not checked; a user with name, email and hash counts as valid.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrEmpty(Name)
        && !string.IsNullOrEmpty(Email)
        && !string.IsNullOrEmpty(PWH);

    /// <summary>`CreatedAt`, falls lesbar (sonst null).</summary>
    public DateTime? CreatedAtDateTime =>
        DateTime.TryParse(CreatedAt, out var d) ? d : null;
}

/// <summary>
/// Lizenzdatenfelder, wie vom Cloud-Backend geliefert.
/// </summary>
public class LicenseInfo
{
    public int Serial { get; set; }
    public string? CreatedAt { get; set; }
    public string? InstalledAt { get; set; }
    public string? LicenseKey { get; set; }

    public string? SHA1 { get; set; }

    public string? WindowsUserName { get; set; }
    public string? Machine { get; set; }
    public string? MacAddress { get; set; }
    public string? IPAddress { get; set; }
    public string? TDVersion { get; set; }

    public int ValidDays { get; set; }
    public int? UploadLimit { get; set; }

    /// <summary>
    /// Lizenzrestlaufzeit in Tagen: `ValidDays` − vergangene Tage
    /// seit `InstalledAt`; `null`, falls `InstalledAt` fehlt oder nicht lesbar ist.
    /// Negative Werte bei Ablauf.
    /// </summary>
    public int? RemainingDays
    {
        get
        {
            if (string.IsNullOrEmpty(InstalledAt))
            {
                return null;
            }
            if (!DateTime.TryParse(InstalledAt, out var installed))
            {
                return null;
            }
            // Whole elapsed days are truncated; e.g. ValidDays 30, installed 31 days ago gives -1.
            return ValidDays - (int)((DateTime.Today - installed).TotalDays);
        }
    }

    /// <summary>
    /// Nullable in type but never null: an unreadable InstalledAt yields false for both IsValid and
    /// HasExpired.
    /// </summary>
    public bool? IsValid => RemainingDays.HasValue && RemainingDays.Value > 0;
    public bool? HasExpired => RemainingDays.HasValue && RemainingDays.Value <= 0;
}
