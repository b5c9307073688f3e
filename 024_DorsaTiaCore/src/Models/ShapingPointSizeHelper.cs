/*
 * Cycles the shaping point size from Off to Small to Standard and back to Off, one step per call
 * to Next. Any other value throws NotSupportedException.
 */
using System;

namespace DorsaTia.Core.Models
{
    public class ShapingPointSizeHelper
    {
        public static ShapingPointSizeEnum Next(ShapingPointSizeEnum shapingPointSize)
        {
            switch (shapingPointSize)
            {
                case ShapingPointSizeEnum.Off:
                    return ShapingPointSizeEnum.Small;

                case ShapingPointSizeEnum.Small:
                    return ShapingPointSizeEnum.Standard;

                case ShapingPointSizeEnum.Standard:
                    return ShapingPointSizeEnum.Off;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
