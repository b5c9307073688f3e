/*
 * Classify route points by shaping mode. Every mode string is normalised first, so null, blank or
 * unknown input acts as AUTO and case and spaces do not matter. NaechsterModus cycles the modes.
 * Bestimme turns a mode plus point facts into via, shaping or unset flags with an optional pause.
 */
namespace DorsaTia.Core.Helpers;

public static class ShapingPunktRegel
{
	public const string ModusAuto = "AUTO";

	public const string ModusManuell = "ON";

	public const string ModusAus = "OFF";

	public const int StandardPauseMinuten = 5;

	public const double GummibandPoiUmkreisMeter = 500.0;

	public static bool ShapingEingeschaltet(string? modus) => Normiert(modus) != ModusAus;

	public static bool AutoShaping(string? modus) => Normiert(modus) == ModusAuto;

	public static bool ManuellesShaping(string? modus) => Normiert(modus) == ModusManuell;

	/// <summary>
	/// Outside AUTO, including OFF, every rubber-band point becomes a via point; in AUTO only one
	/// near a POI does.
	/// </summary>
	public static bool GummibandErzeugtViaPunkt(string? modus, bool poiInDerNaehe) =>
		 !AutoShaping(modus) || poiInDerNaehe;

	public static string NaechsterModus(string? modus) => Normiert(modus) switch
	{
		ModusAuto => ModusManuell,
		ModusManuell => ModusAus,
		_ => ModusAuto
	};

	/// <summary>
	/// Rules are checked in order, and the first one that matches wins. OFF clears both flags but
	/// keeps a positive pause. AUTO with a POI ID gives a via point with the default pause of 5
	/// minutes. An edge point gives a via point without a pause. In AUTO an unset choice becomes a
	/// shaping point.
	/// </summary>
	public static PunktArt Bestimme(string? modus, bool? alsViaPunkt, bool hatPoiKennung = false, bool istRandpunkt = false, int? vorhandenePauseInMinuten = null)
	{
		string normiert = Normiert(modus);
		// Zero, negative or missing pauses become null, so ON with true and a pause of 0 yields a
		// via point with 5 minutes.
		int? pause = vorhandenePauseInMinuten > 0 ? vorhandenePauseInMinuten : null;

		if (normiert == ModusAus) return new PunktArt(IstViaPunkt: null, IstShapingPunkt: null, pause);
		if (normiert == ModusAuto && hatPoiKennung) return new PunktArt(IstViaPunkt: true, IstShapingPunkt: false, pause ?? StandardPauseMinuten);
		if (istRandpunkt) return new PunktArt(IstViaPunkt: true, IstShapingPunkt: false, PauseInMinuten: null);

		if (alsViaPunkt is null && normiert == ModusAuto)
			alsViaPunkt = false;

		// Only ON with no choice reaches this point, and it leaves the point unclassified.
		if (alsViaPunkt is null) return new PunktArt(IstViaPunkt: null, IstShapingPunkt: null, PauseInMinuten: null);
		if (alsViaPunkt == false) return new PunktArt(IstViaPunkt: false, IstShapingPunkt: true, PauseInMinuten: null);

		return new PunktArt(IstViaPunkt: true, IstShapingPunkt: false, PauseInMinuten: pause ?? StandardPauseMinuten);
	}

	private static string Normiert(string? modus)
	{
		string wert = (modus ?? ModusAuto).Trim().ToUpperInvariant();
		return wert is ModusAuto or ModusManuell or ModusAus ? wert : ModusAuto;
	}

	public readonly record struct PunktArt(bool? IstViaPunkt, bool? IstShapingPunkt, int? PauseInMinuten);
}
