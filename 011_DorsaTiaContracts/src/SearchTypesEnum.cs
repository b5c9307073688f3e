/*
 * Search modes; Undefined, the zero value, makes SearchParameters invalid.
 */
namespace DorsaTia.Contracts
{
    public enum SearchTypesEnum
    {
        Undefined,
        Name,
        HashTag,
        SharingToken,
        UserName,
        CombinedSearch,
    }
}
