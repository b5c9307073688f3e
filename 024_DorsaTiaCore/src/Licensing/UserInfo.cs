using System;

namespace DorsaTia.Core.Licensing;

/// <summary>
/// Plain data holder for the user service.
/// </summary>
public class UserInfo
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? PWH { get; set; }
    public string? License { get; set; }
    /// <summary>
    /// Kept as a string; CreatedAtDateTime parses it on each read.
    /// </summary>
    public string? CreatedAt { get; set; }

    /// <summary>
    /// Password speichert das Klartext-Passwort vorübergehend während der
    /// Registrierung oder Authentifizierung.
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Plausibilitätsprüfung auf Vorkommen aller drei Schlüsseleigenschaften.
    /// </summary>
    public bool IsValid => !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Email) && !String.IsNullOrEmpty(PWH);

    /// <summary>
    /// CreatedAt parsed as DateTime (null when missing or unparseable).
    /// </summary>
    public DateTime? CreatedAtDateTime =>
        DateTime.TryParse(CreatedAt, out var dt) ? dt : null;
}
