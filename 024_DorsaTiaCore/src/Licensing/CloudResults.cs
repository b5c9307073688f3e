/*
 * String result and error codes for cloud replies, with the same names and values as Constants in
 * Contracts.
 */
namespace DorsaTia.Core.Licensing
{
    /// <summary>
    /// Ergebniswerte der Cloud-Antworten.
    /// </summary>
    public static class CloudResults
    {
        /// <summary>
        /// Being const, these values are copied into each compiled caller, so a change means
        /// rebuilding those assemblies.
        /// </summary>
        public const string ResultSuccess = "Success";
        public const string ResultValid = "Valid";
        public const string ResultInvalid = "Invalid";
        public const string ResultAnonymus = "Anonymus";
        public const string Unauthorized = "Unauthorized";
        public const string UploadLimitExceeded = "UploadLimitExceeded";

        public const string LicenseExpired = "LicenseExpired";
        public const string LicenseInvalid = "LicenseInvalid";
        public const string LicenseNotRegistered = "LicenseNotRegistered";

        public const string UserNotFound = "UserNotFound";
        public const string EmailNotValid = "EmailNotvalid";
        public const string PasswordNotValid = "PasswordNotValid";
        public const string SendEmailError = "SendEmailError";

        /// <summary>
        /// Registration conflicts for an existing user name or email.
        /// </summary>
        public const string UserNameAlreadyExists = "UserNameAlreadyExists";
        public const string EmailAlreadyExists = "EmailAlreadyExists";
    }
}
