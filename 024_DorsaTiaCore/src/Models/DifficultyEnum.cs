/*
 * Unknown is 0, so an unset value reads as Unknown; Beginner (1) through Pro (5) follow.
 */
namespace DorsaTia.Core.Models
{
    public enum DifficultyEnum
    {
        Unknown,
        Beginner,
        Easy,
        Medium,
        Advanced,
        Pro
    }
}
