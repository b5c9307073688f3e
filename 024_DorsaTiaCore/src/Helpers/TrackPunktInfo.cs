/*
 * Build the tooltip text for a track point. The distance from the start is taken from the stored
 * value or summed from the point list. Speed, elevation, time and course are then added when
 * present, in miles when asked.
 */
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Helpers;

public static class TrackPunktInfo
{
	public const double KmInMeilen = 0.621371;

	/// <summary>
	/// Turns a bearing into signed degrees: 0 to 180 stay as they are, and above 180 becomes
	/// negative, so 270 gives -90. A missing bearing gives null.
	/// </summary>
	public static int? Kurs(GpxTrackPoint? punkt)
	{
		double wert = punkt?.Bearing ?? double.NaN;

		if (wert >= 0 && wert <= 180) return (int)wert; // Osten
		if (wert > 180 && wert <= 360) return (int)(360 - wert) * -1; // Westen

		return null;
	}

	/// <summary>
	/// Gesamtdistanz in km vom Start bis zum genau diesen Punkt.
	/// </summary>
	public static double DistanzAbStartKm(IList<GpxTrackPoint>? alle, GpxTrackPoint? punkt)
	{
		if (punkt is null) return 0;

		double? gespeichert = punkt.DistanceFromStart;
		// A stored distance is trusted only when it is positive, and otherwise it is recomputed.
		if (gespeichert is { } direct && direct > 0) return direct;

		if (alle is null || alle.Count < 2) return 0;

		double total = 0;

		// Segment lengths are added up until the loop reaches the same object reference, so an
		// equal copy of a point is not found.
		for (int i = 1; i < alle.Count; i++)
		{
			total += alle[i].GetDistanceFrom(alle[i - 1]);
			if (ReferenceEquals(alle[i], punkt)) return total;
		}

		// When the point is not in the list, the whole track length is returned.
		return ReferenceEquals(alle[0], punkt) ? 0 : total;
	}

	public static string Baue(IList<GpxTrackPoint>? alle, GpxTrackPoint? punkt, bool meilen = false)
	{
		if (punkt is null) return string.Empty;

		double distanz = DistanzAbStartKm(alle, punkt);
		double tempo = punkt.Speed ?? 0;

		if (meilen)
		{
			// Speed is multiplied by the same factor, which turns km/h into mph.
			distanz *= KmInMeilen;
			tempo *= KmInMeilen;
		}

		string einheit = meilen ? "mi" : "km";
		string temposatz = meilen ? "mph" : "km/h";

		string info = $"{distanz:0.##} {einheit}\n";
		if (tempo > 0) info += $"{tempo:0.##} {temposatz}\n";
		// Elevation at or below zero is left out entirely.
		if (punkt.Elevation is > 0) info += $"{Einheiten.HoeheWert(punkt.Elevation.Value, meilen):0.##} {Einheiten.HoehenEinheitFuer(meilen)}\n";

		if (punkt.Time is not null) info += Einheiten.Zeit(punkt.Time.Value);

		int? kurs = Kurs(punkt);
		// The course follows the time on the same line.
		if (kurs is { } grad) info += $"  {grad}°";

		return info.TrimEnd('\n');
	}
}
