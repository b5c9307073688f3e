/*
 * Parses and formats colours as "#RRGGBB" hex strings. Alpha is neither read nor written, so
 * parsed colours come out fully opaque.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace DorsaTia.Controls.Helpers
{
	public static class ColorHelper
	{
		// hex : #RRGGBB
		public static Color FromHexString(string hexValue)
		{
			// Only a length of exactly 7 is accepted, and the first character is skipped without
			// checking. For example, "#FF8000" gives R=255, G=128, B=0. Non-hex digits make
			// byte.Parse throw.
			if ( hexValue.Length == 7 )
			{
				string sR = hexValue.Substring( 1, 2 );
				string sG = hexValue.Substring( 3, 2 );
				string sB = hexValue.Substring( 5, 2 );
				return Color.FromRgb( byte.Parse( sR, NumberStyles.HexNumber, CultureInfo.InvariantCulture ),
					byte.Parse( sG, NumberStyles.HexNumber, CultureInfo.InvariantCulture ),
					byte.Parse( sB, NumberStyles.HexNumber, CultureInfo.InvariantCulture ) );
			}

			else
			{
				throw new ArgumentException( "Unsupported color format.", nameof(hexValue) );
			}
		}

		// hex : #RRGGBB
		public static string ToHexString(Color? color)
		{
			if ( color.HasValue )
			{
				byte r = color.Value.R;
				byte g = color.Value.G;
				byte b = color.Value.B;

				// "X2" gives two uppercase digits, so R=5 becomes "05" and the length stays 7.
				return "#" + r.ToString( "X2" ) + g.ToString( "X2" ) + b.ToString( "X2" );
			}

			// A null colour gives an empty string, which FromHexString rejects.
			return string.Empty;
		}
	}
}
