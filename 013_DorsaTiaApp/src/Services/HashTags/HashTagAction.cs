namespace DorsaTia.App.Services.HashTags;

/// <summary>
/// Action requested by the hashtag sidebar.
/// </summary>
public enum HashTagAction
{
    /// <summary>
    /// Modify has value zero, so an unset action reads as modify.
    /// </summary>
    Modify,
    Rename,
    Delete
}
