using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorsaTia.Core.Helpers;

/// <summary>
/// Verwaltet die 32er-Farbpalette, die alle Routenpunkte über
/// <see cref="GetColorHex"/>/<see cref="GetNextColorHex"/> beziehen.
/// <see cref="Colors"/> ist mit <c>SetColors()</c>/<c>ResetToDefaults()</c> zur
/// Laufzeit austauschbar.
/// </summary>
public static class RouteColorPalette
{
	/// <summary>
	/// This array is never handed out; Colors and every reset take a clone, so changes to the
	/// palette cannot touch the defaults.
	/// </summary>
	private static readonly (byte r, byte g, byte b)[] Defaults =
	[
		(255,   0,   0),
		(255,   0, 255),
		(  0,   0, 255),
		(  0, 190, 190),
		(  0, 220,   0),
		(255, 140,   0),
		(235,   3, 134),
		( 45,  71, 149),
		( 20, 155, 210),
		(183,  29,  39),
		(174,  30, 115),
		(  6, 144, 207),
		(186,  40,  41),
		(193,  16, 102),
		(  4,  79, 141),
		(124,  25,  40),
		(235,  78, 151),
		( 38,  37,  86),
		( 93, 137, 192),
		(211,  78,  45),
		(241, 143, 183),
		(125, 126, 178),
		(106, 205, 140),
		(234, 180,  70),
		( 88,  37,  94),
		( 26,  36,  84),
		(136, 215, 142),
		(153, 217,  18),
		( 53, 152, 190),
		(128,  44, 194),
		(169, 220,  32),
		( 32, 180,  85),
	];

	/// <summary>Gibt die Farbe anhand des Parameters der Routennummer zurück.</summary>
	public static (byte r, byte g, byte b) GetColor( int index ) => Colors[ index % Colors.Length ];

	/// <summary>Gibt die Farbe eines Routenpunktes als Hex-String zurück.</summary>
	public static string GetColorHex( int index ) => ToHex( GetColor( index ) );

	/// <summary>Konvertiert die übergebene Farbe in einen Hex-String.</summary>
	public static string ToHex( (byte r, byte g, byte b) c )
		=> $"#{255:X2}{c.r:X2}{c.g:X2}{c.b:X2}";

