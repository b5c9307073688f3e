namespace DorsaTia
{
    /// <summary>
    /// What happens with a POI the user adds.
    /// </summary>
    public enum AddPOIAction
    {
        AddToCache,
        AddToDatabaseAndPOIList,
        EditBeforeAdding,
        ImportPOI
    }
}
