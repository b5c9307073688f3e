/*
 * Pairs a cache item type value with its display name.
 */
namespace DorsaTia.Models
{
    public class CacheItemType
    {
        public CacheItemTypeEnum Type { get; set; }
        
        public string Name { get; set; }
    }
}
