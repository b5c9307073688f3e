namespace DorsaTia.App.Services.Database;

/// <summary>
/// Behavior when adding to the database is triggered.
/// </summary>
public enum AddItemToDatabaseAction
{
    /// <summary>
    /// Undefined comes first so a default value stays apart from a real action.
    /// </summary>
    Undefined,
    Insert,
    InsertAsNewElement,
    Replace,
    Ignore
}
