/*
 * Keeps one shared colour palette in a static list, saves it as indented JSON in the file named by
 * PathHelper, and picks colours for new tracks and routes. The list is built lazily with 32
 * defaults. CreateColorPalette either seeds the file from the list or loads the file into it.
 * WriteColorPalette replaces the file and reads it back. ResetColorPalette drops the list so the
 * defaults are rebuilt and written. Loading refills the same list instance, so anyone holding a
 * reference sees the new colours. File errors are traced as "Error" and not rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class ColorHelper
    {
        /// <summary>
        /// Backing field for the shared palette. While it is null, the next read of ColorPalette
        /// builds the defaults, and ResetColorPalette relies on that.
        /// </summary>
        private static List<Color> colorPalette;
        public static List<Color> ColorPalette
        {
            get
            {
                if (colorPalette == null)
                {
                    colorPalette = new List<Color>
                    {
                        Color.FromRgb(255, 0, 0),
                        Color.FromRgb(255, 0, 255),
                        Color.FromRgb(0, 0, 255),
                        Color.FromRgb(0, 190, 190),
                        Color.FromRgb(0, 220, 000),
                        Color.FromRgb(255, 140, 000),
                        Color.FromRgb(235,  3, 134),
                        Color.FromRgb( 45, 71, 149),
                        Color.FromRgb( 20, 155, 210),
                        Color.FromRgb(183, 29, 39),
                        Color.FromRgb(174,  30, 115),
                        Color.FromRgb(6, 144, 207),
                        Color.FromRgb(186, 40, 41),
                        Color.FromRgb(193, 16, 102),
                        Color.FromRgb(4, 79, 141),
                        Color.FromRgb(124, 25, 40),
                        Color.FromRgb(235, 78, 151),
                        Color.FromRgb(38, 37, 86),
                        Color.FromRgb(93, 137, 192),
                        Color.FromRgb(211, 78, 45),
                        Color.FromRgb(241, 143, 183),
                        Color.FromRgb(125, 126, 178),
                        Color.FromRgb(106, 205, 140),
                        Color.FromRgb(234, 180, 70),
                        Color.FromRgb(88, 37, 94),
                        Color.FromRgb(26, 36, 84),
                        Color.FromRgb(136, 215, 142),
                        Color.FromRgb(153, 217,  18),
                        Color.FromRgb(53, 152, 190),
                        Color.FromRgb(128, 44, 194),
                        Color.FromRgb(169, 220, 32),
                        Color.FromRgb(32, 180, 85)
                    };
                }

                // Every caller gets the same list instance, so edits made by a caller or by
                // ReadColorPalette reach all users of the palette.
                return colorPalette;
            }
        }

        public static void ResetColorPalette()
        {
            try
            {
                string colorPaletteFilename = PathHelper.GetColorPaletteFilename();
                if (!System.IO.File.Exists(colorPaletteFilename))
                {
                    System.IO.File.Delete(colorPaletteFilename);
                }

                // With the field cleared, the getter used on the next line rebuilds the 32
                // defaults. Those are written to the file and then read back into the new list.
                colorPalette = null;

                WriteColorPalette(ColorPalette);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorHelper.ResetColorPalette failed: {ex}", "Error");
            }
        }

        public static void CreateColorPalette()
        {
            try
            {
                string colorPaletteFilename = PathHelper.GetColorPaletteFilename();
                // A missing file is seeded from whatever the palette holds now, which is the 32
                // defaults on a first run. An existing file wins and replaces the in-memory
                // colours.
                if (!System.IO.File.Exists(colorPaletteFilename))
                {
                    string colorPaletteContent = JsonConvert.SerializeObject(ColorPalette.ToArray(), Formatting.Indented);
                    System.IO.File.WriteAllText(colorPaletteFilename, colorPaletteContent);
                }
                else
                {
                    ReadColorPalette();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorHelper.CreateColorPalette failed: {ex}", "Error");
            }
        }

        public static void WriteColorPalette(List<Color> colorPalette)
        {
            try
            {
                string colorPaletteFilename = PathHelper.GetColorPaletteFilename();
                // The old file is deleted before writing, so the new content replaces it
                // completely.
                if (System.IO.File.Exists(colorPaletteFilename))
                {
                    System.IO.File.Delete(colorPaletteFilename);
                }

                string colorPaletteContent = JsonConvert.SerializeObject(colorPalette.ToArray(), Formatting.Indented);
                System.IO.File.WriteAllText(colorPaletteFilename, colorPaletteContent);

                // Reading the file back copies the passed colours into the shared list, so a
                // caller's list becomes the active palette.
                ReadColorPalette();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorHelper.WriteColorPalette failed: {ex}", "Error");
            }
        }

        private static void ReadColorPalette()
        {
            try
            {
                string colorPaletteFilename = PathHelper.GetColorPaletteFilename();
                if (System.IO.File.Exists(colorPaletteFilename))
                {
                    string content = System.IO.File.ReadAllText(colorPaletteFilename);
                    List<Color> colors = JsonConvert.DeserializeObject<List<Color>>(content);
                    // A file that parses to null or to an empty array leaves the current colours
                    // in place, so loading never empties the palette.
                    if (colors != null && colors.Any())
                    {
                        // Clear followed by AddRange keeps the existing list instance instead of
                        // assigning a new one, so references already handed out stay valid.
                        ColorPalette.Clear();
                        ColorPalette.AddRange(colors);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ColorHelper.ReadColorPalette failed: {ex}", "Error");
            }
        }

        public static Color GetColor(int colorIndex)
        {
            // An index of -1 falls back to the first colour.
            if (colorIndex == -1)
            {
                return ColorPalette[0];
            }
            else
            {
                // Indices past the end wrap around. With 32 colours, index 35 becomes 35 % 32 = 3.
                if (colorIndex >= ColorPalette.Count)
                {
                    colorIndex = colorIndex % ColorPalette.Count;
                }
            }

            return ColorPalette[colorIndex];
        }

        public static Color FromHexString(string hexString)
        {
            // Null or empty input yields a fully transparent colour with all channels zero.
            if (string.IsNullOrEmpty(hexString))
            {
                return Color.FromArgb(0, 0, 0, 0);
            }

            hexString = hexString.Replace("#", "");

            byte[] argbValue = StringToByteArray(hexString);
            // Six hex digits give an opaque RGB colour. Eight digits put alpha first, so
            // "#80FF0000" gives A 128, R 255, G 0, B 0. Any other length throws.
            if (argbValue.Length == 3)
            {
                return Color.FromRgb(argbValue[0], argbValue[1], argbValue[2]);
            }
            else
            if (argbValue.Length == 4)
            {
                return Color.FromArgb(argbValue[0], argbValue[1], argbValue[2], argbValue[3]);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Invalid ColorCode - Example: ConverterParameter=FF0000|00FF00");
            }
        }

        public static string ToHexString(Color? color)
        {
            // Only red, green and blue are written, so alpha is lost. (255,140,0) becomes
            // "#FF8C00", and null gives an empty string.
            if (color.HasValue)
            {
                byte r = color.Value.R;
                byte g = color.Value.G;
                byte b = color.Value.B;

                return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
            }

            return string.Empty;
        }

        private static byte[] StringToByteArray(string hex)
        {
            // Each byte needs two hex digits, so an odd digit count is rejected.
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            // The shift by one halves the length for the byte count, and i << 1 picks the high
            // digit of pair i. "FF8C00" becomes the bytes 255, 140 and 0.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        private static int GetHexVal(char hex)
        {
            int val = hex;
            // Works on ASCII codes. Digits (below 58) subtract 48, uppercase letters subtract 55
            // so 'A' (65) gives 10, and lowercase letters subtract 87 so 'a' (97) gives 10. "8C"
            // is 8 × 16 + (67 − 55) = 140.
            return val - (val < 58 ? 48 : val < 97 ? 55 : 87);
        }

        public static Color GetNewTrackColor(IEnumerable<TrackViewModel> tracks)
        {
            // The sequence is materialised once so the list overload can call Any and Last without
            // enumerating it again.
            return GetNewTrackColor(tracks.ToList());
        }

        public static Color GetNewTrackColor(List<TrackViewModel> tracks)
        {
            // With no tracks, the first palette colour is used.
            if (tracks is null || !tracks.Any())
            {
                return ColorPalette.First();
            }

            // Finds the highest palette index among the tracks' colours. For a colour not in the
            // palette, FirstOrDefault returns the default Color, and its IndexOf is -1 unless the
            // palette holds that value, so such tracks do not raise the maximum.
            int highestIndex = 0;
            List<Color> colorPalette = ColorPalette.ToList();
            foreach (TrackViewModel track in tracks)
            {
                Color color = colorPalette.FirstOrDefault(c => c == track.Color);
                int index = colorPalette.IndexOf(color);
                if (index >= highestIndex)
                {
                    highestIndex = index;
                }
            }

            // Takes the colour after the highest one in use. Tracks coloured with indices 0 and 2
            // give index 3.
            if (highestIndex < ColorPalette.Count - 1)
            {
                return GetColor(highestIndex + 1);
            }

            // When the highest index is the last palette entry, the choice follows the colour of
            // the last track in the list. It takes the entry after that colour and restarts at
            // index 0 when that colour is the last entry or not in the palette, where IndexOf
            // returns -1.
            TrackViewModel firstTrack = tracks.Last();
            int firstIndex = colorPalette.IndexOf(firstTrack.Color);
            if (firstIndex >= ColorPalette.Count - 1)
            {
                firstIndex = -1;
            }

            if (firstIndex < ColorPalette.Count - 1)
            {
                return GetColor(firstIndex + 1);
            }

            return GetColor(0);
        }

        public static Color GetNewRouteColor(IEnumerable<RouteViewModel> routes)
        {
            // The sequence is materialised once so the list overload can call Any and Last on it.
            return GetNewRouteColor(routes.ToList());
        }

        public static Color GetNewRouteColor(List<RouteViewModel> routes)
        {
            if (routes is null || !routes.Any())
            {
                return ColorPalette.First();
            }

            // Routes follow the same rules as tracks: next colour after the highest palette index
            // in use, with colours outside the palette ignored.
            int highestIndex = 0;
            List<Color> colorPalette = ColorPalette.ToList();
            foreach (RouteViewModel route in routes)
            {
                Color color = colorPalette.FirstOrDefault(c => c == route.Color);
                int index = colorPalette.IndexOf(color);
                if (index >= highestIndex)
                {
                    highestIndex = index;
                }
            }

            if (highestIndex < ColorPalette.Count - 1)
            {
                return GetColor(highestIndex + 1);
            }

            // Once the last palette entry is in use, the colour after the last route's colour is
            // taken, wrapping to index 0 as for tracks.
            RouteViewModel firstRoute = routes.Last();
            int firstIndex = colorPalette.IndexOf(firstRoute.Color);
            if (firstIndex >= ColorPalette.Count - 1)
            {
                firstIndex = -1;
            }

            if (firstIndex < ColorPalette.Count - 1)
            {
                return GetColor(firstIndex + 1);
            }

            return GetColor(0);
        }
    }
}
