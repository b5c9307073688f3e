/*
 * Maps a speed to a color band and a band index through a static table of eight inclusive ranges.
 * Each lookup scans the table in order and takes the first range that contains the value. Unlike
 * the elevation mapping, the index lookup always uses this fixed table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DorsaTia.ViewModels;

namespace DorsaTia.Mapper
{
    public class SpeedToColorMapping
    {
        public int Index { get; }
        public double MinSpeed { get; }
        public double MaxSpeed { get; }
        public System.Windows.Media.Color Color { get; }

        public SpeedToColorMapping(int index, double minSpeed, double maxSpeed, string colorCodeHex)
        {
            Index = index;
            MinSpeed = minSpeed;
            MaxSpeed = maxSpeed;

            Color = (Color)ColorConverter.ConvertFromString(colorCodeHex);
        }

        public static Color GetColorFromSpeed(double speed, string colorDefaultHex)
        {
            // Shared edges go to the lower band, so 30.0 matches index 1 (10 to 30); a negative
            // speed matches nothing and gets the parsed default color instead.
            SpeedToColorMapping elevationToColorMappings = SpeedToColorMap.FirstOrDefault(i => i.MinSpeed <= speed && i.MaxSpeed >= speed);

            if (elevationToColorMappings != null)
            {
                return elevationToColorMappings.Color;
            }

            return (Color)ColorConverter.ConvertFromString(colorDefaultHex);
        }

        public static int GetSpeedRangeIndex(double speed)
        {
            SpeedToColorMapping elevationToColorMappings = SpeedToColorMap.FirstOrDefault(i => i.MinSpeed <= speed && i.MaxSpeed >= speed);

            if (elevationToColorMappings != null)
            {
                return elevationToColorMappings.Index;
            }

            // A speed outside every band, such as a negative one, reports index 0, the same as the
            // slowest band.
            return 0;
        }

        /// <summary>
        /// Index equals list position, and the last band caps the table at 1000000.
        /// </summary>
        public static List<SpeedToColorMapping> SpeedToColorMap = new List<SpeedToColorMapping>
        {
            new SpeedToColorMapping(0, 0.0, 10.0, "#008000"),
            new SpeedToColorMapping(1, 10.0, 30.0, "#00A000"),
            new SpeedToColorMapping(2, 30.0, 50.0, "#0000A0"),
            new SpeedToColorMapping(3, 50.0, 80.0, "#0000F0"),
            new SpeedToColorMapping(4, 80.0, 100.0, "#A00000"),
            new SpeedToColorMapping(5, 100.0, 130.0, "#F00000"),
            new SpeedToColorMapping(6, 130.0, 150.0, "#C000C0"),
            new SpeedToColorMapping(7, 150.0, 1000000.0, "#FF00FF"),
        };
        
        public static System.Windows.Media.Color GetColorFromRangeIndex(int rangeIndex)
        {
            // An unknown index returns transparent black, meaning every channel including alpha is
            // 0.
            SpeedToColorMapping elevationToColorMappings = SpeedToColorMap.FirstOrDefault(i => i.Index == rangeIndex);

            if (elevationToColorMappings != null)
            {
                return elevationToColorMappings.Color;
            }
            
            return System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
        }
    }
}
