/*
 * Values are the odd numbers 9 to 17, rising by two per quality step.
 */
namespace DorsaTia.Core.Models
{
    public enum OfflineMapQualityEnum
    {
        Low = 9,
        Medium = 11,
        High = 13,
        Higher = 15,
        SuperHigh = 17
    }
}
