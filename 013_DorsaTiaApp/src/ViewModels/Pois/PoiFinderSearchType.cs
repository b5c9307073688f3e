namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// Search mode of <see cref="FindPoisAlongRouteViewModel"/>, the value of its SearchTypeIndex
/// (stored in the settings): by POI type and category, or by hash tag.
/// </summary>
public enum PoiFinderSearchType
{
    TypeAndCategory,
    HashTag
}
