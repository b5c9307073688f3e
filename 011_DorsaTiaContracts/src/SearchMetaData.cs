/*
 * Country and hashtag lists offered for search; these are public fields, not properties.
 */
namespace DorsaTia.Contracts
{
    public class SearchMetaData
    {
        public CountryMetaData[] Countries;
        public string[] HashTags;
    }
}
