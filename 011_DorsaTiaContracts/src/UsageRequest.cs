/*
 * Reports application start or stop along with the current user and license details.
 */
using System;
namespace DorsaTia.Contracts
{
    public class UsageRequest
    {
        public enum ActionEnum
        {
            Undefined,
            ApplicationStart,
            ApplicationStop,
        }

        public ActionEnum Action { get; set; }
        public UserInfo UserInfo { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
    }
}
