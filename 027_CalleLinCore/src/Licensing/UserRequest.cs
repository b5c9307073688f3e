namespace CalleLin.Core.Licensing;

/// <summary>
/// User-Verwaltungs-Request (nutzt die Cloud-Funktion `/api/user/`).
///
/// Aktionen (numerisch; vom Backend ausgewertet):
///   0 = undefined, 1 = Read, 2 = Check, 3 = Add, 4 = Delete,
///   5 = UpdateUserName, 6 = UpdateEmail, 7 = UpdatePassword, 8 = CheckUserData.
/// </summary>
public class UserRequest
{
    /// <summary>
    /// The numeric values listed above are the member order; keep it when adding actions.
    /// </summary>
    public enum ActionEnum { Undefined, Read, Check, Add, Delete, UpdateUserName, UpdateEmail, UpdatePassword, CheckUserData }

    public ActionEnum Action { get; set; }
    public UserInfo? UserInfo { get; set; }
}
