using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public partial class CockpitViewModel
    {
        /// <summary>
        /// Shows the values of the current track point while a track video is rendered: the
        /// distance so far, the point's speed and elevation. A missing or invalid speed or
        /// elevation leaves the previous value on display.
        /// </summary>
        public void UpdateValues(double totalDistance, double? speed, double? elevation)
        {
            Distance = totalDistance;

            if (speed.HasValue && speed.Value.IsValid() && speed.Value >= 0)
            {
                if (Settings.Default.CurrentDistanceUnit == 0)
                {
                    TempoDisplayText = string.Format("{0} km/h", (int)speed.Value);
                    Tempo = (int)speed.Value;
                }
                else
                {
                    TempoDisplayText = string.Format("{0} mi/h", speed.Value.ToMiles(GpxDistanceUnit.Miles));
                    Tempo = (int)speed.Value.ToMiles(GpxDistanceUnit.Miles);
                }
            }

            if (elevation.HasValue && elevation.Value.IsValid())
            {
                ElevationDisplayText = string.Format("{0} m", (int)elevation.Value);
                Elevation = (int)elevation.Value;
            }
        }
    }
}
