namespace DorsaTia.App.Services;

/// <summary>
/// How much of the program's function range is visible.
/// </summary>
public enum UserProfileMode
{
    /// <summary>
    /// Undefined comes first so a default value stays apart from a real profile choice.
    /// </summary>
    Undefined,
    Beginner,
    Advanced,
    Expert
}