	/// <summary>Sucht eine Farbe per RGB-Hexwert in der aktuellen Palette.</summary>
	public static int IndexOfHex( string hex )
	{
		// Null is returned for invalid input, so it reports -1 just like an unknown colour.
		string? zielRgb = NormalizeRgb( hex );
		if( zielRgb == null )
			return -1;

		for( int i = 0; i < Colors.Length; i++ )
		{
			if( string.Equals( ToRgbHex( Colors[ i ] ), zielRgb, StringComparison.Ordinal ) )
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Ermittelt die nächste Farbe als Hexwert, nachdem die übergebene Liste
	/// an Farben schon verwendet wurde.
	/// </summary>
	/// <param name="usedColorHexes">
	/// Liste der schon verwendeten Farben; darf leer oder null sein.
	/// In der Regel kommt diese von den ausgewählten Routenpunkten.
	/// </param>
	/// <returns>
	/// Die Farbe nach dem höchsten schon verwendeten Paletteneintrag,
	/// oder wenn die Palette ausgereizt ist, die Farbe nach der zuletzt verwendeten.
	/// </returns>
	public static string GetNextColorHex( IEnumerable<string> usedColorHexes )
	{
		// A null sequence is treated as empty, which yields the first colour.
		List<string> usedColors = usedColorHexes?.ToList() ?? [];

		if( usedColors.Count == 0 )
			return ToHex( Colors[ 0 ] );

		// Unknown colours give -1 and never raise the maximum, so a list of only unknown colours
		// still continues with index 1.
		int bestImmediateNext = 0;						// höchsten Index einer Vorgabefarbe finden
		foreach( string farbe in usedColors )
		{
			int index = IndexOfHex( farbe );
			if( index >= bestImmediateNext )
				bestImmediateNext = index;
		}

		// Example with 32 colours: highest used 5 gives colour 6; only when index 31 is in use
		// does it fall back to the last entry.
		if( bestImmediateNext < Colors.Length - 1 )		// noch nicht am Ende der Palette: die nächste Farbe
			return GetColorHex( bestImmediateNext + 1 );

		// An unknown last colour gives -1 and therefore colour 0.
		int letzteIndex = IndexOfHex( usedColors[ usedColors.Count - 1 ] );
		// After the last palette entry it starts again at 0.
		if( letzteIndex >= Colors.Length - 1 )
			letzteIndex = -1;

		if( letzteIndex >= Colors.Length - 1 )					// Liste von Farben zu Ende, also wieder von vorn beginnen
			return GetColorHex( 0 );

		return GetColorHex( letzteIndex + 1 );				// Nächste Farbe wählen
	}

	/// <summary>
	/// Normalisiert Hexwerte wie #FF123456, #123456, 123456 auf RRGGBB in Großbuchstaben für Vergleiche.
	/// </summary>
	private static string? NormalizeRgb( string hex )
	{
		if( string.IsNullOrWhiteSpace( hex ) )
			return null;

		string trimmed = hex.Trim().TrimStart( '#' );
		// Eight digits are read as AARRGGBB, so the alpha pair is dropped.
		if( trimmed.Length == 8 )
			trimmed = trimmed.Substring( 2 );	// für AARRGGBB

		if( trimmed.Length != 6 )
			return null;

		foreach( char c in trimmed )
		{
			if( !Uri.IsHexDigit( c ) )
				return null;
		}

		return trimmed.ToUpperInvariant();
	}

	/// <summary>Schreibt einen Farbtripel als RRGGBB-Hex.</summary>
	private static string ToRgbHex( (byte r, byte g, byte b) c )
		=> $"{c.r:X2}{c.g:X2}{c.b:X2}";

	/// <summary>Austausch der Palette aus anderen Komponenten.</summary>
	public static void SetColors( IReadOnlyList<(byte r, byte g, byte b)> colors )
	{
		// Starting from the defaults keeps the length at 32: a shorter list replaces only the
		// first entries, and extra entries are ignored.
		var arr = (( byte r, byte g, byte b )[])Defaults.Clone();		// damit jeder Wert in der Palette vorhanden ist selbst wenn weniger Farben übergeben wurden
		for( int i = 0; i < arr.Length && i < colors.Count; i++ )
			arr[ i ] = colors[ i ];

		Colors = arr;
	}

	/// <summary>Stellt die Standardpalette wieder her.</summary>
	public static void ResetToDefaults()
	{
		Colors = (( byte r, byte g, byte b )[])Defaults.Clone();
	}

	/// <summary>Serialisiert die aktuelle Palette (Komma-separiert in Semikolonsequenz).</summary>
	public static string Serialize()
		=> string.Join( ";", Colors.Select( c => $"{c.r},{c.g},{c.b}" ) );

	/// <summary>
	/// Liest eine gespeicherte Palette (siehe Serialize). Ungültige Werte werden ignoriert.
	/// Falls die Liste nicht brauchbar ist, bleibt die bisherige Palette.
	/// </summary>
	public static void Load( string serialized )
	{
		if( string.IsNullOrWhiteSpace( serialized ) )
			return;

		var list = new List<(byte r, byte g, byte b)>();
		// Empty pieces from stray ';' are skipped, and triples with values outside 0 to 255 fail
		// TryParse and are dropped.
		foreach( string part in serialized.Split( ';', StringSplitOptions.RemoveEmptyEntries ) )
		{
			string[] n = part.Split( ',' );
			if( n.Length == 3
					&& byte.TryParse( n[ 0 ], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte r )
					&& byte.TryParse( n[ 1 ], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte g )
					&& byte.TryParse( n[ 2 ], NumberStyles.Integer, CultureInfo.InvariantCulture, out byte b ) )
				list.Add( ( r, g, b ) );
		}

		if( list.Count > 0 )
			SetColors( list );
	}

	/// <summary>
	/// The array is replaced on each change and not edited in place, but callers receive the array
	/// itself and could change it.
	/// </summary>
	public static (byte r, byte g, byte b)[] Colors { get; private set; } = (( byte r, byte g, byte b )[])Defaults.Clone();
}
