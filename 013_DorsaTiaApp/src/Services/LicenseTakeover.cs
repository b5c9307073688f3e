/*
 * Finds a license stored in another application's XML user.config files and copies it into this
 * app's settings. TryFind walks the settings root for matching user.config files. Read parses each
 * one into a Td8License, validating the key and deriving its validity and expiry through
 * LicenseHelper, and TryFind keeps the one with the most remaining days. ShouldOffer decides
 * whether to prompt, and Apply or Decline then record the answer under SettingKeyAsked so the
 * offer is made only once. TryFindUserProfile reads only the profile settings, from the most
 * recently written matching file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Services;

/// <summary>
/// Holds one found license: dates have day precision, RemainingDays counts from today, and the
/// nullable fields are null when the setting is absent, blank or unparsable.
/// </summary>
public sealed record Td8License(
    string Key,
    string Version,
    string ConfigPath,
    DateTime InstalledAt,
    DateTime ExpiresAt,
    int RemainingDays,
    string? UserName,
    string? Email,
    int? UserProfile,
    bool? ProfileSwitchEnabled);

/// <summary>
/// TD8-Lizenz aus der TD8-Konfiguration übernehmen (Mac-App).
///
/// TD8 ist eine .NET-Framework-App (keine single-file-Bundles) und
/// speichert ihre Einstellungen als lesbare XML-Datei: CurrentLicenseKey,
/// LastLicenseExpirationDate, UserName, Email, SelectedUserProfile und
/// IsSelectUserProfileEnabled liegen im Abschnitt
/// [Anwendungsdaten]/www.dorsatia.com/*/user.config. Der
/// Lizenzschlüssel ist plattformunabhängig (gleiche Entschlüsselung wie
/// LicenseHelper im Core).
/// </summary>
public static class LicenseTakeover
{
    // Schlüssel der .NET-Framework-App TD8 (user.config → <setting name="...">).
    private const string Td8KeyLicense = "CurrentLicenseKey";
    private const string Td8KeyExpiration = "LastLicenseExpirationDate";
    private const string Td8KeyUserName = "UserName";
    private const string Td8KeyEmail = "Email";
    private const string Td8KeyProfile = "SelectedUserProfile";
    private const string Td8KeyProfileSwitch = "IsSelectUserProfileEnabled";

    // Einstellung: Übernahme wurde einmalig abgefragt (angenommen oder abgelehnt)
    public const string SettingKeyAsked = "LicenseTakeoverAsked";

