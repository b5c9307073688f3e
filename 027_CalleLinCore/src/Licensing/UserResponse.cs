/*
 * Holds the deserialized reply of PostUserAsync. HasError and HasInfoText treat null and empty
 * text as absent.
 */
namespace CalleLin.Core.Licensing;

/// <summary>
/// Standard-Response der `/api/user/`-Funktion.
/// </summary>
public class UserResponse
{
    public string? InfoText { get; set; }
    public string? Error { get; set; }
    public UserInfo? UserInfo { get; set; }

    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool HasInfoText => !string.IsNullOrEmpty(InfoText);
}
