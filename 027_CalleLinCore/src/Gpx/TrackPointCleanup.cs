using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleLin.Core.Gpx;

/// <summary>
/// Reparaturregeln für Trackpunkte aus GPX-Dateien, die mit anderen Programmen
/// ausgetauscht werden. Bereinigt werden doppelte Punkte, gleichlautende
/// Zeitstempel und Höhen-Platzhalter; nichts wird erfunden, was sich nicht aus
/// benachbarten Punkten ableiten lässt.
/// </summary>
public static class TrackPointCleanup
{
	/// <summary>
	/// Abstand in Kilometern, bis zu dem zwei Trackpoints als am selben Ort
	/// gelten (rund 10 Zentimeter).
	/// </summary>
	public const double GleicherOrtKm = 0.0001;

	/// <summary>
	/// Betrag in Metern: eine Höhe von 0 gilt nur dann als Platzhalter, wenn ihre
	/// nächsten echten Nachbarhöhen betragsmäßig darüber liegen. Liegt ein Nachbar
	/// nahe Meereshöhe, kann die 0 eine echte Messung sein und bleibt.
	/// </summary>
	public const double GrenzeHoehenPlatzhalter = 50;

	/// <summary>
	/// Ob <paramref name="neuer"/> ein Duplikat von <paramref name="letzter"/> ist:
	/// beide liegen am selben Ort (<see cref="GleicherOrtKm"/>) und haben entweder
	/// beide denselben Zeitstempel oder beide keinen.
	/// </summary>
	public static bool IstUeberfluessigerTrackpunkt(GpxTrackPoint letzter, GpxTrackPoint neuer)
	{
		if (letzter == null)
			return false;
		// Distance is in kilometres, as GleicherOrtKm is.
		if (letzter.GetDistanceFrom(neuer) > GleicherOrtKm)
			return false;
		if (letzter.Time.HasValue != neuer.Time.HasValue)
			return false;
		if (letzter.Time.HasValue && letzter.Time.Value != neuer.Time.Value)
			return false;
		return true;
	}

	/// <summary>
	/// Verteilt gleichlautende Zeitstempel bis zum nächsten späteren Zeitstempel
	/// anteilig nach der zurückgelegten Strecke; ohne Strecke gleichmäßig nach der
	/// Punktzahl. Eine Folge gleicher Zeiten am Ende des Tracks, ohne späteren
	/// Zeitstempel danach, bleibt unverändert.
	/// </summary>
	/// <param name="trackpoints">
	/// Die Punkte eines Tracks.
	/// </param>
	/// <returns>
	/// Die Anzahl der neu beschrifteten Punkte; 0, wenn weniger als zwei Punkte
	/// vorliegen oder ein Punkt ohne Zeit ist.
	/// </returns>
	public static int VerteileGleicheZeitstempel(IList<GpxTrackPoint> trackpoints)
	{
		if (trackpoints == null || trackpoints.Count < 2 || trackpoints.Any(p => p.Time == null))
			return 0;

		var geaendert = 0;
		for (var liIndex = 0; liIndex < trackpoints.Count;)
		{
			var reIndex = liIndex + 1;
			// Collects the run of points sharing the time of the point at liIndex; reIndex ends at
			// the first differing time or past the end.
			while (reIndex < trackpoints.Count && trackpoints[reIndex].Time.Value == trackpoints[liIndex].Time.Value)
				reIndex++;
			// Spreads only when the run has at least two points and a strictly later time follows;
			// a run before an earlier time is left alone.
			if (reIndex - liIndex > 1 && reIndex < trackpoints.Count && trackpoints[reIndex].Time.Value > trackpoints[liIndex].Time.Value)
			{
				var liZeit = trackpoints[liIndex].Time.Value;
				var reZeit = trackpoints[reIndex].Time.Value;
				var dauer = reZeit - liZeit;

				// Cumulative distance from the run's first point, one slot per point up to and
				// including the next later point.
				var summe = new double[reIndex - liIndex + 1];
				for (var i = liIndex + 1; i <= reIndex; i++)
					summe[i - liIndex] = summe[i - liIndex - 1] + trackpoints[i].GetDistanceFrom(trackpoints[i - 1]);
				var gesamt = summe[reIndex - liIndex];

				for (var i = liIndex + 1; i < reIndex; i++)
				{
					// Example: run at 10:00:00 with next time 10:00:10, cumulative distances 0, 3,
					// 5 of 10 km give 10:00:03 and 10:00:05; with zero distance, three points
					// spread to 10:00:03.33 and 10:00:06.67.
					var anteil = gesamt > 0 ? summe[i - liIndex] / gesamt : (double)(i - liIndex) / (reIndex - liIndex);
					// Truncating ticks keeps each new time below reZeit, so the sequence stays
					// non-decreasing.
					trackpoints[i].Time = liZeit.AddTicks((long)(dauer.Ticks * anteil));
					geaendert++;
				}
			}
			// Jumping to reIndex skips points just rewritten; a later point's own run is handled
			// on the next pass.
			liIndex = reIndex;
		}
		return geaendert;
	}

