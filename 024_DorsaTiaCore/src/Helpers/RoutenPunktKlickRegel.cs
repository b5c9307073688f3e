/*
 * Map a click on a route point to its effect: a left click on a point already selected deselects
 * it and any other click selects it. A non-left click shows the point info, a left click shows
 * coordinates and distance.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

public static class RoutenPunktKlickRegel
{
	public static bool WaehltAb(bool linkeTaste, bool warSchonAusgewaehlt) => linkeTaste && warSchonAusgewaehlt;

	/// <summary>
	/// Die Umkehrung von <see cref="WaehltAb"/>.
	/// </summary>
	public static bool WaehltAus(bool linkeTaste, bool warSchonAusgewaehlt) => !WaehltAb(linkeTaste, warSchonAusgewaehlt);

	public static bool ZeigtPunktInfo(bool linkeTaste) => !linkeTaste;

	public static bool ZeigtKoordinatenUndDistanz(bool linkeTaste) => linkeTaste;
}
