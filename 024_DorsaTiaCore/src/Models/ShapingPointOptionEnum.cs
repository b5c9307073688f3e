/*
 * Disabled is 0, so an unset option reads as Disabled.
 */
namespace DorsaTia.Core.Models
{
    public enum ShapingPointOptionEnum
    {
        Disabled = 0,
        Auto = 1,
        Manual = 2
    }
}
