/*
 * Kind of cloud search; Undefined is 0, so an unset value means undefined.
 */
namespace DorsaTia.Core.Contracts
{
    /// <summary>Suchtyp der Cloud-Suche.</summary>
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
