/*
 * Groups minimum, maximum and average elevation with total elevation gain and loss, all as plain
 * settable values.
 */
namespace DorsaTia.Models
{
    public class ElevationFigures
    {
        public double MinElevation { get; set; }

        public double MaxElevation { get; set; }

        public double AvgElevation { get; set; }

        public double ElevationGain { get; set; }

        public double ElevationLoss { get; set; }

    }
}
