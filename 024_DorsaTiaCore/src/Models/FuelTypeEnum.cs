/*
 * Fuel kinds numbered 1 to 5, with Undefined as zero.
 */
namespace DorsaTia.Core.Models
{
    public enum FuelTypeEnum
    {
        Undefined = 0,
        Gasoline = 1,
        Diesel = 2,
        Propane = 3,
        Hybrid = 4,
        Electric = 5
    }
}
