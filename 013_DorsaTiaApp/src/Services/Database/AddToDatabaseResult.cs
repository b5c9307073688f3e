namespace DorsaTia.App.Services.Database;

/// <summary>
/// Result of a checked add to the database.
/// </summary>
public enum AddToDatabaseResult
{
    /// <summary>
    /// Added has value zero, so an unset result reads as a success.
    /// </summary>
    Added,
    Updated,
    SkippedDuplicate,
    Failed
}
