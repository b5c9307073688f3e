/*
 * Identifies one stored item by its GpxItemType and integer Id, both set by the constructor.
 */
using DorsaTia.Contracts;

namespace DorsaTia.Messages
{
    public class SelectDatabaseItemMessage
    {
        public GpxItemType ItemType { get; set; }
        public int Id { get; set; }
        public SelectDatabaseItemMessage(GpxItemType itemType, int id) 
        { 
            ItemType = itemType;
            Id = id;
        }
    }
}
