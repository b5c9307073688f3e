/*
 * Codes as const strings, each its member name in snake_case, e.g. ZipTooLarge is "zip_too_large".
 * Since they are const, calling assemblies compile the text in, so changing a value needs those
 * callers rebuilt.
 */
namespace DorsaTia.Core.Support;

/// <summary>
/// Der Code je Zustand.
/// </summary>
public static class SupportRequestErrors
{
    public const string DescriptionMissing = "description_missing";

    public const string RecipientMissing = "recipient_missing";

    public const string RecipientInvalid = "recipient_invalid";

    public const string RecipientRequiresLicense = "recipient_requires_license";

    public const string LicenseWithoutUser = "license_without_user";

    public const string FileMissing = "file_missing";

    public const string ZipBroken = "zip_broken";

    public const string ZipTooLarge = "zip_too_large";

    public const string RateLimited = "rate_limited";

    public const string LicenseBlocked = "license_blocked";

    public const string StorageFailed = "storage_failed";
}
