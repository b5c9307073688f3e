namespace DorsaTia.ViewModels;

/// <summary>
/// What an offline map region row needs from the list that holds it (OfflineMapsViewModel):
/// the active region, activation and deletion, and the notice that the installed maps changed.
/// </summary>
public interface IOfflineMapsHost
{
    string ActiveRegionId { get; }

    void ActivateRegion(string regionId);

    void DeleteRegion(string regionId, string displayName);

    void OnMapsChanged();

    void TryActivateAfterDownload(string regionId);
}
