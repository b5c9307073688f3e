/*
 * Reply to a UserRequest carrying info or error text and the resulting UserInfo.
 */
using System;

namespace DorsaTia.Contracts
{
    public class UserResponse
    {
        public string InfoText { get; set; }
        public bool HasInfoText => !String.IsNullOrEmpty(InfoText);
        public string Error { get; set; }
        public bool HasError => !String.IsNullOrEmpty(Error);

        public UserInfo UserInfo { get; set; }
    }
}
