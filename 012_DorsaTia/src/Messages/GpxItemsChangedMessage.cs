/*
 * Carries one GpxItemType value, supplied by the constructor and settable later.
 */
using DorsaTia.Contracts;

namespace DorsaTia.Messages
{
    public class GpxItemsChangedMessage
    {
        public GpxItemType ItemType { get; set; }
        public GpxItemsChangedMessage(GpxItemType itemType)
        {
            ItemType = itemType;
        }
    }
}
