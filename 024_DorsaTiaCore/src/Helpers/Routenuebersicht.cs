/*
 * Decide when the multi-route overview may be shown and how its pins and text are labelled.
 */
using System.Globalization;

namespace DorsaTia.Core.Helpers;

public static class Routenuebersicht
{
	/// <summary>
	/// Needs the expert profile, at least two routes, and no active track, editor, database view or
	/// quick routing.
	/// </summary>
	public static bool KannZeigen(bool expertenprofil, int routenAnzahl, bool trackAktiv, bool editorOffen, bool datenbankAnsichtAktiv, bool schnellroutingAktiv) => expertenprofil && routenAnzahl > 1 && !trackAktiv && !editorOffen && !datenbankAnsichtAktiv && !schnellroutingAktiv;

	public static bool IstZeichenbar(int punktAnzahl) => punktAnzahl >= 2;

	/// <summary>
	/// Pins are numbered from one, so index 0 gives "1".
	/// </summary>
	public static string Nadelbeschriftung(int listenIndex) => (listenIndex + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>
	/// Weighted brightness above 140 means dark text, so (31, 53, 82) at about 49.7 gets light
	/// text.
	/// </summary>
	public static bool SchriftSchwarzAuf(int r, int g, int b) => 0.299 * r + 0.587 * g + 0.114 * b > 140;
}
