namespace DorsaTia.Core.Helpers;

/// <summary>
/// Was oben im Tooltip eines Tourenpunkts steht: die Art des Punkts und
/// die Position im Track.
/// </summary>
public static class RoutenPunktInfoText
{
	public const string ModusAuto = "AUTO";
	public const string ModusManuell = "ON";

	public const string ModusAus = "OFF";

	public static string? PunktTyp(string? modus, bool hatPause, bool? istShapingPunkt, bool? istViaPunkt, string? textShapingPunkt, string? textViaPunkt)
	{
		// Null mode counts as AUTO, and case and spaces are ignored.
		string wert = (modus ?? ModusAuto).Trim().ToUpperInvariant();

		// In AUTO a pause makes the point a via point, and otherwise a shaping point.
		if (wert == ModusAuto) return hatPause ? textViaPunkt : textShapingPunkt;
		// In ON the stored flags decide, and shaping is checked first; neither flag yields no
		// type.
		if (wert == ModusManuell) return istShapingPunkt == true ? textShapingPunkt : istViaPunkt == true? textViaPunkt : null;

		// OFF and unknown modes give no type.
		return null;
	}

	/// <summary>
	/// Die Infozeile zu einem Punkt: der erste Punkt der Reihenfolge, der
	/// letzte, ein normaler der dazwischen.
	/// </summary>
	public static string Zusammensetzen(bool istErsterPunkt, bool istLetzterPunkt, string? punktTyp, string? pause, string? distanz, string textBeginnDerRoute, string textEndeDerRoute)
	{
		punktTyp = Leer(punktTyp);
		pause = Leer(pause);
		distanz = Leer(distanz);

		// The first point shows no distance, only the start text and any pause.
		if (istErsterPunkt) return pause is null ? textBeginnDerRoute : $"{textBeginnDerRoute} - {pause}";

		if (istLetzterPunkt)
		{
			string ende = pause is null ? textEndeDerRoute : $"{textEndeDerRoute} - {pause}";
			return distanz is null ? ende : $"{ende} - {distanz}";
		}

		// An untyped middle point shows only its distance, or nothing.
		if (punktTyp is null) return distanz ?? string.Empty;

		string mitte = pause is null ? punktTyp : $"{punktTyp} - {pause}";
		return distanz is null ? mitte : $"{mitte} - {distanz}";
	}

	/// <summary>
	/// Whitespace-only parts count as missing, so no empty segments are joined with dashes.
	/// </summary>
	private static string? Leer(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;
}
