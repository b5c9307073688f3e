/*
 * Keeps one license key and its install date in the settings service, decodes serial, creation
 * date, validity and upload limit from the key through LicenseHelper, and derives expiration,
 * remaining days and validity from those. The constructor loads the stored values and sets an
 * initial State. ValidateOnStartupAsync refines that state by checking the key locally and then
 * asking the cloud, and it keeps the local license usable when no response arrives. The remaining
 * async methods build license, user and credential requests for CloudLicenseService. Only
 * SetLicenseKey and ClearLicense write the settings, and after construction every state change
 * goes through SetState, which raises StateChanged.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;

namespace DorsaTia.Core.Licensing;

/// <summary>Orchestriert Lizenz-Aktivierung gegen den Cloud-Endpoint.</summary>
public class LicenseManager
{
    /// <summary>
    /// Source of LicenseKey and LicenseInstalledAt; read once in the constructor and written back
    /// by SetLicenseKey and ClearLicense.
    /// </summary>
    private readonly ISettingsService _settings;
    /// <summary>
    /// Transport for every cloud call; ValidateOnStartupAsync treats a null license response as the
    /// cloud being unreachable.
    /// </summary>
    private readonly CloudLicenseService _cloud;
    /// <summary>
    /// Cache for the token built in GetTileServiceAuthToken; SetLicenseKey and ClearLicense reset
    /// it so a signature for an earlier key is not returned.
    /// </summary>
    private string _tileServiceAuthToken;

    /// <summary>
    /// Version of the entry assembly, or null when there is none; passed to EditionTag.TdVersion
    /// for the TDVersion request field.
    /// </summary>
    private static Version ProgrammVersion => Assembly.GetEntryAssembly()?.GetName().Version;

    #region Public-Properties

    /// <summary>
    /// Starts empty and is loaded with an empty fallback; an empty value means there is no main
    /// license.
    /// </summary>
    public string LicenseKey { get; private set; } = "";
    /// <summary>
    /// Set after each startup cloud request returns, whether the answer is null, an error or
    /// success; stays null until then.
    /// </summary>
    public DateTimeOffset? LastCloudCheckAt { get; private set; }
    /// <summary>
    /// This and the next three values are decoded from LicenseKey by ParseLocalFields and are null
    /// when the key is empty or cannot be decoded.
    /// </summary>
    public DateTime? CreatedAt { get; private set; }
    public int? SerialNumber { get; private set; }
    public int? ValidDays { get; private set; }
    public int? UploadLimit { get; private set; }
    /// <summary>
    /// Null when the stored string is missing or unparseable, which also makes ExpirationDate and
    /// RemainingDays null.
    /// </summary>
    public DateTime? InstalledAt { get; private set; }
    /// <summary>
    /// Example: an InstalledAt at midnight plus ValidDays 365 gives an expiration exactly 365 days
    /// later, and any time of day on InstalledAt carries over.
    /// </summary>
    public DateTime? ExpirationDate => InstalledAt.HasValue && ValidDays.HasValue
        ? InstalledAt.Value.AddDays(ValidDays.Value)
        : null;
    /// <summary>
    /// Whole days between expiration and today's midnight, truncated toward zero and clamped at 0:
    /// an expiration 2.5 days away gives 2, and one already passed gives 0.
    /// </summary>
    public int? RemainingDays => ExpirationDate.HasValue
        ? Math.Max(0, (int)(ExpirationDate.Value - DateTime.Today).TotalDays)
        : null;
    /// <summary>
    /// A missing expiration counts as 0 days, so a key without a readable install date or validity
    /// is not valid; because RemainingDays must be at least 1, the license also counts as invalid
    /// on its expiration date itself.
    /// </summary>
    public bool HasValidLicense =>
        !string.IsNullOrEmpty(LicenseKey) &&
        LicenseHelper.IsSerialNumberValid(LicenseKey) &&
        (RemainingDays ?? 0) > 0;
    /// <summary>
    /// The inverse of HasValidLicense; the interim key plays no part here.
    /// </summary>
    public bool IsFreeEdition => !HasValidLicense;

    /// <summary>
    /// Offline-Sicht auf den Pro-Status direkt aus den gespeicherten Settings (Schluessel + Installationsdatum +
    /// abgeleitete Laufzeit). Null, wenn Installationsdatum oder Laufzeit nicht ermittelbar sind oder das Lesen fehlschlaegt.
    /// </summary>
    public static bool? LocalProState(ISettingsService settings)
    {
        // Reads straight from settings without instance state, so it works before a LicenseManager
        // exists; any exception from settings or the helper becomes null, meaning unknown.
        try
        {
            string key = settings.Get<string>("LicenseKey", "") ?? "";
            // A missing or malformed key is a definite false, not unknown.
            if (string.IsNullOrEmpty(key)) return false;
            if (!LicenseHelper.IsSerialNumberValid(key)) return false;
            // A key without a parseable install date is reported as unknown rather than as free.
            if (!DateTime.TryParse(settings.Get<string>("LicenseInstalledAt", ""), out DateTime installedAt)) return null;
            int? validDays = LicenseHelper.GetLicenseValidDays(key);
            if (validDays is null) return null;
            // Example: installed 30 days ago with 30 valid days gives an expiration equal to
            // today, which is not after today, so the result is false.
            return installedAt.AddDays(validDays.Value) > DateTime.Today;
        }
        catch { return null; }
    }

    /// <summary>
    /// Builds a token of the form serial|yyyyMMdd|hex-HMAC, where the date is the expiration and
    /// the HMAC covers the first two parts, keyed with the license key bytes; the result is cached
    /// until the key changes.
    /// </summary>
    public string GetTileServiceAuthToken()
    {
        // Without a currently valid license or any of the decoded fields there is no token, and
        // nothing is cached.
        if (!HasValidLicense || SerialNumber is null || ValidDays is null || InstalledAt is null) return null;
        // Checked only after validity, so an expired license stops getting the cached token as
        // well.
        if (!string.IsNullOrEmpty(_tileServiceAuthToken)) return _tileServiceAuthToken;

        // A key that is not valid hex makes the byte conversion throw; that is caught below and
        // yields null without caching.
        try
        {
            // Same expiration as ExpirationDate, written as eight digits in year, month, day
            // order.
            string expiryDateStr = InstalledAt.Value.AddDays(ValidDays.Value).ToString("yyyyMMdd");
            string message = $"{SerialNumber}|{expiryDateStr}";
            string signature = ComputeHmacHex(LicenseKey, message);
            // The token is the signed message followed by its signature.
            _tileServiceAuthToken = $"{SerialNumber}|{expiryDateStr}|{signature}";
            return _tileServiceAuthToken;
        }
        catch { return null; }
    }

    /// <summary>
    /// Reads the license key as hex, turning each pair of characters into one byte, and the integer
    /// division drops an odd trailing character. Returns the HMAC-SHA256 of the UTF-8 data as 64
    /// lowercase hex characters.
    /// </summary>
    private static string ComputeHmacHex(string licenseKeyHex, string data)
    {
        byte[] keyBytes = Enumerable.Range(0, licenseKeyHex.Length / 2)
            .Select(i => Convert.ToByte(licenseKeyHex.Substring(i * 2, 2), 16)).ToArray();
        using HMACSHA256 hmac = new HMACSHA256(keyBytes);
        byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        StringBuilder sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    /// <summary>Aktueller Status der Lizenz-Pruefung. Subscriber sollen UI updaten.</summary>
    public LicenseState State { get; private set; }
    /// <summary>Letzte Nachricht (z.B. Cloud-Fehler) fuer manuelle Anzeige.</summary>
    public string StateMessage { get; private set; }

    /// <summary>Wird gefeuert wenn sich <see cref="State"/> aendert.</summary>
    public event Action StateChanged;

    #endregion

    public LicenseManager(ISettingsService settings, CloudLicenseService cloud)
    {
        _settings = settings;
        _cloud = cloud;
        // Loading here makes the properties and State usable before any cloud call; no
        // StateChanged is raised for this initial state.
        LoadFromSettings();
    }

    private void LoadFromSettings()
    {
        LicenseKey = _settings.Get<string>("LicenseKey", "") ?? "";
        var installedString = _settings.Get<string>("LicenseInstalledAt", "");
        // TryParse uses the current culture, while SetLicenseKey writes the value as yyyy-MM-dd.
        InstalledAt = DateTime.TryParse(installedString, out var dt) ? dt : null;

        // Must run after LicenseKey is set, because every decoded field depends on it, and before
        // State, because HasValidLicense reads ValidDays.
        ParseLocalFields();

        // The initial state only tells Valid from None, so a stored key that is invalid or expired
        // also starts as None until ValidateOnStartupAsync refines it.
        State = HasValidLicense ? LicenseState.Valid : LicenseState.None;
    }

    private void ParseLocalFields()
    {
        // Clears the decoded fields on an empty key so values from a previous key do not linger
        // after ClearLicense.
        if (string.IsNullOrEmpty(LicenseKey))
        {
            CreatedAt = null;
            SerialNumber = null;
            ValidDays = null;
            UploadLimit = null;
            return;
        }
        CreatedAt = LicenseHelper.GetLicenseCreateDate(LicenseKey);
        SerialNumber = LicenseHelper.GetLicenseSerialNumber(LicenseKey);
        ValidDays = LicenseHelper.GetLicenseValidDays(LicenseKey);
        UploadLimit = LicenseHelper.GetLicenseUploadLimit(LicenseKey);
    }

    /// <summary>
    /// Pingt die Cloud beim Programmstart. FailOpen: bei Cloud-Offline wird die lokale Lizenz weiter akzeptiert.
    /// </summary>
    public async Task<LicenseState> ValidateOnStartupAsync(string culture = "de-DE", CancellationToken ct = default)
    {
        // Local checks run first, in the order empty, malformed, expired, so the cloud is only
        // contacted for a key that passes them all.
        if (string.IsNullOrEmpty(LicenseKey))
        {
            SetState(LicenseState.None, "Keine Lizenz eingetragen — Free Edition aktiv.");
            return State;
        }

        if (!LicenseHelper.IsSerialNumberValid(LicenseKey))
        {
            SetState(LicenseState.Invalid, CoreLocalization.TrOr("Suite_LicenseKeyInvalid", "Lizenzschlüssel ungültig oder beschädigt."));
            return State;
        }

        // A null RemainingDays, meaning no install date or validity, is treated as expired.
        if ((RemainingDays ?? 0) <= 0)
        {
            SetState(LicenseState.Expired, "Lizenz abgelaufen.");
            return State;
        }

        // The CheckV7 request carries the full local picture, with dates as yyyy-MM-dd and zero
        // for a missing serial or validity.
        var request = new LicenseRequest
        {
            Action = LicenseRequest.ActionEnum.CheckV7,
            Culture = culture,
            LicenseInfo = new LicenseInfo
            {
                LicenseKey = LicenseKey,
                SHA1 = LicenseHelper.GetSha1(LicenseKey),
                Serial = SerialNumber ?? 0,
                ValidDays = ValidDays ?? 0,
                InstalledAt = InstalledAt?.ToString("yyyy-MM-dd"),
                CreatedAt = CreatedAt?.ToString("yyyy-MM-dd"),
                Machine = Environment.MachineName,
                WindowsUserName = Environment.UserName,
                TDVersion = EditionTag.TdVersion(ProgrammVersion),
            },
        };

        LicenseResponse response = await _cloud.PostLicenseAsync(request, ct);
        // If the awaited call throws, this line is not reached and the exception goes to the
        // caller without a state change.
        LastCloudCheckAt = DateTimeOffset.Now;

        // Fail-open path: a null response leaves the locally valid key usable, with the state set
        // to OfflineFallback.
        if (response is null)
        {
            SetState(LicenseState.OfflineFallback,
                CoreLocalization.TrOr("Suite_LicenseOffline", "Cloud nicht erreichbar — Lokale Lizenz wird vorerst akzeptiert."));
            return State;
        }
        // An explicit cloud error overrides the local result; Error and InfoText fill the two
        // placeholders of the message.
        if (response.HasError)
        {
            SetState(LicenseState.RejectedByCloud, CoreLocalization.TrOr("Suite_LicenseCloudError", "Cloud meldet Fehler: {0} ({1})",
                new object[] { response.Error, response.InfoText }));
            return State;
        }

        // The success message shows the locally computed RemainingDays, not a value from the
        // response.
        SetState(LicenseState.Valid, CoreLocalization.TrOr("Suite_LicenseValidDays", "Lizenz gültig — noch {0} Tage.",
            new object[] { RemainingDays }));
        return State;
    }

    /// <summary>Speichert einen neuen Lizenzschluessel nachdem die User-Eingabe lokal validiert wurde.</summary>
    public void SetLicenseKey(string licenseKey, DateTime installedAt)
    {
        // Stores the key without checking its format; the result of the local check only shows in
        // the resulting state.
        LicenseKey = licenseKey;
        InstalledAt = installedAt;
        _tileServiceAuthToken = null;
        _settings.Set("LicenseKey", licenseKey);
        // Only the date part is persisted, so a time of day passed here is kept in memory but lost
        // on the next load.
        _settings.Set("LicenseInstalledAt", installedAt.ToString("yyyy-MM-dd"));
        _settings.Save();
        // Decoding must follow the assignment of LicenseKey and come before SetState, which reads
        // HasValidLicense.
        ParseLocalFields();

        // Passing null clears any previous StateMessage.
        SetState(HasValidLicense ? LicenseState.Valid : LicenseState.Invalid, null);
    }

    /// <summary>Prueft ob ein Restore-Antrag zulaessig ist (bis 90 Tage nach Ablauf ab Erstelldatum).</summary>
    public static bool GetRestorePossible(string licenseKey)
    {
        var createDate = LicenseHelper.GetLicenseCreateDate(licenseKey);
        var validDays = LicenseHelper.GetLicenseValidDays(licenseKey);
        var serial = LicenseHelper.GetLicenseSerialNumber(licenseKey);
        // Any part of the key that cannot be decoded makes a restore impossible.
        if (createDate is null || validDays is null || serial is null) return false;
        // The window runs from the creation date for the validity period plus 90 days; for
        // example, a key created 400 days ago with 365 valid days gives 455 days, which is still
        // in the future, so the result is true.
        return createDate.Value.AddDays(90 + validDays.Value) > DateTime.Today;
    }

    #region User / Account Operationen

    public async Task<UserResponse> AddUserAsync(string userName, string email, string passwordSha1,
        CancellationToken ct = default)
    {
        var request = new UserRequest
        {
            Action = UserRequest.ActionEnum.Add,
            UserInfo = new UserInfo { Name = userName, Email = email, PWH = passwordSha1 }
        };
        // Returns the response unchanged; no local state is touched.
        return await _cloud.PostUserAsync(request, ct);
    }

    /// <summary>Aktiviert einen neuen Lizenzschluessel gegen Cloud + speichert ihn bei Erfolg.</summary>
    public async Task<LicenseResponse> AddLicenseToStoreAsync(string licenseKey, string userName, string email,
        string passwordSha1, string culture = "de-DE", CancellationToken ct = default)
    {
        // The format is checked before any network traffic, and a bad key throws instead of
        // returning null.
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidFormat"));

        var request = new LicenseRequest
        {
            Action = LicenseRequest.ActionEnum.Add,
            Culture = culture,
            UserInfo = new UserInfo { Name = userName, Email = email, PWH = passwordSha1 },
            LicenseInfo = BuildLicenseInfo(licenseKey),
        };
        LicenseResponse response = await _cloud.PostLicenseAsync(request, ct);
        // Persists only on a non-null, error-free response that reports an install date, and an
        // unparseable date falls back to today.
        if (response is not null && !response.HasError && response.LicenseInfo?.InstalledAt is not null)
            SetLicenseKey(licenseKey, DateTime.TryParse(response.LicenseInfo.InstalledAt, out var i) ? i : DateTime.Today);
        return response;
    }

    /// <summary>Prueft (ohne Persistenz) ob eine Lizenz fuer User existiert.</summary>
    public async Task<LicenseResponse> CheckLicenseKeyAsync(string licenseKey, string userName, string email,
        string passwordSha1, string culture = "de-DE", CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidFormat"));

        var request = new LicenseRequest
        {
            Action = LicenseRequest.ActionEnum.Check,
            Culture = culture,
            UserInfo = new UserInfo { Name = userName, Email = email, PWH = passwordSha1 },
            LicenseInfo = BuildLicenseInfo(licenseKey),
        };
        // Same request shape as the add call but with the Check action, and nothing is stored.
        return await _cloud.PostLicenseAsync(request, ct);
    }

    /// <summary>Prueft ohne UserInfo, TDVersion ist gesetzt.</summary>
    public async Task<LicenseResponse> CheckLicenseKeyV7Async(string licenseKey, CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidFormat"));

        // Only the key, its hash and the program version are sent, with no user, machine or
        // culture.
        var request = new LicenseRequest
        {
            Action = LicenseRequest.ActionEnum.CheckV7,
            LicenseInfo = new LicenseInfo
            {
                LicenseKey = licenseKey,
                SHA1 = LicenseHelper.GetSha1(licenseKey),
                TDVersion = EditionTag.TdVersion(ProgrammVersion),
            },
        };
        return await _cloud.PostLicenseAsync(request, ct);
    }

    /// <summary>Stellt eine Lizenz ueber die Cloud wieder her und speichert sie, wenn noch Resttage bestehen.</summary>
    public async Task<LicenseResponse> RestoreLicenseAsync(string licenseKey, string userName, string email,
        string passwordSha1, string culture = "de-DE", CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidFormat"));

        var request = new LicenseRequest
        {
            Action = LicenseRequest.ActionEnum.Restore,
            Culture = culture,
            UserInfo = new UserInfo { Name = userName, Email = email, PWH = passwordSha1 },
            LicenseInfo = BuildLicenseInfo(licenseKey),
        };
        LicenseResponse response = await _cloud.PostLicenseAsync(request, ct);
        // Stores the key only when the cloud reports more than zero remaining days; a null
        // LicenseInfo or a null RemainingDays makes the lifted comparison false.
        if (response is not null && !response.HasError && response.LicenseInfo?.RemainingDays > 0)
        {
            // The install date comes from the cloud, so the local expiration follows the restored
            // record, with today as the fallback.
            DateTime installedAt = DateTime.TryParse(response.LicenseInfo.InstalledAt, out var dt) ? dt : DateTime.Today;
            SetLicenseKey(licenseKey, installedAt);
        }
        return response;
    }

    public async Task<UserResponse> ReadUserAsync(string licenseKey, CancellationToken ct = default)
    {
        // Unlike the other calls, a malformed key returns null instead of throwing.
        if (!LicenseHelper.IsSerialNumberValid(licenseKey)) return null;
        // The user is looked up by LicenseHelper.GetSha1 of the key rather than by the key itself.
        var request = new UserRequest
        {
            Action = UserRequest.ActionEnum.Read,
            UserInfo = new UserInfo { License = LicenseHelper.GetSha1(licenseKey) },
        };
        return await _cloud.PostUserAsync(request, ct);
    }

    public async Task<UserResponse> UpdateUserNameAsync(string licenseKey, string newUserName, string email,
        string passwordSha1, CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidKey"));

        // Each update first reads the stored user and compares the fields that stay unchanged; any
        // mismatch, or no user, returns null without sending the update.
        UserResponse existing = await ReadUserAsync(licenseKey, ct);
        if (existing?.UserInfo is null) return null;
        // Email and password hash must match exactly, since string inequality is ordinal and
        // case-sensitive.
        if (existing.UserInfo.Email != email || existing.UserInfo.PWH != passwordSha1) return null;

        var request = new UserRequest
        {
            Action = UserRequest.ActionEnum.UpdateUserName,
            UserInfo = new UserInfo
            {
                Name = newUserName,
                Email = email,
                PWH = passwordSha1,
                License = LicenseHelper.GetSha1(licenseKey),
            },
        };
        return await _cloud.PostUserAsync(request, ct);
    }

    public async Task<UserResponse> UpdateEmailAsync(string licenseKey, string userName, string newEmail,
        string passwordSha1, CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidKey"));

        UserResponse existing = await ReadUserAsync(licenseKey, ct);
        if (existing?.UserInfo is null) return null;
        // For an email change, the name and password hash identify the user.
        if (existing.UserInfo.Name != userName || existing.UserInfo.PWH != passwordSha1) return null;

        var request = new UserRequest
        {
            Action = UserRequest.ActionEnum.UpdateEmail,
            UserInfo = new UserInfo
            {
                Name = userName,
                Email = newEmail,
                PWH = passwordSha1,
                License = LicenseHelper.GetSha1(licenseKey),
            },
        };
        return await _cloud.PostUserAsync(request, ct);
    }

    public async Task<UserResponse> UpdatePasswordAsync(string licenseKey, string userName, string email,
        string newPasswordSha1, string oldPasswordSha1, CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidKey"));

        UserResponse existing = await ReadUserAsync(licenseKey, ct);
        if (existing?.UserInfo is null) return null;
        if (existing.UserInfo.Name != userName || existing.UserInfo.Email != email) return null;
        // The old hash must match the stored one before the new hash is sent as PWH.
        if (existing.UserInfo.PWH != oldPasswordSha1) return null;

        var request = new UserRequest
        {
            Action = UserRequest.ActionEnum.UpdatePassword,
            UserInfo = new UserInfo
            {
                Name = userName,
                Email = email,
                PWH = newPasswordSha1,
                License = LicenseHelper.GetSha1(licenseKey),
            },
        };
        return await _cloud.PostUserAsync(request, ct);
    }

    public async Task<CredentialsResponse> CheckCredentialsAsync(string licenseKey, string userName, string email,
        string passwordSha1, string culture = "de-DE", CancellationToken ct = default)
    {
        if (!LicenseHelper.IsSerialNumberValid(licenseKey))
            throw new InvalidOperationException(CoreLocalization.Tr("Lic_InvalidKey"));

        // Credential requests carry the key hash in LICH instead of a LicenseInfo block.
        var request = new CredentialsRequest
        {
            Action = CredentialsRequest.ActionEnum.Check,
            Culture = culture,
            LICH = LicenseHelper.GetSha1(licenseKey),
            Name = userName,
            Email = email,
            PWH = passwordSha1,
        };
        return await _cloud.PostCredentialsAsync(request, ct);
    }

    public async Task<CredentialsResponse> SendLicenseCredentialsByEmailAsync(string email,
        string licenseKey = null, string culture = "de-DE", CancellationToken ct = default)
    {
        // The license hash is optional here, and an empty or null key sends LICH as null.
        var request = new CredentialsRequest
        {
            Action = CredentialsRequest.ActionEnum.EmailCredentials,
            Culture = culture,
            Email = email,
            LICH = string.IsNullOrEmpty(licenseKey) ? null : LicenseHelper.GetSha1(licenseKey),
        };
        return await _cloud.PostCredentialsAsync(request, ct);
    }

    public async Task<CredentialsResponse> SendPasswordResetByEmailAsync(string licenseKey,
        string culture = "de-DE", CancellationToken ct = default)
    {
        var request = new CredentialsRequest
        {
            Action = CredentialsRequest.ActionEnum.ResetPassword,
            Culture = culture,
            LICH = string.IsNullOrEmpty(licenseKey) ? null : LicenseHelper.GetSha1(licenseKey),
        };
        return await _cloud.PostCredentialsAsync(request, ct);
    }

    public async Task<CredentialsResponse> SendEmailResetByEmailAsync(string licenseKey, string alternativeEmail,
        string culture = "de-DE", CancellationToken ct = default)
    {
        var request = new CredentialsRequest
        {
            Action = CredentialsRequest.ActionEnum.ResetEmail,
            Culture = culture,
            LICH = string.IsNullOrEmpty(licenseKey) ? null : LicenseHelper.GetSha1(licenseKey),
            Email = alternativeEmail,
        };
        return await _cloud.PostCredentialsAsync(request, ct);
    }

    /// <summary>
    /// Builds the info from the given key rather than the stored one, so it works for keys that are
    /// not yet activated. CreatedAt is formatted as dd.MM.yyyy here, unlike the yyyy-MM-dd of the
    /// startup check, and no install date or program version is included.
    /// </summary>
    private static LicenseInfo BuildLicenseInfo(string licenseKey)
    {
        return new LicenseInfo
        {
            LicenseKey = licenseKey,
            SHA1 = LicenseHelper.GetSha1(licenseKey),
            Serial = LicenseHelper.GetLicenseSerialNumber(licenseKey) ?? 0,
            ValidDays = LicenseHelper.GetLicenseValidDays(licenseKey) ?? 0,
            CreatedAt = LicenseHelper.GetLicenseCreateDate(licenseKey)?.ToString("dd.MM.yyyy"),
            UploadLimit = LicenseHelper.GetLicenseUploadLimit(licenseKey),
            WindowsUserName = Environment.UserName,
            Machine = Environment.MachineName,
        };
    }

    #endregion

    /// <summary>Loescht die Lizenz (Benutzer wechselt zurueck in Free Edition).</summary>
    public void ClearLicense()
    {
        LicenseKey = "";
        InstalledAt = null;
        _tileServiceAuthToken = null;
        _settings.Set("LicenseKey", "");
        _settings.Set("LicenseInstalledAt", "");
        _settings.Save();
        // ParseLocalFields sees the empty key and nulls every decoded field before the state
        // change is announced.
        ParseLocalFields();

        SetState(LicenseState.None, CoreLocalization.TrOr("Suite_LicenseRemoved", "Lizenz entfernt — Free Edition aktiv."));
    }

    #region Interims-Lizenzen (nicht persistent)

    /// <summary>Nicht persistenter Lizenzschluessel fuer Pro-Features waehrend der Sitzung (in-memory).</summary>
    public string InterimsLicenseKey { get; set; }

    /// <summary>True wenn ein Interims-Schluessel in-memory gesetzt ist.</summary>
    public bool HasInterimsLicenseKey => !string.IsNullOrEmpty(InterimsLicenseKey);

    /// <summary>Aktiver Lizenzschluessel: Haupt-Lizenz hat Vorrang, Interims-Schluessel als Fallback.</summary>
    public string GetLicenseKey()
    {
        // The main key wins whenever it is present, even when it is expired or malformed; the
        // interim key only applies when the main key is empty.
        if (!string.IsNullOrEmpty(LicenseKey)) return LicenseKey;
        return InterimsLicenseKey ?? "";
    }

    /// <summary>Uebernimmt einen in-memory gesetzten Interims-Schluessel persistent als normale Lizenz.</summary>
    public void CommitInterimsLicense()
    {
        if (!HasInterimsLicenseKey) return;
        try
        {
            // Uses the current time as the install date, of which only the date part is persisted.
            // The interim key is cleared only after SetLicenseKey returns, so a failing save keeps
            // it in memory.
            SetLicenseKey(InterimsLicenseKey, DateTime.Now);
            InterimsLicenseKey = null;
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so callers see no exception.
            Trace.WriteLine($"LicenseManager.CommitInterimsLicense failed: {ex.Message}", "Error");
        }
    }

    #endregion

    /// <summary>
    /// After construction this is the single path for state changes. StateChanged is raised on
    /// every call, even when the state is unchanged, and handlers run synchronously on the calling
    /// thread.
    /// </summary>
    private void SetState(LicenseState s, string msg)
    {
        State = s;
        StateMessage = msg;
        StateChanged?.Invoke();
    }
}
