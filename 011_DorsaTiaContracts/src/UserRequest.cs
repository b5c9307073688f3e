/*
 * User request: Action picks the account operation to apply to UserInfo; it defaults to Undefined.
 */
using System;

namespace DorsaTia.Contracts
{
    public class UserRequest
    {
        public enum ActionEnum
        {
            Undefined,
            Read,
            Check,
            Add,
            Delete,
            UpdateUserName,
            UpdateEmail,
            UpdatePassword,
            CheckUserData
        }

        public ActionEnum Action { get; set; }
        public UserInfo UserInfo { get; set; }
    }
}
