/*
 * Pick and parse route-point colours. A colour the user set is used only if it passes the strict
 * six-digit pattern. Otherwise the route's base colour is tried through the more lenient TryParse.
 * The indexed RouteColorPalette entry is the last resort.
 */
using System.Text.RegularExpressions;

namespace DorsaTia.Core.Helpers;

public static class RoutenpunktFarbe
{
	public const string StandardFlaeche = "#1F3552";

	/// <summary>
	/// The first entry has no hex value and stands for "use the default colouring".
	/// </summary>
	public static readonly IReadOnlyList<(string Hex, string Anzeige)> Palette =
	[
		((string?)null, "Standard"),
		("#E74C3C", "#E74C3C"), // Rot
		("#F39C12", "#F39C12"), // Orange
		("#F1C40F", "#F1C40F"), // Gelb
		("#2ECC71", "#2ECC71"), // Grün
		("#1ABC9C", "#1ABC9C"), // Türkis
		("#3498DB", "#3498DB"), // Blau
		("#9B59B6", "#9B59B6"), // Lila
		("#E91E63", "#E91E63")  // Pink
	];

	private static readonly Regex HexMuster = new("^#[0-9A-Fa-f]{6}$", RegexOptions.Compiled);

	/// <summary>
	/// Stricter than TryParse: no surrounding spaces and no alpha part, so "#801F3552" fails here.
	/// </summary>
	public static bool IstGueltig(string? hex) => !string.IsNullOrEmpty(hex) && HexMuster.IsMatch(hex!);

	public static (byte R, byte G, byte B) Anzeigefarbe(bool eigeneFarbenAn, string? eigeneFarbeHex, string? routenGrundfarbeHex, int index)
	{
		if (eigeneFarbenAn)
		{
			if (IstGueltig(eigeneFarbeHex) && TryParse(eigeneFarbeHex!, out var selbst)) return selbst;
			// This is reached both when no own colour is set and when it is malformed.
			if (TryParse(routenGrundfarbeHex, out var grund)) return grund;
		}

		return RouteColorPalette.GetColor(index);
	}

	public static bool TryParse(string? hex, out (byte R, byte G, byte B) rgb)
	{
		rgb = default;
		if (string.IsNullOrWhiteSpace(hex)) return false;

		string text = hex!.Trim();
		if (!text.StartsWith('#')) return false;
		text = text[1..];
		// Eight digits are read as AARRGGBB and the alpha is dropped, so "#801F3552" gives (31,
		// 53, 82).
		if (text.Length == 8) text = text[2..]; // vorangestellter Alpha-Anteil
		if (text.Length != 6) return false;

		foreach (char c in text)
		{
			if (!Uri.IsHexDigit(c)) return false;
		}

		rgb = (
			Convert.ToByte(text[..2], 16),
			Convert.ToByte(text.Substring(2, 2), 16),
			Convert.ToByte(text.Substring(4, 2), 16)
		);
		return true;
	}
}
