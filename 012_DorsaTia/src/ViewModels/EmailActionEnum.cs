namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The e-mail requests the licence utility can send (LicenseUtilityEmailCredentialsViewModel).
    /// </summary>
    public enum EmailActionEnum
    {
        EmailCredentialsByEmailAddress,
        EmailCredentialsByLicenseKey,
        EmailForgotEmailAddress,
        EmailResetPassword
    }
}
