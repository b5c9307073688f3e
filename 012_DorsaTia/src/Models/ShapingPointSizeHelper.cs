/*
 * Steps a shaping point size to the next one in the cycle Off, Small, Standard and back to Off;
 * any other value throws NotSupportedException.
 */
namespace DorsaTia.Models
{
    using System;

    public class ShapingPointSizeHelper
    {
        public static ShapingPointSizeEnum Next(ShapingPointSizeEnum shapingPointSize)
        {
            switch (shapingPointSize)
            {
                case ShapingPointSizeEnum.Off: return ShapingPointSizeEnum.Small;
                case ShapingPointSizeEnum.Small: return ShapingPointSizeEnum.Standard;
                case ShapingPointSizeEnum.Standard: return ShapingPointSizeEnum.Off;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
