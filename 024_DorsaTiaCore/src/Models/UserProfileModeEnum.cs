/*
 * Profile levels 1 to 3; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum UserProfileModeEnum
    {
        Undefined = 0,
        Beginner = 1,
        Advanced = 2,
        Expert = 3
    }
}
