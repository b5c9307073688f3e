/*
 * Detail levels numbered by declaration order, Low (0) up to Max (3).
 */
namespace DorsaTia.Core.Models
{
    public enum AIDescriptionDetailsEnum
    {
        Low,
        Medium,
        High,
        Max
    }
}
