namespace DorsaTia.Models
{
    /// <summary>
    /// Entity types of a location search result.
    /// </summary>
    public enum BingMapSearchResultEntityType
    {
        Address,
        PopulatedPlace,
        Name
    }
}
