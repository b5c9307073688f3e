/*
 * Decide whether a dragged route point really moved. Both positions are copied into GpxPoint
 * objects so that GpxPoint.GetDistanceFrom can measure the gap between them.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

public static class RoutenPunktZiehRegel
{
	/// <summary>
	/// Moves this short or shorter are treated as a click on the same spot rather than a drag.
	/// </summary>
	public const double IstDerselbePunktKm = 0.01;

	public static bool IstEchteVerschiebung(GeoLocation von, GeoLocation nach)
	{
		// A missing start or end position never counts as a move.
		if (von is null || nach is null) return false;

		GpxPoint alt = new() { Latitude = von.Latitude, Longitude = von.Longitude };
		GpxPoint neu = new() { Latitude = nach.Latitude, Longitude = nach.Longitude };

		return alt.GetDistanceFrom(neu) > IstDerselbePunktKm;
	}
}
