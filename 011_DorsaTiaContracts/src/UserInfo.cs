/*
 * User account data exchanged in user, license and usage requests, with a validity check and a
 * parsed creation time.
 */
using System;

namespace DorsaTia.Contracts
{
    public class UserInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string PWH { get; set; }
        public string License { get; set; }
        public string CreatedAt { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Password is not part of this check; only Name, Email and PWH must be non-empty.
        /// </summary>
        public bool IsValid => !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Email) && !String.IsNullOrEmpty(PWH);

        public DateTime? CreatedAtDateTime
        {
            get
            {
                // TryParse fails on null, empty or unreadable text, so those cases give null
                // instead of an exception.
                if (DateTime.TryParse(this.CreatedAt, out DateTime createdAt))
                {
                    return createdAt;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
