/*
 * Formats a WPF Color as a six-digit uppercase hex string "#RRGGBB"; the alpha channel is left
 * out.
 */
using System.Windows.Media;

namespace DorsaTia.Extensions
{
    public static class ColorExtensions
    {
        public static string GetHexString(this Color color)
        {
            char[] hexDigits = {
                '0', '1', '2', '3', '4', '5', '6', '7',
                '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

            byte[] bytes = { color.R , color.G , color.B };

            var chars = new char[bytes.Length * 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                // The high nibble comes first: R = 200 gives 200 >> 4 = 12 ('C') and 200 & 0xF = 8
                // ('8'), so "C8".
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }

            return "#" + new string(chars);
        }
    }
}
