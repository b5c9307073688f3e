/*
 * Turns a bearing difference between 0 and 180 into a multiplier that falls from 1.00 to 0.01
 * across eighteen bands, each ten units wide. GetDecelerationFactor rejects values outside that
 * range. It then scans the bands in order and returns the factor of the first band whose bounds
 * contain the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Models
{
    public static class BearingDeltaToDecelerationMap
    {
        /// <summary>
        /// One band in the table. The lookup treats both BearingDeltaL and BearingDeltaR as
        /// inclusive bounds.
        /// </summary>
        public class BearingDeltaToDeceleration
        {
            public double BearingDeltaL { get; }
            public double BearingDeltaR { get; }
            public double Deceleration { get; }

            public BearingDeltaToDeceleration(double bearingDeltaL, double bearingDeltaR, double deceleration)
            {
                BearingDeltaL = bearingDeltaL;
                BearingDeltaR = bearingDeltaR;
                Deceleration = deceleration;
            }
        }

        /// <summary>
        /// Bands must stay ascending and contiguous. Neighbouring bands share a bound and the
        /// earlier band wins, so 10 yields 1.00 rather than 0.99, and 180 yields 0.01.
        /// </summary>
        private static List<BearingDeltaToDeceleration> map = new List<BearingDeltaToDeceleration>()
        {
            new BearingDeltaToDeceleration(0, 10, 1.00),
            new BearingDeltaToDeceleration(10, 20, 0.99),
            new BearingDeltaToDeceleration(20, 30, 0.98),
            new BearingDeltaToDeceleration(30, 40, 0.94),
            new BearingDeltaToDeceleration(40, 50, 0.90),
            new BearingDeltaToDeceleration(50, 60, 0.85),
            new BearingDeltaToDeceleration(60, 70, 0.80),
            new BearingDeltaToDeceleration(70, 80, 0.75),
            new BearingDeltaToDeceleration(80, 90, 0.70),
            new BearingDeltaToDeceleration(90, 100, 0.60),
            new BearingDeltaToDeceleration(100, 110, 0.50),
            new BearingDeltaToDeceleration(110, 120, 0.40),
            new BearingDeltaToDeceleration(120, 130, 0.35),
            new BearingDeltaToDeceleration(130, 140, 0.30),
            new BearingDeltaToDeceleration(140, 150, 0.20),
            new BearingDeltaToDeceleration(150, 160, 0.10),
            new BearingDeltaToDeceleration(160, 170, 0.05),
            new BearingDeltaToDeceleration(170, 180, 0.01)
        };

        public static double GetDecelerationFactor(double bearingDelta)
        {
            // Without this check, a value past either end would match no band and First would
            // throw InvalidOperationException instead.
            if (bearingDelta < 0 || bearingDelta > 180)
            {
                throw new ArgumentOutOfRangeException("bearingDelta");
            }

            // Example: 45 falls inside the 40–50 band and returns 0.90.
            var deceleration = map.First(b => b.BearingDeltaL <= bearingDelta && b.BearingDeltaR >= bearingDelta);
            return deceleration.Deceleration;
        }
    }
}
