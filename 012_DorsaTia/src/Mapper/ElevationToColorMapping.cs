/*
 * Maps an elevation to a color band and a band index using a static table of eight inclusive
 * ranges. Lookups scan the table in order and take the first range that contains the value, so a
 * shared edge falls to the lower band. The index lookup chooses between this table and the
 * ElevationDeltas list of the current elevation view model, depending on that view model's
 * absolute-mapping flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DorsaTia.ViewModels;

namespace DorsaTia.Mapper
{
    public class ElevationToColorMapping
    {
        public int Index { get; }
        public double MinElevation { get; }
        public double MaxElevation { get;  }
        public System.Windows.Media.Color Color { get; }

        public ElevationToColorMapping(int index, double minElevation, double maxElevation, string colorCodeHex) 
        {
            Index = index;
            MinElevation = minElevation;
            MaxElevation = maxElevation;

            // ColorConverter parses the hex code, and an unparsable code throws here while the
            // static table is being built.
            Color = (Color)ColorConverter.ConvertFromString(colorCodeHex);
        }

        public static Color GetColorFromElevation(double elevation, string colorDefaultHex)
        {
            // Both bounds are inclusive and FirstOrDefault keeps table order, so 250.0 matches
            // index 1 (100 to 250), not index 2; a negative elevation or one above 20000 matches
            // nothing.
            ElevationToColorMapping elevationToColorMappings = ElevationToColorMap.FirstOrDefault(i => i.MinElevation <= elevation && i.MaxElevation >= elevation);

            if (elevationToColorMappings != null)
            {
                return elevationToColorMappings.Color;
            }

            // The fallback hex is parsed on every miss, so it must also be a valid color string.
            return (Color)ColorConverter.ConvertFromString(colorDefaultHex);
        }

        public static int GetElevationRangeIndex(double elevation)
        {
            // Absolute mode uses the fixed table below; otherwise the range comes from
            // ElevationDeltas on the shared view model, so MainViewModel.Current must be set
            // before this is called.
            if (MainViewModel.Current.ElevationInfoViewModel.IsAbsoluteElevationMappingEnabled)
            {
                ElevationToColorMapping elevationToColorMappings = ElevationToColorMap.FirstOrDefault(i => i.MinElevation <= elevation && i.MaxElevation >= elevation);

                if (elevationToColorMappings != null)
                {
                    return elevationToColorMappings.Index;
                }

                // An elevation outside every band reports index 0, the same as the lowest band, so
                // a caller cannot tell a miss from a hit.
                return 0;
            }
            else
            {
                ElevationDeltaItem elevationDeltaItem = MainViewModel.Current.ElevationInfoViewModel.ElevationDeltas.FirstOrDefault(i => i.Lower <= elevation && i.Upper >= elevation);

                if (elevationDeltaItem != null)
                {
                    // The result is the item's position in the list, not a value stored on the
                    // item, so reordering ElevationDeltas changes the returned index.
                    return MainViewModel.Current.ElevationInfoViewModel.ElevationDeltas.IndexOf(elevationDeltaItem);
                }

                return 0;
            }
        }
        
        /// <summary>
        /// Index equals list position from 0 to 7, and neighbouring ranges share their edges; the
        /// field is public and mutable, so any edit changes every lookup above.
        /// </summary>
        public static List<ElevationToColorMapping> ElevationToColorMap = new List<ElevationToColorMapping>
        {
            new ElevationToColorMapping(0, 0.0, 100.0, "#008000"),
            new ElevationToColorMapping(1, 100.0, 250.0, "#00A000"),
            new ElevationToColorMapping(2, 250.0, 500.0, "#0000A0"),
            new ElevationToColorMapping(3, 500.0, 750.0, "#0000F0"),
            new ElevationToColorMapping(4, 750.0, 1000.0, "#A00000"),
            new ElevationToColorMapping(5, 1000.0, 1500.0, "#F00000"),
            new ElevationToColorMapping(6, 1500.0, 2000.0, "#C000C0"),
            new ElevationToColorMapping(7, 2000.0, 20000.0, "#FF00FF")
        };
        
        public static System.Windows.Media.Color GetColorFromRangeIndex(int rangeIndex)
        {
            // This searches by the stored Index, not by list position; an unknown index such as 8
            // or -1 falls through to a color with zero alpha.
            ElevationToColorMapping elevationToColorMappings = ElevationToColorMap.FirstOrDefault(i => i.Index == rangeIndex);

            if (elevationToColorMappings != null)
            {
                return elevationToColorMappings.Color;
            }
            
            return System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
        }
    }
}
