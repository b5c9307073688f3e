/*
 * License request: Action picks the license operation, and Culture, UserInfo and LicenseInfo carry
 * its inputs.
 */
using System;

namespace DorsaTia.Contracts
{
    public class LicenseRequest
    {
        public enum ActionEnum
        {
            Undefined,
            Check,
            Add,
            Delete,
            Update,
            Invalidate,
            Activate,
            Login,
            Restore,
            CheckV7,
            Credentials,
            RegistrationDate,
        }

        public ActionEnum Action { get; set; }
        public string Culture { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
    }
}
