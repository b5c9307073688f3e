namespace CalleLin.Core.Licensing;

/// <summary>
/// Zentrale Premium-Schranke: haelt die aktuell gueltige Lizenz
/// (<see cref="LicenseManager"/>) und stellt Free/Pro-Abfragen sowie
/// Service-Tokens bereit.
///
/// Vor der Initialisierung mit einem LicenseManager gilt die
/// Free-Edition (Fail-closed = sichere Voreinstellung).
/// </summary>
public static class LicenseGate
{
    /// <summary>
    /// Static and unsynchronized; every reader sees whichever manager was set last.
    /// </summary>
    private static LicenseManager? _current;

    /// <summary>
    /// Registriert die Lizenz-Verwaltung.
    /// </summary>
    public static void Initialize(LicenseManager manager)
    {
        // Calling again replaces the previous manager; null is not rejected and restores Free
        // behaviour.
        _current = manager;
    }

    /// <summary>Zugriff auf den Lizenzdatenstand; null vor <see cref="Initialize"/>.</summary>
    public static LicenseManager? Current => _current;

    /// <summary>
    /// True: nutzt die Free-Edition aus <see cref="LicenseManager.IsFreeEdition"/>
    /// (oder vor <see cref="Initialize"/>).
    /// </summary>
    public static bool IsFreeEdition => _current?.IsFreeEdition ?? true;

    /// <summary>True: Pro-Lizenz aktiv.</summary>
    public static bool IsProEdition => !IsFreeEdition;

    /// <summary>
    /// Gibt das Authentifizierungstoken fuer den Tile-Service zurueck;
    /// null vor <see cref="Initialize"/>.
    /// </summary>
    public static string? TileServiceAuthToken => _current?.GetTileServiceAuthToken();

    /// <summary>
    /// Prueft die Zugriffsbedingung fuer ein Premium-Feature.
    /// Bei Free-Edition wird <see cref="ProLicenseRequiredException"/>
    /// ausgeloest.
    /// </summary>
    public static void EnsurePro(string dienst)
    {
        // Pro is only ever derived from a registered manager that reports non-Free.
        if (IsProEdition)
        {
            return;
        }

        throw new ProLicenseRequiredException(dienst);
    }
}

/// <summary>
/// Signalisiert, dass ein kostenpflichtiger Dienst in der
/// Free-Edition aufgerufen wurde.
/// </summary>
public sealed class ProLicenseRequiredException : InvalidOperationException
{
    /// <summary>
    /// Dienst is put into the user-facing message unchanged.
    /// </summary>
    public ProLicenseRequiredException(string dienst)
        : base($"„{dienst}\" ist ein kostenpflichtiger Dienst und benötigt eine Pro-Lizenz.")
    {
        Dienst = dienst;
    }

    /// <summary>Bezeichnet den aufgerufenen Dienst.</summary>
    public string Dienst { get; }
}
