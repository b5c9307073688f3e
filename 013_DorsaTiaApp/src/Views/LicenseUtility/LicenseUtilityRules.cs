/*
 * Pure validation helpers for the license utility views, decide which account change is allowed,
 * and pick the license expiry color. The three Can* checks share one pattern: all three fields
 * must be valid, and exactly one chosen field must differ from its saved value while the other two
 * stay equal.
 */
using System;
using System.Net.Mail;
using Avalonia.Media;

namespace DorsaTia.App.Views.LicenseUtility;

public static class LicenseUtilityRules
{
    /// <summary>
    /// Only null or empty maps to null, so a whitespace-only key such as "  " trims to an empty
    /// string, not null.
    /// </summary>
    public static string? TrimLicenseKey(string? licenseKey) =>
        string.IsNullOrEmpty(licenseKey) ? null : licenseKey.Trim();

    public static bool IsUserNameValid(string? userName) =>
        !string.IsNullOrEmpty(userName) && userName.Length >= 8;

    /// <summary>
    /// Whitespace is rejected first; after that, any exception the MailAddress constructor throws
    /// counts as an invalid address.
    /// </summary>
    public static bool IsEmailValid(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        try
        {
            _ = new MailAddress(email);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsPasswordValid(string? password) =>
        !string.IsNullOrEmpty(password) && password.Length >= 8;

    /// <summary>
    /// Comparisons are ordinal, so changing only the case ("Hiker123" to "hiker123") counts as a
    /// new user name, while an email or password change blocks this path.
    /// </summary>
    public static bool CanChangeUserName(
        string? userName,
        string? email,
        string? password,
        string? savedUserName,
        string? savedEmail,
        string? savedPassword) =>
        IsUserNameValid(userName)
        && IsEmailValid(email)
        && IsPasswordValid(password)
        && !string.Equals(userName, savedUserName, StringComparison.Ordinal)
        && string.Equals(email, savedEmail, StringComparison.Ordinal)
        && string.Equals(password, savedPassword, StringComparison.Ordinal);

    public static bool CanChangeEmail(
        string? userName,
        string? email,
        string? password,
        string? savedUserName,
        string? savedEmail,
        string? savedPassword) =>
        IsUserNameValid(userName)
        && IsEmailValid(email)
        && IsPasswordValid(password)
        && string.Equals(userName, savedUserName, StringComparison.Ordinal)
        && !string.Equals(email, savedEmail, StringComparison.Ordinal)
        && string.Equals(password, savedPassword, StringComparison.Ordinal);

    public static bool CanChangePassword(
        string? userName,
        string? email,
        string? password,
        string? savedUserName,
        string? savedEmail,
        string? savedPassword) =>
        IsUserNameValid(userName)
        && IsEmailValid(email)
        && IsPasswordValid(password)
        && string.Equals(userName, savedUserName, StringComparison.Ordinal)
        && string.Equals(email, savedEmail, StringComparison.Ordinal)
        && !string.Equals(password, savedPassword, StringComparison.Ordinal);

    /// <summary>
    /// Null or more than 14 days gives green (0,128,0); 14, 3, 0 or negative days give red
    /// (200,0,0).
    /// </summary>
    public static Color LicenseExpirationColor(int? remainingDays) =>
        remainingDays is null or > 14
            ? Color.FromRgb(0, 128, 0)
            : Color.FromRgb(200, 0, 0);

    /// <summary>
    /// The alternative email is checked here, while the three flags must already be computed by the
    /// caller.
    /// </summary>
    public static bool CanResetEmailAddress(
        bool isLicenseKeyFormatValid,
        string? alternativeEmail,
        bool isLicenseKeyValid,
        bool isUserDataValid) =>
        isLicenseKeyFormatValid
        && IsEmailValid(alternativeEmail)
        && isLicenseKeyValid
        && isUserDataValid;
}