	/// <summary>
	/// Reparatur von Höhen-Platzhaltern: Punkte mit Höhe 0, die
	/// <see cref="FindeHoehenPlatzhalter"/> als Platzhalter erkennt, erhalten die
	/// Höhe ihres nächsten echten Nachfolgers — liegt keiner danach, die des
	/// nächsten echten Vorgängers. Punkte ohne Höhe bleiben unberührt.
	/// </summary>
	/// <param name="points">
	/// Die zu reparierenden Punkte.
	/// </param>
	/// <returns>
	/// Die Zahl der neu belegten Punkte.
	/// </returns>
	public static int ErsetzeHoehenPlatzhalter(IList<GpxTrackPoint> points)
	{
		if (points == null || points.Count < 2)
			return 0;

		// Points without elevation are dropped first, so indexes here refer to this filtered list,
		// not to points.
		var betroffen = points.Where(p => p.Elevation.HasValue).ToList();
		var hoehen = betroffen.Select(p => p.Elevation.Value).ToList();
		var lücken = FindeHoehenPlatzhalter(hoehen);
		foreach (var index in lücken)
		{
			// Neighbours are read from hoehen, the original values, so an earlier replacement
			// never feeds a later one.
			var nächste = NaechsteEchteHoehe(hoehen, index);
			if (nächste.HasValue)
				betroffen[index].Elevation = nächste.Value;
		}
		// Counts every detected placeholder, even one left unchanged because no real neighbour
		// exists.
		return lücken.Count;
	}

	/// <summary>
	/// Ableitung einer fehlenden Höhe: der nächste echte (von 0 verschiedene)
	/// Nachfolger, wenn einer besteht, sonst der nächste echte Vorgänger.
	/// </summary>
	/// <param name="elevations">
	/// Die Höhenwerte in Reihenfolge; 0 gilt als fehlend.
	/// </param>
	/// <param name="index">
	/// Die Stelle der fehlenden Höhe.
	/// </param>
	/// <returns>
	/// Der übernommene echte Nachbar bzw. null, wenn es keinen gibt.
	/// </returns>
	private static double? NaechsteEchteHoehe(List<double> elevations, int index)
	{
		for (var i = index + 1; i < elevations.Count; i++)
			if (elevations[i] != 0)
				return elevations[i];
		for (var i = index - 1; i >= 0; i--)
			if (elevations[i] != 0)
				return elevations[i];
		return null;
	}

	/// <summary>
	/// Welche Stellen einer Folge von Höhenwerten Platzhalter sind: eine Höhe von 0,
	/// deren nächste echte Nachbarn davor und danach — soweit vorhanden —
	/// betragsmäßig über <see cref="GrenzeHoehenPlatzhalter"/> liegen. Folgen ohne
	/// einen einzigen echten Wert bleiben unverändert.
	/// </summary>
	/// <param name="elevations">
	/// Die Höhenwerte in Reihenfolge.
	/// </param>
	/// <returns>
	/// Die Indexe der Platzhalter.
	/// </returns>
	private static HashSet<int> FindeHoehenPlatzhalter(List<double> elevations)
	{
		var platzhalter = new HashSet<int>();
		// A sequence of only zeros has nothing to copy from, so none of it counts as a
		// placeholder.
		if (elevations.Count < 2 || !elevations.Any(e => e != 0))
			return platzhalter;
		for (var i = 0; i < elevations.Count; i++)
		{
			if (elevations[i] != 0)
				continue;

			double? davor = null;
			for (var j = i - 1; j >= 0 && davor == null; j--)
				if (elevations[j] != 0)
					davor = elevations[j];
			double? danach = null;
			for (var j = i + 1; j < elevations.Count && danach == null; j++)
				if (elevations[j] != 0)
					danach = elevations[j];
			// A missing neighbour on one side counts as passing, so leading or trailing zeros are
			// judged by one side only.
			if ((davor == null || Math.Abs(davor.Value) > GrenzeHoehenPlatzhalter)
				&& (danach == null || Math.Abs(danach.Value) > GrenzeHoehenPlatzhalter))
				platzhalter.Add(i);
		}
		return platzhalter;
	}
}
