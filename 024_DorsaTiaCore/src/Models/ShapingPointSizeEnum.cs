/*
 * Off is 0, so an unset size reads as Off.
 */
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    public enum ShapingPointSizeEnum
    {
        Off,
        Small,
        Standard
    }
}
