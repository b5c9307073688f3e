/*
 * String result and error codes shared by the contract types, plus one integer constant. Because
 * every member is const, its value is compiled into each caller, so changing a value means
 * rebuilding all code that uses it. The strings are compared by exact text, so spelling and casing
 * must stay as they are, for example "EmailNotvalid" and "Anonymus".
 */
namespace DorsaTia.Contracts
{
    public static class Constants
    {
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
        public const string UserNameAlreadyExists = "UserNameAlreadyExists";
        public const string EmailAlreadyExists = "EmailAlreadyExists";
        public const int StandardBySerial90 = 90;
    }
}
