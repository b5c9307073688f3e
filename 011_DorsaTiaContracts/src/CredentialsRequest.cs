/*
 * Request for credential operations: a check, sending credentials by email, or a password or email
 * reset. An unset Action is Undefined, because that member is the enum's zero value.
 */
using System;

namespace DorsaTia.Contracts
{
    public class CredentialsRequest
    {
        public enum ActionEnum
        {
            Undefined,
            Check,
            EmailCredentials,
            ResetPassword,
            ResetEmail,
        }

        public ActionEnum Action { get; set; }
        public string LICH { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PWH { get; set; }
        public string Culture { get; set; }
    }
}
