/*
 * Holds result and error code strings as constants; CloudResults in Licensing has the same names
 * and values.
 */
namespace DorsaTia.Core.Contracts
{
    public static class Constants
    {
        /// <summary>
        /// Const values are compiled into each caller, so changing one means rebuilding every
        /// assembly that references it.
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

        /// <summary>
        /// Account-related codes: unknown user, bad email or password, and failed mail sending.
        /// </summary>
        public const string UserNotFound = "UserNotFound";
        public const string EmailNotValid = "EmailNotvalid";
        public const string PasswordNotValid = "PasswordNotValid";
        public const string SendEmailError = "SendEmailError";

        public const string UserNameAlreadyExists = "UserNameAlreadyExists";
        public const string EmailAlreadyExists = "EmailAlreadyExists";
    }
}
