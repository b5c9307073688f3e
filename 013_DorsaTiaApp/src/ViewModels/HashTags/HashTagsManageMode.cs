namespace DorsaTia.App.ViewModels.HashTags;

/// <summary>
/// What the hash tag manager works on: the database items, the loaded items or a smart folder.
/// </summary>
public enum HashTagsManageMode
{
    Database,
    LoadedItems,
    SmartFolder
}