    /// <summary>
    /// Points to the local, non-roaming application data folder; the default-root searches use it
    /// only when running on Windows.
    /// </summary>
    public static string Td8SettingsRoot
        => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "www.dorsatia.com");

    /// <summary>Sucht irgendeine (gültige) TD8-Lizenz</summary>
    /// <param name="wurzel">Optional: abweichende Wurzel (Tests)</param>
    public static Td8License? TryFind(string? wurzel = null)
    {
        try
        {
            // Tests can pass their own root, which is searched on any platform; only the default
            // root is skipped outside Windows.
            wurzel ??= Td8SettingsRoot;
            // Auf Nicht-Windows existiert die Fallback-Wurzel nicht — überspringen
            if (wurzel == Td8SettingsRoot && !OperatingSystem.IsWindows()) return null;
            if (!Directory.Exists(wurzel)) return null;

            var lizenzen = new List<Td8License>();
            foreach (var pfad in Directory.EnumerateFiles(wurzel, "user.config",
                         SearchOption.AllDirectories))
            {
                // Only configs whose path contains "DorsaTia.exe" count; other apps under the same
                // root are ignored.
                if (!pfad.Contains("DorsaTia.exe", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Read returns null for unreadable or invalid files, and only licenses with at
                // least one remaining day are kept.
                var lizenz = Read(pfad);
                if (lizenz is not null && lizenz.RemainingDays > 0)
                    lizenzen.Add(lizenz);
            }

            // die am längsten gültige, bei Gleichstand die zuletzt genutzte
            var best = lizenzen
                .OrderByDescending(l => l.RemainingDays)
                .ThenByDescending(l => File.GetLastWriteTimeUtc(l.ConfigPath))
                .FirstOrDefault();

            // For example, licenses with 120 and 90 remaining days give the 120-day one, and two
            // with 120 days are ordered by the config file's last write time, newest first. An
            // empty list leaves best null and logs nothing.
            if (best is not null)
                DebugLog.Write(
                    $"TD8-Lizenz gefunden (Fassung {best.Version}), Restlaufzeit {best.RemainingDays} Tage.");

            return best;
        }
        catch (Exception ex)
        {
            // Any file system error during the search ends it with null, discarding licenses
            // already collected.
            DebugLog.Write("LicenseTakeover.TryFind fehlgeschlagen: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Parses one config file; any exception, including malformed XML, gives null instead of
    /// propagating.
    /// </summary>
    private static Td8License? Read(string configPath)
    {
        try
        {
            var doc = XDocument.Load(configPath);

            var key = Setting(doc, Td8KeyLicense);
            // The key must pass the serial number check before its embedded validity is read.
            if (string.IsNullOrWhiteSpace(key)
                || !LicenseHelper.IsSerialNumberValid(key))
                return null;

            var gültigTage = LicenseHelper.GetLicenseValidDays(key);
            // A null or non-positive validity rejects the key.
            if (gültigTage is null or <= 0) return null;

            // Ablaufdatum: TD8 schreibt es mit (InvariantCulture);
            // Fallback: aus dem Erstelldatum des Schlüssels rechnen
            DateTime ablauf;
            // The stored expiry is parsed with the invariant culture and cut to midnight. If it is
            // missing or unparsable, it is computed as the key's creation date plus its valid
            // days, and a key without a creation date is rejected.
            if (DateTime.TryParse(Setting(doc, Td8KeyExpiration),
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var parsed))
                ablauf = parsed.Date;
            else
            {
                var erstellt = LicenseHelper.GetLicenseCreateDate(key);
                if (erstellt is null) return null;
                ablauf = erstellt.Value.Date.AddDays(gültigTage.Value);
            }

            // The installation date is derived backwards: e.g. 365 valid days and an expiry 30
            // days from today give an installation 335 days ago and 30 remaining days.
            var installiert = ablauf.AddDays(-gültigTage.Value);
            // Both dates fall at midnight, so the truncating cast yields a whole number of days.
            var rest = (int)(ablauf - DateTime.Today).TotalDays;

            // An unparsable profile or switch value becomes null rather than rejecting the
            // license.
            int? profil = int.TryParse(Setting(doc, Td8KeyProfile), out var p) ? p : null;
            bool? umschalter = bool.TryParse(Setting(doc, Td8KeyProfileSwitch), out var s) ? s : null;

            // The version is the name of the folder holding the config file, or a question mark if
            // it has no parent.
            return new Td8License(
                Key: key,
                Version: new DirectoryInfo(configPath).Parent?.Name ?? "?",
                ConfigPath: configPath,
                InstalledAt: installiert,
                ExpiresAt: ablauf,
                RemainingDays: rest,
                UserName: NonEmpty(Setting(doc, Td8KeyUserName)),
                Email: NonEmpty(Setting(doc, Td8KeyEmail)),
                UserProfile: profil,
                ProfileSwitchEnabled: umschalter);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Takes the first element named setting (without a namespace) whose name attribute matches,
    /// and returns its value child's text, or null if either is missing.
    /// </summary>
    private static string? Setting(XDocument doc, string name)
        => doc.Descendants("setting")
              .FirstOrDefault(s => (string?)s.Attribute("name") == name)
              ?.Element("value")?.Value;

    /// <summary>
    /// Blank text becomes null; any other text is trimmed.
    /// </summary>
    internal static string? NonEmpty(string? text)
        => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Offers the takeover only when no license key is stored yet and the question has never been
    /// answered.
    /// </summary>
    public static bool ShouldOffer(ISettingsService settings)
        => string.IsNullOrWhiteSpace(settings.Get<string>("LicenseKey", ""))
        && !settings.Get(SettingKeyAsked, false);

    /// <summary>Übernimmt die Lizenz in die Mac-Einstellungen</summary>
    public static void Apply(ISettingsService settings, Td8License lizenz,
        LicenseManager? manager = null)
    {
        // With a manager, the key goes through it; otherwise the key and installation date are
        // written directly, the date as yyyy-MM-dd.
        if (manager is not null)
        {
            manager.SetLicenseKey(lizenz.Key, lizenz.InstalledAt);
        }
        else
        {
            settings.Set("LicenseKey", lizenz.Key);
            settings.Set("LicenseInstalledAt",
                lizenz.InstalledAt.ToString("yyyy-MM-dd"));
        }

        // Nutzername/E-Mail nur übernehmen, wenn das Mac-Konto noch leer ist
        if (lizenz.UserName is not null &&
            string.IsNullOrWhiteSpace(settings.Get(Td8KeyUserName, "")))
            settings.Set(Td8KeyUserName, lizenz.UserName);
        if (lizenz.Email is not null &&
            string.IsNullOrWhiteSpace(settings.Get(Td8KeyEmail, "")))
            settings.Set(Td8KeyEmail, lizenz.Email);

        // Marking the question as asked makes ShouldOffer false from now on, and Save persists all
        // changes together.
        settings.Set(SettingKeyAsked, true);
        settings.Save();
        DebugLog.Write($"Lizenz aus TD8 {lizenz.Version} uebernommen, Restlaufzeit {lizenz.RemainingDays} Tage.");
    }

    /// <summary>Das letzte in TD8 gewählte Benutzerprofil (1–3) samt
    /// Umschalter-Freigabe — ohne TD8-Profil null (der Rechner-Default gilt)</summary>
    public static (int Profil, bool Umschalter)? TryFindUserProfile(string? wurzel = null)
    {
        try
        {
            wurzel ??= Td8SettingsRoot;
            if (wurzel == Td8SettingsRoot && !OperatingSystem.IsWindows()) return null;
            if (!Directory.Exists(wurzel)) return null;

            // Candidates are tried newest write time first, and the first file with a profile from
            // 1 to 3 wins.
            foreach (var pfad in Directory.EnumerateFiles(wurzel, "user.config",
                         SearchOption.AllDirectories)
                     .Where(f => f.Contains("DorsaTia.exe", StringComparison.OrdinalIgnoreCase))
                     .OrderByDescending(File.GetLastWriteTimeUtc))
            {
                // A file that fails to load is skipped without logging.
                try
                {
                    var doc = XDocument.Load(pfad);
                    // A missing, non-numeric or out-of-range profile moves on to the next file.
                    if (!int.TryParse(Setting(doc, Td8KeyProfile), out var profil)
                        || profil < 1 || profil > 3)
                        continue;
                    // The switch defaults to enabled: "False" gives false, while "True", no value
                    // or an unparsable value gives true.
                    var umschalter = !bool.TryParse(Setting(doc, Td8KeyProfileSwitch), out var s) || s;
                    DebugLog.Write($"Benutzerprofil {profil} aus TD8 uebernommen (Umschalter frei = {umschalter}).");
                    return (profil, umschalter);
                }
                catch
                {
                }
            }
            // If no file has a usable profile, the result is null.
            return null;
        }
        catch (Exception ex)
        {
            DebugLog.Write("LicenseTakeover.TryFindUserProfile fehlgeschlagen: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Records a refusal the same way Apply records acceptance, so the offer is not repeated, but
    /// copies nothing.
    /// </summary>
    public static void Decline(ISettingsService settings)
    {
        settings.Set(SettingKeyAsked, true);
        settings.Save();
    }
}
